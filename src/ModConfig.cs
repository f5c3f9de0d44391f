/*
 * Binds the plugin's settings into static properties: one [General] section, then one section per
 * ClassType named after the enum member. Bind creates every section object and must run before any
 * property is read, since each stays null until then; Plugin.Awake calls it with BepInEx's Config.
 * Keys missing from the cfg take the defaults passed to config.Bind, so a class with no section is
 * enabled, weighs 1, has no minimum and holds one player.
 */
using BepInEx.Configuration;

namespace RollOfTheScout
{
    /// <summary>
    /// 插件配置：[General] 一节，以及每个职业一节（节名即 ClassType 名）。
    /// </summary>
    public static class ModConfig
    {
        /// <summary>[General] 节。</summary>
        public sealed class GeneralSection
        {
            internal GeneralSection(ConfigFile config)
            {
                // Defaults to true. With false, the tests expect classes to be handed out in enum
                // order, each until its cap.
                RandomAssign = config.Bind("General", "RandomAssign", true, "true：按权重随机分配；false：按配置顺序分配");
            }

            public ConfigEntry<bool> RandomAssign { get; }
        }

        /// <summary>一个职业的节。</summary>
        public class ClassSection
        {
            internal ClassSection(ConfigFile config, ClassType type)
            {
                // The section name is the enum name, so a [Doctor] section in the cfg feeds
                // ClassType.Doctor.
                string section = type.ToString();
                Enabled = config.Bind(section, "Enabled", true, "是否启用该职业");
                // The tests expect negative weights to count as 0. A weight-0 class is still
                // picked when it is the only uncapped one.
                Weight = config.Bind(section, "Weight", 1, "随机分配时的权重");
                // In random mode, classes below MinPlayers are filled first; in a test, Doctor
                // with MinPlayers 1 takes the first player even though its weight is 0.
                MinPlayers = config.Bind(section, "MinPlayers", 0, "随机分配时优先补齐的人数，0 = 无下限");
                // The default of 1 lets each class take one player. A value of 0, and in the tests
                // any negative value, means unlimited, which makes TotalCapacity int.MaxValue.
                MaxPlayers = config.Bind(section, "MaxPlayers", 1, "人数上限，0 = 不限");
            }

            public ConfigEntry<bool> Enabled { get; }
            public ConfigEntry<int> Weight { get; }
            public ConfigEntry<int> MinPlayers { get; }
            public ConfigEntry<int> MaxPlayers { get; }
        }

        /// <summary>MilesSoul 的节，多一项 BeachOnly。</summary>
        public sealed class MilesSoulSection : ClassSection
        {
            internal MilesSoulSection(ConfigFile config) : base(config, ClassType.MilesSoul)
            {
                // nameof yields "MilesSoul", the same section the base constructor bound, so
                // BeachOnly sits beside Enabled and the limits.
                BeachOnly = config.Bind(nameof(ClassType.MilesSoul), "BeachOnly", true, "true：只在海滩段可被分配");
            }

            /// <summary>
            /// With true, the tests expect MilesSoul to be offered only while MapSegment.Current
            /// equals MapSegment.Beach.
            /// </summary>
            public ConfigEntry<bool> BeachOnly { get; }
        }

        public static GeneralSection General { get; private set; }
        public static ClassSection Explorer { get; private set; }
        public static ClassSection Leader { get; private set; }
        public static ClassSection Logistician { get; private set; }
        public static ClassSection Doctor { get; private set; }
        public static ClassSection Assassin { get; private set; }
        public static ClassSection Pandora { get; private set; }
        public static ClassSection Necromancer { get; private set; }
        public static ClassSection M { get; private set; }
        public static ClassSection Savage { get; private set; }
        public static ClassSection Scout { get; private set; }
        public static ClassSection StandardBearer { get; private set; }
        public static ClassSection Dancer { get; private set; }
        public static ClassSection Daihao { get; private set; }
        public static ClassSection Saint { get; private set; }
        public static ClassSection Mage { get; private set; }
        public static ClassSection Challenger { get; private set; }
        public static ClassSection MasterChef { get; private set; }
        public static ClassSection Cook { get; private set; }
        public static ClassSection Pacifist { get; private set; }
        public static ClassSection Hamster { get; private set; }
        public static ClassSection Firefighter { get; private set; }
        public static ClassSection Narcissist { get; private set; }
        public static ClassSection LoneWolf { get; private set; }
        public static ClassSection Gunner { get; private set; }
        public static ClassSection Band { get; private set; }
        /// <summary>
        /// Typed as MilesSoulSection rather than ClassSection, so BeachOnly is reachable without a
        /// cast.
        /// </summary>
        public static MilesSoulSection MilesSoul { get; private set; }
        public static ClassSection Qu { get; private set; }
        public static ClassSection Astronaut { get; private set; }
        public static ClassSection Langwang { get; private set; }
        public static ClassSection Programmer { get; private set; }

        /// <summary>从插件的 Config 绑定全部配置项。</summary>
        public static void Bind(ConfigFile config)
        {
            General = new GeneralSection(config);
            Explorer = new ClassSection(config, ClassType.Explorer);
            Leader = new ClassSection(config, ClassType.Leader);
            Logistician = new ClassSection(config, ClassType.Logistician);
            Doctor = new ClassSection(config, ClassType.Doctor);
            Assassin = new ClassSection(config, ClassType.Assassin);
            Pandora = new ClassSection(config, ClassType.Pandora);
            Necromancer = new ClassSection(config, ClassType.Necromancer);
            M = new ClassSection(config, ClassType.M);
            Savage = new ClassSection(config, ClassType.Savage);
            Scout = new ClassSection(config, ClassType.Scout);
            StandardBearer = new ClassSection(config, ClassType.StandardBearer);
            Dancer = new ClassSection(config, ClassType.Dancer);
            Daihao = new ClassSection(config, ClassType.Daihao);
            Saint = new ClassSection(config, ClassType.Saint);
            Mage = new ClassSection(config, ClassType.Mage);
            Challenger = new ClassSection(config, ClassType.Challenger);
            MasterChef = new ClassSection(config, ClassType.MasterChef);
            Cook = new ClassSection(config, ClassType.Cook);
            Pacifist = new ClassSection(config, ClassType.Pacifist);
            Hamster = new ClassSection(config, ClassType.Hamster);
            Firefighter = new ClassSection(config, ClassType.Firefighter);
            Narcissist = new ClassSection(config, ClassType.Narcissist);
            LoneWolf = new ClassSection(config, ClassType.LoneWolf);
            Gunner = new ClassSection(config, ClassType.Gunner);
            Band = new ClassSection(config, ClassType.Band);
            // MilesSoul needs its subclass here so that its extra BeachOnly entry is bound.
            MilesSoul = new MilesSoulSection(config);
            Qu = new ClassSection(config, ClassType.Qu);
            Astronaut = new ClassSection(config, ClassType.Astronaut);
            Langwang = new ClassSection(config, ClassType.Langwang);
            Programmer = new ClassSection(config, ClassType.Programmer);
        }
    }
}

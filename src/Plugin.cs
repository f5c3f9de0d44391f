/*
 * Awake runs once per plugin component. It publishes the logger first, then binds the cfg named
 * Guid plus ".cfg", then stores a new ClassLedger, replacing any earlier one in
 * HostClassManager.Ledger.
 */
using BepInEx;
using BepInEx.Logging;

namespace RollOfTheScout
{
    /// <summary>
    /// BepInEx 插件入口：Awake 时设置日志、绑定配置并创建房间的职业账本。
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "RollOfTheScout";
        public const string Name = "Roll of the Scout";
        public const string Version = "1.0.0";

        /// <summary>插件的日志源，ClassLedger 经由它输出。</summary>
        public static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Log = Logger;
            ModConfig.Bind(Config);
            HostClassManager.Ledger = new ClassLedger();
            Log.LogInfo("[Plugin] 已加载，职业账本已创建。");
        }
    }
}

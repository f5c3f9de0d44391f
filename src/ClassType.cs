/*
 * Enumerates the classes the ledger assigns. ModConfig names each class's cfg section after the
 * member's name, so renaming a member moves its settings to a new section. None is what Assign
 * returns when nothing fits.
 */
namespace RollOfTheScout
{
    /// <summary>
    /// 职业。None = 0 表示未分配；其余按配置顺序排列，取值均小于 64（见 ClassLedger.DescribeBilingual）。
    /// </summary>
    public enum ClassType
    {
        None = 0,
        Explorer,
        Leader,
        Logistician,
        Doctor,
        Assassin,
        Pandora,
        Necromancer,
        M,
        Savage,
        Scout,
        StandardBearer,
        Dancer,
        Daihao,
        Saint,
        Mage,
        Challenger,
        MasterChef,
        Cook,
        Pacifist,
        Hamster,
        Firefighter,
        Narcissist,
        LoneWolf,
        Gunner,
        Band,
        MilesSoul,
        Qu,
        Astronaut,
        Langwang,
        Programmer
    }
}

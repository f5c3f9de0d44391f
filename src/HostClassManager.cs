namespace RollOfTheScout
{
    /// <summary>
    /// 房主侧的职业管理：持有房间的职业账本，并回答地图进度。
    /// </summary>
    public static class HostClassManager
    {
        /// <summary>房间的职业账本，由 Plugin.Awake 创建。</summary>
        public static ClassLedger Ledger { get; internal set; }

        /// <summary>当前地图段已越过海滩（第一段）时为 true。</summary>
        public static bool MilesPastBeach() => MapSegment.Current > MapSegment.Beach;
    }
}

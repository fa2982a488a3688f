namespace GameMain
{
    /// <summary>
    /// 对战信息详情
    /// </summary>
    public struct BattleInfoDetail
    {
        /// <summary>
        /// 对战信息状态
        /// </summary>
        public BattleInfoStatus BattleInfoStatus;

        /// <summary>
        /// 红方索引
        /// </summary>
        public byte RedIndex;

        /// <summary>
        /// 蓝方索引
        /// </summary>
        public byte BlueIndex;
    }
}

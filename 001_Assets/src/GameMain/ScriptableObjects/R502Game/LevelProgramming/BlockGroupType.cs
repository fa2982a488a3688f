namespace LevelProgramming
{
    /// <summary>
    /// 积木组种类枚举
    /// </summary>
    public enum BlockGroupType
    {
        /// <summary>
        /// 两组
        /// </summary>
        TwoGroups = 1,
        /// <summary>
        /// 三组
        /// </summary>
        ThreeGroups = 2
    }
}

namespace GameMain
{
    /// <summary>
    /// 画质等级
    /// </summary>
    public enum QualityLevel
    {
        /// <summary>
        /// Values are implicit (0, 1, 2), so the declaration order fixes each level's number.
        /// </summary>
        Low,
        Medium,
        High
    }
}

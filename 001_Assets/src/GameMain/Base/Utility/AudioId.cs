namespace GameMain
{
    /// <summary>
    /// 音效编号（声音配置表 Sound 的行编号）。
    /// </summary>
    public enum AudioId
    {
        /// <summary>
        /// 射击声。
        /// </summary>
        Gunshots = 10002,

        /// <summary>
        /// 快门声。
        /// </summary>
        Shutter = 10003,
    }
}

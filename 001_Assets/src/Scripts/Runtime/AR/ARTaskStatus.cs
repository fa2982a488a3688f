namespace com.zalbevia.f09.ar
{
    /// <summary>
    /// IDLE is 0, so an unset status is IDLE.
    /// </summary>
    public enum ARTaskStatus
    {
        /// <summary>
        /// 空闲
        /// </summary>
        IDLE = 0,

        /// <summary>
        /// 收到图片数据等待算法处理
        /// </summary>
        PROCESSIMG = 1,

        /// <summary>
        /// 收到算法结果准备显示
        /// </summary>
        SHOW = 2
    }
}

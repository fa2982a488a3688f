namespace NetMsgg.Sever
{
    /// <summary>
    /// Stop is the first member (0), so an unset state reads as stopped.
    /// </summary>
    public enum UwbServerState
    {
        /// <summary>
        /// 停止服务器
        /// </summary>
        Stop,
        /// <summary>
        /// 服务器正在监听
        /// </summary>
        Listening,
        /// <summary>
        /// 有客户连接到服务器
        /// </summary>
        Connected
    }
}

namespace GameMain
{
    /// <summary>
    /// web封包种类
    /// </summary>
    public enum WebPacketType : byte
    {
        /// <summary>
        /// 未知
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// 请求
        /// </summary>
        Request = 1,
        /// <summary>
        /// 响应
        /// </summary>
        Response = 2,
    }
}

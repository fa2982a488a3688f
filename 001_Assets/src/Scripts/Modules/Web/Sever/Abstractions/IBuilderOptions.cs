namespace NetMsgg.Sever.Abstractions
{
    /// <summary>
    /// Ports are plain ints, and valid TCP and UDP ports lie between 0 and 65535.
    /// </summary>
    public interface IBuilderOptions
    {
        /// <summary>
        /// 缓冲区的大小
        /// </summary>
        int PacketSizeBuffer { get; set; }

        /// <summary>
        /// tcp服务器监听端口
        /// </summary>
        int TcpPort { get; set; }

        /// <summary>
        /// udp服务器监听端口
        /// </summary>
        int UdpPort { get; set; }
    }
}

/*
 * Adds an IsOnline check to TcpClient that detects a peer that has closed, which Connected alone
 * does not show.
 */
using System.Net.Sockets;

namespace GameMain
{
    public static class TcpClientExtension
    {
        /// <summary>
        /// TcpClient 是否仍连接着对端（对端关闭后可读且无数据）
        /// </summary>
        public static bool IsOnline(this TcpClient tcpClient)
        {
            if (tcpClient == null || tcpClient.Client == null || !tcpClient.Connected)
            {
                return false;
            }

            try
            {
                // A zero-timeout read poll that reports readable while no bytes are available
                // means the peer closed the connection.
                return !(tcpClient.Client.Poll(0, SelectMode.SelectRead) && tcpClient.Client.Available == 0);
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}

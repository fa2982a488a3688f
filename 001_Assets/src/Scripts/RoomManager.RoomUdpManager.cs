/*
 * Announces and discovers rooms over UDP port 7260. Broadcast sends a byte array to a broadcast
 * address, while a background task started by Initialize keeps copying the latest datagram
 * received on that port into ReceiveData. Initialize must run before Broadcast, because it creates
 * both the sending client and the bound receiving socket. Shutdown cancels the receive loop and
 * closes both sockets. ReceiveData and LocalIPAddress are written by the receive task and read by
 * RoomManager on its frame updates, and ReceiveData goes back to null whenever a one-second
 * receive wait passes without a datagram.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GameMain
{
    [Serializable]
    public class RoomUdpManager
    {
        private readonly int m_UdpPort = 7260;

        private UdpClient m_UdpClientSend;

        private Socket m_SocketReceive;

        private CancellationTokenSource m_CancellationTokenSource;

        public IPAddress LocalIPAddress { get; private set; }

        public byte[] ReceiveData;
        
        public void Initialize()
        {
            LocalIPAddress = null;
            m_UdpClientSend = new UdpClient { EnableBroadcast = true };

            IPEndPoint ipEndPointReceive = new IPEndPoint(IPAddress.Any, m_UdpPort);
            m_SocketReceive = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,ProtocolType.Udp);
            // ReuseAddress is set before Bind so this socket can share port 7260 with other
            // sockets bound to the same port.
            m_SocketReceive.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_SocketReceive.Bind(ipEndPointReceive);

            m_CancellationTokenSource = new CancellationTokenSource();
            // The receive loop starts only after the socket is bound and the token source exists,
            // because the task reads both.
            SocketReceive();
        }

        public void Shutdown()
        {
            // Cancelling first stops the receive loop at its next condition check, before the
            // sockets it uses are closed and nulled.
            m_CancellationTokenSource?.Cancel();
            m_UdpClientSend?.Close();
            m_UdpClientSend = null;
            LocalIPAddress = null;
            m_SocketReceive?.Close();
            m_SocketReceive = null;
            ReceiveData = null;
        }

        public void Broadcast(byte[] bytes)
        {
            try
            {
                switch (Application.platform)
                {
                    //不同平台广播方式不同，此处记录以后有涉及其他平台请添加进来
                    case RuntimePlatform.Android:
                        // On Android the target comes from IPAddressUtility.GetBroadcastIPAddress;
                        // every other platform sends to IPAddress.Broadcast, both on port 7260.
                        IPEndPoint ipEndPoint = new IPEndPoint(IPAddressUtility.GetBroadcastIPAddress(), m_UdpPort);
                        m_UdpClientSend.Send(bytes, bytes.Length, ipEndPoint);
                        break;
                    default:
                        m_UdpClientSend.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, m_UdpPort));
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Udp广播消息异常:{e}");
            }
        }

        private void SocketReceive()
        {
            Task.Run(() =>
            {
                LocalIPAddress = IPAddressUtility.GetLocalIPAddress();
                while (!m_CancellationTokenSource.IsCancellationRequested)
                {
                    // The local address is re-read on every pass, so a network change is picked
                    // up; while it is null, loopback or broadcast, the loop waits one second and
                    // tries again without receiving.
                    LocalIPAddress = IPAddressUtility.GetLocalIPAddress();
                    if (LocalIPAddress==null|| LocalIPAddress.ToString() == IPAddress.Loopback.ToString()
                                       || LocalIPAddress.ToString() == IPAddress.Broadcast.ToString())
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    
                    EndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] receiveBytes = new byte[1024];
                    // With a one-second timeout, ReceiveFrom never blocks a cancellation check for
                    // much longer than a second, and a timeout signals that no room is currently
                    // being announced.
                    m_SocketReceive.ReceiveTimeout = 1000;
                    try
                    {
                        int recvLength = m_SocketReceive.ReceiveFrom(receiveBytes, ref ipEndPoint);
                        if (recvLength>0)
                        {
                            byte[] receiveDataBytes = new byte[recvLength];
                            // Only the received bytes are copied out, so a 1-byte datagram yields
                            // a 1-byte ReceiveData rather than the 1024-byte buffer.
                            Array.Copy(receiveBytes,receiveDataBytes,recvLength);
                            ReceiveData = receiveDataBytes;
                        }
                    }
                    catch (SocketException ex)
                    {
                        // Only a timeout clears ReceiveData; other socket errors keep the previous
                        // value and the loop continues.
                        if(ex.SocketErrorCode == SocketError.TimedOut)
                            ReceiveData = null;
                    }
                }
            },m_CancellationTokenSource.Token);
        }
    }
}

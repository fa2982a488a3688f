/*
 * Receives UDP on bound sockets, each served by its own background thread that hands datagrams to
 * a callback. Sends MAVLink through one shared broadcast-capable socket. The callback returns the
 * bytes it could not parse yet. The thread stores them per sender endpoint and joins them in front
 * of that sender's next datagram, so a packet split across datagrams still parses. Closing a
 * returned client is what stops its thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Modules.Communication
{
    /// <summary>
    /// UDP收发
    /// </summary>
    public static class UDPManager
    {
        /// <summary>
        /// Never bound explicitly, so the first send picks a local port; broadcast must be enabled
        /// for sends to a broadcast address to succeed.
        /// </summary>
        private static readonly UdpClient s_Sender = new UdpClient { EnableBroadcast = true };

        /// <summary>
        /// 持续接收UDP数据,回调返回未解析完的数据,与下一包数据拼接
        /// </summary>
        /// <param name="action">数据回调</param>
        /// <param name="ip">绑定的本机地址,为空时绑定全部地址</param>
        /// <param name="port">绑定的端口</param>
        public static UdpClient ReceveDataPermanent(CAction<byte[], IPEndPoint> action, string ip, int port)
        {
            UdpClient udpClient;
            try
            {
                IPAddress address = string.IsNullOrEmpty(ip) ? IPAddress.Any : IPAddress.Parse(ip);
                udpClient = new UdpClient(AddressFamily.InterNetwork);
                // ReuseAddress is set before Bind so several sockets can share the same port.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpClient.EnableBroadcast = true;
                udpClient.Client.Bind(new IPEndPoint(address, port));
            }
            catch (Exception e)
            {
                Debug.LogError($"UDP绑定{ip}:{port}失败: {e.Message}");
                return null;
            }
            Thread thread = new Thread(() =>
            {
                // Leftovers are kept per sender so bytes from different aircraft are never spliced
                // together; the map belongs to this thread alone.
                Dictionary<IPEndPoint, byte[]> remains = new Dictionary<IPEndPoint, byte[]>();
                while (true)
                {
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] bytes;
                    try
                    {
                        // Receive blocks; closing the client makes it throw, which ends the loop.
                        bytes = udpClient.Receive(ref endPoint);
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (SocketException e)
                    {
                        if (udpClient.Client == null || e.SocketErrorCode == SocketError.Interrupted || e.SocketErrorCode == SocketError.OperationAborted)
                            break;
                        // Other socket errors skip this datagram and keep listening.
                        continue;
                    }
                    // 3 leftover bytes followed by a 20-byte datagram give a 23-byte buffer for
                    // the callback.
                    if (remains.TryGetValue(endPoint, out byte[] remain) && remain != null)
                    {
                        byte[] joined = new byte[remain.Length + bytes.Length];
                        Buffer.BlockCopy(remain, 0, joined, 0, remain.Length);
                        Buffer.BlockCopy(bytes, 0, joined, remain.Length, bytes.Length);
                        bytes = joined;
                    }
                    try
                    {
                        // A null result, or no callback at all, clears the leftover for this
                        // sender.
                        remains[endPoint] = action?.Invoke(bytes, endPoint);
                    }
                    catch (Exception e)
                    {
                        // When the callback throws, the buffered bytes are dropped so they are not
                        // joined to the next datagram.
                        remains[endPoint] = null;
                        Debug.LogError($"UDP数据处理异常: {e}");
                    }
                }
            }) { IsBackground = true, Name = $"UDP Receive {port}" };
            thread.Start();
            return udpClient;
        }

        /// <summary>
        /// 发送mavlink消息结构体
        /// </summary>
        /// <param name="ipEndValue">目标地址的最后一段(255表示广播地址)</param>
        public static void SendMLStructure<T>(T structure, IPAddress ipAddress, byte ipEndValue, int port, bool isLog) where T : struct
        {
            byte[] ipBytes = ipAddress.GetAddressBytes();
            ipBytes[3] = ipEndValue;
            SendMLStructure(structure, new IPEndPoint(new IPAddress(ipBytes), port), isLog);
        }

        /// <summary>
        /// 发送mavlink消息结构体
        /// </summary>
        internal static void SendMLStructure<T>(T structure, IPEndPoint endPoint, bool isLog) where T : struct
        {
            try
            {
                IPAddress localIPAddress = CommunicationMgr.NetCommunication.GetLocalIPAddress();
                byte sysid = localIPAddress == null ? (byte)0 : localIPAddress.GetAddressBytes()[3];
                byte[] packBytes = MavlinkCUtil.GenerateMAVLinkPacket<T>(structure, sysid, isLog);
                s_Sender.Send(packBytes, packBytes.Length, endPoint);
            }
            catch (Exception e)
            {
                // Errors are logged, not thrown, so callers are not told whether the send
                // succeeded.
                Debug.LogError($"UDP发送数据到{endPoint}异常: {e.Message}");
            }
        }
    }
}

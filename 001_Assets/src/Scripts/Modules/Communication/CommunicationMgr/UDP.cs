/*
 * Starts persistent UDP receivers that feed raw datagrams into MavlinkMessageMgr, and keeps their
 * clients so StopAllPermanent can close them together. Sends MAVLink structs to one aircraft or to
 * the broadcast address through UDPManager.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using GameMain;
using Modules.Communication;

namespace CommunicationMgr
{
    /// <summary>
    /// 飞机UDP通信: 接收飞机广播和上报,向飞机发送心跳与控制消息
    /// </summary>
    public static class UDP
    {
        /// <summary> 广播地址(环境变量DRONE_BROADCAST_ADDRESS可改为其他地址,如127.0.0.1) </summary>
        private static readonly IPAddress s_BroadcastAddress = IPAddress.Parse(Environment.GetEnvironmentVariable("DRONE_BROADCAST_ADDRESS") ?? "255.255.255.255");
        /// <summary>
        /// Holds clients from successful binds only, guarded by a lock on the list itself.
        /// </summary>
        private static readonly List<UdpClient> s_PermanentClients = new List<UdpClient>();

        /// <summary> 在指定地址和端口持续接收mavlink消息 </summary>
        public static void UDPStartReceveMavlinkMsg(string ip, int port)
        {
            // The callback returns the bytes MavlinkMessageMgr left unparsed, so UDPManager can
            // prepend them to the next datagram from the same sender. With no manager it returns
            // null and the datagram is dropped.
            UdpClient udpClient = UDPManager.ReceveDataPermanent(new CAction<byte[], IPEndPoint>((bytes, endPoint) =>
            {
                MavlinkMessageMgr mgr = MavlinkMessageMgr.Instance;
                return mgr == null ? null : mgr.ReceveMavlinkMsgBytes(bytes, endPoint);
            }), ip, port);
            // A failed bind returns null and is already logged, so nothing is tracked.
            if (udpClient == null)
                return;
            lock (s_PermanentClients)
                s_PermanentClients.Add(udpClient);
        }

        /// <summary> 停止全部持续接收 </summary>
        public static void StopAllPermanent()
        {
            // Closing each client makes its blocked receive throw, which ends that receive thread.
            lock (s_PermanentClients)
            {
                foreach (UdpClient udpClient in s_PermanentClients)
                    udpClient.Close();
                s_PermanentClients.Clear();
            }
        }

        /// <summary> 向飞机发送mavlink消息 </summary>
        public static void Send_MLStructure<T>(T structure, NetDevice netDevice, int port = 8085, bool isLog = true) where T : struct
        {
            // With no device or no address nothing is sent and no error is raised.
            if (netDevice == null || netDevice.IPAddress == null)
                return;
            UDPManager.SendMLStructure(structure, new IPEndPoint(netDevice.IPAddress, port), isLog);
        }

        /// <summary> 广播mavlink消息 </summary>
        public static void BroadCast_MLStructure<T>(T structure, int port = 8085, bool isLog = true) where T : struct
        {
            // Uses the same default port as unicast sends.
            UDPManager.SendMLStructure(structure, new IPEndPoint(s_BroadcastAddress, port), isLog);
        }
    }
}

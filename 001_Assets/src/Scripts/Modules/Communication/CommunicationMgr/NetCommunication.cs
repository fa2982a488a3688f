/*
 * Shared network helpers: a TCP state constant and the local LAN IPv4 address. Interfaces are
 * scanned in name order, and any that are down, loopback or tunnel are skipped. The first IPv4
 * unicast address that is not loopback is returned. The string form yields null when no such
 * address exists.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CommunicationMgr
{
    /// <summary>
    /// 网络通信公共信息
    /// </summary>
    public static class NetCommunication
    {
        /// <summary> TCP连接状态值(与NetDevice.ConncetState比较) </summary>
        public static class EConncetState
        {
            public const int TCPSucceed = 2;
        }

        /// <summary> 本机局域网IPv4地址(无可用网络时为null) </summary>
        public static IPAddress GetLocalIPAddress()
        {
            // Sorting by name makes the choice repeatable when several adapters are up.
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces().OrderBy(n => n.Name))
            {
                if (item.OperationalStatus != OperationalStatus.Up
                    || item.NetworkInterfaceType == NetworkInterfaceType.Loopback
                    || item.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    continue;
                foreach (UnicastIPAddressInformation info in item.GetIPProperties().UnicastAddresses)
                {
                    // IPv6 addresses are skipped because only InterNetwork is accepted.
                    if (info.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(info.Address))
                        return info.Address;
                }
            }
            return null;
        }

        /// <summary> 本机局域网IPv4地址字符串 </summary>
        public static string GetLocalIP_Str()
        {
            // With no address, this returns null instead of throwing.
            return GetLocalIPAddress()?.ToString();
        }
    }
}

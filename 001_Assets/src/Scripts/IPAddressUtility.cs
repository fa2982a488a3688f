/*
 * Gets the local LAN IPv4 address and derives the subnet broadcast address from the mask of the
 * matching interface.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GameMain
{
    /// <summary>
    /// 本机IP地址工具
    /// </summary>
    public static class IPAddressUtility
    {
        /// <summary>
        /// 获取本机局域网IPv4地址
        /// </summary>
        public static IPAddress GetLocalIPAddress()
        {
            return CommunicationMgr.NetCommunication.GetLocalIPAddress();
        }

        /// <summary>
        /// 获取本机所在网段的广播地址
        /// </summary>
        public static IPAddress GetBroadcastIPAddress()
        {
            IPAddress localIPAddress = GetLocalIPAddress();
            if (localIPAddress == null)
            {
                return IPAddress.Broadcast;
            }

            // Scans every interface for the unicast IPv4 entry equal to the local address; the
            // first match decides the mask.
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation info in item.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily != AddressFamily.InterNetwork || !info.Address.Equals(localIPAddress))
                    {
                        continue;
                    }

                    byte[] ip = localIPAddress.GetAddressBytes();
                    byte[] mask = info.IPv4Mask.GetAddressBytes();
                    for (int i = 0; i < ip.Length; i++)
                    {
                        // ORing each byte with the inverted mask sets all host bits: a byte under
                        // mask 255 keeps its value, and a byte under mask 0 becomes 255. The int
                        // produced by ~ is cut back to a byte by the cast.
                        ip[i] = (byte)(ip[i] | ~mask[i]);
                    }
                    return new IPAddress(ip);
                }
            }
            // With no matching interface, the limited broadcast address is returned, just as when
            // no local address exists.
            return IPAddress.Broadcast;
        }
    }
}

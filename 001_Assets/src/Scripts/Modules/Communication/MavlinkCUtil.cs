/*
 * Packs MAVLink structs into MAVLink 2 packets, builds a dance-step file header, and converts
 * between hex text and bytes. Its single MavlinkParse is also used by the TCP reader threads.
 */
using System;
using System.Text;
using MAVLink;
using UnityEngine;

namespace Modules.Communication
{
    public static class MavlinkCUtil
    {
        public static readonly MavlinkParse MavlinkParse = new MavlinkParse();

        /// <summary>
        /// 将消息结构体打包为MAVLink2数据包
        /// </summary>
        /// <param name="sysid">发送方系统编号(本机IP末位)</param>
        public static byte[] GenerateMAVLinkPacket<T>(T structure, byte sysid, bool isDebug = true) where T : struct
        {
            // The message id comes from a lookup by struct type, so T must be a MAVLink message
            // struct known to that table.
            message_info info = MAVLINK_MESSAGE_INFOS.GetMessageInfo(typeof(T));
            byte[] packet = MavlinkParse.GenerateMAVLinkPacket20((MAVLINK_MSG_ID)info.msgid, structure, sysid);
            if (isDebug)
            {
                Debug.Log(string.Format("发送Mavlink消息:{0}({1}),{2}", info.name, info.msgid, packet.TOString()));
            }
            return packet;
        }

        /// <summary>
        /// 由舞步头文件(dancestep_header.dac)生成文件头信息: 第一行版本, 第二行"时长 帧率 飞机数 通道宽度"
        /// </summary>
        public static mavlink_file_heads_t GenerateHeadInfo(string[] lines)
        {
            mavlink_file_heads_t heads = new mavlink_file_heads_t();
            heads.version = Encoding.ASCII.GetBytes(lines[0].Trim());
            string[] infos = lines[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Only the fourth field is read: "120 25 50 8" sets channel_width to 8. Fewer than two
            // lines or four fields, or a value above 255, throws.
            heads.channel_width = byte.Parse(infos[3]);
            heads.flag = (byte)MAV_CMD.CMD_DOWN_GAIT_FILE_INFO;
            return heads;
        }

        /// <summary>
        /// 32位十六进制MD5字符串转16字节
        /// </summary>
        public static byte[] ToMD5Bytes(this string md5)
        {
            // 32 hex characters give 16 bytes; an odd length or non-hex text throws
            // FormatException.
            return Convert.FromHexString(md5.Trim());
        }

        /// <summary>
        /// 字节数组转为16进制文本(日志用)
        /// </summary>
        public static string TOString(this byte[] bytes)
        {
            // {0x01, 0xAB} becomes "01 AB".
            return bytes == null ? "null" : BitConverter.ToString(bytes).Replace("-", " ");
        }
    }
}

/*
 * Defines base station command ids and builds outgoing frames. A frame is header 0xAA, command id,
 * total frame length and payload, followed by a one-byte additive checksum over all preceding
 * bytes.
 */
using System;

namespace StationMessage
{
    /// <summary>
    /// 基站协议的指令编号
    /// </summary>
    public enum StationMsgId : byte
    {
        SystemInfo = 0x01,      //基站系统信息
        PositionInfo = 0x02,    //基站坐标
        ScanDevice = 0x03,      //扫描设备
        Capicity = 0x04,        //基站数量
        Height = 0x05,          //基站高度
        Calibrate = 0x06,       //基站标定
        Band = 0x07,            //频段
        Number = 0x08,          //基站或飞机编号
        UpgradeState = 0x09,    //升级状态
        SwitchMode = 0x0A,      //定位模式/数传模式
    }

    /// <summary>
    /// 基站协议组包: 0xAA 指令 总长度 数据... 累加校验
    /// </summary>
    public static class StationCommand
    {
        public const byte Header = 0xAA;
        /// <summary>
        /// Header, id, length and checksum bytes around the payload.
        /// </summary>
        public const int FrameExtraLength = 4;

        /// <summary>
        /// Id 0x0A with payload {0x01} gives AA 0A 05 01 BA, since 0xAA+0x0A+0x05+0x01 = 0xBA. The
        /// length byte counts the whole frame, so only payloads up to 251 bytes fit.
        /// </summary>
        public static byte[] BuildFrame(StationMsgId id, params byte[] payload)
        {
            byte[] bytes = new byte[payload.Length + FrameExtraLength];
            bytes[0] = Header;
            bytes[1] = (byte)id;
            bytes[2] = (byte)bytes.Length;
            Array.Copy(payload, 0, bytes, 3, payload.Length);
            byte sum = 0;
            for (int i = 0; i < bytes.Length - 1; i++)
            {
                // Byte addition wraps modulo 256, which forms the checksum.
                sum += bytes[i];
            }
            bytes[bytes.Length - 1] = sum;
            return bytes;
        }

        /// <summary>
        /// 切换基站升级状态
        /// </summary>
        public static byte[] GeneratorStationUpgradeState(int state)
        {
            // Only the low 8 bits of state are sent.
            return BuildFrame(StationMsgId.UpgradeState, (byte)state);
        }

        /// <summary>
        /// 切换基站模式 0:定位模式 1:数传模式
        /// </summary>
        public static byte[] GeneratorSwitchStationMode(byte mode)
        {
            return BuildFrame(StationMsgId.SwitchMode, mode);
        }
    }
}

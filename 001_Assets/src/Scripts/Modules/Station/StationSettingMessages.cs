/*
 * Outgoing base station settings implement ISendMessage by building a 0xAA frame through
 * StationCommand.BuildFrame. The reply structs alongside them are filled by
 * StationPacketHandler_0xAA from incoming frames. Multi-byte fields are split with BitConverter,
 * so they go out in machine byte order, low byte first on little-endian hardware.
 */
using System;
using NetMsgg.Common;

namespace StationMessage
{
    /// <summary>
    /// 扫描设备 target:基站编号(255广播) deviceType:1标签 2基站 open:1开始 0停止
    /// </summary>
    public struct ScanDevice : ISendMessage
    {
        public byte Target;
        public byte DeviceType;
        public byte Band;
        public byte Open;

        public ScanDevice(byte target, byte deviceType, byte band, byte open)
        {
            Target = target;
            DeviceType = deviceType;
            Band = band;
            Open = open;
        }

        public byte[] ToBytes()
        {
            // Fields go out in declaration order: a 4-byte payload and an 8-byte frame.
            return StationCommand.BuildFrame(StationMsgId.ScanDevice, Target, DeviceType, Band, Open);
        }
    }

    /// <summary>
    /// 扫描到的设备: 设备类型 设备编号 UUID
    /// </summary>
    [Serializable]
    public struct ScanDeviceResponse
    {
        public byte DeviceType;
        public ushort DeviceNumber;
        public uint[] UUID;

        /// <summary>
        /// Needs at least 11 payload bytes: type at 0, number at 1-2, and two 32-bit UUID words at
        /// 3-6 and 7-10. A shorter payload throws.
        /// </summary>
        public ScanDeviceResponse(byte[] payload)
        {
            DeviceType = payload[0];
            DeviceNumber = BitConverter.ToUInt16(payload, 1);
            UUID = new uint[] { BitConverter.ToUInt32(payload, 3), BitConverter.ToUInt32(payload, 7) };
        }
    }

    /// <summary>
    /// 设置基站数量
    /// </summary>
    public struct StationCapicity : ISendMessage
    {
        public byte Capicity;

        public StationCapicity(int capicity)
        {
            // Only the low 8 bits of the count are kept.
            Capicity = (byte)capicity;
        }

        public byte[] ToBytes()
        {
            return StationCommand.BuildFrame(StationMsgId.Capicity, Capicity);
        }
    }

    /// <summary>
    /// Result is the first payload byte of the reply frame, or 0 if the payload was empty; the
    /// other single-byte reply structs are filled the same way.
    /// </summary>
    public struct StationCapicityResponse
    {
        public byte Result;
    }

    /// <summary>
    /// 设置各基站高度(毫米)
    /// </summary>
    public struct StationHeight : ISendMessage
    {
        public byte StationNumber;
        public short[] Heights;

        public StationHeight(byte stationNumber, short[] heights)
        {
            StationNumber = stationNumber;
            Heights = heights;
        }

        public byte[] ToBytes()
        {
            // One count byte plus two bytes per height, so 3 stations give a 7-byte payload and an
            // 11-byte frame. Heights must hold at least StationNumber entries or the loop throws.
            byte[] payload = new byte[1 + StationNumber * 2];
            payload[0] = StationNumber;
            for (int i = 0; i < StationNumber; i++)
            {
                byte[] height = BitConverter.GetBytes(Heights[i]);
                payload[1 + i * 2] = height[0];
                payload[2 + i * 2] = height[1];
            }
            return StationCommand.BuildFrame(StationMsgId.Height, payload);
        }
    }

    public struct StationHeightResponse
    {
        public byte Response;
    }

    /// <summary>
    /// 基站标定
    /// </summary>
    public struct StationCalibrate : ISendMessage
    {
        public byte Mode;

        public StationCalibrate(byte mode)
        {
            Mode = mode;
        }

        public byte[] ToBytes()
        {
            return StationCommand.BuildFrame(StationMsgId.Calibrate, Mode);
        }
    }

    public struct StationCalibrateResponse
    {
        public byte Result;
    }

    /// <summary>
    /// 修改频段 type:StationCmdType mode:StationSendModes
    /// </summary>
    public struct StationBand : ISendMessage
    {
        public byte Type;
        public byte Mode;
        public byte Band;

        public StationBand(byte type, byte mode, byte band)
        {
            Type = type;
            Mode = mode;
            Band = band;
        }

        public byte[] ToBytes()
        {
            return StationCommand.BuildFrame(StationMsgId.Band, Type, Mode, Band);
        }
    }

    public struct StationBandResponse
    {
        public byte Result;
    }

    /// <summary>
    /// 修改基站或飞机编号
    /// </summary>
    public struct StationOrPlaneNumber : ISendMessage
    {
        public byte Mode;
        public ushort OldNumber;
        public ushort NewNumber;

        public StationOrPlaneNumber(byte mode, ushort oldNumber, ushort newNumber)
        {
            Mode = mode;
            OldNumber = oldNumber;
            NewNumber = newNumber;
        }

        public byte[] ToBytes()
        {
            byte[] oldBytes = BitConverter.GetBytes(OldNumber);
            byte[] newBytes = BitConverter.GetBytes(NewNumber);
            // The payload is mode, then the old number's low and high byte, then the new number's
            // low and high byte: 5 bytes in a 9-byte frame.
            return StationCommand.BuildFrame(StationMsgId.Number, Mode, oldBytes[0], oldBytes[1], newBytes[0], newBytes[1]);
        }
    }

    public struct StationOrPlaneNumberResponse
    {
        public byte Result;
    }
}

namespace GameMain
{
    /// <summary>
    /// 基站协议类型
    /// </summary>
    public enum StationSendModes : byte
    {
        Send_User8_MSG = 2,
        Send_6DM_All_Station = 3,
        Send_Single_Send_6DM = 6,
    }

    /// <summary>
    /// 基站指令类型
    /// </summary>
    public enum StationCmdType : byte
    {
        WRITE = 1,
        READ = 2,
    }
}

/*
 * Four PacketHandlerBase framings for base station data. 0xAA command replies are decoded into
 * response structs, and 0x54 frames carry a MAVLink packet. 0x68 and 0x7B frames are only
 * validated and consumed. Each GetPacketLength returns -1 until the bytes it needs for the length
 * are present, so UnPackMsg reports no packet and leaves the offset unchanged. Each ParseMsg
 * checks the frame's checksum or tail before producing anything, and only non-null results reach
 * Dispatch.
 */
using System;
using System.IO;
using MAVLink;
using NetMsgg.Common;

namespace StationMessage
{
    /// <summary>
    /// 基站指令封包: 0xAA 指令 总长度 数据... 累加校验
    /// </summary>
    public class StationPacketHandler_0xAA : PacketHandlerBase
    {
        /// <summary>
        /// The registered types are what ContainsType reports; parsing itself goes by the id byte
        /// in ParseMsg.
        /// </summary>
        public StationPacketHandler_0xAA()
        {
            RegisterType<UWBSystemInfos>();
            RegisterType<UWBPositionInfoResponse>();
            RegisterType<ScanDeviceResponse>();
            RegisterType<StationCapicityResponse>();
            RegisterType<StationHeightResponse>();
            RegisterType<StationCalibrateResponse>();
            RegisterType<StationBandResponse>();
            RegisterType<StationOrPlaneNumberResponse>();
        }

        public override bool Verify(byte[] ndata)
        {
            // Looks only at the first byte, without checking the rest of the frame.
            return ndata[0] == StationCommand.Header;
        }

        protected override int GetPacketLength(byte[] data, int offset)
        {
            // The length byte at offset+2 must be present. Lengths under 4 cannot hold header, id,
            // length and checksum, so they are rejected.
            if (data[offset] != StationCommand.Header || offset + 2 >= data.Length) return -1;
            int length = data[offset + 2];
            return length < StationCommand.FrameExtraLength ? -1 : length;
        }

        protected override bool ParseMsg(byte[] packet, out object msg)
        {
            msg = null;
            // The last byte must equal the wrapped sum of all other bytes, as
            // StationCommand.BuildFrame writes it.
            if (SumCheck(packet, 0, packet.Length - 1) != packet[packet.Length - 1]) return false;

            byte[] payload = new byte[packet.Length - StationCommand.FrameExtraLength];
            Array.Copy(packet, 3, payload, 0, payload.Length);
            // One-byte replies carry their result in the first payload byte; an empty payload
            // gives 0.
            byte result = payload.Length > 0 ? payload[0] : (byte)0;
            // Ids without a case, such as UpgradeState and SwitchMode, leave msg null, so the
            // frame is consumed but not dispatched.
            switch ((StationMsgId)packet[1])
            {
                case StationMsgId.SystemInfo:
                    msg = new UWBSystemInfos(payload);
                    break;
                case StationMsgId.PositionInfo:
                    msg = new UWBPositionInfoResponse(payload);
                    break;
                case StationMsgId.ScanDevice:
                    msg = new ScanDeviceResponse(payload);
                    break;
                case StationMsgId.Capicity:
                    msg = new StationCapicityResponse() { Result = result };
                    break;
                case StationMsgId.Height:
                    msg = new StationHeightResponse() { Response = result };
                    break;
                case StationMsgId.Calibrate:
                    msg = new StationCalibrateResponse() { Result = result };
                    break;
                case StationMsgId.Band:
                    msg = new StationBandResponse() { Result = result };
                    break;
                case StationMsgId.Number:
                    msg = new StationOrPlaneNumberResponse() { Result = result };
                    break;
            }
            return true;
        }
    }

    /// <summary>
    /// UWB转发的mavlink封包: 0x54 0xF1 0xFF*4 类型 编号 长度(2) mavlink数据 累加校验
    /// </summary>
    public class StationPacketHandler_0x54 : PacketHandlerBase
    {
        private readonly MavlinkParse m_MavlinkParse = new MavlinkParse();

        public StationPacketHandler_0x54()
        {
            RegisterType<mavlink_console_t>();
        }

        public override bool Verify(byte[] ndata)
        {
            return ndata[0] == 0x54;
        }

        protected override int GetPacketLength(byte[] data, int offset)
        {
            // Bytes up to offset+9 must be present so the two-byte length at offset+8 can be read.
            if (data[offset] != 0x54 || offset + 9 >= data.Length || data[offset + 1] != 0xF1) return -1;
            // 10 header bytes and 1 checksum byte surround the MAVLink data, so a length field of
            // 20 gives a 31-byte frame. BitConverter reads the length in machine byte order.
            return 11 + BitConverter.ToUInt16(data, offset + 8);
        }

        protected override bool ParseMsg(byte[] packet, out object msg)
        {
            msg = null;
            if (SumCheck(packet, 0, packet.Length - 1) != packet[packet.Length - 1]) return false;

            // Skips the 10 header bytes and the trailing checksum, leaving only the MAVLink
            // packet.
            using (var stream = new MemoryStream(packet, 10, packet.Length - 11))
            {
                // The packet's data object is what gets dispatched; a null packet leaves msg null
                // and the frame is only consumed.
                msg = m_MavlinkParse.ReadPacket(stream)?.data;
            }
            return true;
        }
    }

    /// <summary>
    /// WIFI数据包: 0x68 0xFF 类型 序号(2) 数据 累加校验 0x16, 固定255字节
    /// </summary>
    public class StationPacketHandler_0x68 : PacketHandlerBase
    {
        private const int PacketLength = 255;

        public override bool Verify(byte[] ndata)
        {
            return ndata[0] == 0x68;
        }

        protected override int GetPacketLength(byte[] data, int offset)
        {
            // Only the two leading bytes are checked here; the frame is always 255 bytes.
            if (data[offset] != 0x68 || offset + 1 >= data.Length || data[offset + 1] != 0xFF) return -1;
            return PacketLength;
        }

        protected override bool ParseMsg(byte[] packet, out object msg)
        {
            msg = null;
            // Byte 254 must be 0x16 and byte 253 the sum of bytes 2 to 252. A valid frame is
            // consumed but yields no message.
            return packet[PacketLength - 1] == 22 && SumCheck(packet, 2, PacketLength - 2) == packet[PacketLength - 2];
        }
    }

    /// <summary>
    /// 固件数据包: 0x7B 0x7B 模式 长度(2) 序号(2) 数据 0x7D 0x7D
    /// </summary>
    public class StationPacketHandler_0x7B : PacketHandlerBase
    {
        public override bool Verify(byte[] ndata)
        {
            return ndata[0] == 0x7B;
        }

        protected override int GetPacketLength(byte[] data, int offset)
        {
            // Bytes up to offset+4 must be present so the length at offset+3 can be read; this is
            // checked before the header bytes.
            if (offset + 4 >= data.Length || data[offset] != 0x7B || data[offset + 1] != 0x7B) return -1;
            // 2 header, 1 mode, 2 length, 2 sequence and 2 tail bytes add 9 to the data length, so
            // 100 data bytes give 109.
            return 9 + BitConverter.ToUInt16(data, offset + 3);
        }

        protected override bool ParseMsg(byte[] packet, out object msg)
        {
            msg = null;
            // Only the two 0x7D tail bytes are checked; there is no checksum here, and no message
            // is produced.
            return packet[packet.Length - 2] == 0x7D && packet[packet.Length - 1] == 0x7D;
        }
    }
}

// Stands in for MAVLink's C# library (MAVLinkMessage): one received v1/v2 frame, its header and its decoded message.
using System;

namespace MAVLink
{
    public class MAVLinkMessage
    {
        public const byte MAVLINK_STX = 0xFD;
        public const byte MAVLINK_STX_MAVLINK1 = 0xFE;
        public const int MAVLINK_CORE_HEADER_LEN = 9;
        public const int MAVLINK_CORE_HEADER_MAVLINK1_LEN = 5;
        public const int MAVLINK_NUM_CHECKSUM_BYTES = 2;
        public const int MAVLINK_SIGNATURE_BLOCK_LEN = 13;
        public const byte MAVLINK_IFLAG_SIGNED = 0x01;

        public byte[] buffer { get; }
        public bool ismavlink2 => buffer[0] == MAVLINK_STX;
        public byte header => buffer[0];
        public byte payloadlength => buffer[1];
        public byte incompat_flags => ismavlink2 ? buffer[2] : (byte)0;
        public byte compat_flags => ismavlink2 ? buffer[3] : (byte)0;
        public byte seq => ismavlink2 ? buffer[4] : buffer[2];
        public byte sysid => ismavlink2 ? buffer[5] : buffer[3];
        public byte compid => ismavlink2 ? buffer[6] : buffer[4];
        public uint msgid { get; }
        public ushort crc16 { get; }
        // the decoded mavlink_*_t struct (boxed); null when the dialect does not know msgid
        public object data { get; }

        // buffer: exactly one frame from its start byte (0xFD or 0xFE) through its checksum (and signature)
        public MAVLinkMessage(byte[] buffer)
        {
            this.buffer = buffer;
            if (buffer == null || buffer.Length < 1 || (buffer[0] != MAVLINK_STX && buffer[0] != MAVLINK_STX_MAVLINK1))
                throw new ArgumentException("Not a MAVLink frame");

            int headerLen = (ismavlink2 ? MAVLINK_CORE_HEADER_LEN : MAVLINK_CORE_HEADER_MAVLINK1_LEN) + 1;
            int length = payloadlength;
            if (buffer.Length < headerLen + length + MAVLINK_NUM_CHECKSUM_BYTES)
                throw new ArgumentException("MAVLink frame too short");

            msgid = ismavlink2 ? (uint)(buffer[7] | buffer[8] << 8 | buffer[9] << 16) : buffer[5];
            crc16 = (ushort)(buffer[headerLen + length] | buffer[headerLen + length + 1] << 8);

            message_info info = MAVLINK_MESSAGE_INFOS.GetMessageInfo(msgid);
            if (info.type == null) return;

            ushort crc = MavlinkCRC.crc_calculate(buffer, 1, headerLen - 1 + length);
            crc = MavlinkCRC.crc_accumulate(info.crc, crc);
            if (crc != crc16)
                throw new ArgumentException($"MAVLink frame crc fail: msgid={msgid}");

            data = MavlinkUtil.ByteArrayToStructure(buffer, headerLen, length, info.type);
        }
    }
}

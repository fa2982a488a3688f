// Stands in for MAVLink's C# library (MavlinkParse): reads frames from a stream, builds v1/v2 frames from message structs.
using System;
using System.IO;

namespace MAVLink
{
    public class MavlinkParse
    {
        private int packetcount;

        // Blocks until one whole frame is read (a frame split across reads is waited for). Bytes before a start byte and
        // frames failing their checksum are skipped. Returns null at the end of the stream.
        public MAVLinkMessage ReadPacket(Stream BaseStream)
        {
            while (true)
            {
                int stx;
                do
                {
                    stx = BaseStream.ReadByte();
                    if (stx < 0) return null;
                } while (stx != MAVLinkMessage.MAVLINK_STX && stx != MAVLinkMessage.MAVLINK_STX_MAVLINK1);

                bool v2 = stx == MAVLinkMessage.MAVLINK_STX;
                int headerLen = (v2 ? MAVLinkMessage.MAVLINK_CORE_HEADER_LEN : MAVLinkMessage.MAVLINK_CORE_HEADER_MAVLINK1_LEN) + 1;
                var head = new byte[headerLen];
                head[0] = (byte)stx;
                if (!ReadFully(BaseStream, head, 1, headerLen - 1)) return null;

                int length = head[1];
                int signature = v2 && (head[2] & MAVLinkMessage.MAVLINK_IFLAG_SIGNED) != 0 ? MAVLinkMessage.MAVLINK_SIGNATURE_BLOCK_LEN : 0;
                var frame = new byte[headerLen + length + MAVLinkMessage.MAVLINK_NUM_CHECKSUM_BYTES + signature];
                Buffer.BlockCopy(head, 0, frame, 0, headerLen);
                if (!ReadFully(BaseStream, frame, headerLen, frame.Length - headerLen)) return null;

                try
                {
                    return new MAVLinkMessage(frame);
                }
                catch (ArgumentException)
                {
                    // bad checksum: drop the frame, look for the next one
                }
            }
        }

        public byte[] GenerateMAVLinkPacket10(MAVLINK_MSG_ID messageType, object indata, byte sysid = 255, byte compid = 190, int sequence = -1)
        {
            message_info info = MAVLINK_MESSAGE_INFOS.GetMessageInfo((uint)messageType);
            byte[] payload = MavlinkUtil.StructureToByteArray(indata);
            const int headerLen = MAVLinkMessage.MAVLINK_CORE_HEADER_MAVLINK1_LEN + 1;
            var packet = new byte[headerLen + payload.Length + MAVLinkMessage.MAVLINK_NUM_CHECKSUM_BYTES];
            packet[0] = MAVLinkMessage.MAVLINK_STX_MAVLINK1;
            packet[1] = (byte)payload.Length;
            packet[2] = NextSequence(sequence);
            packet[3] = sysid;
            packet[4] = compid;
            packet[5] = (byte)messageType;
            Buffer.BlockCopy(payload, 0, packet, headerLen, payload.Length);
            WriteChecksum(packet, headerLen + payload.Length, info.crc);
            return packet;
        }

        public byte[] GenerateMAVLinkPacket20(MAVLINK_MSG_ID messageType, object indata, byte sysid = 255, byte compid = 190, int sequence = -1)
        {
            message_info info = MAVLINK_MESSAGE_INFOS.GetMessageInfo((uint)messageType);
            byte[] payload = MavlinkUtil.StructureToByteArray(indata);
            // MAVLink 2 drops the payload's trailing zero bytes (at least one byte stays)
            int length = payload.Length;
            while (length > 1 && payload[length - 1] == 0) length--;
            const int headerLen = MAVLinkMessage.MAVLINK_CORE_HEADER_LEN + 1;
            var packet = new byte[headerLen + length + MAVLinkMessage.MAVLINK_NUM_CHECKSUM_BYTES];
            uint msgid = (uint)messageType;
            packet[0] = MAVLinkMessage.MAVLINK_STX;
            packet[1] = (byte)length;
            // incompat_flags stay 0, so every frame built here is unsigned and carries no
            // signature block; the library's version takes a flag that sets the signed bit and
            // appends a signature.
            packet[2] = 0; // incompat_flags
            packet[3] = 0; // compat_flags
            packet[4] = NextSequence(sequence);
            packet[5] = sysid;
            packet[6] = compid;
            packet[7] = (byte)msgid;
            packet[8] = (byte)(msgid >> 8);
            packet[9] = (byte)(msgid >> 16);
            Buffer.BlockCopy(payload, 0, packet, headerLen, length);
            WriteChecksum(packet, headerLen + length, info.crc);
            return packet;
        }

        private byte NextSequence(int sequence)
        {
            if (sequence != -1) return (byte)sequence;
            return unchecked((byte)(System.Threading.Interlocked.Increment(ref packetcount) - 1));
        }

        private static void WriteChecksum(byte[] packet, int end, byte crcExtra)
        {
            ushort crc = MavlinkCRC.crc_calculate(packet, 1, end - 1);
            crc = MavlinkCRC.crc_accumulate(crcExtra, crc);
            packet[end] = (byte)crc;
            packet[end + 1] = (byte)(crc >> 8);
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = stream.Read(buffer, offset, count);
                if (n <= 0) return false;
                offset += n;
                count -= n;
            }
            return true;
        }
    }
}

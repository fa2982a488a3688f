// Stands in for MAVLink's C# library (MavlinkCRC): the X.25 checksum of MAVLink frames.
namespace MAVLink
{
    public static class MavlinkCRC
    {
        public const ushort X25_INIT_CRC = 0xffff;

        public static ushort crc_accumulate(byte b, ushort crc)
        {
            unchecked
            {
                byte ch = (byte)(b ^ (byte)(crc & 0x00ff));
                ch = (byte)(ch ^ (ch << 4));
                return (ushort)((crc >> 8) ^ (ch << 8) ^ (ch << 3) ^ (ch >> 4));
            }
        }

        // crc over buffer[start .. start+length-1]
        public static ushort crc_calculate(byte[] buffer, int start, int length)
        {
            ushort crc = X25_INIT_CRC;
            for (int i = start; i < start + length; i++)
                crc = crc_accumulate(buffer[i], crc);
            return crc;
        }
    }
}

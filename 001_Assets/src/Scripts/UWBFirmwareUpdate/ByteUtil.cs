/*
 * Converts between integers and byte arrays, always with the low byte first.
 */
using UnityEngine;

namespace UWBFirmwareUpdate
{
    public static class ByteUtil
    {
        public static int BytesToInt(byte[] bytes, int offset)
        {
            int res;
            // For example, the hex bytes 78 56 34 12 give 0x12345678.
            res = (bytes[offset] & 0xFF) | ((bytes[offset + 1] << 8) & 0xFF00) | ((bytes[offset + 2] << 16) & 0xFF0000) |
                  ((bytes[offset + 3] << 24) & unchecked((int)0xFF000000));
            return res;
        }

        public static int[] BytesToInts(byte[] bytes)
        {
            // The length must be a multiple of 4; a trailing partial group reads past the end and
            // throws.
            int[] ints = new int[(int)bytes.Length / 4];

            for (int i = 0; i < bytes.Length; i += 4)
            {
                int t = ByteUtil.BytesToInt(new byte[] { bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3] }, 0);

                ints[i / 4] = t;
            }

            return ints;
        }

        public static byte[] ShortToBytes(short value)
        {
            byte[] result = new byte[2];
            for (var i = 0; i < 2; i++)
            {
                // With i = 0 the high byte goes to index 1, and with i = 1 the low byte goes to
                // index 0, so 0x1234 gives {0x34, 0x12}.
                result[1 - i] = (byte)(value >> (8 * (1 - i)));
            }
            return result;
        }

        public static ushort BytesToUShort(byte[] bytes) {
            int res;
            // Reads only the first two bytes, low byte first.
            res = (bytes[0] & 0xFF) | ((bytes[1] << 8) & 0xFF00);
            return (ushort)res;
        }

        public static byte[] IntToBytesLH(int value)
        {
            byte[] result = new byte[4];
            result[0] = ((byte)(value & 0xff));
            result[1] = ((byte)((value >> 8) & 0xff));
            result[2] = ((byte)((value >> 16) & 0xff));
            result[3] = ((byte)((value >> 24) & 0xff));
            return result;
        }
    }
}

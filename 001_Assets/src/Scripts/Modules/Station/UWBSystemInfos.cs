/*
 * Decodes base station status and coordinate replies from 0xAA frame payloads. Both decoders cap
 * the station count at what the payload actually holds. A count byte larger than the data
 * therefore yields fewer entries instead of a read past the end.
 */
using System;

namespace StationMessage
{
    /// <summary>
    /// 单个基站信息
    /// </summary>
    [Serializable]
    public struct UWBStationInfo
    {
        /// <summary>
        /// Bytes per station: status, four software version bytes, hardware version, reserved.
        /// </summary>
        public const int Size = 7;

        /// <summary>
        /// 最高位:是否在线 低7位:电量
        /// </summary>
        public byte Status;
        public byte[] UWBSoftwareVersion;
        public byte UWBHardwareVersion;
        /// <summary>
        /// 0:基站关闭
        /// </summary>
        public byte Reserved;

        /// <summary>
        /// Reads seven bytes from offset, so data must reach offset+6.
        /// </summary>
        public UWBStationInfo(byte[] data, int offset)
        {
            Status = data[offset];
            UWBSoftwareVersion = new byte[4];
            Array.Copy(data, offset + 1, UWBSoftwareVersion, 0, 4);
            UWBHardwareVersion = data[offset + 5];
            Reserved = data[offset + 6];
        }
    }

    /// <summary>
    /// 基站系统信息: 频段 最大基站数 基站个数 各基站信息
    /// </summary>
    [Serializable]
    public struct UWBSystemInfos
    {
        public byte CurrentBand;
        public byte StationMaxNumber;
        public UWBStationInfo[] StationInfos;

        public UWBSystemInfos(byte[] payload)
        {
            CurrentBand = payload[0];
            StationMaxNumber = payload[1];
            // A 17-byte payload claiming 3 stations holds only (17-3)/7 = 2 whole entries, so 2
            // are read.
            int count = Math.Min(payload[2], (payload.Length - 3) / UWBStationInfo.Size);
            StationInfos = new UWBStationInfo[count];
            for (int i = 0; i < count; i++)
            {
                StationInfos[i] = new UWBStationInfo(payload, 3 + i * UWBStationInfo.Size);
            }
        }
    }

    /// <summary>
    /// 基站坐标: 基站个数 各基站x y z(float,米)
    /// </summary>
    public struct UWBPositionInfoResponse
    {
        public float[] Coordinates;

        public UWBPositionInfoResponse(byte[] payload)
        {
            // Each station takes 12 bytes, three floats read in machine byte order. A 25-byte
            // payload claiming 2 stations gives 2 stations and 6 floats.
            int count = Math.Min(payload[0], (payload.Length - 1) / 12);
            Coordinates = new float[count * 3];
            for (int i = 0; i < Coordinates.Length; i++)
            {
                Coordinates[i] = BitConverter.ToSingle(payload, 1 + i * 4);
            }
        }

        public UnityEngine.Vector3[] GetVPostions()
        {
            // Groups the flat list into x, y, z triples; a default struct with null Coordinates
            // gives an empty array.
            var positions = new UnityEngine.Vector3[Coordinates == null ? 0 : Coordinates.Length / 3];
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = new UnityEngine.Vector3(Coordinates[i * 3], Coordinates[i * 3 + 1], Coordinates[i * 3 + 2]);
            }
            return positions;
        }
    }
}

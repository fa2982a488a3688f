/*
 * Describes one firmware package: its version, file name, MD5 text, records, full size and two
 * force settings, with value equality over all seven fields.
 */
using GameFramework.DataTable;

namespace GameMain
{
    public struct LocalFirmwareInfo
    {
        public string FirmwareVersion;
        public string FirmwareFileName;
        public string FirmwareMD5Info;
        public string FirmwareRecords;
        public uint FirmwareFullSize;
        public byte Force;
        public string ForceVersion;

        /// <summary>
        /// String fields compare by value with ==, and two null strings count as equal.
        /// </summary>
        public bool Equals(LocalFirmwareInfo other) => FirmwareVersion == other.FirmwareVersion && FirmwareFileName == other.FirmwareFileName && FirmwareMD5Info == other.FirmwareMD5Info && FirmwareRecords == other.FirmwareRecords && FirmwareFullSize == other.FirmwareFullSize && Force == other.Force && ForceVersion == other.ForceVersion;
    }
}

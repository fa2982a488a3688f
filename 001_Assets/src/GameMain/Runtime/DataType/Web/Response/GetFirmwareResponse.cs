/*
 * Response packet 10036 that carries FirmwareInfos data; its Clear also drops UserData. The file
 * also declares FirmwareInfo and UWBFirmwareInfo, two serializable PackageInfo subclasses that add
 * no fields of their own.
 */
using System;

namespace GameMain
{
    [Web(10036)]
    public class GetFirmwareResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10036;

        public override int Id => EventId;

        
        public FirmwareInfos data;
        public override void Clear()
        {
            base.Clear();
            data = default;
            UserData = null;
        }
    }

    [Serializable]
    public class FirmwareInfo : PackageInfo
    {
    }

    [Serializable]
    public class UWBFirmwareInfo : PackageInfo
    {
    }
}

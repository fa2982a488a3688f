using System;

namespace GameMain
{
    [Serializable]
    public struct FirmwareInfos
    {
        /// <summary>/// 飞控固件/// </summary>
        public FirmwareInfo firm;
        /// <summary>/// UWB固件/// </summary>
        public UWBFirmwareInfo uwb;
    }
}

using System;

namespace GameMain
{
    /// <summary>
    /// Id 10044. Clear drops UserData as well as data.
    /// </summary>
    [Web(10044)]
    public class GetInstallPackageResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10044;

        public override int Id => EventId;

        
        public SoftwareInfo data;
        public override void Clear()
        {
            base.Clear();
            data = null;
            UserData = null;
        }
    }

    /// <summary>
    /// Pairs a package with its mode and the UI form it relates to.
    /// </summary>
    [Serializable]
    public class UpgradePackage
    {
        public PackageInfo PackageInfo;
        public PackageMode PackageMode;
        public UGuiForm RelatedUGuiForm;
    }

    [Serializable]
    public class SoftwareInfo : PackageInfo
    {
        public byte overReview;
    }

    public class PackageInfo
    {
        /// <summary>/// 下载地址/// </summary>
        public string storeurl;
        /// <summary>/// 包名/// </summary>
        public string filename;
        /// <summary>/// 包MD5/// </summary>
        public string md5;
        /// <summary>/// 包大小/// </summary>
        public uint filesize;
        /// <summary>/// 记录/// </summary>
        public string records;
        /// <summary>
        /// filesize and fullsize are both uint, so neither can hold more than 4,294,967,295.
        /// </summary>
        public uint fullsize;
        /// <summary>/// 版本号/// </summary>
        public string versionCode;
        /// <summary>/// 版本名/// </summary>
        public string versionName;
        /// <summary>/// 版本号/// </summary>
        public string version;
        /// <summary>/// 固件类型/// </summary>
        public string type;
        /// <summary>/// 1:强制升级/// </summary>
        public byte force;
        /// <summary>/// 强制升级版本名/// </summary>
        public string forceVname;
        /// <summary>/// 机型/// </summary>
        public int otypeId;
        /// <summary>/// 固件类型/// </summary>
        public string apiType;
    }
}

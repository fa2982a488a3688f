namespace GameMain
{
    /// <summary>
    /// 本地版本信息（Resources/Version.txt）。
    /// </summary>
    public class LocalVersionInfo
    {
        /// <summary>
        /// 是否使用内测版本号。
        /// </summary>
        public bool UseBetaVersion
        {
            get;
            set;
        }

        /// <summary>
        /// 内测版本号。
        /// </summary>
        public string BetaVersion
        {
            get;
            set;
        }

        /// <summary>
        /// 正式版本号。
        /// </summary>
        public string OfficialVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Scratch 版本号。
        /// </summary>
        public string ScratchVersion
        {
            get;
            set;
        }
    }
}

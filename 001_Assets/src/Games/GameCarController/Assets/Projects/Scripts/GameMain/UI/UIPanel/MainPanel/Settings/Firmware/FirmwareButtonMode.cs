namespace GameMain
{
    /// <summary>
    /// 固件下载/升级按钮状态
    /// </summary>
    public enum FirmwareButtonMode : byte
    {
        /// <summary>
        /// 设备未连接
        /// </summary>
        Disconnected,

        /// <summary>
        /// 设备已连接,但本地没下载过服务器固件,执行下载或升级操作
        /// </summary>
        DownloadOrUpgrade,

        /// <summary>
        /// 设备已连接,且本地已下载固件,拥有本地固件的最新版本
        /// </summary>
        LatestVersion,
    }
}

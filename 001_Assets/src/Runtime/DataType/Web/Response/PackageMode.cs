/*
 * Upgrade package kinds with implicit values 0 to 5 in declared order.
 */
namespace GameMain
{
    /// <summary>
    /// 升级包类型
    /// </summary>
    public enum PackageMode
    {
        UpgradeSoftware,
        DownloadFirmware,
        UpgradeFirmware,
        DownloadUWBFirmware,
        UpgradeUWBFirmware,
        BatchUpgradeFirmware,
    }
}

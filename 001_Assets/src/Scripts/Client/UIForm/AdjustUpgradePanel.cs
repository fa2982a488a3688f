/*
 * Drives the pilot-firmware and UWB-firmware upgrade buttons on the adjust screen. Each refresh
 * compares what the connected devices report against the downloaded package and sets each button
 * to one of three states: Disconnected, LatestVersion or DownloadOrUpgrade. The state also sets
 * the button's sprite, text colour and label. A click re-reads that state, runs the shared guard
 * checks, and only in DownloadOrUpgrade opens DownloadFormUI with an UpgradePackage built from the
 * locally stored firmware info. The owner drives the panel through Initialized and OnUpdate.
 */
using GameFramework.Resource;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 调整——升级面板
    /// </summary>
    public class AdjustUpgradePanel : UpgradeFirmwarePanel
    {
        protected override void OnUpgradeFirmwareButtonClick()
        {
            // With no link, the button stays interactable and the click opens the system Wi-Fi
            // settings instead of upgrading.
            if (m_UpgradeButtonMode == FirmwareButtonMode.Disconnected)
            {
                WiFiUtility.OpenWiFiSettings();
                return;
            }
            // The guards run in a fixed order: missing MD5, then package not downloaded, then a
            // drone in flight. Only the first failing one shows its tip, for 2.5 seconds.
            if (string.IsNullOrEmpty(m_FirmwareMD5Info))
            {
                string message = GameEntry.Localization.GetString("90026");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }
            if (!m_DownloadedFirmware)
            {
                string message = GameEntry.Localization.GetString("12309");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }
            if (GameEntry.DroneMgr.PilotInFlight(true))
            {   // 正在飞行中的无人机
                string message = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }
            // In LatestVersion nothing happens; that state also leaves the button
            // non-interactable.
            if (m_UpgradeButtonMode == FirmwareButtonMode.DownloadOrUpgrade)
            {
                // The package is rebuilt from GameEntry.ExternalData's stored local firmware info,
                // not from this panel's own fields.
                LocalFirmwareInfo localFirmwareInfo = GameEntry.ExternalData.LocalFirmwareInfo;
                FirmwareInfo firmwareInfo = new FirmwareInfo
                {
                    version = localFirmwareInfo.FirmwareVersion,
                    filename = localFirmwareInfo.FirmwareFileName,
                    md5 = localFirmwareInfo.FirmwareMD5Info,
                    records = localFirmwareInfo.FirmwareRecords,
                    fullsize = localFirmwareInfo.FirmwareFullSize
                };
                // BatchUpgradeFirmware tells the download form to treat this as a pilot firmware
                // upgrade. RelatedUGuiForm hands it the owning form.
                UpgradePackage upgradePackage = new UpgradePackage
                {
                    PackageMode = PackageMode.BatchUpgradeFirmware,
                    PackageInfo = firmwareInfo,
                    RelatedUGuiForm = m_UGuiForm
                };
                GameEntry.UI.OpenUIForm(UIFormId.DownloadFormUI, upgradePackage);
            }
        }

        /// <summary>
        /// Mirrors OnUpgradeFirmwareButtonClick but reads the UWB mode, MD5 and download flag and
        /// sends PackageMode.UpgradeUWBFirmware.
        /// </summary>
        protected override void OnUpgradeUWBFirmwareButtonClickEvent()
        {
            if (m_UpgradeUWBButtonMode == FirmwareButtonMode.Disconnected)
            {
                WiFiUtility.OpenWiFiSettings();
                return;
            }
            if (string.IsNullOrEmpty(m_UWBFirmwareMD5Info))
            {
                string message = GameEntry.Localization.GetString("90026");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }
            if (!m_DownloadedUWBFirmware)
            {
                string message = GameEntry.Localization.GetString("12309");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }
            if (GameEntry.DroneMgr.PilotInFlight(true))
            {   // 正在飞行中的无人机
                string message = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }
            if (m_UpgradeUWBButtonMode == FirmwareButtonMode.DownloadOrUpgrade)
            {
                LocalFirmwareInfo localFirmwareInfo = GameEntry.ExternalData.LocalUWBFirmwareInfo;
                UWBFirmwareInfo firmwareInfo = new UWBFirmwareInfo()
                {
                    version = localFirmwareInfo.FirmwareVersion,
                    filename = localFirmwareInfo.FirmwareFileName,
                    md5 = localFirmwareInfo.FirmwareMD5Info,
                    records = localFirmwareInfo.FirmwareRecords,
                    fullsize = localFirmwareInfo.FirmwareFullSize
                };
                UpgradePackage upgradePackage = new UpgradePackage
                {
                    PackageMode = PackageMode.UpgradeUWBFirmware,
                    PackageInfo = firmwareInfo,
                    RelatedUGuiForm = m_UGuiForm
                };
                GameEntry.UI.OpenUIForm(UIFormId.DownloadFormUI, upgradePackage);
            }
        }

        public void Initialized()
        {
            RefreshSystemVersion();
        }

        /// <summary>
        /// Forwards to the inherited OnUpdateFirmwarePanel; the owner calls it, it is not a Unity
        /// message.
        /// </summary>
        public void OnUpdate()
        {
            OnUpdateFirmwarePanel();
        }

        public void Shutdown()
        {
            
        }

        protected override void UpdatePilotFirmwareVersion()
        {
            // An empty drone dictionary puts the button in Disconnected, so a click can open the
            // Wi-Fi settings.
            LinkedPlane[] linkedPlanes = GameEntry.DroneMgr.UdpPlaneDict.Values.ToArray();
            if (linkedPlanes == null || linkedPlanes.Length == 0)
            {
                m_DeviceFirmwareVersionText.text = null;
                m_UpgradeButtonMode = FirmwareButtonMode.Disconnected;
                m_UpgradeFirmwareButton.interactable = true;
                m_UpgradeFirmwareButton.image.overrideSprite = m_DownloadSprite;
                m_UpgradeFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
                m_UpgradeFirmwareButtonText.text = GameEntry.Localization.GetString("12308");
                return;
            }
            // Starts at ushort.MaxValue so the first plane's versions replace it, unless a plane
            // reports 65535 for both.
            ushort systemVersion = ushort.MaxValue;
            ushort moduleVersion = ushort.MaxValue;
            bool developerMode = GameEntry.DroneMgr.DeveloperMode;
            // The target version has its dots stripped so it can be compared as text with the
            // zero-padded device string below.
            string compareVersion = m_FirmwareVersion.Replace(".", null);
            FirmwareButtonMode upgradeButtonMode = FirmwareButtonMode.LatestVersion;
            for (int i = 0; i < linkedPlanes.Length; i++)
            {
                // The system and firmware versions are always taken together from one plane. The
                // pair is replaced when either part is below the held pair, so the shown pair need
                // not hold the smallest value of each part taken separately.
                if (linkedPlanes[i].SystemVersion < systemVersion || 
                    linkedPlanes[i].FirmwareVersion < moduleVersion)
                {
                    systemVersion = linkedPlanes[i].SystemVersion;
                    moduleVersion = linkedPlanes[i].FirmwareVersion;
                }
                // Once one plane needs an upgrade, the mode stays DownloadOrUpgrade and later
                // planes are not compared.
                if (upgradeButtonMode == FirmwareButtonMode.LatestVersion)
                {
                    // Builds the device version string. For example, system 1203 and firmware 45
                    // give "12030045". If the stripped target were "12030046", the text comparison
                    // returns below zero and the plane needs an upgrade. In developer mode only an
                    // exact match counts as latest, so a newer device is also offered the package.
                    string version = string.Format("{0:D4}{1:D4}", linkedPlanes[i].SystemVersion, linkedPlanes[i].FirmwareVersion);
                    upgradeButtonMode = (developerMode ? version.CompareTo(compareVersion) == 0 : version.CompareTo(compareVersion) >= 0) 
                        ? FirmwareButtonMode.LatestVersion : FirmwareButtonMode.DownloadOrUpgrade;
                }
            }
            StringBuilder builder = new StringBuilder();
            // Splits each value into four decimal digits. For example, 1203 and 45 give
            // "1.2.0.3.0.0.4.5". A value of 10000 or more puts two digits in the first part, such
            // as 12345 giving 12.3.4.5.
            int sys_1 = systemVersion / 1000; // 千位
            builder.Append(string.Format("{0}.", sys_1));
            int sys_2 = systemVersion % 1000 / 100; // 百位
            builder.Append(string.Format("{0}.", sys_2));
            int sys_3 = systemVersion % 1000 % 100 / 10; // 十位
            builder.Append(string.Format("{0}.", sys_3));
            int sys_4 = systemVersion % 1000 % 100 % 10; // 个位
            builder.Append(string.Format("{0}.", sys_4));
            int mod_1 = moduleVersion / 1000; // 千位
            builder.Append(string.Format("{0}.", mod_1));
            int mod_2 = moduleVersion % 1000 / 100; // 百位
            builder.Append(string.Format("{0}.", mod_2));
            int mod_3 = moduleVersion % 1000 % 100 / 10; // 十位
            builder.Append(string.Format("{0}.", mod_3));
            int mod_4 = moduleVersion % 1000 % 100 % 10; // 个位
            builder.Append(string.Format("{0}", mod_4));
            string firmwareVersion = string.Format("{0}", builder);
            // The label shows the mainboard version, then a bold rich-text separator, then the
            // eight-part firmware version.
            m_DeviceFirmwareVersionText.text = string.Format("SoC{0}  <size=30><b>|</b></size>  V{1}", m_MainboardVersion, firmwareVersion);
            m_UpgradeButtonMode = upgradeButtonMode;
            // When already latest, the button is disabled and shows the downloaded sprite with
            // white text.
            if (m_UpgradeButtonMode == FirmwareButtonMode.LatestVersion)
            {
                m_UpgradeFirmwareButton.interactable = false;
                m_UpgradeFirmwareButton.image.overrideSprite = m_DownloadedSprite;
                m_UpgradeFirmwareButtonText.color = Color.white;
                m_UpgradeFirmwareButtonText.text = GameEntry.Localization.GetString("12314");
                return;
            }
            m_UpgradeFirmwareButton.interactable = true;
            m_UpgradeFirmwareButton.image.overrideSprite = m_DownloadSprite;
            m_UpgradeFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
            m_UpgradeFirmwareButtonText.text = GameEntry.Localization.GetString("62501"); 
        }
        
        protected override void UpdateUWBFirmwareVersion()
        {
            // The station must be online and report at least one station entry; otherwise the UWB
            // button goes to Disconnected.
            StationMessage.UWBStationInfo[] uwbStationInfos = GameEntry.StationModule.UWBSystemInfos.StationInfos;
            bool isDisconnected = !GameEntry.StationModule.IsStationOnline;
            if (isDisconnected || uwbStationInfos == null || uwbStationInfos.Length == 0)
            {
                m_DeviceUWBFirmwareVersionText.text = null;
                m_UpgradeUWBButtonMode = FirmwareButtonMode.Disconnected;
                m_UpgradeUWBFirmwareButton.interactable = true;
                m_UpgradeUWBFirmwareButton.image.overrideSprite = m_DownloadSprite;
                m_UpgradeUWBFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
                m_UpgradeUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12343");
                return;
            }
            int result;
            // Only the first station's version is read, and it must be exactly four bytes to be
            // used.
            byte[] softwareVersions = uwbStationInfos[0].UWBSoftwareVersion;
            bool isAllocated = softwareVersions != null && softwareVersions.Length == 4;
            bool isDownloaded = m_UWBFirmwareInfo != null && !string.IsNullOrEmpty(m_UWBFirmwareInfo.filename);
            if (isAllocated && isDownloaded)
            {
                string localUWBVersion = string.Format("V{0}.{1}.{2}.{3}",
                    softwareVersions[0],
                    softwareVersions[1],
                    softwareVersions[2],
                    softwareVersions[3]);
                m_DeviceUWBFirmwareVersionText.text = localUWBVersion;
                // The target comes from the integers the regex helper returns for the package
                // filename. If it does not yield exactly four, the target equals the device
                // version, which counts as latest.
                System.Collections.Generic.List<int> compares = RegexUtility.GetMultiIntValue(m_UWBFirmwareInfo.filename);
                string compareVersion = compares.Count == 4 ? string.Format("V{0}.{1}.{2}.{3}", compares[0], compares[1], compares[2], compares[3]) : localUWBVersion;
                result = localUWBVersion.CompareTo(compareVersion);
            }
            else
            {
                // Without a usable device version or a downloaded package, the label shows eight
                // zero parts and result 0 marks the button as latest.
                m_DeviceUWBFirmwareVersionText.text = "V0.0.0.0.0.0.0.0";
                result = 0;
            }
            // Developer mode accepts only an exact match; otherwise a device at or above the
            // target is latest.
            bool compareResult = GameEntry.DroneMgr.DeveloperMode ? result == 0 : result >= 0;
            m_UpgradeUWBButtonMode = compareResult ? FirmwareButtonMode.LatestVersion : FirmwareButtonMode.DownloadOrUpgrade;
            if (m_UpgradeUWBButtonMode == FirmwareButtonMode.LatestVersion)
            {
                m_UpgradeUWBFirmwareButton.interactable = false;
                m_UpgradeUWBFirmwareButton.image.overrideSprite = m_DownloadedSprite;
                m_UpgradeUWBFirmwareButtonText.color = Color.white;
                m_UpgradeUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12314");
                return;
            }
            m_UpgradeUWBFirmwareButton.interactable = true;
            m_UpgradeUWBFirmwareButton.image.overrideSprite = m_DownloadSprite;
            m_UpgradeUWBFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
            m_UpgradeUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12344");
        }
    }
}

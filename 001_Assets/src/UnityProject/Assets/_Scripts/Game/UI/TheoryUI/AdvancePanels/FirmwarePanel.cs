/*
 * Runs the firmware page. It shows the firmware versions of the linked drone and the UWB ground
 * station, compares each with a target version held by the base class, and sets each upgrade
 * button to Disconnected, LatestVersion or DownloadOrUpgrade. A click on an upgrade button runs a
 * series of checks. When every check passes, it opens the upgrade form with a package built from
 * the locally stored firmware info. RefreshSystemVersion also fetches the drone's flight log list
 * over HTTP in a coroutine and binds it to a reused pool of FlightLogItem rows. Rows report the
 * downloads they start back to the panel, which keeps a path-to-download map until
 * RecycleFirmwarePanel clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using GameFramework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;

namespace GameMain
{
    public class FirmwarePanel : UpgradeFirmwarePanel
    {
        /// <summary>
        /// Scene references for the flight log area: the tip background and text shown when there
        /// is no list, the scroll view, the row prefab and the parent that holds the rows.
        /// </summary>
        [Header("飞控日志")]
        [SerializeField] private Image m_FlightLogBackground = null;
        [SerializeField] private Text m_FlightLogTipsText = null;
        [SerializeField] private RectTransform m_FlightLogScrollViewRect = null;
        [SerializeField] private FlightLogItem m_FlightLogItemPrefab = null;
        [SerializeField] private RectTransform m_FlightLogItemParent = null;

        /// <summary>
        /// Rows under m_FlightLogItemParent, including inactive ones. It is read again after rows
        /// are instantiated, so the update and shutdown passes reach every row.
        /// </summary>
        private FlightLogItem[] m_FlightLogItems = null;
        /// <summary>
        /// The pending list request, kept so that a new refresh or a shutdown can stop it before
        /// its callback rebuilds the rows.
        /// </summary>
        private Coroutine m_FlightLogCoroutine = null;
        /// <summary>
        /// Maps a log file path to the serial id returned by GameEntry.Download.AddDownload, so
        /// rows can ask whether their file is downloading. It outlives row rebuilds and shutdown,
        /// and only RecycleFirmwarePanel clears it.
        /// </summary>
        private readonly Dictionary<string, int> m_FlightLogDict = new Dictionary<string, int>();

        public Sprite DownloadSprite
        {
            get { return m_DownloadSprite; }
        }

        public Sprite DownloadedSprite
        {
            get { return m_DownloadedSprite; }
        }

        /// <summary>
        /// The checks run in a fixed order, and each failure returns after one tip. A disconnected
        /// button opens the WiFi settings. After that, missing MD5 text, a firmware not yet
        /// downloaded, or a linked drone that is neither free nor idle each block the upgrade.
        /// </summary>
        protected override void OnUpgradeFirmwareButtonClick()
        {
            if (m_UpgradeButtonMode == FirmwareButtonMode.Disconnected)
            {
                WiFiUtility.OpenWiFiSettings();
                return;
            }

            if (string.IsNullOrEmpty(m_FirmwareMD5Info))
            {
                string content = GameEntry.Localization.GetString("90026"); //您的固件有误，请下载最新固件进行升级！
                GameEntry.ShowMessageMgr.ShowBlackTip(content, 2.5f);
                return;
            }

            if (!m_DownloadedFirmware)
            {
                string content = GameEntry.Localization.GetString("12309"); //请先下载最新固件！
                GameEntry.ShowMessageMgr.ShowBlackTip(content, 2.5f);
                return;
            }

            if (LinkedPlane != null && (LinkedPlane.DroneStatus != (byte)DroneStateMode.DroneState_Free &&
                LinkedPlane.DroneStatus != (byte)DroneStateMode.DroneState_Idle))
            {
                string content = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(content, 2.5f);
                return;
            }

            // Only DownloadOrUpgrade opens the form. In LatestVersion mode a click does nothing
            // here, and UpdatePilotFirmwareVersion also makes the button non-interactable in that
            // mode.
            if (m_UpgradeButtonMode == FirmwareButtonMode.DownloadOrUpgrade)
            {
                // The package is filled from the locally stored firmware info, copied field by
                // field into a FirmwareInfo, rather than from the version shown on the panel.
                LocalFirmwareInfo localFirmwareInfo = GameEntry.ExternalData.LocalFirmwareInfo;

                FirmwareInfo upgradePackageInfo = new FirmwareInfo();
                upgradePackageInfo.version = localFirmwareInfo.FirmwareVersion;
                upgradePackageInfo.filename = localFirmwareInfo.FirmwareFileName;
                upgradePackageInfo.md5 = localFirmwareInfo.FirmwareMD5Info;
                upgradePackageInfo.records = localFirmwareInfo.FirmwareRecords;
                upgradePackageInfo.fullsize = localFirmwareInfo.FirmwareFullSize;

                UpgradePackage upgradePackage = new UpgradePackage();
                upgradePackage.PackageMode = PackageMode.UpgradeFirmware;
                upgradePackage.PackageInfo = upgradePackageInfo;
                upgradePackage.RelatedUGuiForm = m_UGuiForm;

                GameEntry.UI.OpenUIForm(UIFormId.UpgradeFirmwareForm, upgradePackage);
            }
        }

        /// <summary>
        /// Follows the same order as OnUpgradeFirmwareButtonClick, using the UWB MD5 and downloaded
        /// flags. The flight check differs: it asks GameEntry.DroneMgr.PilotInFlight(true) instead
        /// of reading one linked plane's state.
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
                string content = GameEntry.Localization.GetString("90026");
                GameEntry.ShowMessageMgr.ShowBlackTip(content, 2.5f);
                return;
            }

            if (!m_DownloadedUWBFirmware)
            {
                string content = GameEntry.Localization.GetString("12309");
                GameEntry.ShowMessageMgr.ShowBlackTip(content, 2.5f);
                return;
            }

            if (GameEntry.DroneMgr.PilotInFlight(true))
            {
                string content = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(content, 2.5f);
                return;
            }

            // The UWB package reuses the same form, which tells it apart from drone firmware by
            // PackageMode.UpgradeUWBFirmware.
            if (m_UpgradeUWBButtonMode == FirmwareButtonMode.DownloadOrUpgrade)
            {
                LocalFirmwareInfo localUWBFirmwareInfo = GameEntry.ExternalData.LocalUWBFirmwareInfo;

                UWBFirmwareInfo upgradePackageInfo = new UWBFirmwareInfo();
                upgradePackageInfo.version = localUWBFirmwareInfo.FirmwareVersion;
                upgradePackageInfo.filename = localUWBFirmwareInfo.FirmwareFileName;
                upgradePackageInfo.md5 = localUWBFirmwareInfo.FirmwareMD5Info;
                upgradePackageInfo.records = localUWBFirmwareInfo.FirmwareRecords;
                upgradePackageInfo.fullsize = localUWBFirmwareInfo.FirmwareFullSize;

                UpgradePackage upgradePackage = new UpgradePackage();
                upgradePackage.PackageMode = PackageMode.UpgradeUWBFirmware;
                upgradePackage.PackageInfo = upgradePackageInfo;
                upgradePackage.RelatedUGuiForm = m_UGuiForm;

                GameEntry.UI.OpenUIForm(UIFormId.UpgradeFirmwareForm, upgradePackage);
            }
        }

        /// <summary>
        /// The base version refresh runs first, then a fresh flight log list request starts for the
        /// linked plane.
        /// </summary>
        public override void RefreshSystemVersion()
        {
            base.RefreshSystemVersion();

            InitFlightLogItems();
        }

        /// <summary>
        /// After the base update, only the active flight log rows get an update pass.
        /// </summary>
        public override void OnUpdateFirmwarePanel()
        {
            base.OnUpdateFirmwarePanel();

            UpdateFlightLogItems();
        }

        /// <summary>
        /// Stops any pending list request so its callback cannot rebuild rows after shutdown, then
        /// shuts every cached row down. The path-to-download map is kept.
        /// </summary>
        public override void ShutdownFirmwarePanel()
        {
            base.ShutdownFirmwarePanel();

            if (m_FlightLogCoroutine != null)
            { StopCoroutine(m_FlightLogCoroutine); }
            m_FlightLogCoroutine = null;

            ShutdownFlightLogItems();
        }

        /// <summary>
        /// Forgets every recorded download, so from then on each row's check reports its file as
        /// not downloading.
        /// </summary>
        public void RecycleFirmwarePanel()
        { m_FlightLogDict.Clear(); }

        /// <summary>
        /// 更新飞控固件版本
        /// </summary>
        protected override void UpdatePilotFirmwareVersion()
        {
            // With no plane, the button shows the disconnected text and stays interactable,
            // because a click then opens the WiFi settings.
            if (LinkedPlane == null)
            {
                m_DeviceFirmwareVersionText.text = null;

                m_UpgradeButtonMode = FirmwareButtonMode.Disconnected;
                m_UpgradeFirmwareButton.interactable = true;
                m_UpgradeFirmwareButton.image.overrideSprite = m_DownloadSprite;
                m_UpgradeFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
                m_UpgradeFirmwareButtonText.text = GameEntry.Localization.GetString("12308");

                return;
            }

            StringBuilder builder = new StringBuilder();

            int systemVer01 = LinkedPlane.SystemVersion / 1000;
            builder.Append(string.Format("{0}.", systemVer01));

            int systemVer02 = (LinkedPlane.SystemVersion % 1000) / 100;
            builder.Append(string.Format("{0}.", systemVer02));

            int systemVer03 = ((LinkedPlane.SystemVersion % 1000) % 100) / 10;
            builder.Append(string.Format("{0}.", systemVer03));

            int systemVer04 = ((LinkedPlane.SystemVersion % 1000) % 100) % 10;
            builder.Append(string.Format("{0}.", systemVer04));

            int firmwareVer01 = LinkedPlane.FirmwareVersion / 1000;
            builder.Append(string.Format("{0}.", firmwareVer01));

            int firmwareVer02 = (LinkedPlane.FirmwareVersion % 1000) / 100;
            builder.Append(string.Format("{0}.", firmwareVer02));

            int firmwareVer03 = ((LinkedPlane.FirmwareVersion % 1000) % 100) / 10;
            builder.Append(string.Format("{0}.", firmwareVer03));

            int firmwareVer04 = ((LinkedPlane.FirmwareVersion % 1000) % 100) % 10;
            builder.Append(string.Format("{0}", firmwareVer04));

            string droneFirmwareVersion = string.Format("{0}", builder);
            // Shows the mainboard version, a large bar separator and the built version. Only the
            // built string takes part in the comparison below.
            m_DeviceFirmwareVersionText.text = string.Format("SoC{0}  {1}  V{2}", m_MainboardVersion, "<size=30><b>|</b></size>", droneFirmwareVersion);
            // This is a string comparison against m_FirmwareVersion, so the result follows the
            // order of characters rather than the numeric value of each part.
            int result = droneFirmwareVersion.CompareTo(m_FirmwareVersion);

            // In developer mode only an exact match counts as latest, so any different version can
            // be flashed. Otherwise a device string at or after the target counts as latest. For
            // example, "1.2.3.4.5.6.7.9" against "1.2.3.4.5.6.7.8" gives a result above 0: latest
            // in normal mode, upgrade offered in developer mode.
            bool isVersionEqual = GameEntry.DroneMgr.DeveloperMode ? result == 0 : result >= 0;
            m_UpgradeButtonMode = isVersionEqual ? FirmwareButtonMode.LatestVersion : FirmwareButtonMode.DownloadOrUpgrade;

            // The latest state disables the button and shows the downloaded sprite with white
            // text. The other state enables it with the download sprite and dark text.
            if (m_UpgradeButtonMode == FirmwareButtonMode.LatestVersion)
            {
                m_UpgradeFirmwareButton.interactable = false;
                m_UpgradeFirmwareButton.image.overrideSprite = m_DownloadedSprite;
                m_UpgradeFirmwareButtonText.color = Color.white;
                m_UpgradeFirmwareButtonText.text = GameEntry.Localization.GetString("12314");
            }
            else
            {
                m_UpgradeFirmwareButton.interactable = true;
                m_UpgradeFirmwareButton.image.overrideSprite = m_DownloadSprite;
                m_UpgradeFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
                m_UpgradeFirmwareButtonText.text = GameEntry.Localization.GetString("12307");
            }
        }

        /// <summary>
        /// 更新UWB固件版本
        /// </summary>
        protected override void UpdateUWBFirmwareVersion()
        {
            // Only the first station entry is read. An offline station or a null or empty list
            // puts the UWB button into Disconnected.
            var systemFirmwareInfos = GameEntry.StationModule.UWBSystemInfos.StationInfos;
            if (!GameEntry.StationModule.IsStationOnline || systemFirmwareInfos == null || systemFirmwareInfos.Length == 0)
            {
                m_DeviceUWBFirmwareVersionText.text = null;

                m_UpgradeUWBButtonMode = FirmwareButtonMode.Disconnected;
                m_UpgradeUWBFirmwareButton.interactable = true;
                m_UpgradeUWBFirmwareButton.image.overrideSprite = m_DownloadSprite;
                m_UpgradeUWBFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
                m_UpgradeUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12343");

                return;
            }

            int result = 0;
            byte[] uwbSoftwareVersion = systemFirmwareInfos[0].UWBSoftwareVersion;
            // The device version counts only when it is exactly four bytes, shown as V plus the
            // four byte values joined by dots. A target exists only when m_UWBFirmwareInfo has a
            // file name.
            bool isGetVersionSuccess = uwbSoftwareVersion != null && uwbSoftwareVersion.Length == 4;
            bool isServerFirmware = m_UWBFirmwareInfo != null && !string.IsNullOrEmpty(m_UWBFirmwareInfo.filename);
            if (isGetVersionSuccess && isServerFirmware)
            {
                string uwbSoftwareVersionText = string.Format("V{0}.{1}.{2}.{3}", uwbSoftwareVersion[0], uwbSoftwareVersion[1], uwbSoftwareVersion[2], uwbSoftwareVersion[3]);
                m_DeviceUWBFirmwareVersionText.text = uwbSoftwareVersionText;

                // The target comes from the integers RegexUtility.GetMultiIntValue returns for the
                // file name. If there are not exactly four, the device text is reused, so the
                // comparison gives 0 and the station counts as up to date.
                List<int> nameVersions = RegexUtility.GetMultiIntValue(m_UWBFirmwareInfo.filename);
                string firmwareVersion = nameVersions.Count == 4 ? string.Format("V{0}.{1}.{2}.{3}", nameVersions[0], nameVersions[1], nameVersions[2], nameVersions[3]) : uwbSoftwareVersionText;
                result = uwbSoftwareVersionText.CompareTo(firmwareVersion);
            }
            else
            {
                // When either input is missing, result is 0, which both modes treat as latest, so
                // the UWB button ends disabled.
                m_DeviceUWBFirmwareVersionText.text = "V0.0.0.0.0.0.0.0"; // 开机获取版本失败或UWB地面站固件名称无效，显示为全零
                result = 0;
            }

            bool isVersionEqual = GameEntry.DroneMgr.DeveloperMode ? result == 0 : result >= 0;
            m_UpgradeUWBButtonMode = isVersionEqual ? FirmwareButtonMode.LatestVersion : FirmwareButtonMode.DownloadOrUpgrade;

            if (m_UpgradeUWBButtonMode == FirmwareButtonMode.LatestVersion)
            {
                m_UpgradeUWBFirmwareButton.interactable = false;
                m_UpgradeUWBFirmwareButton.image.overrideSprite = m_DownloadedSprite;
                m_UpgradeUWBFirmwareButtonText.color = Color.white;
                m_UpgradeUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12314");
            }
            else
            {
                m_UpgradeUWBFirmwareButton.interactable = true;
                m_UpgradeUWBFirmwareButton.image.overrideSprite = m_DownloadSprite;
                m_UpgradeUWBFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f, 1f);
                m_UpgradeUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12344");
            }
        }

        /// <summary>
        /// Sends a GET request and hands the download handler to the callback on success and also
        /// on connection, protocol and data processing errors. The callback then judges the body
        /// text alone.
        /// </summary>
        private IEnumerator GetUnityWebRequestResult(string url, Action<DownloadHandler> callback)
        {
            UnityWebRequest webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();

            switch (webRequest.result)
            {
                case UnityWebRequest.Result.Success:
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                case UnityWebRequest.Result.DataProcessingError:
                    callback?.Invoke(webRequest.downloadHandler);
                    break;
            }
        }

        /// <summary>
        /// With no plane, the no-log tip is shown and no request is made. Otherwise any earlier
        /// request is stopped first, so only the newest response rebuilds the rows.
        /// </summary>
        private void InitFlightLogItems()
        {
            if (LinkedPlane == null)
            {
                m_FlightLogScrollViewRect.gameObject.SetActive(false);
                m_FlightLogBackground.enabled = true;
                m_FlightLogTipsText.text = GameEntry.Localization.GetString("12311"); // 暂无日志文件
                return;
            }

            m_FlightLogScrollViewRect.gameObject.SetActive(true);
            m_FlightLogBackground.enabled = false;
            m_FlightLogTipsText.text = null;

            if (m_FlightLogCoroutine != null)
            { StopCoroutine(m_FlightLogCoroutine); }

            string ip = LinkedPlane?.IPAddressString;
            // The list is requested from the plane's own IP address on port 12346.
            // UpdateFlightLogInfoList reads the reply body as JSON.
            string url = "http://" + ip + ":12346/http.cgi?media_type=2";
            m_FlightLogCoroutine = StartCoroutine(GetUnityWebRequestResult(url, UpdateFlightLogInfoList));
        }

        /// <summary>
        /// Only active rows receive OnUpdate, so rows hidden by HideFlightLogItem are left
        /// untouched.
        /// </summary>
        private void UpdateFlightLogItems()
        {
            if (m_FlightLogItems == null || m_FlightLogItems.Length == 0)
            { return; }

            for (int i = 0; i < m_FlightLogItems.Length; i++)
            {
                if (m_FlightLogItems[i].gameObject.activeSelf)
                { m_FlightLogItems[i].OnUpdate(m_DownloadSprite, m_DownloadedSprite); }
            }
        }

        /// <summary>
        /// Every cached row is shut down, whether active or hidden.
        /// </summary>
        private void ShutdownFlightLogItems()
        {
            if (m_FlightLogItems == null || m_FlightLogItems.Length == 0)
            { return; }

            for (int i = 0; i < m_FlightLogItems.Length; i++)
            { m_FlightLogItems[i].Shutdown(); }
        }

        /// <summary>
        /// An empty body shows the no-log tip. A body that LitJson cannot map to LogInfoList, or an
        /// exception thrown while binding rows, shows the parse-error tip and logs the exception.
        /// </summary>
        private void UpdateFlightLogInfoList(DownloadHandler downloadHandler)
        {
            if (string.IsNullOrEmpty(downloadHandler.text))
            {
                m_FlightLogScrollViewRect.gameObject.SetActive(false);
                m_FlightLogBackground.enabled = true;
                m_FlightLogTipsText.text = GameEntry.Localization.GetString("12311"); // 暂无日志文件
            }
            else
            {
                try
                {
                    // The scroll view is switched on before parsing, and the catch switches it off
                    // again on failure.
                    m_FlightLogScrollViewRect.gameObject.SetActive(true);
                    m_FlightLogBackground.enabled = false;
                    m_FlightLogTipsText.text = null;

                    LogInfoList logInfoList = JsonMapper.ToObject<LogInfoList>(downloadHandler.text);
                    ShowOrHideFlightLogItems(logInfoList);
                }
                catch (Exception ex)
                {
                    m_FlightLogScrollViewRect.gameObject.SetActive(false);
                    m_FlightLogBackground.enabled = true;
                    m_FlightLogTipsText.text = GameEntry.Localization.GetString("12316"); // 日志文件列表解析异常
                    Debug.LogError(string.Format("飞行日志列表解析异常,Exception={0}", ex));
                }
            }
        }

        /// <summary>
        /// A null or empty loglist shows its own empty-list tip. Otherwise the logs are sorted in
        /// place in descending order of date before they are bound to rows in that order.
        /// </summary>
        private void ShowOrHideFlightLogItems(LogInfoList logInfoList)
        {
            int flightLogLength = logInfoList.loglist == null ? 0 : logInfoList.loglist.Length;
            if (flightLogLength == 0)
            {
                m_FlightLogScrollViewRect.gameObject.SetActive(false);
                m_FlightLogBackground.enabled = true;
                m_FlightLogTipsText.text = GameEntry.Localization.GetString("12317");
                return;
            }

            LogInfo[] logInfos = logInfoList.loglist;
            Array.Sort(logInfos, (info01, info02) => { return info02.date.CompareTo(info01.date); });

            m_FlightLogScrollViewRect.gameObject.SetActive(true);
            m_FlightLogBackground.enabled = false;
            m_FlightLogTipsText.text = null;

            // Inactive rows are included, so rows hidden by an earlier, longer list can be reused.
            m_FlightLogItems = m_FlightLogItemParent.GetComponentsInChildren<FlightLogItem>(true);
            int flightLogItemsLength = m_FlightLogItems.Length;

            // For example, 3 rows and 5 logs reuse rows 0 to 2 and instantiate two more, while 5
            // rows and 3 logs fill rows 0 to 2 and hide rows 3 and 4. Equal counts take the first
            // branch and create nothing.
            if (flightLogItemsLength <= flightLogLength)
            { ShowFlightLogItem(flightLogLength, flightLogItemsLength, logInfos); }
            else
            { HideFlightLogItem(flightLogLength, flightLogItemsLength, logInfos); }
        }

        /// <summary>
        /// Each log is converted with ConvertLogInfo before binding. Existing rows are activated
        /// and rebound, and logs beyond the row count get new rows under m_FlightLogItemParent.
        /// </summary>
        private void ShowFlightLogItem(int flightLogLength, int flightLogItemsLength, LogInfo[] logInfos)
        {
            for (int i = 0; i < flightLogLength; i++)
            {
                LogInfo logInfo = logInfos[i].ConvertLogInfo();

                if (i < flightLogItemsLength)
                {
                    m_FlightLogItems[i].gameObject.SetActive(true);
                    m_FlightLogItems[i].Initialize(logInfo, m_DownloadSprite, m_DownloadedSprite);
                    // Removing each handler before adding it means a reused row never holds the
                    // same handler twice.
                    m_FlightLogItems[i].RefreshDownloadDictEvent -= OnRefreshDownloadDictEvent;
                    m_FlightLogItems[i].RefreshDownloadDictEvent += OnRefreshDownloadDictEvent;
                    m_FlightLogItems[i].CheckDownloadingEvent -= OnCheckDownloadingEvent;
                    m_FlightLogItems[i].CheckDownloadingEvent += OnCheckDownloadingEvent;
                }
                else
                {
                    FlightLogItem overviewItem = UnityEngine.Object.Instantiate(m_FlightLogItemPrefab, m_FlightLogItemParent);
                    overviewItem.Initialize(logInfo, m_DownloadSprite, m_DownloadedSprite);
                    overviewItem.RefreshDownloadDictEvent -= OnRefreshDownloadDictEvent;
                    overviewItem.RefreshDownloadDictEvent += OnRefreshDownloadDictEvent;
                    overviewItem.CheckDownloadingEvent -= OnCheckDownloadingEvent;
                    overviewItem.CheckDownloadingEvent += OnCheckDownloadingEvent;
                }
            }

            // Read again so m_FlightLogItems includes the rows just instantiated. The update and
            // shutdown passes work from this array.
            m_FlightLogItems = m_FlightLogItemParent.GetComponentsInChildren<FlightLogItem>(true);
        }

        /// <summary>
        /// Rows past the log count are deactivated but kept, so a later, longer list can reuse
        /// them.
        /// </summary>
        private void HideFlightLogItem(int flightLogLength, int flightLogItemsLength, LogInfo[] logInfos)
        {
            for (int i = 0; i < flightLogItemsLength; i++)
            {
                if (i >= flightLogLength)
                { m_FlightLogItems[i].gameObject.SetActive(false); }
                else
                {
                    LogInfo logInfo = logInfos[i].ConvertLogInfo();

                    m_FlightLogItems[i].gameObject.SetActive(true);
                    m_FlightLogItems[i].Initialize(logInfo, m_DownloadSprite, m_DownloadedSprite);
                    m_FlightLogItems[i].RefreshDownloadDictEvent -= OnRefreshDownloadDictEvent;
                    m_FlightLogItems[i].RefreshDownloadDictEvent += OnRefreshDownloadDictEvent;
                    m_FlightLogItems[i].CheckDownloadingEvent -= OnCheckDownloadingEvent;
                    m_FlightLogItems[i].CheckDownloadingEvent += OnCheckDownloadingEvent;
                }
            }
        }

        /// <summary>
        /// Starts the download a row asks for and records its serial id under the file path,
        /// replacing any id stored earlier for that path.
        /// </summary>
        private void OnRefreshDownloadDictEvent(string filePath, string url)
        {
            int serialId = GameEntry.Download.AddDownload(filePath, url);
            UpdateFlightLogDict(filePath, serialId);
        }

        /// <summary>
        /// Returns 1 when a serial id is recorded for the path and GameEntry.Download still reports
        /// a valid DownloadInfo for it. Unknown paths and a cleared map give 0.
        /// </summary>
        private byte OnCheckDownloadingEvent(string filePath)
        {
            if (ContainsFlightLogPath(filePath, out int serialId))
            {
                DownloadInfo downloadInfo = GameEntry.Download.GetDownloadInfo(serialId);
                if (!downloadInfo.IsValid)
                    return 0;
                else
                    return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// A null or empty key never matches, and value is 0 whenever the result is false.
        /// </summary>
        private bool ContainsFlightLogPath(string key, out int value)
        {
            value = 0;
            if (!string.IsNullOrEmpty(key) && m_FlightLogDict.ContainsKey(key))
            {
                value = m_FlightLogDict[key];
                return true;
            }
            else
            { return false; }
        }

        /// <summary>
        /// Null or empty paths are not recorded, so for such paths the check always reports not
        /// downloading.
        /// </summary>
        private void UpdateFlightLogDict(string key, int value)
        {
            if (string.IsNullOrEmpty(key))
            { return; }

            if (m_FlightLogDict.ContainsKey(key))
            { m_FlightLogDict[key] = value; }
            else
            { m_FlightLogDict.Add(key, value); }
        }
    }
}

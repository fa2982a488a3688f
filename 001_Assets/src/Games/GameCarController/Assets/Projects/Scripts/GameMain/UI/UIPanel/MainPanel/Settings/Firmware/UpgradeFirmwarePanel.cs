/*
 * Drives a panel for two firmware images, the pilot firmware and the UWB firmware, each stored as
 * a file under the persistent-data Firmware folder. RefreshSystemVersion loads the saved local
 * state and checks the file's MD5, then sends a web request for the server's latest info and asks
 * the linked device for its mainboard version. The response handlers, subscribed in
 * InitFirmwarePanel, decide whether the local file matches the server's firmware. A download click
 * opens the upgrade form, and OnUpdateFirmwarePanel polls each frame until the file reaches full
 * size. Subclasses supply the upgrade actions and the display of device versions.
 */
using CommunicationMgr;
using GameFramework.Event;
using MAVLink;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 更换飞控固件界面类
    /// </summary>
    public abstract class UpgradeFirmwarePanel : MonoBehaviour
    {
        /// <summary>
        /// Passed to the upgrade form as RelatedUGuiForm; set by InitFirmwarePanel and cleared by
        /// ShutdownFirmwarePanel.
        /// </summary>
        protected UGuiForm m_UGuiForm = null;
        /// <summary>
        /// Ack listener keyed by each ack's cmd. It exists only while the component is enabled, so
        /// RefreshSystemVersion must run while the panel is enabled.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener;
        /// <summary>
        /// Holds the result of the last mainboard-version ack. RefreshSystemVersion resets it to 0,
        /// and subclasses read it.
        /// </summary>
        protected byte m_MainboardVersion = 0;
        /// <summary>
        /// 飞机固件界面
        /// </summary>
        [SerializeField]
        [Header("飞机固件")]
        protected RectTransform m_PilotFirmwareGroup = null;
        [SerializeField]
        protected Text m_LocalFirmwareVersionText = null;
        [SerializeField]
        protected Button m_DownloadFirmwareButton = null;
        [SerializeField]
        protected Text m_DownloadFirmwareButtonText = null;
        [SerializeField]
        [Space(5f)]
        protected Text m_DeviceFirmwareVersionText = null;
        [SerializeField]
        protected Button m_UpgradeFirmwareButton = null;
        [SerializeField]
        protected Text m_UpgradeFirmwareButtonText = null;

        protected FirmwareButtonMode m_UpgradeButtonMode;
        /// <summary>
        /// Server info for the pilot firmware, set by OnGetFirmwareResponse. The download click and
        /// the progress polling both need it.
        /// </summary>
        protected FirmwareInfo m_FirmwareInfo = null;
        /// <summary>
        /// First holds the local file's MD5, then is replaced by the server's lowercased MD5 when a
        /// response arrives. m_LocalFirmwareMD5Info keeps the local value so the two can be
        /// compared.
        /// </summary>
        protected string m_FirmwareMD5Info = null;
        protected uint m_FirmwareFullSize = 0;
        protected string m_LocalFirmwarePath = null;
        protected string m_LocalFirmwareMD5Info = null;
        protected string m_FirmwareVersion = null;
        /// <summary>
        /// Set once the local file matches the server MD5, or once polling finds the file at full
        /// size. While true, progress polling is skipped.
        /// </summary>
        protected bool m_DownloadedFirmware = false;

        /// <summary>
        /// 初始基站固件界面
        /// </summary>
        [SerializeField]
        [Header("基站固件")]
        protected RectTransform m_UWBFirmwareGroup = null;
        [SerializeField]
        protected Text m_LocalUWBFirmwareVersionText = null;
        [SerializeField]
        protected Button m_DownloadUWBFirmwareButton = null;
        [SerializeField]
        protected Text m_DownloadUWBFirmwareButtonText = null;
        [SerializeField]
        [Space(5f)]
        protected Text m_DeviceUWBFirmwareVersionText = null;
        [SerializeField]
        protected Button m_UpgradeUWBFirmwareButton = null;
        [SerializeField]
        protected Text m_UpgradeUWBFirmwareButtonText = null;

        protected FirmwareButtonMode m_UpgradeUWBButtonMode;
        protected UWBFirmwareInfo m_UWBFirmwareInfo = null;
        protected string m_UWBFirmwareMD5Info = null;
        protected uint m_UWBFirmwareFullSize = 0;
        protected string m_LocalUWBFirmwarePath = null;
        protected string m_LocalUWBFirmwareMD5Info = null;
        protected string m_UWBFirmwareVersion = null;
        protected bool m_DownloadedUWBFirmware = false;
        /// <summary>
        /// Set by RefreshSystemVersion; it gates the UWB part of OnUpdateFirmwarePanel.
        /// </summary>
        private bool m_UWBFirmwareGroupActive = false;


        [SerializeField]
        [Header("下载图标")]
        protected Sprite m_DownloadSprite = null;
        [SerializeField]
        protected Sprite m_DownloadedSprite = null;

        /// <summary>
        /// Both are looked up through GameEntry.DroneMgr on every access.
        /// </summary>
        protected LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;
        protected LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;

        /// <summary>
        /// Removes existing listeners, including any assigned in the Inspector, before adding each
        /// handler, so every button has exactly one click action.
        /// </summary>
        protected virtual void Awake()
        {
            m_DownloadFirmwareButton.onClick.RemoveAllListeners();
            m_DownloadFirmwareButton.onClick.AddListener(OnDownloadFirmwareButtonClickEvent);
            m_UpgradeFirmwareButton.onClick.RemoveAllListeners();
            m_UpgradeFirmwareButton.onClick.AddListener(OnUpgradeFirmwareButtonClick);

            m_DownloadUWBFirmwareButton.onClick.RemoveAllListeners();
            m_DownloadUWBFirmwareButton.onClick.AddListener(OnDownloadUWBFirmwareButtonClickEvent);
            m_UpgradeUWBFirmwareButton.onClick.RemoveAllListeners();
            m_UpgradeUWBFirmwareButton.onClick.AddListener(OnUpgradeUWBFirmwareButtonClickEvent);
        }

        /// <summary>
        /// Subclass action for the pilot upgrade button, wired in Awake.
        /// </summary>
        protected abstract void OnUpgradeFirmwareButtonClick();

        private void OnEnable()
        {
            CreateOrDisposeAckListeners(true);
        }

        private void OnDisable()
        {
            CreateOrDisposeAckListeners(false);
        }

        /// <summary>
        /// Called with true from OnEnable and with false from OnDisable, so creating and disposing
        /// the listener follow the component's enabled state.
        /// </summary>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                m_PlaneAckListener = new MavLinkKeyListener<byte, mavlink_plane_ack_t>(mavlink_plane_ack_t => mavlink_plane_ack_t.cmd, false, true);
            }
            else
            {
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;
            }
        }


        //点击【下载固件】按钮，开始下载飞控固件
        protected void OnDownloadFirmwareButtonClickEvent()
        {
            // Needs server info with a store URL, plus a local path. Only DefaultFirmware sets the
            // path, so RefreshSystemVersion must run first.
            if (m_FirmwareInfo == null || string.IsNullOrEmpty(m_FirmwareInfo.storeurl) || string.IsNullOrEmpty(m_LocalFirmwarePath))
            {
                Debug.LogError("飞控固件下载需要的地址和文件名为空值!");
                return;
            }
            // Removes any earlier file so that progress polling, which reads this same path,
            // measures only the new download.
            if (File.Exists(m_LocalFirmwarePath))
            {
                File.Delete(m_LocalFirmwarePath);
            }
            UpgradePackage upgradePackage = new UpgradePackage
            {
                PackageMode = PackageMode.DownloadFirmware,
                PackageInfo = m_FirmwareInfo,
                RelatedUGuiForm = m_UGuiForm
            };
            GameEntry.UI.OpenUIForm(UIFormId.UpgradeForm, upgradePackage);
        }

        //点击【下载基站固件】按钮，开始下载基站固件
        protected void OnDownloadUWBFirmwareButtonClickEvent()
        {
            // Same rules as the pilot download, applied to the UWB store URL and the HG_UWB.bin
            // path.
            if (m_UWBFirmwareInfo == null || string.IsNullOrEmpty(m_UWBFirmwareInfo.storeurl) || string.IsNullOrEmpty(m_LocalUWBFirmwarePath))
            {
                Debug.LogError("基站固件下载需要的地址和文件名为空值!");
                return;
            }
            if (File.Exists(m_LocalUWBFirmwarePath))
            {
                File.Delete(m_LocalUWBFirmwarePath);
            }
            UpgradePackage upgradePackage = new UpgradePackage
            {
                PackageMode = PackageMode.DownloadUWBFirmware,
                PackageInfo = m_UWBFirmwareInfo,
                RelatedUGuiForm = m_UGuiForm
            };
            GameEntry.UI.OpenUIForm(UIFormId.UpgradeForm, upgradePackage);
        }

        /// <summary>
        /// 启动飞控升级界面
        /// </summary>
        /// <param name="uGuiForm"></param>
        public virtual void InitFirmwarePanel(UGuiForm uGuiForm)
        {
            // These subscriptions must be in place before RefreshSystemVersion sends its requests,
            // or the responses go unhandled; ShutdownFirmwarePanel removes them.
            m_UGuiForm = uGuiForm;
            GameEntry.Event.Subscribe(GetFirmwareResponse.EventId, OnGetFirmwareResponse);
            GameEntry.Event.Subscribe(GetUWBFirmwareResponse.EventId, OnGetUWBFirmwareResponse);
        }

        /// <summary>
        /// 更新界面
        /// </summary>
        public virtual void RefreshSystemVersion()
        {
            // The pilot group is always shown. Its local state is loaded before the request so the
            // response handler has the local MD5 to compare against.
            m_PilotFirmwareGroup.gameObject.SetActive(true);
            DefaultFirmware();
            FirmwareRequest();

            // The UWB group appears only in developer mode, and never on a FirmwarePanel instance.
            bool isFirmwarePanel = this is FirmwarePanel;
            bool isDeveloperMode = GameEntry.DroneMgr.DeveloperMode;
            m_UWBFirmwareGroupActive = !isFirmwarePanel && isDeveloperMode;
            m_UWBFirmwareGroup.gameObject.SetActive(m_UWBFirmwareGroupActive);
            if (m_UWBFirmwareGroupActive)
            {
                DefaultUWBFirmware();
                UWBFirmwareRequest();
            }

            // Cleared before the query so no value from an earlier query is read while waiting;
            // the callback stores the ack's result byte.
            m_MainboardVersion = 0;
            LinkedManager.GetMainboardVersion(m_PlaneAckListener, mavlink_plane_ack_t =>
            {
                m_MainboardVersion = mavlink_plane_ack_t.result;
            });
        }

        public virtual void OnUpdateFirmwarePanel()
        {
            // Runs each frame: first the subclass's device-version update, then the download
            // progress check. The UWB steps are skipped unless the group was enabled at the last
            // refresh.
            UpdatePilotFirmwareVersion();
            UpdateLocalFirmwareDownloadProgress();

            if (m_UWBFirmwareGroupActive)
            {
                UpdateUWBFirmwareVersion();
                UpdateLocalUWBFirmwareDownloadProgress();
            }
        }

        public virtual void ShutdownFirmwarePanel()
        {
            GameEntry.Event.Unsubscribe(GetFirmwareResponse.EventId, OnGetFirmwareResponse);
            GameEntry.Event.Unsubscribe(GetUWBFirmwareResponse.EventId, OnGetUWBFirmwareResponse);

            m_UGuiForm = null;
            m_FirmwareInfo = null;
            m_UWBFirmwareInfo = null;

            // Clears paths, versions, MD5s and sizes. The downloaded flags keep their values until
            // the next refresh recomputes them.
            m_LocalFirmwarePath = m_FirmwareVersion
                = m_LocalUWBFirmwarePath = m_UWBFirmwareVersion = null;

            m_FirmwareMD5Info = m_LocalFirmwareMD5Info
                = m_UWBFirmwareMD5Info = m_LocalUWBFirmwareMD5Info = null;

            m_FirmwareFullSize = m_UWBFirmwareFullSize = 0;
        }

        //固件
        protected void DefaultFirmware()
        {
            LocalFirmwareInfo localFirmwareInfo = GameEntry.ExternalData.LocalFirmwareInfo;
            // An empty saved version falls back to an all-zero dotted version.
            m_FirmwareVersion = string.IsNullOrEmpty(localFirmwareInfo.FirmwareVersion) ? "0.0.0.0.0.0.0.0" : localFirmwareInfo.FirmwareVersion;
            string savedFirmwareMD5Info = localFirmwareInfo.FirmwareMD5Info;
            m_FirmwareFullSize = localFirmwareInfo.FirmwareFullSize;

            string localFirmwareFilePath = $"{Application.persistentDataPath}/Firmware/";
            if (!Directory.Exists(localFirmwareFilePath))
            {
                Directory.CreateDirectory(localFirmwareFilePath);
            }
            m_LocalFirmwarePath = localFirmwareFilePath + "Firmware.img";

            // Both MD5 fields start as the local file's MD5. The file counts as downloaded only if
            // it exists and its MD5 equals the MD5 saved with the local info. Otherwise the button
            // shows Disconnected mode, disabled, until a server response changes it.
            m_FirmwareMD5Info = m_LocalFirmwareMD5Info = FileUtility.GetFileMD5(m_LocalFirmwarePath, 32768, false);
            m_DownloadedFirmware = File.Exists(m_LocalFirmwarePath) && m_FirmwareMD5Info == savedFirmwareMD5Info;

            FirmwareButtonMode downloadStatus = m_DownloadedFirmware ? FirmwareButtonMode.LatestVersion : FirmwareButtonMode.Disconnected;
            UpdateDownloadFirmwareButtonAndText(downloadStatus, m_FirmwareVersion);
            Debug.Log($"本地飞控固件信息: downloaded={m_DownloadedFirmware},savedMD5={savedFirmwareMD5Info},localMD5={m_FirmwareMD5Info},version={m_FirmwareVersion}");
        }

        protected void FirmwareRequest()
        {
            // The response handler filters replies by comparing the runtime type of their UserData
            // with this panel's type.
            GetFirmwareRequest request = GetFirmwareRequest.Create(this);
            GameEntry.Http.AddWebRequest(request);
        }

        protected void OnGetFirmwareResponse(object sender, GameEventArgs e)
        {
            GetFirmwareResponse responseData = e as GetFirmwareResponse;
            // Because the match is on runtime type, a different panel subclass ignores this reply,
            // while two live instances of the same type would both handle it.
            if (responseData.UserData.GetType() != GetType())
            {
                return;
            }

            Debug.Log($"获取飞控固件信息的网络反馈! status: {responseData.status}, tips: {responseData.tips}, data: {responseData.data}, uploadTimes: {responseData.uploadTimes}");
            // Only status 1 is processed; any other status leaves the earlier button state.
            if (responseData.status == 1)
            {
                m_FirmwareInfo = responseData.data.firm;
                // m_FirmwareInfo has already been replaced when this returns, but the button keeps
                // the mode set by DefaultFirmware.
                if (string.IsNullOrEmpty(m_FirmwareInfo.md5) && string.IsNullOrEmpty(m_FirmwareInfo.version))
                {
                    Debug.LogError("服务器内没有可用飞控固件!");
                    return;
                }
                // The server MD5 is lowercased before it is compared with the local file's MD5.
                // Slashes in the version become dots, so 1/2/3 is shown as 1.2.3.
                m_FirmwareMD5Info = m_FirmwareInfo.md5?.ToLower();
                m_FirmwareFullSize = m_FirmwareInfo.fullsize;
                m_FirmwareVersion = m_FirmwareInfo.version.Replace("/", ".");

                // A match means the local file already holds the server's current firmware, so the
                // button shows LatestVersion; otherwise the button enables the download.
                m_DownloadedFirmware = File.Exists(m_LocalFirmwarePath) && m_FirmwareMD5Info == m_LocalFirmwareMD5Info;

                FirmwareButtonMode downloadStatus = m_DownloadedFirmware ? FirmwareButtonMode.LatestVersion : FirmwareButtonMode.DownloadOrUpgrade;
                UpdateDownloadFirmwareButtonAndText(downloadStatus, m_FirmwareVersion);
                Debug.Log($"服务器飞控固件信息: downloaded={m_DownloadedFirmware},storeurl={m_FirmwareInfo.storeurl}\nversion={m_FirmwareVersion}\nfileName={m_FirmwareInfo.filename}\nmd5={m_FirmwareMD5Info}\nfullsize={m_FirmwareFullSize}");
            }
        }

        //基站固件
        protected void DefaultUWBFirmware()
        {
            // Mirrors DefaultFirmware for HG_UWB.bin using the saved UWB info; apart from that,
            // only the third GetFileMD5 argument differs.
            LocalFirmwareInfo localFirmwareInfo = GameEntry.ExternalData.LocalUWBFirmwareInfo;
            m_UWBFirmwareVersion = string.IsNullOrEmpty(localFirmwareInfo.FirmwareVersion) ? "0.0.0.0.0.0.0.0" : localFirmwareInfo.FirmwareVersion;
            string savedUWBFirmwareMD5Info = localFirmwareInfo.FirmwareMD5Info;
            m_UWBFirmwareFullSize = localFirmwareInfo.FirmwareFullSize;

            string localFirmwareFilePath = $"{Application.persistentDataPath}/Firmware/";
            if (!Directory.Exists(localFirmwareFilePath))
            {
                Directory.CreateDirectory(localFirmwareFilePath);
            }
            m_LocalUWBFirmwarePath = localFirmwareFilePath + "HG_UWB.bin";

            m_UWBFirmwareMD5Info = m_LocalUWBFirmwareMD5Info = FileUtility.GetFileMD5(m_LocalUWBFirmwarePath, 32768, true);
            m_DownloadedUWBFirmware = File.Exists(m_LocalUWBFirmwarePath) && m_UWBFirmwareMD5Info == savedUWBFirmwareMD5Info;

            FirmwareButtonMode downloadStatus = m_DownloadedUWBFirmware ? FirmwareButtonMode.LatestVersion : FirmwareButtonMode.Disconnected;
            UpdateDownloadUWBFirmwareButtonAndText(downloadStatus, m_UWBFirmwareVersion);
            Debug.Log($"本地基站固件信息: downloaded={m_DownloadedUWBFirmware},savedMD5={savedUWBFirmwareMD5Info},localMD5={m_UWBFirmwareMD5Info},version={m_UWBFirmwareVersion}");
        }

        protected void UWBFirmwareRequest()
        {
            GetUWBFirmwareRequest request = GetUWBFirmwareRequest.Create(this);
            GameEntry.Http.AddWebRequest(request);
        }

        protected void OnGetUWBFirmwareResponse(object sender, GameEventArgs e)
        {
            // Follows the same filtering, status and empty-info rules as OnGetFirmwareResponse,
            // reading the uwb part of the data.
            GetUWBFirmwareResponse responseData = e as GetUWBFirmwareResponse;
            if (responseData.UserData.GetType() != GetType())
            {
                return;
            }

            Debug.Log($"获取基站固件信息的网络反馈! status: {responseData.status}, tips: {responseData.tips}, data: {responseData.data}, uploadTimes: {responseData.uploadTimes}");
            if (responseData.status == 1)
            {
                m_UWBFirmwareInfo = responseData.data.uwb;
                if (string.IsNullOrEmpty(m_UWBFirmwareInfo.md5) && string.IsNullOrEmpty(m_UWBFirmwareInfo.version))
                {
                    Debug.LogError("服务器内没有可用基站固件!");
                    return;
                }
                m_UWBFirmwareMD5Info = m_UWBFirmwareInfo.md5?.ToLower();
                m_UWBFirmwareFullSize = m_UWBFirmwareInfo.fullsize;
                m_UWBFirmwareVersion = m_UWBFirmwareInfo.version.Replace("/", ".");

                m_DownloadedUWBFirmware = File.Exists(m_LocalUWBFirmwarePath) && m_UWBFirmwareMD5Info == m_LocalUWBFirmwareMD5Info;

                FirmwareButtonMode downloadStatus = m_DownloadedUWBFirmware ? FirmwareButtonMode.LatestVersion : FirmwareButtonMode.DownloadOrUpgrade;
                UpdateDownloadUWBFirmwareButtonAndText(downloadStatus, m_UWBFirmwareVersion);
                Debug.Log($"服务器基站固件信息: downloaded={m_DownloadedUWBFirmware},storeurl={m_UWBFirmwareInfo.storeurl}\nversion={m_UWBFirmwareVersion}\nfileName={m_UWBFirmwareInfo.filename}\nmd5={m_UWBFirmwareMD5Info}\nfullsize={m_UWBFirmwareFullSize}");
            }
        }

        /// <summary>
        /// 更新飞控固件下载进度值
        /// </summary>
        protected void UpdateLocalFirmwareDownloadProgress()
        {
            //未下载固件,无需比较进度
            if (string.IsNullOrEmpty(m_LocalFirmwarePath) || !File.Exists(m_LocalFirmwarePath) || m_FirmwareInfo == null || m_DownloadedFirmware)
            {
                return;
            }
            //未打开升级面板
            UpgradeForm upgradeForm = GameEntry.UI.GetUIForm(UIFormId.UpgradeForm) as UpgradeForm;
            // Progress is read only while the upgrade form opened by the download click is open
            // and visible.
            if (upgradeForm == null || !upgradeForm.Visible)
            {
                return;
            }
            // Completion is judged from the progress value alone, measured against the server's
            // fullsize. A value of 1 or more sets the flag, which stops further polling, and
            // switches the button to LatestVersion.
            float downloadPrgress = FileUtility.DownloadProgress(m_LocalFirmwarePath, m_FirmwareInfo.fullsize);
            m_DownloadedFirmware = downloadPrgress >= 1f;
            if (m_DownloadedFirmware)
            {
                string firmwareVersion = m_FirmwareInfo.version.Replace("/", ".");
                UpdateDownloadFirmwareButtonAndText(FirmwareButtonMode.LatestVersion, firmwareVersion);
            }
        }

        /// <summary>
        /// 更新基站固件下载进度值
        /// </summary>
        protected void UpdateLocalUWBFirmwareDownloadProgress()
        {
            //未下载固件,无需比较进度
            if (string.IsNullOrEmpty(m_LocalUWBFirmwarePath) || !File.Exists(m_LocalUWBFirmwarePath) || m_UWBFirmwareInfo == null || m_DownloadedUWBFirmware)
            {
                return;
            }
            //未打开升级面板
            UpgradeForm upgradeForm = GameEntry.UI.GetUIForm(UIFormId.UpgradeForm) as UpgradeForm;
            if (upgradeForm == null || !upgradeForm.Visible)
            {
                return;
            }
            // Same polling rules as the pilot firmware, applied to the UWB file and its server
            // fullsize.
            float downloadPrgress = FileUtility.DownloadProgress(m_LocalUWBFirmwarePath, m_UWBFirmwareInfo.fullsize);
            m_DownloadedUWBFirmware = downloadPrgress >= 1f;
            if (m_DownloadedUWBFirmware)
            {
                string firmwareVersion = m_UWBFirmwareInfo.version.Replace("/", ".");
                UpdateDownloadUWBFirmwareButtonAndText(FirmwareButtonMode.LatestVersion, firmwareVersion);
            }
        }

        /// <summary>
        /// 飞控固件状态按钮和文本刷新函数
        /// </summary>
        protected void UpdateDownloadFirmwareButtonAndText(FirmwareButtonMode downloadStatus, string firmwareVersion)
        {
            // Disconnected and LatestVersion disable the button, with the downloaded sprite and
            // white text. DownloadOrUpgrade enables it, with the download sprite and dark text,
            // and puts the version into the localized label. Disconnected ignores the version
            // argument, and any mode not listed leaves the controls unchanged.
            switch (downloadStatus)
            {
                case FirmwareButtonMode.Disconnected:////飞控设备未连接
                    {
                        //固件版本文本
                        m_LocalFirmwareVersionText.text = GameEntry.Localization.GetString("12303");
                        //下载固件按钮
                        m_DownloadFirmwareButton.image.overrideSprite = m_DownloadedSprite;
                        m_DownloadFirmwareButton.interactable = false;
                        //下载固件文本
                        m_DownloadFirmwareButtonText.color = Color.white;
                        m_DownloadFirmwareButtonText.text = GameEntry.Localization.GetString("12315");
                    }
                    break;
                case FirmwareButtonMode.DownloadOrUpgrade:////飞控设备已连接,但本地没下载过服务器固件,执行下载操作
                    {
                        //固件版本文本
                        m_LocalFirmwareVersionText.text = string.Format(GameEntry.Localization.GetString("12304"), firmwareVersion);
                        //下载固件按钮
                        m_DownloadFirmwareButton.image.overrideSprite = m_DownloadSprite;
                        m_DownloadFirmwareButton.interactable = true;
                        //下载固件文本
                        m_DownloadFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f);
                        m_DownloadFirmwareButtonText.text = GameEntry.Localization.GetString("12305");

                    }
                    break;
                case FirmwareButtonMode.LatestVersion:////飞控设备已连接,且本地已下载固件,拥有本地固件的飞控最新版本
                    {
                        //固件版本文本
                        m_LocalFirmwareVersionText.text = string.Format(GameEntry.Localization.GetString("12313"), firmwareVersion);
                        //下载固件按钮
                        m_DownloadFirmwareButton.image.overrideSprite = m_DownloadedSprite;
                        m_DownloadFirmwareButton.interactable = false;
                        //下载固件文本
                        m_DownloadFirmwareButtonText.color = Color.white;
                        m_DownloadFirmwareButtonText.text = GameEntry.Localization.GetString("12314");
                    }
                    break;
            }
        }

        protected void UpdateDownloadUWBFirmwareButtonAndText(FirmwareButtonMode downloadStatus, string uwbFirmwareVersion)
        {
            // Same three modes as the pilot method, applied to the UWB controls.
            switch (downloadStatus)
            {
                case FirmwareButtonMode.Disconnected:////飞控设备未连接
                    {
                        //固件版本文本
                        m_LocalUWBFirmwareVersionText.text = GameEntry.Localization.GetString("12303");
                        //下载固件按钮
                        m_DownloadUWBFirmwareButton.image.overrideSprite = m_DownloadedSprite;
                        m_DownloadUWBFirmwareButton.interactable = false;
                        //下载固件文本
                        m_DownloadUWBFirmwareButtonText.color = Color.white;
                        m_DownloadUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12315");
                    }
                    break;
                case FirmwareButtonMode.DownloadOrUpgrade:////飞控设备已连接,但本地没下载过服务器固件,执行下载操作
                    {
                        //固件版本文本
                        m_LocalUWBFirmwareVersionText.text = string.Format(GameEntry.Localization.GetString("12304"), uwbFirmwareVersion);
                        //下载固件按钮
                        m_DownloadUWBFirmwareButton.image.overrideSprite = m_DownloadSprite;
                        m_DownloadUWBFirmwareButton.interactable = true;
                        //下载固件文本
                        m_DownloadUWBFirmwareButtonText.color = new Color(0.098f, 0.102f, 0.1412f);
                        m_DownloadUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12305");

                    }
                    break;
                case FirmwareButtonMode.LatestVersion:////飞控设备已连接,且本地已下载固件,拥有本地固件的飞控最新版本
                    {
                        //固件版本文本
                        m_LocalUWBFirmwareVersionText.text = string.Format(GameEntry.Localization.GetString("12313"), uwbFirmwareVersion);
                        //下载固件按钮
                        m_DownloadUWBFirmwareButton.image.overrideSprite = m_DownloadedSprite;
                        m_DownloadUWBFirmwareButton.interactable = false;
                        //下载固件文本
                        m_DownloadUWBFirmwareButtonText.color = Color.white;
                        m_DownloadUWBFirmwareButtonText.text = GameEntry.Localization.GetString("12314");
                    }
                    break;
            }
        }

        /// <summary>
        /// Subclass action for the UWB upgrade button, wired in Awake.
        /// </summary>
        protected abstract void OnUpgradeUWBFirmwareButtonClickEvent();

        /// <summary>
        /// Called every frame from OnUpdateFirmwarePanel. UpdateUWBFirmwareVersion runs only while
        /// the UWB group is active.
        /// </summary>
        protected abstract void UpdatePilotFirmwareVersion();
        protected abstract void UpdateUWBFirmwareVersion();
    }
}

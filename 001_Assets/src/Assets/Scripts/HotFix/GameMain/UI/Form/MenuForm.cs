/*
 * Drives the main menu screen: it shows the signed-in user or visitor, the linked drone's battery
 * and the network state, and routes each button to another form or to the menu procedure. On open
 * it subscribes to UI, download and HTTP events and asks the server for install package and
 * firmware info. The replies, plus a per-frame comparison of the linked drone's firmware against
 * the local image, push UpgradePackage items onto one queue. OnUpdate drains that queue one
 * UpgradeForm at a time, refreshes the status widgets and may prompt for activation. OnClose
 * undoes the subscriptions and releases the loaded avatar texture, and most buttons need the
 * ProcedureMenu passed as userData on open.
 */
using GameFramework.Download;
using GameFramework.Event;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using DownloadSuccessEventArgs = UnityGameFramework.Runtime.DownloadSuccessEventArgs;
using OpenUIFormSuccessEventArgs = UnityGameFramework.Runtime.OpenUIFormSuccessEventArgs;

namespace GameMain
{
    /// <summary>
    /// 菜单界面
    /// </summary>
    public class MenuForm : UGuiForm
    {
        /// <summary>
        /// The menu procedure handed in as userData on open; button handlers call back into it, and
        /// it is cleared on close.
        /// </summary>
        private ProcedureMenu m_ProcedureMenu = null;
        /// <summary>
        /// Latch for the firmware check: set once the linked drone's version has been compared, and
        /// cleared on open or when no drone is linked, so each new link is compared again.
        /// </summary>
        private bool m_UpgradedFirmware = false; //飞机固件是否处于升级中...

        [SerializeField]
        private Animator m_MenuFormAnimator = null;

        /// <summary>
        /// Animator state hashes computed once and played by MenuFormAnimation for the in and out
        /// states.
        /// </summary>
        private readonly int m_MenuFormIn = Animator.StringToHash("MenuForm_In");
        private readonly int m_MenuFormOut = Animator.StringToHash("MenuForm_Out");

        [Header("用户信息背景")]
        [SerializeField]
        private Image m_UserInfoBackground = null;
        /// <summary>
        /// Background sprites chosen in UpdateUserNickName: index 1 for the HK server location and
        /// index 0 otherwise, so two entries are needed when that server is used.
        /// </summary>
        [SerializeField]
        private Sprite[] m_UserInfoSprites = null;

        [SerializeField]
        private RawImage m_UserIconRawImage = null;
        [SerializeField]
        private Sprite m_DefaultUserIconSprite = null;
        [SerializeField]
        private Button m_UserButton = null;
 
        [SerializeField]
        private Text m_NickNameText = null;

        /// <summary>
        /// Avatar sprite built from the last loaded file, or the default sprite after a decode
        /// failure; handed to the user info form, and null until a file load has been tried.
        /// </summary>
        private Sprite m_UserIconSprite = null;
        /// <summary>
        /// Texture created for the avatar; OnClose detaches it from both RawImages and destroys it.
        /// </summary>
        private Texture2D m_UserIconTexture2D = null;
        /// <summary>
        /// Where the current user's avatar is cached, built in InitUserInfo as
        /// persistentDataPath/uid/photoName.png.
        /// </summary>
        private string m_UserIconDownloadPath = null; //头像存储路径...
        /// <summary>
        /// Path of the avatar file last loaded, so UpdateUserIcon can skip reloading the same file
        /// on every reveal.
        /// </summary>
        private string m_PreviousUserIconDownloadPath = null; //上一次头像存储路径...

        [Header("用户信息面板")]
        [SerializeField]
        private Transform m_UserSettingsPanel = null;

        [SerializeField]
        private RawImage m_UserIconImage = null;
        [SerializeField]
        private Text m_UserNickNameText = null;
        [SerializeField]
        private Text m_UserAccountText = null;
        [SerializeField]
        private Text m_UserSexText = null;

        [SerializeField, Space(3f)]
        private Button m_UserInfoButton = null;
        [SerializeField]
        private Button m_PasswordButton = null;
        [SerializeField]
        private Button m_MessageButton = null;
        [SerializeField]
        private Button m_SupportButton = null;
        [SerializeField]
        private Button m_LogoutButton = null;

        [Header("实名认证")]
        [SerializeField]
        private Button m_AuthenticationButton = null;

        [Header("飞机电量")]
        [SerializeField]
        private Image m_PowerBackground = null;
        [SerializeField]
        private Image m_PowerImage = null;
        [SerializeField]
        private Text m_PowerText = null;

        /// <summary>
        /// Battery bar tints picked in UpdatePowerImageSprite: green at 50 and above, yellow from
        /// 30 to 49, red below 30.
        /// </summary>
        private Color m_GreenPowerColor = new Color(134 / 255f, 244 / 255f, 222 / 255f, 255 / 255f);
        private Color m_YellowPowerColor = new Color(255 / 255f, 198 / 255f, 60 / 255f, 255 / 255f);
        private Color m_RedPowerColor = new Color(245 / 255f, 85 / 255f, 85 / 255f, 255 / 255f);

        [Header("WiFi")]
        [SerializeField]
        private Button m_WiFiButton = null;
        [SerializeField]
        private Sprite m_WiFiConnectedSprite = null;
        [SerializeField]
        private Sprite m_WiFiDisConnectedSprite = null;

        [Header("新手指引")]
        [SerializeField]
        private Button m_HelpButton = null;

        [Header("相册")]
        [SerializeField]
        private Button m_PhotographsButton = null;
        [SerializeField]
        private Button m_SettingButton = null;

        [Header("编队飞行、连接指引、设备基地")]
        [SerializeField]
        private Button m_FormationButton = null;
        [SerializeField]
        private Button m_DeviceButton = null;
        [SerializeField]
        private Button m_ConnectButton = null;

        [Header("功能入口")]
        [SerializeField, Tooltip("单机驾驶")]
        private Button m_AerialButton = null;
        [SerializeField, Tooltip("故事闯关")]
        private Button m_LevelButton = null;
        [SerializeField, Tooltip("竞技模式")]
        private Button m_RaceButton = null;
        [SerializeField, Tooltip("编程实验室")]
        private Button m_ProgramButton = null;
        [SerializeField, Tooltip("AR模式")]
        private Button m_ARButton = null;

        /// <summary>
        /// References to the four user sub-forms, captured in OnOpenUIFormSuccess; while any of
        /// them is visible, a right click does not close the settings panel.
        /// </summary>
        private UserInfoForm m_UserInfoForm = null;
        private PasswordForm m_PasswordForm = null;
        private MessageForm m_MessageForm = null;
        private SupportForm m_SupportForm = null;

        //升级信息队列...
        private readonly Queue<UpgradePackage> m_UpgradePackageQueue = new Queue<UpgradePackage>();
        /// <summary>
        /// Serial id of the last UpgradeForm opened from the queue, 0 before any;
        /// OpenUpgradeFormWhenDequeue waits while that form is still loading. The queue above is
        /// filled by both HTTP replies and by the drone firmware check, and emptied one package at
        /// a time.
        /// </summary>
        private int? m_UpgradeFormSerialId = 0; //升级界面序列号...

        //激活面板状态...
        private bool m_OpenActivateForm = false;

        /// <summary>
        /// 菜单界面正在关闭...
        /// </summary>
        public bool ClosingForm { get; private set; } = false;

        /// <summary>
        /// 当窗口初始化时...
        /// </summary>
        /// <param name="userData"></param>
        protected override void OnInit(object userData)
        {
            // Button listeners for the top and bottom rows are bound once per form instance here;
            // the settings panel buttons are rebound on every open instead.
            base.OnInit(userData);

            InitTopButtons();
            InitBottomButtons();
        }

        /// <summary>
        /// 当窗口打开时...
        /// </summary>
        /// <param name="userData"></param>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // On phones the CanvasScaler reference resolution is set to 1440x810.
            if (DeviceUtility.IsPhone())
            {
                m_CanvasScaler.referenceResolution = new Vector2(1440f, 810f);
            }

            //获取菜单流程...
            m_ProcedureMenu = userData as ProcedureMenu;
            // Without a ProcedureMenu the open stops here: no events are subscribed, no server
            // requests are sent and the in animation does not play.
            if (m_ProcedureMenu == null)
            {
                Log.Warning("ProcedureMenu is invalid when open MenuForm.");
                return;
            }

            //绑定事件...
            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            // Download events are narrowed to this form's own avatar download in
            // OnDownloadSuccess, and the two response handlers drop replies whose UserData is not
            // of this form's type.
            GameEntry.Event.Subscribe(DownloadSuccessEventArgs.EventId, OnDownloadSuccess);
            GameEntry.Event.Subscribe(GetInstallPackageResponse.EventId, OnGetInstallPackageResponse);
            GameEntry.Event.Subscribe(GetFirmwareResponse.EventId, OnGetFirmwareResponse);

            //刷新当前应用模式...
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Other);

            // Reset before the requests go out, so this session compares the drone firmware again
            // and starts with an empty upgrade queue.
            m_UpgradedFirmware = false; //飞机固件是否处于升级中...
            m_UpgradePackageQueue.Clear();
            GetSoftwareAndFirmwareInfo(); //获取软件和固件信息...

            // Plays the in animation, which also clears ClosingForm so the queue and activation
            // checks can run again.
            MenuFormAnimation(true);
            InitUserInfoPasswordMessageAndSupportForm();
            // Hides the settings panel and rebinds its five buttons; RemoveAllListeners first
            // keeps each button to one listener across reopenings.
            InitUserSettingsPanel();

            m_OpenActivateForm = false;
        }

        /// <summary>
        /// 当窗口每帧更新时...
        /// </summary>
        /// <param name="elapseSeconds"></param>
        /// <param name="realElapseSeconds"></param>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // The firmware check runs before the dequeue, so a package it enqueues can be shown in
            // the same frame.
            UpdatePowerImageSprite();
            CheckPilotFirmwareVersion();
            OpenUpgradeFormWhenDequeue();
            UpdateWiFiButtonSprite();
            UpdateUserSettingsPanel();

            // Checked every frame, but guarded by m_OpenActivateForm so the activation form is not
            // reopened while that flag stays set.
            OpenActivateFormWhenPilotUnactivated();
        }

        /// <summary>
        /// 当窗口显示时...
        /// </summary>
        protected override void OnReveal()
        {
            base.OnReveal();

            // User info is rebuilt on every reveal, not only on open; the cached path check in
            // UpdateUserIcon keeps this from reloading an unchanged avatar.
            InitUserInfo();
        }

        /// <summary>
        /// 当窗口关闭时...
        /// </summary>
        /// <param name="isShutdown"></param>
        /// <param name="userData"></param>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // Mirrors the four subscriptions made in OnOpen.
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.Event.Unsubscribe(DownloadSuccessEventArgs.EventId, OnDownloadSuccess);
            GameEntry.Event.Unsubscribe(GetInstallPackageResponse.EventId, OnGetInstallPackageResponse);
            GameEntry.Event.Unsubscribe(GetFirmwareResponse.EventId, OnGetFirmwareResponse);

            m_UpgradePackageQueue.Clear();
            InitUserInfoPasswordMessageAndSupportForm();
            m_ProcedureMenu = null;

            // Clearing both paths makes the next open load the avatar file again instead of
            // skipping it as unchanged.
            m_UserIconDownloadPath = m_PreviousUserIconDownloadPath = null;
            // Both RawImages are detached before the texture is destroyed, so neither keeps
            // referring to it.
            m_UserIconRawImage.texture = null;
            m_UserIconImage.texture = null;
            Destroy(m_UserIconTexture2D);
            m_UserIconTexture2D = null;
        }

        /// <summary>
        /// 菜单界面动画播放...
        /// </summary>
        /// <param name="active"></param>
        private void MenuFormAnimation(bool active)
        {
            // ClosingForm is true from the start of the out animation; OpenUpgradeFormWhenDequeue
            // and OpenActivateFormWhenPilotUnactivated return while it is set.
            ClosingForm = !active;
            if (active)
            {
                m_MenuFormAnimator.Play(m_MenuFormIn);
            }
            else
            {
                m_MenuFormAnimator.Play(m_MenuFormOut);
            }
        }

        /// <summary>
        /// 获取软件和固件信息...
        /// </summary>
        private void GetSoftwareAndFirmwareInfo()
        {
            // Reset so OpenUpgradeFormWhenDequeue checks serial 0 until an UpgradeForm is opened
            // in this session.
            m_UpgradeFormSerialId = 0; //升级界面序列号...

            //获取软件安装包信息...
            if (!GameEntry.Http.IgnoreUpgradeSoftware)
            {
                // Skipped while IgnoreUpgradeSoftware is set, which OnGetInstallPackageResponse
                // does when no upgrade is needed, so later opens do not ask again while it stays
                // true.
                var getInstallPackageRequest = GetInstallPackageRequest.Create(this);
                GameEntry.Http.AddWebRequest(getInstallPackageRequest);
            }

            //获取固件信息...
            if (!GameEntry.Http.IgnoreDownloadFirmware)
            {
                // Same gating for firmware: IgnoreDownloadFirmware is set by OnGetFirmwareResponse
                // when the local image already matches the server's MD5.
                var getFirmwareRequest = GetFirmwareRequest.Create(this);
                GameEntry.Http.AddWebRequest(getFirmwareRequest);
            }
        }

        /// <summary>
        /// 打开界面成功时...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOpenUIFormSuccess(object sender, GameFramework.Event.GameEventArgs e)
        {
            // Receives open events for every UI form; each of the four casts is tried in turn and
            // a match replaces the stored reference.
            var args = e as OpenUIFormSuccessEventArgs; //打开UI窗口成功事件...
            if (args == null)
            {
                return;
            }

            //获取用户信息窗口...
            var userInfoForm = args.UIForm.Logic as UserInfoForm;
            if (userInfoForm != null)
            {
                m_UserInfoForm = userInfoForm;
            }

            //获取密码窗口...
            var passwordForm = args.UIForm.Logic as PasswordForm;
            if (passwordForm != null)
            {
                m_PasswordForm = passwordForm;
            }

            //获取消息窗口...
            var messageForm = args.UIForm.Logic as MessageForm;
            if (messageForm != null)
            {
                m_MessageForm = messageForm;
            }

            //获取客服窗口...
            var supportForm = args.UIForm.Logic as SupportForm;
            if (supportForm != null)
            {
                m_SupportForm = supportForm;
            }
        }

        /// <summary>
        /// 下载成功时...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDownloadSuccess(object sender, GameFramework.Event.GameEventArgs e)
        {
            var args = e as DownloadSuccessEventArgs; //下载成功事件...
            // Only downloads started with a MenuForm as user data, as InitUserInfo's avatar
            // download is, are handled.
            if (args == null || !(args.UserData is MenuForm))
            {
                return;
            }

            // Loaded as a signed-in user's avatar from the downloaded file.
            UpdateUserIcon(false, args.DownloadPath);
        }

        /// <summary>
        /// 当获取软件安装包返回时...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetInstallPackageResponse(object sender, GameFramework.Event.GameEventArgs e)
        {
            var response = e as GetInstallPackageResponse;
            // Replies to requests created by objects of another type are ignored.
            if (response.UserData.GetType() != GetType())
            {
                return;
            }

            Debug.Log(string.Format("获取软件安装包的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}", response.status, response.tips, response.data, response.uploadTimes));

            // Any status other than 1 leaves the ignore flag and the queue untouched.
            if (response.status != 1)
            {
                return;
            }

            var installPackageData = response.data;
            // Both a store URL and a file name are required before anything is saved or deleted.
            if (installPackageData == null || string.IsNullOrEmpty(installPackageData.storeurl) || string.IsNullOrEmpty(installPackageData.filename))
            {
                Debug.LogError("软件下载需要的地址和文件名为空值!");
                return;
            }

            //保存安装包信息...
            GameEntry.Setting.SetString("LocalPackageMD5Info", installPackageData.md5 ?? "NullValue");
            // The package MD5 is stored under LocalPackageMD5Info, or NullValue when absent, and
            // saved at once.
            GameEntry.Setting.Save();

            //删除已下载过的同名安装包...
            var saveDownloadFilePath = UnityEngine.Application.persistentDataPath + "/" + installPackageData.filename;
            // An earlier file with the same name is deleted only when its resolved path lies
            // inside persistentDataPath; a file name whose directory parts resolve elsewhere is
            // left alone.
            if (IsPathInsideFolder(saveDownloadFilePath, UnityEngine.Application.persistentDataPath) && File.Exists(saveDownloadFilePath))
            {
                File.Delete(saveDownloadFilePath);
            }

            // An empty server version falls back to the app's own version, which compares equal
            // and so never queues an upgrade; spaces are then stripped before comparing.
            var versionStr = string.IsNullOrEmpty(installPackageData.version) ? Application.version : installPackageData.version;
            versionStr = versionStr.Replace(" ", null);

            var compare = VersionUtility.CompareVersion(UnityEngine.Application.version, versionStr);
            // Outside developer mode any result of zero or more means no upgrade; in developer
            // mode only an exact match does, so a differing server version in either direction
            // queues the package.
            var ignore = GameEntry.DroneMgr.DeveloperMode ? compare == 0 : compare >= 0;

            // Stored on the HTTP component, so GetSoftwareAndFirmwareInfo skips the request on
            // later opens while this stays true.
            GameEntry.Http.IgnoreUpgradeSoftware = ignore;
            if (!ignore)
            {
                var upgradePackage = new UpgradePackage()
                {
                    PackageMode = PackageMode.UpgradeSoftware,
                    PackageInfo = installPackageData,
                    RelatedUGuiForm = this
                };

                // Shown later by OpenUpgradeFormWhenDequeue, in queue order.
                m_UpgradePackageQueue.Enqueue(upgradePackage);
            }
        }

        /// <summary>
        /// 判断路径是否位于指定文件夹内...
        /// </summary>
        /// <param name="path"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            try
            {
                // GetFullPath resolves any .. segments first; appending one separator to the
                // trimmed folder makes a sibling fail the test, e.g. /data/files2/a.apk does not
                // start with /data/files/. The ordinal comparison is case sensitive.
                var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullFolder, System.StringComparison.Ordinal);
            }
            catch (System.Exception)
            {
                // A path that GetFullPath rejects counts as outside the folder, so nothing is
                // deleted.
                return false;
            }
        }

        /// <summary>
        /// 当获取固件信息返回时...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetFirmwareResponse(object sender, GameFramework.Event.GameEventArgs e)
        {
            var response = e as GetFirmwareResponse;
            // Replies to requests created by objects of another type are ignored.
            if (response.UserData.GetType() != GetType())
            {
                return;
            }

            Debug.Log(string.Format("获取飞控固件信息的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}", response.status, response.tips, response.data, response.uploadTimes));

            // Only status 1 is processed; other statuses leave IgnoreDownloadFirmware unchanged.
            if (response.status == 1)
            {
                //获取固件信息...
                var firmwareData = response.data.firm; //固件信息...
                // A missing entry, or one with neither MD5 nor version, is logged as no firmware
                // available on the server.
                if (firmwareData == null || (string.IsNullOrEmpty(firmwareData.md5) && string.IsNullOrEmpty(firmwareData.version))) //空安装包...
                {
                    Debug.LogError("服务器内没有可用飞控固件!");
                    return;
                }

                //添加Debug信息...
                Debug.Log(string.Format("服务器飞控固件信息: storeurl={0}\nversion={1}\nfileName={2}\nmd5={3}\nfullsize={4}", firmwareData.storeurl, firmwareData.version, firmwareData.filename, firmwareData.md5, firmwareData.fullsize));

                //比较本地固件...
                var firmDir = string.Format("{0}/Firmware/", Application.persistentDataPath);
                // Creates persistentDataPath/Firmware/ so the image path below has a parent
                // folder.
                if (!Directory.Exists(firmDir))
                {
                    //创建文件夹...
                    Directory.CreateDirectory(firmDir);
                }

                var firmPath = firmDir + "Firmware.img"; //本地固件路径...
                // Lowercased for the comparison; stays null when the server sent no MD5.
                var serverFirmwareMd5 = firmwareData.md5?.ToLower(); //服务器固件MD5...

                //计算本地固件的MD5值...
                var localFirmwareMd5 = FileUtility.GetFileMD5(firmPath, 32768, false);
                // The download is skipped only when Firmware.img exists and its computed MD5
                // equals the lowercased server value; otherwise a DownloadFirmware package is
                // queued.
                var ignore = File.Exists(firmPath) && serverFirmwareMd5 == localFirmwareMd5;

                // Also gates the firmware request in GetSoftwareAndFirmwareInfo.
                GameEntry.Http.IgnoreDownloadFirmware = ignore;
                if (!ignore)
                {
                    var upgradePackage = new UpgradePackage()
                    {
                        PackageMode = PackageMode.DownloadFirmware,
                        PackageInfo = firmwareData,
                        RelatedUGuiForm = this
                    };

                    m_UpgradePackageQueue.Enqueue(upgradePackage);
                }
            }
        }

        /// <summary>
        /// 初始化窗体...
        /// </summary>
        private void InitUserInfoPasswordMessageAndSupportForm()
        {
            // Dropped on both open and close, so forms captured in an earlier session are not
            // checked for visibility.
            m_UserInfoForm = null;
            m_PasswordForm = null;
            m_MessageForm = null;
            m_SupportForm = null;
        }

        /// <summary>
        /// 初始化用户信息...
        /// </summary>
        private void InitUserInfo()
        {
            // Visitors get fixed localized name and sex texts, no account and the default avatar.
            if (GameEntry.Setting.GetBool("VisitorLogin", false))
            {
                UpdateUserNickName(GameEntry.Localization.GetString("11019"), null, GameEntry.Localization.GetString("11008"));
                UpdateUserIcon(true, null);
            }
            else
            {
                var userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
                // Nothing is refreshed when the user detail has no uid.
                if (!string.IsNullOrEmpty(userDetailInfo.uid))
                {
                    // For uid u1 and photoName p this gives persistentDataPath/u1/p.png.
                    m_UserIconDownloadPath = string.Format("{0}/{1}/{2}", Application.persistentDataPath, userDetailInfo.uid, userDetailInfo.photoName + ".png");
                    // A sex value of 2 selects text 11009; any other value selects 11008.
                    var sex = userDetailInfo.sex != 2 ? GameEntry.Localization.GetString("11008") : GameEntry.Localization.GetString("11009");
                    var account = GameEntry.Setting.GetString("PhoneNumber", null);
                    UpdateUserNickName(userDetailInfo.nname, account, sex);

                    // A cached file is used directly and no download is started.
                    if (File.Exists(m_UserIconDownloadPath))
                    {
                        UpdateUserIcon(false, m_UserIconDownloadPath);
                    }
                    else if (string.IsNullOrEmpty(userDetailInfo.photoName) || string.IsNullOrEmpty(userDetailInfo.avatar)) //中心用户头像为空...
                    {
                        UpdateUserIcon(false, null);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(userDetailInfo.avatar) && GameEntry.Http.NetworkReachable)
                        {
                            // Started only when the network is reachable; the finished file comes
                            // back through OnDownloadSuccess, which recognises it by this form
                            // being passed as user data.
                            GameEntry.Download.AddDownload(m_UserIconDownloadPath, userDetailInfo.avatar, this); //UserData只能以Object类型传参...
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新用户昵称...
        /// </summary>
        /// <param name="nickName"></param>
        /// <param name="account"></param>
        /// <param name="sex"></param>
        private void UpdateUserNickName(string nickName, string account, string sex)
        {
            m_NickNameText.text = nickName;
            // HK server location uses the second background sprite, every other location the
            // first.
            m_UserInfoBackground.overrideSprite = GameEntry.Http.OfficialServerLocation == HttpComponent.ServerLocation.HK ? m_UserInfoSprites[1] : m_UserInfoSprites[0];

            m_UserNickNameText.text = nickName;
            // The account is formatted into the localized template; visitors pass null here.
            m_UserAccountText.text = string.Format(GameEntry.Localization.GetString("11022"), account);
            m_UserSexText.text = sex;
        }

        /// <summary>
        /// 更新用户头像...
        /// </summary>
        /// <param name="visitor"></param>
        /// <param name="userIconDownloadPath"></param>
        private void UpdateUserIcon(bool visitor, string userIconDownloadPath)
        {
            if (visitor)
            {
                // Visitors always show the default avatar on both images.
                m_UserIconRawImage.texture = m_DefaultUserIconSprite.texture;
                m_UserIconImage.texture = m_DefaultUserIconSprite.texture;
            }
            else
            {
                // An empty path or a file that does not exist falls back to the default image.
                if (string.IsNullOrEmpty(userIconDownloadPath) || !File.Exists(userIconDownloadPath))
                {
                    m_UserIconRawImage.texture = m_DefaultUserIconSprite.texture;
                    m_UserIconImage.texture = m_DefaultUserIconSprite.texture;
                }
                else
                {
                    //更新前后头像地址相同则不替换图片...
                    if (!string.IsNullOrEmpty(m_PreviousUserIconDownloadPath) && m_PreviousUserIconDownloadPath == userIconDownloadPath)
                    {
                        // Same file as last time: the images already show it, so no new texture is
                        // created.
                        return;
                    }

                    // Recorded before loading, so a file that fails to decode is not retried until
                    // the path changes or the form closes.
                    m_PreviousUserIconDownloadPath = userIconDownloadPath;

                    var buffer = FileUtility.ReadAllBytesExtend(userIconDownloadPath);
                    // The 100x100 size is only a starting value; LoadImage resizes the texture to
                    // the decoded image.
                    m_UserIconTexture2D = new Texture2D(100, 100);
                    var ret = m_UserIconTexture2D.LoadImage(buffer);
                    if (!ret)
                    {
                        Debug.LogError("从路径" + userIconDownloadPath + "加载头像资源失败!");
                        // On decode failure the default sprite is shown instead.
                        m_UserIconSprite = m_DefaultUserIconSprite;
                    }
                    else
                    {
                        // The sprite covers the whole texture with its pivot at the centre.
                        m_UserIconSprite = Sprite.Create(m_UserIconTexture2D,
                            new Rect(0, 0, m_UserIconTexture2D.width, m_UserIconTexture2D.height),
                            Vector2.one * 0.5f);
                    }

                    m_UserIconRawImage.texture = m_UserIconSprite.texture;
                    m_UserIconImage.texture = m_UserIconSprite.texture;
                }
            }
        }

        /// <summary>
        /// 更新电量图片样式...
        /// </summary>
        private void UpdatePowerImageSprite()
        {
            // Without a linked drone the bar shows a grey, half-transparent background, empty fill
            // and no text.
            var currentDrone = GameEntry.DroneMgr.LinkedPlane; //当前使用的飞机...
            if (currentDrone == null)
            {
                m_PowerBackground.color = new Color(200 / 255f, 200 / 255f, 200 / 255f, 120 / 255F);
                m_PowerImage.fillAmount = 0;
                m_PowerText.text = null;
                return;
            }

            m_PowerBackground.color = Color.white;
            var batteryVolume = currentDrone.BatteryVolume;
            // Battery volume is read as a percentage: 42 gives fill 0.42, a yellow bar and the
            // text 42.
            m_PowerImage.fillAmount = batteryVolume / 100f;
            m_PowerImage.color = batteryVolume >= 50 ? m_GreenPowerColor : batteryVolume >= 30 ? m_YellowPowerColor : m_RedPowerColor;
            m_PowerText.text = string.Format("{0}", batteryVolume);
        }

        /// <summary>
        /// 检查飞行器固件版本...
        /// </summary>
        private void CheckPilotFirmwareVersion()
        {
            var currentDrone = GameEntry.DroneMgr.LinkedPlane; //当前使用的飞机...
            // Unlinking clears the latch, so the next linked drone is compared again.
            if (currentDrone == null)
            {
                m_UpgradedFirmware = false;
                return;
            }

            // Skips once this link has been compared, when the firmware upgrade is already marked
            // unneeded, or while another form covers the menu.
            if (m_UpgradedFirmware || GameEntry.Http.IgnoreUpgradeFirmware || IsCover)
            {
                return;
            }

            var localFirmwareInfo = GameEntry.ExternalData.LocalFirmwareInfo; //获取本地固件信息...
            // Needs a complete local firmware record: file name, version and a non-zero size.
            if (string.IsNullOrEmpty(localFirmwareInfo.FirmwareFileName) || string.IsNullOrEmpty(localFirmwareInfo.FirmwareVersion) || localFirmwareInfo.FirmwareFullSize == 0)
            {
                return;
            }

            // A drone reporting 0 for both versions is skipped and checked again next frame.
            if (currentDrone.SystemVersion == 0 && currentDrone.FirmwareVersion == 0)
            {
                return;
            }

            // Both numbers are zero-padded to four digits, so system 1 and firmware 23 give
            // 00010023.
            var firmwareVersion = string.Format("{0:D4}{1:D4}", currentDrone.SystemVersion, currentDrone.FirmwareVersion);
            var localFirmwareVersion = localFirmwareInfo.FirmwareVersion.Replace(".", null);

            // A string comparison against the local version with its dots removed: a local
            // 0001.0024 becomes 00010024, which sorts after 00010023, so the result is negative
            // and an upgrade is queued.
            var compare = firmwareVersion.CompareTo(localFirmwareVersion);
            // Same rule as the software check: developer mode needs an exact match to skip the
            // upgrade.
            var ignore = GameEntry.DroneMgr.DeveloperMode ? compare == 0 : compare >= 0;

            //无需升级飞机固件,可正常使用飞机...
            GameEntry.Http.IgnoreUpgradeFirmware = ignore;
            // The latch is set whatever the result, so each link is compared once.
            m_UpgradedFirmware = true;

            // Rebuilds a FirmwareInfo from the locally stored record to hand to the upgrade form.
            var firmwareInfo = new FirmwareInfo()
            {
                version = localFirmwareInfo.FirmwareVersion,
                filename = localFirmwareInfo.FirmwareFileName,
                md5 = localFirmwareInfo.FirmwareMD5Info,
                records = localFirmwareInfo.FirmwareRecords,
                fullsize = localFirmwareInfo.FirmwareFullSize,
            };

            if (!ignore)
            {
                var upgradePackage = new UpgradePackage()
                {
                    PackageMode = PackageMode.UpgradeFirmware,
                    PackageInfo = firmwareInfo,
                    RelatedUGuiForm = this
                };

                m_UpgradePackageQueue.Enqueue(upgradePackage);
            }
        }

        /// <summary>
        /// 升级队列出队后触发事件...
        /// </summary>
        private void OpenUpgradeFormWhenDequeue()
        {
            // Waits while the queue is empty, the menu is covered or closing, or the login is
            // invalid; packages stay queued until then.
            if (m_UpgradePackageQueue.Count == 0 || IsCover || ClosingForm || GameEntry.Http.LoginInvalid)
            {
                return;
            }

            // Holds off while the last UpgradeForm opened from here is still loading.
            if (GameEntry.UI.IsLoadingUIForm(m_UpgradeFormSerialId.Value))
            {
                return;
            }

            var forms = GameEntry.UI.GetAllLoadedUIForms();
            // Also holds off while any UpgradeForm is loaded, so packages are shown one at a time.
            if (forms != null && forms.Length > 0 && System.Array.Exists(forms, (uiForm) => uiForm.Logic is UpgradeForm))
            {
                return;
            }

            var upgradePackage = m_UpgradePackageQueue.Dequeue();
            // The serial id is kept so the next call can see whether that form is still loading.
            m_UpgradeFormSerialId = GameEntry.UI.OpenUIForm(UIFormId.UpgradeForm, upgradePackage);
        }

        /// <summary>
        /// 初始化按钮...
        /// </summary>
        private void InitTopButtons()
        {
            // RemoveAllListeners before AddListener keeps one handler per button even if init runs
            // again.
            m_UserButton.onClick.RemoveAllListeners();
            m_UserButton.onClick.AddListener(OnUserButtonClickEvent);

            m_FormationButton.onClick.RemoveAllListeners();
            m_FormationButton.onClick.AddListener(OnFormationGameButtonClickEvent);

            m_ConnectButton.onClick.RemoveAllListeners();
            m_ConnectButton.onClick.AddListener(OnConnectButtonClickEvent);

            m_DeviceButton.onClick.RemoveAllListeners();
            m_DeviceButton.onClick.AddListener(OnDeviceButtonClickEvent);

            m_AuthenticationButton.onClick.RemoveAllListeners();
            m_AuthenticationButton.onClick.AddListener(OnAuthenticationButtonClickEvent);

            m_WiFiButton.onClick.RemoveAllListeners();
            m_WiFiButton.onClick.AddListener(OnWiFiButtonClickEvent);

            m_HelpButton.onClick.RemoveAllListeners();
            m_HelpButton.onClick.AddListener(OnHelpButtonClickEvent);

            m_PhotographsButton.onClick.RemoveAllListeners();
            m_PhotographsButton.onClick.AddListener(OnPhotographsButtonClickEvent);

            m_SettingButton.onClick.RemoveAllListeners();
            m_SettingButton.onClick.AddListener(OnSettingButtonClickEvent);
        }

        /// <summary>
        /// 初始化按钮...
        /// </summary>
        private void InitBottomButtons()
        {
            m_LevelButton.onClick.RemoveAllListeners();
            m_LevelButton.onClick.AddListener(OnLevelButtonClickEvent);

            m_ProgramButton.onClick.RemoveAllListeners();
            m_ProgramButton.onClick.AddListener(OnProgramButtonClickEvent);

            m_AerialButton.onClick.RemoveAllListeners();
            m_AerialButton.onClick.AddListener(OnAerialButtonClickEvent);

            m_RaceButton.onClick.RemoveAllListeners();
            m_RaceButton.onClick.AddListener(OnRaceButtonClickEvent);

            m_ARButton.onClick.RemoveAllListeners();
            m_ARButton.onClick.AddListener(OnARButtonClickEvent);
        }

        /// <summary>
        /// 当用户设置面板按钮点击时...
        /// </summary>
        private void OnUserButtonClickEvent()
        {
            // Visitors get a logout confirmation dialog instead of the settings panel; confirming
            // runs the same logout as the panel's logout button.
            if (GameEntry.Setting.GetBool("VisitorLogin", false))
            {
                GameEntry.UI.OpenDialog(new DialogParams()
                {
                    Mode = 2,
                    Title = GameEntry.Localization.GetString("90004"), //提示...
                    Message = GameEntry.Localization.GetString("90005"), //是否退出账号登陆?
                    ConfirmText = GameEntry.Localization.GetString("90002"), //退出...
                    OnClickConfirm = (object userData) =>
                    {
                        OnLogoutButtonClickEvent();
                    },
                    CancelText = GameEntry.Localization.GetString("90001"), //取消...
                    OnClickCancel = null,
                });

                return;
            }

            // Signed-in users toggle the settings panel.
            var beenShow = m_UserSettingsPanel.gameObject.activeSelf;
            ShowOrHideUserSettingsPanel(!beenShow);
        }

        /// <summary>
        /// 当实名认证按钮点击时...
        /// </summary>
        private void OnAuthenticationButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.AuthenticationForm);
        }

        /// <summary>
        /// 当WiFi按钮点击时...
        /// </summary>
        private void OnWiFiButtonClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        /// <summary>
        /// 当新手指引按钮点击时...
        /// </summary>
        private void OnHelpButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.HelpForm);
        }

        /// <summary>
        /// 当相册按钮点击时...
        /// </summary>
        private void OnPhotographsButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.PhotographsForm);
        }

        /// <summary>
        /// 当设置按钮点击时...
        /// </summary>
        private void OnSettingButtonClickEvent()
        {
            // An unactivated drone sends the user to ActivateForm instead; the same gate guards
            // the device, aerial, program, race and AR buttons.
            if (!GameEntry.DroneMgr.GetActivateStatus())
            {
                var activatePilot = new ActivateForm.ActivatePilot(true);
                GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, activatePilot);
            }
            else
            {
                GameEntry.UI.OpenUIForm(UIFormId.SettingForm);
            }
        }

        /// <summary>
        /// 当编队飞行按钮点击时...
        /// </summary>
        private void OnFormationGameButtonClickEvent()
        {
            // With a MenuPerformance present the out animation plays and the transition runs in
            // the door callback; without one the same steps run at once.
            var menuPerformance = m_ProcedureMenu.MenuPerformance;
            if (menuPerformance)
            {
                MenuFormAnimation(false);
                menuPerformance.OpenTheDoor(() =>
                {
                    GameEntry.UI.OpenUIForm(UIFormId.FormationForm, this);
                    m_ProcedureMenu.OnFormationGameButtonClickEvent();
                    Close(true, 0.3f);
                });
            }
            else
            {
                GameEntry.UI.OpenUIForm(UIFormId.FormationForm, this);
                m_ProcedureMenu.OnFormationGameButtonClickEvent();
                Close(true, 0.3f);
            }
        }

        /// <summary>
        /// 当连接指引按钮点击事件触发...
        /// </summary>
        private void OnConnectButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.ConnectForm);
        }

        /// <summary>
        /// 当设备基地按钮点击事件触发...
        /// </summary>
        private void OnDeviceButtonClickEvent()
        {
            if (!GameEntry.DroneMgr.GetActivateStatus())
            {
                var activatePilot = new ActivateForm.ActivatePilot(true);
                GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, activatePilot);
            }
            else
            {
                GameEntry.UI.OpenUIForm(UIFormId.DeviceForm);
            }
        }

        /// <summary>
        /// 当单机驾驶按钮点击时...
        /// </summary>
        private void OnAerialButtonClickEvent()
        {
            if (!GameEntry.DroneMgr.GetActivateStatus())
            {
                var activatePilot = new ActivateForm.ActivatePilot(true);
                GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, activatePilot);
            }
            else
            {
                var menuPerformance = m_ProcedureMenu.MenuPerformance;
                if (menuPerformance)
                {
                    MenuFormAnimation(false);
                    menuPerformance.OpenTheDoor(() =>
                    {
                        // FormationForm, with this menu as user data, opens only when a drone is
                        // linked; AerialSelectForm opens in both cases.
                        if (GameEntry.DroneMgr.LinkedPlane != null)
                        {
                            GameEntry.UI.OpenUIForm(UIFormId.FormationForm, this);
                        }

                        GameEntry.UI.OpenUIForm(UIFormId.AerialSelectForm);
                        m_ProcedureMenu.OnDrivingButtonClickEvent(true);
                        Close(true, 0.3f);
                    });
                }
                else
                {
                    if (GameEntry.DroneMgr.LinkedPlane != null)
                    {
                        GameEntry.UI.OpenUIForm(UIFormId.FormationForm, this);
                    }

                    GameEntry.UI.OpenUIForm(UIFormId.AerialSelectForm);
                    m_ProcedureMenu.OnDrivingButtonClickEvent(true);
                    Close(true, 0.3f);
                }
            }
        }

        /// <summary>
        /// 当闯关按钮点击时...
        /// </summary>
        private void OnLevelButtonClickEvent()
        {
            // Level mode needs no activation; it uses the same door transition before handing over
            // to the procedure.
            var menuPerformance = m_ProcedureMenu.MenuPerformance;
            if (menuPerformance)
            {
                MenuFormAnimation(false);
                menuPerformance.OpenTheDoor(() =>
                {
                    m_ProcedureMenu.OnLevelButtonClickEvent();
                    Close(true, 0.3f);
                });
            }
            else
            {
                m_ProcedureMenu.OnLevelButtonClickEvent();
                Close(true, 0.3f);
            }
        }

        /// <summary>
        /// 当编程按钮点击时...
        /// </summary>
        private void OnProgramButtonClickEvent()
        {
            if (!GameEntry.DroneMgr.GetActivateStatus())
            {
                var activatePilot = new ActivateForm.ActivatePilot(true);
                GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, activatePilot);
            }
            else
            {
                var menuPerformance = m_ProcedureMenu.MenuPerformance;
                if (menuPerformance)
                {
                    MenuFormAnimation(false);
                    // Program and race modes use TurnToLabTable instead of OpenTheDoor as the
                    // transition before opening their form with the procedure.
                    menuPerformance.TurnToLabTable(true, () =>
                    {
                        GameEntry.UI.OpenUIForm(UIFormId.MBlockForm, m_ProcedureMenu);
                        Close(true, 0.3f);
                    });
                }
                else
                {
                    GameEntry.UI.OpenUIForm(UIFormId.MBlockForm, m_ProcedureMenu);
                    Close(true, 0.3f);
                }
            }
        }

        /// <summary>
        /// 竞技按钮点击时...
        /// </summary>
        private void OnRaceButtonClickEvent()
        {
            if (!GameEntry.DroneMgr.GetActivateStatus())
            {
                var activatePilot = new ActivateForm.ActivatePilot(true);
                GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, activatePilot);
            }
            else
            {
                var menuPerformance = m_ProcedureMenu.MenuPerformance;
                if (menuPerformance)
                {
                    MenuFormAnimation(false);
                    menuPerformance.TurnToLabTable(true, () =>
                    {
                        GameEntry.UI.OpenUIForm(UIFormId.RaceSelectForm, m_ProcedureMenu);
                        Close(true, 0.3f);
                    });
                }
                else
                {
                    GameEntry.UI.OpenUIForm(UIFormId.RaceSelectForm, m_ProcedureMenu);
                    Close(true, 0.3f);
                }
            }
        }

        /// <summary>
        /// 当AR按钮点击时...
        /// </summary>
        private void OnARButtonClickEvent()
        {
            if (!GameEntry.DroneMgr.GetActivateStatus())
            {
                var activatePilot = new ActivateForm.ActivatePilot(true);
                GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, activatePilot);
            }
            else
            {
                // AR mode has no transition animation and opens directly.
                GameEntry.UI.OpenUIForm(UIFormId.ARGameForm, m_ProcedureMenu);
                Close(true, 0.3f);
            }
        }

        /// <summary>
        /// 更新WiFi按钮样式...
        /// </summary>
        private void UpdateWiFiButtonSprite()
        {
            var networkAlive = GameEntry.DroneMgr.NetworkAlive;
            // Refreshed every frame from the drone manager's network flag.
            m_WiFiButton.image.overrideSprite = networkAlive ? m_WiFiConnectedSprite : m_WiFiDisConnectedSprite;
        }

        /// <summary>
        /// 当连接飞机后未激活...
        /// </summary>
        private void OpenActivateFormWhenPilotUnactivated()
        {
            // With no drone linked the flag is cleared, and the checks below still run in the same
            // call.
            if (GameEntry.DroneMgr.LinkedPlane == null)
            {
                m_OpenActivateForm = false;
            }

            // Opens nothing when the drone is activated, activation is to be ignored, the form was
            // already opened, or while the menu is covered, closing or the login is invalid.
            if (GameEntry.DroneMgr.GetActivateStatus() || GameEntry.DroneMgr.IgnoreActivatePilot || m_OpenActivateForm || IsCover || ClosingForm || GameEntry.Http.LoginInvalid)
            {
                return;
            }

            m_OpenActivateForm = true;
            var activatePilot = new ActivateForm.ActivatePilot(true);
            GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, activatePilot);
        }

        /// <summary>
        /// 初始化用户设置面板...
        /// </summary>
        private void InitUserSettingsPanel()
        {
            // The panel starts hidden on each open.
            ShowOrHideUserSettingsPanel(false);

            m_UserInfoButton.onClick.RemoveAllListeners();
            m_UserInfoButton.onClick.AddListener(OnUserInfoButtonClickEvent);

            m_PasswordButton.onClick.RemoveAllListeners();
            m_PasswordButton.onClick.AddListener(OnPasswordButtonClickEvent);

            m_MessageButton.onClick.RemoveAllListeners();
            m_MessageButton.onClick.AddListener(OnMessageButtonClickEvent);

            m_SupportButton.onClick.RemoveAllListeners();
            m_SupportButton.onClick.AddListener(OnSupportButtonClickEvent);

            m_LogoutButton.onClick.RemoveAllListeners();
            m_LogoutButton.onClick.AddListener(OnLogoutButtonClickEvent);
        }

        /// <summary>
        /// 更新用户设置面板...
        /// </summary>
        private void UpdateUserSettingsPanel()
        {
            // Only a right mouse press while the panel is showing can close it.
            if (!m_UserSettingsPanel.gameObject.activeSelf || !Input.GetKeyDown(KeyCode.Mouse1))
            {
                return;
            }

            var visibleUserInfoForm = m_UserInfoForm != null && m_UserInfoForm.Visible;
            var visiblePasswordForm = m_PasswordForm != null && m_PasswordForm.Visible;
            var visibleMessageForm = m_MessageForm != null && m_MessageForm.Visible;
            var visibleSupportForm = m_SupportForm != null && m_SupportForm.Visible;
            // Leaves the panel open while any of its sub-forms is visible.
            if (visibleUserInfoForm || visiblePasswordForm || visibleMessageForm || visibleSupportForm)
            {
                return;
            }

            var clickedObjectHashCode = InputUtility.GetClickedGameObjectHashCode();
            var userButtonHashCode = m_UserButton.gameObject.GetHashCode();
            // A click on the user button itself does not close the panel here.
            if (clickedObjectHashCode == userButtonHashCode)
            {
                return;
            }

            var settingsPanelHashCode = m_UserSettingsPanel.gameObject.GetHashCode();
            var checkChildren = InputUtility.CheckClickedIsChildren(m_UserSettingsPanel.gameObject, clickedObjectHashCode);
            // Closes only when the clicked object is neither the panel nor one of its children,
            // matched by GetHashCode.
            if (settingsPanelHashCode != clickedObjectHashCode && !checkChildren)
            {
                ShowOrHideUserSettingsPanel(false);
            }
        }

        /// <summary>
        /// 显示或隐藏用户设置面板...
        /// </summary>
        /// <param name="actived"></param>
        private void ShowOrHideUserSettingsPanel(bool actived)
        {
            m_UserSettingsPanel.gameObject.SetActive(actived);
        }

        /// <summary>
        /// 当用户信息按钮点击时...
        /// </summary>
        private void OnUserInfoButtonClickEvent()
        {
            // Passes the current avatar sprite to the user info form.
            GameEntry.UI.OpenUIForm(UIFormId.UserInfoForm, m_UserIconSprite);
        }

        /// <summary>
        /// 当密码按钮点击时...
        /// </summary>
        private void OnPasswordButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.PasswordForm);
        }

        /// <summary>
        /// 当消息按钮点击时...
        /// </summary>
        private void OnMessageButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.MessageForm);
        }

        /// <summary>
        /// 当客服按钮点击时...
        /// </summary>
        private void OnSupportButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.SupportForm);
        }

        /// <summary>
        /// 当登出按钮点击时...
        /// </summary>
        private void OnLogoutButtonClickEvent()
        {
            var request = UserLogoutRequest.Create();
            GameEntry.Http.AddWebRequest(request);

            // Session, login time and user id are overwritten with the NullValue marker and saved
            // before the procedure handles the logout.
            GameEntry.Setting.SetString("LoginSessid", "NullValue");
            GameEntry.Setting.SetString("LoginDateTime", "NullValue");
            GameEntry.Setting.SetString("UserId", "NullValue");
            GameEntry.Setting.Save();

            // The procedure carries out the rest of the logout.
            m_ProcedureMenu.OnLogoutButtonClickEvent();
        }
    }
}

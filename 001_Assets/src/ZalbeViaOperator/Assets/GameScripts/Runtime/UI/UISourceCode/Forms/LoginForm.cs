/*
 * Runs the login screen. OnOpen subscribes to dictionary-load and web-response events, wires the
 * widgets' listeners and requests install-package info. The user then switches between
 * verification-code mode and password mode. The register/login button checks the stored account,
 * code or password, the agreement toggle and the slider, and only then queues an HTTP request.
 * Response handlers show tips through a fading text tween; on success they save the session id and
 * account to settings and request user details, whose handler writes the profile and moves to the
 * menu. Account, code, password and session ids live in fields filled by onEndEdit listeners and
 * read at submit time, and OnClose undoes every subscription and kills both tweens.
 */
using System;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameFramework.Event;
using GameFramework.Resource;
using GameFramework.Localization;
using UnityGameFramework.Runtime;
using DG.Tweening;
using LitJson;

namespace GameMain
{
    /// <summary>
    /// 登录界面。
    /// </summary>
    public class LoginForm : UGuiForm
    {
        /// <summary>
        /// Taken from userData in OnOpen. When it is not a ProcedureLogin, OnOpen returns early
        /// without subscribing to anything or initializing any widget.
        /// </summary>
        private ProcedureLogin m_ProcedureLogin = null;
        /// <summary>
        /// Position of the active language in LanguageUtility.Languages.
        /// OnLanguageDropdownValueChanged compares against it, so selecting the entry that is
        /// already active does nothing.
        /// </summary>
        private int m_CurrentLanguageIndex;

        [SerializeField]
        private Text m_VersionText = null;

        [SerializeField]
        private Dropdown m_LanguageDropdown = null;

        [SerializeField]
        private Image m_DropdownArrow = null;// 图标

        [SerializeField, Tooltip("正常下拉框背景")]
        private Sprite m_NormalSprite = null;// 正常状态的图片

        [SerializeField, Tooltip("高亮下拉框背景")]
        private Sprite m_HighlightedSprite = null;// 默认状态的图片

        [SerializeField, Tooltip("下拉框下拉箭头")]
        private Sprite m_DownSprite = null;// 向下箭头图标

        [SerializeField, Tooltip("下拉框上收箭头")]
        private Sprite m_UpSprite = null;// 向上箭头图标

        [SerializeField]
        private Button m_LogoffButton = null;

        [SerializeField]
        private Button m_ResetPasswordButton = null;

        [SerializeField, Header("注销账户面板")]
        private LogoffPanel m_LogoffPanel = null;


        [SerializeField, Header("注册账户/密码登录")]
        private Button m_VerifyGroupButton = null;

        [SerializeField]
        private Button m_PasswordGroupButton = null;

        [SerializeField, Space(3f)]
        private Image m_VerifyGroupButtonImage = null;

        [SerializeField]
        private Image m_PasswordGroupButtonImage = null;

        [SerializeField]
        private Sprite m_SelectedSprite = null;

        [SerializeField]
        private Sprite m_DefaultSprite = null;

        [SerializeField, Space(3f)]
        private InputField m_AccountInputField = null;
        /// <summary>
        /// Account text as committed through onEndEdit or read back from settings, not the live
        /// input field text. Every submit path checks it as a phone number or an email before
        /// sending anything.
        /// </summary>
        private string m_AccountNumber = null;

        [SerializeField]
        private Button m_RegisterOrLoginButton = null;


        [SerializeField]
        private Text m_RegisterAndLoginText = null;

        [SerializeField]
        private Text m_LoginText = null;

        [SerializeField, Space(3f)]
        private Text m_TipsText = null;
        /// <summary>
        /// Fade tween on the tips text. Each new tip kills the running tween first, so only one
        /// message animates at a time.
        /// </summary>
        private Tween m_TextTween = null;
        /// <summary>
        /// True while the password group is showing. OnRegisterOrLoginButtonClickEvent uses it to
        /// choose between the code path and the password path.
        /// </summary>
        private bool m_UsingPasswordLoginGroup = false;
        /// <summary>
        /// Session id returned by the send-code request. It is sent as the "sendsessid" header when
        /// the code is checked and when it is used to log in.
        /// </summary>
        private string m_VerifyCodeSessid = null;
        /// <summary>
        /// Session id from a successful login. It is saved as "LoginSessid" and sent as the
        /// "sendsessid" header for the user-detail request.
        /// </summary>
        private string m_LoginSessid = null;
        /// <summary>
        /// Non-null while the last code-status check did not return 1. UseVerifyCodeRegisterOrLogin
        /// shows this text and stops instead of logging in; status 1 clears it.
        /// </summary>
        private string m_VerifyCodeTips = null;

        [SerializeField, Header("注册账户组")]
        private Transform m_VerifyLoginGroup = null;

        [SerializeField]
        private InputField m_VerificationCodeInputField = null;
        /// <summary>
        /// Verification code committed through onEndEdit; cleared whenever the inputs are fully
        /// reset.
        /// </summary>
        private string m_VerifyCode = null;

        [SerializeField]
        private Button m_SendVerificationCodeButton = null;

        [SerializeField]
        private Text m_SendVerificationCodeText = null;
        /// <summary>
        /// Countdown on the send-code button; killed on reset and on close so its callbacks stop
        /// writing to the button.
        /// </summary>
        private Tween m_CountDownTween = null;

        [SerializeField, Header("密码登录组")]
        private Transform m_PasswordLoginGroup = null;

        [SerializeField]
        private InputField m_PasswordInputField = null;
        /// <summary>
        /// Password committed through onEndEdit; UsePasswordLogin requires at least six characters.
        /// </summary>
        private string m_Password = null;

        [SerializeField]
        private Slider m_ManualVerificationSlider = null;

        [SerializeField, Header("游客登陆")]
        private Button m_VisitorLoginButton = null;
        /// <summary>
        /// Evaluated once per instance. It is true on every platform except iPhone; there, only an
        /// audit flag from a file or a server response can show the visitor button.
        /// </summary>
        private readonly bool m_VisitorLoginButtonActivePlatform = (Application.platform != RuntimePlatform.IPhonePlayer);

        [SerializeField, Header("勾选协议")]
        private Toggle m_AgreeToggle = null;

        [SerializeField]
        private Button m_UserAgreementButton = null;

        [SerializeField]
        private Button m_NormalGuideButton = null;

        [SerializeField]
        private Button m_ChildrenGuideButton = null;

        #region method
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // On phones the canvas scaler uses a 1440x810 reference resolution; other devices keep
            // the serialized value.
            if (DeviceUtility.IsPhone())
            {
                m_CanvasScaler.referenceResolution = new Vector2(1440, 810);
            }
            m_ProcedureLogin = userData as ProcedureLogin;
            if (m_ProcedureLogin == null)
            {
                Log.Warning("ProcedureLogin is invalid when open LoginForm.");
                return;
            }
            // Subscribing must come before InitLoginForm, because InitLoginForm queues the
            // install-package request whose response comes back through these handlers. OnClose
            // mirrors each subscription with an Unsubscribe.
            GameEntry.Event.Subscribe(LoadDictionarySuccessEventArgs.EventId, OnLoadDictionarySuccess);
            GameEntry.Event.Subscribe(LoadDictionaryFailureEventArgs.EventId, OnLoadDictionaryFailure);
            GameEntry.Event.Subscribe(GetVerifyCodeWhenRegisterOrLoginResponse.EventId, OnGetVerifyCodeWhenRegisterOrLoginResponse);
            GameEntry.Event.Subscribe(GetVerifyCodeStatusWhenRegisterOrLoginResponse.EventId, OnGetVerifyCodeStatusWhenRegisterOrLoginResponse);
            GameEntry.Event.Subscribe(VerifyCodeLoginResponse.EventId, OnVerifyCodeLoginResponse);
            GameEntry.Event.Subscribe(PasswordLoginResponse.EventId, OnPasswordLoginResponse);
            GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, OnGetUserDetailInfoResponse);
            GameEntry.Event.Subscribe(GetInstallPackageResponse.EventId, OnGetInstallPackageResponse);
            GameEntry.Event.Subscribe(WebRequestFailureEventArgs.EventId, OnWebRequestFailure);

            // The logoff panel is initialized and hidden here and subscribes its own events;
            // OnClose shuts it down in reverse order.
            m_LogoffPanel.Initialize();
            m_LogoffPanel.gameObject.SetActive(false);
            m_LogoffPanel.SubscribeEvents();
            InitLoginForm();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            // Both per-frame steps below poll state: the slider resets when an input field is
            // clicked, and the dropdown sprites track whether its list is open.
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            ResetManualVerificationSliderValue();
            RefreshLanguageDropdownIcons();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            // The unsubscribe list must match the subscribe list in OnOpen one to one. Otherwise a
            // handler of a closed form would still run on later responses.
            base.OnClose(isShutdown, userData);
            GameEntry.Event.Unsubscribe(LoadDictionarySuccessEventArgs.EventId, OnLoadDictionarySuccess);
            GameEntry.Event.Unsubscribe(LoadDictionaryFailureEventArgs.EventId, OnLoadDictionaryFailure);
            GameEntry.Event.Unsubscribe(GetVerifyCodeWhenRegisterOrLoginResponse.EventId, OnGetVerifyCodeWhenRegisterOrLoginResponse);
            GameEntry.Event.Unsubscribe(GetVerifyCodeStatusWhenRegisterOrLoginResponse.EventId, OnGetVerifyCodeStatusWhenRegisterOrLoginResponse);
            GameEntry.Event.Unsubscribe(VerifyCodeLoginResponse.EventId, OnVerifyCodeLoginResponse);
            GameEntry.Event.Unsubscribe(PasswordLoginResponse.EventId, OnPasswordLoginResponse);
            GameEntry.Event.Unsubscribe(GetUserDetailInfoResponse.EventId, OnGetUserDetailInfoResponse);
            GameEntry.Event.Unsubscribe(GetInstallPackageResponse.EventId, OnGetInstallPackageResponse);
            GameEntry.Event.Unsubscribe(WebRequestFailureEventArgs.EventId, OnWebRequestFailure);
            m_LogoffPanel.UnsubscribeEvents();
            m_LogoffPanel.Shutdown();
            // Killing the tweens stops completion callbacks from touching the button and texts
            // after close.
            m_CountDownTween?.Kill();
            m_CountDownTween = null;
            m_TextTween?.Kill();
            m_TextTween = null;
        }

        /// <summary>
        /// Fires after a language switch finishes loading its dictionary. It broadcasts
        /// LanguageChanged, rebuilds the dropdown, refreshes the official URL and the "V" header,
        /// and queues the install-package request again, so the upgrade check reruns.
        /// </summary>
        private void OnLoadDictionarySuccess(object sender, GameEventArgs e)
        {
            LoadDictionarySuccessEventArgs ne = (LoadDictionarySuccessEventArgs)e;
            Log.Info("Load dictionary '{0}' OK.", ne.DictionaryAssetName);

            LanguageChangedEventArgs languageChangedEventArgs = LanguageChangedEventArgs.Create();
            GameEntry.Event.Fire(this, languageChangedEventArgs);

            RefreshLanguageDropdown();
            GameEntry.Http.RefreshOfficialUrl();
            GameEntry.Http.AddRequestHeader("V", WebUtility.GetVParameter());

            GetInstallPackageRequest getInstallPackageRequest = GetInstallPackageRequest.Create(this);
            GameEntry.Http.AddWebRequest(getInstallPackageRequest);
        }

        private void OnLoadDictionaryFailure(object sender, GameEventArgs e)
        {
            LoadDictionaryFailureEventArgs ne = (LoadDictionaryFailureEventArgs)e;
            // Failure only logs the error. The language index has already moved, so the dropdown
            // is not rebuilt.
            Log.Error("Can not load dictionary '{0}' from '{1}' with error message '{2}'.", ne.DictionaryAssetName, ne.DictionaryAssetName, ne.ErrorMessage);
        }

        private void OnGetVerifyCodeWhenRegisterOrLoginResponse(object sender, GameEventArgs e)
        {
            if (!(e is GetVerifyCodeWhenRegisterOrLoginResponse ne))
            {
                return;
            }
            // The sessid is stored before the status is looked at, so a later code check uses
            // whatever the last send-code response carried.
            m_VerifyCodeSessid = ne.sessid;
            Debug.Log($"登录或注册时发送手机验证码的网络反馈! status: {ne.status}, tips: {ne.tips}, data: {ne.data}, uploadTimes: {ne.uploadTimes}. {DateTime.Now:HH:mm:ss}");
            // Status 1 keeps only the sessid. Statuses 0 and 204 show the server's tips text, and
            // any other status shows localized string "10039".
            switch (ne.status)
            {
                case 1:
                    {
                        break;
                    }
                case 0:
                case 204:
                    {
                        m_TextTween?.Kill();
                        m_TextTween = m_TipsText.TextFadeOutDOTweenTo(ne.tips);
                        break;
                    }
                default:
                    {
                        string message = GameEntry.Localization.GetString("10039");
                        m_TextTween?.Kill();
                        m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                        break;
                    }
            }
        }

        private void OnGetVerifyCodeStatusWhenRegisterOrLoginResponse(object sender, GameEventArgs e)
        {
            if (!(e is GetVerifyCodeStatusWhenRegisterOrLoginResponse ne))
            {
                return;
            }
            Debug.Log($"使用验证码登录或注册时获取输入验证码的状态的网络反馈! status: {ne.status}, tips: {ne.tips}, data: {ne.data}, uploadTimes: {ne.uploadTimes}");
            // Status 1 clears the stored tip so login can go ahead. Statuses 205 and 214 keep the
            // server's tip, and any other status keeps "10039"; either blocks
            // UseVerifyCodeRegisterOrLogin until a later check returns 1.
            switch (ne.status)
            {
                case 1:
                    {
                        m_VerifyCodeTips = null;
                        break;
                    }
                case 205:
                case 214:
                    {
                        m_VerifyCodeTips = ne.tips;
                        m_TextTween?.Kill();
                        m_TextTween = m_TipsText.TextFadeOutDOTweenTo(ne.tips);
                        break;
                    }
                default:
                    {
                        string message = GameEntry.Localization.GetString("10039");
                        m_VerifyCodeTips = message;
                        m_TextTween?.Kill();
                        m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                        break;
                    }
            }
        }

        private void OnVerifyCodeLoginResponse(object sender, GameEventArgs e)
        {
            if (!(e is VerifyCodeLoginResponse ne))
            {
                return;
            }
            Debug.Log($"用户使用验证码注册或登录的网络反馈! status: {ne.status}, tips: {ne.tips}, data: {ne.data}, uploadTimes: {ne.uploadTimes}. {DateTime.Now:HH:mm:ss}");
            switch (ne.status)
            {
                case 1:
                    {
                        // Both the committed account and the returned sessid are required. Without
                        // them the handler logs and returns without saving anything or requesting
                        // details.
                        if (string.IsNullOrEmpty(m_AccountNumber) || string.IsNullOrEmpty(ne.sessid))
                        {
                            Debug.LogError("手机号、邮箱或头信息不存在");
                            return;
                        }
                        m_LoginSessid = ne.sessid;
                        // The "PhoneNumber" key holds the account whether it is a phone number or
                        // an email. InitInputFieldsAndSliders reads it back to prefill the account
                        // field next time.
                        GameEntry.Setting.SetString("PhoneNumber", m_AccountNumber);
                        GameEntry.Setting.SetString("LoginSessid", m_LoginSessid);
                        GameEntry.Setting.SetString("LoginDateTime", DateTime.Now.ToString());
                        GameEntry.Setting.Save();

                        // The header has to be set before the detail request is queued so the
                        // request carries the new session.
                        GameEntry.Http.AddRequestHeader("sendsessid", m_LoginSessid);
                        GetUserDetailInfoRequest getUserDetailInfoRequest = GetUserDetailInfoRequest.Create();
                        GameEntry.Http.AddWebRequest(getUserDetailInfoRequest);
                        break;
                    }
                case 0:
                case 209:
                    {
                        // On a rejected login the slider goes back to zero, so the user has to
                        // slide again before retrying.
                        m_ManualVerificationSlider.value = 0f;
                        m_TextTween?.Kill();
                        m_TextTween = m_TipsText.TextFadeOutDOTweenTo(ne.tips);
                        break;
                    }
                default:
                    {
                        string message = GameEntry.Localization.GetString("10039");
                        m_ManualVerificationSlider.value = 0f;
                        m_TextTween?.Kill();
                        m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                        break;
                    }
            }
        }

        private void OnPasswordLoginResponse(object sender, GameEventArgs e)
        {
            if (!(e is PasswordLoginResponse ne))
            {
                return;
            }
            Debug.Log($"用户使用密码登录的网络反馈! status: {ne.status}, tips: {ne.tips}, data: {ne.data}, uploadTimes: {ne.uploadTimes}. {DateTime.Now:HH:mm:ss}");
            // Same success path as the code login. The tip-showing failure statuses here are 0,
            // 109 and 210, and any other status shows "10039".
            switch (ne.status)
            {
                case 1:
                    {
                        if (string.IsNullOrEmpty(m_AccountNumber) || string.IsNullOrEmpty(ne.sessid))
                        {
                            Debug.LogError("手机号、邮箱或头信息不存在");
                            return;
                        }
                        m_LoginSessid = ne.sessid;
                        GameEntry.Setting.SetString("PhoneNumber", m_AccountNumber);
                        GameEntry.Setting.SetString("LoginSessid", m_LoginSessid);
                        GameEntry.Setting.SetString("LoginDateTime", DateTime.Now.ToString());
                        GameEntry.Setting.Save();
                        Debug.Log($"用户使用密码登录的Sessid已获取! {DateTime.Now:HH:mm:ss}");

                        GameEntry.Http.AddRequestHeader("sendsessid", m_LoginSessid);
                        GetUserDetailInfoRequest getUserDetailInfoRequest = GetUserDetailInfoRequest.Create();
                        GameEntry.Http.AddWebRequest(getUserDetailInfoRequest);
                        break;
                    }
                case 0:
                case 109:
                case 210:
                    {
                        m_ManualVerificationSlider.value = 0f;
                        m_TextTween?.Kill();
                        m_TextTween = m_TipsText.TextFadeOutDOTweenTo(ne.tips);
                        break;
                    }
                default:
                    {
                        string message = GameEntry.Localization.GetString("10039");
                        m_ManualVerificationSlider.value = 0f;
                        m_TextTween?.Kill();
                        m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                        break;
                    }
            }
        }

        private void OnGetUserDetailInfoResponse(object sender, GameEventArgs e)
        {
            GetUserDetailInfoResponse gudir = e as GetUserDetailInfoResponse;
            UserDetailInfo userDetailInfo = gudir.data;
            Debug.Log($"获取用户详细信息的网络反馈状态: {gudir.status}, 提示信息: {gudir.tips}, 上传时间: {gudir.uploadTimes}");
            Debug.Log($"userId: {userDetailInfo.uid}, nickName: {userDetailInfo.nname}, photoFullName: {userDetailInfo.photoFullName}, avatar: {userDetailInfo.avatar}");
            // A status other than 1 only logs. The form stays open and the procedure does not
            // change.
            if (gudir.status != 1)
            {
                return;
            }

            string photoFullName = userDetailInfo.photoFullName;
            // The photo name is the last path segment without ".png". For example, "a/b/face.png"
            // splits into three parts; the last is "face.png", which becomes "face". Replace
            // removes every ".png" in the segment, not just a trailing one.
            string[] photoInfos = string.IsNullOrEmpty(photoFullName) ? null : photoFullName.Split("/".ToCharArray());
            if (photoInfos == null || photoInfos.Length == 0)
            {
                GameEntry.ExternalData.OverWriteUserDetailInfo(userDetailInfo);
                GotoProcedureMenu(userDetailInfo.uid, userDetailInfo.sex);
            }
            else
            {
                int index = photoInfos.Length - 1;
                string photoName = photoInfos[index];
                userDetailInfo.photoName = photoName.Replace(".png", null);
                GameEntry.ExternalData.OverWriteUserDetailInfo(userDetailInfo);
                GotoProcedureMenu(userDetailInfo.uid, userDetailInfo.sex);
            }
        }

        private void OnGetInstallPackageResponse(object sender, GameEventArgs e)
        {
            var getInstallPackageResponse = e as GetInstallPackageResponse;
            Debug.Log($"获取软件安装包的网络反馈! status: {getInstallPackageResponse.status}, tips: {getInstallPackageResponse.tips}, data: {getInstallPackageResponse.data}, uploadTimes: {getInstallPackageResponse.uploadTimes}");

            var packageInfo = getInstallPackageResponse.data;
            // The audit flag is true only when status is 1, data is present and overReview equals
            // 1. The visitor button shows when that flag is set or the platform is not iPhone.
            bool packageInfoFileExist = (getInstallPackageResponse.status == 1 && packageInfo != null && packageInfo.overReview == 1);
            bool visitorActive = packageInfoFileExist || m_VisitorLoginButtonActivePlatform;
            // The flag is written before the status check, so a failed response also stores false.
            GameEntry.ExternalData.OverWriteAuditStatusFile(packageInfoFileExist);
            m_VisitorLoginButton.gameObject.SetActive(visitorActive);

            if (getInstallPackageResponse.status != 1)
            {
                return;
            }
            // Once an earlier response has set IgnoreUpgradeSoftware, later responses, including
            // the one queued after a language change, stop here and never reopen the upgrade
            // panel.
            if (GameEntry.Http.IgnoreUpgradeSoftware)
            {
                return;
            }
            if (packageInfo == null || string.IsNullOrEmpty(packageInfo.storeurl) || string.IsNullOrEmpty(packageInfo.filename))
            {
                Debug.LogError("软件下载需要的地址和文件名为空值!");
                return;
            }
            //更新软件需要的md5值
            GameEntry.Setting.SetString("LocalPackageMD5Info", packageInfo.md5 ?? "NullValue");
            GameEntry.Setting.Save();
            // The server-supplied filename is joined onto the persistent data path.
            // IsPathInsideFolder rejects names that resolve outside that folder, such as
            // "../x.apk".
            string filePath = Application.persistentDataPath + "/" + packageInfo.filename;
            if (!IsPathInsideFolder(Application.persistentDataPath, filePath))
            {
                Debug.LogError("软件安装包文件名无效!");
                return;
            }
            // Any existing file with that name is removed before the upgrade panel opens.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // An empty server version falls back to the app's own version. That compares as equal,
            // so the upgrade is skipped in both modes. Spaces are stripped, so "1.2 .3" becomes
            // "1.2.3".
            string versionInfo = string.IsNullOrEmpty(packageInfo.version) ? Application.version : packageInfo.version;
            string seaverVersion = versionInfo.Replace(" ", null);

            //开发者模式升级软件的限定条件设置为最新版本大于等于当前版本 = 到了最新版本或者比最新版本更新!
            int value = VersionUtility.CompareVersion(Application.version, seaverVersion);
            // In developer mode only an exact match (result 0) skips the upgrade; in normal mode
            // any non-negative result does. A negative result opens the upgrade panel in both
            // modes.
            bool ignoreUpgradeSoftware = GameEntry.DroneMgr.DeveloperMode ? (value == 0) : (value >= 0);
            // Stored on the HTTP component so the early return above also applies to later
            // responses.
            GameEntry.Http.IgnoreUpgradeSoftware = ignoreUpgradeSoftware;
            if (!ignoreUpgradeSoftware)
            {
                // This form is passed as the related form so the upgrade panel has a reference
                // back to it.
                var upgradePackage = new UpgradePackage()
                {
                    PackageMode = PackageMode.UpgradeSoftware,
                    PackageInfo = packageInfo,
                    RelatedUGuiForm = this,
                };
                GameEntry.UI.OpenUIForm(UIFormId.UpgradeSoftwarePanel, upgradePackage);
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the folder gets exactly one trailing separator.
        /// Without it, "/data" would prefix-match "/dataX/file". The comparison is ordinal, so
        /// letter case must match exactly.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string pathFull = Path.GetFullPath(path);
            return pathFull.StartsWith(folderFull, StringComparison.Ordinal);
        }

        private void OnWebRequestFailure(object sender, GameEventArgs e)
        {
            // Every failed request gets the same "10029" tip and a slider reset, whichever request
            // it was.
            if (!(e is WebRequestFailureEventArgs ne))
            {
                return;
            }
            string message = GameEntry.Localization.GetString("10029");
            m_TextTween?.Kill();
            m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
            m_ManualVerificationSlider.value = 0f;
        }

        private void GotoProcedureMenu(string uid, int sex)
        {
            //这一步实现了区别和上线换账号时 日志信息存本地的目录不同, 设为 NullValue 是对应游客!解决相同设备登录和上次不同账号日志信息错乱问题!
            uid = string.IsNullOrEmpty(uid) ? "NullValue" : uid;
            // The uid, or "NullValue" for visitors, is saved, and a folder named after it is
            // created under persistent data.
            GameEntry.Setting.SetString("UserId", uid);
            GameEntry.Setting.Save();
            string uidFolder = Application.persistentDataPath + "/" + uid + "/";
            if (!Directory.Exists(uidFolder))
            {
                Directory.CreateDirectory(uidFolder);
            }

            // Reads the procedure manager's current procedure rather than m_ProcedureLogin. If it
            // is not a ProcedureLogin, no menu switch happens, but analytics still runs and the
            // form still closes.
            ProcedureLogin procedureLogin = GameEntry.Procedure.CurrentProcedure as ProcedureLogin;
            if (null != procedureLogin)
            {
                procedureLogin.GotoMenu();
            }
            /******** 3.TalkingData SDK ********/
            TalkingDataOnLogin(uid, sex);
            Close(true, 0.3f);
        }

        private void TalkingDataOnLogin(string uid, int sex)
        {
            try
            {
                // Both null and "NullValue" count as a visitor. A visitor reports the name
                // "Visitor" and the id "Default"; anyone else reports the committed account and
                // the uid.
                bool visitorLogin = string.IsNullOrEmpty(uid) || uid == "NullValue";
                string userName = visitorLogin ? "Visitor" : m_AccountNumber;
                string userId = visitorLogin ? "Default" : uid;
                TalkingDataProfile profile = TalkingDataProfile.CreateProfile();
                profile.SetName(userName);//用于设置当前登录的玩家
                profile.SetType(TalkingDataProfileType.REGISTERED);
                // Only sex value 2 maps to female; every other value, including the visitor's 0,
                // maps to male.
                TalkingDataGender tdsex = sex == 2 ? TalkingDataGender.FEMALE : TalkingDataGender.MALE;
                profile.SetGender(tdsex);//用于设置当前登录用户的性别信息
                TalkingDataSDK.OnLogin(userId, profile);
                Debug.Log($"TalkingData SDK记录登录行为完成! {DateTime.Now:HH:mm:ss:fff}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"TalkingData SDK记录登录行为失败!{ex}");
            }
        }

        /// <summary>
        /// 初始化登陆界面组件
        /// </summary>
        private void InitLoginForm()
        {
            // The language index starts at 0 and is recomputed from the active language inside
            // RefreshLanguageDropdown.
            m_VersionText.text = "V" + Application.version;
            m_CurrentLanguageIndex = 0;
            // The locally stored audit flag shows the visitor button right away; the
            // install-package response at the end may change it.
            bool packageActive = GameEntry.ExternalData.CheckOrCreateAuditStatusFile() || m_VisitorLoginButtonActivePlatform;
            m_VisitorLoginButton.gameObject.SetActive(packageActive);
            // The steps below only wire listeners and reset inputs. Password mode is the default,
            // because InitVerifyLoginAndPasswordLoginButton passes true.
            RefreshLanguageDropdown();
            InitLogoffAndResetPasswordButtons();
            InitVerifyLoginAndPasswordLoginButton();
            InitAccountInputFieldAndLoginButton();
            InitVerifyLoginGroup();
            InitPasswordGroup();
            InitBottomButtonsAndToggles();

            // The "V" header must be set before the install-package request is queued.
            GameEntry.Http.AddRequestHeader("V", WebUtility.GetVParameter());
            GetInstallPackageRequest getInstallPackageRequest = GetInstallPackageRequest.Create(this);
            GameEntry.Http.AddWebRequest(getInstallPackageRequest);
        }

        private void RefreshLanguageDropdown()
        {
            var languageType = GameEntry.Localization.Language;
            var languageTypeArray = LanguageUtility.Languages;
            // FindIndex returns -1 when the language is not in the list, and that clamps to index
            // 0.
            int index = Array.FindIndex(languageTypeArray, (value) => value == languageType);
            m_CurrentLanguageIndex = index <= 0 ? 0 : index;
            // This localized fallback only survives when the language list is empty. Otherwise the
            // loop replaces it with option 0's label.
            string languageString = GameEntry.Localization.GetString("12206");//dropdown空值时显示的文本

            m_LanguageDropdown.ClearOptions();
            for (int i = 0; i < languageTypeArray.Length; i++)
            {
                string languageStringValue = LanguageUtility.GetLanguageStringValue(i);
                languageString = i == 0 ? languageStringValue : languageString;
                var optionData = new Dropdown.OptionData(languageStringValue);
                m_LanguageDropdown.options.Add(optionData);
            }
            m_LanguageDropdown.captionText.text = languageString;
            // On a rebuild after a language change the listener is already attached. This value
            // equals m_CurrentLanguageIndex, so the handler returns without reloading.
            m_LanguageDropdown.value = m_CurrentLanguageIndex;

            // The dropdown only shows when the HTTP component uses the official URL version.
            bool languageActive = GameEntry.Http.CurrentUrlVersion == HttpComponent.UrlVersion.Official; ;
            m_LanguageDropdown.gameObject.SetActive(languageActive);
        }

        private void InitLogoffAndResetPasswordButtons()
        {
            // The language dropdown listener is wired here as well. Each listener list is cleared
            // before adding so a reopened form does not add duplicate handlers.
            m_LanguageDropdown.onValueChanged.RemoveAllListeners();
            m_LanguageDropdown.onValueChanged.AddListener(OnLanguageDropdownValueChanged);

            m_LogoffButton.onClick.RemoveAllListeners();
            m_LogoffButton.onClick.AddListener(OnLogoffButtonClickEvent);

            m_ResetPasswordButton.onClick.RemoveAllListeners();
            m_ResetPasswordButton.onClick.AddListener(OnResetPasswordButtonClickEvent);
        }

        private void OnLanguageDropdownValueChanged(int value)
        {
            if (m_CurrentLanguageIndex == value)
            {
                return;
            }
            GameFramework.Localization.Language[] languages = LanguageUtility.Languages;
            // The raw value is stored before clamping, so a value past the end still counts as the
            // current index while the last language is loaded.
            m_CurrentLanguageIndex = value;
            value = Mathf.Clamp(value, 0, languages.Length - 1);
            GameEntry.Localization.Language = languages[value];
            // The dictionary loads asynchronously. Its result comes back through
            // OnLoadDictionarySuccess or OnLoadDictionaryFailure, which are subscribed while the
            // form is open.
            LoadDictionary("Default");

            // The chosen language is saved under "Setting.Language" as the enum's name.
            GameEntry.Setting.SetString("Setting.Language", languages[value].ToString());
            GameEntry.Setting.Save();
        }

        private void OnLogoffButtonClickEvent()
        {
            m_LogoffPanel.Initialize();
            m_LogoffPanel.gameObject.SetActive(true);
        }

        private void OnResetPasswordButtonClickEvent()
        {
            m_ManualVerificationSlider.value = 0f;
            GameEntry.UI.OpenUIForm(UIFormId.ResetPasswordPanel, null);
        }

        private void LoadDictionary(string dictionaryName)
        {
            // All raw strings are cleared first, so until loading finishes, GetString calls cannot
            // use the old language's strings.
            GameEntry.Localization.RemoveAllRawStrings();
            string dictionaryAssetName = AssetUtility.GetDictionaryAsset(dictionaryName, false);
            GameEntry.Localization.ReadData(dictionaryAssetName, this);
        }

        private void InitVerifyLoginAndPasswordLoginButton()
        {
            ShowOrHidePasswordLoginGroup(true);
            InitInputFieldsAndSliders(true);
            // Pointer-up on the slider is re-hooked each open, and earlier pointer-up handlers are
            // removed.
            m_ManualVerificationSlider.RemoveAllEventTriggerEvent(EventTriggerType.PointerUp);
            m_ManualVerificationSlider.AddEventTriggerEvent(EventTriggerType.PointerUp, OnManualVerificationSliderPointerUp);

            m_VerifyGroupButton.onClick.RemoveAllListeners();
            m_VerifyGroupButton.onClick.AddListener(OnVerifyLoginButtonClickEvent);

            m_PasswordGroupButton.onClick.RemoveAllListeners();
            m_PasswordGroupButton.onClick.AddListener(OnPasswordLoginButtonClickEvent);
        }

        private void OnManualVerificationSliderPointerUp(BaseEventData baseEventData)
        {
            // Releasing the slider short of its maximum snaps it back to 0. Only a full slide
            // stays in place for the submit checks.
            if (m_ManualVerificationSlider.value >= m_ManualVerificationSlider.maxValue)
            {
                return;
            }
            m_ManualVerificationSlider.value = 0f;
        }

        private void OnVerifyLoginButtonClickEvent()
        {
            // Switching modes resets only the slider. The account, code and password typed so far
            // are kept.
            ShowOrHidePasswordLoginGroup(false);
            InitInputFieldsAndSliders(false);


        }

        private void OnPasswordLoginButtonClickEvent()
        {
            ShowOrHidePasswordLoginGroup(true);
            InitInputFieldsAndSliders(false);
        }

        private void ShowOrHidePasswordLoginGroup(bool active)
        {
            m_UsingPasswordLoginGroup = active;
            // The selected sprite goes on the active mode's tab, and the matching label and group
            // are shown.
            m_VerifyGroupButtonImage.overrideSprite = active ? m_DefaultSprite : m_SelectedSprite;
            m_PasswordGroupButtonImage.overrideSprite = active ? m_SelectedSprite : m_DefaultSprite;

            m_RegisterAndLoginText.gameObject.SetActive(!active);
            m_LoginText.gameObject.SetActive(active);

            m_VerifyLoginGroup.gameObject.SetActive(!active);
            m_PasswordLoginGroup.gameObject.SetActive(active);
        }

        private void InitInputFieldsAndSliders(bool initialize)
        {
            m_ManualVerificationSlider.value = 0f;
            // With false, only the slider resets.
            if (!initialize)
            {
                return;
            }
            m_TextTween?.Kill();
            m_TextTween = null;
            m_TipsText.text = null;
            // A full reset clears the tips, the code session, the code and the password, then
            // reloads the account and login sessid from settings. A stored "NullValue" or an empty
            // account counts as none.
            m_VerifyCodeSessid = m_VerifyCode = m_Password = null;
            m_VerifyCodeTips = null;
            m_AccountNumber = GameEntry.Setting.GetString("PhoneNumber");
            m_LoginSessid = GameEntry.Setting.GetString("LoginSessid");
            m_AccountNumber = string.IsNullOrEmpty(m_AccountNumber) || m_AccountNumber.Equals("NullValue") ? null : m_AccountNumber;
            m_AccountInputField.text = m_AccountNumber;

            // The countdown is stopped and the send button restored with its "10006" label.
            m_CountDownTween?.Kill();
            m_CountDownTween = null;
            m_SendVerificationCodeButton.interactable = true;
            m_SendVerificationCodeText.text = GameEntry.Localization.GetString("10006");
            m_VerificationCodeInputField.text = m_VerifyCode = null;
            m_PasswordInputField.text = m_Password = null;
        }

        private void InitAccountInputFieldAndLoginButton()
        {
            m_AccountInputField.onEndEdit.RemoveAllListeners();
            m_AccountInputField.onEndEdit.AddListener(OnAccountInputFieldEndEdit);

            m_RegisterOrLoginButton.onClick.RemoveAllListeners();
            m_RegisterOrLoginButton.onClick.AddListener(OnRegisterOrLoginButtonClickEvent);
        }

        private void OnAccountInputFieldEndEdit(string value)
        {
            // The value is stored even when invalid. The tip flags it, and each submit path checks
            // it again.
            m_AccountNumber = value;
            m_ManualVerificationSlider.value = 0f;
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string message = GameEntry.Localization.GetString("10018");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
        }

        private void OnRegisterOrLoginButtonClickEvent()
        {
            // The agreement toggle is checked before anything else and gives its own tip, "10030".
            if (!m_AgreeToggle.isOn)
            {
                string message = GameEntry.Localization.GetString("10030");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            if (!m_UsingPasswordLoginGroup)
            {
                UseVerifyCodeRegisterOrLogin();
            }
            else
            {
                UsePasswordLogin();
            }
        }

        /// <summary>
        /// 初始化验证码登录/注册组
        /// </summary>
        /// 
        private void InitVerifyLoginGroup()
        {
            m_VerificationCodeInputField.onEndEdit.RemoveAllListeners();
            m_VerificationCodeInputField.onEndEdit.AddListener(OnVerificationCodeInputFieldEndEdit);

            m_SendVerificationCodeButton.onClick.RemoveAllListeners();
            m_SendVerificationCodeButton.onClick.AddListener(OnSendVerificationCodeButtonClickEvent);
        }

        private void OnVerificationCodeInputFieldEndEdit(string value)
        {
            m_VerifyCode = value;
            m_ManualVerificationSlider.value = 0f;
            // The check needs a valid account and a sessid from an earlier send-code response. An
            // empty code stops silently, without a tip or a request.
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string message = GameEntry.Localization.GetString("10018");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            if (string.IsNullOrEmpty(m_VerifyCodeSessid))
            {
                string message = GameEntry.Localization.GetString("10020");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            if (string.IsNullOrEmpty(m_VerifyCode))
            {
                return;
            }
            // The stored code session goes into the "sendsessid" header so the server can match
            // the code to the send request.
            GameEntry.Http.AddRequestHeader("sendsessid", m_VerifyCodeSessid);
            GetVerifyCodeStatusWhenRegisterOrLoginRequest getVerifyCodeStatusWhenRegisterOrLoginRequest = GetVerifyCodeStatusWhenRegisterOrLoginRequest.Create(m_AccountNumber, m_VerifyCode);
            GameEntry.Http.AddWebRequest(getVerifyCodeStatusWhenRegisterOrLoginRequest);
        }

        private void OnSendVerificationCodeButtonClickEvent()
        {
            m_ManualVerificationSlider.value = 0f;
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string message = GameEntry.Localization.GetString("10018");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            // The countdown starts before the request is queued, so the button is disabled even if
            // the request later fails.
            VerificationCodeCountDown();

            // The header is removed first so the send-code request goes out without any earlier
            // session id.
            GameEntry.Http.RemoveRequestHeader("sendsessid");
            GetVerifyCodeWhenRegisterOrLoginRequest getVerifyCodeWhenRegisterOrLoginRequest = GetVerifyCodeWhenRegisterOrLoginRequest.Create(m_AccountNumber);
            GameEntry.Http.AddWebRequest(getVerifyCodeWhenRegisterOrLoginRequest);
        }

        private void VerificationCodeCountDown()
        {
            m_SendVerificationCodeButton.interactable = false;
            float duration = 60f;
            m_CountDownTween?.Kill();
            m_CountDownTween = null;
            // Runs for 60 seconds. Each update writes the value rounded with "F0", so 12.4 shows
            // as "12". Completion restores the label and re-enables the button.
            m_CountDownTween = DOTweenUtility.SingleDOTweenTo(duration, 1f, 60f, (seconds) =>
            {
                m_SendVerificationCodeText.text = $"{seconds:F0}";
            },
            () =>
            {
                m_SendVerificationCodeText.text = GameEntry.Localization.GetString("10006");
                m_SendVerificationCodeButton.interactable = true;
            });
        }

        private void UseVerifyCodeRegisterOrLogin()
        {
            // The visitor flag is cleared and saved before validation, so even a rejected attempt
            // leaves it false.
            GameEntry.Setting.SetBool("VisitorLogin", false);
            GameEntry.Setting.Save();
            // Checks run in this order: account format, code present, code session present, no
            // pending code-status tip, then the slider at 1 or more. The first failure shows its
            // tip and stops.
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string message = GameEntry.Localization.GetString("10018");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            if (string.IsNullOrEmpty(m_VerifyCode))
            {
                string message = GameEntry.Localization.GetString("10005");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            if (string.IsNullOrEmpty(m_VerifyCodeSessid))
            {
                string message = GameEntry.Localization.GetString("10020");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            if (!string.IsNullOrEmpty(m_VerifyCodeTips))
            {
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(m_VerifyCodeTips);
                return;
            }
            // The submit needs a slider value of at least 1. Pointer-up snaps the slider back to 0
            // unless it was released at maxValue.
            if (m_ManualVerificationSlider.value < 1f)
            {
                string message = GameEntry.Localization.GetString("10007");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            GameEntry.Http.AddRequestHeader("sendsessid", m_VerifyCodeSessid);
            VerifyCodeLoginRequest verifyCodeLoginRequest = VerifyCodeLoginRequest.Create(m_AccountNumber, m_VerifyCode);
            GameEntry.Http.AddWebRequest(verifyCodeLoginRequest);
        }

        /// <summary>
        /// 初始化/密码登录组的组件
        /// </summary>
        /// 
        private void InitPasswordGroup()
        {
            m_PasswordInputField.onEndEdit.RemoveAllListeners();
            m_PasswordInputField.onEndEdit.AddListener(OnPasswordInputFieldEndEdit);
        }

        private void OnPasswordInputFieldEndEdit(string value)
        {
            m_Password = value;
            // A new password also resets the slider, so the user has to slide again after editing.
            m_ManualVerificationSlider.value = 0f;
        }

        private void UsePasswordLogin()
        {
            GameEntry.Setting.SetBool("VisitorLogin", false);
            GameEntry.Setting.Save();
            if (!RegexUtility.ValidPhoneNumber(m_AccountNumber) && !RegexUtility.ValidEmail(m_AccountNumber))
            {
                string message = GameEntry.Localization.GetString("10018");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            // A password shorter than six characters is rejected; for example, "abc12" (five
            // characters) shows tip "10031".
            if (string.IsNullOrEmpty(m_Password) || m_Password.Length < 6)
            {
                string message = GameEntry.Localization.GetString("10031");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            if (m_ManualVerificationSlider.value < 1f)
            {
                string message = GameEntry.Localization.GetString("10007");
                m_TextTween?.Kill();
                m_TextTween = m_TipsText.TextFadeOutDOTweenTo(message);
                return;
            }
            // The password request goes out without a "sendsessid" header left over from the code
            // flow.
            GameEntry.Http.RemoveRequestHeader("sendsessid");
            PasswordLoginRequest passwordLoginRequest = PasswordLoginRequest.Create(m_AccountNumber, m_Password);
            GameEntry.Http.AddWebRequest(passwordLoginRequest);
            Debug.Log("登录问题 " + m_AccountNumber);
        }

        private void ResetManualVerificationSliderValue()
        {
            // Nothing happens while the slider is at 0 or when the left mouse button was not
            // pressed this frame.
            if (m_ManualVerificationSlider.value <= 0)
            {
                return;
            }
            if (!Input.GetKeyDown(KeyCode.Mouse0))
            {
                return;
            }
            // The clicked object is compared by hash code with each input field, then checked
            // against their children. A click on any of them resets the slider.
            int clickedGameObjectHashCode = InputUtility.GetClickedGameObjectHashCode();
            int accountInputFieldHashCode = m_AccountInputField.gameObject.GetHashCode();
            int verificationCodeInputFieldHashCode = m_VerificationCodeInputField.gameObject.GetHashCode();
            int passwordInputFieldHashCode = m_PasswordInputField.gameObject.GetHashCode();
            if (clickedGameObjectHashCode == accountInputFieldHashCode || clickedGameObjectHashCode == verificationCodeInputFieldHashCode || clickedGameObjectHashCode == passwordInputFieldHashCode)
            {
                m_ManualVerificationSlider.value = 0f;
                return;
            }
            if (InputUtility.CheckClickedIsChildren(m_AccountInputField.gameObject, clickedGameObjectHashCode))
            {
                m_ManualVerificationSlider.value = 0f;
                return;
            }
            if (InputUtility.CheckClickedIsChildren(m_VerificationCodeInputField.gameObject, clickedGameObjectHashCode))
            {
                m_ManualVerificationSlider.value = 0f;
                return;
            }
            if (InputUtility.CheckClickedIsChildren(m_PasswordInputField.gameObject, clickedGameObjectHashCode))
            {
                m_ManualVerificationSlider.value = 0f;
                return;
            }
        }

        private void RefreshLanguageDropdownIcons()
        {
            // The open list is detected by Toggle children under the dropdown. None means closed,
            // which gives the normal background and the down arrow.
            if (m_LanguageDropdown.GetComponentsInChildren<Toggle>().Length == 0)
            {
                m_LanguageDropdown.image.overrideSprite = m_NormalSprite;
                m_DropdownArrow.overrideSprite = m_DownSprite;
            }
            else
            {
                m_LanguageDropdown.image.overrideSprite = m_HighlightedSprite;
                m_DropdownArrow.overrideSprite = m_UpSprite;
            }
        }

        /// <summary>
        /// 初始化底部的相关按钮
        /// </summary>
        private void InitBottomButtonsAndToggles()
        {
            m_VisitorLoginButton.onClick.RemoveAllListeners();
            m_VisitorLoginButton.onClick.AddListener(OnVisitorButtonClickEvent);
            // The agreement toggle starts off on every open, so it has to be ticked again before
            // each submit.
            m_AgreeToggle.isOn = false;

            m_UserAgreementButton.onClick.RemoveAllListeners();
            m_UserAgreementButton.onClick.AddListener(OnUserAgreementButtonClickEvent);

            m_NormalGuideButton.onClick.RemoveAllListeners();
            m_NormalGuideButton.onClick.AddListener(OnNormalGuideButtonClickEvent);

            m_ChildrenGuideButton.onClick.RemoveAllListeners();
            m_ChildrenGuideButton.onClick.AddListener(OnChildrenGuideButtonClickEvent);
        }

        private void OnVisitorButtonClickEvent()
        {
            //游客模式 sessid 设置为对应的固定值"NullValue"  http请求时判定为游客登录
            GameEntry.Setting.SetString("LoginSessid", "NullValue");
            GameEntry.Setting.SetBool("VisitorLogin", true);
            GameEntry.Setting.Save();
            GotoProcedureMenu(null, 0);
        }

        private void OnUserAgreementButtonClickEvent()
        {
            string url;
            // Simplified Chinese and English each get their own page; every other language falls
            // back to the Chinese page.
            switch (GameEntry.Localization.Language)
            {
                case Language.ChineseSimplified: url = "https://api.example/manuals/F09_TOU_CN.html"; break;
                case Language.English: url = "https://api.example/manuals/F09_TOU_EN.html"; break;
                default: url = "https://api.example/manuals/F09_TOU_CN.html"; break;
            }
            URLUtility.OpenURL(url);
        }

        private void OnNormalGuideButtonClickEvent()
        {
            string url;
            // Same language choice as the user agreement: English gets its own page, everything
            // else the Chinese one.
            switch (GameEntry.Localization.Language)
            {
                case Language.ChineseSimplified: url = "https://api.example/manuals/F09_PP_CN.html"; break;
                case Language.English: url = "https://api.example/manuals/F09_PP_EN.html"; break;
                default: url = "https://api.example/manuals/F09_PP_CN.html"; break;
            }
            URLUtility.OpenURL(url);
        }

        private void OnChildrenGuideButtonClickEvent()
        {
            string url;
            // Same fallback rule: only English differs from the Chinese page.
            switch (GameEntry.Localization.Language)
            {
                case Language.ChineseSimplified: url = "https://api.example/manuals/F09_CPP_CN.html"; break;
                case Language.English: url = "https://api.example/manuals/F09_CPP_EN.html"; break;
                default: url = "https://api.example/manuals/F09_CPP_CN.html"; break;
            }
            URLUtility.OpenURL(url);
        }
        #endregion
    }
}

/*
 * Runs the system tab of the settings form. Awake wires every button once, and the owning form
 * calls InitSystemPanel to load saved toggles and request install-package info. The form then
 * calls OnUpdateSystemPanel every frame, which shows or hides the aircraft WiFi, band, channel and
 * activation groups based on the linked plane. Preference toggles flip a bool field, repaint
 * through UpdateToggleButtonSprite and save to GameEntry.Setting at once. Commands to the aircraft
 * go through LinkedManager and share two ack listeners, which exist only while the component is
 * enabled. ShutdownSystemPanel undoes what InitSystemPanel subscribed, so the two must be called
 * as a pair.
 */
using static GameMain.DroneManager;
using GameFramework.Event;
using MAVLink;
using System;
using System.IO;
using CommunicationMgr;
using GameFramework;
using GameFramework.Localization;
using UnityEngine;
using UnityEngine.UI;
using Localization=GameFramework.Localization;

namespace GameMain
{
    /// <summary>
    /// The lifecycle is split between two sources. Unity's Awake, OnEnable and OnDisable handle
    /// click handlers and ack listeners. InitSystemPanel, OnUpdateSystemPanel and
    /// ShutdownSystemPanel are called by the SettingsForm that owns this panel, which passes itself
    /// in during Init.
    /// </summary>
    public class SystemPanel : MonoBehaviour
    {
        #region 成员变量 —— 激活码

        /// <summary>
        /// 激活码启用按钮组
        /// </summary>
        [Header("激活管理")]
        [SerializeField] private RectTransform m_ActivateGroup;

        /// <summary>
        /// 激活码启用按钮
        /// </summary>
        [SerializeField] private Button m_ActivateButton;
        /// <summary>
        /// 激活码启用按钮文本
        /// </summary>
        [SerializeField] private Text m_ActivateButtonText;
        
        #endregion
        
        #region 成员变量 —— 注销登记

        /// <summary>
        /// 注销登记按钮组
        /// </summary>
        [Header("实名认证")]
        [SerializeField] private RectTransform m_AuthenticationGroup;
        
        /// <summary>
        /// 注销登记按钮
        /// </summary>
        [SerializeField][Tooltip("注销登记")] private Button m_DeregistrationButton;

        /// <summary>
        /// 实名登记面板按钮
        /// </summary>
        [SerializeField][Tooltip("实名登记")] private Button m_AuthenticationButton;

        /// <summary>
        /// 注销登记面板
        /// </summary>
        [Header("注销登记面板")]
        [SerializeField] private DeregistrationPanel m_DeregistrationPanel;
        
        #endregion

        #region 成员变量 —— 用户协议界面
        
        /// <summary>
        /// 用户协议按钮
        /// </summary>
        [Header("用户协议")]
        [SerializeField] private Button m_UserAggrementButton;
        /// <summary>
        /// 飞行须知按钮
        /// </summary>
        [SerializeField] private Button m_NormalGuideButton;
        /// <summary>
        /// 儿童模式飞行须知按钮
        /// </summary>
        [SerializeField] private Button m_ChildrenGuideButton;

        #endregion
        
        /// <summary>
        /// 飞控管理器
        /// </summary>
        private LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;
        /// <summary>
        /// 设置面板
        /// </summary>
        private SettingsForm m_SettingsForm;
        /// <summary>
        /// 应答信息（主动刷新）的关联监听者
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener;
        /// <summary>
        /// 应答信息（主动刷新）-扩展- 的关联监听者
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> m_PlaneAckExtendListener;
        /// <summary>
        /// 软件版本信息（主要用于获取安装包信息）
        /// </summary>
        private SoftwareInfo m_SoftwareInfo;
        
        /// <summary>
        /// 在线模式切换按钮在打开状态下的图片
        /// </summary>
        [SerializeField] private Sprite m_ToggleOnSprite;
        /// <summary>
        /// 在线模式切换按钮在关闭状态下的图片
        /// </summary>
        [SerializeField] private Sprite m_ToggleOffSprite;
        /// <summary>
        /// 未选中状态下按钮的背景图片
        /// </summary>
        [Space(3f), SerializeField] private Sprite m_UnSelectedSprite;
        /// <summary>
        /// 选中状态下按钮的背景图片
        /// </summary>
        [SerializeField] private Sprite m_SelectedSprite;
        /// <summary>
        /// 旧版本状态下按钮的背景图片
        /// </summary>
        [Space(3f), SerializeField] private Sprite m_OldVersionSprite;
        /// <summary>
        /// 最新状态下按钮的背景图片
        /// </summary>
        [SerializeField] private Sprite m_LastestSprite;
        
        /// <summary>
        /// 显示当前软件版本的文本
        /// </summary>
        [Header("软件版本")]
        [SerializeField] private Text m_AppVersionText;
        /// <summary>
        /// 软件更新按钮
        /// </summary>
        [SerializeField] private Button m_UpgradeButton;

        /// <summary>
        /// 语言选择按钮
        /// </summary>
        [Header("语言选择")]
        [SerializeField] private Button m_LanguageButton;
        /// <summary>
        /// 语言切换面板
        /// </summary>
        [SerializeField] private ChangeLanguagePanel m_ChangeLanguagePanel;
        
        /// <summary>
        /// 产品改进开关按钮
        /// </summary>
        [Header("产品改进和音量控制")]
        [SerializeField] private Button m_ImproveButton;
        /// <summary>
        /// 产品改进开关是否打开
        /// </summary>
        private bool m_Improve;
        /// <summary>
        /// 成长记录开关按钮
        /// </summary>
        [SerializeField] private Button m_GrowUpButton;
        /// <summary>
        /// 成长记录开关是否打开
        /// </summary>
        private bool m_ShowGrowUpData;
        /// <summary>
        /// 背景音乐开关按钮
        /// </summary>
        [SerializeField] private Button m_MusicButton;
        /// <summary>
        /// 背景音乐开关是否打开（已经静音）
        /// </summary>
        private bool m_MusicMuted;
        /// <summary>
        /// 提示声音开关按钮
        /// </summary>
        [SerializeField] private Button m_SoundButton;
        /// <summary>
        /// 提示声音开关是否打开（已经静音）
        /// </summary>
        private bool m_SoundMuted;
        
        /// <summary>
        /// 飞机WiFi节点
        /// </summary>
        [Header("飞机WiFi")]
        [SerializeField] private RectTransform m_APWiFiGroup;
        /// <summary>
        /// 修改飞机WiFi名称和密码按钮
        /// </summary>
        [SerializeField] private Button m_APWiFiButton;
        /// <summary>
        /// 修改名称和密码面板
        /// </summary>
        [SerializeField] private RectTransform m_ModifyAPWiFiPanel;
        /// <summary>
        /// 飞机WiFi名称输入框
        /// </summary>
        [SerializeField] private InputField m_APWiFiNameInputField;
        /// <summary>
        /// 飞机WiFi密码输入框
        /// </summary>
        [SerializeField] private InputField m_APWiFiPasswordInputField;
        /// <summary>
        /// 取消修改飞机WiFi名称和密码按钮
        /// </summary>
        [SerializeField] private Button m_CancelModifyWiFiButton;
        /// <summary>
        /// 确认修改飞机WiFi名称和密码按钮（下发修改指令）
        /// </summary>
        [SerializeField] private Button m_ConfirmModifyWiFiButton;
        
        /// <summary>
        /// WiFi广播按钮
        /// </summary>
        [Header("WiFi广播")]
        [SerializeField] private Button m_WiFiBroadcastButton;

        /// <summary>
        /// WiFi广播是否处于打开状态
        /// </summary>
        private bool m_WiFiBroadcast;
        
        /// <summary>
        /// 飞机WiFi频段切换节点
        /// </summary>
        [Header("WiFi频段")]
        [SerializeField] private RectTransform m_WiFiBandGroup;
        /// <summary>
        /// WiFi频段2.4G切换按钮
        /// </summary>
        [SerializeField] private Button m_WiFi24GBandButton;
        /// <summary>
        /// WiFi频段5.2G切换按钮
        /// </summary>
        [SerializeField] private Button m_WiFi52GBandButton;
        /// <summary>
        /// WiFi频段5.8G切换按钮
        /// </summary>
        [SerializeField] private Button m_WiFi58GBandButton;
        /// <summary>
        /// 当前是否处于高频段
        /// </summary>
        private bool m_WiFiHighBand;
        
        /// <summary>
        /// 信道切换节点
        /// </summary>
        [Header("WiFi信道")]
        [SerializeField] private RectTransform m_WiFiChannelGroup;
        /// <summary>
        /// 信道切换按钮
        /// </summary>
        [SerializeField] private Button m_SwitchChannelButton;

        /// <summary>
        /// 信道切换按钮文本
        /// </summary>
        [SerializeField] private Text m_SwitchChannelButtonText;
        
        /// <summary>
        /// 飞机WiFi信道面板
        /// </summary>
        [SerializeField] private APWiFiChannelPanel m_APWiFiChannelPanel;
        /// <summary>
        /// 上一次点击刷新信道按钮时的时间
        /// </summary>
        private DateTime m_RefreshDateTime;
        /// <summary>
        /// 按钮的等待时间（15秒）
        /// </summary>
        private readonly float m_RefreshButtonWaitTime = 15f;

        /// <summary>
        /// 场景启动时
        /// </summary>
        private void Awake()
        {
            // Awake runs once per instance, so every button has its handler before the owning form
            // first calls InitSystemPanel.
            ButtonsAddListener();
        }
        /// <summary>
        /// 当组件的游戏物体设置为启用状态时
        /// </summary>
        private void OnEnable()
        {
            // New listener instances are built on every enable. Any command sent from a click
            // while the panel is active gets listeners that are live for that whole period.
            CreateOrDisposeAckListeners(true);
        }
        /// <summary>
        /// 当组件的游戏物体设置为禁用状态时
        /// </summary>
        private void OnDisable()
        {
            // After this the two listener fields are null. Every handler that passes them to
            // LinkedManager depends on the panel being enabled, which holds whenever its buttons
            // can be clicked.
            CreateOrDisposeAckListeners(false);
        }
        /// <summary>
        /// 给所有按钮添加监听器（组件脚本的属性也可以用编辑器进行赋值）
        /// </summary>
        private void ButtonsAddListener()
        {
            // Removing runtime listeners before adding means a repeated call leaves each button
            // with one click handler instead of stacking duplicates.
            m_UpgradeButton.onClick.RemoveAllListeners();
            m_UpgradeButton.onClick.AddListener(OnUpgradeButtonClickEvent);
            
            // Language, improvement, growth-record, music and sound buttons each get a handler
            // that flips or opens one setting.
            m_LanguageButton.onClick.RemoveAllListeners();
            m_LanguageButton.onClick.AddListener(OnLanguageButtonClickEvent);
            m_ImproveButton.onClick.RemoveAllListeners();
            m_ImproveButton.onClick.AddListener(OnImproveButtonClickEvent);
            m_GrowUpButton.onClick.RemoveAllListeners();
            m_GrowUpButton.onClick.AddListener(OnGrowUpButtonClickEvent);
            m_MusicButton.onClick.RemoveAllListeners();
            m_MusicButton.onClick.AddListener(OnMusicButtonClickEvent);
            m_SoundButton.onClick.RemoveAllListeners();
            m_SoundButton.onClick.AddListener(OnSoundButtonClickEvent);
            
            // The modify-WiFi button opens the input panel, and the cancel and confirm buttons
            // below close it or send the change.
            m_APWiFiButton.onClick.RemoveAllListeners();
            m_APWiFiButton.onClick.AddListener(OnAPWiFiButtonClickEvent);
            // onValidateInput is assigned, not added, so it replaces any earlier validator. It
            // runs once per typed character, and returning '\0' drops that character.
            m_APWiFiNameInputField.onValidateInput = OnAPWiFiNameInputFieldValidateInput;
            // The password field gets its own validator, which differs from the name validator
            // only in the length cap.
            m_APWiFiPasswordInputField.onValidateInput = OnAPWiFiPasswordInputFieldValidateInput;
            m_CancelModifyWiFiButton.onClick.RemoveAllListeners();
            m_CancelModifyWiFiButton.onClick.AddListener(OnCancelModifyWiFiButtonClickEvent);
            m_ConfirmModifyWiFiButton.onClick.RemoveAllListeners();
            m_ConfirmModifyWiFiButton.onClick.AddListener(OnConfirmModifyWiFiButtonClickEvent);
            
            m_WiFiBroadcastButton.onClick.RemoveAllListeners();
            m_WiFiBroadcastButton.onClick.AddListener(OnWiFiBroadcastButtonClickEvent);
            
            m_WiFi24GBandButton.onClick.RemoveAllListeners();
            m_WiFi24GBandButton.onClick.AddListener(OnWiFi24GBandButtonClickEvent);
            m_WiFi52GBandButton.onClick.RemoveAllListeners();
            m_WiFi52GBandButton.onClick.AddListener(OnWiFi52GBandButtonClickEvent);
            m_WiFi58GBandButton.onClick.RemoveAllListeners();
            m_WiFi58GBandButton.onClick.AddListener(OnWiFi58GBandButtonClickEvent);
            
            m_SwitchChannelButton.onClick.RemoveAllListeners();
            m_SwitchChannelButton.onClick.AddListener(OnSwitchChannelButtonClickEvent);
            
            m_ActivateButton.onClick.RemoveAllListeners();
            m_ActivateButton.onClick.AddListener(OnActivateButtonClickEvent);
            
            m_DeregistrationButton.onClick.RemoveAllListeners();
            m_DeregistrationButton.onClick.AddListener(OnDeregistrationButtonClickEvent);
            m_AuthenticationButton.onClick.RemoveAllListeners();
            m_AuthenticationButton.onClick.AddListener(OnAuthenticationButtonClickEvent);
            
            m_UserAggrementButton.onClick.RemoveAllListeners();
            m_UserAggrementButton.onClick.AddListener(OnUserAggrementButtonClickEvent);
            m_NormalGuideButton.onClick.RemoveAllListeners();
            m_NormalGuideButton.onClick.AddListener(OnNormalGuideButtonClickEvent);
            m_ChildrenGuideButton.onClick.RemoveAllListeners();
            m_ChildrenGuideButton.onClick.AddListener(OnChildrenGuideButtonClickEvent);
        }
        /// <summary>
        /// 创建或释放各应答信息的关联监听者
        /// </summary>
        /// <param name="create">创建还是释放</param>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                // Acks are keyed by their cmd byte through this selector, so one listener can
                // serve every plane-ack command this panel sends. The two false flags are passed
                // through as given.
                m_PlaneAckListener = new MavLinkKeyListener<byte, mavlink_plane_ack_t>((mavlink_plane_ack_t t) => t.cmd, false, false);
                // This is the extended-ack counterpart. In this class only the channel panel
                // receives it, from OnSwitchChannelButtonClickEvent.
                m_PlaneAckExtendListener = new MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>((mavlink_plane_ack_extend_t t) => t.cmd, false, false);
            }
            else
            {
                // Both listeners are disposed and set to null together. OnEnable always builds a
                // fresh pair, so a released listener is never reused.
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;
                m_PlaneAckExtendListener.Dispose();
                m_PlaneAckExtendListener = null;
            }
        }
        
        /// <summary>
        /// 初始化系统面板
        /// </summary>
        public void InitSystemPanel(SettingsForm settingsForm)
        {
            // 订阅获取安装包的网络反馈
            GameEntry.Event.Subscribe(GetInstallPackageResponse.EventId, OnGetInstallPackageResponse);
            
            // The form is kept so the upgrade click can pass it to the upgrade form as
            // RelatedUGuiForm. ShutdownSystemPanel clears it.
            m_SettingsForm = settingsForm;
            // 清空软件安装包信息，以保证每次打开设置界面时都重新请求一次软件安装包信息
            m_SoftwareInfo = null;
            // 向服务器发送获取软件安装包的网络请求
            GetInstallPackageRequest getInstallPackageRequest = GetInstallPackageRequest.Create(this);
            // The request is created with this panel as its user data. OnGetInstallPackageResponse
            // checks that user data's type to skip responses it did not ask for. The subscription
            // above is made before sending, so a quick reply still has a handler.
            GameEntry.Http.AddWebRequest(getInstallPackageRequest);
            
            // 软件版本相关
            m_AppVersionText.text = Application.version;
            // 默认设置为最新
            UpdateUpgradeButtonSprite(m_UpgradeButton, true);
            
            // 语言选择相关
            m_ChangeLanguagePanel.InitializeChangeLanguagePanel();
            // The language button's label is set after the language panel initializes, so it shows
            // the current language.
            m_ChangeLanguagePanel.UpdateLanguageButtonText(m_LanguageButton);
            
            // ProductImprovement为true表示用户不反对，为false表示用户反对
            m_Improve = GameEntry.Setting.GetBool("ProductImprovement", true);
            // The stored value defaults to true, so on first run the improvement toggle shows as
            // on.
            UpdateToggleButtonSprite(m_ImproveButton, m_Improve);
            // ShowGrowUpData为true表示用户不反对，为false表示用户反对
            m_ShowGrowUpData = GameEntry.Setting.GetBool("ShowGrowUpData", true);
            // The growth-record toggle follows the same pattern: default true, repainted right
            // away from the stored value.
            UpdateToggleButtonSprite(m_GrowUpButton, m_ShowGrowUpData);
            
            // 背景音乐初始化
            // “Setting.MusicMuted”设置为true表示背景音乐在静音状态
            m_MusicMuted = GameEntry.Setting.GetBool("Setting.MusicMuted", false);
            // The setting stores the muted state while the toggle shows "on" for audible, which is
            // why the value is negated here and in the click handler.
            UpdateToggleButtonSprite(m_MusicButton, !m_MusicMuted);
            // 提示声音初始化
            // “Setting.SoundMuted”设置为true表示提示声音在静音状态
            m_SoundMuted = GameEntry.Setting.GetBool("Setting.SoundMuted", false);
            // Sound uses the same negation as music, reading only the "Setting.SoundMuted" key
            // even though the click handler also writes a UI-sound key.
            UpdateToggleButtonSprite(m_SoundButton, !m_SoundMuted);
            
            // 更新修改飞机WiFi名称和密码组件
            UpdateModifyAPWiFiPanel(false);
            
            // 飞机WiFi广播初始化
            m_WiFiBroadcast = GameEntry.Setting.GetBool("WiFiBroadcastOn", true);
            // Only the stored value is read here; nothing is sent to the aircraft until the user
            // clicks.
            UpdateToggleButtonSprite(m_WiFiBroadcastButton, m_WiFiBroadcast);
            
            // 飞机WiFi频段初始化
            // 当“WiFiHighBand”设置为true时表示高频，当设置为false时表示低频
            m_WiFiHighBand = GameEntry.Setting.GetBool("WiFiHighBand", true);
            // 2.4G is selected when the band is low. Both 5.x buttons show the high-band state,
            // and OnUpdateSystemPanel decides which one of them is visible.
            UpdateSelectedButtonSprite(m_WiFi24GBandButton, !m_WiFiHighBand);
            UpdateSelectedButtonSprite(m_WiFi52GBandButton, m_WiFiHighBand);
            UpdateSelectedButtonSprite(m_WiFi58GBandButton, m_WiFiHighBand);
            
            // 初始化信道切换面板
            m_APWiFiChannelPanel.Initialize();
            
            // 初始化注销登记面板
            m_DeregistrationPanel.Initialize();
            // This subscription is paired with the -= in ShutdownSystemPanel.
            m_DeregistrationPanel.ConfirmOperateDialogButtonClickEvent += OnDeregistrationPanelConfirmOperateDialogButtonClickEvent;
        }
        /// <summary>
        /// 每帧更新时
        /// </summary>
        public void OnUpdateSystemPanel()
        {
            // Only interactable depends on network reachability. Whether the button looks like
            // "latest" or "old version" is handled by UpdateUpgradeButtonSprite.
            m_UpgradeButton.interactable = GameEntry.Http.NetworkReachable;
            
            // The plane is read once per frame and may be null when nothing is linked. Every check
            // below is written to handle that.
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            bool planeNull = linkedPlane == null;
            bool ap = linkedPlane != null && linkedPlane.WiFiMode != 2 && linkedPlane.WiFiMode != 3;
            // With no plane the WiFi group shows. With a plane it shows only when WiFiMode is
            // neither 2 nor 3. Example: WiFiMode 1 gives ap true and the group visible; WiFiMode 3
            // hides it.
            bool apwifiActive = planeNull || ap;
            // 飞机WiFi组显示隐藏
            if (m_APWiFiGroup.gameObject.activeSelf != apwifiActive)
            {
                // The current state is compared first, so SetActive is called only on a change and
                // not every frame.
                m_APWiFiGroup.gameObject.SetActive(apwifiActive);
            }
            // 飞机WiFi频段组显示隐藏
            bool jp = linkedPlane != null && !string.IsNullOrEmpty(linkedPlane.SN) && linkedPlane.SN.Contains("JP");
            // Both serial checks use Contains on the plane's SN. "JP" hides the whole band group,
            // while "JA" switches which high-band button is shown.
            bool ja = linkedPlane != null && !string.IsNullOrEmpty(linkedPlane.SN) && linkedPlane.SN.Contains("JA");
            // The UI language matters only when no plane is linked; see the next line.
            bool notJapanLanguage = GameEntry.Localization.Language != Localization.Language.Japanese;
            // With no plane the band group shows unless the UI language is Japanese. With a plane
            // it shows only in AP mode and when the SN lacks "JP". Example: a linked AP-mode plane
            // with SN containing "JA" keeps the group visible.
            bool wifiBandActive = planeNull ? notJapanLanguage : (ap && !jp);
            if (m_WiFiBandGroup.gameObject.activeSelf != wifiBandActive)
            {
                m_WiFiBandGroup.gameObject.SetActive(wifiBandActive);
            }
            // This is true only for a linked AP-mode plane whose SN contains "JA". In that case
            // the 5.2G button shows and the 5.8G button hides; in every other case, including no
            // plane, 5.8G shows and 5.2G hides.
            bool rel5_8Active = ap && ja;
            if (m_WiFi52GBandButton.gameObject.activeSelf != rel5_8Active)
            {
                m_WiFi52GBandButton.gameObject.SetActive(rel5_8Active);
            }
            // The test is == because the 5.8G button's target state is the opposite of
            // rel5_8Active.
            if (m_WiFi58GBandButton.gameObject.activeSelf == rel5_8Active)
            {
                m_WiFi58GBandButton.gameObject.SetActive(!rel5_8Active);
            }
            if (ap)
            {
                // WiFiMode 0 counts as low band and any other AP mode as high band. Example:
                // WiFiMode 1 gives highBand true, so both 5.x buttons are drawn selected and 2.4G
                // unselected.
                bool highBand = linkedPlane.WiFiMode != 0 && linkedPlane.WiFiMode != 2 && linkedPlane.WiFiMode != 3;
                if (m_WiFiHighBand != highBand)
                {
                    // The plane's reported band overrides the stored choice and is saved at once.
                    // A band chosen in a confirm dialog is therefore replaced by whatever the
                    // plane reports on a later frame.
                    m_WiFiHighBand = highBand;
                    UpdateSelectedButtonSprite(m_WiFi24GBandButton, !m_WiFiHighBand);
                    UpdateSelectedButtonSprite(m_WiFi52GBandButton, m_WiFiHighBand);
                    UpdateSelectedButtonSprite(m_WiFi58GBandButton, m_WiFiHighBand);
                    GameEntry.Setting.SetBool("WiFiHighBand", m_WiFiHighBand);
                    GameEntry.Setting.Save();
                }
            }
            // The channel group uses the same visibility as the WiFi group. The call also advances
            // the channel-button cooldown every frame.
            UpdateWiFiChannelGroup(apwifiActive);
            
            // The activation group needs a linked plane in AP mode, because ap is false when no
            // plane is linked.
            UpdateActivateGroup(ap);
            
            // The deregistration panel is updated only while its GameObject is active.
            if (m_DeregistrationPanel.gameObject.activeSelf)
            {
                m_DeregistrationPanel.OnUpdate();
            }
        }
        /// <summary>
        /// 关闭系统面板时调用
        /// </summary>
        public void ShutdownSystemPanel()
        {
            // 取消订阅WebRequest
            GameEntry.Event.Unsubscribe(GetInstallPackageResponse.EventId, OnGetInstallPackageResponse);
            
            // The response event is unsubscribed first, so a reply that arrives after shutdown is
            // not handled by a closed panel.
            m_ChangeLanguagePanel.ShutdownChangeLanguagePanel();
            
            // The channel and language panels are shut down together with this one, matching the
            // Initialize calls in InitSystemPanel.
            m_APWiFiChannelPanel.Shutdown();
            
            m_DeregistrationPanel.ConfirmOperateDialogButtonClickEvent -= OnDeregistrationPanelConfirmOperateDialogButtonClickEvent;
            // The confirm handler is removed before the panel shuts down, matching the order in
            // which it was added during Init.
            m_DeregistrationPanel.Shutdown();
            
            // With m_SoftwareInfo cleared, an upgrade click logs an error and returns until a new
            // successful response sets it again.
            m_SettingsForm = null;
            m_SoftwareInfo = null;
        }
        /// <summary>
        /// 获取安装包的网络反馈
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void OnGetInstallPackageResponse(object sender, GameEventArgs e)
        {
            // The filter compares only types, so a response to a request made by any SystemPanel
            // instance is accepted here.
            GetInstallPackageResponse responseData = e as GetInstallPackageResponse;
            // 不是本界面发送的请求，不处理
            if (responseData.UserData.GetType() != GetType())
            {
                return;
            }

            // The raw response fields are logged before any checks, so failed responses also leave
            // a trace.
            Debug.Log($"获取软件安装包的网络反馈! status: {responseData.status}, tips: {responseData.tips}, data: {responseData.data}, uploadTimes: {responseData.uploadTimes}");
            // Only status 1 is handled. Any other status leaves m_SoftwareInfo null and the button
            // in the "latest" state set during Init.
            if (responseData.status == 1)
            {
                // This object is what OnUpgradeButtonClickEvent later needs, since it requires
                // storeurl and filename to be non-empty.
                m_SoftwareInfo = responseData.data;
                Debug.Log($"软件安装包信息: storeurl={m_SoftwareInfo.storeurl}\nfilename={m_SoftwareInfo.filename}\nmd5={m_SoftwareInfo.md5}\nfullsize={m_SoftwareInfo.fullsize}\nversion={m_SoftwareInfo.version}\nrecords={m_SoftwareInfo.records}");
                
                // 比较软件版本的新与旧
                string installPackageVersion = (string.IsNullOrEmpty(m_SoftwareInfo.version) ? Application.version : m_SoftwareInfo.version).Replace(" ", null);
                // An empty server version falls back to the local version, so the comparison is
                // equal and the app counts as latest. Spaces are stripped only from the package
                // version. Normally a result of 0 or more means latest; in developer mode only an
                // exact match does, so a lower server version is also offered.
                int resultCompareVersion = VersionUtility.CompareVersion(Application.version, installPackageVersion);
                // 本地版本小于安装包版本，下载最新版本
                // 本地版本等于安装包版本，不执行任何操作
                // 本地版本大于安装包版本，开启开发者模式时可选择下载旧版本
                bool lastestPackageVersion = GameEntry.DroneMgr.DeveloperMode ? resultCompareVersion == 0 : resultCompareVersion >= 0;
                
                // 将安装包的MD5值写入到本地（用于在下载完成后验证MD5一致性用的）
                GameEntry.Setting.SetString("LocalPackageMD5Info", m_SoftwareInfo.md5 ?? "NullValue");
                // The package MD5, or the literal "NullValue" when it is absent, is saved before
                // any download so the file can be checked against it later.
                GameEntry.Setting.Save();
                // 如果之前有下载过安装包，要先删掉
                string baseDirectory = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The file name is appended and the path is normalized, which resolves any ".."
                // parts. Example: a file name of "../x" resolves outside the base folder, the
                // StartsWith test fails, and nothing is deleted.
                string filePath = Path.GetFullPath(Application.persistentDataPath + "/" + m_SoftwareInfo.filename);
                if (filePath.StartsWith(baseDirectory, StringComparison.Ordinal) && File.Exists(filePath))
                {
                    // An earlier download with the same file name is removed, so a fresh download
                    // starts from a clean file.
                    File.Delete(filePath);
                }

                // A local version that is older (or, in developer mode, differs at all) switches
                // the button to the old-version look and lets clicks through.
                UpdateUpgradeButtonSprite(m_UpgradeButton, lastestPackageVersion);
            }
        }
        /// <summary>
        /// 注销登记面板点击一次确认框上的按钮时
        /// </summary>
        private void OnDeregistrationPanelConfirmOperateDialogButtonClickEvent()
        {
        }
        
        /// <summary>
        /// 更新可切换按钮的Sprite
        /// </summary>
        private void UpdateToggleButtonSprite(Button button, bool toggleOn)
        {
            // Inactive children are included. The button must have exactly two Text children, and
            // index 0 and index 1 are taken in hierarchy order. On any other count the method logs
            // and leaves the button unchanged.
            Text[] buttonTextArray = button.GetComponentsInChildren<Text>(true);
            if (buttonTextArray == null || buttonTextArray.Length != 2)
            {
                Debug.LogError($"{button.name}中不存在两个Text!");
                return;
            }
            
            if (toggleOn)
            {
                button.image.overrideSprite = m_ToggleOnSprite;
                // The alpha 0.5019608 equals 128/255. When on, the first label is half-transparent
                // white and the second is dark; the off branch swaps them.
                buttonTextArray[0].color = new Color(1f, 1f, 1f, 0.5019608f);
                buttonTextArray[1].color = new Color(37 / 255f, 38 / 255f, 54 / 255f, 1f);
            }
            else
            {
                button.image.overrideSprite = m_ToggleOffSprite;
                buttonTextArray[0].color = new Color(37 / 255f, 38 / 255f, 54 / 255f, 1f);
                buttonTextArray[1].color = new Color(1f, 1f, 1f, 0.5019608f);
            }
        }
        /// <summary>
        /// 更新带选中状态的按钮Sprite
        /// </summary>
        private void UpdateSelectedButtonSprite(Button button, bool selected)
        {
            // Unlike the toggle method, this takes only the first active Text child and works
            // without one, because the colour is set only when a Text is found.
            Text buttonText = button.GetComponentInChildren<Text>();
            if (selected)
            {
                // The selected and unselected sprites are shared by all three band buttons, so
                // whichever button is visible looks right.
                button.image.overrideSprite = m_SelectedSprite;
                if (buttonText)
                {
                    buttonText.color = new Color(0.098f, 0.102f, 0.141f, 1f);
                }
            }
            else
            {
                button.image.overrideSprite = m_UnSelectedSprite;
                if (buttonText)
                {
                    buttonText.color = new Color(1f, 1f, 1f, 0.5f);
                }
            }
        }
        /// <summary>
        /// 更新最新版本或者旧版本按钮Sprite
        /// </summary>
        private void UpdateUpgradeButtonSprite(Button button, bool lastestVersion)
        {
            // Clicks are blocked by turning off raycastTarget rather than interactable, so the
            // network-driven interactable flag set each frame does not undo it.
            button.image.raycastTarget = !lastestVersion;
            
            // This requires the same two-Text layout as the toggles. Text 0 is shown for latest
            // and text 1 for an older version.
            Text[] buttonTextArray = button.GetComponentsInChildren<Text>(true);
            if (buttonTextArray == null || buttonTextArray.Length != 2)
            {
                Debug.LogError($"{button.name}中不存在两个Text!");
                return;
            }
            
            if (lastestVersion)
            {
                button.image.overrideSprite = m_LastestSprite;
                buttonTextArray[0].gameObject.SetActive(true);
                buttonTextArray[1].gameObject.SetActive(false);
            }
            else
            {
                button.image.overrideSprite = m_OldVersionSprite;
                buttonTextArray[0].gameObject.SetActive(false);
                buttonTextArray[1].gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// 获取上次更新WiFi信道的时间
        /// </summary>
        public void SetRefreshDateTime(DateTime refreshDateTime)
        {
            // Other code can use this to restart the channel-button cooldown from a given time.
            // UpdateWiFiChannelGroup counts the 15 seconds from this value.
            m_RefreshDateTime = refreshDateTime;
        }

        /// <summary>
        /// 更新信道选择分组
        /// </summary>
        /// <param name="wifiGroupActive">信道选择分组显示与否</param>
        private void UpdateWiFiChannelGroup(bool wifiGroupActive)
        {
            if (m_WiFiChannelGroup.gameObject.activeSelf != wifiGroupActive)
            {
                m_WiFiChannelGroup.gameObject.SetActive(wifiGroupActive);
            }

            // A default DateTime means no cooldown. Example: 6.3 s after a click the remaining
            // time is 8.7, so the button shows "9". Once the remaining time reaches zero the field
            // is reset, and the button becomes usable on the next frame, because interactable was
            // computed before the reset.
            bool interactable = m_RefreshDateTime == default;
            float remainingWaitingTime = 0;
            if (m_RefreshDateTime != default)
            {
                TimeSpan ts = DateTime.Now - m_RefreshDateTime;
                remainingWaitingTime = m_RefreshButtonWaitTime - (float) ts.TotalSeconds;
                m_RefreshDateTime = remainingWaitingTime <= 0 ? default : m_RefreshDateTime;
            }
            
            // Both the image and the text stop receiving raycasts, so clicks are blocked while
            // Button.interactable stays untouched.
            m_SwitchChannelButton.image.raycastTarget = m_SwitchChannelButtonText.raycastTarget = interactable;
            // The upgrade sprites are reused here: the old-version sprite marks the button as
            // available and the latest sprite marks it as waiting.
            m_SwitchChannelButton.image.overrideSprite = interactable ? m_OldVersionSprite : m_LastestSprite;
            m_SwitchChannelButtonText.color = interactable ? new Color(37/255f,38/255f,54/255f, 1f) : new Color(1f,1f,1f, 1f);
            // While waiting, the label shows the remaining seconds with no decimals instead of the
            // localized caption.
            m_SwitchChannelButtonText.text = interactable ? GameEntry.Localization.GetString("40109") : $"{remainingWaitingTime:F0}";

            if (m_APWiFiChannelPanel.gameObject.activeSelf)
            {
                // The channel panel is updated only while its GameObject is active.
                m_APWiFiChannelPanel.OnUpdate();
            }
        }
        
        /// <summary>
        /// 更新激活码启用分组
        /// </summary>
        /// <param name="apMode">是否为飞机WiFi（AP）模式</param>
        private void UpdateActivateGroup(bool apMode)
        {
            // The group's visibility follows AP mode directly; activation info is read only while
            // the group is visible.
            bool activateGroupActive = apMode;
            if (m_ActivateGroup.gameObject.activeSelf != activateGroupActive)
            {
                m_ActivateGroup.gameObject.SetActive(activateGroupActive);
            }

            if (activateGroupActive)
            {
                // Activation info is read every frame while the group is visible, so a change is
                // shown without reopening the panel.
                DroneManager.ActivateInfo activateInfo = GameEntry.DroneMgr.GetActivateInfo();
                bool enable = activateInfo.Activate;
                
                // Once activated, the button cannot be clicked again and is shown with the latest
                // sprite and white text.
                m_ActivateButton.interactable = !enable;
                m_ActivateButton.image.overrideSprite = enable ? m_LastestSprite : m_OldVersionSprite;
                m_ActivateButtonText.color = enable ? Color.white : new Color(0.098f, 0.102f, 0.1412f, 1f);
                DateTime activateTime = activateInfo.ActivateTime;
                // This is a nested conditional. Not activated gives the "12249" string. Activated
                // with DateTime.MaxValue gives "12248". Otherwise the activation time is shown on
                // two lines as yyyy/MM/dd and HH:mm:ss.
                m_ActivateButtonText.text = enable ? activateTime == DateTime.MaxValue ? GameEntry.Localization.GetString("12248") : $"{activateTime:yyyy/MM/dd\nHH:mm:ss}" : GameEntry.Localization.GetString("12249");
            }
        }
        
        /// <summary>
        /// 软件更新按钮点击时调用
        /// </summary>
        private void OnUpgradeButtonClickEvent()
        {
            // This needs a successful package response that has both a store URL and a file name;
            // otherwise it logs and opens nothing.
            if (m_SoftwareInfo == null || string.IsNullOrEmpty(m_SoftwareInfo.storeurl) || string.IsNullOrEmpty(m_SoftwareInfo.filename))
            {
                Debug.LogError("设置界面系统面板软件下载需要的地址和文件名为空值!");
                return;
            }
            UpgradePackage upgradePackage = new UpgradePackage
            {
                PackageMode = PackageMode.UpgradeSoftware,
                PackageInfo = m_SoftwareInfo,
                RelatedUGuiForm = m_SettingsForm
            };
            // The package info and the owning form go to the upgrade form together in one
            // UpgradePackage.
            GameEntry.UI.OpenUIForm(UIFormId.UpgradeForm, upgradePackage);
        }
        /// <summary>
        /// 语言选择按钮点击时调用
        /// </summary>
        private void OnLanguageButtonClickEvent()
        {
            m_ChangeLanguagePanel.gameObject.SetActive(true);
            // The toggles are refreshed on every open, so they match the current language even if
            // it changed elsewhere.
            m_ChangeLanguagePanel.UpdateLanguageToggles();
        }
        /// <summary>
        /// 产品改进按钮点击时调用
        /// </summary>
        private void OnImproveButtonClickEvent()
        {
            // Flip, repaint, then save. This panel only stores the value and has no other effect.
            m_Improve = !m_Improve;
            UpdateToggleButtonSprite(m_ImproveButton, m_Improve);
            // 将产品改进按钮的开关状态存储起来
            GameEntry.Setting.SetBool("ProductImprovement", m_Improve);
            GameEntry.Setting.Save();
        }
        /// <summary>
        /// 成长记录按钮点击时调用
        /// </summary>
        private void OnGrowUpButtonClickEvent()
        {
            // Same flip, repaint and save pattern as the improvement toggle, stored under
            // "ShowGrowUpData".
            m_ShowGrowUpData = !m_ShowGrowUpData;
            UpdateToggleButtonSprite(m_GrowUpButton, m_ShowGrowUpData);
            // 将成长记录按钮的开关状态存储起来
            GameEntry.Setting.SetBool("ShowGrowUpData", m_ShowGrowUpData);
            GameEntry.Setting.Save();
        }
        /// <summary>
        /// 背景音乐按钮点击时调用
        /// </summary>
        private void OnMusicButtonClickEvent()
        {
            m_MusicMuted = !m_MusicMuted; 
            UpdateToggleButtonSprite(m_MusicButton, !m_MusicMuted);
            // The "Music" sound group is muted or unmuted right away, and the setting is saved so
            // Init shows the same state next time.
            GameEntry.Sound.Mute("Music", m_MusicMuted);
            GameEntry.Setting.SetBool("Setting.MusicMuted", m_MusicMuted);
            GameEntry.Setting.Save();
        }
        /// <summary>
        /// 音效按钮点击时调用
        /// </summary>
        private void OnSoundButtonClickEvent()
        {
            m_SoundMuted = !m_SoundMuted; 
            UpdateToggleButtonSprite(m_SoundButton, !m_SoundMuted);
            // 提示音效的一些设置
            GameEntry.Sound.Mute("Sound", m_SoundMuted);
            GameEntry.Setting.SetBool("Setting.SoundMuted", m_SoundMuted);
            GameEntry.Sound.Mute("UISound", m_SoundMuted);
            GameEntry.Setting.SetBool("Setting.UISoundMuted", m_SoundMuted);
            // A single Save persists both keys written above.
            GameEntry.Setting.Save();
        }
        /// <summary>
        /// 修改飞机WiFi按钮点击时调用
        /// </summary>
        private void OnAPWiFiButtonClickEvent()
        {
            // Opening the panel also clears both input fields and resets their placeholders.
            UpdateModifyAPWiFiPanel(true);
        }
        /// <summary>
        /// 飞机WiFi名称输入框添加键盘按键时
        /// </summary>
        private char OnAPWiFiNameInputFieldValidateInput(string text, int charIndex, char addedChar)
        {
            // Only ASCII letters and digits are accepted. The length check uses the current text,
            // so at most 10 characters can be typed. Example: with "abc" typed, '-' is rejected
            // and 'd' is accepted.
            bool lowerAlpha = addedChar >= 'a' && addedChar <= 'z';
            bool upperAlpha = addedChar >= 'A' && addedChar <= 'Z';
            bool number = addedChar >= '0' && addedChar <= '9';
            // SSID的长度必须是<=10
            if (text.Length >= 10)
            {
                // Returning '\0' tells the input field to drop the character.
                return '\0';
            }
            if (!upperAlpha && !lowerAlpha && !number)
            {
                return '\0';
            }
            // The character is returned unchanged, so the field keeps the user's letter case.
            return addedChar;
        }
        /// <summary>
        /// 飞机WiFi密码输入框添加键盘按键时
        /// </summary>
        private char OnAPWiFiPasswordInputFieldValidateInput(string text, int charIndex, char addedChar)
        {
            // This uses the same character rule as the name, with a higher length cap.
            bool lowerAlpha = addedChar >= 'a' && addedChar <= 'z';
            bool upperAlpha = addedChar >= 'A' && addedChar <= 'Z';
            bool number = addedChar >= '0' && addedChar <= '9';
            // 密码的长度必须是<=19
            if (text.Length >= 19)
            {
                // The cap is 19 characters. Together with the 8-character minimum checked on
                // confirm, valid passwords are 8 to 19 letters or digits.
                return '\0';
            }
            if (!upperAlpha && !lowerAlpha && !number)
            {
                return '\0';
            }
            // The character is returned unchanged, so the password keeps its case.
            return addedChar;
        }
        /// <summary>
        /// 取消修改飞机WiFi名称和密码按钮点击时调用
        /// </summary>
        private void OnCancelModifyWiFiButtonClickEvent()
        {
            // 通过激活修改飞机WiFi名称和密码面板，取消修改按钮
            UpdateModifyAPWiFiPanel(false);
        }
        /// <summary>
        /// 确认修改飞机WiFi名称和密码按钮点击时调用
        /// </summary>
        private void OnConfirmModifyWiFiButtonClickEvent()
        {
            // The plane may be null here. The busy check only applies when a plane is linked, so
            // with no plane the method goes on to validate and send.
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            // Only DroneStatus 0 and 2 let the change go ahead; any other status shows a tip and
            // stops.
            if (linkedPlane != null && linkedPlane.DroneStatus != 0 && linkedPlane.DroneStatus != 2)
            {
                string workingText = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(workingText, 2.5f);
                return;
            }
            
            // A fixed prefix is added to the typed name, so the emptiness check below has to look
            // at the raw field text; the prefixed ssid is never empty.
            string ssid = $"Hula-{m_APWiFiNameInputField.text}";
            string password = m_APWiFiPasswordInputField.text;
            
            // 检查输入的WiFi名称和密码是否为空
            if (string.IsNullOrEmpty(m_APWiFiNameInputField.text) || string.IsNullOrEmpty(password))
            {
                string tips = GameEntry.Localization.GetString("12227");
                // “输入更改无效，请重新输入！”
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            // 检查第二行输入的WiFi密码长度是否小于8位
            if (password.Length < 8)
            {
                // Passwords shorter than 8 characters are rejected here, since the validator
                // limits only the maximum length.
                string tips = GameEntry.Localization.GetString("12225");
                // “密码长度需要至少8个字符！”
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            
            // 下发修改飞机WiFi名称或者WiFi密码的指令
            LinkedManager.UpdateWiFiNameOrPassword(1, ssid, password, m_PlaneAckListener, (mavlink_plane_ack_t t) =>
            {
                // 更改飞机WiFi信息结果： 0表示成功，1表示忙碌中，2表示不支持
                string tips = t.result switch
                {
                    0 => GameEntry.Localization.GetString("90028"),
                    1 => GameEntry.Localization.GetString("90029"),
                    2 => GameEntry.Localization.GetString("90030"),
                    _ => null
                };
                // Results 0, 1 and 2 each map to their own localized tip. Any other result passes
                // a null tip.
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                
                // 修改不成功时，让飞机重启
                if (t.result != 0)
                {
                    // Any non-zero result sends SystemShutdownOrReboot with argument 0 and no
                    // listener or callback, so nothing tracks its outcome.
                    LinkedManager.SystemShutdownOrReboot(0, null, null);
                }
            });
            // 取消激活修改飞机WiFi名称和密码按钮，注意此时主界面还没被触发自动刷新
            UpdateModifyAPWiFiPanel(false);
        }
        
        /// <summary>
        /// 飞机WiFi广播按钮按钮点击时调用
        /// </summary>
        private void OnWiFiBroadcastButtonClickEvent()
        {
            // The state is flipped and saved before the command is sent. The stored value
            // therefore records the request, not the plane's reply.
            m_WiFiBroadcast = !m_WiFiBroadcast;
            UpdateToggleButtonSprite(m_WiFiBroadcastButton, m_WiFiBroadcast);

            GameEntry.Setting.SetBool("WiFiBroadcastOn", m_WiFiBroadcast);
            GameEntry.Setting.Save();
            
            // The shared ack listener is passed in, and the reply shows a tip but does not change
            // m_WiFiBroadcast.
            LinkedManager.WiFiBroadcast(m_WiFiBroadcast, m_PlaneAckListener, (mavlink_plane_ack_t t) =>
            {
                // 切换飞机WiFi广播的状态结果： 0表示成功，1表示忙碌中，2表示不支持
                string tips = t.result switch
                {
                    0 => GameEntry.Localization.GetString("90047"),
                    1 => GameEntry.Localization.GetString("90048"),
                    2 => GameEntry.Localization.GetString("90049"),
                    _ => GameEntry.Localization.GetString("90047")
                };
                // Any result outside 0 to 2 shows the same tip as success.
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
            });
        }
        
        /// <summary>
        /// 飞机WiFi2.4G频段切换按钮点击时调用
        /// </summary>
        private void OnWiFi24GBandButtonClickEvent()
        {
            // 如果已选择为低频，则不再弹窗
            if (!m_WiFiHighBand)
            {
                // Clicking the band that is already selected does nothing, so no dialog opens.
                return;
            }

            // Band changes need a linked plane that is idle (status 0 or 2), the same checks used
            // for channel and WiFi changes.
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            
            // 没连接飞机，不允许切换
            if (linkedPlane == null)
            {
                string tips = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            // 拍照或者录像过程中，不允许切换
            if (linkedPlane.DroneStatus != 0 && linkedPlane.DroneStatus != 2)
            {
                string tips = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            
            DialogParams dialogParams = new DialogParams
            {
                Mode = 2,
                Title = GameEntry.Localization.GetString("12230"),
                Message = GameEntry.Localization.GetString("12234"),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickConfirm = delegate(object userData)
                {
                    // The change is applied optimistically on confirm: the UI and the stored flag
                    // switch to low band and SwitchWiFiBand(0) is sent with no listener.
                    // OnUpdateSystemPanel later replaces this with the plane's reported band.
                    m_WiFiHighBand = false;
                    UpdateSelectedButtonSprite(m_WiFi24GBandButton, !m_WiFiHighBand);
                    UpdateSelectedButtonSprite(m_WiFi52GBandButton, m_WiFiHighBand);
                    UpdateSelectedButtonSprite(m_WiFi58GBandButton, m_WiFiHighBand);
                    GameEntry.Setting.SetBool("WiFiHighBand", m_WiFiHighBand);
                    GameEntry.Setting.Save();
                    LinkedManager.SwitchWiFiBand(0, null, null);
                }
            };
            // A mode-2 dialog with confirm and cancel texts. Cancel has no handler, so it leaves
            // everything unchanged.
            GameEntry.UI.OpenDialog(dialogParams);
        }
        /// <summary>
        /// 飞机WiFi5.2G频段切换按钮点击时调用
        /// </summary>
        private void OnWiFi52GBandButtonClickEvent()
        {
            // 如果已选择为高频，则不再弹窗
            if (m_WiFiHighBand)
            {
                // A 5.2G click while high band is already selected opens nothing, even though the
                // 5.8G button would also read as selected.
                return;
            }

            // Same plane and busy checks as the 2.4G handler.
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            
            // 没连接飞机，不允许切换
            if (linkedPlane == null)
            {
                string tips = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            // 拍照或者录像过程中，不允许切换
            if (linkedPlane.DroneStatus != 0 && linkedPlane.DroneStatus != 2)
            {
                string tips = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            
            DialogParams dialogParams = new DialogParams
            {
                Mode = 2,
                Title = GameEntry.Localization.GetString("12230"),
                Message = string.Format(GameEntry.Localization.GetString("12233"), 5.2),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickConfirm = delegate(object userData)
                {
                    // Confirming sets high band and repaints all three buttons before the command
                    // goes out.
                    m_WiFiHighBand = true;
                    UpdateSelectedButtonSprite(m_WiFi24GBandButton, !m_WiFiHighBand);
                    UpdateSelectedButtonSprite(m_WiFi52GBandButton, m_WiFiHighBand);
                    UpdateSelectedButtonSprite(m_WiFi58GBandButton, m_WiFiHighBand);
                    GameEntry.Setting.SetBool("WiFiHighBand", m_WiFiHighBand);
                    GameEntry.Setting.Save();
                    // Band code 10 is passed to SwitchWiFiBand for this button, with no listener
                    // or callback.
                    LinkedManager.SwitchWiFiBand(10, null, null);
                }
            };
            // Nothing changes until the user confirms in the dialog.
            GameEntry.UI.OpenDialog(dialogParams);
        }
        /// <summary>
        /// 飞机WiFi5.8G频段切换按钮点击时调用
        /// </summary>
        private void OnWiFi58GBandButtonClickEvent()
        {
            // 如果已选择为高频，则不再弹窗
            if (m_WiFiHighBand)
            {
                // This guard is the same as the 5.2G one, since both buttons share m_WiFiHighBand.
                return;
            }

            // Same plane and busy checks as the other band handlers.
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            
            // 没连接飞机，不允许切换
            if (linkedPlane == null)
            {
                string tips = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            // 拍照或者录像过程中，不允许切换
            if (linkedPlane.DroneStatus != 0 && linkedPlane.DroneStatus != 2)
            {
                string tips = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            
            DialogParams dialogParams = new DialogParams
            {
                Mode = 2,
                Title = GameEntry.Localization.GetString("12230"),
                Message = string.Format(GameEntry.Localization.GetString("12233"), 5.8),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickConfirm = delegate(object userData)
                {
                    // Same optimistic update as the 5.2G confirm.
                    m_WiFiHighBand = true;
                    UpdateSelectedButtonSprite(m_WiFi24GBandButton, !m_WiFiHighBand);
                    UpdateSelectedButtonSprite(m_WiFi52GBandButton, m_WiFiHighBand);
                    UpdateSelectedButtonSprite(m_WiFi58GBandButton, m_WiFiHighBand);
                    GameEntry.Setting.SetBool("WiFiHighBand", m_WiFiHighBand);
                    GameEntry.Setting.Save();
                    // Band code 1 is passed for this button; only the code differs from the 5.2G
                    // handler.
                    LinkedManager.SwitchWiFiBand(1, null, null);
                }
            };
            // Opens the same style of confirm dialog as the other band buttons.
            GameEntry.UI.OpenDialog(dialogParams);
        }
        /// <summary>
        /// 信道切换按钮点击时调用
        /// </summary>
        private void OnSwitchChannelButtonClickEvent()
        {
            // Switching channels needs a linked plane that is idle (status 0 or 2).
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            // 没连接飞机，不允许切换
            if (linkedPlane == null)
            {
                string tips = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            // 拍照或录像过程中，不允许切换
            if (linkedPlane.DroneStatus != 0 && linkedPlane.DroneStatus != 2)
            {
                string tips = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(tips, 2.5f);
                return;
            }
            // 刷新时间设置为现在，因为打开信道选择面板的时候会进行一次自动刷新
            m_RefreshDateTime = DateTime.Now;
            // The panel passes itself so the channel panel can call SetRefreshDateTime, and it
            // shares both live ack listeners. The cooldown was started just before this call.
            m_APWiFiChannelPanel.OpenAPWiFiChannelPanel(this, m_PlaneAckListener, m_PlaneAckExtendListener);
        }
        
        /// <summary>
        /// Opens the activation form with an ActivatePilot built from true. This button is
        /// reachable only while the activation group shows and the plane is not yet activated.
        /// </summary>
        private void OnActivateButtonClickEvent()
        {
            // The ActivatePilot built here is passed as the user data of the form opened on the
            // next line.
            ActivateForm.ActivatePilot activatePilot = new ActivateForm.ActivatePilot(true);
            GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, activatePilot);
        }

        /// <summary>
        /// Opening the deregistration panel makes OnUpdateSystemPanel start updating it, because it
        /// updates that panel only while it is active.
        /// </summary>
        private void OnDeregistrationButtonClickEvent()
        {
            m_DeregistrationPanel.OpenDeregistrationPanel();
        }

        /// <summary>
        /// Opens the authentication form without user data.
        /// </summary>
        private void OnAuthenticationButtonClickEvent()
        {
            GameEntry.UI.OpenUIForm(UIFormId.AuthenticationForm, null);
        }

        /// <summary>
        /// Chooses a document URL from the current UI language and opens it.
        /// </summary>
        private void OnUserAggrementButtonClickEvent()
        {
            string url;
            // Only English has its own case; every other language, Japanese included, falls
            // through to the default Chinese document.
            switch (GameEntry.Localization.Language)
            {
                case Localization.Language.ChineseSimplified:
                default:
                    url = "https://docs.example/manuals/F09_TOU_CN.html";
                    break;
                case Localization.Language.English:
                    url = "https://docs.example/manuals/F09_TOU_EN.html";
                    break;
            }
            // The same language-to-URL rule is repeated in the two guide handlers below.
            URLUtility.OpenURL(url);
        }

        /// <summary>
        /// Same language choice as the user-agreement handler, for the normal flight guide.
        /// </summary>
        private void OnNormalGuideButtonClickEvent()
        {
            string url;
            switch (GameEntry.Localization.Language)
            {
                case Localization.Language.ChineseSimplified:
                default:
                    url = "https://docs.example/manuals/F09_PP_CN.html";
                    break;
                case Localization.Language.English:
                    url = "https://docs.example/manuals/F09_PP_EN.html";
                    break;
            }
            URLUtility.OpenURL(url);
        }

        /// <summary>
        /// Same language choice, for the children's-mode flight guide.
        /// </summary>
        private void OnChildrenGuideButtonClickEvent()
        {
            string url;
            switch (GameEntry.Localization.Language)
            {
                case Localization.Language.ChineseSimplified:
                default:
                    url = "https://docs.example/manuals/F09_CPP_CN.html";
                    break;
                case Localization.Language.English:
                    url = "https://docs.example/manuals/F09_CPP_EN.html";
                    break;
            }
            URLUtility.OpenURL(url);
        }
        /// <summary>
        /// 更新修改飞机WiFi名称和密码面板显示隐藏
        /// </summary>
        /// <param name="active">飞机WiFi名称和密码面板显示隐藏</param>
        private void UpdateModifyAPWiFiPanel(bool active)
        {
            // Both fields are cleared whether the panel is opening or closing, so a cancelled edit
            // never shows up again when the panel reopens.
            m_ModifyAPWiFiPanel.gameObject.SetActive(active);
            m_APWiFiNameInputField.text = null;
            if (m_APWiFiNameInputField.placeholder != null)
            {
                // The placeholder is assumed to have a Text component, and its caption is
                // localized again on each call so it follows a language change.
                m_APWiFiNameInputField.placeholder.GetComponent<Text>().text = GameEntry.Localization.GetString("12224");
            }
            m_APWiFiPasswordInputField.text = null;
            if (m_APWiFiPasswordInputField.placeholder != null)
            {
                // The password placeholder is localized again here in the same way as the name
                // placeholder.
                m_APWiFiPasswordInputField.placeholder.GetComponent<Text>().text = GameEntry.Localization.GetString("12225");
            }
        }
    }
}

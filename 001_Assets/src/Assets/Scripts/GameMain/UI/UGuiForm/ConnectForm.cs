/*
 * Runs a connection screen with three levels: a choice between a direct link and a router link,
 * the panel for the chosen mode, and, inside the router panel, two tabs for router settings and
 * device WiFi settings. Most handlers only switch panels, open the system WiFi settings or open a
 * help page in the browser. Five handlers instead send a request through LinkedManager. Each of
 * them hands over one or both acknowledgement listeners, which OnOpen creates and OnClose
 * disposes. Each reply becomes a timed tip, or fills the route name and password fields.
 */
using MAVLink;
using GameFramework.Fsm;
using System;
using UnityEngine;
using UnityEngine.UI;
using CommunicationMgr;

namespace GameMain
{
    public class ConnectForm : UGuiForm
    {
        /// <summary>
        /// Both listeners key incoming acknowledgements by their cmd byte. They exist only between
        /// OnOpen and OnClose and are null otherwise.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener;
        private MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> m_PlaneAckExtendListener;

        [SerializeField] private Button m_ReturnButton;

        #region Button

        [Space(5)] [SerializeField] private Button m_WifiConnectButton; //直连连接飞机模式

        [SerializeField] private Button m_RouterConnectButton; //路由器连接飞机模式

        #endregion

        [Space(5)] [SerializeField] private Text m_TitleText;

        [SerializeField] private GameObject m_ConnectModeButtonsGroup; //连接模式按钮组
        [SerializeField] private GameObject m_WiFiModePanel; //直连方式面板组

        [SerializeField] private GameObject m_RouterModePanel; //路由器方式面板组

        #region WifiMode

        [Header("WiFiModePanel")]
        [SerializeField] private Button m_DirectPanelConnectButton; //连接按键

        [SerializeField] private Button m_WifiPasswordButton;

        #endregion

        #region RouterMode

        [Header("RouterModePanel")]
        [SerializeField] private GameObject m_ModifyDeviceWifiPanel; //修改设备WiFi面板

        [SerializeField] private GameObject m_ModifyRouterWifiPanel; //修改路由WiFi面板

        [SerializeField] private Button m_ModifyRouterWifiButton;//修改路由WiFi按钮

        [SerializeField] private Button m_ModifyDeviceWifiButton;//修改设备WiFi按钮

        /// <summary>
        /// The two tab buttons swap these sprites to mark the selected tab: the selected one gets
        /// the underline and the other gets the transparent sprite.
        /// </summary>
        [SerializeField] private Sprite m_TransparentSprite;
        [SerializeField] private Sprite m_UnderlineSprite;

        #region ModifyRouterWiFi

        [Header("ModifyRouterWiFiPanel")] [SerializeField]
        private Button m_RouterHelpButton; //路由器帮助按钮

        [SerializeField] private Button m_ResetButton; //路由器恢复出厂设置按钮

        #region RouterCompany

        [SerializeField] private Button m_HuaweiButton; //华为（荣耀）

        [SerializeField] private Button m_TendaButton; //腾达

        [SerializeField] private Button m_MiWifiButton; //小米

        [SerializeField] private Button m_TPLinkButton; //tplink

        [SerializeField] private Button m_MercuryButton; //水星

        [SerializeField] private Button m_360SafeButton; //360安全

        #endregion

        #region Switch58G/24GMode

        [SerializeField] private Button m_Switch58GModeButton; //切换5.8GHz频段

        [SerializeField] private Button m_Switch24GModeButton; //切换2.4GHz频段

        #endregion

        [SerializeField] private Button m_RouterPanelConnectButton; //连接模式按键

        #endregion

        #region ModifyDeviceWiFi

        [Header("ModifyDeviceWiFiPanel")]
        [SerializeField] private Button m_DevicePanelConnectButton01; //修改设备WiFi模式-连接飞机

        [SerializeField] private Button m_DevicePasswordButton; //修改设备WiFi模式-查看密码

        [SerializeField] private InputField m_RouteNameInputField; //输入路由器名称

        [SerializeField] private InputField m_RoutePwdInputField; //输入路由器密码

        [SerializeField] private Button m_GetWifiButton; //获取Wifi按钮

        [SerializeField] private Button m_ModifyWifiButton; //修改WiFi密码按钮

        [SerializeField] private Button m_SwitchSTAModeButton;//切换飞机到STA模式按钮

        [SerializeField] private Button m_DevicePanelConnectButton02; //修改设备WiFi模式-连接飞机

        #endregion

        #endregion

        #region

        [Header("PasswordPanel")]
        [SerializeField] private GameObject m_PasswordPanel; //密码面板

        [SerializeField] private Button m_ClosePasswordPanelButton; //关闭密码面板按键

        #endregion

        /// <summary>
        /// Read from GameEntry.DroneMgr on every access rather than stored in a field.
        /// </summary>
        private LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Handlers are attached once here, not in OnOpen, so closing and reopening the form
            // does not add duplicate handlers to the same buttons.
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            FadeInAlpha(0.3f);

            // The request handlers pass these listener fields to LinkedManager, so they have to
            // exist before any button on the form can be pressed.
            CreateOrDisposeAckListeners(true);

            // Every open starts from the mode choice with the router tab preselected, whatever
            // panel was showing when the form last closed.
            InitPanels();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // Releases both listeners and leaves the fields null until the next OnOpen creates
            // them again.
            CreateOrDisposeAckListeners(false);
        }

        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                // The lambda parameter shares its type's name. It returns the cmd byte, which is
                // the key a reply is matched on.
                m_PlaneAckListener = new MavLinkKeyListener<byte, mavlink_plane_ack_t>(
                    (mavlink_plane_ack_t) => mavlink_plane_ack_t.cmd, false, true);

                m_PlaneAckExtendListener = new MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>(
                    (mavlink_plane_ack_extend_t) => mavlink_plane_ack_extend_t.cmd, false, true);
            }
            else
            {
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;

                m_PlaneAckExtendListener.Dispose();
                m_PlaneAckExtendListener = null;
            }
        }

        /// <summary>
        /// Puts the form in its starting state: title and mode buttons shown, every mode panel and
        /// the password panel hidden, and the router tab selected with its underline.
        /// </summary>
        private void InitPanels()
        {
            m_TitleText.gameObject.SetActive(true);
            m_ConnectModeButtonsGroup.SetActive(true);
            m_WiFiModePanel.SetActive(false);
            m_RouterModePanel.SetActive(false);
            m_PasswordPanel.SetActive(false);

            m_ModifyRouterWifiButton.image.sprite = m_UnderlineSprite;
            m_ModifyDeviceWifiButton.image.sprite = m_TransparentSprite;
            m_ModifyRouterWifiPanel.SetActive(true);
            m_ModifyDeviceWifiPanel.SetActive(false);

            // The STA switch button is shown only when DeveloperMode is set. The flag is read
            // again on each open, so a change takes effect the next time the form opens.
            bool developerMode = GameEntry.DroneMgr.DeveloperMode;
            m_SwitchSTAModeButton.gameObject.SetActive(developerMode);
        }

        /// <summary>
        /// Several buttons share behaviour. Three buttons attach OnPasswordButtonClickEvent and all
        /// show the same password panel. Four separate connect handlers all open the system WiFi
        /// settings.
        /// </summary>
        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_WifiConnectButton.onClick.AddListener(OnWiFiConnectButtonClickEvent);
            m_RouterConnectButton.onClick.AddListener(OnRouterConnectButtonClickEvent);

            //直连方式面板
            m_DirectPanelConnectButton.onClick.AddListener(OnDirectConnectButtonClickEvent);
            m_WifiPasswordButton.onClick.AddListener(OnPasswordButtonClickEvent);
            m_ClosePasswordPanelButton.onClick.AddListener(OnClosePasswordPanelButtonClickEvent);

            //路由器方式连接面板
            m_ModifyRouterWifiButton.onClick.AddListener(OnModifyRouterWiFiButtonClickEvent);
            m_ModifyDeviceWifiButton.onClick.AddListener(OnModifyDeviceWiFiButtonClickEvent);

            //修改路由器Wifi面板
            m_RouterHelpButton.onClick.AddListener(OnRouterHelpButtonClickEvent);
            m_ResetButton.onClick.AddListener(OnPasswordButtonClickEvent);

            m_HuaweiButton.onClick.AddListener(OnHuaweiButtonClickEvent);
            m_TendaButton.onClick.AddListener(OnTendaButtonClickEvent);
            m_MiWifiButton.onClick.AddListener(OnMiWiFiButtonClickEvent);
            m_TPLinkButton.onClick.AddListener(OnTPLinkButtonClickEvent);
            m_MercuryButton.onClick.AddListener(OnMercuryButtonClickEvent);
            m_360SafeButton.onClick.AddListener(On360SafeButtonClickEvent);

            m_Switch58GModeButton.onClick.AddListener(OnSwitch58GModeButtonClickEvent);
            m_Switch24GModeButton.onClick.AddListener(OnSwitch24GModeButtonClickEvent);

            m_RouterPanelConnectButton.onClick.AddListener(OnRouterPanelConnectButtonClickEvent);

            //修改设备Wifi面板
            m_DevicePanelConnectButton01.onClick.AddListener(OnDevicePanelConnectButton01ClickEvent);
            m_DevicePasswordButton.onClick.AddListener(OnPasswordButtonClickEvent);

            m_GetWifiButton.onClick.AddListener(OnGetWiFiButtonClickEvent);
            m_ModifyWifiButton.onClick.AddListener(OnModifyWiFiButtonClickEvent);
            m_SwitchSTAModeButton.onClick.AddListener(OnSwitchSTAModeButtonClickEvent);
            
            m_DevicePanelConnectButton02.onClick.AddListener(OnDevicePanelConnectButton02ClickEvent);
        }

        #region ButtonClickEvenet

        /// <summary>
        /// Steps back one level. From either mode panel it returns to the mode choice, and it
        /// closes the form only when neither panel is open. Only the router branch re-shows the
        /// title, because only OnRouterConnectButtonClickEvent hides it.
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            if (m_WiFiModePanel.activeSelf)
            {
                m_WiFiModePanel.SetActive(false);
                m_ConnectModeButtonsGroup.SetActive(true);
            }
            else if (m_RouterModePanel.activeSelf)
            {
                m_RouterModePanel.SetActive(false);
                m_TitleText.gameObject.SetActive(true);
                m_ConnectModeButtonsGroup.SetActive(true);
            }
            else
            {
                Close(true, 0.3f);
            }
        }
        
        private void OnWiFiConnectButtonClickEvent()
        {
            m_ConnectModeButtonsGroup.SetActive(false);
            m_WiFiModePanel.SetActive(true);
        }

        /// <summary>
        /// Entering router mode always lands on the router tab, using the same tab state that
        /// InitPanels sets.
        /// </summary>
        private void OnRouterConnectButtonClickEvent()
        {
            m_ConnectModeButtonsGroup.SetActive(false);
            m_TitleText.gameObject.SetActive(false);

            m_RouterModePanel.SetActive(true);
            m_ModifyRouterWifiButton.image.sprite = m_UnderlineSprite;
            m_ModifyDeviceWifiButton.image.sprite = m_TransparentSprite;
            m_ModifyRouterWifiPanel.SetActive(true);
            m_ModifyDeviceWifiPanel.SetActive(false);
        }

        private void OnDirectConnectButtonClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        private void OnPasswordButtonClickEvent()
        {
            m_PasswordPanel.SetActive(true);
        }

        private void OnRouterHelpButtonClickEvent()
        {
            URLUtility.OpenURL("https://jingyan.baidu.com/article/48a42057416c54a9242504e1.html");
        }

        private void OnHuaweiButtonClickEvent()
        {
            URLUtility.OpenURL("https://consumer.huawei.com/cn/support/content/zh-cn15782215/");
        }

        private void OnTendaButtonClickEvent()
        {
            URLUtility.OpenURL("https://www.tenda.com.cn/faq/9531.html");
        }

        private void OnMiWiFiButtonClickEvent()
        {
            URLUtility.OpenURL("https://jingyan.baidu.com/article/215817f7a599f75fda1423da.html");
        }

        private void OnTPLinkButtonClickEvent()
        {
            URLUtility.OpenURL("https://resource.tp-link.com.cn/pc/docCenter/video?id=1641374663091725");
        }

        private void OnMercuryButtonClickEvent()
        {
            URLUtility.OpenURL("https://service.mercurycom.com.cn/article-1091.html");
        }

        private void On360SafeButtonClickEvent()
        {
            URLUtility.OpenURL("https://www.192ly.com/router-settings/360/33189.html");
        }

        private void OnClosePasswordPanelButtonClickEvent()
        {
            m_PasswordPanel.SetActive(false);
        }

        private void OnModifyRouterWiFiButtonClickEvent()
        {
            m_ModifyRouterWifiButton.image.sprite = m_UnderlineSprite;
            m_ModifyDeviceWifiButton.image.sprite = m_TransparentSprite;
            m_ModifyRouterWifiPanel.SetActive(true);
            m_ModifyDeviceWifiPanel.SetActive(false);
        }

        /// <summary>
        /// Switching to the device tab clears both input fields, so a name or password fetched
        /// earlier does not stay on screen.
        /// </summary>
        private void OnModifyDeviceWiFiButtonClickEvent()
        {
            m_ModifyRouterWifiButton.image.sprite = m_TransparentSprite;
            m_ModifyDeviceWifiButton.image.sprite = m_UnderlineSprite;
            m_ModifyRouterWifiPanel.SetActive(false);
            m_ModifyDeviceWifiPanel.SetActive(true);
            m_RouteNameInputField.text = m_RoutePwdInputField.text = null;
        }

        private void OnDevicePanelConnectButton01ClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        /// <summary>
        /// The fields are cleared when the reply arrives. A result of 0 shows a 2.5-second tip and
        /// leaves them empty. Otherwise the extend bytes are decoded as UTF-8 and split on '|'. For
        /// example, "Home|abc123" sets the name to "Home" and the password to "abc123". Any parts
        /// after the second are ignored, and text with no '|' leaves both fields empty.
        /// </summary>
        private void OnGetWiFiButtonClickEvent()
        {
            LinkedManager.GetRouteInfo(0, m_PlaneAckListener, m_PlaneAckExtendListener, mavlink_plane_ack_extend_t =>
            {
                m_RouteNameInputField.text = m_RoutePwdInputField.text = null;
                if (mavlink_plane_ack_extend_t.result == (byte) 0)
                {
                    // ShowTip polls this predicate to decide when the tip ends. The closure
                    // captures startTime, so the predicate turns true 2.5 seconds after the reply
                    // was handled.
                    DateTime startTime = DateTime.Now;
                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90027"), () =>
                    {
                        TimeSpan ts = DateTime.Now - startTime;
                        return ts.TotalSeconds >= 2.5f;
                    }, TipItem.TipsLevel.success);
                    return;
                }

                string wifiName_pwd = System.Text.Encoding.UTF8.GetString(mavlink_plane_ack_extend_t.extend);

                Debug.Log("已获取WiFi名称和密码");

                if (string.IsNullOrEmpty(wifiName_pwd)) return;

                string[] wifiArray = wifiName_pwd.Split("|".ToCharArray());

                // Split never returns null, so in practice only the length check decides here.
                // "Home|" yields two parts and sets an empty password.
                if (wifiArray == null || wifiArray.Length < 2) return;

                m_RouteNameInputField.text = wifiArray[0];
                m_RoutePwdInputField.text = wifiArray[1];
            }, null);
        }

        private void OnModifyWiFiButtonClickEvent()
        {
            string routeName = m_RouteNameInputField.text;
            string routePwd = m_RoutePwdInputField.text;

            // Nothing is sent unless both the name and the password are non-empty.
            if (string.IsNullOrEmpty(routeName) || string.IsNullOrEmpty(routePwd)) return;
          
            // The values are sent as typed, with 0x02 as the first argument. The reply's result 0,
            // 1 or 2 selects a localized text; any other result gives null text to ShowTip.
            LinkedManager.UpdateWiFiNameOrPassword(0x02, routeName, routePwd, m_PlaneAckListener,
                mavlink_plane_ack_t =>
                {
                    DateTime startTime = DateTime.Now;
                    string mainText = mavlink_plane_ack_t.result switch
                    {
                        0 => GameEntry.Localization.GetString("90028"),
                        1 => GameEntry.Localization.GetString("90029"),
                        2 => GameEntry.Localization.GetString("90030"),
                        _ => null
                    };

                    GameEntry.ShowMessageMgr.ShowTip(mainText, () =>
                    {
                        TimeSpan ts = DateTime.Now - startTime;
                        return ts.TotalSeconds >= 2.5f;
                    }, TipItem.TipsLevel.success);
                });
        }

        private void OnSwitchSTAModeButtonClickEvent()
        {
            // Only reachable in developer mode, because InitPanels hides this button otherwise.
            // Result 0, 1 or 2 selects the failure, success or repeated-switch text.
            LinkedManager.SwitchWifiToSTAMode(m_PlaneAckListener,
                mavlink_plane_ack_t =>
                {
                    DateTime startTime = DateTime.Now;
                    string mainText = mavlink_plane_ack_t.result switch
                    {
                        0 => "STA模式切换失败",
                        1 => "STA模式切换成功",
                        2 => "STA模式重复切换",
                        _ => null
                    };

                    GameEntry.ShowMessageMgr.ShowTip(mainText, () =>
                    {
                        TimeSpan ts = DateTime.Now - startTime;
                        return ts.TotalSeconds >= 2.5f;
                    }, TipItem.TipsLevel.success);
                });
        }
        
        private void OnDevicePanelConnectButton02ClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        private void OnSwitch58GModeButtonClickEvent()
        {
            // Argument 1 is used by the 5.8 GHz button and argument 0 by the 2.4 GHz button. The
            // reply results map to failure, success or repeated-switch text in the same way as the
            // STA switch.
            LinkedManager.SwitchWiFiBand(1, m_PlaneAckListener, mavlink_plane_ack_t =>
            {
                DateTime startTime = DateTime.Now;
                string mainText = mavlink_plane_ack_t.result switch
                {
                    0 => "5G模式切换失败",
                    1 => "5G模式切换成功",
                    2 => "5G模式重复切换",
                    _ => null
                };
                GameEntry.ShowMessageMgr.ShowTip(mainText, () =>
                {
                    TimeSpan ts = DateTime.Now - startTime;
                    return ts.TotalSeconds >= 2.5f;
                }, TipItem.TipsLevel.success);
            });
        }

        private void OnSwitch24GModeButtonClickEvent()
        {
            LinkedManager.SwitchWiFiBand(0, m_PlaneAckListener, mavlink_plane_ack_t =>
            {
                DateTime startTime = DateTime.Now;
                string mainText = mavlink_plane_ack_t.result switch
                {
                    0 => "2.4G模式切换失败",
                    1 => "2.4G模式切换成功",
                    2 => "2.4G模式重复切换",
                    _ => null
                };

                GameEntry.ShowMessageMgr.ShowTip(mainText, () =>
                {
                    TimeSpan ts = DateTime.Now - startTime;
                    return ts.TotalSeconds >= 2.5f;
                }, TipItem.TipsLevel.success);
            });
        }

        /// <summary>
        /// Same action as the other three connect buttons; the user joins the network in the system
        /// settings.
        /// </summary>
        private void OnRouterPanelConnectButtonClickEvent()
        {
            WiFiUtility.OpenWiFiSettings();
        }

        #endregion
    }
}

/*
 * Drives the aircraft Wi-Fi channel panel: it asks the linked aircraft for per-channel strengths,
 * shows one ChannelInfoItem for each channel of the aircraft's current band, and lets the user
 * switch the aircraft to a chosen channel. OpenAPWiFiChannelPanel takes the two acknowledgement
 * listeners from SystemPanel, sizes the grid cells and starts a refresh; after that the owner must
 * call OnUpdate each frame. Reply callbacks only write fields (m_ChannelStrength,
 * m_PilotCurrentChannel, m_SwitchChannelStatus), and the per-frame methods read those fields to
 * run the countdown, the overlays and the item list, so timing and display logic live in OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class APWiFiChannelPanel : MonoBehaviour
    {
        /// <summary>
        /// Owner panel, set on open; here it only receives the refresh timestamp.
        /// </summary>
        private SystemPanel m_SystemPanel;

        [SerializeField] private Button m_ReturnButton = null;

        [Header("飞机信息")]
        [SerializeField] private Text m_PilotNameText = null;

        [SerializeField] private Text m_BandText = null;

        [Header("刷新信道信息")]
        [SerializeField] private Button m_RefreshButton = null;
        private Text m_RefreshButtonText;
        /// <summary>
        /// Time of the last refresh request; the default DateTime means no cooldown is running and
        /// the refresh button is enabled.
        /// </summary>
        private DateTime m_RefreshDateTime;
        /// <summary>
        /// Refresh cooldown in seconds, counted down on the button label.
        /// </summary>
        private readonly float m_RefreshButtonWaitTime = 15;
        [SerializeField, Tooltip("正在刷新信道中面板")] private RectTransform m_RefreshingPanel = null;
        /// <summary>
        /// The refreshing overlay stays up for at least 3 s and at most 15 s; in between it hides
        /// as soon as strengths arrive or the aircraft disconnects.
        /// </summary>
        private DateTime m_RefreshingDateTime;
        private readonly float m_RefreshingMinTimeout = 3;
        private readonly float m_RefreshingMaxTimeout = 15;

        /// <summary>
        /// Listeners handed in by the opener and passed to LinkedManager with each request; cleared
        /// on close.
        /// </summary>
        private CommunicationMgr.MavLinkKeyListener<byte, MAVLink.mavlink_plane_ack_t> m_PlaneAckListener = null;
        private CommunicationMgr.MavLinkKeyListener<byte, MAVLink.mavlink_plane_ack_extend_t> m_PlaneAckExtendListener = null;

        /// <summary>
        /// Strength bytes for the aircraft's current band only, in the same order as that band's
        /// channel list; null until a successful reply, and null makes the item list show nothing.
        /// </summary>
        private byte[] m_ChannelStrength = null;
        /// <summary>
        /// Channel ids for each WiFiMode value, which UpdateAPWiFiChannelPanel labels 0 as 2.4GHz,
        /// 1 as 5.8GHz and 10 as 5.2GHz. The reply's extend array holds all 20 strengths in the
        /// order mode 0 (indices 0–10), mode 10 (11–14), mode 1 (15–19), so the start offsets in
        /// OnRefreshButtonClickEvent add the lengths in that order.
        /// </summary>
        private readonly Dictionary<int, byte[]> m_ChannelDict = new Dictionary<int, byte[]>()
        {
            {0, new byte[]{1,2,3,4,5,6,7,8,9,10,11} },
            {1, new byte[]{149,153,157,161,165} },
            {10, new byte[]{36,40,44,48} },
        };
        /// <summary>
        /// Channel the aircraft reports as in use (the reply's type field); 0 matches no listed id,
        /// so no item is marked.
        /// </summary>
        private byte m_PilotCurrentChannel = 0;

        [Header("信道信息")]
        [SerializeField, Tooltip("最佳信道")] private Text m_BestChannelStrengthText = null;
        /// <summary>
        /// Space-separated inverted strengths of all channels, shown only in developer mode and
        /// written to the log.
        /// </summary>
        private readonly StringBuilder m_FullChannelStrengthStringBuilder = new StringBuilder();

        [Header("WiFi信道")]
        [SerializeField] private RectTransform m_ChannelInfoItemParent = null;
        [SerializeField] private ChannelInfoItem m_ChannelInfoItemPrefab = null;
        /// <summary>
        /// Rebuilt from the parent's children every frame, inactive ones included, so hidden items
        /// are found again and reused.
        /// </summary>
        private ChannelInfoItem[] m_ChannelInfoItems = null;

        [SerializeField, Tooltip("橙色选择图标")] private Sprite m_OrangeSelectSprite = null;
        [SerializeField, Tooltip("绿色选择图标")] private Sprite m_GreenSelectSprite = null;

        [Header("计算CellSize")]
        [SerializeField] private RectTransform m_ChannelStrengthGroup = null;
        [SerializeField] private ScrollRect m_ChannelScrollView = null;
        private GridLayoutGroup m_GridLayoutGroup;

        [Header("WiFi信道质量图标")]
        [SerializeField, Tooltip("WiFi信道质量较强的图标")] private Sprite m_StrongSprite = null;
        [SerializeField, Tooltip("WiFi信道质量中等的图标")] private Sprite m_MediumSprite = null;
        [SerializeField, Tooltip("WiFi信道质量较弱的图标")] private Sprite m_WeakSprite = null;

        [Header("信道弹窗")]
        [SerializeField] private RectTransform m_SwitchChannelDialog = null;
        [SerializeField] private Image m_SwitchChannelLoadingImage = null;
        [SerializeField] private Image m_SwitchChannelSuccessImage = null;
        [SerializeField] private Image m_SwitchChannelFailureImage = null;
        [SerializeField] private Text m_SwitchChannelDescriptionText = null;
        [SerializeField] private Button m_ConfirmSwitchChannelDialogButton = null;

        /// <summary>
        /// The switch dialog shows its spinner for at least 3 s; with no reply after 6 s it shows
        /// failure.
        /// </summary>
        private readonly float m_SwitchChannelMinTimeout = 3;
        private readonly float m_SwitchChannelMaxTimeout = 6;
        /// <summary>
        /// Start time of a pending switch; reset to the default once the result is shown, which
        /// stops UpdateSwitchChannelDialog.
        /// </summary>
        private DateTime m_SwitchChannelDateTime;
        /// <summary>
        /// 0 = waiting, 1 = success, 2 = failure; set by the switch callback and matching the cases
        /// in ShowOrHideSwitchChannelDialog.
        /// </summary>
        private byte m_SwitchChannelStatus;

        private LinkedManager LinkedManager
        {
            get
            {
                return GameEntry.DroneMgr.LinkedManager;
            }
        }

        private LinkedPlane LinkedPlane
        {
            get
            {
                return GameEntry.DroneMgr.LinkedPlane;
            }
        }

        private void Awake()
        {
            m_RefreshButtonText = m_RefreshButton.GetComponentInChildren<Text>();
            m_GridLayoutGroup = m_ChannelInfoItemParent.GetComponent<GridLayoutGroup>();

            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_RefreshButton.onClick.AddListener(OnRefreshButtonClickEvent);
            m_ConfirmSwitchChannelDialogButton.onClick.AddListener(OnConfirmSwitchChannelDialogButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            CloseAPWiFiChannelPanel();
        }

        /// <summary>
        /// Starts the cooldown, shows the overlay and clears old results, then asks the aircraft
        /// for strengths; the UI changes on later frames, once the callback has filled
        /// m_ChannelStrength.
        /// </summary>
        private void OnRefreshButtonClickEvent()
        {
            m_RefreshDateTime = DateTime.Now;
            // SystemPanel receives the same timestamp.
            m_SystemPanel.SetRefreshDateTime(m_RefreshDateTime);

            ShowOrHideRefreshingPanel(true);
            m_ChannelStrength = null;
            m_PilotCurrentChannel = 0;
            m_FullChannelStrengthStringBuilder.Clear();
            m_SwitchChannelStatus = 0;

            LinkedManager.GetWiFiChannelStrength(m_PlaneAckExtendListener, (extendTuple) =>
            {
                // Only a result of 1 is parsed; any other reply leaves m_ChannelStrength null, so
                // the overlay stays until its 15 s limit and no items show.
                if (extendTuple.result == (byte)1)
                {
                    m_PilotCurrentChannel = extendTuple.type;

                    // 1.刷新的时候直接取内存中的飞机信道，飞机信道 WiFiMode
                    byte planeWiFiMode = LinkedPlane == null ? (byte)0 : LinkedPlane.WiFiMode;
                    // Example: mode 10 gives a length of 4.
                    int receiveChannelLength = m_ChannelDict[planeWiFiMode].Length;

                    switch (planeWiFiMode)
                    {
                        case 0:
                            m_ChannelStrength = new byte[receiveChannelLength];
                            int startIndex0 = 0;
                            Array.Copy(extendTuple.extend, startIndex0, m_ChannelStrength, 0, receiveChannelLength);
                            break;

                        case 1:
                            m_ChannelStrength = new byte[receiveChannelLength];
                            // Mode 1 comes after mode 0 and mode 10 in the reply: 11 + 4 = 15, so
                            // indices 15–19 are copied.
                            int startIndex1 = m_ChannelDict[0].Length + m_ChannelDict[10].Length;
                            Array.Copy(extendTuple.extend, startIndex1, m_ChannelStrength, 0, receiveChannelLength);
                            break;

                        case 10:
                            m_ChannelStrength = new byte[receiveChannelLength];
                            // Mode 10 comes right after mode 0: it starts at 11 and copies indices
                            // 11–14.
                            int startIndex10 = m_ChannelDict[0].Length;
                            Array.Copy(extendTuple.extend, startIndex10, m_ChannelStrength, 0, receiveChannelLength);
                            break;
                    }
                    // 2.绘制所有WiFi信道强度
                    int count = m_ChannelDict[0].Length + m_ChannelDict[1].Length + m_ChannelDict[10].Length;
                    // Walks all 20 entries and inverts each as 255 minus the raw byte, so 40
                    // becomes 215; m_ChannelStrength above keeps the raw bytes. No separator
                    // follows the last value.
                    for (int i = 0; i < count; i++)
                    {
                        byte channelStrength = (byte)(byte.MaxValue - extendTuple.extend[i]);
                        m_FullChannelStrengthStringBuilder.Append(string.Format("{0}", channelStrength));
                        if (i < count - 1)
                        {
                            m_FullChannelStrengthStringBuilder.Append(" ");
                        }
                    }
                }
                // Logged whether or not the reply succeeded; on failure the string is empty and
                // the channel is 0.
                Debug.Log(string.Format("手动刷新信道信息获取的所有信道的强度:{0},飞机使用的信道:{1} {2:HH:mm:ss:fff}", m_FullChannelStrengthStringBuilder, m_PilotCurrentChannel, DateTime.Now));
            });
        }

        private void OnConfirmSwitchChannelDialogButtonClickEvent()
        {
            CloseAPWiFiChannelPanel();
        }

        /// <summary>
        /// Resets state and hides the panel; m_RefreshDateTime is left alone, so a running cooldown
        /// continues.
        /// </summary>
        public void Initialize()
        {
            ShowOrHideRefreshingPanel(false);

            m_ChannelStrength = null;
            m_PilotCurrentChannel = 0;
            m_FullChannelStrengthStringBuilder.Clear();
            m_ChannelInfoItems = null;

            m_SwitchChannelDateTime = new DateTime();
            m_SwitchChannelStatus = 0;
            ShowOrHideSwitchChannelDialog(false, 0);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Order per frame: countdown and texts, overlay timeout, item list, then the switch
        /// dialog.
        /// </summary>
        public void OnUpdate()
        {
            UpdateAPWiFiChannelPanel();
            UpdateRefreshingPanel();
            ShowOrHideChannelInfoItems();
            UpdateSwitchChannelDialog();
        }

        public void Shutdown()
        {
            CloseAPWiFiChannelPanel();
        }

        /// <summary>
        /// Opening needs both listeners, because every later request made from this panel is sent
        /// through them.
        /// </summary>
        public void OpenAPWiFiChannelPanel(SystemPanel systemPanel, CommunicationMgr.MavLinkKeyListener<byte, MAVLink.mavlink_plane_ack_t> planeAckListener, CommunicationMgr.MavLinkKeyListener<byte, MAVLink.mavlink_plane_ack_extend_t> planeAckExtendListener)
        {
            gameObject.SetActive(true);

            m_SystemPanel = systemPanel;

            m_PlaneAckListener = planeAckListener;
            m_PlaneAckExtendListener = planeAckExtendListener;

            // The available width is the canvas width scaled by the share of the display width
            // that the safe area covers. Example: a 1920-wide canvas and a safe area from x 80 to
            // 1840 on a 1920-pixel display give 1920 × (0.958 − 0.042) ≈ 1760; with a strength
            // group 400 wide and a scroll view 300 wide, the cell width is 1060.
            Vector2 sizeDelta = GetComponentInParent<Canvas>().transform.GetComponent<RectTransform>().sizeDelta;
            int displayWidth = Display.main.systemWidth;
            int displayHeight = Display.main.systemHeight;
            Rect safeRect = Screen.safeArea;
            Vector2 safeAreaPosition = safeRect.position;
            safeAreaPosition.x /= displayWidth;
            safeAreaPosition.y /= displayHeight;
            Vector2 safeAreaSize = safeRect.position + safeRect.size;
            safeAreaSize.x /= displayWidth;
            safeAreaSize.y /= displayHeight;
            float width = sizeDelta.x * (safeAreaSize.x - safeAreaPosition.x);
            float height = sizeDelta.y * (safeAreaSize.y - safeAreaPosition.y);
            var availableSize = new Vector2(width, height);
            Vector2 channelStrengthGroupSize = m_ChannelStrengthGroup.sizeDelta;
            Vector2 channelScrollViewSize = m_ChannelScrollView.GetComponent<RectTransform>().sizeDelta;
            m_GridLayoutGroup.cellSize = new Vector2
            {
                x = availableSize.x - Mathf.Abs(channelStrengthGroupSize.x) - Mathf.Abs(channelScrollViewSize.x),
                y = 80,
            };

            m_ChannelStrength = null;
            m_FullChannelStrengthStringBuilder.Clear();
            m_ChannelInfoItems = null;

            m_SwitchChannelDateTime = new DateTime();
            m_SwitchChannelStatus = 0;
            ShowOrHideSwitchChannelDialog(false, 0);

            // Every open triggers a refresh, which also starts the 15 s cooldown.
            OnRefreshButtonClickEvent();
        }

        /// <summary>
        /// Drops the listeners, hides the overlay and the dialog, shuts down every item and
        /// deactivates the panel; the refresh cooldown timestamp is kept.
        /// </summary>
        private void CloseAPWiFiChannelPanel()
        {
            m_PlaneAckListener = null;
            m_PlaneAckExtendListener = null;

            ShowOrHideRefreshingPanel(false);

            m_ChannelStrength = null;
            m_PilotCurrentChannel = 0;
            m_FullChannelStrengthStringBuilder.Clear();

            for (int i = 0; m_ChannelInfoItems != null && i < m_ChannelInfoItems.Length; i++)
            {
                // Items are shut down, not destroyed; they stay under the parent, and
                // ShowOrHideChannelInfoItems finds and reuses them.
                m_ChannelInfoItems[i].Shutdown();
            }
            m_ChannelInfoItems = null;

            m_SwitchChannelDateTime = new DateTime();
            m_SwitchChannelStatus = 0;
            ShowOrHideSwitchChannelDialog(false, 0);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// 显示或隐藏正在刷新信道中面板
        /// </summary>
        private void ShowOrHideRefreshingPanel(bool active)
        {
            // The default DateTime marks the overlay as not being timed.
            m_RefreshingDateTime = active ? DateTime.Now : new DateTime();
            m_RefreshingPanel.gameObject.SetActive(active);
        }

        /// <summary>
        /// 更新正在刷新信道中面板
        /// </summary>
        private void UpdateRefreshingPanel()
        {
            if (m_RefreshingPanel.gameObject.activeSelf)
            {
                TimeSpan timeSpan = DateTime.Now - m_RefreshingDateTime;

                // Example: with a reply at 1 s the overlay still stays until 3 s; with no reply it
                // hides at 15 s; with no aircraft it hides at 3 s.
                if (timeSpan.TotalSeconds >= m_RefreshingMinTimeout &&
                    (LinkedPlane == null || (m_ChannelStrength != null) || timeSpan.TotalSeconds >= m_RefreshingMaxTimeout))
                {
                    ShowOrHideRefreshingPanel(false);
                    return;
                }
            }
        }

        /// <summary>
        /// 更新刷新按钮，飞机型号描述文本，飞机型号频段文本
        /// </summary>
        private void UpdateAPWiFiChannelPanel()
        {
            // Computed before the expiry check below, so the button is enabled again one frame
            // after the cooldown ends.
            bool interactable = m_RefreshDateTime == new DateTime();
            float refreshButtonWaitTime = 0;

            if (m_RefreshDateTime != new DateTime())
            {
                TimeSpan timeSpan = DateTime.Now - m_RefreshDateTime;
                // Uses the whole-seconds part of the elapsed time. Example: 4.7 s elapsed shows 15
                // − 4 = 11; at 15 s the value reaches 0 and the timestamp resets.
                refreshButtonWaitTime = m_RefreshButtonWaitTime - timeSpan.Seconds;
                m_RefreshDateTime = refreshButtonWaitTime > 0 ? m_RefreshDateTime : new DateTime();
            }

            m_RefreshButton.interactable = interactable;
            m_RefreshButtonText.text = interactable ? null : string.Format("{0:F0}", refreshButtonWaitTime);

            if (LinkedPlane == null)
            {
                m_PilotNameText.text = null;
                m_BandText.text = null;
            }
            else
            {
                m_PilotNameText.text = "Hula-" + LinkedPlane.SN;
                // Any other mode leaves the band text empty.
                m_BandText.text = LinkedPlane.WiFiMode == 0 ? "2.4GHz" :
                    LinkedPlane.WiFiMode == 1 ? "5.8GHz" :
                    LinkedPlane.WiFiMode == 10 ? "5.2GHz" :
                    null;
            }

            // Developer-mode line with all strengths, the channel in use and the switch status.
            m_BestChannelStrengthText.text = GameEntry.DroneMgr.DeveloperMode ? string.Format("所有信道的强度:{0},飞机使用的信道:{1},切换信道的结果:{2}", 
                m_FullChannelStrengthStringBuilder, m_PilotCurrentChannel, m_SwitchChannelStatus) : null;
        }

        /// <summary>
        /// 显示或隐藏信道信息Item
        /// </summary>
        private void ShowOrHideChannelInfoItems()
        {
            if (m_ChannelInfoItemParent != null)
            {
                // Re-reads the children every frame, inactive ones included, so items created or
                // hidden on earlier frames are counted.
                m_ChannelInfoItems = m_ChannelInfoItemParent.GetComponentsInChildren<ChannelInfoItem>(true);
            }

            byte[] channelIdArray = null;
            int channelStrengthLength = 0;
            if (LinkedPlane == null)
            {
                channelIdArray = null;
                m_ChannelStrength = null;
                channelStrengthLength = 0;
                m_FullChannelStrengthStringBuilder.Clear();
            }
            else
            {
                // Modes 2 and 3 get no list, and because m_ChannelStrength is cleared here, a new
                // refresh is needed after the aircraft changes to another mode.
                if (LinkedPlane.WiFiMode == 2 || LinkedPlane.WiFiMode == 3 || m_ChannelStrength == null)
                {
                    channelIdArray = null;
                    m_ChannelStrength = null;
                    channelStrengthLength = 0;
                    m_FullChannelStrengthStringBuilder.Clear();
                }
                else
                {
                    byte planeWiFiMode = LinkedPlane.WiFiMode;
                    channelIdArray = m_ChannelDict[planeWiFiMode];
                    // Shows only as many items as both arrays allow.
                    channelStrengthLength = m_ChannelStrength == null ? 0 : Mathf.Min(m_ChannelStrength.Length, channelIdArray.Length);
                }
            }

            int channelInfoItemsLength = m_ChannelInfoItems == null ? 0 : m_ChannelInfoItems.Length;
            // When there are no more items than channels, existing items are reused and the rest
            // are instantiated; otherwise the extra items are hidden. With no aircraft the length
            // is 0, so every item is hidden.
            if (channelInfoItemsLength <= channelStrengthLength)
            {
                ShowChannelInfoItems(channelInfoItemsLength, channelStrengthLength, channelIdArray);
            }
            else
            {
                HideChannelInfoItems(channelInfoItemsLength, channelStrengthLength, channelIdArray);
            }
        }

        /// <summary>
        /// Fills the first channelInfoItemsLength items in place and instantiates one new item for
        /// each remaining channel.
        /// </summary>
        private void ShowChannelInfoItems(int channelInfoItemsLength, int channelStrengthLength, byte[] channelIdArray)
        {
            for (int i = 0; i < channelStrengthLength; i++)
            {
                byte channelId = channelIdArray[i];
                // An item is marked as current when its id equals the channel from the last reply.
                bool isPilotCurrentChannel = (ushort)channelId == m_PilotCurrentChannel;

                if (i < channelInfoItemsLength)
                {
                    m_ChannelInfoItems[i].gameObject.SetActive(true);
                    m_ChannelInfoItems[i].name = string.Format("ChannelInfoItem@{0:D3}", i);
                    m_ChannelInfoItems[i].Initialize(channelIdArray[i], m_ChannelStrength[i], 
                        m_StrongSprite, m_MediumSprite, m_WeakSprite, isPilotCurrentChannel, m_OrangeSelectSprite, m_GreenSelectSprite);
                    // Removing before adding keeps a single subscription, even though this runs
                    // every frame.
                    m_ChannelInfoItems[i].ChannelSelectButtonClickEvent -= OnChannelSelectButtonClickEvent;
                    m_ChannelInfoItems[i].ChannelSelectButtonClickEvent += OnChannelSelectButtonClickEvent;
                }
                else
                {
                    var channelInfoItem = Instantiate(m_ChannelInfoItemPrefab, m_ChannelInfoItemParent);
                    channelInfoItem.name = string.Format("ChannelInfoItem@{0:D3}", i);
                    channelInfoItem.Initialize(channelIdArray[i], m_ChannelStrength[i],
                        m_StrongSprite, m_MediumSprite, m_WeakSprite, isPilotCurrentChannel, m_OrangeSelectSprite, m_GreenSelectSprite);
                    channelInfoItem.ChannelSelectButtonClickEvent -= OnChannelSelectButtonClickEvent;
                    channelInfoItem.ChannelSelectButtonClickEvent += OnChannelSelectButtonClickEvent;
                }
            }

            if (m_ChannelInfoItemParent != null)
            {
                // Re-read so newly instantiated items join the cache.
                m_ChannelInfoItems = m_ChannelInfoItemParent.GetComponentsInChildren<ChannelInfoItem>(true);
            }
        }

        /// <summary>
        /// Updates the first channelStrengthLength items, then deactivates and shuts down the rest.
        /// </summary>
        private void HideChannelInfoItems(int channelInfoItemsLength, int channelStrengthLength, byte[] channelIdArray)
        {
            for (int i = 0; i < channelInfoItemsLength; i++)
            {
                if (i < channelStrengthLength)
                {
                    byte channelId = channelIdArray[i];
                    bool isPilotCurrentChannel = (ushort)channelId == m_PilotCurrentChannel;
                    m_ChannelInfoItems[i].gameObject.SetActive(true);
                    m_ChannelInfoItems[i].name = string.Format("ChannelInfoItem@{0:D3}", i);
                    m_ChannelInfoItems[i].Initialize(channelIdArray[i], m_ChannelStrength[i], 
                        m_StrongSprite, m_MediumSprite, m_WeakSprite, isPilotCurrentChannel, m_OrangeSelectSprite, m_GreenSelectSprite);
                    m_ChannelInfoItems[i].ChannelSelectButtonClickEvent -= OnChannelSelectButtonClickEvent;
                    m_ChannelInfoItems[i].ChannelSelectButtonClickEvent += OnChannelSelectButtonClickEvent;
                }
                else
                {
                    m_ChannelInfoItems[i].gameObject.SetActive(false);
                    m_ChannelInfoItems[i].Shutdown();
                }
            }
        }

        /// <summary>
        /// Sends only when an aircraft is linked and its DroneStatus is 0 or 2; otherwise it shows
        /// a localized tip for 2.5 s. The dialog opens at once in the waiting state, the reply only
        /// sets m_SwitchChannelStatus, and UpdateSwitchChannelDialog shows the result.
        /// </summary>
        private void OnChannelSelectButtonClickEvent(ushort channelId)
        {
            if (LinkedPlane == null)
            {
                string text = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowBlackTip(text, 2.5f);
                return;
            }
            if (this.LinkedPlane.DroneStatus != 0 && this.LinkedPlane.DroneStatus != 2)
            {
                string text = GameEntry.Localization.GetString("90025");
                GameEntry.ShowMessageMgr.ShowBlackTip(text, 2.5f);
                return;
            }

            m_SwitchChannelDateTime = DateTime.Now;
            m_SwitchChannelStatus = 0;
            ShowOrHideSwitchChannelDialog(true, 0);
            LinkedManager.SetWiFiChannelMode(true, channelId, m_PlaneAckListener, (ackTuple) =>
            {
                // Any result other than 1 counts as failure.
                m_SwitchChannelStatus = ackTuple.result == (byte)1 ? (byte)1 : (byte)2;
                Debug.Log(string.Format("切换飞机信道的结果: {0}, t.result: {1}", ackTuple.result == (byte)1, ackTuple.result));
            });
        }

        /// <summary>
        /// status selects loading (0 or any unknown value), success (1) or failure (2); the confirm
        /// button, which closes the whole panel, appears only when a result is shown.
        /// </summary>
        private void ShowOrHideSwitchChannelDialog(bool active, byte status)
        {
            m_SwitchChannelDialog.gameObject.SetActive(active);
            switch (status)
            {
                case 0:
                default:
                    m_SwitchChannelLoadingImage.gameObject.SetActive(true);
                    m_SwitchChannelSuccessImage.gameObject.SetActive(false);
                    m_SwitchChannelFailureImage.gameObject.SetActive(false);
                    m_SwitchChannelDescriptionText.text = GameEntry.Localization.GetString("12244");
                    m_ConfirmSwitchChannelDialogButton.gameObject.SetActive(false);
                    break;
                case 1:
                    m_SwitchChannelLoadingImage.gameObject.SetActive(false);
                    m_SwitchChannelSuccessImage.gameObject.SetActive(true);
                    m_SwitchChannelFailureImage.gameObject.SetActive(false);
                    m_SwitchChannelDescriptionText.text = GameEntry.Localization.GetString("12245");
                    m_ConfirmSwitchChannelDialogButton.gameObject.SetActive(true);
                    break;
                case 2:
                    m_SwitchChannelLoadingImage.gameObject.SetActive(false);
                    m_SwitchChannelSuccessImage.gameObject.SetActive(false);
                    m_SwitchChannelFailureImage.gameObject.SetActive(true);
                    // Failure uses the same description key as success; only the icon differs.
                    m_SwitchChannelDescriptionText.text = GameEntry.Localization.GetString("12245");
                    m_ConfirmSwitchChannelDialogButton.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// 更新飞机中切换信道弹窗
        /// </summary>
        private void UpdateSwitchChannelDialog()
        {
            // Does nothing unless a switch is pending.
            if (!m_SwitchChannelDialog.gameObject.activeSelf || m_SwitchChannelDateTime == new DateTime())
            {
                return;
            }

            TimeSpan timeSpan = DateTime.Now - m_SwitchChannelDateTime;
            // Example: a reply at 1 s shows its result at 3 s; with no reply by 6 s failure is
            // shown, since status 0 maps to 2.
            if (timeSpan.TotalSeconds >= m_SwitchChannelMinTimeout && (m_SwitchChannelStatus > 0 || timeSpan.TotalSeconds >= m_SwitchChannelMaxTimeout))
            {
                m_SwitchChannelDateTime = new DateTime();
                byte status = m_SwitchChannelStatus == 1 ? (byte)1 : (byte)2;
                ShowOrHideSwitchChannelDialog(true, status);
            }
        }
    }
}

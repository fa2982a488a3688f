/*
 * Shows the UWB base-station settings screen. Each frame it refreshes the state of the
 * firmware-upgrade button, mirrors StationModule.UWBSystemInfos.StationInfos into a pool of
 * StationItem children (creating, reinitializing or hiding them), and applies
 * StationModule.StationPostions to those items by index. The buttons either open the upgrade form
 * with the local firmware info, open ModifyStationPanel with the IDs of all pooled items, or send
 * a timed scan start/stop pair through StationModule. Band and number responses from the station
 * are listened to only between OnOpen and OnClose, and each response's Result field becomes a
 * localized tip. OnClose shuts down and drops the item array, and the next update rebuilds it from
 * the parent's children.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using GameFramework.Event;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 基站设置界面
    /// </summary>
    public class StationSetupForm : UGuiForm
    {
        /// <summary>
        /// 搜索间隔时间
        /// </summary>
        private readonly float m_RescanIntervalTime = 10.0f;

        [SerializeField] private Button m_ReturnButton;

        [SerializeField] private Button m_UpgradeStationButton;

        private Image[] m_UpgradeStationButtonImages;

        private Text m_UpgradeStationButtonText;

        [SerializeField] private Button m_StationBandButton;

        [SerializeField] private Button m_RescanButton;

        /// <summary>
        /// Timestamp the rescan cooldown is measured from; the default DateTime (MinValue) means no
        /// scan has been sent yet, so the first click passes the check.
        /// </summary>
        private DateTime m_RescanIntervalDateTime;

        [Header("基站信息列表")] [SerializeField] private RectTransform m_StationItemsParent;

        [SerializeField] private StationItem m_StationItemPrefab;

        /// <summary>
        /// Re-read every frame from m_StationItemsParent with inactive children included, so its
        /// order and length follow the hierarchy; it is null between OnClose and the next update.
        /// </summary>
        private StationItem[] m_StationItems;

        /// <summary>
        /// 基站背景图标 青色
        /// </summary>
        [SerializeField] [Tooltip("青色背景图标")] private Sprite m_StationItemCyanSprite;

        /// <summary>
        /// 基站背景图标 灰色
        /// </summary>
        [SerializeField] [Tooltip("灰色背景图标")] private Sprite m_StationItemGraySprite;

        /// <summary>
        /// 基站背景图标 红色
        /// </summary>
        [SerializeField] [Tooltip("红色背景图标")] private Sprite m_StationItemRedSprite;

        [Header("基站广播开关图标")] [SerializeField] private Sprite m_StationSwitchOnSprite;

        [SerializeField] private Sprite m_StationSwitchOffSprite;

        [Header("修改基站频段和编号")] [SerializeField] private ModifyStationPanel m_ModifyStationPanel;

        private StationModule StationModule => GameEntry.StationModule;

        /// <summary>
        /// Highest station number, passed to ModifyStationPanel together with the list of pooled
        /// station IDs.
        /// </summary>
        private byte StationNumber => StationModule.UWBSystemInfos.StationMaxNumber;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Caches every Image and the first Text under the upgrade button so
            // RefreshButtonsSpriteAndText can recolor them each frame without searching.
            m_UpgradeStationButtonImages = m_UpgradeStationButton.GetComponentsInChildren<Image>();
            m_UpgradeStationButtonText = m_UpgradeStationButton.GetComponentInChildren<Text>();
            // Click listeners are added once here, while OnOpen only registers the station message
            // listeners, so reopening the form does not stack button handlers.
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // The form always opens with the modify panel shut, whatever state it was left in.
            m_ModifyStationPanel.Shutdown();
            AddOrRemoveListeners(true);
            // Resetting to the default DateTime lets the first rescan after opening pass the
            // cooldown check.
            m_RescanIntervalDateTime = new DateTime();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            RefreshButtonsSpriteAndText(); //刷新按钮精灵
            // Must run before UpdateStationPostion, which iterates m_StationItems and needs it
            // filled (it is null right after OnClose).
            ShowOrHideStationItems();
            UpdateStationPostion();
            // The panel is updated only while its GameObject is active.
            if (m_ModifyStationPanel.gameObject.activeSelf) m_ModifyStationPanel.OnUpdate();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            AddOrRemoveListeners(false);
            m_RescanIntervalDateTime = new DateTime();
            // The loop condition tolerates a null array, e.g. when the form closes before any
            // update has filled it.
            for (var i = 0; m_StationItems != null && i < m_StationItems.Length; i++) m_StationItems[i].Shutdown();
            m_StationItems = null;
            m_ModifyStationPanel.Shutdown();
        }

        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_UpgradeStationButton.onClick.AddListener(OnUpgradeStationButtonClickEvent);
            m_StationBandButton.onClick.AddListener(OnStationBandButtonClickEvent);
            m_RescanButton.onClick.AddListener(OnRescanButtonClickEvent);
        }

        /// <summary>
        /// 返回键 点击事件
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            Close(true);
        }

        /// <summary>
        /// 更新基站 点击事件
        /// </summary>
        private void OnUpgradeStationButtonClickEvent()
        {
            var localWiFiFirmwareInfo = GameEntry.ExternalData.LocalUWBFirmwareInfo;
            // A value equal to a default-constructed LocalFirmwareInfo counts as no local
            // firmware: a tip is shown and no upgrade starts.
            if (localWiFiFirmwareInfo.Equals(new LocalFirmwareInfo()))
            {
                var content = GameEntry.Localization.GetString("12309");
                GameEntry.ShowMessageMgr.ShowBlackTip(content);
                return;
            }

            var firmwareInfo = new UWBFirmwareInfo
            {
                version = localWiFiFirmwareInfo.FirmwareVersion,
                filename = localWiFiFirmwareInfo.FirmwareFileName,
                md5 = localWiFiFirmwareInfo.FirmwareMD5Info,
                records = localWiFiFirmwareInfo.FirmwareRecords,
                fullsize = localWiFiFirmwareInfo.FirmwareFullSize
            };

            // RelatedUGuiForm hands this form to UpgradeForm along with the copied firmware
            // fields.
            var package = new UpgradePackage()
            {
                PackageMode = PackageMode.UpgradeUWBFirmware,
                PackageInfo = firmwareInfo,
                RelatedUGuiForm = this
            };
            GameEntry.UI.OpenUIForm(UIFormId.UpgradeForm, package);
        }

        /// <summary>
        /// 修改基站频段和编号 点击事件
        /// </summary>
        private void OnStationBandButtonClickEvent()
        {
            // Developer mode bypasses only the online check; the in-flight check below still
            // applies.
            if (!StationModule.IsStationOnline && !GameEntry.DroneMgr.DeveloperMode)
            {
                var content = GameEntry.Localization.GetString("63202");
                GameEntry.ShowMessageMgr.ShowBlackTip(content);
                return;
            }

            if (GameEntry.DroneMgr.PilotInFlight())
            {
                var content = GameEntry.Localization.GetString("63037");
                GameEntry.ShowMessageMgr.ShowBlackTip(content);
                return;
            }

            // IDs come from every pooled item, inactive ones included, because m_StationItems is
            // read with includeInactive set to true.
            var count = m_StationItems.Length;
            var stationIDs = new int[count];
            for (var i = 0; i < count; i++) stationIDs[i] = m_StationItems[i].StationID;
            // Opens the panel with the band group enabled and band ID 0, whereas item clicks pass
            // their own flag and band ID.
            m_ModifyStationPanel.Initialize(true, stationIDs, StationNumber, 0);
        }

        /// <summary>
        /// 重新搜索 点击事件
        /// </summary>
        private async void OnRescanButtonClickEvent()
        {
            if (!StationModule.IsStationOnline)
            {
                var content = GameEntry.Localization.GetString("63202");
                GameEntry.ShowMessageMgr.ShowBlackTip(content);
                return;
            }

            // Compares against the stored mark; with the default mark the elapsed time is huge, so
            // the first scan is allowed.
            var timeSpan = DateTime.Now - m_RescanIntervalDateTime;
            if (timeSpan.TotalSeconds < m_RescanIntervalTime)
            {
                var content = GameEntry.Localization.GetString("63218");
                GameEntry.ShowMessageMgr.ShowBlackTip(content);
                return;
            }

            var content2 = GameEntry.Localization.GetString("63219");
            GameEntry.ShowMessageMgr.ShowBlackTip(content2);
            // Stores a mark ahead of now: a click at T stores T+10 s, and the check above then
            // accepts the next click only once Now minus (T+10 s) reaches 10 s.
            m_RescanIntervalDateTime = DateTime.Now.AddSeconds(m_RescanIntervalTime);

            //开始搜索
            var deviceOn = new StationMessage.ScanDevice(255, 2, 255, 1);
            // Sends the start message; the matching stop below differs only in its last argument.
            StationModule.SendStruct<StationMessage.ScanDevice>(deviceOn);

            //5s后停止搜索
            await UniTask.Delay(5000);
            // Runs after the 5000 ms delay without a cancellation token, so it is sent even if the
            // form closes during the wait.
            var deviceOff = new StationMessage.ScanDevice(255, 2, 255, 0);
            StationModule.SendStruct<StationMessage.ScanDevice>(deviceOff);
        }

        #region 响应UWB发送过来的消息

        /// <summary>
        /// 添加或移除监听事件
        /// </summary>
        private void AddOrRemoveListeners(bool create)
        {
            // Called with true in OnOpen and false in OnClose, so station responses are handled
            // only while the form is open.
            if (create)
            {
                StationModule.AddListener<StationMessage.StationBandResponse>(ListenStationBandResponse);
                StationModule.AddListener<StationMessage.StationOrPlaneNumberResponse>(ListenStationNumberResponse);
            }
            else
            {
                StationModule.RemoveListener<StationMessage.StationBandResponse>(ListenStationBandResponse);
                StationModule.RemoveListener<StationMessage.StationOrPlaneNumberResponse>(ListenStationNumberResponse);
            }
        }

        /// <summary>
        /// 监听设置基站频段响应
        /// </summary>
        private void ListenStationBandResponse(object msg)
        {
            // A Result of 1 selects the first localized tip, and any other value selects the
            // second.
            var content = ((StationMessage.StationBandResponse)msg).Result == 1
                ? GameEntry.Localization.GetString("63214")
                : GameEntry.Localization.GetString("63215");
            GameEntry.ShowMessageMgr.ShowBlackTip(content);
        }

        /// <summary>
        /// 监听设置基站或飞机编号响应
        /// </summary>
        private void ListenStationNumberResponse(object msg)
        {
            // Uses the same Result convention as the band response, with its own pair of tip keys.
            var content = ((StationMessage.StationOrPlaneNumberResponse)msg).Result == 1
                ? GameEntry.Localization.GetString("63216")
                : GameEntry.Localization.GetString("63217");
            GameEntry.ShowMessageMgr.ShowBlackTip(content);
        }

        #endregion

        /// <summary> 刷新按钮精灵 </summary>
        private void RefreshButtonsSpriteAndText()
        {
            var colorHigh = new Color(1, 1, 1, 1);
            var colorLow = new Color(1, 1, 1, 0.6f);

            // Runs every frame: a result of 1 enables the button at full alpha, and any other
            // value disables it and drops its images and text to 0.6 alpha.
            var result = StationModule.CheckStationVersion(); //1-可更新  0-不可更新
            m_UpgradeStationButton.interactable = result == 1;
            for (var i = 0; i < m_UpgradeStationButtonImages.Length; i++)
                m_UpgradeStationButtonImages[i].color = result == 1 ? colorHigh : colorLow;
            m_UpgradeStationButtonText.color = result == 1 ? colorHigh : colorLow;
        }

        private void ShowOrHideStationItems()
        {
            // Re-reading the children each frame picks up items instantiated on the previous pass;
            // if the parent is null, the previous array is kept.
            if (m_StationItemsParent != null)
                m_StationItems = m_StationItemsParent.GetComponentsInChildren<StationItem>(true);

            var stationInfosLength = StationModule.UWBSystemInfos.StationInfos.Length;
            var stationItemsLength = m_StationItems.Length;
            // Chooses by pool size: 3 items and 5 infos go to ShowStationItems, 5 items and 3
            // infos go to HideStationItems, and equal counts take the show path with nothing to
            // create.
            if (stationItemsLength <= stationInfosLength)
                ShowStationItems(stationItemsLength, stationInfosLength);
            else
                HideStationItems(stationItemsLength, stationInfosLength);
        }

        private void ShowStationItems(int stationItemsLength, int stationInfosLength)
        {
            //显示基站
            for (var i = 0; i < stationInfosLength; i++)
                if (i < stationItemsLength)
                {
                    m_StationItems[i].gameObject.SetActive(true);
                    // Every shown item is reinitialized each frame with its index and the shared
                    // sprites.
                    m_StationItems[i].Initialize(i, m_StationItemCyanSprite, m_StationItemGraySprite,
                        m_StationItemRedSprite, m_StationSwitchOnSprite, m_StationSwitchOffSprite);

                    // Removing before adding keeps exactly one subscription even though this runs
                    // every frame.
                    m_StationItems[i].ModifyIDButtonClickEvent -= OnModifyIDButtonClickEvent;
                    m_StationItems[i].ModifyIDButtonClickEvent += OnModifyIDButtonClickEvent;
                }
                else
                {
                    // Indexes past the pool get a new prefab instance under the parent; with 3
                    // items and 5 infos, indexes 3 and 4 are created here.
                    var stationItem = Instantiate(m_StationItemPrefab, m_StationItemsParent);
                    stationItem.Initialize(i, m_StationItemCyanSprite,
                        m_StationItemGraySprite, m_StationItemRedSprite, m_StationSwitchOnSprite, m_StationSwitchOffSprite);

                    //修改编码按钮点击事件
                    stationItem.ModifyIDButtonClickEvent -= OnModifyIDButtonClickEvent;
                    stationItem.ModifyIDButtonClickEvent += OnModifyIDButtonClickEvent;
                }

            // Re-reads the children so the array includes the instances just created before
            // UpdateStationPostion uses it.
            if (m_StationItemsParent != null)
                m_StationItems = m_StationItemsParent.GetComponentsInChildren<StationItem>(true);
        }

        private void HideStationItems(int stationItemsLength, int stationInfosLength)
        {
            // With 5 items and 3 infos, indexes 0 to 2 are shown and reinitialized while 3 and 4
            // are deactivated and shut down; surplus items stay in the pool for reuse.
            for (var i = 0; i < stationItemsLength; i++)
                if (i < stationInfosLength)
                {
                    m_StationItems[i].gameObject.SetActive(true);
                    m_StationItems[i].Initialize(i, m_StationItemCyanSprite, m_StationItemGraySprite,
                        m_StationItemRedSprite, m_StationSwitchOnSprite, m_StationSwitchOffSprite);

                    //修改编码按钮点击事件
                    m_StationItems[i].ModifyIDButtonClickEvent -= OnModifyIDButtonClickEvent;
                    m_StationItems[i].ModifyIDButtonClickEvent += OnModifyIDButtonClickEvent;
                }
                else
                {
                    m_StationItems[i].gameObject.SetActive(false);
                    m_StationItems[i].Shutdown();
                }
        }

        /// <summary>
        /// 修改基站编号 按钮点击事件
        /// </summary>
        private void OnModifyIDButtonClickEvent(bool enableStationBandGroup, byte stationBandID)
        {
            // Builds the ID list from all pooled items, then forwards the clicked item's
            // band-group flag and band ID to the panel.
            var count = m_StationItems.Length;
            var stationIDs = new int[count];
            for (var i = 0; i < count; i++) stationIDs[i] = m_StationItems[i].StationID; //已连接基站的编号
            m_ModifyStationPanel.Initialize(enableStationBandGroup, stationIDs, StationNumber, stationBandID);
        }

        private void UpdateStationPostion()
        {
            var postions = StationModule.StationPostions;
            // Nothing is applied until StationModule has positions.
            if (postions == null) return;
            for (var i = 0; i < m_StationItems.Length; i++)
            {
                // Items beyond the positions array keep their last position, and positions beyond
                // the item count are ignored.
                if (postions.Length <= i) continue;
                m_StationItems[i].UpdatePosition(postions[i]);
            }
        }
    }
}

/*
 * Unity UI form that switches between five mutually exclusive adjustment panels (flight, light,
 * plane id, dance, firmware upgrade) and keeps a grid of per-drone formation items in step with
 * DroneManager.UdpPlaneDict. OnInit wires the buttons, and OnOpen takes ProcedureMain from
 * userData, prepares the firmware panel and selects the flight tab. Each frame OnUpdate refreshes
 * the grid layout, syncs and flags the formation items, then forwards to whichever panel is
 * active. Every tab except flight, and the return button, is refused with a dialog while a linked
 * plane is flying. OnClose shuts down all panels and every formation item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class AdjustForm : UGuiForm
    {
        /// <summary>
        /// Set from userData in OnOpen and may be null (a warning is logged); it is handed to the
        /// flight panel and supplies the current dance step info in ShowOrHideFormationItems.
        /// </summary>
        private ProcedureMain m_ProcedureMain;

        [SerializeField] private Button m_ReturnButton = null;

        /// <summary>
        /// Shared tab backgrounds: the selected tab shows m_SelectAdjustSprite and every other tab
        /// shows m_DefaultAdjustSprite, while each tab's icon uses its own on/off pair.
        /// </summary>
        [Header("试飞、灯光测试按钮等选中和默认图标")]
        [SerializeField] private Sprite m_DefaultAdjustSprite = null;
        [SerializeField] private Sprite m_SelectAdjustSprite = null;

        [Header("试飞")]
        [SerializeField] private Button m_AdjustFlightButton = null;
        [SerializeField] private Image m_AdjustFlightBg = null;
        [SerializeField] private Image m_AdjustFlightIcon = null;
        [SerializeField] private Sprite m_FlightOnSprite = null;
        [SerializeField] private Sprite m_FlightOffSprite = null;

        [Header("灯光测试")]
        [SerializeField] private Button m_AdjustLightButton = null;
        [SerializeField] private Image m_AdjustLightBg = null;
        [SerializeField] private Image m_AdjustLightIcon = null;
        [SerializeField] private Sprite m_LightOnSprite = null;
        [SerializeField] private Sprite m_LightOffSprite = null;

        [Header("自动编号")]
        [SerializeField] private Button m_AdjustPlaneIdButton = null;
        [SerializeField] private Image m_AdjustPlaneIdBg = null;
        [SerializeField] private Image m_AdjustPlaneIdIcon = null;
        [SerializeField] private Sprite m_IdOnSprite = null;
        [SerializeField] private Sprite m_IdOffSprite = null;
        
        [Header("舞步设置")]
        [SerializeField] private Button m_AdjustDanceButton = null;
        [SerializeField] private Image m_AdjustDanceBg = null;
        [SerializeField] private Image m_AdjustDanceIcon = null;
        [SerializeField] private Sprite m_DanceOnSprite = null;
        [SerializeField] private Sprite m_DanceOffSprite = null;
        
        [Header("固件升级")]
        [SerializeField] private Button m_AdjustUpgradeButton = null;
        [SerializeField] private Image m_AdjustUpgradeBg = null;
        [SerializeField] private Image m_AdjustUpgradeIcon = null;
        [SerializeField] private Sprite m_UpgradeOnSprite = null;
        [SerializeField] private Sprite m_UpgradeOffSprite = null;
        
        [Header("飞机信息列表")]
        [SerializeField] private AdjustFlightPanel m_AdjustFlightPanel = null;
        [SerializeField] private AdjustLightPanel m_AdjustLightPanel = null;
        [SerializeField] private AdjustPlaneIdPanel m_AdjustPlaneIdPanel = null;
        [SerializeField] private AdjustDancePanel m_AdjustDancePanel = null;
        [SerializeField] private AdjustUpgradePanel m_AdjustUpgradePanel = null;

        [Header("编队飞行设备信息")]
        [SerializeField] private RectTransform m_FormationItemsRectTransform = null;
        [SerializeField] private RectTransform m_FormationItemsParent = null;
        [SerializeField] private FormationItem m_FormationItemPrefab = null;
        /// <summary>
        /// Re-read from the parent's children, inactive ones included, so it acts as a pool: items
        /// are reused or deactivated but never destroyed here.
        /// </summary>
        private FormationItem[] m_FormationItems;

        /// <summary>
        /// Counter passed by reference to RefreshGridLayoutGroup every frame and reset to 0 on each
        /// open.
        /// </summary>
        private int m_UpdateTimes;

        private DroneManager DroneManager
        {
            get { return GameEntry.DroneMgr; }
        }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Listeners are added once in OnInit rather than in OnOpen, so reopening the form does
            // not register duplicate handlers.
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_AdjustFlightButton.onClick.AddListener(OnAdjustFlightButtonClickEvent);
            m_AdjustLightButton.onClick.AddListener(OnAdjustLightButtonClickEvent);
            m_AdjustPlaneIdButton.onClick.AddListener(OnAdjustIdButtonClickEvent);
            m_AdjustDanceButton.onClick.AddListener(OnAdjustDanceButtonClickEvent);
            m_AdjustUpgradeButton.onClick.AddListener(OnAdjustUpgradeButtonClickEvent);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_ProcedureMain = userData as ProcedureMain;
            if (m_ProcedureMain == null)
            {
                Log.Warning("ProcedureMain is invalid when open AdjustForm.");
            }
            // Paired with ShutdownFirmwarePanel in OnClose; it runs before the tab selection
            // below.
            m_AdjustUpgradePanel.InitFirmwarePanel(this);
            // Opening lands on the flight tab, which skips the flying check, so the form opens
            // even while planes are in flight.
            OnAdjustFlightButtonClickEvent();
            m_UpdateTimes = 0;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // The grid is refreshed and the items synced before the panels update, so the flight
            // and light panels receive the current item array.
            RefreshGridLayoutGroup(m_FormationItemsParent, ref m_UpdateTimes);
            ShowOrHideFormationItems();

            // Only an active panel gets a per-frame update; the dance panel has none here.
            if (m_AdjustFlightPanel.gameObject.activeSelf)
            {
                m_AdjustFlightPanel.OnUpdate(m_FormationItems);
            }

            if (m_AdjustLightPanel.gameObject.activeSelf)
            {
                m_AdjustLightPanel.OnUpdate(m_FormationItems);
            }

            if (m_AdjustPlaneIdPanel.gameObject.activeSelf)
            {
                m_AdjustPlaneIdPanel.OnUpdate();
            }

            if (m_AdjustUpgradePanel.gameObject.activeSelf)
            {
                m_AdjustUpgradePanel.OnUpdate();
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // Every panel is shut down whether or not it is currently active.
            m_AdjustUpgradePanel.ShutdownFirmwarePanel();
            m_AdjustFlightPanel.Shutdown();
            m_AdjustLightPanel.Shutdown();
            m_AdjustPlaneIdPanel.Shutdown();
            m_AdjustDancePanel.Shutdown();
            m_AdjustUpgradePanel.Shutdown();

            // m_FormationItems stays null until the first update or grid sync, so it is
            // null-checked here.
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                m_FormationItems[i].Shutdown();
            }
        }


        /// <summary>
        /// 返回
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            // Closing is refused while a linked plane is flying; the dialog opened by the check is
            // the only feedback.
            if (CheckExistFlyingLinkedPlanes()) return;

            Close(true);
        }

        /// <summary>
        /// 检查是否有连飞的飞机
        /// </summary>
        /// <returns></returns>
        private bool CheckExistFlyingLinkedPlanes()
        {
            // When PilotInFlight(true) reports a flight, a single-button dialog (Mode 1) built
            // from localization keys is opened and true is returned so callers abort the action.
            bool result = GameEntry.DroneMgr.PilotInFlight(true);
            if (result)
            {
                DialogParams dialogParams = new DialogParams
                {
                    Mode = 1,
                    Title = GameEntry.Localization.GetString("20015"),
                    Message = GameEntry.Localization.GetString("90025"),
                    ConfirmText = GameEntry.Localization.GetString("20052")
                };
                GameEntry.UI.OpenDialog(dialogParams);
            }

            return result;
        }


        /// <summary>
        /// 飞行调校
        /// </summary>
        private void OnAdjustFlightButtonClickEvent()
        {
            // Unlike the other tabs there is no flying check, so flight adjustment stays reachable
            // during flight. The target panel is activated first and others are deactivated and
            // shut down only if active, so inactive panels are not shut down again.
            m_FormationItemsRectTransform.gameObject.SetActive(true);

            if (!m_AdjustFlightPanel.gameObject.activeSelf)
            {
                m_AdjustFlightPanel.gameObject.SetActive(true);
            }

            // Initialized runs on every click, even when the panel was already active.
            m_AdjustFlightPanel.Initialized(m_ProcedureMain);

            if (m_AdjustLightPanel.gameObject.activeSelf)
            {
                m_AdjustLightPanel.gameObject.SetActive(false);
                m_AdjustLightPanel.Shutdown();
            }

            if (m_AdjustPlaneIdPanel.gameObject.activeSelf)
            {
                m_AdjustPlaneIdPanel.gameObject.SetActive(false);
                m_AdjustPlaneIdPanel.Shutdown();
            }

            if (m_AdjustDancePanel.gameObject.activeSelf)
            {
                m_AdjustDancePanel.gameObject.SetActive(false);
                m_AdjustDancePanel.Shutdown();
            }

            if (m_AdjustUpgradePanel.gameObject.activeSelf)
            {
                m_AdjustUpgradePanel.gameObject.SetActive(false);
                m_AdjustUpgradePanel.Shutdown();
            }

            UpdateButtonBackgroundAndIcon(m_AdjustFlightButton);
        }

        /// <summary>
        /// 灯光调校
        /// </summary>
        private void OnAdjustLightButtonClickEvent()
        {
            if (CheckExistFlyingLinkedPlanes()) return;

            // The light tab shares the formation grid with the flight tab.
            m_FormationItemsRectTransform.gameObject.SetActive(true);

            if (m_AdjustFlightPanel.gameObject.activeSelf)
            {
                m_AdjustFlightPanel.gameObject.SetActive(false);
                m_AdjustFlightPanel.Shutdown();
            }

            if (!m_AdjustLightPanel.gameObject.activeSelf)
            {
                m_AdjustLightPanel.gameObject.SetActive(true);
            }

            m_AdjustLightPanel.Initialized();

            if (m_AdjustPlaneIdPanel.gameObject.activeSelf)
            {
                m_AdjustPlaneIdPanel.gameObject.SetActive(false);
                m_AdjustPlaneIdPanel.Shutdown();
            }

            if (m_AdjustDancePanel.gameObject.activeSelf)
            {
                m_AdjustDancePanel.gameObject.SetActive(false);
                m_AdjustDancePanel.Shutdown();
            }

            if (m_AdjustUpgradePanel.gameObject.activeSelf)
            {
                m_AdjustUpgradePanel.gameObject.SetActive(false);
                m_AdjustUpgradePanel.Shutdown();
            }

            UpdateButtonBackgroundAndIcon(m_AdjustLightButton);
        }

        /// <summary>
        /// 自动编号
        /// </summary>
        private void OnAdjustIdButtonClickEvent()
        {
            if (CheckExistFlyingLinkedPlanes()) return;

            // The grid is only hidden; OnUpdate still syncs the formation items each frame.
            m_FormationItemsRectTransform.gameObject.SetActive(false);

            if (m_AdjustFlightPanel.gameObject.activeSelf)
            {
                m_AdjustFlightPanel.gameObject.SetActive(false);
                m_AdjustFlightPanel.Shutdown();
            }

            if (m_AdjustLightPanel.gameObject.activeSelf)
            {
                m_AdjustLightPanel.gameObject.SetActive(false);
                m_AdjustLightPanel.Shutdown();
            }

            if (!m_AdjustPlaneIdPanel.gameObject.activeSelf)
            {
                m_AdjustPlaneIdPanel.gameObject.SetActive(true);
            }

            m_AdjustPlaneIdPanel.Initialized();

            if (m_AdjustDancePanel.gameObject.activeSelf)
            {
                m_AdjustDancePanel.gameObject.SetActive(false);
                m_AdjustDancePanel.Shutdown();
            }

            if (m_AdjustUpgradePanel.gameObject.activeSelf)
            {
                m_AdjustUpgradePanel.gameObject.SetActive(false);
                m_AdjustUpgradePanel.Shutdown();
            }

            UpdateButtonBackgroundAndIcon(m_AdjustPlaneIdButton);
        }

        /// <summary>
        /// 舞步设置
        /// </summary>
        private void OnAdjustDanceButtonClickEvent()
        {
            if (CheckExistFlyingLinkedPlanes()) return;
            
            // Dance settings hides the grid and is the only panel without a per-frame update from
            // OnUpdate.
            m_FormationItemsRectTransform.gameObject.SetActive(false);
            
            if (m_AdjustFlightPanel.gameObject.activeSelf)
            {
                m_AdjustFlightPanel.gameObject.SetActive(false);
                m_AdjustFlightPanel.Shutdown();
            }
            
            if (m_AdjustLightPanel.gameObject.activeSelf)
            {
                m_AdjustLightPanel.gameObject.SetActive(false);
                m_AdjustLightPanel.Shutdown();
            }
            
            if (m_AdjustPlaneIdPanel.gameObject.activeSelf)
            {
                m_AdjustPlaneIdPanel.gameObject.SetActive(false);
                m_AdjustPlaneIdPanel.Shutdown();
            }
            
            if (!m_AdjustDancePanel.gameObject.activeSelf)
            {
                m_AdjustDancePanel.gameObject.SetActive(true);
            }
            
            m_AdjustDancePanel.Initialized();
            if (m_AdjustUpgradePanel.gameObject.activeSelf)
            {
                m_AdjustUpgradePanel.gameObject.SetActive(false);
                m_AdjustUpgradePanel.Shutdown();
            }
            
            UpdateButtonBackgroundAndIcon(m_AdjustDanceButton);
        }

        /// <summary>
        /// 固件升级
        /// </summary>
        private void OnAdjustUpgradeButtonClickEvent()
        {
            if (CheckExistFlyingLinkedPlanes()) return;
            
            // Firmware upgrade hides the grid; its panel is updated each frame in OnUpdate while
            // active.
            m_FormationItemsRectTransform.gameObject.SetActive(false);
            
            if (m_AdjustFlightPanel.gameObject.activeSelf)
            {
                m_AdjustFlightPanel.gameObject.SetActive(false);
                m_AdjustFlightPanel.Shutdown();
            }
            
            if (m_AdjustLightPanel.gameObject.activeSelf)
            {
                m_AdjustLightPanel.gameObject.SetActive(false);
                m_AdjustLightPanel.Shutdown();
            }
            
            if (m_AdjustPlaneIdPanel.gameObject.activeSelf)
            {
                m_AdjustPlaneIdPanel.gameObject.SetActive(false);
                m_AdjustPlaneIdPanel.Shutdown();
            }
            
            if (m_AdjustDancePanel.gameObject.activeSelf)
            {
                m_AdjustDancePanel.gameObject.SetActive(false);
                m_AdjustDancePanel.Shutdown();
            }
            
            if (!m_AdjustUpgradePanel.gameObject.activeSelf)
            {
                m_AdjustUpgradePanel.gameObject.SetActive(true);
            }
            
            m_AdjustUpgradePanel.Initialized();
            
            UpdateButtonBackgroundAndIcon(m_AdjustUpgradeButton);
        }

        /// <summary>
        /// 刷新按钮背景和图标
        /// </summary>
        /// <param name="clickedButton"></param>
        private void UpdateButtonBackgroundAndIcon(Button clickedButton)
        {
            // For UnityEngine.Object, GetHashCode returns the instance ID, so comparing hash codes
            // here identifies the clicked button.
            int buttonId = clickedButton.GetHashCode();

            int flightButtonId = m_AdjustFlightButton.GetHashCode();
            bool flightButtonSelected = buttonId == flightButtonId;

            // All five tabs are refreshed, so exactly one shows as selected; a button that is none
            // of the five would leave all of them deselected.
            RefreshButtonBackgroundAndIcon(
                flightButtonSelected,
                m_AdjustFlightBg,
                m_AdjustFlightIcon,
                m_FlightOnSprite,
                m_FlightOffSprite
            );

            int lightButtonId = m_AdjustLightButton.GetHashCode();
            bool lightButtonSelected = buttonId == lightButtonId;

            RefreshButtonBackgroundAndIcon(
                lightButtonSelected,
                m_AdjustLightBg,
                m_AdjustLightIcon,
                m_LightOnSprite,
                m_LightOffSprite
            );


            int planeIdButtonId = m_AdjustPlaneIdButton.GetHashCode();
            bool planeIdButtonSelected = buttonId == planeIdButtonId;

            RefreshButtonBackgroundAndIcon(
                planeIdButtonSelected,
                m_AdjustPlaneIdBg,
                m_AdjustPlaneIdIcon,
                m_IdOnSprite,
                m_IdOffSprite
            );
            
            
            int danceButtonId = m_AdjustDanceButton.GetHashCode();
            bool danceButtonSelected = buttonId == danceButtonId;

            RefreshButtonBackgroundAndIcon(
                danceButtonSelected,
                m_AdjustDanceBg,
                m_AdjustDanceIcon,
                m_DanceOnSprite,
                m_DanceOffSprite
            );

            
            
            int upgradeButtonId = m_AdjustUpgradeButton.GetHashCode();
            bool upgradeButtonSelected = buttonId == upgradeButtonId;

            RefreshButtonBackgroundAndIcon(
                upgradeButtonSelected,
                m_AdjustUpgradeBg,
                m_AdjustUpgradeIcon,
                m_UpgradeOnSprite,
                m_UpgradeOffSprite
            );
        }

        /// <summary>
        /// 刷新按钮背景和图标
        /// </summary>
        /// <param name="selected"></param>
        /// <param name="buttonBg"></param>
        /// <param name="buttonIcon"></param>
        /// <param name="onSprite"></param>
        /// <param name="offSprite"></param>
        private void RefreshButtonBackgroundAndIcon(bool selected, Image buttonBg, Image buttonIcon, Sprite onSprite, Sprite offSprite)
        {
            if (selected)
            {
                // overrideSprite is used, so the Image's assigned sprite stays underneath and is
                // not replaced.
                buttonBg.overrideSprite = m_SelectAdjustSprite;
                buttonIcon.overrideSprite = onSprite;
            }
            else
            {
                buttonBg.overrideSprite = m_DefaultAdjustSprite;
                buttonIcon.overrideSprite = offSprite;
            }
        }

        /// <summary>
        /// 显示或隐藏编队的飞机
        /// </summary>
        /// <param name="minFormationsItemsLength">最小显示8个，之后可以滑动</param>
        private void ShowOrHideFormationItems(int minFormationsItemsLength = 8)
        {
            // If the parent is missing, m_FormationItems keeps its value from the previous frame.
            if (m_FormationItemsParent)
            {
                m_FormationItems = m_FormationItemsParent.GetComponentsInChildren<FormationItem>(true);
            }

            // The target slot count is at least the minimum: 3 drones gives 8 slots (5 blank), 12
            // drones gives 12.
            int udpPlaneDictCount = Mathf.Clamp(DroneManager.UdpPlaneDict.Count, minFormationsItemsLength, int.MaxValue);
            LinkedPlane[] linkedPlanes = null;
            // Planes are sorted by PlaneID so slot i holds the i-th lowest id; with no planes
            // linkedPlanes stays null and every slot gets a null device.
            if (DroneManager.UdpPlaneDict.Count > 0)
            {
                List<LinkedPlane> sortedPlanes = new List<LinkedPlane>(DroneManager.UdpPlaneDict.Values);
                sortedPlanes.Sort((a, b) => a.PlaneID.CompareTo(b.PlaneID));
                linkedPlanes = sortedPlanes.ToArray();
            }

            int length = m_FormationItems == null ? 0 : m_FormationItems.Length;
            // Grow or reuse when there are not more items than needed, otherwise trim: 5 items for
            // 8 slots grows, 10 items for 8 slots hides 2, and 8 for 8 just reinitializes all.
            if (length <= udpPlaneDictCount)
            {
                ShowFormationItems(length, udpPlaneDictCount, linkedPlanes);
            }
            else
            {
                HideFormationItems(length, udpPlaneDictCount, linkedPlanes);
            }

            // No items means nothing to flag.
            if (m_FormationItems == null || m_FormationItems.Length == 0)
            {
                return;
            }

            List<ushort> permanentIds; ushort in_SystemVersionMax; ushort in_FirmwareVersionMax; string in_DanceFileIDMax;
            // Reference values for comparison: an item counts as normal only when its versions and
            // dance file equal these, and plane ids in permanentIds are never flagged as light-up
            // normal.
            DroneManager.GetMaxSameValue(out permanentIds, out in_SystemVersionMax, out in_FirmwareVersionMax, out in_DanceFileIDMax);
            
            DanceStepInfo curDanceStepInfo = m_ProcedureMain != null ? m_ProcedureMain.DanceStepInfo : default(DanceStepInfo);
            // A non-empty fileId from the procedure's current dance step replaces the reference
            // dance file id.
            in_DanceFileIDMax = string.IsNullOrEmpty(curDanceStepInfo.fileId)? in_DanceFileIDMax: curDanceStepInfo.fileId;
            
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                // Hidden spare items are skipped.
                if (!m_FormationItems[i].gameObject.activeSelf) continue;

                ushort planeId = m_FormationItems[i].PlaneID;
                ushort systemVersion = m_FormationItems[i].SystemVersion;
                ushort firmwareVersion = m_FormationItems[i].FirmwareVersion;
                string danceFileID = m_FormationItems[i].DanceFileID;

                bool versionNormal = systemVersion == in_SystemVersionMax && firmwareVersion == in_FirmwareVersionMax;
                bool danceFileNormal = danceFileID == in_DanceFileIDMax;
                // Example: an item whose versions and dance file match but whose id is in
                // permanentIds gets lightUpNormal false with versionNormal and danceFileNormal
                // true.
                bool lightUpNormal = !permanentIds.Contains(planeId) && versionNormal && danceFileNormal;
                m_FormationItems[i].OnUpdate(lightUpNormal, versionNormal, danceFileNormal);
            }
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="length"></param>
        /// <param name="udpPlaneDictCount"></param>
        /// <param name="linkedPlanes"></param>
        private void ShowFormationItems(int length, int udpPlaneDictCount, LinkedPlane[] linkedPlanes)
        {
            int planesLength = linkedPlanes == null ? 0 : linkedPlanes.Length;
            // Example with 5 items, 8 slots and 3 planes: items 0-4 are reactivated (0-2 with
            // devices, 3-4 with null), then 3 new items are created for slots 5-7 with null
            // devices.
            for (int i = 0; i < udpPlaneDictCount; i++)
            {
                NetDevice planeDevice = i >= planesLength ? null : linkedPlanes[i].NetDevice;
                if (i < length)
                {
                    m_FormationItems[i].gameObject.SetActive(true);
                    m_FormationItems[i].Initialize(planeDevice, false);
                }
                else
                {
                    // New items are parented under the grid but are not in m_FormationItems until
                    // the array is re-read below.
                    FormationItem formationItem = Instantiate(m_FormationItemPrefab, m_FormationItemsParent);
                    formationItem.Initialize(planeDevice, false);
                }
            }

            if (m_FormationItemsParent)
            {
                // Re-reading picks up the newly instantiated items for the flagging pass in
                // ShowOrHideFormationItems.
                m_FormationItems = m_FormationItemsParent.GetComponentsInChildren<FormationItem>(true);
            }
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        /// <param name="length"></param>
        /// <param name="udpPlaneDictCount"></param>
        /// <param name="linkedPlanes"></param>
        private void HideFormationItems(int length, int udpPlaneDictCount, LinkedPlane[] linkedPlanes)
        {
            int planesLength = linkedPlanes == null ? 0 : linkedPlanes.Length;
            // Example with 10 items and 8 slots: items 0-7 are reinitialized and 8-9 are
            // deactivated and shut down but kept for reuse.
            for (int i = 0; i < length; i++)
            {
                if (i >= udpPlaneDictCount)
                {
                    m_FormationItems[i].gameObject.SetActive(false);
                    m_FormationItems[i].Shutdown();
                }
                else
                {
                    // As in ShowFormationItems, slots past the number of planes get a null device.
                    NetDevice planeDevice = i >= planesLength ? null : linkedPlanes[i].NetDevice;
                    m_FormationItems[i].gameObject.SetActive(true);
                    m_FormationItems[i].Initialize(planeDevice, false);
                }
            }
        }
    }
}

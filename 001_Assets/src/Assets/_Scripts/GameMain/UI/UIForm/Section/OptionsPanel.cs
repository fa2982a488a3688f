/*
 * Lets the user pick a special motion for the linked plane and confirm it after reading an
 * introduction. Each motion button stores a command type and a minimum battery, and some buttons
 * also build a formation command from LinkedPlaneId. The button then opens the introduction
 * sub-panel with a title, icon, description and warning. ShowOrHideIntroducePanel is the only
 * place that writes m_MavlinkCommandType, so confirm acts on the last type passed to it. Confirm
 * raises ConfirmButtonClickEvent, then either sends the stored formation command over
 * LinkedPlane.TCP_SendML or raises SpecialMotionsEvent, and finally hides both panels.
 */
using MAVLink;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 特殊动作Panel
    /// </summary>
    public class OptionsPanel : MonoBehaviour
    {
        #region 委托事件
        
        public delegate void ConfirmButtonClickDelegate(MavlinkCommandType type);

        /// <summary>
        /// Raised on every confirm, before the command is dispatched, whatever the command type.
        /// </summary>
        public event ConfirmButtonClickDelegate ConfirmButtonClickEvent;

        public delegate void SpecialMotionsDelegate(MavlinkCommandType type);

        /// <summary>
        /// Raised only for LineWalking, TrackingTarget, Calibration and Flip; FormationCommand is
        /// sent straight to the plane instead.
        /// </summary>
        public event SpecialMotionsDelegate SpecialMotionsEvent;
        #endregion

        #region 按钮定义

        [SerializeField] private Button m_BackgroundButton = null;

        [SerializeField] private Button m_TrackingButton = null;

        [SerializeField] private Button m_VerticalCircleButton = null;

        [SerializeField] private Button m_BounceButton = null;

        [SerializeField] private Button m_SwitchLineButton = null;

        [SerializeField] private Button m_RotateAroundButton = null;

        [SerializeField] private Button m_RotateSelfButton = null;

        [SerializeField] private Button m_CurveFlightButton = null;

        [SerializeField] private Button m_FlipButton = null;

        [SerializeField] private Button m_ReturnButton = null;

        #endregion

        #region 指令

        /// <summary>
        /// The formation command built by the last motion button, sent only when the confirmed type
        /// is FormationCommand. The switch-line and flip buttons leave it unchanged; tracking
        /// replaces it with a default value.
        /// </summary>
        private mavlink_formation_cmd_t mavlink_formation_cmd_t;

        private MavlinkCommandType m_MavlinkCommandType;

        #endregion

        #region 介绍界面
        [Space(5)]
        [SerializeField] private GameObject m_IntroducePanel = null;
        
        [SerializeField] private Button m_CloseIntroducePanelButton = null;

        [SerializeField] private Text m_TitleText = null;

        [Space(5)]
        [SerializeField] private Image m_IntroduceIcon = null;

        [SerializeField] private Sprite m_TrackSprite = null;

        [SerializeField] private Sprite m_RotateSprite = null;
        [SerializeField] private Sprite m_BounceSprite = null;
        [SerializeField] private Sprite m_FlipSprite = null;
        [SerializeField] private Sprite m_VerticalSprite = null;
        [SerializeField] private Sprite m_360DegreeSprite = null;
        [SerializeField] private Sprite m_CurveSprite = null;
        [SerializeField] private Sprite m_LineSprite = null;

        [Space(5)]
        [SerializeField] private Text m_DescriptionText = null;

        [SerializeField] private Text m_WarningText = null;

        [SerializeField] private Button m_IntroducePanelCancelButton = null;

        [SerializeField] private Button m_IntroducePanelConfirmButton = null;

        /// <summary>
        /// Set per motion: 30 for bounce and flip, 1 for the others. Initialize and Shutdown set it
        /// to 0.
        /// </summary>
        byte m_MinBattery = 1; //最低电量
        #endregion

        LinkedPlane LinkedPlane { get => GameEntry.DroneMgr.LinkedPlane; }//这个界面将被弃用，暂时用LinkedPlane代替为单架飞机控制
        /// <summary>
        /// Falls back to 0 when no plane is linked, so commands built at that moment carry id 0.
        /// </summary>
        ushort LinkedPlaneId { get => LinkedPlane == null ? (ushort)0 : LinkedPlane.PlaneID; }//这个界面将被弃用，暂时用LinkedPlane代替为单架飞机控制

        private void Awake()
        {
            ButtonsAddListener();
        }

        /// <summary>
        /// Resets the type to FormationCommand and hides the introduction sub-panel.
        /// </summary>
        public void Initialize()
        {
            m_MavlinkCommandType = MavlinkCommandType.FormationCommand;
            m_MinBattery = 0;
            ShowOrHideIntroducePanel(false, null, null, null, m_MinBattery,
                m_MavlinkCommandType);
        }

        public void Shutdown()
        {
            m_MinBattery = 0;
        }

        /// <summary>
        /// Each button's listeners are removed before one is added, so calling this again does not
        /// stack handlers. The background button and the return button both close the panel.
        /// </summary>
        private void ButtonsAddListener()
        {
            m_BackgroundButton.onClick.RemoveAllListeners();
            m_BackgroundButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_TrackingButton.onClick.RemoveAllListeners();
            m_TrackingButton.onClick.AddListener(OnTrackingButtonClickEvent);

            m_VerticalCircleButton.onClick.RemoveAllListeners();
            m_VerticalCircleButton.onClick.AddListener(OnVerticalCircleButtonClickEvent);

            m_BounceButton.onClick.RemoveAllListeners();
            m_BounceButton.onClick.AddListener(OnBounceButtonClickEvent);

            m_SwitchLineButton.onClick.RemoveAllListeners();
            m_SwitchLineButton.onClick.AddListener(OnSwitchLineButtonClickEvent);

            m_RotateAroundButton.onClick.RemoveAllListeners();
            m_RotateAroundButton.onClick.AddListener(OnRotateAroundButtonClickEvent);

            m_RotateSelfButton.onClick.RemoveAllListeners();
            m_RotateSelfButton.onClick.AddListener(OnRotateSelfButtonClickEvent);

            m_CurveFlightButton.onClick.RemoveAllListeners();
            m_CurveFlightButton.onClick.AddListener(OnCurveFlightButtonClickEvent);

            m_FlipButton.onClick.RemoveAllListeners();
            m_FlipButton.onClick.AddListener(OnFlipButtonClickEvent);

            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            m_CloseIntroducePanelButton.onClick.RemoveAllListeners();
            m_CloseIntroducePanelButton.onClick.AddListener(OnCloseIntroducePanelButtonClickEvent);
            m_IntroducePanelCancelButton.onClick.RemoveAllListeners();
            m_IntroducePanelCancelButton.onClick.AddListener(OnIntroducePanelCancelButtonClickEvent);
            m_IntroducePanelConfirmButton.onClick.RemoveAllListeners();
            m_IntroducePanelConfirmButton.onClick.AddListener(OnIntroducePanelConfirmButtonClickEvent);
        }

        private void OnTrackingButtonClickEvent()
        {
            // Only a default command is stored here; confirm raises SpecialMotionsEvent with
            // TrackingTarget rather than sending this value.
            mavlink_formation_cmd_t = new mavlink_formation_cmd_t();
            var title = GameEntry.Localization.GetString("50001");
            var description = GameEntry.Localization.GetString("50011");
            m_MinBattery = 1; // 1%电量
            ShowOrHideIntroducePanel(true, title, m_TrackSprite, description, m_MinBattery, MavlinkCommandType.TrackingTarget);
        }

        private void OnVerticalCircleButtonClickEvent()
        {
            // LinkedPlaneId is read at click time and stored in the command. If the linked plane
            // changes before confirm, the stored command keeps the old id, but it is sent through
            // the plane that is linked at confirm.
            mavlink_formation_cmd_t = CommunicationMgr.MavLink.GetFormationCmd_Vertical_Circle((sbyte)75, FormationCmdMode.Flight,
                LinkedPlaneId, LinkedPlaneId, 0, 0);
            var title = GameEntry.Localization.GetString("50002");
            var description = GameEntry.Localization.GetString("50012");
            m_MinBattery = 1; // 1%电量
            ShowOrHideIntroducePanel(true, title, m_VerticalSprite, description, m_MinBattery, MavlinkCommandType.FormationCommand);
        }

        private void OnBounceButtonClickEvent()
        {
            mavlink_formation_cmd_t = CommunicationMgr.MavLink.GetFormationCmd_Bounce((sbyte)3, (byte)30, FormationCmdMode.Flight,
                LinkedPlaneId, LinkedPlaneId, 0, 0);
            var title = GameEntry.Localization.GetString("50003");
            var description = GameEntry.Localization.GetString("50013");
            m_MinBattery = 30; // 30%电量
            ShowOrHideIntroducePanel(true, title, m_BounceSprite, description, m_MinBattery, MavlinkCommandType.FormationCommand);
        }

        /// <summary>
        /// No formation command is built for this motion; confirm raises SpecialMotionsEvent with
        /// LineWalking, and the warning text gets an extra line.
        /// </summary>
        private void OnSwitchLineButtonClickEvent()
        {
            var title = GameEntry.Localization.GetString("50004");
            var description = GameEntry.Localization.GetString("50014");
            m_MinBattery = 1; // 1%电量
            ShowOrHideIntroducePanel(true, title, m_LineSprite, description, m_MinBattery, MavlinkCommandType.LineWalking);
        }

        private void OnRotateAroundButtonClickEvent()
        {
            // Same pattern as the vertical circle: the command is built with the current plane id
            // and confirmed as FormationCommand.
            mavlink_formation_cmd_t = CommunicationMgr.MavLink.GetFormationCmd_Circle(-150, FormationCmdMode.Flight,
                LinkedPlaneId, LinkedPlaneId, 0, 0);
            var title = GameEntry.Localization.GetString("50005");
            var description = GameEntry.Localization.GetString("50015");
            m_MinBattery = 1; // 1%电量
            ShowOrHideIntroducePanel(true, title, m_RotateSprite, description, m_MinBattery, MavlinkCommandType.FormationCommand);
        }

        private void OnRotateSelfButtonClickEvent()
        {
            mavlink_formation_cmd_t = CommunicationMgr.MavLink.GetFormationCmd_Yaw_Turn((sbyte)(-1), FormationCmdMode.Flight,
                LinkedPlaneId, LinkedPlaneId, 0, 0);
            var title = GameEntry.Localization.GetString("50006");
            var description = GameEntry.Localization.GetString("50016");
            m_MinBattery = 1; // 1%
            ShowOrHideIntroducePanel(true, title, m_360DegreeSprite, description, m_MinBattery, MavlinkCommandType.FormationCommand);
        }

        private void OnCurveFlightButtonClickEvent()
        {
            mavlink_formation_cmd_t = CommunicationMgr.MavLink.GetFormationCmd_Curve_Flight(-30, 0, FormationCmdMode.Flight,
                120, 90, 0, LinkedPlaneId, LinkedPlaneId, 0, 0);
            var title = GameEntry.Localization.GetString("50008");
            var description = GameEntry.Localization.GetString("50018");
            m_MinBattery = 1; // 1%电量
            ShowOrHideIntroducePanel(true, title, m_CurveSprite, description, m_MinBattery, MavlinkCommandType.FormationCommand);
        }

        /// <summary>
        /// No formation command is built; confirm raises SpecialMotionsEvent with Flip.
        /// </summary>
        private void OnFlipButtonClickEvent()
        {
            var title = GameEntry.Localization.GetString("50009");
            var description = GameEntry.Localization.GetString("50019");
            m_MinBattery = 30; // 30%电量
            ShowOrHideIntroducePanel(true, title, m_FlipSprite, description, m_MinBattery, MavlinkCommandType.Flip);
        }

        /// <summary>
        /// Hides the whole panel without clearing the pending command or type.
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            gameObject.SetActive(false);
        }

        private void OnCloseIntroducePanelButtonClickEvent()
        {
            // Passing the current type keeps it unchanged while the introduction is hidden.
            ShowOrHideIntroducePanel(false, null, null, null, 0, m_MavlinkCommandType);
        }

        private void OnIntroducePanelCancelButtonClickEvent()
        {
            ShowOrHideIntroducePanel(false, null, null, null, 0, m_MavlinkCommandType);
        }

        /// <summary>
        /// The order is: notify listeners, dispatch by type, hide the introduction, hide the panel.
        /// For FormationCommand with no linked plane, the null-conditional call sends nothing and
        /// the panel still closes.
        /// </summary>
        private void OnIntroducePanelConfirmButtonClickEvent()
        {
            // 发送特殊动作队列
            ConfirmButtonClickEvent?.Invoke(m_MavlinkCommandType);

            switch (m_MavlinkCommandType)
            {
                case MavlinkCommandType.FormationCommand:
                    LinkedPlane?.TCP_SendML(mavlink_formation_cmd_t, true);
                    break;
                case MavlinkCommandType.LineWalking:
                    SpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    break;
                case MavlinkCommandType.TrackingTarget:
                    SpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    break;
                // No button in this panel sets Calibration; it is reached only if the stored type
                // was Calibration.
                case MavlinkCommandType.Calibration:
                    SpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    break;
                case MavlinkCommandType.Flip:
                    SpecialMotionsEvent?.Invoke(m_MavlinkCommandType);
                    break;
            }

            ShowOrHideIntroducePanel(false, null, null, null, 0, m_MavlinkCommandType);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hiding passes nulls, which clears the title, icon and description. The warning text and
        /// the stored type are overwritten on every call, whether showing or hiding.
        /// </summary>
        private void ShowOrHideIntroducePanel(bool active, string title, Sprite introduceSprite,
            string description, byte minBattery, MavlinkCommandType commandType)
        {
            m_IntroducePanel.SetActive(active);

            m_TitleText.text = title;
            m_IntroduceIcon.overrideSprite = introduceSprite;
            m_DescriptionText.text = description;
            m_MavlinkCommandType = commandType; //记录操作类型

            // These limits are only formatted into the warning string.
            float tmpHeight = 0.5f; //最低50CM
            float tmpmaxHeight = 3.0f; //最高3米
            var warningMinBattery = string.Format(GameEntry.Localization.GetString("50010"), tmpHeight, tmpmaxHeight);

            var warningFormations = GameEntry.Localization.GetString("50028");
            // Only LineWalking appends the second warning, on a new line after the first.
            m_WarningText.text = commandType == MavlinkCommandType.LineWalking ? warningMinBattery + "\n" + warningFormations
                : warningMinBattery;
        }
    }
}

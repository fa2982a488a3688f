/*
 * A Unity UI form for the currently linked drone that calibrates it, clears its calibration, takes
 * it off and lands it. Every frame, OnUpdate reads the drone manager's status text id and the
 * plane's DroneStatus, and these set the m_Calibrating and m_Flying flags that the button handlers
 * check before acting. The flags are updated first in OnUpdate because the button styling and
 * progress methods read them in the same frame. A take-off is sent only after the custom button is
 * held for m_TakeOffDuration; a plain click just shows the progress panel as a hint. Calibration
 * commands go out as MAVLink formation messages over TCP, and their acks arrive through a listener
 * that is added in OnOpen and removed in OnClose.
 */
using GameFramework.Network;
using MAVLink;
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameMain
{
    ///<summary>
    ///同步链表飞机无人机界面类
    ///</summary>
    public class DeviationForm : UGuiForm
    {
        #region 字段
        [SerializeField] private Button m_CloseButton;                          //关闭按钮;
        [SerializeField] private Button m_ResetButton;                          //清除校准按钮;
        private Text m_ResetButtonText;                                         //清除校准按钮文本
        [SerializeField] private Button m_CalibrateButton;                      //进入校准按钮;
        private Text m_CalibrateButtonText;                                     //进入校准按钮文本
        /// <summary>
        /// The three status text ids this form handles: 140, 141 and 142 are read as start, success
        /// and failure in RefreshCalibrateStatus. They are passed to DroneManager on close so its
        /// status text for these ids is reset.
        /// </summary>
        private readonly uint[] ValidId = new uint[3] { 140, 141, 142 };        //有效识别码集合
        /// <summary>
        /// Set to true when the calibrate command is sent or status 140 is seen. Cleared only by
        /// status 141 or 142, or by closing the form. While it is true, the reset, calibrate and
        /// take-off handlers refuse and show a tip.
        /// </summary>
        private bool m_Calibrating;                                             //是否在校准状态
        /// <summary>
        /// Holds the last DroneManager.StatusTextId that was processed, so each change is handled
        /// once and not again every frame.
        /// </summary>
        private uint m_StatusTextId;                                            //飞机状态提示文本ID

        [Header("起飞/降落按钮")]
        [SerializeField] private CustomButton m_TakeOffButton;                  //起飞按钮
        [SerializeField] private Sprite m_TakeOffSprite;                        //起飞按钮精灵
        [SerializeField] private Sprite m_LandSprite;                           //降落按钮精灵
        [Header("起飞进度条")]
        [SerializeField] private RectTransform m_TakeOffProgressPanel;          //起飞进度条
        [SerializeField] private Image m_TakeOffProgressImage;                  //起飞进度条_图片
        /// <summary>
        /// Divisor for the elapsed hold time. With 1 second, holding for 0.5 s fills the bar to
        /// 0.5.
        /// </summary>
        private readonly float m_TakeOffDuration = 1f;                          //持续时间(单位:秒),必须大于0
        /// <summary>
        /// Set to the current time on every frame the button is not pressed, so while it is held
        /// this keeps the moment the press began.
        /// </summary>
        private float m_RealtimeSinceStartupWhenPressTakeOffButton;             //当按下起飞按钮时_引擎持续运行的时间
        /// <summary>
        /// Time of the last click while grounded, used to hide the hint panel after 3 seconds.
        /// </summary>
        private float m_RealtimeSinceStartupWhenClickTakeOffButton;             //当点击起飞按钮时_引擎持续运行的时间
        /// <summary>
        /// Recomputed every frame from DroneStatus in UpdateTakeOffButtonSpriteByDroneStatus.
        /// </summary>
        private bool m_Flying;                                                  //是否在飞行中


        //飞机无人机管理器
        private DroneManager DroneManager => GameEntry.DroneMgr;
        //链表飞机管理器
        private LinkedManager LinkedManager => GameEntry.DroneMgr.LinkedManager;
        //链表飞机
        private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;
        #endregion


        #region 窗体周期
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // The button labels are cached once so RefreshCalibrateButtonSpriteAndText can
            // recolour them every frame without looking them up again.
            m_ResetButtonText = m_ResetButton.GetComponentInChildren<Text>();
            m_CalibrateButtonText = m_CalibrateButton.GetComponentInChildren<Text>();

            // Listeners are added here rather than in OnOpen, so reopening the form does not
            // register the handlers again.
            ButtonsAddListener();
        }
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            FadeInAlpha(0.3f);

            // Paired with the removal in OnClose, so each open holds exactly one ack handler.
            CreateOrDisposeAckListeners(true);

            // State is reset on each open because the same form instance can be reopened; m_Flying
            // is not reset here because OnUpdate recomputes it.
            m_Calibrating = false;
            m_StatusTextId = 0;
            m_RealtimeSinceStartupWhenPressTakeOffButton = m_RealtimeSinceStartupWhenClickTakeOffButton = 0;
            // Hides any progress hint left over from the previous session.
            m_TakeOffProgressPanel.gameObject.SetActive(false);
        }
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            RefreshCalibrateStatus();
            UpdateTakeOffButtonSpriteByDroneStatus();
            RefreshCalibrateButtonSpriteAndText();//刷新校准按钮精灵与文字
            UpdateTakeOffProgressWhenClickTakeOffButton();//当点击起飞按钮时更新进度条
            UpdateTakeOffProgressWhenPressTakeOffButton();//当按下起飞按钮时更新进度条
        }
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            CreateOrDisposeAckListeners(false);

            // If the form closes during calibration, an exit-calibration command is sent to the
            // linked plane, using its PlaneID as both ids, the same way the enter and clear
            // commands are built.
            if (m_Calibrating && LinkedPlane != null)
            {
                ushort sendPlaneId = LinkedPlane.PlaneID;
                mavlink_formation_cmd_t msg = CommunicationMgr.MavLink.GetFormationCmd_EXIT_CALLEVEL(sendPlaneId, sendPlaneId);
                LinkedPlane.TCP_SendML(msg);
            }

            m_Calibrating = false;
            m_StatusTextId = 0;

            // Resets the manager's status for ValidId so the next open does not react to an old
            // calibration result.
            DroneManager.ResetStatusTextContentAndId(ValidId);
        }
        #endregion

        #region 接收消息
        /// <summary>
        /// The delegate returned by AddMLMsgListener is kept because RemoveListener is given this
        /// same instance, not the method group.
        /// </summary>
        private UnityAction<MAVLinkMessage, EndPoint> m_OnFormationAck;

        /// <summary>
        /// 创建/销毁消息监听器
        /// </summary>
        /// <param name="create"></param>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                m_OnFormationAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_formation_cmd_ack_t>(OnFormationAck);
            }
            else
            {
                CommunicationMgr.MavLink.RemoveListener<mavlink_formation_cmd_ack_t>(m_OnFormationAck);
                m_OnFormationAck = null;
            }
        }

        private void OnFormationAck(mavlink_formation_cmd_ack_t t, EndPoint endPoint)
        {
            Debug.Log($"formation_ack:cmd={t.cmd},token={t.token},result={t.result}");

            // A result of 1 shows nothing. For the enter-calibration command, a result of 0xff
            // picks one string and any other value picks the other.
            if (t.result == 1) return;

            if (t.cmd == (byte)MAV_FORM_CMD.CMD_ENTER_CALLEVEL)
            {
                string text = t.result == 0xff ? GameEntry.Localization.GetString("90048") : GameEntry.Localization.GetString("90047");
                DateTime dt01 = DateTime.Now;
                // The tip closes itself once 2.5 seconds have passed since dt01, which the closure
                // captures. The other timed tips in this form use the same pattern.
                Func<bool> cancel = () => { return (DateTime.Now - dt01).TotalSeconds >= 2.5f; };
                GameEntry.ShowMessageMgr.ShowTip(text, cancel, TipItem.TipsLevel.Level2);
            }
        }

        #endregion


        #region 设置按钮事件
        /// <summary>
        /// 按钮添加监听方法
        /// </summary>
        private void ButtonsAddListener()
        {
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);
            m_ResetButton.onClick.AddListener(OnResetButtonClickEvent);
            m_CalibrateButton.onClick.AddListener(OnCalibrateButtonClickEvent);

            //起飞/降落按钮
            m_TakeOffButton.onClick.AddListener(OnTakeOffButtonClickEvent);
        }
        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        private void OnCloseButtonClickEvent()
        {
            if (LinkedPlane != null)
            {
                byte status = LinkedPlane.DroneStatus;
                // Closing is blocked with a confirm-only dialog unless the status is 0, 2 or 4.
                // For example, status 1 keeps the form open and status 4 lets it close, even
                // though m_Flying treats 4 as flying.
                if (status != 0 & status != 2 && status != 4)
                {
                    GameEntry.UI.OpenDialog(new DialogParams()
                    {
                        Mode = 1,
                        Title = GameEntry.Localization.GetString("20015"),
                        Message = GameEntry.Localization.GetString("90025"),
                        ConfirmText = GameEntry.Localization.GetString("20052"),
                    });
                    return;
                }
            }

            // The 0.3 matches the fade-in used in OnOpen.
            Close(true, 0.3f);
        }
        /// <summary>
        /// 清除校准按钮点击事件
        /// </summary>
        private void OnResetButtonClickEvent()
        {
            if (LinkedPlane == null) return;

            // Clearing is refused during calibration; the same tip is shown as in the other
            // blocked handlers.
            if(m_Calibrating)
            {
                string text = GameEntry.Localization.GetString("12158");
                DateTime dt01 = DateTime.Now;
                Func<bool> cancel = () => { return (DateTime.Now - dt01).TotalSeconds >= 2.5f; };
                GameEntry.ShowMessageMgr.ShowTip(text, cancel, TipItem.TipsLevel.Level2);
                return;
            }

            // m_Calibrating is already false at this point. The clear command goes to the linked
            // plane with its PlaneID as both ids.
            m_Calibrating = false;
            ushort sendPlaneId = LinkedPlane.PlaneID;
            var msg = CommunicationMgr.MavLink.GetFormationCmd_CLEAR_CALLEVEL(sendPlaneId, sendPlaneId);
            LinkedPlane.TCP_SendML(msg);
        }
        /// <summary>
        /// 进入校准点击事件
        /// </summary>
        private void OnCalibrateButtonClickEvent()
        {
            if (LinkedPlane == null) return;

            if (m_Calibrating)
            {
                string text = GameEntry.Localization.GetString("12158");
                DateTime dt01 = DateTime.Now;
                Func<bool> cancel = () => { return (DateTime.Now - dt01).TotalSeconds >= 2.5f; };
                GameEntry.ShowMessageMgr.ShowTip(text, cancel, TipItem.TipsLevel.Level2);
                return;
            }

            // The flag is set before any ack arrives, so a second click is blocked at once. A
            // failing ack does not clear it; only status 141 or 142, or closing the form, does.
            m_Calibrating = true;
            ushort sendPlaneId = LinkedPlane.PlaneID;
            var msg = CommunicationMgr.MavLink.GetFormationCmd_ENTER_CALLEVEL(sendPlaneId, sendPlaneId);
            LinkedPlane.TCP_SendML(msg);
        }
        /// <summary>
        /// 起飞按钮点击事件
        /// </summary>
        private void OnTakeOffButtonClickEvent()
        {
            if(m_Calibrating)
            {
                string text = GameEntry.Localization.GetString("12158");
                DateTime dt01 = DateTime.Now;
                Func<bool> cancel = () => { return (DateTime.Now - dt01).TotalSeconds >= 2.5f; };
                GameEntry.ShowMessageMgr.ShowTip(text, cancel, TipItem.TipsLevel.Level2);
                return;
            }

            // While grounded, a click only shows the panel and records the click time. Take-off
            // itself happens by holding the button, in
            // UpdateTakeOffProgressWhenPressTakeOffButton.
            if (!m_Flying)
            {
                m_TakeOffProgressPanel.gameObject.SetActive(true);



                m_RealtimeSinceStartupWhenClickTakeOffButton = Time.realtimeSinceStartup;



                return;
            }
            // While flying, a click opens a confirm/cancel dialog, and only confirming sends the
            // land command.
            GameEntry.UI.OpenDialog(new DialogParams()
            {
                Mode = 2,
                Title = GameEntry.Localization.GetString("90040"),
                Message = GameEntry.Localization.GetString("90041"),
                ConfirmText = GameEntry.Localization.GetString("90002"),
                CancelText = GameEntry.Localization.GetString("90001"),
                OnClickConfirm = userData =>
                {
                    LinkedManager.Land(FormationCmdMode.Flight);
                }
            });
        }
        #endregion


        #region 更新
        /// <summary>
        /// 刷新校验状态
        /// </summary>
        private void RefreshCalibrateStatus()
        {
            uint statusTextId = DroneManager.StatusTextId;
            // The same id on later frames returns here. An id is handled again only after some
            // other id has been seen in between.
            if (m_StatusTextId == statusTextId) return;
            m_StatusTextId = statusTextId;

            string text = null;
            // Ids other than 140, 141 and 142, such as 0, only update the cache and leave
            // m_Calibrating unchanged.
            switch (statusTextId)
            {
                case 140://开始校准
                    m_Calibrating = true;
                    text = GameEntry.Localization.GetString("12158");
                    // The start tip has no timeout. It stays until the plane is unlinked or the
                    // status becomes 0, 141 or 142.
                    Func<bool> cancel01 = () => {return LinkedPlane == null || DroneManager.StatusTextId == 0
                        || DroneManager.StatusTextId == 141 || DroneManager.StatusTextId == 142; };
                    GameEntry.ShowMessageMgr.ShowTip(text, cancel01);
                    break;
                case 141://校准成功
                    m_Calibrating = false;
                    text = GameEntry.Localization.GetString("64010");
                    DateTime dt02 = DateTime.Now;
                    Func<bool> cancel02 = () => { return (DateTime.Now - dt02).TotalSeconds >= 2.5f; };
                    GameEntry.ShowMessageMgr.ShowTip(text, cancel02, TipItem.TipsLevel.Level2);
                    break;
                case 142://校准失败
                    m_Calibrating = false;
                    text = GameEntry.Localization.GetString("12140");
                    DateTime dt03 = DateTime.Now;
                    Func<bool> cancel03 = () => { return (DateTime.Now - dt03).TotalSeconds >= 2.5f; };
                    GameEntry.ShowMessageMgr.ShowTip(text, cancel03, TipItem.TipsLevel.Level2);
                    break;
            }
        }

        /// <summary>
        /// 根据飞机状态更新起飞按钮精灵
        /// </summary>
        private void UpdateTakeOffButtonSpriteByDroneStatus()
        {
            // Only status 0 and 2 count as grounded; any other status, including 4, counts as
            // flying. With no linked plane, m_Flying is false.
            m_Flying = LinkedPlane != null && LinkedPlane.DroneStatus != 0 && LinkedPlane.DroneStatus != 2;

            // The button shows the land sprite while flying and the take-off sprite otherwise.
            m_TakeOffButton.image.overrideSprite = m_Flying ? m_LandSprite : m_TakeOffSprite;
        }


        /// <summary>
        /// 当点击起飞按钮时更新进度条
        /// </summary>
        private void UpdateTakeOffProgressWhenClickTakeOffButton()
        {
            // Acts only on the hint panel opened by a click, and only while the button is not held
            // and the drone is grounded.
            if (!m_TakeOffProgressPanel.gameObject.activeSelf || m_TakeOffButton.Pressing || m_Flying) return;
            // The hint hides 3 seconds after the click.
            if (Time.realtimeSinceStartup - m_RealtimeSinceStartupWhenClickTakeOffButton >= 3)
            {
                m_TakeOffProgressPanel.gameObject.SetActive(false);
                return;
            }
            // On a new left-mouse press, the hint is hidden unless the press landed on the
            // take-off button or one of its children.
            if (!Input.GetKeyDown(KeyCode.Mouse0)) return;
            int clickHashCode = InputUtility.GetClickedGameObjectHashCode();
            int clickHashCode02 = m_TakeOffButton.gameObject.GetHashCode();
            bool checkChildren = InputUtility.CheckClickedIsChildren(m_TakeOffButton.gameObject, clickHashCode);
            if (clickHashCode != clickHashCode02 && !checkChildren)
            {
                m_TakeOffProgressPanel.gameObject.SetActive(false);
                return;
            }
        }
        /// <summary>
        /// 当按下起飞按钮时更新进度条
        /// </summary>
        private void UpdateTakeOffProgressWhenPressTakeOffButton()
        {
            // Because this resets every unpressed frame, the elapsed time is about 0 when a press
            // starts.
            if (!m_TakeOffButton.Pressing)
            {
                m_RealtimeSinceStartupWhenPressTakeOffButton = Time.realtimeSinceStartup;
                m_TakeOffProgressImage.fillAmount = 0;
            }

            // While flying, the timer and fill stay reset and the panel is hidden, so holding the
            // button cannot send another take-off.
            if(m_Flying)
            {
                m_RealtimeSinceStartupWhenPressTakeOffButton = Time.realtimeSinceStartup;
                m_TakeOffProgressImage.fillAmount = 0;
                if (m_TakeOffProgressPanel.gameObject.activeSelf)
                    m_TakeOffProgressPanel.gameObject.SetActive(false);
                return;
            }

            float times = Time.realtimeSinceStartup - m_RealtimeSinceStartupWhenPressTakeOffButton;
            // The 0.005 s threshold skips frames with no real hold. The fillAmount check stops
            // updates after the trigger, so take-off is sent once per hold; releasing resets the
            // fill to 0.
            if (times < 0.005f || m_TakeOffProgressImage.fillAmount >= 1) return;


            if (!m_TakeOffProgressPanel.gameObject.activeSelf)
                m_TakeOffProgressPanel.gameObject.SetActive(true);


            // For example, holding for 0.4 s gives 0.4, and holding for 1.2 s clamps to 1 and
            // fires the take-off below.
            float value = times / m_TakeOffDuration;
            value = Mathf.Clamp(value, 0, 1);
            m_TakeOffProgressImage.fillAmount = value;

            if(m_TakeOffProgressImage.fillAmount >= 1)
            {
                // Reached only on the frame the fill first hits 1, because later frames return
                // early at the fillAmount check.
                LinkedManager.OneKeyTakeOff(100, 0, FormationCmdMode.Flight);
            }
        }

        /// <summary>
        /// 刷新校准按钮精灵与文字
        /// </summary>
        private void RefreshCalibrateButtonSpriteAndText()
        {
            // While flying, both calibration buttons are greyed out with this translucent colour
            // and their raycast target is turned off so they cannot be clicked. When grounded,
            // full white and clicking are restored.
            Color color01 = new Color(0.7f, 0.7f, 0.7f, 0.6f);
            Color color02 = new Color(1,1,1,1);

            if(m_Flying)
            {
                m_ResetButton.image.raycastTarget = m_CalibrateButton.image.raycastTarget = false;
                m_ResetButton.image.color = m_ResetButtonText.color = m_CalibrateButton.image.color = m_CalibrateButtonText.color = color01;
            }
            else
            {
                m_ResetButton.image.raycastTarget = m_CalibrateButton.image.raycastTarget = true;
                m_ResetButton.image.color = m_ResetButtonText.color = m_CalibrateButton.image.color = m_CalibrateButtonText.color = color02;
            }
        }
        #endregion




    }
}

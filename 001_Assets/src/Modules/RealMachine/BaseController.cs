/*
 * Base UI form for flying a real drone by hand and sending it formation and single-plane commands.
 * Two on-screen thumbs, which the W/A/S/D and I/J/K/L keys also drive, set m_LStick and m_RStick.
 * A background loop turns those values into the axes of m_ManualControlMsg. A slider sets the
 * gimbal fields of m_CameraControlMsg. OnInit finds the labels, hooks the thumbs and starts the
 * loop. OnOpen reloads the hand-mode setting, subscribes events, creates the ack listeners and
 * restarts the loop if it has ended. OnClose disposes the listeners, stops the loop and sends a
 * land command.
 */
using System;

using CCommon;
using CommunicationMgr;
using GameFramework.Event;

using GameMain;

using MAVLink;
using System.Net;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Modules.RealMachine
{
    public class BaseController : CUGuiForm
    {
        /// <summary>
        /// Jumptime and JumpDistance are passed unchanged to the bounce command built in Bounce.
        /// </summary>
        [SerializeField] private short Jumptime = 3;
        [SerializeField] private short JumpDistance = 30;
        [SerializeField] protected short m_Speed = 5;
        /// <summary>
        /// Full-deflection output of OnCountStickValue: a stick value of ±1 gives ±m_Distance, so
        /// with 1000 each manual-control axis spans -1000 to 1000.
        /// </summary>
        [SerializeField] protected short m_Distance = 1000;
        /// <summary>
        /// Stick values whose absolute value is at or below this threshold become 0 in
        /// OnCountStickValue.
        /// </summary>
        [SerializeField] protected float StickDeadZone = 0.05f;


        /// <summary>
        /// Loaded from the "DroneControlMode" setting in ReFreshUI. When true, the two thumbs swap
        /// roles and label sets, so the left thumb drives m_RStick.
        /// </summary>
        public static bool IsUseJapaneseHand;

        /// <summary>
        /// Loaded from the "ControlDevice" setting in ReFreshUI, with true as the default passed to
        /// GetBool.
        /// </summary>
        public static bool IsMouseAndKey;
        public static bool IsShake;
        public static bool IsAutoLand;


        /// <summary>
        /// Left on-screen stick; the W, A, S and D keys also drive it in OnUpdate.
        /// </summary>
        [Space(5)] [SerializeField] private UnityEngine.InputSystem.OnScreen.IOnScreenStick m_VLThumb;

        private UnityEngine.UI.Text Txt_VL_T;

        private UnityEngine.UI.Text Txt_VL_B;

        private UnityEngine.UI.Text Txt_VL_L;

        private UnityEngine.UI.Text Txt_VL_R;


        /// <summary>
        /// Right on-screen stick; the I, J, K and L keys also drive it in OnUpdate.
        /// </summary>
        [Space(5)] [SerializeField] private UnityEngine.InputSystem.OnScreen.IOnScreenStick m_VRThumb;

        private UnityEngine.UI.Text Txt_VR_T;

        private UnityEngine.UI.Text Txt_VR_B;

        private UnityEngine.UI.Text Txt_VR_L;

        private UnityEngine.UI.Text Txt_VR_R;

        /// <summary>
        /// Gimbal slider. SendCameraSliderValue turns its value into m_CameraControlMsg on pointer
        /// up, on the 9 and 0 keys and on the look-button clicks.
        /// </summary>
        [SerializeField] private CustomSlider cameraSlider;
        /// <summary>
        /// Written by the thumb callbacks and read by the background loop on each pass while a
        /// plane is linked.
        /// </summary>
        protected Vector2 m_RStick; // 遥控右杆的值

        protected Vector2 m_LStick; // 遥控左杆的值

        /// <summary>
        /// Volatile so the loop on the thread-pool thread sees the stop request set in OnClose;
        /// OnOpen sets it back to false.
        /// </summary>
        private volatile bool m_isStop;
        /// <summary>
        /// Kept so that OnOpen starts a new loop only after the previous one has completed, and two
        /// loops never run at once.
        /// </summary>
        private System.Threading.Tasks.Task m_UpdateTask;
        /// <summary>
        /// Rebuilt from LinkedPlane's address bytes on every tenth pass of the loop.
        /// </summary>
        private IPAddress m_SendIp;

        /// <summary>
        /// Its x and y come from m_RStick and its z and r from m_LStick, recomputed on each loop
        /// pass.
        /// </summary>
        protected mavlink_manual_control_t m_ManualControlMsg; // 发给对应无人机的右双轴控制信息

        /// <summary>
        /// SendCameraSliderValue sets its type, data and plane_id.
        /// </summary>
        protected mavlink_plane_command_t m_CameraControlMsg; //云台

        #region mavlink_mono_filter

        /// <summary>
        /// Each listener keys an ack by its cmd byte, so a callback registered with Listen for a
        /// command matches acks carrying the same cmd. All three listeners are created in OnOpen
        /// and disposed in OnClose.
        /// </summary>
        protected MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>
            m_plane_ack_extend_Listener; // mavlink_mono_filter

        protected MavLinkKeyListener<byte, mavlink_plane_ack_t> m_plane_ack_Listener; // mavlink_mono_filter

        protected MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t>
            m_formation_cmd_ack_Listener; // mavlink_mono_filter

        #endregion

        /// <summary>
        /// Set by UpdateBattery: 0 below 30 percent, 1 from 30 to 59, 2 from 60 up.
        /// </summary>
        protected int m_BatteryState = 0; // 设备电池状态 (0, 1, 2)

        /// <summary>
        /// 检查是否存在
        /// </summary>
        protected bool isGetPlane => LinkedPlane != null;

        /// <summary>
        /// 当前连接的无人机ID
        /// </summary>
        public ushort MyPlaneid
        {
            get
            {
                if (isGetPlane)
                {
                    return LinkedPlane.PlaneID;
                }

                // With no linked plane the id is 0, so plane commands built from MyPlaneid then
                // carry 0.
                return 0;
            }
        }

        protected ushort startId
        {
            get { return DroneManager.StartId; }
        }

        protected ushort endId
        {
            get { return DroneManager.EndId; }
        }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // The gimbal message starts as a zero pitch command. Later slider updates change only
            // its type, data and plane_id.
            m_CameraControlMsg = CommunicationMgr.MavLink.Plane_Cmd_Pitch(0, 0, 0);
            cameraSlider.AddPointerUpListener(e => { SendCameraSliderValue(); });

            // FindUI must run before ReFreshUI, because InitUI writes the label Text fields that
            // FindUI fills in.
            FindUI();
            InitVirtualStick();

            // The loop is started once here; OnOpen starts another only if this one has ended.
            StartControllerUpdateThread();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // The control-mode settings are reread on every open and reveal, so a changed hand
            // mode swaps labels and stick roles without rebuilding the form.
            ReFreshUI();
            SubscribeGameEvent();
            // The listeners are recreated on each open because OnClose disposes them.
            InitMavlinkListeners();
            // The stop flag is cleared before the completion check. A loop that has not yet exited
            // after a close then keeps running, and no second loop is started.
            m_isStop = false;
            if (m_UpdateTask == null || m_UpdateTask.IsCompleted)
            {
                StartControllerUpdateThread();
            }
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            #region keyboard Get KeyDown /KeyUp ,set stick input

            // The keys act on the on-screen stick objects, not on the stick fields directly:
            // W/S/A/D act on the left thumb and I/K/J/L on the right.
            var keycode1 = KeyCode.W;
            var keycode2 = KeyCode.S;
            var keycode3 = KeyCode.A;
            var keycode4 = KeyCode.D;
            var keycode5 = KeyCode.I;
            var keycode6 = KeyCode.K;
            var keycode7 = KeyCode.J;
            var keycode8 = KeyCode.L;
            GetArrowKeyUpdate(keycode1, keycode2, keycode3, keycode4, m_VLThumb);
            GetArrowKeyUpdate(keycode5, keycode6, keycode7, keycode8, m_VRThumb);
            // The 9 and 0 keys step the gimbal slider the same way as clicking the look-up and
            // look-down buttons.
            if (Input.GetKeyDown(KeyCode.Alpha9)) OnLookUpBtnClick();
            if (Input.GetKeyDown(KeyCode.Alpha0)) OnLookDownBtnClick();

            #endregion
        }

        protected override void OnReveal()
        {
            base.OnReveal();
            ReFreshUI();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // The ack listeners are disposed here and OnOpen creates new ones.
            m_plane_ack_extend_Listener.Dispose();
            m_plane_ack_Listener.Dispose();
            m_formation_cmd_ack_Listener.Dispose();

            // The background loop exits at its next check of the flag.
            m_isStop = true;
            // 离开的时候进行降落
            mavlink_formation_cmd_t pFormation_1 =
                CommunicationMgr.MavLink.GetFormationCmd_LAND(FormationCmdMode.Flight, startId, endId);


            // The land command covers planes startId to endId. It is sent only when the linked
            // plane's TCP connection has succeeded; otherwise nothing is sent.
            if (LinkedPlane != null)
            {
                if (LinkedPlane.NetDevice.ConncetState == CommunicationMgr.NetCommunication.EConncetState.TCPSucceed)
                {
                    LinkedPlane.TCP_SendML(pFormation_1);
                }
            }
        }

        private void FindUI()
        {
            // Each thumb must have children named Txt_T, Txt_B, Txt_L and Txt_R, each with a Text
            // component.
            Txt_VL_T = m_VLThumb.transform.Find("Txt_T").GetComponent<Text>();
            Txt_VL_B = m_VLThumb.transform.Find("Txt_B").GetComponent<Text>();
            Txt_VL_L = m_VLThumb.transform.Find("Txt_L").GetComponent<Text>();
            Txt_VL_R = m_VLThumb.transform.Find("Txt_R").GetComponent<Text>();

            Txt_VR_T = m_VRThumb.transform.Find("Txt_T").GetComponent<Text>();
            Txt_VR_B = m_VRThumb.transform.Find("Txt_B").GetComponent<Text>();
            Txt_VR_L = m_VRThumb.transform.Find("Txt_L").GetComponent<Text>();
            Txt_VR_R = m_VRThumb.transform.Find("Txt_R").GetComponent<Text>();
        }

        private void InitUI()
        {
            // The labels follow the mapping in InitVirtualStick. The thumb that drives m_RStick
            // gets the move labels (forward, back, left, right), and the other gets climb, descend
            // and the two rotations.
            if (IsUseJapaneseHand)
            {
                Txt_VL_T.text = "前进";
                Txt_VL_B.text = "后退";
                Txt_VL_L.text = "左移";
                Txt_VL_R.text = "右移";

                Txt_VR_T.text = "上升";
                Txt_VR_B.text = "下降";
                Txt_VR_L.text = "左旋";
                Txt_VR_R.text = "右旋";
            }
            else
            {
                Txt_VR_T.text = "前进";
                Txt_VR_B.text = "后退";
                Txt_VR_L.text = "左移";
                Txt_VR_R.text = "右移";
                Txt_VL_T.text = "上升";
                Txt_VL_B.text = "下降";
                Txt_VL_L.text = "左旋";
                Txt_VL_R.text = "右旋";
            }
        }

        /// <summary>
        /// Each event is routed to one of the empty virtual handlers below.
        /// </summary>
        private void SubscribeGameEvent() // 订阅游戏事件
        {
            Subscribe(OnDroneOnlineEventArgs.EventId, OnDroneOnline);

            Subscribe(OnDroneOfflineEventArgs.EventId, OnDroneOffline);

            Subscribe(ConnectedDeviceEventArgs.EventId, OnConnectedDevice);

            Subscribe(DisConnectedDeviceEventArgs.EventId, OnDisConnectedDevice);
        }


        private void InitMavlinkListeners()
        {
            this.m_plane_ack_extend_Listener =
                new MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>(delegate(mavlink_plane_ack_extend_t t)
                {
                    return t.cmd;
                });
            this.m_plane_ack_Listener =
                new MavLinkKeyListener<byte, mavlink_plane_ack_t>(delegate(mavlink_plane_ack_t t) { return t.cmd; });
            this.m_formation_cmd_ack_Listener =
                new MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t>(delegate(mavlink_formation_cmd_ack_t t)
                {
                    return t.cmd;
                });
        }

        private void GetArrowKeyUpdate(KeyCode keycode1, KeyCode keycode2, KeyCode keycode3, KeyCode keycode4,
            UnityEngine.InputSystem.OnScreen.IOnScreenStick stick)
        {
            // Key down sets the axis to full deflection and key up sets it back to 0. The first
            // pair sets Y (+1 for the first key, -1 for the second) and the second pair sets X
            // (-1, then +1).
            if (Input.GetKeyDown(keycode1)) stick.SetY(1);
            if (Input.GetKeyUp(keycode1)) stick.SetY(0);
            if (Input.GetKeyDown(keycode2)) stick.SetY(-1);
            if (Input.GetKeyUp(keycode2)) stick.SetY(0);
            if (Input.GetKeyDown(keycode3)) stick.SetX(-1);
            if (Input.GetKeyUp(keycode3)) stick.SetX(0);
            if (Input.GetKeyDown(keycode4)) stick.SetX(1);
            if (Input.GetKeyUp(keycode4)) stick.SetX(0);
        }

        private void ReFreshUI()
        {
            IsUseJapaneseHand = GameMain.GameEntry.Setting.GetBool("DroneControlMode");
            IsMouseAndKey = GameMain.GameEntry.Setting.GetBool("ControlDevice", true);
            InitUI();
        }

        /// <summary>
        /// Empty virtual hooks for the events subscribed in SubscribeGameEvent, for derived forms
        /// to override.
        /// </summary>
        protected virtual void OnDroneOnline(object sender, GameEventArgs e)
        {
        }

        protected virtual void OnDroneOffline(object sender, GameEventArgs e)
        {
        }

        protected virtual void OnConnectedDevice(object sender, GameEventArgs e)
        {
        }

        protected virtual void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
        }

        private void InitVirtualStick()
        {
            // IsUseJapaneseHand is read when each value arrives. A mode change therefore takes
            // effect on the thumb's next movement.
            m_VLThumb.onValueChanged += delegate(Vector2 v2)
            {
                if (IsUseJapaneseHand)
                {
                    m_RStick = v2;
                }
                else
                {
                    m_LStick = v2;
                }
            };

            m_VRThumb.onValueChanged += delegate(Vector2 v2)
            {
                if (IsUseJapaneseHand)
                {
                    m_LStick = v2;
                }
                else
                {
                    m_RStick = v2;
                }
            };
        }

        private void StartControllerUpdateThread()
        {
            // Runs on a thread-pool thread. While a plane is linked, each pass recomputes the
            // manual-control axes from the current sticks and then sleeps 50 ms, about 20 passes a
            // second. count wraps from 10 back to 0, so m_SendIp is refreshed every tenth pass,
            // roughly every 500 ms.
            m_UpdateTask = System.Threading.Tasks.Task.Run(() =>
            {
                {
                    m_SendIp = null;
                    byte count = 0;
                    while (!m_isStop)
                    {
                        if (isGetPlane)
                        {
                            UpdateRStick(m_RStick);
                            UpdateLtick(m_LStick);
                            if (count == 0)
                            {
                                m_SendIp = new IPAddress(LinkedPlane.IPAddressBytes);
                            }

                            count++;

                            if (count >= 10)
                            {
                                count = 0;
                            }

                            System.Threading.Thread.Sleep(50);
                        }
                    }
                }
            });
        }

        private void UpdateRStick(Vector2 stick)
        {
            // The right stick's vertical axis fills x and its horizontal axis fills y; in
            // UpdateLtick the left stick's vertical fills z and its horizontal fills r.
            m_ManualControlMsg.x = OnCountStickValue(stick.y);

            m_ManualControlMsg.y = OnCountStickValue(stick.x);
        }

        private void UpdateLtick(Vector2 stick)
        {
            m_ManualControlMsg.z = OnCountStickValue(stick.y);

            m_ManualControlMsg.r = OnCountStickValue(stick.x);
        }

        private short OnCountStickValue(float v)
        {
            var vAbs = System.Math.Abs(v);
            // Squares the magnitude and keeps the sign, giving finer control near centre. With
            // m_Distance 1000: v = 0.5 gives 0.5 * 0.5 * 1000 = 250, v = -1 gives -1000, and v =
            // 0.04 lies inside the default 0.05 dead zone and gives 0.
            return vAbs > StickDeadZone ? (short)(v * vAbs * m_Distance) : (short)0;
        }

        #region 云台控制

        protected void OnLookUpBtnClick()
        {
            // Each click steps the slider by 0.2 and then rebuilds the gimbal message from the new
            // value.
            cameraSlider.value += 0.2f;
            SendCameraSliderValue();
        }

        protected void OnLookDownBtnClick()
        {
            cameraSlider.value -= 0.2f;
            SendCameraSliderValue();
        }

        public void SendCameraSliderValue(PointerEventData arg0 = null)
        {
            // The slider splits at 0.3. Above it, type is 0 and data is (value - 0.3) * 100, so
            // 0.8 gives 50. At or below it, type is 1 and data is (0.3 - value) * 100, so 0 gives
            // 30. The cast to ushort truncates any fraction.
            var sliderVaue = cameraSlider.value;
            byte type = 0;
            ushort value;
            if (sliderVaue > 0.3)
            {
                value = (ushort)((sliderVaue - 0.3) * 100);
            }
            else
            {
                type = 1;
                value = (ushort)((0.3 - sliderVaue) * 100);
            }

            UnityEngine.Debug.Log($"type= {type},angle = {value}");
            m_CameraControlMsg.type = type;
            m_CameraControlMsg.data = value;
            // plane_id follows the currently linked plane, or 0 when none is linked.
            if (m_CameraControlMsg.plane_id != MyPlaneid)
            {
                m_CameraControlMsg.plane_id = MyPlaneid;
            }
        }

        private void OnCameraSliderChanged(float arg0)
        {
            SendCameraSliderValue();
        }

        protected void OnLookUpBtnPressed(double d)
        {
            OnLookBtnPressed(false);
        }

        protected void OnLookDownBtnPressed(double d)
        {
            OnLookBtnPressed(true);
        }

        /// <summary>
        /// Long-press path; the duration argument of the two handlers above is ignored. Each call
        /// moves the slider by deltaTime / 3, so holding for one second shifts it by about one
        /// third.
        /// </summary>
        private void OnLookBtnPressed(bool isDown)
        {
            var sliderVaue = cameraSlider.value;
            if (isDown)
                sliderVaue -= Time.deltaTime / 3;
            else
                sliderVaue += Time.deltaTime / 3;
            cameraSlider.value = sliderVaue;
        }

        #endregion

        #region Mavlink 交互

        /// <summary>
        /// Ack callbacks are registered under t.cmd before the UDP broadcast, so an ack that
        /// arrives right after sending finds its callback. The port defaults to 8085.
        /// </summary>
        protected void BroadCastPlaneCommand(mavlink_plane_command_t t, Action<mavlink_plane_ack_extend_t> exaction = null
            , Action<mavlink_plane_ack_t> kaction = null, int port = 8085, bool islog = true)
        {
            if (kaction != null)
            {
                this.m_plane_ack_Listener.Listen(t.cmd, kaction);
            }

            if (exaction != null)
            {
                this.m_plane_ack_extend_Listener.Listen(t.cmd, exaction);
            }

            UDP.BroadCast_MLStructure<mavlink_plane_command_t>(t, port, islog);
        }

        protected void BroadCastFormationCommand(mavlink_formation_cmd_t t,
            Action<mavlink_formation_cmd_ack_t> kaction = null, int port = 8085, bool islog = true)
        {
            if (kaction != null)
            {
                this.m_formation_cmd_ack_Listener.Listen(t.cmd, kaction);
            }

            UDP.BroadCast_MLStructure(t, port, islog);
        }

        protected void TCPSendPlaneCommand(LinkedPlane LPlane, mavlink_plane_command_t t, Action<mavlink_plane_ack_extend_t> exaction = null
            , Action<mavlink_plane_ack_t> kaction = null, int port = 8085, bool islog = true)
        {
            // Returns before any callback is registered when no plane is given.
            if (LPlane == null)
            {
                return;
            }

            if (kaction != null)
            {
                this.m_plane_ack_Listener.Listen(t.cmd, kaction);
            }

            if (exaction != null)
            {
                this.m_plane_ack_extend_Listener.Listen(t.cmd, exaction);
            }

            LPlane?.TCP_SendML(t);
        }

        /// <summary>
        /// Formation counterpart of TCPSendPlaneCommand, with only the plain ack listener.
        /// </summary>
        protected void TCPSendFormationCommand(LinkedPlane LPlane, mavlink_formation_cmd_t t,
            Action<mavlink_formation_cmd_ack_t> kaction = null, int port = 8085, bool islog = true)
        {
            if (kaction != null)
            {
                this.m_formation_cmd_ack_Listener.Listen(t.cmd, kaction);
            }

            LPlane?.TCP_SendML(t);
        }

        /// <summary>
        /// 根据最新获取的设备电量更新设备电池状态
        /// </summary>
        /// <param name="battery_volumn"></param>
        /// <returns>是否更新了本地的状态</returns>
        protected bool UpdateBattery(byte battery_volumn)
        {
            // Integer division buckets the percentage: 25 gives 0, 45 gives 1 and 75 gives 2. 100
            // would give 3, which is capped to 2.
            int state = battery_volumn / 30;
            if (state > 2)
            {
                state = 2;
            }

            // Returns true only when the bucket changes, so callers can redraw only then.
            if (this.m_BatteryState != state)
            {
                this.m_BatteryState = state;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 检查设备的情况
        /// </summary>
        protected bool CheckPlaneStatus()
        {
            if (!isGetPlane)
            {
                ShowLog("未连接设备Wifi");
                return false;
            }

            // Takeoff needs a linked plane and at least 30 percent battery. Each failed check
            // shows a warning tip and returns false.
            if (LinkedPlane.BatteryVolume < 30)
            {
                ShowLog("电量低于30%不能起飞");
                return false;
            }

            return true;
        }

        protected void ShowLog(string log)
        {
            DateTime n = DateTime.Now;
            // The condition passed to ShowTip compares against the time captured at the call, so
            // it turns true 2.5 seconds later.
            GameMain.GameEntry.ShowMessageMgr.ShowTip(log, () => (DateTime.Now - n).TotalSeconds >= 2.5
                , tipsLevel: GameMain.TipItem.TipsLevel.Warning);
        }

        #endregion

        #region 具体方法

        public void OneKeyTakeoff(Action<mavlink_formation_cmd_ack_t> kaction = null)
        {
            // Takeoff to height 100 with yaw 0 for planes startId to endId, sent over the linked
            // plane's TCP link.
            mavlink_formation_cmd_t pFormation_ONEKEY =
                CommunicationMgr.MavLink.GetFormationCmd_OneKeyTakeoff(height: (ushort)100, yaw: 0,
                    FormationCmdMode.Flight, t_force_Cmd: 0, start_planeid: startId, end_planeid: endId);

            TCPSendFormationCommand(this.LinkedPlane, pFormation_ONEKEY, kaction);
        }

        public void EXITTakeoff()
        {
            // Sends the same land command as OnClose, over the linked plane's TCP link.
            mavlink_formation_cmd_t pformation = CommunicationMgr.MavLink.GetFormationCmd_LAND(
                FormationCmdMode.Flight, start_planeid: startId, end_planeid: endId);
            LinkedPlane.TCP_SendML(pformation);
        }

        /// <summary>
        /// Arm and Disarm go out as UDP broadcasts on port 8085, not over TCP, so they do not use
        /// LinkedPlane.
        /// </summary>
        public void Arm()
        {
            //解锁
            UDP.BroadCast_MLStructure(
                CommunicationMgr.MavLink.GetFormationCmd_ARM(FormationCmdMode.Flight, startId, endId), 8085, true);
        }

        public void Disarm()
        {
            UDP.BroadCast_MLStructure(CommunicationMgr.MavLink.GetFormationCmd_DISARM(FormationCmdMode.Flight, startId,
                endId), 8085, true);
        }

        public void Bounce()
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_Bounce(Jumptime, JumpDistance, FormationCmdMode.Flight,
                    start_planeid: startId, end_planeid: endId));
        }

        public void SwitchLine(bool m_isSwitchline)
        {
        }

        //绕圈
        public void Circle()
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_Circle(30, FormationCmdMode.Flight, start_planeid: startId,
                    end_planeid: endId));
        }

        //偏航旋转2圈
        public void Yaw_Turn()
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_Yaw_Turn(2, FormationCmdMode.Flight, start_planeid: startId,
                    end_planeid: endId));
        }


        public void Filp_Forward()
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_Filp(DIRECTION_OF_MOTION.DIRECTION_FORWARD,
                    FormationCmdMode.Flight, start_planeid: startId, end_planeid: endId));
        }

        public void Curve_Flight()
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_Curve_Flight(30, 0,
                    FormationCmdMode.Flight, speed: (ushort)50, height: (ushort)50, distance: (ushort)100,
                    start_planeid: startId, end_planeid: endId));
        }

        public void Vertical_Circle()
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_Vertical_Circle(30, FormationCmdMode.Flight,
                    start_planeid: startId, end_planeid: endId));
        }

        public void Set_Avoidance()
        {
            ShowLog("未启用");
        }


        public void Set_RGB()
        {
            ShowLog("未启用");
        }

        public void Laser()
        {
            // Plane commands are addressed with MyPlaneid and sent only to the linked plane;
            // TCPSendPlaneCommand does nothing when none is linked.
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_SingleLaser(MyPlaneid));
        }

        public void OpenReserveLaser(System.Action<mavlink_plane_ack_t> kaction = null)
        {
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_OpenReserveLaser(MyPlaneid),
                null, kaction);
        }

        public void CloseReserveLaser(System.Action<mavlink_plane_ack_extend_t> exaction = null,
            System.Action<mavlink_plane_ack_t> kaction = null)
        {
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_CloseReserveLaser(MyPlaneid),
                exaction, kaction);
        }


        public void OnOpenQrCode()
        {
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_SWITCH_QR(true, MyPlaneid));
        }

        public void OnCloseQrCode()
        {
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_SWITCH_QR(false, MyPlaneid));
        }


        /// <summary>
        /// The startId and endId parameters hide the properties of the same name, so the caller
        /// chooses the plane range. value is cast to short, which drops any fraction: 12.7 becomes
        /// 12.
        /// </summary>
        public void UpAndDown(float value, ushort startId, ushort endId)
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_UP_DOWN(1, FormationCmdMode.Flight, (short)value, startId,
                    endId));
        }

        public void RoLAndRoR(float value, ushort startId, ushort endId)
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_RotateL_R(1, FormationCmdMode.Flight, (short)value, startId,
                    endId));
        }

        public void ForwardAndBack(float value, ushort startId, ushort endId)
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_FORWARD_BACK(1, FormationCmdMode.Flight, (short)value, startId,
                    endId));
        }

        public void LeftAndRight(float value, ushort startId, ushort endId)
        {
            TCPSendFormationCommand(this.LinkedPlane,
                CommunicationMgr.MavLink.GetFormationCmd_LEFT_RIGHT(1, FormationCmdMode.Flight, (short)value, startId,
                    endId));
        }

        #endregion
    }
}

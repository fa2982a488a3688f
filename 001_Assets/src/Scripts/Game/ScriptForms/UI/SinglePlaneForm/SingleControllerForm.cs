/*
 * Runs the control screen for one real drone. OnInit finds child UI objects by path, binds each
 * button to a handler and shows the AR render texture. OnOpen goes online with an already linked
 * plane, or opens a plane list when unbound devices exist, and registers acknowledgement handlers.
 * While a plane is held, each frame refreshes the battery icon and HP bar. Button handlers either
 * call inherited BattleController commands or send MAVLink commands over TCP with ack callbacks
 * that update local toggle state. Device connect and disconnect events switch the status icon and
 * start or stop the video.
 */
using DG.Tweening;
using GameFramework.Event;
using GameFramework.Network;
using GameMain;
using MAVLink;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Modules.RealMachine
{
    /// <summary>
    /// Link state (LinkedPlane, MyPlaneid, isGetPlane), m_ManualControlMsg, hp and the command
    /// helpers used below all come from BattleController.
    /// </summary>
    public class SingleControllerForm : BattleController
    {
        /// <summary>
        /// StartPlay is called with MyPlaneid when a plane comes online or OpenVideoBtn is pressed.
        /// StopPlay is called on disconnect of this plane or by CloseVideoBtn.
        /// </summary>
        [SerializeField] private VideoDecodeSample videoDecodeSample;// 视频解码器
        /// <summary>
        /// Hidden on every OnOpen. Esc closes it first, before it can leave the screen.
        /// </summary>
        [SerializeField] AlbumLayer m_AlbumLayer;
        /// <summary>
        /// Status button icon, set in PlaneOnline; Sprite_DroneOff is set when this plane
        /// disconnects.
        /// </summary>
        [SerializeField]
        private Sprite Sprite_DroneNormal;
        [SerializeField]
        private Sprite Sprite_DroneOff;
        /// <summary>
        /// FlyBtn shows Sprite_Takeoff while m_isFly is false and Sprite_Land after a takeoff has
        /// been sent.
        /// </summary>
        [SerializeField]
        private Sprite Sprite_Takeoff;
        [SerializeField]
        private Sprite Sprite_Land;
        /// <summary>
        /// One of the three battery sprites is chosen by m_BatteryState: 2 full, 1 warning, 0
        /// shortage.
        /// </summary>
        [SerializeField]
        private Sprite Sprite_BatteyFull;
        [SerializeField]
        private Sprite Sprite_BatteyWarning;
        [SerializeField]
        private Sprite Sprite_BatteyShotage;
        [SerializeField]
        private Transform VDrone;
        [SerializeField]
        private Transform VDroneCamera;
        /// <summary>
        /// Receives m_AR_RenderTexture as its texture in OnInit.
        /// </summary>
        [SerializeField]
        private RawImage m_AR_rawImg;//AR画布
        [SerializeField]
        private RenderTexture m_AR_RenderTexture;//AR纹理
        /// <summary>
        /// Optional; if assigned, it is filled from the "Version" text asset in Resources when that
        /// asset exists.
        /// </summary>
        [SerializeField]
        private Text Txt_VersionNum;
        /// <summary>
        /// Must be found in OnInit before FindButtons, which looks up the function buttons under
        /// it; a null layer makes that lookup throw.
        /// </summary>
        private RectTransform MoreLayer;
        /// <summary>
        /// Parent of the three Wi-Fi buttons, so it is needed before FindButtons as well.
        /// </summary>
        private RectTransform WifiLayer;
        /// <summary>
        /// Shown and hidden only by AimBtn.
        /// </summary>
        private RectTransform AimBox;



        #region 按钮
        //射击
        private Button AttackBtn1 { get; set; }
        /// <summary>
        /// AttackBtn1 sits under LDPart and AttackBtn2 under RDPart; both share OnAttackBtnClick,
        /// as do the two scan buttons.
        /// </summary>
        private Button AttackBtn2 { get; set; }
        //扫描
        private Button ScanBtn1 { get; set; }
        private Button ScanBtn2 { get; set; }
        //摄像头抬头
        private LongPressButton LookUpBtn { get; set; }
        /// <summary>
        /// The "2" look buttons are the LDPart copies; each pair is bound to the same click
        /// handler.
        /// </summary>
        private LongPressButton LookUpBtn2 { get; set; }
        //摄像头低头
        private LongPressButton LookDownBtn { get; set; }
        private LongPressButton LookDownBtn2 { get; set; }
        // 拍照/录像
        private Button ShootBtn { get; set; }
        // 返回
        private Button EscBtn { get; set; }
        // 模式
        private Button ModeBtn { get; set; }
        // 左侧模式
        private GameObject Mode_LRound { get; set; }
        // 右侧模式
        private GameObject Mode_RRound { get; set; }
        //解锁
        private Button ArmBtn { get; set; }
        //上锁
        private Button DisArmBtn { get; set; }
        //拍照
        private Button PhotoBtn { get; set; }
        //更多
        private Button MoreBtn { get; set; }
        //起飞
        private Button FlyBtn { get; set; }
        //打开视频
        private Button OpenVideoBtn { get; set; }
        //关闭视频
        private Button CloseVideoBtn { get; set; }
        //飞行状态
        private Button StatusBtn { get; set; }
        //Wifi
        private Button WifiBtn { get; set; }
        //电池
        private Button BatteryBtn { get; set; }
        //设置
        private Button SettingBtn { get; set; }
        // 跟踪
        private Button TraceBtn { get; set; }
        // 旋转
        private Button RotateBtn { get; set; }
        // 瞄准
        private Button AimBtn { get; set; }
        // 曲线飞行
        private Button CurveFilghtBtn { get; set; }
        /// <summary>
        /// These function buttons live under MoreLayer, which MoreBtn and BackBtn toggle.
        /// </summary>
        private Button FilpBtn { get; set; }
        private Button VCirBtn { get; set; }
        private Button BounceBtn { get; set; }//摇头
        private Button SwitchLineBtn { get; set; }//切
        private Button CircleBtn { get; set; }//绕圈
        private Button BackBtn { get; set; } // 返回
        /// <summary>
        /// The six Move buttons are found under the names "TraceBtn (1)" to "TraceBtn (6)"; see
        /// their handlers for the commands each one sends.
        /// </summary>
        private Button MoveFBtn { get; set; }//前进
        private Button MoveBBtn { get; set; }//后退
        private Button MoveLBtn { get; set; }//左移
        private Button MoveRBtn { get; set; }//右移
        private Button MoveUBtn { get; set; }//上移
        private Button MoveDBtn { get; set; }//下移
        #endregion

        #region wifi按钮
        //2.4
        private Button wifi24Btn { get; set; }
        //5.8
        private Button wifi5Btn { get; set; }
        // AP
        private Button wifiApBtn { get; set; }
        #endregion

        /// <summary>
        /// Defaults to false, so the screen starts in video mode; ModeBtn flips it and ShootBtn
        /// branches on it.
        /// </summary>
        bool m_isPhotoMode; // false:video true:photo


        /// <summary>
        /// Changed only inside record ack callbacks, so it follows what the plane reported rather
        /// than the taps.
        /// </summary>
        bool m_isBeginRecord = false;
        /// <summary>
        /// Flipped right after Arm or Disarm is sent, without waiting for any reply.
        /// </summary>
        bool m_isArm = false;
        /// <summary>
        /// Flipped after each tap unless the takeoff status check fails.
        /// </summary>
        bool m_isFly = false;
        /// <summary>
        /// Toggled before SwitchLine is called, so the first tap passes true.
        /// </summary>
        bool m_isSwitchline = false;

        /// <summary>
        /// Draws a debug overlay each GUI event while a plane is held: the plane id at top right
        /// and the manual control axes across the centre.
        /// </summary>
        private void OnGUI()
        {
            // Screen.width / 2 is integer division done before the conversion to float; for
            // example, 1921 gives 960.
            float center = Screen.width / 2;
            // GUI.skin is shared by all immediate-mode GUI code, so the old font size is saved
            // here and restored after drawing at size 38.
            int fSize = GUI.skin.label.fontSize;
            GUI.skin.label.fontSize = 38;
            if (isGetPlane)
            {
                GUI.Label(new Rect(center + 400, 0, 400, 50), string.Format("当前连接飞机:{0}", MyPlaneid));
                // A 1000-pixel wide label centred on the screen showing the x, y, z and r fields
                // of the current manual control message.
                GUI.Label(new Rect(center - 500, 0, 1000, 50), string.Format("x/y/z/w/fx/fy/fz:{0}/{1}/{2}/{3}", m_ManualControlMsg.x,
                    m_ManualControlMsg.y, m_ManualControlMsg.z, m_ManualControlMsg.r));
            }
            GUI.skin.label.fontSize = fSize;
        }

        /// <summary>
        /// Order matters: the layers are found first, then FindButtons fills the button properties
        /// that InitButtons attaches listeners to.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            MoreLayer = transform.Find("RPart/MoreFunLayer") as RectTransform;
            WifiLayer = transform.Find("RUPart/WifiLayer") as RectTransform;
            AimBox = transform.Find("AimBox") as RectTransform;
            FindButtons();
            InitButtons();
            // 虚拟UI初始化
            m_AR_rawImg.texture = m_AR_RenderTexture;
            // Uses Unity's object truth test, so an unassigned or destroyed Text skips loading the
            // version.
            if (Txt_VersionNum)
            {
                TextAsset versionAsset = Resources.Load<TextAsset>("Version");
                if (versionAsset != null)
                {
                    Txt_VersionNum.text = versionAsset.text;
                }
            }
        }

        /// <summary>
        /// Runs on each open: it connects or prompts for a plane, hides the album, then registers
        /// ack handlers by command id.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            InitRealMachine();
            m_AlbumLayer.gameObject.SetActive(false);
            // For a R_TRANSFER2D ack, the result chooses one of three tips. receiveTime is
            // captured per ack, so each tip's predicate turns true 2.5 s after its own ack
            // arrived; for example, an ack at 10.0 s closes at 12.5 s or later.
            m_plane_ack_Listener.Listen((byte)ManualControlPlaneCmdID.R_TRANSFER2D, (t) =>
            {
                DateTime receiveTime = DateTime.Now;
                if (t.result == (byte)CpmmunicationsResult.SUCCESS_START)
                {
                    GameEntry.ShowMessageMgr.ShowTip("二维码开启成功", () => (DateTime.Now - receiveTime).TotalSeconds >= 2.5);
                }
                else if (t.result == (byte)CpmmunicationsResult.START_V2) 
                {
                    GameEntry.ShowMessageMgr.ShowTip("二维码正在开启", () => (DateTime.Now - receiveTime).TotalSeconds >= 2.5);
                }
                else
                {
                    GameEntry.ShowMessageMgr.ShowTip("二维码开启失败" + t.result.ToString(), () => (DateTime.Now - receiveTime).TotalSeconds >= 2.5);
                }
            });
            // SINGLE_EMPTY acks are only logged with their result and type.
            m_plane_ack_Listener.Listen((byte)ManualControlPlaneCmdID.SINGLE_EMPTY, (t) =>
            {
                Debug.Log(string.Format("result = {0}/type = {1}", t.result, t.type));
            });
        }

        /// <summary>
        /// The UI refresh is gated on isGetPlane because UpdateUI reads LinkedPlane.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            if (isGetPlane)
            {
                UpdateUI();
            }
        }

        //组件查找
        private void FindButtons()
        {
            //设置AttackBtn
            AttackBtn1 = transform.Find("LDPart/Btn/AttackBtn").GetComponent<Button>();
            // Paths are relative to the form root. Find returns null for a renamed or missing
            // child, and GetComponent on that null throws, so hierarchy changes break OnInit.
            AttackBtn2 = transform.Find("RDPart/Btn/AttackBtn").GetComponent<Button>();
            //设置ScanBtn
            ScanBtn1 = transform.Find("LDPart/Btn/ScanBtn").GetComponent<Button>();
            ScanBtn2 = transform.Find("RDPart/Btn/ScanBtn").GetComponent<Button>();
            //获取ArmBtn
            ArmBtn = transform.Find("RUPart/Btn/ArmBtn").GetComponent<Button>();
            DisArmBtn = transform.Find("RUPart/Btn/DisArmBtn").GetComponent<Button>();
            PhotoBtn = transform.Find("RUPart/Btn/PhotoBtn").GetComponent<Button>();
            MoreBtn = transform.Find("RUPart/Btn/MoreBtn").GetComponent<Button>();
            FlyBtn = transform.Find("RUPart/Btn/FlyBtn").GetComponent<Button>();
            //设置摄像头抬头
            LookUpBtn = transform.Find("RDPart/Btn/LookUpBtn").GetComponent<LongPressButton>();
            LookUpBtn2 = transform.Find("LDPart/Btn/LookUpBtn").GetComponent<LongPressButton>();
            //设置摄像头低头
            LookDownBtn = transform.Find("RDPart/Btn/LookDownBtn").GetComponent<LongPressButton>();
            LookDownBtn2 = transform.Find("LDPart/Btn/LookDownBtn").GetComponent<LongPressButton>();
            //设置VideoBtn
            OpenVideoBtn = transform.Find("RPart/Btn/OpenVideoBtn").GetComponent<Button>();
            CloseVideoBtn = transform.Find("RPart/Btn/CloseVideoBtn").GetComponent<Button>();
            //设置EscBtn
            EscBtn = transform.Find("Esc_Bg/EscBtn").GetComponent<Button>();
            //设置ModeBtn
            ModeBtn = transform.Find("LUPart/ModeBtn").GetComponent<Button>();
            // The two round indicators are children of ModeBtn; OnModeBtnClick shows exactly one
            // of them.
            Mode_LRound = ModeBtn.transform.Find("LRound").gameObject;
            Mode_RRound = ModeBtn.transform.Find("RRound").gameObject;
            //设置ShootBtn
            ShootBtn = transform.Find("LPart/ShootBtn").GetComponent<Button>();
            //设置StatusBtn
            StatusBtn = transform.Find("RUPart/RUBar/StatusBtn").GetComponent<Button>();
            WifiBtn = transform.Find("RUPart/RUBar/WifiBtn").GetComponent<Button>();
            BatteryBtn = transform.Find("RUPart/RUBar/BatteryBtn").GetComponent<Button>();
            SettingBtn = transform.Find("RUPart/RUBar/SettingBtn").GetComponent<Button>();
            //设置TraceBtn
            TraceBtn = MoreLayer.Find("TraceBtn").GetComponent<Button>();
            // Searched under MoreLayer rather than the form root, which is why MoreLayer must
            // already be set.
            VCirBtn = MoreLayer.Find("VCirBtn").GetComponent<Button>();
            BounceBtn = MoreLayer.Find("BounceBtn").GetComponent<Button>();
            SwitchLineBtn = MoreLayer.Find("SwitchLineBtn").GetComponent<Button>();
            CircleBtn = MoreLayer.Find("CircleBtn").GetComponent<Button>();
            //设置RotateBtn
            RotateBtn = MoreLayer.Find("360RotateBtn").GetComponent<Button>();
            //设置AimBtn
            AimBtn = MoreLayer.Find("AimBtn").GetComponent<Button>();
            //设置CurveFilghtBtn
            CurveFilghtBtn = MoreLayer.Find("CurveFlightBtn").GetComponent<Button>();
            FilpBtn = MoreLayer.Find("FilpBtn").GetComponent<Button>();
            //设置BackBtn
            BackBtn = MoreLayer.Find("BackBtn").GetComponent<Button>();
            //设置Wifibutton(2.4GHzbtn+5.8GHzbtn+APbtn)
            wifi24Btn = WifiLayer.Find("Button1").GetComponent<Button>();
            // Button1, Button2 and Button3 are taken as 2.4 GHz, 5.8 GHz and AP in that order.
            wifi5Btn = WifiLayer.Find("Button2").GetComponent<Button>();
            wifiApBtn = WifiLayer.Find("Button3").GetComponent<Button>();
            //移动
            MoveFBtn = MoreLayer.Find("TraceBtn (1)").GetComponent<Button>();
            // "TraceBtn (1)" to "(6)" are assigned to forward, back, left, right, up and down in
            // that order.
            MoveBBtn = MoreLayer.Find("TraceBtn (2)").GetComponent<Button>();
            MoveLBtn = MoreLayer.Find("TraceBtn (3)").GetComponent<Button>();
            MoveRBtn = MoreLayer.Find("TraceBtn (4)").GetComponent<Button>();
            MoveUBtn = MoreLayer.Find("TraceBtn (5)").GetComponent<Button>();
            MoveDBtn = MoreLayer.Find("TraceBtn (6)").GetComponent<Button>();
        }

        //初始化按钮事件
        private void InitButtons()
        {
            //初始化EscBtn
            EscBtn.onClick.AddListener(OnEscBtnClick);
            // Listeners are added once from OnInit; calling InitButtons again would add duplicate
            // listeners and fire each handler twice.
            ModeBtn.onClick.AddListener(OnModeBtnClick);
            ShootBtn.onClick.AddListener(OnShootBtnClick);
            StatusBtn.onClick.AddListener(OnStatusBtnClick);
            WifiBtn.onClick.AddListener(OnWifiBtnClick);
            BatteryBtn.onClick.AddListener(OnBatteryBtnClick);
            SettingBtn.onClick.AddListener(OnSettingBtnClick);
            AttackBtn1.onClick.AddListener(OnAttackBtnClick);
            AttackBtn2.onClick.AddListener(OnAttackBtnClick);
            ScanBtn1.onClick.AddListener(OnScanBtnClick);
            ScanBtn2.onClick.AddListener(OnScanBtnClick);
            ArmBtn.onClick.AddListener(OnArmBtnClick);
            // DisArmBtn shares OnArmBtnClick, which uses m_isArm to choose the command and keeps
            // only one of the two buttons visible.
            DisArmBtn.onClick.AddListener(OnArmBtnClick);
            PhotoBtn.onClick.AddListener(OnPhotoBtnClick);
            MoreBtn.onClick.AddListener(OnMoreBtnClick);
            FlyBtn.onClick.AddListener(OnFlyBtnClick);
            LookUpBtn.onClick.AddListener(OnLookUpBtnClick);
            LookUpBtn2.onClick.AddListener(OnLookUpBtnClick);
            LookDownBtn.onClick.AddListener(OnLookDownBtnClick);
            LookDownBtn2.onClick.AddListener(OnLookDownBtnClick);
            OpenVideoBtn.onClick.AddListener(OnOpenVideoBtnClick);
            CloseVideoBtn.onClick.AddListener(OnCloseVideoBtnClick);
            TraceBtn.onClick.AddListener(OnTraceBtnClick);
            VCirBtn.onClick.AddListener(OnVCirBtnClick);
            BounceBtn.onClick.AddListener(OnBounceBtnClick);
            SwitchLineBtn.onClick.AddListener(OnSwitchLineBtnClick);
            CircleBtn.onClick.AddListener(OnCircleBtnClick);
            RotateBtn.onClick.AddListener(OnRotateBtnClick);
            AimBtn.onClick.AddListener(OnAimBtnClick);
            CurveFilghtBtn.onClick.AddListener(OnCurveFilghtBtnClick);
            FilpBtn.onClick.AddListener(OnFilpBtnClick);
            // BackBtn toggles MoreLayer exactly like MoreBtn does.
            BackBtn.onClick.AddListener(() =>
            {
                MoreLayer.gameObject.SetActive(!MoreLayer.gameObject.activeSelf);
            });
            wifi24Btn.onClick.AddListener(OnWifi24BtnClick);
            wifi5Btn.onClick.AddListener(OnWifi5BtnClick);
            wifiApBtn.onClick.AddListener(OnWifiApBtnClick);
            MoveFBtn.onClick.AddListener(OnMoveFBtnClick);
            MoveBBtn.onClick.AddListener(OnMoveBBtnClick);
            MoveLBtn.onClick.AddListener(OnMoveLBtnClick);
            MoveRBtn.onClick.AddListener(OnMoveRBtnClick);
            MoveUBtn.onClick.AddListener(OnMoveUBtnClick);
            MoveDBtn.onClick.AddListener(OnMoveDBtnClick);
        }

        /// <summary>
        /// With a LinkedPlane already present, it goes straight to PlaneOnline. Otherwise it
        /// gathers the devices from DroneMgr and opens the plane list only if at least one
        /// qualifies, or logs that none can connect.
        /// </summary>
        private void InitRealMachine()
        {
            if (LinkedPlane != null)
            {
                PlaneOnline();
            }
            else
            {
                DroneManager droneMgr = GameEntry.DroneMgr;
                List<NetDevice> netlist = new List<NetDevice>();
                foreach (NetDevice netDevice in droneMgr.NetDeviceDict.Values)
                {
                    // Only devices whose BindClient equals 255 are collected; the list is used
                    // just for its count.
                    if (netDevice.BindClient == 255)
                    {
                        netlist.Add(netDevice);
                    }
                }
                if (netlist.Count > 0)
                {
                    GameMain.UIExtension.OpenUIForm(GameEntry.UI, UIFormId.PlaneListForm, null);
                }
                else
                {
                    ShowLog("没有能够连接的设备");
                }
            }
        }

        /// <summary>
        /// The battery sprite is swapped only when UpdateBattery returns true; an m_BatteryState
        /// outside 0–2 leaves the current sprite. The HP bar updates every frame.
        /// </summary>
        private void UpdateUI()
        {
            if (UpdateBattery(LinkedPlane.BatteryVolume))
            {
                switch (m_BatteryState)
                {
                    case 0:
                        BatteryBtn.image.sprite = Sprite_BatteyShotage;//电池电量不足
                        break;
                    case 1:
                        BatteryBtn.image.sprite = Sprite_BatteyWarning;//电池电量警示
                        break;
                    case 2:
                        BatteryBtn.image.sprite = Sprite_BatteyFull;//电池电量充足
                        break;
                }
            }
            UpdateHp();
        }

        /// <summary>
        /// hp is scaled to the slider range; for example, hp 75 gives 0.75. The text is reformatted
        /// only when the slider value actually changes, which avoids string work on unchanged
        /// frames.
        /// </summary>
        private void UpdateHp()
        {
            float value = hp / 100f;
            if (m_hpslider.value != value)
            {
                m_hpslider.value = value;
                hp_text.text = string.Format("HP {0}/{1}", m_MaxHp / 100 * hp, m_MaxHp);
            }
        }
        private void UpdateVirtualCamera()
        {
        }

        private void OnStatusBtnClick()
        {

        }

        private void OnWifiBtnClick()
        {

        }
        /// <summary>
        /// Reports LinkedPlane.BatteryVolume as a percentage through ShowLog.
        /// </summary>
        private void OnBatteryBtnClick()
        {
            ShowLog(string.Format("当前电量:{0}%", LinkedPlane.BatteryVolume));
        }

        private void OnSettingBtnClick()
        {
            GameMain.UIExtension.OpenUIForm(GameEntry.UI, UIFormId.SettingLayer, null);
        }

        /// <summary>
        /// Two-stage back: an open album is closed first. Otherwise, only when the current
        /// procedure is ProcedureDriving, it returns to the menu and closes this form; under any
        /// other procedure nothing happens.
        /// </summary>
        private void OnEscBtnClick()
        {
            if (m_AlbumLayer.gameObject.activeSelf)
            {
                m_AlbumLayer.gameObject.SetActive(false);
            }
            else
            {
                if (GameEntry.Procedure.CurrentProcedure is ProcedureDriving battle)
                {
                    battle.GotoMenu(false);
                    Close(false, 0.3f);
                }
            }
        }

        /// <summary>
        /// The left round indicator is shown in video mode and the right one in photo mode.
        /// </summary>
        private void OnModeBtnClick()
        {
            m_isPhotoMode = !m_isPhotoMode;
            Mode_LRound.SetActive(!m_isPhotoMode);
            Mode_RRound.SetActive(m_isPhotoMode);
        }

        /// <summary>
        /// All three commands go over TCP port 8085 with an ack callback. In photo mode the ack's
        /// extend bytes are decoded as UTF-8 and logged as the thumbnail path.
        /// </summary>
        private void OnShootBtnClick()
        {
            if (m_isPhotoMode)
            {// 单拍
                TCPSendPlaneCommand(LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_TAKE_PHOTO(MyPlaneid),
                    (t) =>
                    {
                        string path = System.Text.Encoding.UTF8.GetString(t.extend);
                        if (t.result == 1)
                        {
                            ShowLog("拍照成功");
                            Debug.Log("拍照缩略图路径:" + path);
                        }
                        else
                        {
                            ShowLog("拍照失败" + t.result + path);
                        }
                    }, null, 8085);
            }
            else
            {// 录像
                // m_isBeginRecord picks between ending and starting a recording.
                if (m_isBeginRecord)
                {
                    TCPSendPlaneCommand(LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_VIDEO_EndRecord(MyPlaneid),
                    (t) =>
                    {
                        if (t.result == 1)
                        {
                            ShowLog("录像成功");
                            // Recording state is cleared only on result 1; any other result keeps
                            // it set, so the next tap sends the end command again.
                            m_isBeginRecord = false;
                            ShootBtn.GetComponent<Image>().color = Color.white;
                        }
                        else
                        {
                            ShowLog("结束录像失败" + t.result);
                        }
                    }, null, 8085);
                }
                else
                {
                    TCPSendPlaneCommand(LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_VIDEO_BeginRecord(MyPlaneid),
                    (t) =>
                    {
                        string path = System.Text.Encoding.UTF8.GetString(t.extend);

                        // Results 1 and 2 both mark recording as active and turn the button red;
                        // only other results report a failure.
                        if (t.result == 1)
                        {
                            ShowLog("录像开始:");
                            m_isBeginRecord = true;
                            ShootBtn.GetComponent<Image>().color = Color.red;
                        }
                        else if (t.result == 2)
                        {
                            ShowLog("录像未结束:");
                            m_isBeginRecord = true;
                            ShootBtn.GetComponent<Image>().color = Color.red;
                        }
                        else
                        {
                            ShowLog("开始录像失败" + t.result + path);
                        }
                    }, null, 8085);
                }
            }
        }

        /// <summary>
        /// Fires via Atk_SingleLaser; only a result of 1 is logged, and other results are ignored.
        /// </summary>
        private void OnAttackBtnClick()
        {
            Atk_SingleLaser((t) =>
            {
                if (t.result == 1)
                {
                    Debug.Log("发射成功");
                }
            });
        }

        private void OnScanBtnClick()
        {

        }

        /// <summary>
        /// Sends Disarm when armed and Arm otherwise, then immediately flips m_isArm and swaps the
        /// visible button. A failed command therefore still changes the UI.
        /// </summary>
        private void OnArmBtnClick()
        {
            if (m_isArm)
            {//需要上锁
                Disarm();
            }
            else
            {
                Arm();
            }
            m_isArm = !m_isArm;
            ArmBtn.gameObject.SetActive(!m_isArm);
            DisArmBtn.gameObject.SetActive(m_isArm);

        }

        /// <summary>
        /// Landing is sent unconditionally. Takeoff first needs CheckPlaneStatus to pass, and the
        /// early return leaves m_isFly and the sprite unchanged.
        /// </summary>
        private void OnFlyBtnClick()
        {
            if (m_isFly)
            {
                EXITTakeoff();
                FlyBtn.image.sprite = Sprite_Takeoff;
            }
            else
            {
                if (!CheckPlaneStatus()) return;
                OneKeyTakeoff();
                FlyBtn.image.sprite = Sprite_Land;
            }
            m_isFly = !m_isFly;
        }
        private void OnOpenVideoBtnClick()
        {
            videoDecodeSample.StartPlay(MyPlaneid);
        }
        private void OnCloseVideoBtnClick()
        {
            videoDecodeSample.StopPlay();
        }
        private void OnMoreBtnClick()
        {
            MoreLayer.gameObject.SetActive(!MoreLayer.gameObject.activeSelf);
        }
        private void OnPhotoBtnClick()
        {
            // Passes this form so the album layer can act on the current controller.
            m_AlbumLayer.OnPhotoBtnClick(this);
        }
        private void OnWifi24BtnClick()
        {
        }

        private void OnWifi5BtnClick()
        {
        }

        private void OnWifiApBtnClick()
        {
        }


        /// <summary>
        /// A result of 1 shows the success tip; any other result shows the other message.
        /// </summary>
        private void WifiCallBack(mavlink_plane_ack_t t)
        {
            if (t.result == 1)
            {
                ShowLog("切换成功");
            }
            else
            {
                ShowLog("失败成功");
            }
        }

        private void OnTraceBtnClick()
        {
        }
        private void OnVCirBtnClick()
        {
            Vertical_Circle();
        }
        private void OnBounceBtnClick()
        {
            Bounce();
        }
        private void OnSwitchLineBtnClick()
        {
            // Flipped first, so SwitchLine receives the new state.
            m_isSwitchline = !m_isSwitchline;
            SwitchLine(m_isSwitchline);
        }
        private void OnCircleBtnClick()
        {
            Circle();
        }

        private void OnRotateBtnClick()
        {
            Yaw_Turn();
        }

        /// <summary>
        /// Only toggles the AimBox overlay; no command is sent.
        /// </summary>
        private void OnAimBtnClick()
        {
            AimBox.gameObject.SetActive(!AimBox.gameObject.activeSelf);
        }

        private void OnCurveFilghtBtnClick()
        {
            Curve_Flight();
        }

        private void OnFilpBtnClick()
        {
            Filp_Forward();
        }

        /// <summary>
        /// Each Move handler forwards to a BattleController command with fixed arguments; the three
        /// that take plane ids pass MyPlaneid for both.
        /// </summary>
        private void OnMoveFBtnClick()
        {
            MultiLaser(10);
        }

        private void OnMoveBBtnClick()
        {
            StopLaser();
        }

        private void OnMoveLBtnClick()
        {
            Plane_Cmd_MultiLoopLaser(3, 5);
        }

        private void OnMoveRBtnClick()
        {
            RoLAndRoR(-20, MyPlaneid, MyPlaneid);
        }

        private void OnMoveUBtnClick()
        {
            UpAndDown(20, MyPlaneid, MyPlaneid);
        }

        /// <summary>
        /// UpAndDown with -20 mirrors the +20 sent by MoveUBtn.
        /// </summary>
        private void OnMoveDBtnClick()
        {
            UpAndDown(-20, MyPlaneid, MyPlaneid);
        }

        /// <summary>
        /// Ignores other event argument types and any connect while a plane is already held, so
        /// PlaneOnline runs at most once per held plane here.
        /// </summary>
        protected override void OnConnectedDevice(object sender, GameEventArgs e)
        {
            base.OnConnectedDevice(sender, e);
            ConnectedDeviceEventArgs ne = e as ConnectedDeviceEventArgs;
            if (ne == null || isGetPlane) return;
            PlaneOnline();
        }

        /// <summary>
        /// Order: set the status icon, send a zero pitch command, start video for MyPlaneid, then
        /// open laser receiving with a logging callback.
        /// </summary>
        private void PlaneOnline()
        {
            //飞机上线,获取到对应飞机链接
            Debug.Log("飞机上线" + MyPlaneid);
            StatusBtn.GetComponent<Image>().sprite = Sprite_DroneNormal;
            // Both callbacks are null, so no reply to this pitch command is handled.
            TCPSendPlaneCommand(LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_Pitch(MyPlaneid, 0, 0), null, null, 8085);
            OnOpenVideoBtnClick();
            OpenReserveLaser((t) =>
            {
                Debug.Log($"打开激光接收回调{t.result}");
            });
        }

        /// <summary>
        /// Reacts only when the offline device is this form's plane and one is held; it swaps the
        /// icon and stops the video, and leaves isGetPlane as is.
        /// </summary>
        protected override void OnDisConnectedDevice(object sender, GameEventArgs e)
        {
            base.OnDisConnectedDevice(sender, e);
            OnDroneOfflineEventArgs ne = e as OnDroneOfflineEventArgs;
            if (ne == null || ne.NetDevice.PlaneID != MyPlaneid || !isGetPlane) return;
            StatusBtn.image.sprite = Sprite_DroneOff;
            OnCloseVideoBtnClick();
        }

    }
}

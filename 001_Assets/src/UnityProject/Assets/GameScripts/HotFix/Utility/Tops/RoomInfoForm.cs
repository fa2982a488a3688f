/*
 * Runs the room lobby screen for a drone match. On open it resets the room state and loads game
 * time, score and flight speed, from the room manager's RoomAndBattleInfo when the WebSocket
 * client is alive or from local settings otherwise. Each server push goes through
 * WebSocketClientReceiveDataCallback, which redraws the red and blue slots and the room
 * properties, registers this device as a guest once, and hands control to ProcedureMenu when the
 * battle status reaches 1. Owner edits are sent back through RoomAndBattleInfo. A lost WebSocket,
 * a lost linked plane or a lost owner connection returns to the menu.
 */
namespace GameMain
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;
    using CommunicationMgr;
    using GameFramework.Event;
    using MAVLink;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityGameFramework.Runtime;

    /// <summary>
    /// 房间信息界面类
    /// </summary>
    public class RoomInfoForm : UGuiForm
    {
        /// <summary>
        /// 飞机确认包监听类
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> m_PlaneAckExtendListener;
        /// <summary>
        /// 流程菜单对象
        /// </summary>
        private ProcedureMenu m_ProcedureMenu;
        /// <summary>
        /// 返回按钮
        /// </summary>
        [SerializeField] private Button m_ReturnButton;
        /// <summary>
        /// 随机按钮
        /// </summary>
        [Space(5.0f)]
        [SerializeField] private Button m_RandomButton;
        /// <summary>
        /// 红队对象遍历列表
        /// </summary>
        [SerializeField] private GridLayoutGroup m_RedRoomCampItemParent;
        /// <summary>
        /// 红队对象列表
        /// </summary>
        private RoomCampItem[] m_RedRoomCampItems;
        /// <summary>
        /// 蓝队对象遍历列表
        /// </summary>
        [SerializeField] private GridLayoutGroup m_BlueRoomCampItemParent;
        /// <summary>
        /// 蓝队用户项列表
        /// </summary>
        private RoomCampItem[] m_BlueRoomCampItems;
        /// <summary>
        /// 红队等待精灵
        /// </summary>
        [SerializeField] private Sprite m_RedWaitingSprite;
        /// <summary>
        /// 蓝队等待精灵
        /// </summary>
        [SerializeField] private Sprite m_BlueWaitingSprite;
        /// <summary>
        /// 默认用户图标
        /// </summary>
        [SerializeField] private Sprite m_DefaultUserIcon;
        /// <summary>
        /// 房主图标原始图像
        /// </summary>
        [Space(5.0f)]
        [SerializeField] private RawImage m_RoomOwnerIconRawImage;
        /// <summary>
        /// 房主姓名文本
        /// </summary>
        [SerializeField] private Text m_RoomOwnerNameText;
        /// <summary>
        /// 游戏时间文本
        /// </summary>
        [SerializeField] private Text m_GameTimeText;
        /// <summary>
        /// 减少游戏时间按钮
        /// </summary>
        [SerializeField] private Button m_DecreaseGameTimeButton;
        /// <summary>
        /// 增加游戏时间按钮
        /// </summary>
        [SerializeField] private Button m_IncreaseGameTimeButton;
        /// <summary>
        /// 游戏时间
        /// </summary>
        private int m_GameTime;
        /// <summary>
        /// 游戏分数文本
        /// </summary>
        [Space(3.0f)]
        [SerializeField] private Text m_GameScoreText;
        /// <summary>
        /// 减少游戏分数按钮
        /// </summary>
        [SerializeField] private Button m_DecreaseGameScoreButton;
        /// <summary>
        /// 增加游戏分数按钮
        /// </summary>
        [SerializeField] private Button m_IncreaseGameScoreButton;
        /// <summary>
        /// 游戏分数
        /// </summary>
        private int m_GameScore;
        /// <summary>
        /// 飞行速度文本
        /// </summary>
        [Space(3.0f)]
        [SerializeField] private Text m_FlightSpeedText;
        /// <summary>
        /// 减少飞行速度按钮
        /// </summary>
        [SerializeField] private Button m_DecreaseFlightSpeedButton;
        /// <summary>
        /// Button that raises the flight speed. InitRoomInfoForm disables it together with the
        /// decrease button, and nothing else in this class changes either button's interactable
        /// state, so both stay disabled while the form is open.
        /// </summary>
        [SerializeField] private Button m_IncreaseFlightSpeedButton;
        /// <summary>
        /// 飞行速度
        /// </summary>
        private int m_FlightSpeed;
        /// <summary>
        /// 队伍人数文本
        /// </summary>
        [Space(3.0f)]
        [SerializeField] private Text m_PlayerNumberText;
        /// <summary>
        /// 减少队伍人数按钮
        /// </summary>
        [SerializeField] private Button m_DecreasePlayerNumberButton;
        /// <summary>
        /// 增加队伍人数按钮
        /// </summary>
        [SerializeField] private Button m_IncreasePlayerNumberButton;
        /// <summary>
        /// 队伍人数
        /// </summary>
        private int m_PlayerNumber;
        /// <summary>
        /// 闪烁按钮
        /// </summary>
        [Space(5.0f)]
        [SerializeField] private Button m_BlinkButton;
        /// <summary>
        /// 闪烁按钮最后点击时间
        /// </summary>
        private float m_BlinkButtonLastClickedTime;
        /// <summary>
        /// 保存按钮
        /// </summary>
        [SerializeField] private Button m_SaveButton;
        /// <summary>
        /// 随机分配队伍开关按钮
        /// </summary>
        [SerializeField] private Button m_FreeTeamButton;
        /// <summary>
        /// 开关打开精灵
        /// </summary>
        [SerializeField] private Sprite m_SwitchOnSprite;
        /// <summary>
        /// 开关关闭精灵
        /// </summary>
        [SerializeField] private Sprite m_SwitchOffSprite;
        /// <summary>
        /// 开关开启标志
        /// </summary>
        private bool m_SwitchOn;
        /// <summary>
        /// 连接WiFi名称
        /// </summary>
        [Space(5.0f)]
        [SerializeField] private Text m_WifiNameText;
        /// <summary>
        /// 准备按钮
        /// </summary>
        [SerializeField] private Button m_PrepareBurron;
        /// <summary>
        /// 确定按钮
        /// </summary>
        [SerializeField] private Button m_ConfirmButton;
        /// <summary>
        /// 房客信息
        /// </summary>
        private RoomGuestInfo m_RoomGuestInfo;
        /// <summary>
        /// 是否已经向服务器发送房间和对战信息
        /// </summary>
        private bool m_CreateRoomAndBattleInfoToWebSocketServer;
        /// <summary>
        /// 房主是否离线
        /// </summary>
        private bool m_RoomOwnerOffline;
        /// <summary>
        /// 形式信息数组长度
        /// </summary>
        private int m_RoomInfosLength;
        /// <summary>
        /// 测试UDP面板
        /// </summary>
        [Space(5.0f)]
        [SerializeField] private RectTransform m_TestUdpPanel;
        /// <summary>
        /// 接收数据文本
        /// </summary>
        [SerializeField] private Text m_ReceiveDataText;
        /// <summary>
        /// 链接飞机文本
        /// </summary>
        [SerializeField] private Text m_LinkedPlaneText;
        /// <summary>
        /// 房主离线文本
        /// </summary>
        [SerializeField] private Text m_RoomOwnerOfflineText;

        /// <summary>
        /// 当房间信息界面初始化时
        /// </summary>
        /// <param name="userData">用户自定义数据</param>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Listeners are bound once, at init. Each button is cleared first, so it holds only
            // this form's handler even if init runs again.
            InitButtons();
            // includeInactive is true so slots hidden by UpdatePlayerNumberButtonAndText are still
            // collected. Later loops index the red and blue arrays in parallel, so both parents
            // need the same number of RoomCampItem children.
            m_RedRoomCampItems = m_RedRoomCampItemParent.GetComponentsInChildren<RoomCampItem>(true);
            m_BlueRoomCampItems = m_BlueRoomCampItemParent.GetComponentsInChildren<RoomCampItem>(true);
        }

        /// <summary>
        /// 当房间信息界面打开时
        /// </summary>
        /// <param name="userData">用户自定义数据</param>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // userData must be the ProcedureMenu. Returning to the menu passes it back, and the
            // receive callback calls OnRoomConfirmButtonClickEvent on it. When it is missing, the
            // method returns before subscribing and before InitRoomInfoForm, so the form opens
            // without any room setup.
            m_ProcedureMenu = userData as ProcedureMenu;
            if (m_ProcedureMenu == null)
            {
                Log.Warning("ProcedureMenu is invalid when open BattleModeForm.");
                return;
            }
            
            // 订阅WebSocket关闭事件
            GameEntry.Event.Subscribe(WebSocketCloseEventArgs.EventId, OnWebSocketClose);
            
            // 初始化房间信息界面
            InitRoomInfoForm();
        }

        /// <summary>
        /// 当房间信息界面转时
        /// </summary>
        /// <param name="elapseSeconds">逻辑流逝时间，以秒为单位</param>
        /// <param name="realElapseSeconds">真实流逝时间，以秒为单位</param>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // Runs on every update. When no plane is linked, it shows an error tip and returns to
            // the menu.
            ReturnWhenLinkedPlaneDisconnected(); // 连接的无人机断线时自动返回菜单界面
            // Called on every update before the owner-offline check, which reads
            // WebSocketClientIsAlive.
            GameEntry.Room.CreateSocketClientOrServer();
            // Returns to the menu once, when the client drops after this device has been
            // registered.
            UpdateRoomOwnerOffline(); // 更新房主离线状态
            // Does nothing unless the developer test panel was activated in InitRoomInfoForm.
            TestUpdateRoomManagerReceiveData(); // 测试更新房间管理器接收数据
        }

        /// <summary>
        /// 当房间信息界面关闭时
        /// </summary>
        /// <param name="isShutdown">是否关闭</param>
        /// <param name="userData">用户自定义数据</param>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // 取消订阅WebSocket关闭事件
            GameEntry.Event.Unsubscribe(WebSocketCloseEventArgs.EventId, OnWebSocketClose);

            // 取消房客信息更新券
            GameEntry.Room.WebSocketClientReceiveDataCallback -= WebSocketClientReceiveDataCallback;
            
            // The loop bound comes from the red array and is also used to index the blue array.
            // This relies on both camps having the same slot count.
            for (var index = 0; index < m_RedRoomCampItems.Length; index++)
            {
                // 销毁红队和蓝队项
                m_RedRoomCampItems[index].Shutdown();
                m_BlueRoomCampItems[index].Shutdown();
            }

            // 重置房客信息
            m_RoomGuestInfo = default;
            
            // Disposes the ack listener created in InitRoomInfoForm. It returns early if none
            // exists.
            CreateOrDisposeAckListeners(false);
        }

        /// <summary>
        /// 初始化所有按钮
        /// </summary>
        private void InitButtons()
        {
            // Each pair removes old handlers before adding the new one, so a repeated init cannot
            // stack duplicate click handlers.
            m_ReturnButton.onClick.RemoveAllListeners();
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_RandomButton.onClick.RemoveAllListeners();
            m_RandomButton.onClick.AddListener(OnRandomButtonClickEvent);
            m_DecreaseGameTimeButton.onClick.RemoveAllListeners();
            m_DecreaseGameTimeButton.onClick.AddListener(OnDecreaseGameTimeButtonClickEvent);
            m_IncreaseGameTimeButton.onClick.RemoveAllListeners();
            m_IncreaseGameTimeButton.onClick.AddListener(OnIncreaseGameTimeButtonClickEvent);
            m_DecreaseGameScoreButton.onClick.RemoveAllListeners();
            m_DecreaseGameScoreButton.onClick.AddListener(OnDecreaseGameScoreButtonClickEvent);
            m_IncreaseGameScoreButton.onClick.RemoveAllListeners();
            m_IncreaseGameScoreButton.onClick.AddListener(OnIncreaseGameScoreButtonClickEvent);
            m_DecreaseFlightSpeedButton.onClick.RemoveAllListeners();
            m_DecreaseFlightSpeedButton.onClick.AddListener(OnDecreaseFlightSpeedButtonClickEvent);
            m_IncreaseFlightSpeedButton.onClick.RemoveAllListeners();
            m_IncreaseFlightSpeedButton.onClick.AddListener(OnIncreaseFlightSpeedButtonClickEvent);
            m_DecreasePlayerNumberButton.onClick.RemoveAllListeners();
            m_DecreasePlayerNumberButton.onClick.AddListener(OnDecreasePlayerNumberButtonClickEvent);
            m_IncreasePlayerNumberButton.onClick.RemoveAllListeners();
            m_IncreasePlayerNumberButton.onClick.AddListener(OnIncreasePlayerNumberButtonClickEvent);
            m_BlinkButton.onClick.RemoveAllListeners();
            m_BlinkButton.onClick.AddListener(OnBlinkButtonClickEvent);
            m_SaveButton.onClick.RemoveAllListeners();
            m_SaveButton.onClick.AddListener(OnSaveButtonClickEvent);
            m_FreeTeamButton.onClick.RemoveAllListeners();
            m_FreeTeamButton.onClick.AddListener(OnFreeTeamButtonClickEvent);
            m_PrepareBurron.onClick.RemoveAllListeners();
            m_PrepareBurron.onClick.AddListener(OnPrepareButtonClickEvent);
            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
        }

        /// <summary>
        /// 当WebSocket关闭时
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件参数</param>
        private void OnWebSocketClose(object sender, GameEventArgs e)
        {
            // The tip's close predicate compares the current time with this captured time, so the
            // tip stays up for 2.5 seconds. The same pattern is used for every tip in this class.
            var dateTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21121"),
                () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                TipItem.TipsLevel.Error);
            // Set before returning, so UpdateRoomOwnerOffline will not raise a second tip and
            // return while the form is closing.
            m_RoomOwnerOffline = true;
            OnReturnButtonClickEvent();
        }

        /// <summary>
        /// 连接的无人机断线时自动返回菜单界面
        /// </summary>
        private void ReturnWhenLinkedPlaneDisconnected()
        {
            // A linked plane is required for this screen. Only when LinkedPlane is null does the
            // method go on to show the tip and leave.
            if (GameEntry.DroneMgr.LinkedPlane != null)
            {
                return;
            }

            var dateTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90020"),
                () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                TipItem.TipsLevel.Error);
            m_RoomOwnerOffline = true;
            OnReturnButtonClickEvent();
        }

        /// <summary>
        /// 更新房主离线状态
        /// </summary>
        private void UpdateRoomOwnerOffline()
        {
            // The method only acts when three things hold: this device has already sent its guest
            // info, the client is no longer alive, and the offline case has not yet been handled.
            // For example, a client that is down before registration does not trigger it, and
            // after the first trigger the flag blocks repeats.
            if (!m_CreateRoomAndBattleInfoToWebSocketServer ||
                GameEntry.Room.WebSocketClientIsAlive ||
                m_RoomOwnerOffline)
            {
                return;
            }

            var dateTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21121"),
                () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                TipItem.TipsLevel.Error);
            m_RoomOwnerOffline = true;
            OnReturnButtonClickEvent();
        }

        /// <summary>
        /// 初始化房间信息界面
        /// </summary>
        private void InitRoomInfoForm()
        {
            // 重置当前房间状态
            GameEntry.Room.CurrentRoomStatus = RoomManager.RoomStatus.Room;
            // Starts with a fresh guest record whose SNCode is not set here. CompareSNCode
            // therefore matches nothing until CreateAndSendRoomAndBattleInfoToServer fills it in.
            m_RoomGuestInfo = new RoomGuestInfo();
            // Zero means no guest-count baseline yet. LeaveRoomWhenSelfRoomInfoIsNotExist records
            // the baseline on its first run after registration.
            m_RoomInfosLength = 0;
            // Clearing both flags restarts registration and offline detection for this opening of
            // the form.
            m_CreateRoomAndBattleInfoToWebSocketServer = m_RoomOwnerOffline = false;

            var roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            // 从本地读取保存过的提交，如果是连接房间则这里需要跨端读取
            bool v = GameEntry.Room.WebSocketClientIsAlive;
            // When connected, the values come from the room manager's shared RoomAndBattleInfo so
            // they match the room. Otherwise the saved settings are used, with defaults of 3, 1000
            // and 1.
            if (v)
            {
                m_GameTime = roomAndBattleInfo.GameTime;
                m_GameScore = (int)roomAndBattleInfo.GameScore;
                m_FlightSpeed = roomAndBattleInfo.FlightSpeed;
            }
            else
            {
                m_GameTime = GameEntry.Setting.GetInt("RoomGameTime", 3);
                m_GameScore = GameEntry.Setting.GetInt("RoomGameScore", 1000);
                m_FlightSpeed = GameEntry.Setting.GetInt("RoomFlightSpeed", 1);
            }
            
            // Always starts at index 2, which UpdatePlayerNumberButtonAndText shows as 5v5 with
            // five slots per side. The saved RoomPlayerNumber is not read here.
            m_PlayerNumber = 2;
            // The free-team and prepare buttons are disabled here, and this class does not
            // re-enable them.
            m_FreeTeamButton.interactable = m_PrepareBurron.interactable = false;
            m_IncreaseFlightSpeedButton.interactable = m_DecreaseFlightSpeedButton.interactable = false;
            m_IncreasePlayerNumberButton.interactable = m_DecreasePlayerNumberButton.interactable = false;
            // Resetting to zero lets the first blink press pass the 4-second guard once the app
            // has run for more than 4 seconds.
            m_BlinkButtonLastClickedTime = 0.0f;
            // Must run before UpdateConnectedWiFiName, which passes this listener to GetRouteInfo.
            CreateOrDisposeAckListeners(true);
            // A null name makes the method show the localized fallback text.
            UpdateRoomOwnerIconAndNameText(null);
            // A delta of zero only clamps the loaded values, sets the button states and redraws
            // the text. For example, a stored game time of 7 becomes 5.
            UpdateGameTimeButtonAndText(0);
            UpdateGameScoreButtonText(0);
            UpdateFlightSpeedButtonAndText(0);
            UpdatePlayerNumberButtonAndText(0);
            // Every slot is reset to its camp's waiting sprite with no guest and no leave handler,
            // until the first server update arrives.
            InitRedAndBlueCampItems();
            // The free-team switch always starts off.
            UpdateFreeTeamButtonAndText(false);
            // Requests the route info from the linked plane. The WiFi text is filled later, when
            // the ack callback runs.
            UpdateConnectedWiFiName();
            
            // 注册更新房客信息券
            GameEntry.Room.WebSocketClientReceiveDataCallback += WebSocketClientReceiveDataCallback;
            bool developerMode = GameEntry.DroneMgr.DeveloperMode;
            // Test panel visibility follows developer mode. TestUpdateRoomManagerReceiveData
            // checks this active state before doing any work.
            m_TestUdpPanel.gameObject.SetActive(developerMode);
        }

        /// <summary>
        /// 创建或销毁飞机扩展确认包监听类
        /// </summary>
        /// <param name="create">是否创建</param>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                // The listener keys acks by their cmd byte. Its two boolean flags are passed as
                // they stand.
                m_PlaneAckExtendListener = new MavLinkKeyListener<byte, mavlink_plane_ack_extend_t>(
                    mavlink_plane_ack_extend_t => { return mavlink_plane_ack_extend_t.cmd; }, false, true);
                return;
            }

            // Makes a dispose call harmless when no listener was created, such as when OnOpen
            // returned early.
            if (m_PlaneAckExtendListener == null)
            {
                return;
            }

            m_PlaneAckExtendListener.Dispose();
            m_PlaneAckExtendListener = null;
        }

        /// <summary>
        /// 初始化红队和蓝队项
        /// </summary>
        private void InitRedAndBlueCampItems()
        {
            for (var i = 0; i < m_RedRoomCampItems.Length; i++)
            {
                // An empty guest (default) with no icon and no leave callback shows the slot as
                // waiting.
                m_RedRoomCampItems[i].Initialize(default, false, m_RedWaitingSprite, null, null);
                m_BlueRoomCampItems[i].Initialize(default, false, m_BlueWaitingSprite, null, null);
            }
        }

        /// <summary>
        /// 当返回按钮被点击时的事件函数
        /// </summary>
        private void OnReturnButtonClickEvent()
        {
            // 打开菜单界面，因为只有菜单界面调用了游戏模式界面，所以直接调用返回效果最好
            GameEntry.UI.OpenUIForm(UIFormId.MenuForm, m_ProcedureMenu);
            // 关闭房间信息界面
            Close(true, 0.3f);
            // 关闭房间管理器
            GameEntry.Room.Shutdown(1);
        }

        /// <summary>
        /// 当随机按钮被点击时的事件函数
        /// </summary>
        private void OnRandomButtonClickEvent()
        { }

        /// <summary>
        /// 当减少游戏时间按钮被点击时的事件函数
        /// </summary>
        private void OnDecreaseGameTimeButtonClickEvent()
        {
            // Every property button follows the same pattern: apply the step with clamping, then
            // push all room properties to the server. Only the owner can have these buttons
            // enabled.
            UpdateGameTimeButtonAndText(-1);
            UpdateRoomPropertyInfoToServer();
        }

        /// <summary>
        /// 当增加游戏时间按钮被点击时的事件函数
        /// </summary>
        private void OnIncreaseGameTimeButtonClickEvent()
        {
            // A step of one inside the clamped range of 3 to 5.
            UpdateGameTimeButtonAndText(1);
            UpdateRoomPropertyInfoToServer();
        }

        /// <summary>
        /// 当减少游戏分数按钮被点击时的事件函数
        /// </summary>
        private void OnDecreaseGameScoreButtonClickEvent()
        {
            // Score moves in steps of 1000 inside the clamped range of 1000 to 3000.
            UpdateGameScoreButtonText(-1000);
            UpdateRoomPropertyInfoToServer();
        }

        /// <summary>
        /// 当增加游戏分数按钮被点击时的事件函数
        /// </summary>
        private void OnIncreaseGameScoreButtonClickEvent()
        {
            // For example, 2000 plus 1000 gives 3000, which disables the increase button.
            UpdateGameScoreButtonText(1000);
            UpdateRoomPropertyInfoToServer();
        }

        /// <summary>
        /// 当减少飞行速度按钮被点击时的事件函数
        /// </summary>
        private void OnDecreaseFlightSpeedButtonClickEvent()
        {
            // Steps within 0 to 2, though InitRoomInfoForm leaves both speed buttons disabled.
            UpdateFlightSpeedButtonAndText(-1);
            UpdateRoomPropertyInfoToServer();
        }

        /// <summary>
        /// 当增加飞行速度按钮被时的事件函数
        /// </summary>
        private void OnIncreaseFlightSpeedButtonClickEvent()
        {
            // Same as the decrease handler, but one step up.
            UpdateFlightSpeedButtonAndText(1);
            UpdateRoomPropertyInfoToServer();
        }

        /// <summary>
        /// 当减少队员数按钮被点击时的事件函数
        /// </summary>
        private void OnDecreasePlayerNumberButtonClickEvent()
        {
            // Steps the team-size index within 0 to 2. Both team-size buttons stay disabled as set
            // in InitRoomInfoForm.
            UpdatePlayerNumberButtonAndText(-1);
            UpdateRoomPropertyInfoToServer();
        }

        /// <summary>
        /// 当增加队员数按钮被点击时的事件函数
        /// </summary>
        private void OnIncreasePlayerNumberButtonClickEvent()
        {
            // Same as the decrease handler, but one index up.
            UpdatePlayerNumberButtonAndText(1);
            UpdateRoomPropertyInfoToServer();
        }

        /// <summary>
        /// 当闪烁按钮被点击时的事件函数
        /// </summary>
        private void OnBlinkButtonClickEvent()
        {
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            // Rate-limits the command to one every 4 seconds of real time, using
            // realtimeSinceStartup. For example, after a click at 10.0 s, a click at 13.5 s is
            // ignored and one at 14.1 s is sent. A missing plane also aborts.
            if (Time.realtimeSinceStartup - m_BlinkButtonLastClickedTime <= 4.0f || linkedPlane == null)
            {
                return;
            }

            // The timestamp only updates when a command is actually sent, so ignored presses do
            // not extend the cooldown.
            m_BlinkButtonLastClickedTime = Time.realtimeSinceStartup;
            // The linked plane's own ID is passed twice, so the command targets only this plane.
            ushort planeID = linkedPlane.PlaneID;
            mavlink_formation_cmd_t blinkCmd =
                MavLink.GetFormationCmd_Set_RGB(3, FormationCmdMode.Flight, 255, 145, 0,
                    MAV_RGB_STATUS.FAST_BLINK, planeID, planeID, 0);
            // Sent over the plane's TCP link with the flag set to true.
            linkedPlane.TCP_SendML(blinkCmd, true);
        }
        
        /// <summary>
        /// 当保存按钮被点击时的事件函数
        /// </summary>
        private void OnSaveButtonClickEvent()
        {
            // These keys are read back by InitRoomInfoForm the next time the form opens without a
            // live client. UpdateRoomProperty enables this button only for the owner.
            GameEntry.Setting.SetInt("RoomGameTime", m_GameTime);
            GameEntry.Setting.SetInt("RoomGameScore", m_GameScore);
            GameEntry.Setting.SetInt("RoomFlightSpeed", m_FlightSpeed);
            // Written alongside the others, though InitRoomInfoForm starts from 2 and does not
            // read this key.
            GameEntry.Setting.SetInt("RoomPlayerNumber", m_PlayerNumber);
        }

        /// <summary>
        /// 当随机分配队伍开关按钮被点击时的事件函数
        /// </summary>
        private void OnFreeTeamButtonClickEvent()
        {
            // Flips the stored switch state and redraws the button. No room data is sent.
            UpdateFreeTeamButtonAndText(!m_SwitchOn);
        }

        /// <summary>
        /// 当准备按钮被点击时的事件函数
        /// </summary>
        private void OnPrepareButtonClickEvent()
        { }

        /// <summary>
        /// 当确定按钮被点击时的事件函数
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            RoomAndBattleInfo roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            // Only the owner can start, and only while the battle status is 0. A second press
            // after status becomes 1 is ignored.
            if (!GameEntry.Room.RoomOwner || roomAndBattleInfo.BattleGameStatus != 0)
            {
                return;
            }

            RoomGuestInfo[] roomGuestInfos = roomAndBattleInfo.RoomGuestInfos;
            // At least two guests must be in the room. Otherwise a tip is shown and nothing is
            // sent.
            if (roomGuestInfos == null || roomGuestInfos.Length < 2)
            {
                var dateTime = DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21120"),
                    () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                    TipItem.TipsLevel.Error);
                return;
            }

            for (var i = 0; i < roomGuestInfos.Length; i++)
            {
                // Any guest whose GuestBattleGameStatus is 3 blocks the start, with a tip.
                if (roomGuestInfos[i].GuestBattleGameStatus == 3)
                {
                    var dateTime = DateTime.Now;
                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21122"),
                        () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                        TipItem.TipsLevel.Error);
                    return;
                }
            }

            // The form does not close here. It closes when the server's update with status 1 comes
            // back through WebSocketClientReceiveDataCallback.
            roomAndBattleInfo.BattleGameStatus = 1;
            GameEntry.Room.WebSocketClientSendDataToServer(roomAndBattleInfo);
        }

        /// <summary>
        /// 测试更新房间管理器接收数据
        /// </summary>
        private void TestUpdateRoomManagerReceiveData()
        {
            if (!m_TestUdpPanel.gameObject.activeSelf)
            {
                return;
            }

            if (m_ReceiveDataText != null)
            {
                var receiveData = GameEntry.Room.ReceiveData;
                // Shows the room manager's last received data with the WebSocket state on the next
                // line.
                m_ReceiveDataText.text = string.Format("{0}\n{1}", receiveData, GameEntry.Room.WebSocketState);
            }

            if (m_LinkedPlaneText != null)
            {
                LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
                if (linkedPlane != null)
                {
                    // Shows the SN of the linked plane. When there is none, a fixed text is shown
                    // instead.
                    m_LinkedPlaneText.text = "SN: " + linkedPlane.SN;
                }
                else
                {
                    m_LinkedPlaneText.text = "没有飞机出战";
                }
            }
            
            if (m_RoomOwnerOfflineText != null)
            {
                // Shows two things side by side: the live client state and this form's own
                // owner-offline flag, which can differ.
                var roomOwnerOfflineText = m_RoomOwnerOffline ? "房主掉线" : "房主在线";
                var realOwnerOfflineText = GameEntry.Room.WebSocketClientIsAlive ? "客户端在线" : "客户端掉线";
                m_RoomOwnerOfflineText.text = realOwnerOfflineText + " " + roomOwnerOfflineText;
            }
        }

        /// <summary>
        /// 比较SN码
        /// </summary>
        /// <param name="sourceSNCode">源SN码</param>
        /// <param name="destinationSNCode">目标SN码</param>
        /// <returns>是否一致</returns>
        private bool CompareSNCode(byte[] sourceSNCode, byte[] destinationSNCode)
        {
            // Decodes as UTF-8 and strips NUL characters, so a zero-padded buffer matches an
            // unpadded one. For example, bytes "AB\0\0" and "AB" both become "AB" and compare
            // equal.
            string sourceFaceName = sourceSNCode == null || sourceSNCode.Length == 0
                ? null
                : Encoding.UTF8.GetString(sourceSNCode).Replace("\0", null);
            string destinationFaceName = destinationSNCode == null || destinationSNCode.Length == 0
                ? null
                : Encoding.UTF8.GetString(destinationSNCode).Replace("\0", null);
            // Null or empty input on either side becomes null, and two nulls do not match because
            // of the second condition. Two buffers made only of NULs both become "" and do match.
            return sourceFaceName == destinationFaceName && sourceFaceName != null;
        }

        /// <summary>
        /// 房客信息更新回调
        /// </summary>
        /// <param name="serverRoomAndBattleInfo">服务器房间和对战信息</param>
        private void WebSocketClientReceiveDataCallback(RoomAndBattleInfo serverRoomAndBattleInfo)
        {
            // 更新红队和蓝队
            UpdateRedAndBlueCamp(serverRoomAndBattleInfo);
            // 更新房间属性
            UpdateRoomProperty(serverRoomAndBattleInfo);
            // 当本机房客信息离开时退出服务器房间
            LeaveRoomWhenSelfRoomInfoIsNotExist(serverRoomAndBattleInfo);
            // 创建并发送房间和对战信息给服务器
            CreateAndSendRoomAndBattleInfoToServer();

            // The calls above run in a fixed order. The camp update refreshes m_RoomGuestInfo, the
            // leave check then uses it, and registration comes last, so the leave check starts
            // only on the update after registration. Status 1 means the owner confirmed the start.
            if (serverRoomAndBattleInfo.BattleGameStatus == 1)
            {
                // 响应房主确定按钮被点击
                m_ProcedureMenu.OnRoomConfirmButtonClickEvent();
                // Unsubscribes before closing, so no further server updates reach this form while
                // it fades out.
                GameEntry.Room.WebSocketClientReceiveDataCallback -= WebSocketClientReceiveDataCallback;
                // 关闭房间信息界面
                Close(true, 0.3f);
            }
        }

        /// <summary>
        /// 更新红队和蓝队
        /// </summary>
        /// <param name="serverRoomAndBattleInfo">服务器房间和对战信息</param>
        private void UpdateRedAndBlueCamp(RoomAndBattleInfo serverRoomAndBattleInfo)
        {
            RoomGuestInfo[] roomGuestInfos = serverRoomAndBattleInfo.RoomGuestInfos;
            // An update without guests leaves the slots and the local guest record as they were.
            if (roomGuestInfos == null || roomGuestInfos.Length == 0)
            {
                return;
            }

            var redRoomGuestInfoList = new List<RoomGuestInfo>();
            var blueRoomGuestInfoList = new List<RoomGuestInfo>();
            for (var i = 0; i < roomGuestInfos.Length; i++)
            {
                // Replaces the local record with the server's copy of this device, matched by SN.
                if (CompareSNCode(roomGuestInfos[i].SNCode, m_RoomGuestInfo.SNCode))
                {
                    m_RoomGuestInfo = roomGuestInfos[i];
                }

                // Camp 1 goes to red. Any other value goes to blue.
                if (roomGuestInfos[i].Camp == 1)
                {
                    redRoomGuestInfoList.Add(roomGuestInfos[i]);
                }
                else
                {
                    blueRoomGuestInfoList.Add(roomGuestInfos[i]);
                }
            }

            // Guests fill slots in server order, and slots past the list are reset to waiting. For
            // example, with 3 red guests and 5 slots, slots 0 to 2 show guests and slots 3 and 4
            // wait. Guests beyond the slot count are not shown.
            for (var i = 0; i < m_RedRoomCampItems.Length; i++)
            {
                if (i < redRoomGuestInfoList.Count)
                {
                    // Marks this device's own row. Occupied slots get OnLeaveButtonClickEvent as
                    // their leave callback.
                    var isLocalPlane = CompareSNCode(redRoomGuestInfoList[i].SNCode, m_RoomGuestInfo.SNCode);
                    m_RedRoomCampItems[i].Initialize(redRoomGuestInfoList[i], isLocalPlane, m_RedWaitingSprite,
                        m_DefaultUserIcon, OnLeaveButtonClickEvent);
                }
                else
                {
                    m_RedRoomCampItems[i].Initialize(default, false, m_RedWaitingSprite, null, null);
                }

                if (i < blueRoomGuestInfoList.Count)
                {
                    var isLocalPlane = CompareSNCode(blueRoomGuestInfoList[i].SNCode, m_RoomGuestInfo.SNCode);
                    m_BlueRoomCampItems[i].Initialize(blueRoomGuestInfoList[i], isLocalPlane, m_BlueWaitingSprite,
                        m_DefaultUserIcon, OnLeaveButtonClickEvent);
                }
                else
                {
                    m_BlueRoomCampItems[i].Initialize(default, false, m_BlueWaitingSprite, null, null);
                }
            }
        }

        /// <summary>
        /// 更新房间属性
        /// </summary>
        /// <param name="serverRoomAndBattleInfo">服务器房间和对战信息</param>
        private void UpdateRoomProperty(RoomAndBattleInfo serverRoomAndBattleInfo)
        {
            // 提交到服务器的数据必须与从服务器更新的数据保持一致
            m_GameTime = serverRoomAndBattleInfo.GameTime;
            // The server's unsigned score is cast to int. The redraw calls below clamp it to 1000
            // to 3000.
            m_GameScore = (int)serverRoomAndBattleInfo.GameScore;
            m_FlightSpeed = serverRoomAndBattleInfo.FlightSpeed;
            // 更新房间主机信息
            UpdateRoomOwnerIconAndNameText(serverRoomAndBattleInfo.RoomOwnerName);
            // 更新按钮状态信息
            UpdateGameTimeButtonAndText(0);
            UpdateGameScoreButtonText(0);
            UpdateFlightSpeedButtonAndText(0);
            // Team size is redrawn from the local index. It is not taken from the server info.
            UpdatePlayerNumberButtonAndText(0);
            
            // 保存按钮和确认按钮的状态信息
            bool interactable = GameEntry.Room.RoomOwner;
            // Save and confirm are enabled only for the owner, and this is re-evaluated on every
            // server update.
            m_SaveButton.interactable = m_ConfirmButton.interactable = interactable;
        }

        /// <summary>
        /// 当离开按钮被点击时的事件函数
        /// </summary>
        /// <param name="roomGuestInfo">房客信息</param>
        private void OnLeaveButtonClickEvent(RoomGuestInfo roomGuestInfo)
        {
            // Leave requests are ignored until this device has registered with the server.
            if (!m_CreateRoomAndBattleInfoToWebSocketServer)
            {
                return;
            }

            // Leaving one's own row returns to the menu, which also shuts the room manager down.
            if (CompareSNCode(roomGuestInfo.SNCode, m_RoomGuestInfo.SNCode))
            {
                OnReturnButtonClickEvent();
                return;
            }

            // For another guest's row, the request asks the room manager to remove that guest by
            // SN and broadcast the change.
            GameEntry.Room.WebSocketLeaveRoomAndBroadcast(roomGuestInfo.SNCode);
        }

        /// <summary>
        /// 当本机房客信息离开时退出服务器房间
        /// </summary>
        /// <remarks>这个函数可以不加RoomOwner对退出房间状态做出判断，因为RoomOwner已经封装了本地数值，
        /// 不用向外部服务器读出来，但是需要时加更安全</remarks>
        /// <param name="serverRoomAndBattleInfo">服务器房间和对战信息</param>
        private void LeaveRoomWhenSelfRoomInfoIsNotExist(RoomAndBattleInfo serverRoomAndBattleInfo)
        {
            if (!m_CreateRoomAndBattleInfoToWebSocketServer)
            {
                return;
            }

            RoomGuestInfo[] roomGuestInfos = serverRoomAndBattleInfo.RoomGuestInfos;
            // A null guest list leaves the baseline unchanged.
            if (roomGuestInfos == null)
            {
                return;
            }

            // The first update after registration only records the guest count as the baseline.
            if (m_RoomInfosLength == 0)
            {
                m_RoomInfosLength = roomGuestInfos.Length;
                return;
            }

            // If the count is unchanged, the membership search is skipped.
            if (m_RoomInfosLength == roomGuestInfos.Length)
            {
                return;
            }
            
            // 除第一次外，连接的客户端飞机匹配失败时
            m_RoomInfosLength = roomGuestInfos.Length;
            // Once the count changes, the new count becomes the baseline and this device's SN is
            // searched for. For example, going from 4 guests to 3 without its SN returns to the
            // menu, while going to 5 with its SN stays and keeps 5.
            var index =
                Array.FindIndex(roomGuestInfos, info => CompareSNCode(info.SNCode, m_RoomGuestInfo.SNCode));
            if (index >= 0)
            {
                return;
            }

            OnReturnButtonClickEvent();
        }

        /// <summary>
        /// 更新房主图标和姓名文本
        /// </summary>
        /// <param name="roomOwnerNameBytes">房主名称字节集</param>
        private void UpdateRoomOwnerIconAndNameText(byte[] roomOwnerNameBytes)
        {
            // The icon always shows the default user icon. Only the name text depends on the
            // input.
            m_RoomOwnerIconRawImage.texture = m_DefaultUserIcon.texture;
            // A missing name, or one that decodes to an empty string, shows the localized fallback
            // text.
            if (roomOwnerNameBytes == null || roomOwnerNameBytes.Length == 0)
            {
                m_RoomOwnerNameText.text = GameEntry.Localization.GetString("21106");
                return;
            }

            var roomOwnerName = Encoding.UTF8.GetString(roomOwnerNameBytes);
            m_RoomOwnerNameText.text = string.IsNullOrEmpty(roomOwnerName)
                ? GameEntry.Localization.GetString("21106")
                : roomOwnerName;
        }

        /// <summary>
        /// 更新游戏时间按钮和文本
        /// </summary>
        /// <param name="gameTime">是否增加游戏时间</param>
        private void UpdateGameTimeButtonAndText(int gameTime)
        {
            // Adds the delta, then clamps to 3 to 5. A button is enabled only for the owner and
            // only when its direction has room to move. For example, 4 plus 1 gives 5, which
            // disables increase and leaves decrease enabled for the owner.
            m_GameTime = m_GameTime + gameTime;
            if (m_GameTime <= 3)
            {
                m_GameTime = 3;
                m_DecreaseGameTimeButton.interactable = false;
                m_IncreaseGameTimeButton.interactable = GameEntry.Room.RoomOwner;
            }
            else if (m_GameTime >= 5)
            {
                m_GameTime = 5;
                m_DecreaseGameTimeButton.interactable = GameEntry.Room.RoomOwner;
                m_IncreaseGameTimeButton.interactable = false;
            }
            else
            {
                m_DecreaseGameTimeButton.interactable = GameEntry.Room.RoomOwner;
                m_IncreaseGameTimeButton.interactable = GameEntry.Room.RoomOwner;
            }

            m_GameTimeText.text = string.Format("{0}", m_GameTime);
        }

        /// <summary>
        /// 更新游戏分数按钮和文本
        /// </summary>
        /// <param name="gameScore">是否增加游戏分数</param>
        private void UpdateGameScoreButtonText(int gameScore)
        {
            // Same clamping scheme over 1000 to 3000. A delta of zero only clamps and refreshes
            // the buttons.
            m_GameScore = m_GameScore + gameScore;
            if (m_GameScore <= 1000)
            {
                m_GameScore = 1000;
                m_DecreaseGameScoreButton.interactable = false;
                m_IncreaseGameScoreButton.interactable = GameEntry.Room.RoomOwner;
            }
            else if (m_GameScore >= 3000)
            {
                m_GameScore = 3000;
                m_DecreaseGameScoreButton.interactable = GameEntry.Room.RoomOwner;
                m_IncreaseGameScoreButton.interactable = false;
            }
            else
            {
                m_DecreaseGameScoreButton.interactable = GameEntry.Room.RoomOwner;
                m_IncreaseGameScoreButton.interactable = GameEntry.Room.RoomOwner;
            }

            m_GameScoreText.text = string.Format("{0}", m_GameScore);
        }

        /// <summary>
        /// 更新飞行速度按钮和文本
        /// </summary>
        /// <param name="flightSpeed">是否增加飞行速度</param>
        private void UpdateFlightSpeedButtonAndText(int flightSpeed)
        {
            // Clamped to 0 to 2, and each index maps to its own localized label. This method does
            // not change button states.
            m_FlightSpeed += flightSpeed;
            m_FlightSpeed = Mathf.Clamp(m_FlightSpeed, 0, 2);
            switch (m_FlightSpeed)
            {
                case 0:
                    m_FlightSpeedText.text = GameEntry.Localization.GetString("12011");
                    break;
                case 1:
                    m_FlightSpeedText.text = GameEntry.Localization.GetString("12012");
                    break;
                case 2:
                    m_FlightSpeedText.text = GameEntry.Localization.GetString("12013");
                    break;
                default:
                    m_FlightSpeed = 1;
                    m_FlightSpeedText.text = GameEntry.Localization.GetString("12012");
                    break;
            }
        }

        /// <summary>
        /// 更新队伍人数按钮和文本
        /// </summary>
        /// <param name="playerNumber">是否增加队伍人数</param>
        private void UpdatePlayerNumberButtonAndText(int playerNumber)
        {
            m_PlayerNumber += playerNumber;
            // Index 0, 1 and 2 give 1v1, 3v3 and 5v5. v is the number of visible slots per side.
            m_PlayerNumber = Mathf.Clamp(m_PlayerNumber, 0, 2);
            var count = m_RedRoomCampItems.Length;
            int v;
            switch (m_PlayerNumber)
            {
                case 0:
                    m_PlayerNumberText.text = "1v1";
                    v = 1;
                    break;
                case 1:
                    m_PlayerNumberText.text = "3v3";
                    v = 3;
                    break;
                case 2:
                    m_PlayerNumberText.text = "5v5";
                    v = 5;
                    break;
                default:
                    m_PlayerNumber = 1;
                    m_PlayerNumberText.text = "3v3";
                    v = 3;
                    break;
            }

            // For example, with index 1, slots 0 to 2 are shown and slot 3 onward is hidden in
            // both camps. The loop bound comes from the red array.
            for (var i = 0; i < count; i++)
            {
                var isActive = i < v;
                m_RedRoomCampItems[i].gameObject.SetActive(isActive);
                m_BlueRoomCampItems[i].gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// 更新房间属性信息到服务器
        /// </summary>
        private void UpdateRoomPropertyInfoToServer()
        {
            RoomAndBattleInfo roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
            // Copies the owner flag and all four local settings into the shared room info as
            // bytes. The clamped ranges (3 to 5, 0 to 2) fit in a byte, and the score is sent as
            // uint.
            roomAndBattleInfo.RoomOwner = GameEntry.Room.RoomOwner ? (byte)1 : (byte)0;
            roomAndBattleInfo.GameTime = (byte)m_GameTime;
            roomAndBattleInfo.GameScore = (uint)m_GameScore;
            roomAndBattleInfo.FlightSpeed = (byte)m_FlightSpeed;
            roomAndBattleInfo.PlayerNumber = (byte)m_PlayerNumber;
            GameEntry.Room.WebSocketClientSendDataToServer(roomAndBattleInfo);
        }

        /// <summary>
        /// 更新随机分配队伍开关按钮和文本
        /// </summary>
        /// <param name="switchOn">是否开启</param>
        private void UpdateFreeTeamButtonAndText(bool switchOn)
        {
            // The state is stored before the child check, so the flag still changes even if the
            // visuals cannot be updated.
            m_SwitchOn = switchOn;
            var texts = m_FreeTeamButton.GetComponentsInChildren<Text>(true);
            // The button must have exactly two Text children, found including inactive ones.
            // Otherwise an error is logged and only the stored state changes.
            if (texts == null || texts.Length != 2)
            {
                Debug.LogError(m_FreeTeamButton.name + "中不存在两个Text!");
                return;
            }

            if (switchOn)
            {
                // On: the on sprite is shown, the first label becomes half-transparent white and
                // the second becomes opaque dark. Off reverses the two label colors.
                m_FreeTeamButton.image.overrideSprite = m_SwitchOnSprite;
                texts[0].color = new Color(1.0f, 1.0f, 1.0f, 128.0f / 255.0f);
                texts[1].color = new Color(37.0f / 255.0f, 38.0f / 255.0f, 54.0f / 255.0f, 1.0f);
            }
            else
            {
                m_FreeTeamButton.image.overrideSprite = m_SwitchOffSprite;
                texts[0].color = new Color(37.0f / 255.0f, 38.0f / 255.0f, 54.0f / 255.0f, 1.0f);
                texts[1].color = new Color(1.0f, 1.0f, 1.0f, 128.0f / 255.0f);
            }
        }

        /// <summary>
        /// 更新连接WiFi名称文本
        /// </summary>
        private void UpdateConnectedWiFiName()
        {
            GameEntry.DroneMgr.LinkedManager.GetRouteInfo(0, null, m_PlaneAckExtendListener,
                mavlink_plane_ack_extend_t =>
                {
                    // Captured when the ack arrives, and used by every tip below.
                    var dateTime = DateTime.Now;
                    // An ack that is not accepted shows a tip and leaves the existing WiFi text as
                    // it is.
                    if (mavlink_plane_ack_extend_t.result != (byte)CMD_ACK_RESULT.RESULT_ACCEPTED)
                    {
                        GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21119"), 
                            () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                            TipItem.TipsLevel.Error);
                        return;
                    }

                    var bytes = mavlink_plane_ack_extend_t.extend;
                    // Empty ack data, or data that decodes to nothing, shows a tip and clears the
                    // text.
                    if (bytes == null || bytes.Length == 0)
                    {
                        GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21119"), 
                            () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                            TipItem.TipsLevel.Error);
                        m_WifiNameText.text = null;
                        return;
                    }

                    var s = Encoding.UTF8.GetString(bytes);
                    if (string.IsNullOrEmpty(s))
                    {
                        GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21119"), 
                            () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                            TipItem.TipsLevel.Error);
                        m_WifiNameText.text = null;
                        return;
                    }

                    // The data must hold at least two fields separated by '|', and only the first
                    // is displayed. For example, "abc|xyz" displays "abc".
                    var splitAry = s.Split("|".ToCharArray());
                    if (splitAry == null || splitAry.Length < 2)
                    {
                        GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21119"), 
                            () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                            TipItem.TipsLevel.Error);
                        m_WifiNameText.text = null;
                        return;
                    }

                    m_WifiNameText.text = splitAry[0] ?? "";
                }, null);
        }

        /// <summary>
        /// 创建并发送房间和对战信息给服务器
        /// </summary>
        private void CreateAndSendRoomAndBattleInfoToServer()
        {
            LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
            // Registration runs at most once per opening of the form. It needs the flag to be
            // unset, a live client and a linked plane. Until all three hold, each server update
            // retries.
            if (!m_CreateRoomAndBattleInfoToWebSocketServer && GameEntry.Room.WebSocketClientIsAlive && linkedPlane != null)
            {
                // The plane's SN identifies this device in every CompareSNCode lookup.
                byte[] snCode = linkedPlane.NetDevice.t232.sn;
                UserDetailInfo userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
                // If the user has no nickname, the raw SN bytes are used as the display name
                // instead.
                byte[] nicknameByte = string.IsNullOrEmpty(userDetailInfo.nname)
                    ? snCode
                    : Encoding.UTF8.GetBytes(userDetailInfo.nname);
                RoomAndBattleInfo roomAndBattleInfo = GameEntry.Room.RoomAndBattleInfo;
                // Fills the shared room info with this device's owner flag, its name as the room
                // owner name, a null WiFi name and the current local settings.
                roomAndBattleInfo.RoomOwner = GameEntry.Room.RoomOwner ? (byte)1 : (byte)0;
                roomAndBattleInfo.WiFiName = null;
                roomAndBattleInfo.RoomOwnerName = nicknameByte;
                roomAndBattleInfo.GameTime = (byte)m_GameTime;
                roomAndBattleInfo.GameScore = (uint)m_GameScore;
                roomAndBattleInfo.FlightSpeed = (byte)m_FlightSpeed;
                roomAndBattleInfo.PlayerNumber = (byte)m_PlayerNumber;

                RoomGuestInfo[] roomGuestInfos = roomAndBattleInfo.RoomGuestInfos;
                IPAddress localIPAddress = GameEntry.Room.LocalIPAddress;
                // A missing or loopback local IP aborts before the flag is set, so registration is
                // tried again on the next server update.
                if (localIPAddress == null || localIPAddress.ToString() == IPAddress.Loopback.ToString())
                {
                    Debug.Log(string.Format("创建并发送房间和对战信息到服务器失败,本机IP地址【{0}】无效!", localIPAddress));
                    return;
                }

                byte[] ipAddressByte = localIPAddress.GetAddressBytes();
                // This record becomes the local identity for SN matching. It starts with a respawn
                // status of 0 and an HP value of 100.
                m_RoomGuestInfo = new RoomGuestInfo()
                {
                    IpAddress = ipAddressByte, NickName = nicknameByte, SNCode = snCode,
                    RespawnStatus = 0, HpVolume = 100,
                };
                // Adds this device to the server's guest list unless it is already there.
                roomAndBattleInfo.RoomGuestInfos = CreateRoomGuestInfo(roomGuestInfos, m_RoomGuestInfo);
                GameEntry.Room.WebSocketClientSendDataToServer(roomAndBattleInfo);
                // Set only after sending, which also enables the owner-offline check, leave
                // requests and the membership check.
                m_CreateRoomAndBattleInfoToWebSocketServer = true;
                var dateTime = DateTime.Now;
                // If the room was already in battle status 1 or 2 when this device joined, a tip
                // is shown and it returns to the menu.
                if (roomAndBattleInfo.BattleGameStatus == 1 || roomAndBattleInfo.BattleGameStatus == 2)
                {
                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("21123"),
                        () => { return (DateTime.Now - dateTime).TotalSeconds >= 2.5; },
                        TipItem.TipsLevel.Error);
                    OnReturnButtonClickEvent();
                }
            }
        }

        /// <summary>
        /// 创建房客信息，若原数组为空或不包含房客信息则创建新的数组
        /// </summary>
        /// <param name="serverRoomGuestInfos">服务器房客信息数组</param>
        /// <param name="localRoomGuestInfo">本地房客信息</param>
        /// <returns>房客信息数组</returns>
        private RoomGuestInfo[] CreateRoomGuestInfo(RoomGuestInfo[] serverRoomGuestInfos, RoomGuestInfo localRoomGuestInfo)
        {
            // With no server guests, the result is a new array holding only the local guest.
            if (serverRoomGuestInfos == null || serverRoomGuestInfos.Length == 0)
            {
                return new[] { localRoomGuestInfo };
            }

            // Guests are matched by SN. When this device is already listed, the server array is
            // returned unchanged and the server's copy of this device is kept.
            int index = Array.FindIndex(serverRoomGuestInfos,
                info => CompareSNCode(info.SNCode, localRoomGuestInfo.SNCode));
            // 包含房客信息
            if (index >= 0)
            {
                return serverRoomGuestInfos;
            }

            // 不包含房客信息
            var length = serverRoomGuestInfos.Length;
            // Otherwise a copy one element longer is made, with the local guest appended last. For
            // example, 2 server guests give an array of length 3 with the local guest at index 2.
            var dummyRoomGuestInfos = new RoomGuestInfo[length + 1];
            Array.Copy(serverRoomGuestInfos, dummyRoomGuestInfos, length);
            dummyRoomGuestInfos[length] = localRoomGuestInfo;
            return dummyRoomGuestInfos;
        }
    }
}

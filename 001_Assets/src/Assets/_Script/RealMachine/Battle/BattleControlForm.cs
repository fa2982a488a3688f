/*
 * Runs the battle HUD for a real-machine drone match. OnOpen takes the ProcedureRoom passed as
 * userData and points the VirtualDrone camera at a render texture. It then wires the buttons,
 * builds red and blue player icons, subscribes to battle-room WebSocket messages, and starts laser
 * receiving, video and auto takeoff. Each frame after a plane is linked, the battery icon and the
 * player's own HP display are refreshed from inherited state. Room messages are parsed and
 * dispatched to handlers that update playerInfoDict, the per-drone icons and the local hp. A zero
 * countdown, an EndGame message or the player's own departure opens the settlement form and closes
 * this one, and OnClose undoes what OnOpen started.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine.Video;
using Managers;
using Newtonsoft.Json;
using CCommon;
using GameMain;
using GameFramework.Event;
using Modules.RealMachine;
using Modules.RealMachine.Game;

namespace Modules.RealMachine
{
    /// <summary>
    /// The plane link, hp, HP slider, battery state and the laser, takeoff and arm calls are
    /// inherited, not declared here; this class adds the HUD and the room-message handling on top
    /// of them.
    /// </summary>
    public class BattleControlForm : BattleController
    {
        [SerializeField] 
        VideoDecodeSample videoDecodeSample;

        /// <summary>
        /// Assigned as the VirtualDrone camera's targetTexture in OnOpen, so that camera draws into
        /// this texture instead of the screen.
        /// </summary>
        [SerializeField]
        RenderTexture m_AR_RenderTexture;

        /// <summary>
        /// The inspector value is replaced in OnOpen by the child found at "AimBox".
        /// </summary>
        [SerializeField]
        private RectTransform AimBox;
        /// <summary>
        /// Lets the user restart laser receiving by hand; OnOpen already starts it once.
        /// </summary>
        [SerializeField]
        private Button m_ORLButton;
        #region 资料
        [SerializeField]
        private GameMessageMgr m_GameMsgWindow = null;
        /// <summary>
        /// Hidden on open and only started again from OnDied when the local drone dies.
        /// </summary>
        [SerializeField]
        private RespawnBorad m_RespawnBorad = null;

        //玩家个体
        [SerializeField]
        private BattlePlayerItem redItem = null;
        /// <summary>
        /// Holds the clones of redItem; the template itself is hidden once InitPlayers has cloned
        /// it.
        /// </summary>
        [SerializeField]
        private RectTransform redContent = null;

        /// <summary>
        /// Template for blue-team icons, used for drones whose droneId is above 5.
        /// </summary>
        [SerializeField]
        private BattlePlayerItem blueItem = null;
        [SerializeField]
        private RectTransform blueContent = null;

        //各项数据面板
        [SerializeField]
        private Text Txt_LeftTeamName;
        [SerializeField]
        private Text Txt_RightTeamName;
        /// <summary>
        /// Shows the raw countdown string exactly as received, for example "02:30".
        /// </summary>
        [SerializeField]
        private Text Txt_Time;
        [SerializeField]
        private Text Txt_LeftScore;
        [SerializeField]
        private Text Txt_RightScore;

        /// <summary>
        /// One of the three battery sprites picked in UpdateUI by m_BatteryState.
        /// </summary>
        [SerializeField]
        private Sprite Sprite_BatteyFull;
        [SerializeField]
        private Sprite Sprite_BatteyWarning;
        [SerializeField]
        private Sprite Sprite_BatteyShotage;
        /// <summary>
        /// Indexed directly by droneId, not by list position, so every lookup assumes a droneId
        /// between 0 and 9.
        /// </summary>
        private BattlePlayerItem[] battlePlayerItems = new BattlePlayerItem[10];

        /// <summary>
        /// Resolved by scene name in OnOpen rather than through the inspector.
        /// </summary>
        private Transform VDrone;
        private Transform VDroneCamera;
        #endregion

        /// <summary>
        /// Each "1"/"2" pair is the same control placed in the left-lower and right-lower panels,
        /// and both buttons share one handler.
        /// </summary>
        private Button AttackBtn1 { get; set; }
        private Button AttackBtn2 { get; set; }
        private Button ScanBtn1 { get; set; }
        private Button ScanBtn2 { get; set; }
        private Button LookUpBtn1 { get; set; }
        private Button LookUpBtn2 { get; set; }
        private Button LookDownBtn1 { get; set; }
        private Button LookDownBtn2 { get; set; }
        private Button EscBtn { get; set; }
        private Button ArmBtn { get; set; }
        private Button DisArmBtn { get; set; }
        private Button StatusBtn { get; set; }
        private Button WifiBtn { get; set; }
        private Button BatteryBtn { get; set; }
        private Button SettingBtn { get; set; }
        private Button OpenVideoBtn { get; set; }
        private Button CloseVideoBtn { get; set; }
        /// <summary>
        /// Room state handed in through userData; it supplies the local uid, playerInfoDict,
        /// RoomInfo and the PlayerRecode that attack counts go into.
        /// </summary>
        ProcedureRoom m_ProcedureRoom;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            m_ProcedureRoom = userData as ProcedureRoom;
            // A missing room logs a warning and returns before any camera, button, player or event
            // setup, so the form stays open but does nothing.
            if (m_ProcedureRoom == null)
            {
                UnityGameFramework.Runtime.Log.Warning("ProcedureRoom is invalid when open BattleControlForm.");
                return;
            }
            // Requires a scene object named "VirtualDrone" with a child "VDroneCamera" that has a
            // Camera; otherwise the chained calls throw.
            VDrone = GameObject.Find("VirtualDrone").transform;
            VDroneCamera = VDrone.Find("VDroneCamera");
            VDroneCamera.GetComponent<Camera>().targetTexture = m_AR_RenderTexture;
            AimBox = transform.Find("AimBox") as RectTransform;
            m_ORLButton.onClick.ListenTo(() =>
            {
                OpenReserveLaser((t) => { Debug.Log($"打开激光接收回调{t.result}"); });
            });
            // FindButtons must run before InitButtons, because InitButtons reads the properties
            // that FindButtons fills in.
            FindButtons();
            InitButtons();
            InitPlayers();

            // Paired with the Unsubscribe call in OnClose, so handlers do not outlive the form.
            GameEntry.Event.Subscribe(OnBattleRoomWSMessageEventArgs.EventId, OnBattleRoomWSMessage);

            m_RespawnBorad.gameObject.SetActive(false);
            // Laser receiving, the video stream and one-key takeoff start as soon as the form
            // opens; their callbacks only log the result code.
            OpenReserveLaser((t) => { Debug.Log($"打开激光接收回调{t.result}"); });
            OnOpenVideoBtnClick();
            OneKeyTakeoff((t) => { Debug.Log($"自动起飞回调{t.result}"); });

            // Hidden after InitPlayers has cloned them, so only the per-player clones show.
            redItem.gameObject.SetActive(false);
            blueItem.gameObject.SetActive(false);
            // A fresh record for each battle; OnAttackBtnClick counts successful shots into it.
            m_ProcedureRoom.playerRecode = new PlayerRecode();
        }

        /// <summary>
        /// Each path is fixed relative to this form; a missing child makes Find return null, and
        /// the GetComponent call on it then throws.
        /// </summary>
        private void FindButtons()
        {
            AttackBtn1 = transform.Find("LDPart/Btn/AttackBtn").GetComponent<Button>();
            AttackBtn2 = transform.Find("RDPart/Btn/AttackBtn").GetComponent<Button>();
            ScanBtn1 = transform.Find("LDPart/Btn/ScanBtn").GetComponent<Button>();
            ScanBtn2 = transform.Find("RDPart/Btn/ScanBtn").GetComponent<Button>();
            LookUpBtn1 = transform.Find("LDPart/Btn/LookUpBtn").GetComponent<Button>();
            LookUpBtn2 = transform.Find("RDPart/Btn/LookUpBtn").GetComponent<Button>();
            LookDownBtn1 = transform.Find("LDPart/Btn/LookDownBtn").GetComponent<Button>();
            LookDownBtn2 = transform.Find("RDPart/Btn/LookDownBtn").GetComponent<Button>();
            OpenVideoBtn = transform.Find("RPart/Btn/OpenVideoBtn").GetComponent<Button>();
            CloseVideoBtn = transform.Find("RPart/Btn/CloseVideoBtn").GetComponent<Button>();
            EscBtn = transform.Find("LUPart/EscBtn").GetComponent<Button>();
            ArmBtn = transform.Find("LDPart/Btn/ArmBtn").GetComponent<Button>();
            DisArmBtn = transform.Find("LDPart/Btn/DisArmBtn").GetComponent<Button>();
            StatusBtn = transform.Find("RUPart/Btn/StatusBtn").GetComponent<Button>();
            WifiBtn = transform.Find("RUPart/Btn/WifiBtn").GetComponent<Button>();
            BatteryBtn = transform.Find("RUPart/Btn/BatteryBtn").GetComponent<Button>();
            SettingBtn = transform.Find("RUPart/Btn/SettingBtn").GetComponent<Button>();
        }
        /// <summary>
        /// Arm and Disarm are inherited methods bound directly, and the Scan, Status and Wifi
        /// handlers are empty.
        /// </summary>
        private void InitButtons()
        {
            StatusBtn.onClick.AddListener(OnStatusBtnClick);
            WifiBtn.onClick.AddListener(OnWifiBtnClick);
            BatteryBtn.onClick.AddListener(OnBatteryBtnClick);
            SettingBtn.onClick.AddListener(OnSettingBtnClick);
            
            ScanBtn1.onClick.AddListener(OnScanBtnClick);
            ScanBtn2.onClick.AddListener(OnScanBtnClick);

            LookUpBtn1.onClick.AddListener(OnLookUpBtnClick);
            LookUpBtn2.onClick.AddListener(OnLookUpBtnClick);
            LookDownBtn1.onClick.AddListener(OnLookDownBtnClick);
            LookDownBtn2.onClick.AddListener(OnLookDownBtnClick);
            EscBtn.onClick.AddListener(OnEscBtnClick);
            ArmBtn.onClick.AddListener(Arm);
            DisArmBtn.onClick.AddListener(Disarm);
            AttackBtn1.onClick.AddListener(OnAttackBtnClick);
            AttackBtn2.onClick.AddListener(OnAttackBtnClick);
            OpenVideoBtn.onClick.AddListener(OnOpenVideoBtnClick);
            CloseVideoBtn.onClick.AddListener(OnCloseVideoBtnClick);

        }

        /// <summary>
        /// Sorting by droneId gives each team panel ascending drone order; droneIds 7, 2 and 5
        /// become 2 and 5 on red, then 7 on blue.
        /// </summary>
        private void InitPlayers()
        {
            var st = new List<PlayerInfo>(m_ProcedureRoom.playerInfoDict.Values);
            st.Sort((a, b) => { return a.droneId - b.droneId; });
            foreach (var t in st)
            {
                if (t.droneId <= 5)
                    InitTeamPlayerIcon(redItem, redContent, t);
                else
                    InitTeamPlayerIcon(blueItem, blueContent, t);

            }
        }

        /// <summary>
        /// Besides placing the clone and registering it by droneId, this seeds the HP bar when the
        /// entry is the local player. With droneHP 100 the slider max becomes 100 and the text "HP
        /// 100"; after the first change UpdateHp switches it to the "HP 80/100" form.
        /// </summary>
        private void InitTeamPlayerIcon(BattlePlayerItem playerItem, RectTransform contant, PlayerInfo info)
        {
            BattlePlayerItem t = GameObject.Instantiate<BattlePlayerItem>(playerItem, contant);
            t.SetInfo(info);
            t.gameObject.SetActive(true);
            battlePlayerItems[info.droneId] = t;
            if (info.uid == m_ProcedureRoom.uid)
            {
                m_hpslider.maxValue = m_MaxHp = info.droneHP;
                m_hpslider.value = hp = info.droneHP;
                hp_text.text = "HP " + hp.ToString();
            }
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);


            // Nothing refreshes until a plane is linked.
            if (!isGetPlane) return;
            UpdateUI();
            UpdateVirtualCamera();
        }

        private void UpdateUI()
        {
            // The sprite changes only when UpdateBattery returns true, with state 0 shortage, 1
            // warning and 2 full; any other state leaves the sprite as it is.
            if (UpdateBattery(LinkedPlane.BatteryVolume))
                switch (m_BatteryState)
                {
                    case 0:
                        BatteryBtn.image.sprite = Sprite_BatteyShotage;
                        break;
                    case 1:
                        BatteryBtn.image.sprite = Sprite_BatteyWarning;
                        break;
                    case 2:
                        BatteryBtn.image.sprite = Sprite_BatteyFull;
                        break;
                }
            UpdateHp();

        }

        private void UpdateHp()
        {
            // Message handlers only set hp, and this compare redraws on the next frame. With hp 80
            // against a slider at 100, the slider goes to 80 and the text becomes "HP 80/100".
            if (m_hpslider.value != hp)
            {
                m_hpslider.value = hp;
                hp_text.text = $"HP {hp}/{m_MaxHp}";
            }

        }

        private void UpdateVirtualCamera()
        {


        }


        /// <summary>
        /// Mirrors OnOpen: unsubscribe from room messages, close laser receiving, stop the video
        /// and exit takeoff.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            GameEntry.Event.Unsubscribe(OnBattleRoomWSMessageEventArgs.EventId, OnBattleRoomWSMessage);
            CloseReserveLaser(null, null);
            OnCloseVideoBtnClick();
            EXITTakeoff();
        }

        private void OnEscBtnClick()
        {
            // Leaving is delegated to the room procedure; this form does not close itself here.
            m_ProcedureRoom.OnGotoMenuEvent();
        }
        private void OnStatusBtnClick()
        {
        }
        private void OnWifiBtnClick()
        {
        }

        private void OnBatteryBtnClick()
        {
            ShowLog($"当前电量:{LinkedPlane.BatteryVolume}%");
        }

        private void OnSettingBtnClick()
        {
            GameEntry.UI.OpenUIForm(UIFormId.SetUI);
        }

        private void OnAttackBtnClick()
        {
            // The attack count rises only when the acknowledgement result is 1; any other result
            // is ignored.
            Atk_SingleLaser((ack) =>
            {

                if (ack.result != 1) return;
                m_ProcedureRoom.playerRecode.attckNumber++;
            });
        }

        private void OnScanBtnClick()
        {

        }
        
        private void OnOpenVideoBtnClick() {
            // Streams the video for this player's linked plane; OnOpen also calls this so the
            // stream starts without a click.
            videoDecodeSample.StartPlay(MyPlaneid);
        }
        private void OnCloseVideoBtnClick() {
            videoDecodeSample.StopPlay();
        }
        protected override void GetHit(System.Net.IPEndPoint ep, string extend)
        {
            // Hits reported from any address other than the linked plane's IP are logged and
            // dropped.
            if (ep.Address.ToString() != LinkedPlane.NetDevice.IPAddressString)
            {
                Debug.LogError($"{ep}非本机受伤消息");
                return;
            }
            var request = CreateRequest<BattleBeHitRequest>();
            // attackerSn is the part of extend before the first '-', so "ABC123-5" sends "ABC123",
            // and text with no '-' is sent whole.
            request.Json = new JObject { { "roomId", m_ProcedureRoom.RoomInfo.roomId }, { "sn", LinkedPlane.NetDevice.SN }, { "linkId", MyPlaneid }, { "attackerSn", extend.Split('-')[0] } }.ToString();
            SendLANWebRequsetWithHandle(request, (s, e) => { }, null);
        }
        #region 网络
        private void OnBattleRoomWSMessage(object sender, GameEventArgs e)
        {
            OnBattleRoomWSMessageEventArgs ne = e as OnBattleRoomWSMessageEventArgs;
            if (ne == null)
                return;
            try
            {
                // The envelope must be a JSON object; anything else fails the cast and is caught
                // below.
                JObject jsonMsg = (JObject)JToken.Parse(ne.Data);
                if (!jsonMsg.ContainsKey("msgId"))
                {
                    Debug.Log("NOMSGID:" + ne.Data);
                    return;
                }
                // An integer with no matching case falls through the switch and does nothing.
                WS_RoomMsgID msgId = (WS_RoomMsgID)(int)jsonMsg["msgId"];
                JToken jdata = null;
                // "data" carries nested JSON as a string and is parsed a second time. CountDown
                // keeps the raw string, and empty data leaves jdata null, so handlers that read
                // jdata then throw into the catch.
                string jsondata = (string)jsonMsg["data"];
                if (msgId != WS_RoomMsgID.CountDown && !string.IsNullOrEmpty(jsondata))
                {
                    jdata = JToken.Parse(jsondata);
                }
                Debug.Log(jsondata);
                switch (msgId)
                {
                    case WS_RoomMsgID.Dissolve:
                        Debug.Log("Dissolve");
                        break;
                    case WS_RoomMsgID.PlayerInfoList:
                        PlayerInfo[] playerInfos = jdata.ToObject<PlayerInfo[]>();
                        UpdateAllPlayers(new List<PlayerInfo>(playerInfos), m_ProcedureRoom.uid);
                        break;
                    case WS_RoomMsgID.PlayerInfo:
                        PlayerInfo info = jdata.ToObject<PlayerInfo>();
                        UpdatePlayer(info, (string)info.uid == m_ProcedureRoom.uid);
                        break;
                    case WS_RoomMsgID.KickPlayer:
                        PlayerLeaveRoom((string)jdata);
                        break;
                    case WS_RoomMsgID.CountDown:
                        string time = jsondata;
                        CountDownGame(time);
                        break;
                    case WS_RoomMsgID.EndGame:
                        EndGame();
                        break;
                    case WS_RoomMsgID.AttackEvent:
                        OnAttackEvent((PlayerInfo)jdata.ToObject<PlayerInfo>());
                        break;
                    case WS_RoomMsgID.BehitEvent:
                        OnBehitEvent((PlayerInfo)jdata.ToObject<PlayerInfo>());
                        break;
                    case WS_RoomMsgID.OutRoom:
                        PlayerLeaveRoom(jdata.Value<string>());
                        break;
                    case WS_RoomMsgID.AssistEvent:
                        OnAssistEvent((PlayerInfo)jdata.ToObject<PlayerInfo>());
                        break;
                    case WS_RoomMsgID.RoomInfo:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every parse or handler error is logged and swallowed, so one bad message does
                // not stop later ones.
                Debug.LogError(ex);
            }
        }

        #region 消息事件
        private void UpdatePlayer(PlayerInfo info, bool ifme)
        {
            // Unknown uids are rejected. For a known uid the stored entry is replaced whole by the
            // incoming PlayerInfo, and its icon is looked up by the incoming droneId.
            if (!m_ProcedureRoom.playerInfoDict.ContainsKey(info.uid))
            {
                Debug.LogError($"uid = {info.uid}|droneId = {info.droneId}:不存在");
                return;
            }

            battlePlayerItems[info.droneId].SetHp(info.droneHP);
            m_ProcedureRoom.playerInfoDict[info.uid] = info;
            if (ifme)
                hp = info.droneHP;
        }
        private void OnAttackEvent(PlayerInfo msg)
        {

            // In this message droneId names the shooter and attackDroneIds the drone that was hit;
            // both are resolved against playerInfoDict.
            PlayerInfo attacker = GetPlayer(msg.droneId);
            PlayerInfo underAttacker = GetPlayer(msg.attackDroneIds);

            if (msg.killNum > 0)
            {
                ShowGameMessages($"{attacker.nickname}成功击落{underAttacker.nickname}");
                attacker.killNum = msg.killNum;
            }
            if (msg.killStreak > 0)
            {
                // The streak text comes from GetKillStreak, so a streak above 5 posts a message
                // with an empty phrase.
                ShowGameMessages($"{msg.nickname}已经{GetKillStreak(msg.killStreak)}");
                attacker.killStreak = msg.killStreak;
            }
        }
        private void OnBehitEvent(PlayerInfo info)
        {
            bool ifme = (string)info.uid == m_ProcedureRoom.uid;
            // Only the icon and the local hp change here; playerInfoDict keeps its previous entry.
            battlePlayerItems[info.droneId].SetHp(info.droneHP);
            if (info.droneHP == 0)
            {
                OnDied(info.droneId, ifme);
            }
            if (ifme)
                hp = info.droneHP;
        }
        private void OnAssistEvent(PlayerInfo playerInfo)
        {
        }
        private void OnDied(int seatId, bool ifme)
        {
            // seatId is the droneId, used to index battlePlayerItems.
            battlePlayerItems[seatId].OnDied();
            if (ifme)
            {
                // On respawn the local HP is restored to the slider maximum and passed through
                // UpdatePlayer, which refreshes the icon and sets hp for the next UpdateHp.
                m_RespawnBorad.StartRespawn(() =>
                {
                    m_ProcedureRoom.MyPlayerInfo.droneHP = (int)m_hpslider.maxValue;
                    UpdatePlayer(m_ProcedureRoom.MyPlayerInfo, ifme);
                });
            }

        }
        private void PlayerLeaveRoom(string uid)
        {
            // The local player leaving ends the game outright.
            if (uid == m_ProcedureRoom.uid)
            {
                EndGame();
                return;
            }

            Dictionary<string, PlayerInfo> playerInfoDic = m_ProcedureRoom.playerInfoDict;
            if (!playerInfoDic.ContainsKey(uid))
            {
                return;
            }
            playerInfoDic.Remove(uid);

            // After removal, every remaining player is pushed through UpdatePlayer again to
            // refresh its icon HP.
            foreach (PlayerInfo shiftingPlayer in playerInfoDic.Values)
            {
                UpdatePlayer(shiftingPlayer, false);
            }

        }
        #endregion

        #region 功能
        private PlayerInfo GetPlayer(int droneId)
        {
            // A linear scan that returns the first match, or default when no player has that
            // droneId.
            foreach (var info in m_ProcedureRoom.playerInfoDict.Values)
            {
                if (info.droneId == droneId)
                    return info;
            }
            return default;
        }
        /// <summary>
        /// Maps streak counts 1 to 5 to fixed phrases; any other count gives an empty string.
        /// </summary>
        private object GetKillStreak(int killStreak)
        {
            var result = string.Empty;
            switch (killStreak)
            {
                case 1:
                    result = "一杀";
                    break;
                case 2:
                    result = "二连击破";
                    break;
                case 3:
                    result = "三连决胜";
                    break;
                case 4:
                    result = "四连超凡";
                    break;
                case 5:
                    result = "五连绝世";
                    break;

            }
            return result;
        }
        private void UpdateAllPlayers(List<PlayerInfo> playerInfos, string uid)
        {
            foreach (PlayerInfo info in playerInfos)
            {
                // Marks an entry as the local player when its uid matches the uid passed in.
                UpdatePlayer(info, (string)info.uid == uid);
            }
        }
        /// <summary>
        /// 倒计时
        /// </summary>
        /// <param name="time"></param>
        private void CountDownGame(string time)
        {
            // Expects "min:sec". Text without a colon is ignored, non-numeric parts make int.Parse
            // throw into the caller's catch, and "00:00" ends the game.
            if (!time.Contains(":"))
                return;
            Txt_Time.text = time;
            String[] timeArr = time.Split(':');
            int min = int.Parse(timeArr[0]);
            int sec = int.Parse(timeArr[1]);
            if (min <= 0 && sec <= 0)
            {
                EndGame();
            }
        }
        /// <summary>
        /// 结束游戏
        /// </summary>
        private void EndGame()
        {
            // The settlement form receives the room, which carries playerRecode; closing this form
            // then runs OnClose.
            GameEntry.UI.OpenUIForm((UIFormId)UILoader.SettlementForm, m_ProcedureRoom);
            Close();
        }

        private void ShowGameMessages(string msg)
        {
            // Kill and streak announcements are routed through the game message window.
            m_GameMsgWindow.ShowMsg(msg);
        }
        #endregion


        #endregion

    }
}

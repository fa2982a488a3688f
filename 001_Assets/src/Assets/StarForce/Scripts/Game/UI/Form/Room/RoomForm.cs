/*
 * Drives the room lobby screen. OnOpen takes the ProcedureRoom from userData, wires the buttons,
 * builds the ten seat items and the room setting rows, and subscribes to room websocket messages
 * and device connection events. It then makes sure the local player has a uid and a linked drone
 * before SendAddPlayerRequest joins the room and starts the websocket listener. Incoming messages
 * update the RoomInfo and playerInfoDict held by the ProcedureRoom and redraw the seats. Button
 * clicks send LAN web requests whose visible effect mostly arrives later as pushed player info.
 */
using System;
using System.Collections.Generic;
using CCommon;
using GameFramework.DataTable;
using GameFramework.Event;
using GameFramework.Localization;
using GameFramework.Resource;
using GameFramework.UI;
using GameMain;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Modules.RealMachine;
using Modules.Communication;
using Modules.RealMachine.Game;
using Newtonsoft.Json;
using UnityGameFramework.Runtime;
using DG.Tweening;
using UnityEngine.SceneManagement;
using GameEntry = GameMain.GameEntry;
public class RoomForm:CCommon.CUGuiForm
{
	/// <summary>
	/// Assigned in OnOpen from userData. Room info, the local player and the player dictionary all
	/// live on it, so they outlast this form; the properties below read and write through it.
	/// </summary>
	private ProcedureRoom m_ProcedureRoom;

    /// <summary>
    /// Reassigning this replaces the procedure's RoomInfo rather than a copy held by the form.
    /// </summary>
    RoomInfo m_RoomInfo
    {
        get
        {
            return m_ProcedureRoom.RoomInfo;

        }
        set
        {
            m_ProcedureRoom.RoomInfo = value;
        }
    }
    PlayerInfo m_myPlayerInfo
    {
        get
        {
            return m_ProcedureRoom.MyPlayerInfo;
        }
        set
        {
            m_ProcedureRoom.MyPlayerInfo = value;
        }
    }

    #region Roomit
    //队伍位置面板
    RoomPlayerItem[] m_TeamList = new RoomPlayerItem[10];
    //返回主菜单按钮
    [SerializeField]
    Button m_ReturnButton;
    //房间面板
    [SerializeField]
    RectTransform m_RoomPanel;
    //房间内功能按钮
    [SerializeField]
    RectTransform m_InRoomBtns;

    //保存按钮
    [SerializeField]
    Button m_SaveButton;
    //准备按钮
    [SerializeField]
    Button m_ReadyButton;
    //取消准备按钮
    [SerializeField]
    Button m_UnReadyButton;
    //开始按钮
    [SerializeField]
    Button m_StartButton;
    //是否组队
    [SerializeField]
    Toggle FreeTeamToggle;
    //房间名称显示
    [SerializeField]
    Text Txt_RoomName;
    //房间内面板
    [SerializeField]
    RectTransform m_StatusPanel;

    /// <summary>
    /// Template cloned by AddCreateRoomConfigItem when RoomStatusContent has fewer children than
    /// the requested row index.
    /// </summary>
    [SerializeField]
    AddOrSubItem m_RoomStatusItem;

    [SerializeField]
    RectTransform RoomStatusContent;

    /// <summary>
    /// Template for seats 1 to 5, cloned under redContent by InitPlayer; blueItem below does the
    /// same for seats 6 to 10.
    /// </summary>
    [SerializeField]
    RoomPlayerItem redItem;
    [SerializeField]
    RectTransform redContent;

    [SerializeField]
    RoomPlayerItem blueItem;
    [SerializeField]
    RectTransform blueContent;

    //输入UID的界面
    [SerializeField]
    RectTransform uidInputPlane;
    [SerializeField]
    InputField uidInputField;
    [SerializeField]
    Button uidSureButton;
    #endregion

    protected override void OnInit(object userData)
    {
        base.OnInit(userData);
    }

    /// <summary>
    /// Buttons and seats are built before subscribing, so an early PlayerInfo message finds
    /// m_TeamList already filled.
    /// </summary>
    protected override void OnOpen(object userData)
    {
        base.OnOpen(userData);
        m_ProcedureRoom = userData as ProcedureRoom;
        // Without a procedure the form returns before any buttons, seats or subscriptions are set
        // up.
        if(m_ProcedureRoom == null)
        {
            Log.Warning("ProcedureRoom is invalid when open RoomForm.");
            return;
        }
        
        //绑定按钮事件
        InitButtons();
        //显示房间信息
        ShowRoomPanel();

        //订阅相应事件
        Subscribe(OnBattleRoomWSMessageEventArgs.EventId, OnBattleRoomWSMessage);
        Subscribe(ConnectedDeviceEventArgs.EventId, OnConnectedDeviceEvent);

		var userInfo = GameEntry.ExternalData.UserDetailInfo;
		// With no uid, the rest of the setup moves to the confirm button of the uid panel.
		if(string.IsNullOrEmpty(userInfo.uid))
		{
            //输入uid的方式
            ShowUidInputPanel();
            return;
		}
       
        //连接到飞机
        LinkedPlane plane = GameEntry.DroneMgr.LinkedPlane;
        //填充玩家信息
        m_ProcedureRoom.MyPlayerInfo.uid = userInfo.uid;
        m_ProcedureRoom.MyPlayerInfo.photopath = userInfo.photoFullName;
        m_ProcedureRoom.MyPlayerInfo.nickname = userInfo.nname;
        // Fixed starting stats; the uid panel path writes the same 1000/100/100 values.
        m_ProcedureRoom.MyPlayerInfo.droneHP = 1000;
        m_ProcedureRoom.MyPlayerInfo.droneLV = 100;
        m_ProcedureRoom.MyPlayerInfo.attackPower = 100;
        m_ProcedureRoom.MyPlayerInfo.isHomeowner = m_ProcedureRoom.isRoomOwner;
        // A linked plane lets the player join at once; otherwise InitRealMachine prompts for a
        // device, and OnConnectedDeviceEvent sends the join request once one connects.
        if (plane != null)
        {
            m_ProcedureRoom.MyPlayerInfo.sn = plane.NetDevice.SN;
            m_ProcedureRoom.MyPlayerInfo.linkId = plane.PlaneID;
            //发出添加进房间的请求
            SendAddPlayerRequest(m_myPlayerInfo);
        }
        else
		{
            InitRealMachine();

        }
    }

    void InitButtons()
    {
        m_ReturnButton.onClick.ListenTo(OnReturnButtonClickEvent);
        m_SaveButton.onClick.ListenTo(OnSaveButtonClick);
        m_ReadyButton.onClick.ListenTo(OnReadyButtonClick);
        m_UnReadyButton.onClick.ListenTo(OnUnReadyButtonClick);
        m_StartButton.onClick.ListenTo(OnStartButtonClick);
        FreeTeamToggle.onValueChanged.ListenTo(OnFreeTeamToggleChange);
    }

    private void OnReturnButtonClickEvent()
    {
        // Hands the same procedure to the player info form, so room state is kept when returning.
        GameEntry.UI.OpenUIForm(UIFormId.PlayerInfoDisplayForm, m_ProcedureRoom);
        Close(true, 0.3f);
    }

    private void OnSaveButtonClick()
    {
        // The setting rows' callbacks in ShowRoomStatus have already written the chosen values
        // into RoomInfo, so saving only posts them; freeTeam is not sent here because the toggle
        // sends it on its own.
        var request = CreateRequest<EditGameRoomRequest>();
        var json = new JObject();
        json.Add("roomId", m_RoomInfo.roomId);
        json.Add("duration", m_RoomInfo.duration);
        json.Add("score", m_RoomInfo.score);
        json.Add("flightSpeed", m_RoomInfo.flightSpeed);
        json.Add("teamSize", m_RoomInfo.teamSize);
        request.Json = json.ToString();
        SendLANWebRequsetWithHandle(request, OnEditGameRoomResponse, null);
    }

    private void OnEditGameRoomResponse(object sender, GameEventArgs e)
    {
        var response = e as EditGameRoomResponse;
        if (response == null)
        {
            return;
        }
        //修改成功的话提示修改成功
        if (response.status == 1)
        {
            DateTime lastTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip("修改成功", () =>
            {
                return (DateTime.Now - lastTime).TotalSeconds >= 2.5;
            });
        }
    }

    private void OnReadyButtonClick()
    {
        var json = new JObject();
        json.Add("roomId", m_RoomInfo.roomId);
        // gameStat 1 marks ready and 2 marks not ready. The success handler is empty; the ready
        // and unready buttons swap only when UpdatePlayer receives this player's new gameStat.
        json.Add("gameStat", 1);
        json.Add("linkId", m_ProcedureRoom.linkId);
        json.Add("sn", m_myPlayerInfo.sn);

        var request = CreateRequest<EditDroneInfoRequest>();
        request.Json = json.ToString();

        SendLANWebRequsetWithHandle(request, OnReadyButtonClickResponse, delegate (object s, GameEventArgs e)
        {
            Debug.LogError("[准备]连接服务器失败");
        });
    }

    private void OnReadyButtonClickResponse(object sender, GameEventArgs e)
    {

    }

    private void OnUnReadyButtonClick()
    {
        var json = new JObject();
        json.Add("roomId", m_RoomInfo.roomId);
        json.Add("gameStat", 2);
        json.Add("linkId", m_ProcedureRoom.linkId);
        json.Add("sn", m_myPlayerInfo.sn);

        var request = CreateRequest<EditDroneInfoRequest>();
        request.Json = json.ToString();

        SendLANWebRequsetWithHandle(request, OnUnReadyButtonClickResponse, delegate (object s, GameEventArgs e)
        {
            Debug.LogError("[取消准备]连接服务器失败");
        });
    }

    private void OnUnReadyButtonClickResponse(object sender, GameEventArgs e)
    {

    }

    private void OnStartButtonClick()
    {
        // Every entry in playerInfoDict, the owner included, must have gameStat 1; an empty
        // dictionary counts as ready.
        if (CheckPlayersReady() == false)
        {
            DateTime lastTime = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip("需要所有玩家准备!", () =>
            {
                return (DateTime.Now - lastTime).TotalSeconds >= 2.5;
            });
            return;
        }

        var request = CreateRequest<StartGameRequest>();
        request.roomId = m_RoomInfo.roomId;
        // Any event that is not a StartGameResponse is ignored; on success the procedure enters
        // battle and this form closes.
        SendLANWebRequsetWithHandle(request, (s,e)=> {
            var response = e as StartGameResponse;
            if (response == null)
            {
                return;
            }
            m_ProcedureRoom.OnBattleButtonClickEvent();
            Close(true, 0.3f);
        },null);
    }

    private void OnFreeTeamToggleChange(bool isFreeTeam)
    {
        var request = CreateRequest<AdjustFreeTeamRequest>();
        request.roomId = m_RoomInfo.roomId;
        // freeTeam is sent as 1 for on and 2 for off, the same coding that ShowRoomStatus and the
        // seat buttons read.
        request.freeTeam = isFreeTeam ? 1 : 2;
        // The toggle stays disabled while the request is pending, so a second change cannot be
        // sent before the first returns.
        FreeTeamToggle.enabled = false;
        SendLANWebRequsetWithHandle(request, OnAdjustFreeTeamResponse, delegate (object s, GameEventArgs e)
        {
            // On failure the toggle flips back without notifying, so reverting does not send
            // another request.
            FreeTeamToggle.SetIsOnWithoutNotify(!FreeTeamToggle.isOn);
            FreeTeamToggle.enabled = true;
            Debug.Log("修改失败");
        });
    }

    private void OnAdjustFreeTeamResponse(object sender, GameEventArgs e)
    {
        // Re-enables even for a non-owner; it is disabled again when the next RoomInfo redraw sets
        // it from isRoomOwner.
        FreeTeamToggle.enabled = true;
        Debug.Log("修改成功");
    }

    private bool CheckPlayersReady()
    {
        foreach (var item in m_ProcedureRoom.playerInfoDict.Values)
        {
            if (item.gameStat != 1)
            {
                return false;
            }
        }
        return true;
    }

    void ShowRoomPanel()
    {
        Txt_RoomName.text = m_RoomInfo.roomName;
        ShowRoomStatus(m_RoomInfo, m_ProcedureRoom.isRoomOwner == 1);
        // Owner-only controls start hidden; UpdatePlayer shows them when the local player's
        // isHomeowner is 1.
        m_InRoomBtns.gameObject.SetActive(true);
		FreeTeamToggle.gameObject.SetActive(false);
		m_SaveButton.gameObject.SetActive(false);
		m_StartButton.gameObject.SetActive(false);
        InitPlayer();

    }

    void ShowUidInputPanel()
	{
		uidInputPlane.gameObject.SetActive(true);
		// The listener is added each time the panel is shown. An empty input is ignored and keeps
		// the panel open.
		uidSureButton.onClick.ListenTo(()=> {
			if(string.IsNullOrEmpty(uidInputField.text))
				return;
			var uid = uidInputField.text;

			//填充玩家信息，并创建飞机对象
			m_ProcedureRoom.MyPlayerInfo.uid = uid;
			// With no profile, the nickname is built from a fixed prefix plus the typed uid, and
			// the photo path is left empty.
			m_ProcedureRoom.MyPlayerInfo.nickname = "玩家" + uid;
			m_ProcedureRoom.MyPlayerInfo.photopath = "";
			m_ProcedureRoom.MyPlayerInfo.droneHP = 1000;
			m_ProcedureRoom.MyPlayerInfo.droneLV = 100;
			m_ProcedureRoom.MyPlayerInfo.attackPower = 100;
			m_ProcedureRoom.MyPlayerInfo.isHomeowner = m_ProcedureRoom.isRoomOwner;

			if (DroneManager.LinkedPlane != null)
			{
				m_ProcedureRoom.MyPlayerInfo.linkId = DroneManager.LinkedPlane.PlaneID;
                m_ProcedureRoom.MyPlayerInfo.sn = DroneManager.LinkedPlane.NetDevice.SN;
                //发出添加进房间的请求
                SendAddPlayerRequest(m_myPlayerInfo);


            }
			else
			{
				InitRealMachine();
			}


			// The panel hides on both branches, including when no plane is linked and only the
			// device prompt follows.
			uidInputPlane.gameObject.SetActive(false);
		});
	}

    protected override void OnClose(bool isShutdown, object userData)
    {
        
        base.OnClose(isShutdown, userData);
        // Destroys the ten seat objects made by InitPlayer and clears the slots, so the next
        // OnOpen fills the array again.
        for (int i = 0; i < m_TeamList.Length; i++)
        {
            Destroy(m_TeamList[i].gameObject);
            m_TeamList[i] = null;
        }
    }
    protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {

    }

    void OnBattleRoomWSMessage(object sender, GameEventArgs e)
    {
        var args = (e as OnBattleRoomWSMessageEventArgs);
        if (args == null)
            return;

        try
        {
            // Messages are JSON with an integer msgId; for every type except CountDown, data is
            // itself a JSON string and is parsed a second time.
            JObject jo = (JObject)JToken.Parse(args.Data);
            if (!jo.ContainsKey("msgId"))
                return;
            WS_RoomMsgID msgId = (WS_RoomMsgID)(int)(jo["msgId"]);
            JToken data = null;
            // CountDown's data is not parsed; it is read raw below.
            if (msgId != WS_RoomMsgID.CountDown)
            {
                string dataText = (string)jo["data"];
                if (string.IsNullOrEmpty(dataText) == false)
                {
                    data = JToken.Parse(dataText);
                }
            }
            Debug.Log(data);

            switch (msgId)
            {
                case WS_RoomMsgID.RoomInfo:
                    // The owner flag for the rows comes from the local player's isHomeowner, not
                    // the procedure's isRoomOwner.
                    m_RoomInfo = m_RoomInfo.UpdateByJson(data);
                    ShowRoomStatus(m_RoomInfo, m_myPlayerInfo.isHomeowner == 1);
                    break;
                case WS_RoomMsgID.Dissolve:
                    //退回到菜单界面
                    m_ProcedureRoom.OnReturnMenuEvent();
                    break;
				case WS_RoomMsgID.PlayerInfoList:

					// Each entry is merged into playerInfoDict and drawn; CheckEmptySeat then
					// clears any seat no player holds.
					foreach (JToken item in (JArray)data)
					{
						UpdatePlayer(item);
					}

                    CheckEmptySeat();
                    break;
                case WS_RoomMsgID.PlayerInfo:
                    UpdatePlayer(data);
                    CheckEmptySeat();
                    break;
                case WS_RoomMsgID.KickPlayer:
                    KickPlayer(data.ToString());
                    break;
                case WS_RoomMsgID.CountDown:
                    // The countdown value is passed on, but StartGame does not use it and enters
                    // battle at once.
                    StartGame((string)jo["data"]);
                    break;
                case WS_RoomMsgID.OutRoom:
                    PlayerLeaveRoom((string)data);
                break;
            }
        }
        catch (Exception ex)
        {
            // Any parse or cast error, or a droneId outside 1 to 10 from UpdatePlayer, is logged
            // with the raw payload, and the message is dropped.
            Debug.LogError(string.Format("{0}:{1}", args.Data, ex));
        }
    }


    /// <summary>
    /// 开始游戏倒计时
    /// </summary>
    /// <param name="time"></param>
    void StartGame(string time)
    {
        // Takes the same path to battle as a successful start request, but leaves this form open.
        m_ProcedureRoom.OnBattleButtonClickEvent();
    }

    void OnAddPlayerResponse(object sender, GameEventArgs e)
    {
        var response = e as AddPlayerResponse;
        if (response == null)
        {
            return;
        }
        // A null or empty list leaves the seats as they are.
        if (response.playerInfos != null && response.playerInfos.Length > 0)
        {
            foreach (var item in response.playerInfos)
            {
                UpdatePlayer(item);
            }
        }
    }

    void InitRealMachine()
    {
        //没有添加飞机
        DroneManager droneMgr = GameEntry.DroneMgr;
		if (LinkedPlane != null)
		{
			return;
		}
		else
		{
			List<NetDevice> devices = new List<NetDevice>();
			// Collects the devices whose BindClient equals 255; if any exist, the connection form
			// opens so the player can pick one.
			foreach (var item in droneMgr.NetDeviceDict)
			{
				if (item.Value.BindClient == 255)
				{
					devices.Add(item.Value);
				}
			}

            // One timestamp serves whichever tip is shown, closing it after 2.5 seconds.
            DateTime lastTime = DateTime.Now;
            if (devices.Count > 0)
			{
                GameEntry.UI.OpenUIForm(UIFormId.RealMachineConnectForm);
                GameEntry.ShowMessageMgr.ShowTip("请先选择需要连接的设备", () =>
                {
                    return (DateTime.Now - lastTime).TotalSeconds >= 2.5;
                });
            }
			else
            {
                GameEntry.ShowMessageMgr.ShowTip("没有能够连接的设备", () =>
                {
                    return (DateTime.Now - lastTime).TotalSeconds >= 2.5;
                });
            }
        }
	}

    /// <summary>
    /// 绑定玩家选位置的周围
    /// </summary>
    void InitPlayer()
    {
        //绑定所有位置的按钮（点击可以选位置）
        for (int i = 0; i < 10; i++)
        {
            // Indices 0 to 4 become red seats 1 to 5 and indices 5 to 9 become blue seats 6 to 10,
            // so index 6 is seat 7, the second blue slot.
            var isRed = i < 5;
            var item = (i < 5) ? redItem : blueItem;
            var itemContent = isRed ? redContent : blueContent;
            // A fresh local is made on each pass, so each click handler keeps its own seat number
            // instead of the loop's final value.
            int seat = i + 1;
            var team = GameObject.Instantiate(item, itemContent);
            team.gameObject.SetActive(true);
            team.SetMoveSeatButtonClick(() => {
                // A seat click does nothing unless the room allows free teams (freeTeam 1) and the
                // item is neither marked isNotAllow nor isSeted.
                if (m_ProcedureRoom.RoomInfo.freeTeam != 1)
                {
                    return;
                }
                if(team.isNotAllow||team.isSeted)
				{
                    return;
				}
                PlayerMove(seat);
            });


            m_TeamList[i] = team;
        }
    }

    void UpdatePlayer(JToken data)
    {
        // Players are keyed by uid; a known uid is merged field by field, while an unknown uid is
        // deserialized whole.
        var uid = (string)data["uid"];
        PlayerInfo info;
        if (m_ProcedureRoom.playerInfoDict.ContainsKey(uid))
        {
            //已存储，更新数据
            info = m_ProcedureRoom.playerInfoDict[uid];
            info = info.UpdateByJson(data);
            m_ProcedureRoom.playerInfoDict[uid] = info;
        }
        else
        {
            //未存储，新建玩家数据
            info = data.ToObject<PlayerInfo>();
			m_ProcedureRoom.playerInfoDict.Add(info.uid, info);
        }
        // The PlayerInfo overload writes the entry back into the dictionary again and draws it.
        UpdatePlayer(info);
    }

    void UpdatePlayer(PlayerInfo info)
    {
        bool isHomeowner = info.isHomeowner == 1;
        bool isRoomOwner = m_ProcedureRoom.isRoomOwner == 1;
        // The seat is chosen by droneId minus one: droneId 7 draws into m_TeamList[6]. A droneId
        // outside 1 to 10 throws.
        m_TeamList[info.droneId - 1].SetByInfo(info, isRoomOwner);
        // The procedure's uid is set by SendAddPlayerRequest, so only the local player's record
        // drives the owner controls and the ready/unready pair.
        if (info.uid == m_ProcedureRoom.uid)
        {
            m_SaveButton.gameObject.SetActive(isHomeowner);
            FreeTeamToggle.gameObject.SetActive(isHomeowner);
            m_StartButton.gameObject.SetActive(isHomeowner);
            FreeTeamToggle.enabled = isHomeowner;
            bool isReady = (info.gameStat == 1);
            m_ReadyButton.gameObject.SetActive(!isReady);
            m_UnReadyButton.gameObject.SetActive(isReady);
        }

        if (m_ProcedureRoom.playerInfoDict.ContainsKey(info.uid))
        {
            m_ProcedureRoom.playerInfoDict[info.uid] = info;
        }
        else
        {
            m_ProcedureRoom.playerInfoDict.Add(info.uid, info);
        }

        if (info.uid == m_ProcedureRoom.uid)
        {
            // Keeps MyPlayerInfo in step with the server, so later requests send its latest sn.
            m_myPlayerInfo = info;
        }
    }

    void CheckEmptySeat()
    {

        // With players on seats 2 and 7, the other eight seat items are cleared. Dictionary
        // entries are not removed here.
        List<int> playerIds = new List<int>();
        foreach (var item in m_ProcedureRoom.playerInfoDict.Values)
        {
            playerIds.Add(item.droneId);
        }
        for (int i = 0; i < m_TeamList.Length; i++)
        {
            RoomPlayerItem target = m_TeamList[i];
            int seat = i + 1;
            bool isExist = playerIds.Contains(seat);
            if (isExist == false)
            {
                target.Kick();
            }
        }
    }

    void KickPlayer(string uid)
    {
        // A kicked player is treated like one leaving: the seat is cleared and the uid is dropped
        // from the dictionary.
        PlayerLeaveRoom(uid);
    }

    void PlayerMove(int seat)
    {
        var json = new JObject();
        json.Add("roomId", m_RoomInfo.roomId);
        json.Add("sn", m_myPlayerInfo.sn);
        // A seat move reuses EditDroneInfoRequest with only droneId set; the empty success handler
        // leaves the redraw to pushed player info.
        json.Add("droneId", seat);
        json.Add("linkId", m_ProcedureRoom.linkId);

        var request = CreateRequest<EditDroneInfoRequest>();
        request.Json = json.ToString();

        SendLANWebRequsetWithHandle(request, delegate (object s, GameEventArgs e) {},
        delegate (object s, GameEventArgs e)
        {
            Debug.LogError("[取消准备]连接服务器失败");
        });
    }


    void PlayerLeaveRoom(string uid)
    {
        PlayerInfo target;
        if (m_ProcedureRoom.playerInfoDict.TryGetValue(uid, out target))
        {
            // droneId 3 looks up child 3 of redContent; droneId 8 gives 8 minus 5, so child 3 of
            // blueContent. An unknown uid changes nothing.
            var isRed = target.droneId <= 5;
            RectTransform player_content = isRed ? redContent : blueContent;
            int index = isRed ? target.droneId : target.droneId - 5;
            RoomPlayerItem player_item = player_content.GetChild(index).GetComponent<RoomPlayerItem>();
            player_item.Kick();
            m_ProcedureRoom.playerInfoDict.Remove(uid);
            Debug.Log(m_ProcedureRoom.playerInfoDict.Count);
        }
    }

    void OnConnectedDeviceEvent(object sender,GameEventArgs e)
	{
        var args = e as ConnectedDeviceEventArgs;
        // Every connection event while the form is subscribed writes the device into MyPlayerInfo
        // and sends a join request.
        Debug.Log("设备" + args.NetDevice.SN + "连接成功");

        m_ProcedureRoom.MyPlayerInfo.linkId = args.NetDevice.PlaneID;
        m_ProcedureRoom.MyPlayerInfo.sn = args.NetDevice.SN;
        SendAddPlayerRequest(m_myPlayerInfo);
    }

    #region Room
    /// <summary>
    /// 游戏房间信息面板
    /// </summary>
    /// <param name="item"></param>
    void ShowRoomStatus(GameMain.RoomInfo item, bool isOwner)
    {
        // Rows 0 to 3 are reused by index, so repeated RoomInfo messages redraw the same four
        // rows. Each callback turns the row's step into the stored value and its label.
        m_RoomInfo = item;
        var items = RoomStatusContent.GetComponentsInChildren<AddOrSubItem>();
        AddCreateRoomConfigItem(0, "单局时间", (int v) =>
        {
            // Steps 1 to 6 are minutes stored as seconds: a step of 3 stores 180 and shows "3
            // Min". The initial step uses integer division, so 150 seconds starts at 2.
            m_ProcedureRoom.RoomInfo.duration = v * 60;
            return string.Format("{0} Min", v);
        }, isOwner, 1, 6, m_RoomInfo.duration/60);
        AddCreateRoomConfigItem(1, "单局分数", (int v) =>
        {
            // Steps 1 to 20 are hundreds: a step of 5 stores and shows 500.
            m_ProcedureRoom.RoomInfo.score = v * 100;
            return string.Format("{0}", v * 100);
        }, isOwner, 1, 20, m_RoomInfo.score/100);
        AddCreateRoomConfigItem(2, "飞行速度", (int v) =>
        {
            m_ProcedureRoom.RoomInfo.flightSpeed = v;
            string returnV = "";
            switch (v)
            {
                case 1:
                    returnV = "慢";
                    break;
                case 2:
                    returnV = "中";
                    break;
                case 3:
                    returnV = "快";
                    break;
                default:
                    break;
            }
            // Steps 1 to 3 give the three speed labels; any other value gives an empty label.
            return returnV;
        }, isOwner, 1, 3, m_RoomInfo.flightSpeed);

        AddCreateRoomConfigItem(3, "人数", (int v) =>
        {
            m_ProcedureRoom.RoomInfo.teamSize = v;
            // Steps 1 to 10 set teamSize and show it on both sides: 3 shows "3V3".
            return string.Format("{0}V{1}", v, v);
        }, isOwner, 1, 10, m_RoomInfo.teamSize);

        // Set without notifying, so a pushed room state does not send an AdjustFreeTeam request
        // back to the server.
        FreeTeamToggle.SetIsOnWithoutNotify(m_RoomInfo.freeTeam == 1);
        FreeTeamToggle.enabled = (m_ProcedureRoom.isRoomOwner == 1);
    }


    AddOrSubItem AddCreateRoomConfigItem(int index, string name, AddOrSubItem.ParseValue onValueChanged, bool isOwner, int minValue, int maxValue, int defaltvalue = 1)
    {
        AddOrSubItem item;
        // An existing child at this index is re-initialised; only a missing one is cloned from the
        // template.
        if (RoomStatusContent.childCount > index)
        {
            item = RoomStatusContent.GetChild(index).GetComponent<AddOrSubItem>();
        }
        else
        {
            item = GameObject.Instantiate(m_RoomStatusItem, RoomStatusContent);
        }
        item.Init(name, onValueChanged, minValue, maxValue, defaltvalue, isOwner);
        return item;
    }

    #endregion
    /// <summary>
    /// 发送添加玩家的请求
    /// </summary>
    void SendAddPlayerRequest(PlayerInfo info)
    {
        // Flattens the record into the field-by-field overload below.
        SendAddPlayerRequest(info.uid, info.linkId, info.nickname, info.photopath, info.droneHP,
                             info.droneLV, info.attackPower, info.isHomeowner,info.sn);
    }

    void SendAddPlayerRequest(string uid, int linkId, string nickname, string photopath, int droneHP, int droneLV, int attackPower, int isHomeowner, string sn)
    {
        var json = new JObject();
        json.Add("uid", uid);
        json.Add("roomId", m_RoomInfo.roomId);
        json.Add("nickname", nickname);
        json.Add("photopath", photopath);
        json.Add("droneHP", droneHP);
        json.Add("droneLV", droneLV);
        json.Add("attackPower", attackPower);
        json.Add("isHomeowner", isHomeowner);
        json.Add("linkId", linkId);
        json.Add("sn", sn);
        // The websocket listener for this room and linkId starts before the join is posted, so
        // room messages are received from the moment the player is added.
        BattleRoomWebSocketHandle.Instance.StartListen(
            CommunicationMgr.HTTP.LANServerIP,
			CommunicationMgr.HTTP.LANServerPort,
			m_RoomInfo.roomId,
            linkId);

        // Recording the uid here is what lets UpdatePlayer recognise the local player's records.
        m_ProcedureRoom.uid = uid;

        var request = CreateRequest<AddPlayerRequest>();
        request.Json = json.ToString();
        SendLANWebRequsetWithHandle(request, OnAddPlayerResponse, null);
    }

}

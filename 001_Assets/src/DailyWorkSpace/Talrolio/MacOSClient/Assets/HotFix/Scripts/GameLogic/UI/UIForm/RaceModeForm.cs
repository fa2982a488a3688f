/*
 * Runs a race-mode lobby screen. On open it hides both panels, builds the room-config steppers
 * once, starts a UDP listener on port 8280 whose payload, if it parses as an IP address, becomes
 * the LAN server address, and requests the game-mode list over HTTP. The mode list response lays
 * out one button per mode; clicking one writes its id and name into the shared m_info and slides
 * the program panel in, and clicking it again collapses it. Stepper callbacks write duration,
 * score, speed and team size into the same m_info, so confirming sends whatever was last chosen as
 * JSON. A successful reply is handed to the ProcedureRoom, and setting flags steer the exit toward
 * the room info form.
 */
using CCommon;
using DG.Tweening;
using GameFramework.Event;
using Modules.Communication;
using Modules.RealMachine.Game;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class RaceModeForm : CUGuiForm
{
    /// <summary>
    /// -1 means no mode is expanded; any other value is an index into m_ModeMenuItemList.
    /// </summary>
    private int m_ShowingIndex = -1;
    /// <summary>
    /// Pool of buttons cloned from Item_ModeMenuBtn and reused across openings; entry i shows mode
    /// i of the latest response.
    /// </summary>
    private List<RectTransform> m_ModeMenuItemList = new List<RectTransform>();

    private GameMain.ProcedureRoom m_ProcedureRoom = null;

    [SerializeField]
    private Image WaitingMask;
    [SerializeField]
    private Button m_ReturnButton;
    [SerializeField]
    private Button Item_ModeMenuBtn;
    [SerializeField]
    private RectTransform m_ModeMenuContent;
    [SerializeField]
    private RectTransform m_ProgramPanel;
    [SerializeField]
    private RectTransform m_CreateRoomPanel;
    [SerializeField]
    private AddOrSubItem CreateRoomConfigItem;
    [SerializeField]
    private Text Description;
    [SerializeField]
    private RectTransform CreateRoomConfigContent;
    [SerializeField]
    private Button CreateRoomMenuButton;
    [SerializeField]
    private Button JoinRoomMenuButton;
    [SerializeField]
    private InputField CreateRoomInputField;
    [SerializeField]
    private Button CreateRoomSureButton;

    private GameMain.ModeInfo defaultInfo;

    /// <summary>
    /// Room settings gathered from stepper callbacks and mode selection, then serialized on confirm
    /// and handed to the procedure.
    /// </summary>
    private GameMain.RoomInfo m_info;
    /// <summary>
    /// Kept so OnClose can close the socket that InitLANServer opened.
    /// </summary>
    private UdpClient m_UdpClient;
    protected override void OnInit(object userData)
    {
        base.OnInit(userData);
        InitButtons();
        // Created once per form instance, so its values survive a close and reopen.
        m_info = new GameMain.RoomInfo();
    }
    protected override void OnOpen(object userData)
    {
        base.OnOpen(userData);
        // The procedure is required by the return, join and create handlers.
        m_ProcedureRoom = userData as GameMain.ProcedureRoom;
        if (m_ProcedureRoom == null)
        {
            UnityGameFramework.Runtime.Log.Warning("ProcedureMenu is invalid when open RaceModeForm." + userData.GetType());
            return;
        }
        m_ShowingIndex = -1;
        m_ProgramPanel.gameObject.SetActive(false);
        m_CreateRoomPanel.gameObject.SetActive(false);

        Item_ModeMenuBtn.onClick.ListenTo(() =>
        {
            ShowProgramPanel(0, defaultInfo);
        });
        InitRoomConfig();
        InitLANServer();
        GetGameModeList();
        GameMain.GameEntry.Http.AddRequestHeader("content-type", "application/json;charset=UTF-8");
    }
    protected override void OnClose(bool isShutdown, object userData)
    {
        base.OnClose(isShutdown, userData);
        // Closing here releases port 8280 before the next OnOpen binds it again.
        m_UdpClient?.Close();
        foreach (var item in m_ModeMenuItemList)
        {
            item.gameObject.SetActive(false);
        }
        // Child 0 is skipped, matching InitRoomConfig, which treats a single child as not yet
        // built; every later child is a stepper to reset.
        for (int i = 1; i < CreateRoomConfigContent.childCount; i++)
        {
            CreateRoomConfigContent.GetChild(i).GetComponent<AddOrSubItem>().ReInit();
        }
    }
    protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        base.OnUpdate(elapseSeconds, realElapseSeconds);
        // Until the UDP callback stores an address, nothing else here runs: the mask stays and
        // right-clicks are ignored.
        if (CommunicationMgr.HTTP.LANServerIP == "")
        {
            return;
        }
        if (WaitingMask.gameObject.activeSelf)
        {
            WaitingMask.gameObject.SetActive(false);
            Debug.Log(CommunicationMgr.HTTP.LANServerIP);
        }
        // Right-click passes the current index, which hits the toggle branch in ShowProgramPanel
        // and collapses it; the empty ModeInfo is not read there.
        if (Input.GetMouseButtonDown(1))
        {
            if (m_ShowingIndex != -1)
            {
                ShowProgramPanel(m_ShowingIndex, new GameMain.ModeInfo());
            }
        }
    }
    #region InitUI
    private void InitButtons()
    {
        // Listeners are removed first so repeated initialization never stacks handlers.
        m_ReturnButton.onClick.RemoveAllListeners();
        {
            m_ReturnButton.onClick.ListenTo(OnReturnButtonClickEvent);
        }
        CreateRoomMenuButton.onClick.RemoveAllListeners();
        {
            CreateRoomMenuButton.onClick.ListenTo(OnCreateRoomMenuButtonClick);
        }
        JoinRoomMenuButton.onClick.RemoveAllListeners();
        {
            JoinRoomMenuButton.onClick.ListenTo(OnJoinRoomMenuButtonClick);
        }
        CreateRoomSureButton.onClick.RemoveAllListeners();
        {
            CreateRoomSureButton.onClick.ListenTo(OnCreateRoomSureButtonClick);
        }
    }
    private void InitRoomConfig()
    {
        // Steppers are added only once; later openings reuse them.
        if (CreateRoomConfigContent.childCount > 1)
        {
            return;
        }
        // Each call gives a label, a callback mapping the step to an m_info field and display
        // text, then min, max and default. Example: step 4 sets duration to 240 and shows "4 Min".
        AddCreateRoomConfigItem("单局时间", (v) =>
        {
            m_info.duration = v * 60;
            return String.Format("{0} Min", v);
        }, 3, 5, 3);
        AddCreateRoomConfigItem("单局分数", (v) =>
        {
            // Step 2 sets score to 1000.
            m_info.score = v * 500;
            return String.Format("{0}", v * 500);
        }, 1, 3, 2);
        AddCreateRoomConfigItem("飞行速度", (v) =>
        {
            m_info.flightSpeed = v;
            string str = "";
            // Steps 1 to 3 map to slow, medium and fast labels; any other value shows an empty
            // string.
            switch (v)
            {
                case 1: { str = "慢"; break; }
                case 2: { str = "中"; break; }
                case 3: { str = "快"; break; }
            }
            return str;
        }, 1, 3, 2);
        AddCreateRoomConfigItem("人数", (v) =>
        {
            m_info.teamSize = v;
            // Step 4 displays "4V4".
            return String.Format("{0}V{1}", v, v);
        }, 3, 5, 3);
    }
    private void InitLANServer()
    {
        // Each datagram is decoded as UTF-8; only text that parses as an IP address is stored, and
        // anything else is ignored.
        m_UdpClient = UDPManager.ReceveDataPermanent(new CAction<byte[], IPEndPoint>((bytes, ippoint) =>
        {
            var str = Encoding.UTF8.GetString(bytes);
            IPAddress address;
            if (IPAddress.TryParse(str, out address))
            {
                CommunicationMgr.HTTP.LANServerIP = str;
            }
            return null;
        }), "", 8280);
    }


    #endregion

    #region OnEvents
    private void OnJoinRoomMenuButtonClick()
    {
        GameMain.UIExtension.OpenUIForm(GameMain.GameEntry.UI, GameMain.UIFormId.SelectRoomForm, m_ProcedureRoom);
        Close(true);
    }
    private void OnCreateRoomMenuButtonClick()
    {
        m_CreateRoomPanel.gameObject.SetActive(true);
    }
    private void OnReturnButtonClickEvent()
    {
        // The mask stays up until the next OnUpdate that sees a known LAN address.
        WaitingMask.gameObject.SetActive(true);
        GameMain.GameEntry.Setting.SetBool("OpenBattleModeForm", true);
        m_ProcedureRoom.OnExitMenuMenu();
        Close();
    }

    #endregion

    #region OnRequest
    private void GetGameModeList()
    {
        SendWebRequsetWithHandle(GameWebRequest.GetGameModeList(), OnGetGameModeList, OnGetGameModeListFailure);
    }
    private void OnGetGameModeList(object sender, GameEventArgs e)
    {
        if (!(e is GameMain.GetRaceModeListResponse response))
        {
            return;
        }
        // Buttons sit 292 units apart from x 240 at fixed y and z; i = 2 gives x 824.
        Vector3 pos = new Vector3(240, -425, 142);
        for (int i = 0; i < response.data.Length; i++)
        {
            GameMain.ModeInfo info = response.data[i];
            Button item = GetModeMenuBtnItem(i);
            item.transform.Find("Text").GetComponent<Text>().text = info.modeName;
            RectTransform itemRect = item.transform as RectTransform;
            pos.x = 240 + i * 292;
            itemRect.anchoredPosition = pos;

            // A copy of the loop variable, so each closure keeps its own index.
            int index = i;
            item.onClick.ListenTo(() =>
            {
                ShowProgramPanel(index, info);
            });
            item.gameObject.SetActive(true);
        }
        // The template is hidden once real buttons exist; on failure it stays visible.
        Item_ModeMenuBtn.gameObject.SetActive(false);
    }
    private Button GetModeMenuBtnItem(int i)
    {
        Button item;
        // Clones a new button only when the pool is shorter than i; otherwise it reuses one.
        if (i >= m_ModeMenuItemList.Count)
        {
            item = Instantiate(Item_ModeMenuBtn, m_ModeMenuContent);
            m_ModeMenuItemList.Add(item.transform as RectTransform);
        }
        else
        {
            item = m_ModeMenuItemList[i].GetComponent<Button>();
        }
        item.gameObject.SetActive(true);
        return item;
    }
    private void OnGetGameModeListFailure(object sender, GameEventArgs e)
    {
    }
    private void OnCreateRoomSureButtonClick()
    {
        // If no mode is expanded, the toggle branch has left modeName empty and modeId 0, and
        // those values are sent.
        m_info.roomName = CreateRoomInputField.text;
        Modules.RealMachine.Game.PostCreateRoomRequest request = this.CreateRequest<PostCreateRoomRequest>();
        JObject obj = new JObject();
        obj.Add("roomName", m_info.roomName);
        obj.Add("modeId", m_info.modeId);
        obj.Add("modeName", m_info.modeName);
        obj.Add("duration", m_info.duration);
        obj.Add("score", m_info.score);
        obj.Add("flightSpeed", m_info.flightSpeed);
        obj.Add("teamSize", m_info.teamSize);
        request.Json = obj.ToString();
        // Goes to the LAN server with no failure handler.
        SendLANWebRequsetWithHandle(request, OnCreateRoomSureResponse, null);
    }
    private void OnCreateRoomSureResponse(object sender, GameEventArgs e)
    {
        if (!(e is GameMain.PostCreateRoomResponse response))
        {
            return;
        }
        // Server values replace the locally chosen id, name and mode.
        m_info.roomId = response.data.roomId;
        m_info.roomName = response.data.roomName;
        m_info.modeId = response.data.modeId;
        m_info.modeName = response.data.modeName;
        m_ProcedureRoom.isRoomOwner = 1;
        m_ProcedureRoom.RoomInfo = m_info;
        // The flags are set only when the current procedure is a ProcedureRoom, choosing the room
        // info form over the battle mode form.
        if (GameMain.GameEntry.Procedure.CurrentProcedure is GameMain.ProcedureRoom room)
        {
            GameMain.GameEntry.Setting.SetBool("OpenBattleModeForm", false);
            GameMain.GameEntry.Setting.SetBool("OpenRoomInfoForm", true);
            room.OnExitMenuMenu();
            Debug.Log("切换GoToProcedureMenu");
        }
    }
    #endregion
    #region UI效果
    private void ShowProgramPanel(int index, GameMain.ModeInfo modeInfo)
    {
        // Hidden first so the slide-in animation starts over.
        m_ProgramPanel.gameObject.SetActive(false);
        // Clicking the expanded mode again clears the mode choice and tweens buttons back to -540
        // + i*292 over 0.5 s.
        if (m_ShowingIndex == index)
        {
            m_info.modeName = "";
            m_info.modeId = 0;
            for (int i = 0; i < m_ModeMenuItemList.Count; i++)
            {
                m_ModeMenuItemList[i].DOLocalMoveX(-540 + i * 292, 0.5f);
            }
            m_ShowingIndex = -1;
            return;
        }
        m_info.modeName = modeInfo.modeName;
        m_info.modeId = modeInfo.modeId;
        // Otherwise all buttons snap to -540 + (i - index)*226. For index 1: button 0 goes to -766
        // and button 1 to -540, while button 2 snaps to -314.
        for (int i = 0; i < m_ModeMenuItemList.Count; i++)
        {
            m_ModeMenuItemList[i].DOLocalMoveX(-540 + (i - index) * 226, 0f);
        }
        // Buttons after the selection then slide right to 570 + (i - index)*226, opening a gap;
        // button 2 ends at 796.
        for (int i = index + 1; i < m_ModeMenuItemList.Count; i++)
        {
            m_ModeMenuItemList[i].DOLocalMoveX(570 + (i - index) * 226, 0.5f);
        }
        m_ProgramPanel.gameObject.SetActive(true);
        // The panel jumps to world x -1014 and then tweens to 1014 over 0.25 s, whereas the
        // buttons move in local x.
        m_ProgramPanel.DOMoveX(-1014, 0f);
        m_ProgramPanel.DOMoveX(1014, 0.25f);
        m_ShowingIndex = index;
    }
    private AddOrSubItem AddCreateRoomConfigItem(string name, AddOrSubItem.ParseValue onValueChanged, int minValue, int maxValue, int defaltvalue = 1)
    {
        // Each instance is parented under CreateRoomConfigContent, which raises the child count
        // checked by InitRoomConfig and OnClose.
        var item = Instantiate(CreateRoomConfigItem, CreateRoomConfigContent);
        item.Init(name, onValueChanged, minValue, maxValue, defaltvalue, true);
        return item;
    }
    #endregion

}

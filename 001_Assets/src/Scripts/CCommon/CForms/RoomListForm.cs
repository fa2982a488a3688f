/*
 * Fetches a room list and lets the player pick a room, view its settings read-only and join it.
 * OnOpen needs a ProcedureRoom as userData; it stores it, wires the buttons and sends
 * GetRoomListRequest. The response's array fills a pool of room buttons. Clicking a room stores
 * its RoomInfo on that shared procedure and builds four setting rows. The enter button then joins
 * through the current procedure, and the return button reopens JoinRoomForm with the same
 * procedure. Button handlers rely on OnOpen having stored the procedure, which OnClose clears.
 */
using System;
using System.Collections.Generic;
using CCommon;
using GameFramework;
using GameFramework.Event;
using GameMain;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public partial class RoomListForm : CUGuiForm
{
    
    //数据回调。
    private ProcedureRoom m_ProcedureRoom;

    [SerializeField] 
    private Button m_ReturnButton;

    //房间列表项。
    [SerializeField] 
    private Button RoomItem;
    //游戏模式文本。
    [SerializeField]
    private Text Txt_GameMode;
    //进入房间。
    [SerializeField]
    private Button RoomListEnterButton;    
    //房间列表内容。
    [SerializeField] 
    private RectTransform RoomListContent;
    //房间状态面板。
    [SerializeField]
    private RectTransform m_StatusPanel;
    //房间状态子项。
    [SerializeField]
    private AddOrSubItem m_RoomStatusItem;
    //房间状态内容。
    [SerializeField]
    private RectTransform RoomStatusContent;

    /// <summary>
    /// Pool of room buttons reused across refreshes; index i holds the button for the i-th room of
    /// the latest list, and new buttons are only created in GetRoomListItem.
    /// </summary>
    private List<Button> m_RoomItemCacheList = new List<Button>();
    
    #region Init
    protected override void OnOpen(object userData)
    {
        base.OnOpen(userData);

        // Any other userData type leaves the form open with no procedure, no wired buttons and no
        // request sent.
        ProcedureRoom proRoom = userData as ProcedureRoom;
        if (proRoom == null)
        {
            Debug.LogError("[RoomListForm] userData isnt ProcedureMenu");
            return;
        }

        m_ProcedureRoom = proRoom;
        InitButtons();
        GetRoomList();
    }

    protected override void OnClose(bool isShutdown, object userData)
    {
        base.OnClose(isShutdown, userData);
        // On shutdown the pooled objects are left alone; otherwise they are hidden so that a
        // reopened form starts with an empty list.
        if (!isShutdown)
        {
            foreach (var item in m_RoomItemCacheList)
            {
                item.gameObject.SetActive(false);
            }
        }
        
        m_ProcedureRoom = null;
    }

    protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        
    }

    /// <summary>
    /// 按钮初始化。
    /// </summary>
    private void InitButtons()
    {
        m_ReturnButton.onClick.RemoveAllListeners();
        m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
        
        RoomListEnterButton.onClick.RemoveAllListeners();
        RoomListEnterButton.onClick.AddListener(OnRoomListEnterButtonClick);
    }
    
    #endregion

    #region ButtonEvents
    /// <summary>
    /// 进入房间按钮
    /// </summary>
    private void OnRoomListEnterButtonClick()
    {
        // Clicking enter before a room with a set roomId has been stored does nothing.
        if (m_ProcedureRoom.RoomInfo.roomId == null)
        {
            return;
        }
        // 作为玩家，不是房主。
        m_ProcedureRoom.isRoomOwner = 2;
        
        // The procedure is looked up again from GameEntry rather than from the stored field, and
        // only a current ProcedureRoom gets the flags and the exit call.
        Close(true);
        ProcedureRoom proRoom = GameEntry.Procedure.CurrentProcedure as ProcedureRoom;
        if (proRoom != null)
        {
            // The flags are written before OnExitMenuMenu so they are already in place when it
            // runs.
            GameEntry.Setting.SetBool("OpenBattleModeForm", false);
            GameEntry.Setting.SetBool("OpenRoomInfoForm", true);
            GameEntry.Setting.SetBool("OpenRaceModeForm", false);
            proRoom.OnExitMenuMenu();
            Debug.Log("切换GoToProcedureMenu");
        }
    }
    

    /// <summary>
    /// 退出按钮。
    /// </summary>
    private void OnReturnButtonClickEvent()
    {
        GameEntry.UI.OpenUIForm(UIFormId.JoinRoomForm, m_ProcedureRoom);
        Close(true);
    }
    #endregion
    #region RoomList
    
    /// <summary>
    /// 显示房间列表。
    /// </summary>
    /// <param name="roomInfos">房间列表。</param>
    void ShowRoomListPanel(RoomInfo[] roomInfos)
    {
        // Every pooled button is hidden first so leftovers from a longer earlier list don't stay
        // visible; 5 pooled buttons and 3 rooms leave buttons 3 and 4 hidden.
        foreach (var item in m_RoomItemCacheList)
        {
            item.gameObject.SetActive(false);
        }
        for (int i = 0; i < roomInfos.Length; i++)
        {
            var roomInfo = roomInfos[i];
            
            var item = GetRoomListItem(i);
            item.gameObject.SetActive(true);
            // 房间名称。
            item.transform.Find("Text").GetComponent<Text>().text = $"{roomInfo.roomName}";

            // The lambda captures this iteration's roomInfo, so each button selects its own room
            // and shows its settings with isRoom false.
            item.onClick.AddListener((() =>
            {
                m_ProcedureRoom.RoomInfo = roomInfo;
                ShowRoomStatus(roomInfo, false);
            }));

        }
        // The enter button is shown once a response has been drawn, even when the array is empty.
        RoomListEnterButton.gameObject.SetActive(true);
    }

    private Button GetRoomListItem(int i)
    {
        // Callers ask for i rising from 0, so when the pool is short, i equals its Count and the
        // new button lands at index i.
        if (i < m_RoomItemCacheList.Count)
        {
            return m_RoomItemCacheList[i];
        }

        var item = Instantiate(RoomItem, RoomListContent);
        m_RoomItemCacheList.Add(item);
        return item;
    }
    
    #endregion

    /// <summary>
    /// 显示房间状态。
    /// </summary>
    void ShowRoomStatus(RoomInfo item, bool isRoom)
    {
        // Duration is stored in seconds and shown in minutes: a stored 180 starts the row at 3 and
        // shows "3 Min", and v = 4 writes back 240; 90 truncates to 1.
        AddCreateRoomConfigItem(0, "单局时间", (v) =>
        {
            item.duration = v*60;
            return $"{v} Min";
        }, isRoom, 1, 6, item.duration / 60);
        
        // Score steps by hundreds: a stored 500 starts at 5 and shows "500", and v = 6 writes 600.
        AddCreateRoomConfigItem(1, "单局分数", (v) =>
        {
            item.score = v*100;
            return $"{v*100}";
        }, isRoom, 1, 20, item.score / 100);
        
        // Speed is stored as the raw step; values outside 1 to 3 give an empty label.
        AddCreateRoomConfigItem(2, "飞行速度", (v) =>
        {
            item.flightSpeed = v;
            string result = "";
            switch (v)
            {
                case 1:
                    result = "慢";
                    break;
                case 2:
                    result = "中";
                    break;
                case 3:
                    result = "快";
                    break;
            }
            return result;
        }, isRoom, 1, 3, item.flightSpeed);
        
        
        // A teamSize of 3 is shown as "3V3".
        AddCreateRoomConfigItem(3, "人数", (v) =>
        {
            item.teamSize = v;
            return $"{v}V{v}";
        }, isRoom, 1, 10, item.teamSize);
    }
    
    /// <summary>
    /// 生成房间状态子项。
    /// </summary>
    /// <param name="name">名称。</param>
    /// <param name="onValueChanged">数值改变的回调。</param>
    /// <param name="minValue">最小值。</param>
    /// <param name="maxValue">最大值。</param>
    /// <param name="defaltvalue">默认值。</param>
    AddOrSubItem AddCreateRoomConfigItem(int index,string name, AddOrSubItem.ParseValue onValueChanged, bool isRoom, int minValue, int maxValue, int defaltvalue = 1)
    {
        AddOrSubItem item;
        // Rows are matched to children by position, so the four calls must keep indices 0 to 3 in
        // rising order; a missing row is instantiated as the last child, which is position index
        // on the first build.
        if (RoomStatusContent.childCount > index)
        {
            item = RoomStatusContent.GetChild(index).GetComponent<AddOrSubItem>();
        }
        else
        {
            item = Instantiate(m_RoomStatusItem, RoomStatusContent);
        }
        
        // Reused rows are re-initialised too, so each call replaces the name, callback, range and
        // start value.
        item.Init(name, onValueChanged, minValue, maxValue, defaltvalue);
        item.isAlterable = isRoom;
        
        return item;
    }
    
    #region 网络请求
    /// <summary>
    /// 发送请求
    /// </summary>
    private void GetRoomList()
    {
        // The reply arrives through OnGetRoomListResponse, not as a return value.
        var request = CreateRequest<GetRoomListRequest>();
        SendLANWebRequsetWithHandle(request, OnGetRoomListResponse);
    }

    /// <summary>
    /// 得到响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnGetRoomListResponse(object sender, GameEventArgs e)
    {
        var response = e as GetRoomListResponse;
        // Events of any other type are ignored.
        if (response == null)
        {
            return;
        }
        ShowRoomListPanel(response.data);
    }
    #endregion
}

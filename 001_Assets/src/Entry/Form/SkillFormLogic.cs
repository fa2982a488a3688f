/*
 * Runs the my-works screen. OnOpen picks select-skill mode when it receives a
 * ProgramOrSpecialSkillInfo, subscribes to the cloud-list response, loads the single-program list
 * from disk and requests the cloud list; OnClose unsubscribes and destroys the items.
 * ShowSkillItems is the one place that replaces m_LocalSkillInfos: it rebuilds the item views and
 * hands both the local and cloud lists to ModifySkillPanel, which can also call it back through
 * its events. Checked items are collected in m_ToggleDict, which every SkillItem shares.
 */
using GameFramework.Event;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 我的作品界面：本地编程作品列表(单机/编队)，云端作品列表，作品的打开、修改(上传/重命名/拷贝/删除)；
    /// 从设备界面打开时(ProgramOrSpecialSkillInfo)为作品选择技能。
    /// </summary>
    public partial class SkillForm
    {
        [SerializeField] private Button m_ReturnButton = null;
        [SerializeField] private Toggle m_SingleToggle = null;
        [SerializeField] private Toggle m_TeamToggle = null;
        [SerializeField] private Transform m_SkillItemParent = null;
        [SerializeField] private SkillItem m_SkillItemTemplate = null;
        [SerializeField] private ModifySkillPanel m_ModifySkillPanel = null;
        [SerializeField] private GameObject m_RefreshingPanel = null;
        [SerializeField] private Text m_TipsText = null;

        [SerializeField] private Sprite m_SyncSprite = null;
        [SerializeField] private Sprite m_UnSyncSprite = null;
        [SerializeField] private Sprite m_TransparentSprite = null;
        [SerializeField] private Sprite m_UWBModeSprite = null;
        [SerializeField] private Sprite m_QRModeSprite = null;
        [SerializeField] private Sprite[] m_SkillSprites = null;
        [SerializeField] private Sprite m_CarSprite = null;
        [SerializeField] private Sprite m_DroneSprite = null;

        private ProcedureMenu m_ProcedureMenu = null;
        private SkillFormMode m_SkillFormMode = SkillFormMode.Normal;
        private SkillFormProgramMode m_ProgramMode = SkillFormProgramMode.SingleProgram;
        private SkillFileStatus m_FileStatus = SkillFileStatus.None;
        private ProgramOrSpecialSkillInfo m_ProgramOrSpecialSkillInfo;
        /// <summary>
        /// Replaced only by ShowSkillItems; it stays empty until the first list is read.
        /// </summary>
        private SkillInfo[] m_LocalSkillInfos = new SkillInfo[0];
        /// <summary>
        /// Null until a cloud response with status 1 arrives; cleared on every open.
        /// </summary>
        private ProgramInfo[] m_ServerProgramInfos = null;
        private readonly List<SkillItem> m_SkillItems = new List<SkillItem>();
        /// <summary>
        /// Keyed by BlockJsonFileName and cleared only in OnOpen, so checks survive switching
        /// between the single and team lists.
        /// </summary>
        private readonly Dictionary<string, SkillInfo> m_ToggleDict = new Dictionary<string, SkillInfo>();

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // The template stays hidden; only its clones are shown.
            m_SkillItemTemplate.gameObject.SetActive(false);
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            // Only a change to on reacts, so turning a toggle off does not reload the list.
            m_SingleToggle.onValueChanged.AddListener(isOn => { if (isOn) UpdateProgramMode(SkillFormProgramMode.SingleProgram); });
            m_TeamToggle.onValueChanged.AddListener(isOn => { if (isOn) UpdateProgramMode(SkillFormProgramMode.TeamProgram); });
            // Wired once here and never removed; through these the panel can request a cloud
            // refresh, show the refreshing overlay or replace the item list.
            m_ModifySkillPanel.GetSkillInfoListEvent += OnGetSkillInfoList;
            m_ModifySkillPanel.ShowOrHideRefreshingPanelEvent += active => m_RefreshingPanel.SetActive(active);
            m_ModifySkillPanel.ShowOrHideSkillItemsEvent += ShowSkillItems;
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // Null when the form is opened for skill selection, since userData is then a
            // ProgramOrSpecialSkillInfo.
            m_ProcedureMenu = userData as ProcedureMenu;
            m_SkillFormMode = userData is ProgramOrSpecialSkillInfo ? SkillFormMode.SelectSkill : SkillFormMode.Normal;
            m_ProgramOrSpecialSkillInfo = userData is ProgramOrSpecialSkillInfo info ? info : default;
            m_FileStatus = SkillFileStatus.None;
            m_ServerProgramInfos = null;
            m_ToggleDict.Clear();
            m_RefreshingPanel.SetActive(false);
            m_TipsText.text = null;

            // Subscribed before the request sent below, so its response is not missed.
            GameEntry.Event.Subscribe(GetSkillInfoListResponse.EventId, OnGetSkillInfoListResponse);
            m_ModifySkillPanel.Initialize();

            m_SingleToggle.isOn = true;
            // Called directly as well, because setting isOn raises no change event when the toggle
            // is already on.
            UpdateProgramMode(SkillFormProgramMode.SingleProgram);
            // A null tip clears the tips text while the cloud list is requested.
            OnGetSkillInfoList(null);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            GameEntry.Event.Unsubscribe(GetSkillInfoListResponse.EventId, OnGetSkillInfoListResponse);
            m_ModifySkillPanel.Shutdown();
            // An empty array destroys all item clones and hands the panel an empty local list.
            ShowSkillItems(new SkillInfo[0]);
            m_ProcedureMenu = null;
        }

        private void OnReturnButtonClickEvent()
        {
            // Only normal mode reopens the block form; in select-skill mode the form just closes.
            if (m_SkillFormMode == SkillFormMode.Normal)
            {
                GameEntry.UI.OpenUIForm(UIFormId.MBlockForm, m_ProcedureMenu);
            }
            Close(true, .3f);
        }

        private void UpdateProgramMode(SkillFormProgramMode programMode)
        {
            m_ProgramMode = programMode;
            // Switching the list type hides any open modify panel before the new list is shown.
            m_ModifySkillPanel.ShowOrHideModifyPanel(0, false, default);
            ShowSkillItems(ReadLocalSkillInfos(programMode));
        }

        private static SkillInfo[] ReadLocalSkillInfos(SkillFormProgramMode programMode)
        {
            string userId = GameEntry.Setting.GetString("UserId", "NullValue");
            string fileName = programMode == SkillFormProgramMode.TeamProgram ? "TeamSkillInfos.json" : "SingleSkillInfos.json";
            // For user abc in team mode the path is <persistentDataPath>/abc/TeamSkillInfos.json;
            // with no saved user id the folder is NullValue.
            string filePath = $"{Application.persistentDataPath}/{userId}/{fileName}";
            if (!File.Exists(filePath))
            {
                return new SkillInfo[0];
            }
            // A missing file and JSON that maps to null both give an empty list.
            return JsonMapper.ToObject<SkillInfo[]>(File.ReadAllText(filePath, Encoding.UTF8)) ?? new SkillInfo[0];
        }

        /// <summary>
        /// 获取云端作品列表(游客或不联网时不获取)，有提示时显示提示
        /// </summary>
        private void OnGetSkillInfoList(string tips)
        {
            m_TipsText.text = tips;
            // Guests have an empty uid; they and offline users get only the local list and no
            // overlay.
            if (string.IsNullOrEmpty(GameEntry.ExternalData.UserDetailInfo.uid) || !GameEntry.Http.NetworkReachable)
            {
                m_RefreshingPanel.SetActive(false);
                return;
            }
            m_RefreshingPanel.SetActive(true);
            GameEntry.Http.AddWebRequest(GetSkillInfoListRequest.Create());
        }

        private void OnGetSkillInfoListResponse(object sender, GameEventArgs e)
        {
            GetSkillInfoListResponse response = (GetSkillInfoListResponse)e;
            Debug.Log($"获取编程作品信息列表的网络反馈! status: {response.status}, tips: {response.tips}, 数量: {response.data?.Length ?? 0}");
            m_RefreshingPanel.SetActive(false);
            // Any other status keeps the previous cloud list, which is null right after OnOpen.
            if (response.status == 1)
            {
                m_ServerProgramInfos = response.data;
                m_ModifySkillPanel.OnUpdate(m_ProgramMode, m_LocalSkillInfos, m_ServerProgramInfos);
            }
        }

        private void ShowSkillItems(SkillInfo[] skillInfos)
        {
            // Stored first, so later panel updates and cloud responses use the list on screen.
            m_LocalSkillInfos = skillInfos;
            foreach (SkillItem item in m_SkillItems)
            {
                // Each old item is shut down before its object is destroyed, and the list is then
                // emptied so no stale items remain.
                item.Shutdown();
                Destroy(item.gameObject);
            }
            m_SkillItems.Clear();

            for (int i = 0; i < skillInfos.Length; i++)
            {
                SkillItem item = Instantiate(m_SkillItemTemplate, m_SkillItemParent);
                item.gameObject.SetActive(true);
                item.Initialize(skillInfos[i], i);
                // The item reports ignoreFade, which is inverted into Close's first argument.
                item.CloseSkillFormEvent += (ignoreFade, duration) => Close(!ignoreFade, duration);
                item.OpenModifyPanelEvent += m_ModifySkillPanel.ShowOrHideModifyPanel;
                item.SkillToggleClickEvent += OnSkillToggleClick;
                // Every item gets the full list, the current modes and the shared m_ToggleDict.
                item.OnUpdate(skillInfos, m_ProgramMode, m_FileStatus, m_SkillFormMode, m_ProgramOrSpecialSkillInfo,
                    m_SyncSprite, m_UnSyncSprite, m_TransparentSprite, m_UWBModeSprite, m_QRModeSprite,
                    m_SkillSprites, m_CarSprite, m_DroneSprite, m_ToggleDict);
                m_SkillItems.Add(item);
            }
            // Runs even for an empty list, so the panel always matches the items shown.
            m_ModifySkillPanel.OnUpdate(m_ProgramMode, m_LocalSkillInfos, m_ServerProgramInfos);
        }

        private void OnSkillToggleClick(bool isOn, SkillInfo skillInfo)
        {
            if (isOn)
            {
                // Checking the same file name again replaces its entry; unchecking a missing one
                // does nothing.
                m_ToggleDict[skillInfo.BlockJsonFileName] = skillInfo;
            }
            else
            {
                m_ToggleDict.Remove(skillInfo.BlockJsonFileName);
            }
        }
    }
}

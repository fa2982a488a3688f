/*
 * Shows a panel where the user can upload, rename, copy or delete one programming work picked in a
 * parent form. The owner calls Initialize to subscribe to three HTTP response events and OnUpdate
 * to pass in the mode, the local work list and the server list. It then calls
 * ShowOrHideModifyPanel to open the panel for one index, and Shutdown to unsubscribe. Rename, copy
 * and delete build a new array and change the per-work JSON files under persistentDataPath/uid.
 * The array is then sorted newest first, saved as the mode's list file and sent out through
 * ShowOrHideSkillItemsEvent. Upload and cloud delete instead queue web requests that find the
 * server entry by createTime, and the response handlers mark Synchronized, save and raise events
 * so the owner can refresh.
 */
using DG.Tweening;
using GameFramework.Event;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// Awake wires all seven button listeners, so every serialized Button must be assigned before
    /// the GameObject first becomes active.
    /// </summary>
    public class ModifySkillPanel : MonoBehaviour
    {
        #region 变量命名
        /// <summary>
        /// Set only by ShowOrHideModifyPanel. Upload and cloud delete read its CreateTime to find
        /// the matching server entry, and its fields fill the upload request body.
        /// </summary>
        private SkillInfo m_SkillInfo;                                  //当前选中的编程作品信息
        /// <summary>
        /// Replaced by each OnUpdate call. Rename, copy and delete start from it, and the response
        /// handlers write Synchronized into it at m_CurrentSelectSkillIndex, so that index must
        /// point into this array.
        /// </summary>
        private SkillInfo[] m_LocalSkillInfos;                          //最新的编程作品信息列表(来源于Skillform界面需要修改的同一个编程作品信息列表)
        /// <summary>
        /// May be null or empty, and every lookup treats that as having no server entry. Entries
        /// are matched to local works by createTime, not by position.
        /// </summary>
        private ProgramInfo[] m_ServerProgramInfos;                     //最新的编程作品对应服务器的作品信息列表. 注意:可能存在不对应关系,不对应的编程作品信息,服务器不存在

        /// <summary>
        /// 修改编程作品信息面板中的UI控件
        /// </summary>
        [SerializeField]
        private Button m_CloseModifyPanelButton;                        //关闭修改编程作品信息按钮
        [SerializeField]
        private Text m_TitleText;                                       //标题文本
        [SerializeField, Header("上传、重命名、拷贝、删除按钮组")]
        private GameObject m_ButtonsGroup;                              //"上传,重命名,拷贝,删除"按钮显隐分组
        [SerializeField]
        private Button m_UploadButton;                                  //上传按钮
        [SerializeField]
        private Button m_RenameButton;                                  //重命名按钮
        [SerializeField]
        private Button m_CopyButton;                                    //拷贝按钮
        [SerializeField]
        private Button m_DeleteButton;                                  //删除按钮
        [SerializeField, Header("确定/取消提示组")]
        private GameObject m_TipsGroup;                                 //"取消,确定"按钮显隐分组
        [SerializeField]
        private Text m_TipsText;                                        //确定/取消提示文本 -- 角色编程作品仅限20个汉字
        /// <summary>
        /// Holds the delayed hide of m_TipsText after an empty rename. It is killed before a new
        /// tween starts and when the prompt is cancelled, so a stale callback cannot hide a tip
        /// shown later.
        /// </summary>
        private Tween m_TipsTextTween;
        [SerializeField]
        private InputField m_NewSkillNameInputField;                    //新名称输入框(仅限重命名情景)
        [SerializeField]
        private Toggle m_DeleteCloudToggle;                             //删除云端作品复选框    
        [SerializeField]
        private Button m_CancelButton;                                  //取消按钮
        [SerializeField]
        private Button m_ConfirmButton;                                 //确定按钮

        /// <summary>
        /// Selects the folder for per-work JSON files and the list file name used by
        /// OverWriteSkillInfos. It is also sent as skillType in upload bodies.
        /// </summary>
        private SkillForm.SkillFormProgramMode m_CurrentProgramMode = SkillForm.SkillFormProgramMode.SingleProgram;  //当前编程作品类型(修改作品信息也要区分类型)
        /// <summary>
        /// Position in m_LocalSkillInfos. Rename, copy, delete and both upload response handlers
        /// read it.
        /// </summary>
        private int m_CurrentSelectSkillIndex;                          //当前选中的技能编程作品索引
        /// <summary>
        /// Kept apart from the title text because the rename and delete prompts overwrite the
        /// title, and closing, cancelling or confirming copies this value back.
        /// </summary>
        private string m_CurrentSkillName;                              //当前选中作品名称 -- 主要用于修改重命名,取消后回溯标题文本内容
        /// <summary>
        /// True while the confirm/cancel group replaces the main button group. The close button
        /// then steps back to the main buttons instead of hiding the panel.
        /// </summary>
        private bool m_SecondaryPanelOpened;                            //二级面板(比如重命名,复制,删除)是否已打开
        #endregion

        #region 事件
        public delegate void GetSkillInfoListDelegate(string tips);
        public delegate void ShowOrHideRefreshingPanelDelegate(bool active);
        public delegate void ShowOrHideSkillItemsDelegate(SkillInfo[] skillInfos);

        /// <summary>
        /// Raised with a localized success message, only after a status 1 response to add, modify
        /// or cloud delete.
        /// </summary>
        public event GetSkillInfoListDelegate GetSkillInfoListEvent;                    //获取最新的作品信息列表事件
        /// <summary>
        /// Raised with true whenever a web request is queued and with false on a failed response.
        /// On success this panel does not raise false itself.
        /// </summary>
        public event ShowOrHideRefreshingPanelDelegate ShowOrHideRefreshingPanelEvent;  //显隐刷新面板事件
        /// <summary>
        /// Carries the full updated array after each local rename, copy or delete and after each
        /// add or modify response.
        /// </summary>
        public event ShowOrHideSkillItemsDelegate ShowOrHideSkillItemsEvent;            //显示最新的作品信息列表事件
        #endregion

        #region 界面生命周期
        private void Awake()
        {
            // Listeners are added once per component lifetime here rather than in Initialize, so
            // repeated Initialize/Shutdown cycles do not stack duplicate click handlers.
            ButtonsAddListener();
        }
        #endregion

        #region 自定义方法
        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            //添加网络反馈事件 -- 上传作品信息的反馈,修改作品信息的反馈,删除作品信息的反馈
            GameEntry.Event.Subscribe(AddSkillInfoResponse.EventId, OnAddSkillInfoResponse);
            GameEntry.Event.Subscribe(ModifySkillInfoResponse.EventId, OnModifySkillInfoResponse);
            GameEntry.Event.Subscribe(DeleteSkillInfoResponse.EventId, OnDeleteSkillInfoResponse);

            //初始化面板显隐
            ShowOrHideModifyPanel(0, false, default);
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="localSkillInfos"></param>
        /// <param name="serverProgramInfo"></param>
        public void OnUpdate(SkillForm.SkillFormProgramMode mode, SkillInfo[] localSkillInfos, ProgramInfo[] serverProgramInfo)
        {
            // Must run before any button action, since every action reads these three fields. The
            // arrays are held by reference, so the response handlers' Synchronized writes show up
            // in the caller's array.
            m_CurrentProgramMode = mode;
            m_LocalSkillInfos = localSkillInfos;
            m_ServerProgramInfos = serverProgramInfo;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Shutdown()
        {
            //取消网络反馈事件 -- 上传作品信息的反馈,修改作品信息的反馈,删除作品信息的反馈
            GameEntry.Event.Unsubscribe(AddSkillInfoResponse.EventId, OnAddSkillInfoResponse);
            // Must mirror the three Subscribe calls in Initialize, otherwise a handler would keep
            // firing after the panel shuts down.
            GameEntry.Event.Unsubscribe(ModifySkillInfoResponse.EventId, OnModifySkillInfoResponse);
            GameEntry.Event.Unsubscribe(DeleteSkillInfoResponse.EventId, OnDeleteSkillInfoResponse);

            //重置作品信息,清理文本动画,恢复文本
            m_SkillInfo = default;
            // Killing the tween stops its callback from running on a panel that has been shut
            // down.
            m_TipsTextTween?.Kill();
            m_TipsTextTween = null;
            m_CurrentSkillName = null;
            // Reset to 0, the same index Initialize passes when it hides the panel.
            m_CurrentSelectSkillIndex = 0;
        }

        /// <summary>
        /// 处理"添加编程作品"的网络反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAddSkillInfoResponse(object sender, GameEventArgs e)
        {
            AddSkillInfoResponse response = e as AddSkillInfoResponse;
            //状态码{1:成功,2:Token过期需要重新登录,3:登录失效需要重新登录,4:账号在其他地方登录需要重新登录,0:失败}
            Debug.Log($"向编程作品信息列表添加作品的网络反馈! status: {response.status}, tips: {response.tips}, data: {response.data}, uploadTimes: {response.uploadTimes}");
            // Only status 1 counts as success. Codes 0, 2, 3 and 4 all take the same failure
            // branch here, with no separate re-login handling.
            if (response.status == 1)
            {
                string tips = GameEntry.Localization.GetString("30120");//已上传至云端!
                // On success the owner gets the message and is asked to fetch the list again. The
                // refreshing overlay is not hidden by this method.
                GetSkillInfoListEvent?.Invoke(tips);
            }
            else
            {
                // The start time is captured so the tip's close predicate becomes true 2.5 seconds
                // after this response arrived.
                DateTime startTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("30121");//网络不稳定! 请稍后再试!
                GameEntry.ShowMessageMgr.ShowTip(tips, () => ((DateTime.Now - startTime).TotalSeconds >= 2.5), TipItem.TipsLevel.Floor);
                // Failure hides the refreshing overlay that OnUploadButtonClickEvent showed when
                // it queued the request.
                ShowOrHideRefreshingPanelEvent?.Invoke(false);
            }

            //标记编程作品的同步成员 -- 更新本地作品信息列表(与"Skillform.cs"保持同步)
            SkillInfo[] skillInfos = m_LocalSkillInfos;
            // Writes into the shared local array at the index chosen when the panel opened. After
            // a failure the work stays unsynchronized, so the upload button can be offered again
            // the next time the panel opens.
            skillInfos[m_CurrentSelectSkillIndex].Synchronized = response.status == 1;

            //将更新过的编程作品信息列表写入本地. 并发送给Skillform显示(Skillform界面实时显示)
            OverWriteSkillInfos(skillInfos);
            ShowOrHideSkillItemsEvent?.Invoke(skillInfos);
            // The panel hides after either outcome.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 处理"修改编程作品"的网络反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnModifySkillInfoResponse(object sender, GameEventArgs e)
        {
            // Works like OnAddSkillInfoResponse. The request behind it updated an existing server
            // entry by infoId instead of adding one.
            ModifySkillInfoResponse response = e as ModifySkillInfoResponse;
            //状态码{1:成功,2:Token过期需要重新登录,3:登录失效需要重新登录,4:账号在其他地方登录需要重新登录,0:失败}
            Debug.Log($"修改编程作品信息列表内某一作品的网络反馈! status: {response.status}, tips: {response.tips}, data: {response.data}, uploadTimes: {response.uploadTimes}");
            if (response.status == 1)
            {
                string tips = GameEntry.Localization.GetString("30120");//已上传至云端!
                GetSkillInfoListEvent?.Invoke(tips);
            }
            else
            {
                DateTime startTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("30121");//网络不稳定! 请稍后再试!
                GameEntry.ShowMessageMgr.ShowTip(tips, () => ((DateTime.Now - startTime).TotalSeconds >= 2.5), TipItem.TipsLevel.Floor);
                ShowOrHideRefreshingPanelEvent?.Invoke(false);
            }

            //标记编程作品的同步成员 -- 更新本地作品信息列表(与"Skillform.cs"保持同步)
            SkillInfo[] skillInfos = m_LocalSkillInfos;
            // The same Synchronized rule as for adds: true only for status 1.
            skillInfos[m_CurrentSelectSkillIndex].Synchronized = (response.status == 1);

            //将更新过的编程作品信息列表写入本地. 并发送给Skillform显示(Skillform界面实时显示)
            OverWriteSkillInfos(skillInfos);
            ShowOrHideSkillItemsEvent?.Invoke(skillInfos);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 处理"删除编程作品"的网络反馈
        /// </summary>
        /// <param name="sender"></param> 
        /// <param name="e"></param>
        private void OnDeleteSkillInfoResponse(object sender, GameEventArgs e)
        {
            DeleteSkillInfoResponse response = e as DeleteSkillInfoResponse;
            //状态码{1:成功,2:Token过期需要重新登录,3:登录失效需要重新登录,4:账号在其他地方登录需要重新登录,0:失败}
            Debug.Log($"删除编程作品信息列表内某一作品的网络反馈! status: {response.status}, tips: {response.tips}, data: {response.data}, uploadTimes: {response.uploadTimes}");
            // A cloud delete response changes no local data, because DeleteSkillInfo already
            // removed the local entry and file before the request was sent.
            if (response.status == 1)
            {
                string tips = GameEntry.Localization.GetString("30122");//删除云端作品成功!
                GetSkillInfoListEvent?.Invoke(tips);
                // Returns early so success never reaches the overlay hide below. Only a failure
                // hides it here.
                return;
            }
            else
            {
                DateTime startTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("30123");//网络不稳定! 删除云端作品失败! 请稍后再试!
                GameEntry.ShowMessageMgr.ShowTip(tips, () => ((DateTime.Now - startTime).TotalSeconds >= 2.5), TipItem.TipsLevel.Floor);
            }
            // Reached only on failure, because the success branch returns first.
            ShowOrHideRefreshingPanelEvent?.Invoke(false);
        }

        /// <summary>
        /// 显示或隐藏修改面板
        /// </summary>
        /// <param name="modifySkillIndex">安装时间排序下(倒序),当前选中的角色技能索引</param>
        /// <param name="activeModifyPanel">当前选中框是否显隐</param>
        /// <param name="skillInfo">当前选中的编程作品信息</param>
        public void ShowOrHideModifyPanel(int modifySkillIndex, bool activeModifyPanel, SkillInfo skillInfo)
        {
            // Hiding changes nothing else, so the index and work from the last opening stay
            // stored.
            if (!activeModifyPanel)
            {//隐藏面板
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);                                         //设置面板显示
            m_CurrentSelectSkillIndex = modifySkillIndex;                       //当前选中作品的索引
            m_SkillInfo = skillInfo;                                            //编程作品信息 -- 来源于Skillform中当前选中的编程作品关联的作品信息
            // The name goes to both the title and m_CurrentSkillName, so a prompt that replaces
            // the title can be undone.
            m_TitleText.text = m_CurrentSkillName = skillInfo.ProgramName;      //编程作品名称信息

            if (!m_ButtonsGroup.activeSelf)
            {//设置常用操作按钮组显示 --  重命名,拷贝,删除按钮
                m_ButtonsGroup.SetActive(true);
            }

            // An empty uid counts as a guest login. The same empty-uid test elsewhere maps guests
            // to the folder name "NullValue".
            bool isTouristLogin = string.IsNullOrEmpty(GameEntry.ExternalData.UserDetailInfo.uid);      //判断是否游客登录
            bool networkReachable = GameEntry.Http.NetworkReachable;                                    //判断是否可网络请求
            // Example: signed in, online and Synchronized false shows the button. Being a guest,
            // being offline or being already synchronized each hides it.
            bool uploadVisible = !isTouristLogin && networkReachable && !skillInfo.Synchronized;        //上传按钮显示条件: 不是游客登录且联网且未同步 

            Debug.Log($"显示上传按钮:{uploadVisible}. 是否游客登录={isTouristLogin},是否联网={networkReachable},是否已同步={skillInfo.Synchronized}");
            m_UploadButton.gameObject.SetActive(uploadVisible);

            // A prompt left open from the last opening is closed here, so the panel opens on the
            // main buttons.
            if (m_TipsGroup.activeSelf)
            {//设置"确定/取消"组提示隐藏
                m_TipsGroup.SetActive(false);
            }

            // The rename box is emptied and the prompt flag cleared, so the next rename starts
            // blank.
            m_NewSkillNameInputField.text = null;                               //清空重命名输入框内容
            m_SecondaryPanelOpened = false;                                     //设置已打开二级面板为false
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 给按钮添加监听事件
        /// </summary>
        private void ButtonsAddListener()
        {
            // The confirm button is shared by rename and delete. It decides which one to run from
            // the input field's visibility, which UpdateTipsGroup sets.
            m_CloseModifyPanelButton.onClick.AddListener(OnCloseModifyPanelButtonClickEvent);   //添加关闭编程修改面板按钮事件
            m_UploadButton.onClick.AddListener(OnUploadButtonClickEvent);                       //添加上传按钮事件
            m_RenameButton.onClick.AddListener(OnRenameButtonClickEvent);                       //添加重命名按钮事件
            m_CopyButton.onClick.AddListener(OnCopyButtonClickEvent);                           //添加复制按钮事件
            m_DeleteButton.onClick.AddListener(OnDeleteButtonClickEvent);                       //添加删除按钮事件
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);                       //添加取消按钮事件
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);                     //添加确认按钮事件
        }

        /// <summary>
        /// 处理关闭编程修改面板按钮事件
        /// </summary>
        private void OnCloseModifyPanelButtonClickEvent()
        {
            // Closing from a rename or delete prompt steps back to the main buttons, and a second
            // close then hides the panel.
            if (m_SecondaryPanelOpened)
            {//如果是重命名或复制界面显示的情况下,点击关闭按钮返回到初始界面而不是直接关闭面板
                m_ButtonsGroup.SetActive(true);
                m_TipsGroup.SetActive(false);
                m_SecondaryPanelOpened = false;
                m_TitleText.text = m_CurrentSkillName;  //标题复原作品名称

                return;
            }

            gameObject.SetActive(false);
        }

        //---------------修改作品信息---------------//
        /// <summary>
        /// 处理上传按钮事件
        /// </summary>
        private void OnUploadButtonClickEvent()
        {
            //网络状态判断
            ProgramInfo[] serverProgramInfos = m_ServerProgramInfos;
            // Reachability is checked again at click time because it may have changed since the
            // button was shown. An offline click only hides the panel and logs an error.
            if (!GameEntry.Http.NetworkReachable)
            {
                gameObject.SetActive(false);
                Debug.LogError("网络未连接,不能上传作品!");
                return;
            }

            UserDetailInfo userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
            // Guests map to "NullValue", so their files live under persistentDataPath/NullValue.
            string uid = string.IsNullOrEmpty(userDetailInfo.uid) ? "NullValue" : userDetailInfo.uid;   //获取用户SN码,游客模式下为"NullValue"
            string url, content;    //本地作品Json文件路径,Json文件内容
            int infoIndex;
            // Example: uid "u1" in TeamProgram mode gives <persistentDataPath>/u1/TeamProgram/,
            // and any mode not listed falls back to SingleProgram/.
            string programPath = $"{Application.persistentDataPath}/{uid}/" + m_CurrentProgramMode switch
            {
                SkillForm.SkillFormProgramMode.SingleProgram => "SingleProgram/",
                SkillForm.SkillFormProgramMode.TeamProgram => "TeamProgram/",
                SkillForm.SkillFormProgramMode.DragProgram => "DragProgram/",
                _ => "SingleProgram/"
            };
            // programPath already ends in '/', so the joined path has '//' before the file name.
            // Rename, copy and delete build their paths the same way, so all four refer to the
            // same file.
            url = programPath + "/" + m_SkillInfo.BlockJsonFileName;
            content = m_SkillInfo.BlockJsonData;   //先临时赋值,避免未找到文件情景下得不到数据添加编程作品
            // The JSON stored in SkillInfo is only the fallback. If the work's file exists on disk
            // its text is uploaded instead.
            if (File.Exists(url))
            {
                content = File.ReadAllText(url, Encoding.UTF8);
            }

            // A null or empty server list gives -1 without searching. Otherwise the first entry
            // with an equal createTime is used. Example: local CreateTime 1700 against server
            // createTimes [1800, 1700] gives index 1 and a modify request for that entry's infoId.
            infoIndex = serverProgramInfos == null || serverProgramInfos.Length == 0 ? -1 : Array.FindIndex(serverProgramInfos, s => (s.createTime == m_SkillInfo.CreateTime));
            if (infoIndex < 0)
            {//添加对应关联的编程作品信息 -- 出现时机:本地添加编程作品但未执行上传至服务器即关闭再打开游戏
                // With no server match, an add request is built with every field except infoId,
                // which stays 0.
                var postData = new RequestSkillBody
                {
                    snCode = m_SkillInfo.SNCode,
                    blockNumber = m_SkillInfo.BlockNumber,
                    blockJsonFileName = m_SkillInfo.BlockJsonFileName,
                    programSkillLevel = m_SkillInfo.ProgramSkillLevel,
                    specialSkillLevel = m_SkillInfo.SpecialSkillLevel,
                    programName = m_SkillInfo.ProgramName,
                    uploadTime = m_SkillInfo.UploadTime,
                    createTime = m_SkillInfo.CreateTime,
                    machineType = m_SkillInfo.MachineType,
                    blockJsonData = content,
                    skillType = (byte)m_CurrentProgramMode,
                    positionType = m_SkillInfo.LocationMode
                };
                var body = JsonMapper.ToJson(postData);
                // The JSON body is handed to Http separately from the request object. Both
                // branches call AddRequestBody just before queuing their request.
                GameEntry.Http.AddRequestBody(body);
                var request = AddSkillInfoRequest.Create();
                GameEntry.Http.AddWebRequest<AddSkillInfoRequest>(request);
            }
            else
            {//修改对应关联的编程作品信息
                // With a match, the same fields are sent plus the server's infoId, which tells the
                // server which entry to overwrite.
                var postData = new RequestSkillBody
                {
                    snCode = m_SkillInfo.SNCode,
                    blockNumber = m_SkillInfo.BlockNumber,
                    blockJsonFileName = m_SkillInfo.BlockJsonFileName,
                    programSkillLevel = m_SkillInfo.ProgramSkillLevel,
                    specialSkillLevel = m_SkillInfo.SpecialSkillLevel,
                    programName = m_SkillInfo.ProgramName,
                    uploadTime = m_SkillInfo.UploadTime,
                    createTime = m_SkillInfo.CreateTime,
                    machineType = m_SkillInfo.MachineType,
                    blockJsonData = content,
                    skillType = (byte)m_CurrentProgramMode,
                    positionType = m_SkillInfo.LocationMode,
                    infoId = serverProgramInfos[infoIndex].infoId
                };
                var body = JsonMapper.ToJson(postData);
                GameEntry.Http.AddRequestBody(body);
                var request = ModifySkillInfoRequest.Create();
                GameEntry.Http.AddWebRequest<ModifySkillInfoRequest>(request);
            }

            // Shown for either branch, and the matching response handler hides it on failure.
            ShowOrHideRefreshingPanelEvent?.Invoke(true);
        }

        /// <summary>
        /// 处理重命名按钮事件
        /// </summary>
        private void OnRenameButtonClickEvent()
        {
            // Only opens the prompt in rename mode. No data changes until confirm.
            UpdateTipsGroup();
        }

        /// <summary>
        /// 处理拷贝按钮事件
        /// </summary>
        private void OnCopyButtonClickEvent()
        {
            //直接以文件的方式复制作品
            OverWriteSkillInfosByModifyType(1);
            // Copy needs no confirmation: the list and file are updated and saved at once, then
            // the panel hides.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 处理删除按钮事件
        /// </summary>
        private void OnDeleteButtonClickEvent()
        {
            // Opens the prompt in delete mode, which also decides whether the cloud-delete toggle
            // is offered.
            UpdateTipsGroup(false);
        }

        /// <summary>
        /// 处理取消按钮事件
        /// </summary>
        private void OnCancelButtonClickEvent()
        {
            // Kills the empty-name tip tween so its delayed hide cannot act on a later prompt,
            // then restores the main buttons and the title.
            m_TipsTextTween?.Kill();
            m_TipsTextTween = null;
            m_ButtonsGroup.SetActive(true);
            m_TipsGroup.SetActive(false);
            m_SecondaryPanelOpened = false;
            m_TitleText.text = m_CurrentSkillName;  //标题复原作品名称
        }

        /// <summary>
        /// 处理确认按钮事件
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            //重命名输入框激活表示重命名模式,否则为删除模式
            if (m_NewSkillNameInputField.gameObject.activeSelf)
            {//重命名
                // An empty name is rejected. The red tip shows for 2 seconds through a tween and
                // the prompt stays open for another try.
                if (string.IsNullOrEmpty(m_NewSkillNameInputField.text))
                {
                    m_TipsTextTween?.Kill();
                    m_TipsText.gameObject.SetActive(true);
                    m_TipsTextTween = DOTweenUtility.SingleDOTweenTo(2f, () => m_TipsText.gameObject.SetActive(false));
                    return;
                }

                // Rename changes only the local list and file and clears Synchronized. The cloud
                // copy changes only when the user uploads again.
                OverWriteSkillInfosByModifyType(0);
            }
            else
            {//删除
                // The local delete runs first. The cloud request that follows still finds its
                // server entry, because it searches by m_SkillInfo.CreateTime and not by the local
                // list.
                OverWriteSkillInfosByModifyType(2);
                SendDeleteSkillInfoRequest();   //发送删除服务器编程作品信息请求
            }

            // After hiding, the prompt state is reset too, so the title and button groups are back
            // to normal.
            gameObject.SetActive(false);
            //设置确认/取消提示相关显隐等UI属性
            m_ButtonsGroup.SetActive(true);
            m_TipsGroup.SetActive(false);
            m_SecondaryPanelOpened = false;
            m_TitleText.text = m_CurrentSkillName;      //标题复原作品名称
        }

        /// <summary>
        /// 发送删除服务器编程作品信息请求
        /// </summary>
        private void SendDeleteSkillInfoRequest()
        {
            // The toggle is shown only for synchronized works of signed-in, online users with a
            // non-empty server list, and it is cleared each time the prompt opens. Cloud delete is
            // therefore an opt-in for each deletion.
            if (!m_DeleteCloudToggle.isOn)
            {
                return;
            }

            ProgramInfo[] serverProgramInfos = m_ServerProgramInfos;
            //如果服务器内数据为空则无需发送请求
            if (serverProgramInfos == null || serverProgramInfos.Length == 0)
            {
                Debug.Log($"服务器编程作品数据为空,不需要发送删除请求!");
                return;
            }
            //服务器数据内存在删除的目标(判断依据: 创建时间是否相同)
            int infoIndex = Array.FindIndex(serverProgramInfos, s => (s.createTime == m_SkillInfo.CreateTime));
            if (infoIndex < 0)
            {
                Debug.LogError($"服务器编程作品内找不到CreateTime={m_SkillInfo.CreateTime}的数据,不能发送删除请求!");
                return;
            }

            // Delete passes infoId to the request directly and sets no JSON body.
            var request = DeleteSkillInfoRequest.Create(serverProgramInfos[infoIndex].infoId);
            GameEntry.Http.AddWebRequest<DeleteSkillInfoRequest>(request);
            // The overlay stays up until OnDeleteSkillInfoResponse, whose failure branch hides it.
            ShowOrHideRefreshingPanelEvent?.Invoke(true);
        }

        /// <summary>
        /// 重命名编程作品信息(作品文件重命名,更新作品信息)
        /// </summary>
        /// <param name="skillInfos">作品信息列表</param>
        private SkillInfo[] RenameSkillInfo(SkillInfo[] skillInfos)
        {
            // The name and the file change together. Clearing Synchronized brings the upload
            // button back the next time the panel opens.
            skillInfos[m_CurrentSelectSkillIndex].ProgramName = m_NewSkillNameInputField.text;      //更新编程名称
            skillInfos[m_CurrentSelectSkillIndex].Synchronized = false;                             //每次修改默认同步成员为false(未上传)

            UserDetailInfo userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
            string uid = string.IsNullOrEmpty(userDetailInfo.uid) ? "NullValue" : userDetailInfo.uid;   //获取用户SN码,游客模式下为"NullValue"
            // Any mode not listed here falls back to the SingleProgram/ folder.
            string programPath = $"{Application.persistentDataPath}/{uid}/" + m_CurrentProgramMode switch
            {
                SkillForm.SkillFormProgramMode.SingleProgram => "SingleProgram/",
                SkillForm.SkillFormProgramMode.TeamProgram => "TeamProgram/",
                _ => "SingleProgram/"
            };    //获取本地编程作品json文件路径

            //编程作品文件重命名: 编程作品名称-位置模式@随机时间戳.json. 例如: 编程作品-V3@20240509_182130319.json
            //说明: 区分用于存储编程作品json的"-"和用于拼接编程名称和位置模式的"-"
            string oldFileName = skillInfos[m_CurrentSelectSkillIndex].BlockJsonFileName;
            string newFileName;
            char chineseSign = '-';
            char englishSign = '@';
            byte locationMode = skillInfos[m_CurrentSelectSkillIndex].LocationMode;
            // File names follow <name>-<mode>@<stamp>.json. splitNames[1] is the text between the
            // first and second '-', or to the end if there is only one '-'.
            if (oldFileName.Contains(chineseSign))
            {//含有标记分隔符'-'
                string[] splitNames = oldFileName.Split(chineseSign);   //标记分隔编程作品名与当前时间戳,格式: 机械臂作品-V2@20240519_153533613.json    
                newFileName = $"{m_NewSkillNameInputField.text}{chineseSign}{locationMode}{englishSign}{splitNames[1]}";
            }
            else
            {//不含标记
                newFileName = $"{m_NewSkillNameInputField.text}{chineseSign}{locationMode}{englishSign}{oldFileName}";
            }
            // The list entry takes the new name even when the move below is skipped.
            skillInfos[m_CurrentSelectSkillIndex].BlockJsonFileName = newFileName;  //更新编程作品文件名称
            string filePath = programPath + "/" + oldFileName;
            string newFilePath = programPath + "/" + newFileName;
            // If a file with the new name already exists, nothing is moved and the old file stays
            // where it is. This avoids the exception File.Move raises when the destination exists.
            if (File.Exists(newFilePath))
            {
                return skillInfos;
            }

            //检查新旧名称文件: 新文件不存在且旧文件存在时才重命名
            if (File.Exists(filePath))
            {
                // A missing old file is not an error: the list entry is still renamed, just with
                // no file behind it.
                File.Move(filePath, newFilePath);
            }

            return skillInfos;
        }

        /// <summary>
        /// 拷贝编程作品信息(作品文件复制,添加作品信息)
        /// </summary>
        /// <param name="skillInfos">作品信息列表</param>
        private SkillInfo[] CopySkillInfo(SkillInfo[] skillInfos)
        {
            int skillCount = skillInfos.Length + 1;     //复制后的作品数量
            if (m_CurrentSelectSkillIndex >= skillCount)
            {//选中作品索引越界,直接返回原信息列表
                return skillInfos;
            }

            // Works on a List built from the array, so the copy can be inserted without resizing
            // the original. The selected entry is read, changed and inserted at the front.
            List<SkillInfo> newSkillInfos = new(skillInfos);
            string oldName;                                             //编程作品旧名称
            char chineseSign = '-';                                     //编程作品新名称分隔标记-中文
            char englishSign = '@';                                     //编程作品新名称分隔标记-英文
            SkillInfo skillInfo = newSkillInfos[m_CurrentSelectSkillIndex];
            // The copy starts with both skill levels at 0.
            skillInfo.ProgramSkillLevel = 0;                            //默认技能等级0
            skillInfo.SpecialSkillLevel = 0;
            oldName = skillInfo.BlockJsonFileName;                      //被复制作品的文件名

            // The new file name is <ProgramName>-<LocationMode>@<current time as
            // yyyyMMdd_HHmmssfff>.json. If that name is already on disk, the file copy below is
            // skipped.
            skillInfo.BlockJsonFileName = $"{skillInfo.ProgramName}{chineseSign}" +     //编程名称: -
                $"{skillInfo.LocationMode}{englishSign}" +                              //定位方式: @
                $"{DateTime.Now:yyyyMMdd_HHmmssfff}.json";                              //当前时间戳文件名
            // CreateTime becomes the current millisecond time. The descending sort then puts the
            // copy first, and because server entries are matched by createTime, an upload adds it
            // as a new server entry.
            skillInfo.CreateTime = (long)DateTimeUtility.GetMillisecond(DateTime.Now);  //时间戳
            skillInfo.Synchronized = false;                                             //未同步
            // Inserted at index 0, but OverWriteSkillInfosByModifyType re-sorts the array anyway.
            newSkillInfos.Insert(0, skillInfo);      //插入至编程作品首部

            //复制作品文件: UID目录下
            if (!string.IsNullOrEmpty(oldName) && !string.IsNullOrEmpty(skillInfo.BlockJsonFileName))
            {
                UserDetailInfo userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
                string uid = string.IsNullOrEmpty(userDetailInfo.uid) ? "NullValue" : userDetailInfo.uid;   //获取用户SN码,游客模式下为"NullValue"
                string programPath = $"{Application.persistentDataPath}/{uid}/" + m_CurrentProgramMode switch
                {
                    SkillForm.SkillFormProgramMode.SingleProgram => "SingleProgram/",
                    SkillForm.SkillFormProgramMode.TeamProgram => "TeamProgram/",
                    _ => "SingleProgram/"
                };    //获取本地编程作品json文件路径
                string oldFilePath = programPath + "/" + oldName;
                string newFilePath = programPath + "/" + skillInfo.BlockJsonFileName;
                // The file is copied only when the source exists and the target does not.
                // Otherwise the list still gains the entry, just without a file.
                if (File.Exists(oldFilePath) && !File.Exists(newFilePath))
                {
                    File.Copy(oldFilePath, newFilePath);
                }
            }

            return newSkillInfos.ToArray();
        }

        /// <summary>
        /// 删除编程作品信息(删除作品文件,移除作品信息)
        /// </summary>
        /// <param name="skillInfos">作品信息列表</param>
        /// <returns></returns>
        private SkillInfo[] DeleteSkillInfo(SkillInfo[] skillInfos)
        {
            // For an empty array, any non-negative index returns here, so skillCount below is
            // never negative.
            if (m_CurrentSelectSkillIndex >= skillInfos.Length)
            {//选中作品索引越界,直接返回原信息列表
                return skillInfos;
            }

            UserDetailInfo userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
            string uid = string.IsNullOrEmpty(userDetailInfo.uid) ? "NullValue" : userDetailInfo.uid;   //获取用户SN码,游客模式下为"NullValue"
            string blockJsonFileName = skillInfos[m_CurrentSelectSkillIndex].BlockJsonFileName;
            string programPath = $"{Application.persistentDataPath}/{uid}/" + m_CurrentProgramMode switch
            {
                SkillForm.SkillFormProgramMode.SingleProgram => "SingleProgram/",
                SkillForm.SkillFormProgramMode.TeamProgram => "TeamProgram/",
                _ => "SingleProgram/"
            };    //获取本地编程作品json文件路径
            string blockJsonFilePath = programPath + "/" + blockJsonFileName;

            //删除作品文件
            if (File.Exists(blockJsonFilePath))
            {
                // The file is deleted before the list is rebuilt. A missing file is skipped, and
                // the entry is still removed.
                File.Delete(blockJsonFilePath);
            }

            //编程作品数据偏移一位
            int skillCount = skillInfos.Length - 1;
            var newSkillInfos = new List<SkillInfo>(new SkillInfo[skillCount]);
            for (int i = 0; i < skillCount; i++)
            {//索引大于等于选中的索引时取后一位i + 1
                int index = i >= m_CurrentSelectSkillIndex ? i + 1 : i;
                newSkillInfos[i] = skillInfos[index];
            }

            return newSkillInfos.ToArray();
        }

        /// <summary>
        /// 根据修改类型覆盖编程作品信息
        /// </summary>
        /// <param name="modifyType">修改类型 -- 0重命名/1复制/2删除</param>
        private void OverWriteSkillInfosByModifyType(int modifyType)
        {
            SkillInfo[] skillInfos = m_LocalSkillInfos;
            // Each branch returns an array built from the local list. This class only ever passes
            // 0, 1 or 2.
            skillInfos = modifyType switch
            {
                0 => RenameSkillInfo(skillInfos),
                1 => CopySkillInfo(skillInfos),
                2 => DeleteSkillInfo(skillInfos),
                _ => null,
            };

            //编程作品写入本地后按照创建时间倒序排序,由晚到早排序显示
            if (skillInfos.Length >= 2)
            {
                // Sorts descending by CreateTime, so the newest comes first. Example: [100, 300,
                // 200] becomes [300, 200, 100]. Rename and delete keep CreateTime values, so only
                // a copy changes which work is first.
                Array.Sort(skillInfos, (s1, s2) => s2.CreateTime.CompareTo(s1.CreateTime));
            }

            // The sorted array is saved first, and the same array is then sent to the owner for
            // display.
            OverWriteSkillInfos(skillInfos);            //写入本地
            ShowOrHideSkillItemsEvent?.Invoke(skillInfos);//Skillform界面实时显示
        }

        /// <summary>
        /// 写入本地编程作品信息(写入Json文件)
        /// </summary>
        private void OverWriteSkillInfos(SkillInfo[] skillInfos)
        {
            UserDetailInfo userDetailInfo = GameEntry.ExternalData.UserDetailInfo;
            string uid = string.IsNullOrEmpty(userDetailInfo.uid) ? "NullValue" : userDetailInfo.uid;   //获取用户SN码,游客模式下为"NullValue"
            // One list file per mode under the uid folder. Example: TeamProgram mode writes
            // <persistentDataPath>/<uid>/TeamSkillInfos.json.
            string fileName = m_CurrentProgramMode switch
            {
                SkillForm.SkillFormProgramMode.SingleProgram => $"{Application.persistentDataPath}/{uid}/SingleSkillInfos.json",
                SkillForm.SkillFormProgramMode.TeamProgram => $"{Application.persistentDataPath}/{uid}/TeamSkillInfos.json",
                SkillForm.SkillFormProgramMode.DragProgram => $"{Application.persistentDataPath}/{uid}/DragSkillInfos.json",
                _ => $"{Application.persistentDataPath}/{uid}/SingleSkillInfos.json"
            };//获取本地编程作品列表json文件路径    
            // LitJson serializes the whole array, and the file is replaced entirely on each call.
            string jsonArray = JsonMapper.ToJson(skillInfos);

            string folderPath = $"{Application.persistentDataPath}/{uid}/";
            // Creates the uid folder on first save so WriteAllText does not fail on a missing
            // directory.
            if (!Directory.Exists(folderPath))
            {//如果不存在对应的文件夹则创建一个
                Directory.CreateDirectory(folderPath);
            }

            // UTF8Encoding(false) writes the file without a byte-order mark.
            File.WriteAllText(fileName, jsonArray, new UTF8Encoding(false));    //以UTF-8编码格式写入json文件
        }

        /// <summary>
        /// 按修改类型更新"确认/取消"组提示内容
        /// </summary>
        /// <param name="rename">如果为true表示重命名模式,false为删除</param>
        private void UpdateTipsGroup(bool rename = true)
        {
            // Rename and delete share the tips group. The input field visibility set below is what
            // OnConfirmButtonClickEvent later reads to choose between them.
            m_SecondaryPanelOpened = true;                  //设置已打开二级面板为true
            m_ButtonsGroup.SetActive(false);
            m_TipsGroup.SetActive(true);

            m_NewSkillNameInputField.gameObject.SetActive(rename);  //重命名输入框开启与否: true开启false关闭
            // Any pending tip hide is killed before the tip's visibility is set, so an old
            // callback cannot undo it.
            m_TipsTextTween?.Kill();
            m_TipsText.gameObject.SetActive(!rename);               //文本提示开启与否: true关闭false开启

            if (rename)
            {
                m_NewSkillNameInputField.text = null;
                // Focus goes to the emptied input field, and the tip text and title switch to
                // rename wording.
                m_NewSkillNameInputField.ActivateInputField();
                m_TipsText.rectTransform.anchoredPosition = new Vector2(15f, -15f);
                m_TipsText.text = GameEntry.Localization.GetString("30106");//请输入需要修改的编程名称
                m_TipsText.color = Color.red;
                //重命名模式标题设置为"角色编程重命名"
                m_TitleText.text = GameEntry.Localization.GetString("30103");//角色编程重命名
                // The cloud-delete toggle has no role in rename and is hidden.
                m_DeleteCloudToggle.gameObject.SetActive(false);
            }
            else
            {
                m_NewSkillNameInputField.DeactivateInputField();
                m_TipsText.rectTransform.anchoredPosition = new Vector2(0f, 47f);
                m_TipsText.text = GameEntry.Localization.GetString("30108");//确认删除已选择的编程作品？
                m_TipsText.color = new Color(0.2667f, 0.3451f, 0.3922f, 1f);
                m_TitleText.text = GameEntry.Localization.GetString("30105");//角色编程删除
                bool isTouristLogin = string.IsNullOrEmpty(GameEntry.ExternalData.UserDetailInfo.uid);
                bool networkReachable = GameEntry.Http.NetworkReachable;
                bool serverProgramInfoNotEmpty = m_ServerProgramInfos != null && m_ServerProgramInfos.Length != 0;
                // Cloud delete is offered only when the user is signed in and online, the work is
                // marked synchronized and the server list is non-empty. Otherwise only the local
                // copy can be deleted.
                bool synchronized = !isTouristLogin && networkReachable && m_SkillInfo.Synchronized && serverProgramInfoNotEmpty;
                m_DeleteCloudToggle.gameObject.SetActive(synchronized);
                // Reset to off each time the delete prompt opens, so a cloud delete needs a fresh
                // tick.
                m_DeleteCloudToggle.isOn = false;
            }
        }
        #endregion

        #region 内部结构
        /// <summary>
        /// 请求修改角色技能json数据依据
        /// </summary>
        private struct RequestSkillBody
        {
            public string snCode;               //SN码
            public int blockNumber;             //模块数量
            public string blockJsonFileName;    //编程作品json文件名称
            public int programSkillLevel;       //编程技能等级
            public int specialSkillLevel;       //特殊技能等级
            public string programName;          //编程名称
            public long uploadTime;             //上传(绑定)时间
            /// <summary>
            /// The key used to match a local work to its server entry for both modify and delete.
            /// </summary>
            public long createTime;             //创建(安装)时间
            public int machineType;             //机械类型
            public string blockJsonData;        //编程json数据
            /// <summary>
            /// Filled from the current program mode cast to byte.
            /// </summary>
            public int skillType;               //作品类型
            public byte positionType;           //定位模式
            /// <summary>
            /// Stays 0 in add requests and is set from the matched server entry in modify requests.
            /// </summary>
            public int infoId;                  //编程作品信息id
        }
        #endregion
    }
}

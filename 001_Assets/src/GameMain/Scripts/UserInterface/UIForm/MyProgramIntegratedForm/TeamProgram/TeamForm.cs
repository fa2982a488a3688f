/*
 * Drives the formation-programming screen that sits on top of a web-based block editor. Buttons
 * here send requests to the web page, and the page's replies come back as UpdateBlockJsonData and
 * GenerateDanceSteps events that this form handles. Opening the form reads settings to fix the
 * work's name, location mode, block file name and creation time, and these later act as keys for
 * saving and for finding generated dance steps. Saving writes the block JSON to its own file and
 * inserts or replaces a summary record in TeamSkillInfos.json. Returning to the menu goes through
 * the same save round trip, guided by the m_ReturnAndSave and m_ReturnConfirmed flags, and ends by
 * disconnecting each drone in UdpPlaneDict that has a NetDevice.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using GameFramework;
using GameFramework.Event;
using UnityGameFramework.Runtime;
using System.Linq;
using DG.Tweening;
using LitJson;
using MAVLink;

namespace GameMain
{
    /// <summary>
    /// 编队编程窗体
    /// </summary>
    public class TeamForm : CustomForm
    {
        #region 私有字段

        /// <summary>
        /// Passed in as userData on open. Its WebForm is hidden and shown around each dialog or
        /// child form, and its Adapter receives the dance step folder name.
        /// </summary>
        private TeamProgramming m_TeamProgramming = null;
        /// <summary>
        /// True while this form has hidden the web page to open another form, so OnReveal knows to
        /// show the page again when that form goes away.
        /// </summary>
        private bool m_WebFormInvisible = false;
        /// <summary>
        /// Loaded once in OnOpen and then rewritten field by field on each save; this same struct
        /// value is what gets stored in TeamSkillInfos.json.
        /// </summary>
        private SkillInfo m_SkillInfo;
        private string m_UserID;
        /// <summary>
        /// True when the OpenSkillForm setting is on, in which case the record comes from
        /// TempSkillInfo.json. It decides whether a save replaces a matching record or inserts a
        /// new one.
        /// </summary>
        private bool m_IsSkill;
        private string m_SkillInfoPath;
        private string m_BlockJsonFileName;
        /// <summary>
        /// Identity of the work: taken from the loaded record, or the current time in milliseconds
        /// when the record has none. Saves match records by it, and generated dance steps use it as
        /// their folder name.
        /// </summary>
        private ulong m_CreateTime;
        private int m_LocationMode;
        private string m_ProgrammingName = "编队编程自定义名称";
        /// <summary>
        /// Cleared after the first manual save, so a new work is inserted once and later saves
        /// overwrite index 0 instead of adding duplicates.
        /// </summary>
        private bool m_FirstSaveSkillInfos = true;

        [SerializeField] private Button m_ReturnButton = null;
        /// <summary>
        /// Set when the user chose to save on return; once the save reply has been handled,
        /// ManualSaveBlockJsonData sees it and leaves for the menu.
        /// </summary>
        private bool m_ReturnConfirmed = false;
        /// <summary>
        /// Marks the next UpdateBlockJsonData event as the reply to the return button rather than a
        /// manual save; the first event that arrives consumes it.
        /// </summary>
        private bool m_ReturnAndSave = false;

        [SerializeField] private Text m_ProgrammingNameText = null;

        [Header("生成舞步、保存作品")]
        [SerializeField] private Button m_FormationButton = null;
        [SerializeField] private Button m_GenerateButton = null;
        [SerializeField] private Button m_SaveButton = null;
        /// <summary>
        /// Holds the tween whose callback reports a failed save; a successful save kills it so that
        /// report never appears.
        /// </summary>
        private Tween m_SaveTimeoutTween = null;

        [Header("生成舞步弹窗")]
        [SerializeField] private RectTransform m_GenerateDialog = null;
        [SerializeField] private Text m_TipsText = null;
        [SerializeField] private Image m_LoadingProgressImage = null;
        [SerializeField] private Animator m_LoadingProgressImageAnimator = null;
        [SerializeField] private Sprite m_LoadingSprite = null;
        [SerializeField] private Sprite m_SuccessSprite = null;
        [SerializeField] private Sprite m_FailureSprite = null;
        [SerializeField] private Button m_CloseGenerateDialogButton = null;
        [SerializeField] private Button m_ConfirmGenerateDialogButton = null;

        #endregion

        #region 生命周期

        protected override void OnInit(object userData)
        {
            // Listeners are added here, once per form instance, rather than in OnOpen, so
            // reopening the form does not stack duplicate handlers.
            base.OnInit(userData);
            ButtonsAndTogglesAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_TeamProgramming = userData as TeamProgramming;
            // Without a TeamProgramming the form stops here, before subscribing to events or
            // reading any settings.
            if (m_TeamProgramming == null)
            {
                Log.Warning("ProgrammingGame is invalid when open TeamForm.");
                return;
            }

            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Formation);

            // Both subscriptions are undone in OnClose; without that, a closed form would keep
            // reacting to web replies.
            GameEntry.Event.Subscribe(UpdateBlockJsonDataEventArgs.EventId, OnUpdateBlockJsonData);
            GameEntry.Event.Subscribe(GenerateDanceStepsEventArgs.EventId, OnGenerateDanceSteps);

            m_WebFormInvisible = false;
            // The form instance can be reopened, so every flag from a previous session is reset
            // here.
            m_ReturnConfirmed = m_ReturnAndSave = false;
            m_FirstSaveSkillInfos = true;
            m_SaveTimeoutTween = null;

            var returnBtn = m_ReturnButton;
            var formationBtn = m_FormationButton;

            var haveDrone = true;
            returnBtn.interactable = formationBtn.interactable = m_GenerateButton.interactable = m_SaveButton.interactable = haveDrone;

            // 更新作品名称文本
            m_ProgrammingName = GameEntry.Setting.GetString("LabProgramName");
            // Names longer than four characters are cut for display; for example, "ABCDEFG" shows
            // as "ABCD...".
            var name = m_ProgrammingName.Length > 4 ? $"{m_ProgrammingName.Substring(0, 4)}..." : m_ProgrammingName;
            m_ProgrammingNameText.text = name;

            // 生成作品的创建时间
            m_LocationMode = GameEntry.Setting.GetInt("ProgramLocationMode", 2);
            // Built from the name, the location mode and a millisecond timestamp. It is only used
            // if the loaded record has no file name yet (see OverWriteSkillInfosFile).
            m_BlockJsonFileName = $"{m_ProgrammingName}-{m_LocationMode}@{DateTime.Now:yyyyMMdd_HHmmssfff}.json";
            m_IsSkill = GameEntry.Setting.GetBool("OpenSkillForm");
            m_UserID = GameEntry.Setting.GetString("UserId", "NullValue");
            var tempSkillFilePath = $"{Application.persistentDataPath}/{m_UserID}/TempSkillInfo.json";
            // A null path makes GetSkillInfo skip the file and build a fresh record.
            m_SkillInfoPath = m_IsSkill ? tempSkillFilePath : null;
            m_SkillInfo = GetSkillInfo(m_SkillInfoPath);
            // GetSkillInfo gives a fresh record CreateTime 0, so a new work takes the current time
            // here.
            m_CreateTime = m_SkillInfo.CreateTime == 0 ? (ulong)DateTimeUtility.GetMillisecond(DateTime.Now) : (ulong)m_SkillInfo.CreateTime;

            // 关闭生成舞步弹窗
            UpdateGenerateDialog(false, 0);

            // 记载当前作品保存模式的舞步信息集合
            var locationMode = (LocationMode)(byte)m_LocationMode;
            // Loads the program-mode dance step list for this location mode; the simulation button
            // later searches it by m_CreateTime.
            GameEntry.ExternalData.LoadDanceStepInfos(StoreMode.Program, locationMode);

            // 切换主页为白天
            var skyboxComponent = FindObjectOfType<SkyboxComponent>();
            if (skyboxComponent)
            {
                skyboxComponent.SwitchToDayOrNight(false);
            }
        }

        protected override void OnCover()
        {
            base.OnCover();
            FadeOutAlpha(0.3f);
        }

        protected override void OnReveal()
        {
            base.OnReveal();
            FadeInAlpha(0.3f);
            // Only restores the web page if this form was the one that hid it.
            if (m_WebFormInvisible)
            {
                Debug.Log("界面遮挡恢复,显示网页界面!");
                m_TeamProgramming.WebForm.DisableOrEnableWebForm(false, false);
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            GameEntry.Event.Unsubscribe(UpdateBlockJsonDataEventArgs.EventId, OnUpdateBlockJsonData);
            GameEntry.Event.Unsubscribe(GenerateDanceStepsEventArgs.EventId, OnGenerateDanceSteps);
            GameEntry.DroneMgr.RefreshCurrentAppMode(AppMode.Other);
            // Killing the pending timeout stops its callback from touching this form's buttons or
            // flags after close.
            m_SaveTimeoutTween?.Kill();
            m_SaveTimeoutTween = null;
            m_FirstSaveSkillInfos = true;
            m_SkillInfo = default;
            m_SkillInfoPath = m_UserID = null;
            m_TeamProgramming = null;
        }

        #endregion
        #region 事件处理

        /// <summary>
        /// Every block JSON reply from the web page lands here; the m_ReturnAndSave flag tells a
        /// return-button reply apart from a save-button reply.
        /// </summary>
        private void OnUpdateBlockJsonData(object sender, GameEventArgs e)
        {
            var ne = e as UpdateBlockJsonDataEventArgs;
            if (m_ReturnAndSave)
            {
                // 点击返回按钮时用户不知道是否编辑过作品, 网页界面会监听Json数据更改事件, 并重新请求Json数据
                // 每次返回保存时都有一次Json数据传递周期, 在这段时间内①正常保存数据②提示用户是否还需要保存数据
                // 编程界面做判断, 如果保存过则不做请求, 如果没有则让网页界面请求最新的数据
                m_ReturnAndSave = false;
                RequireSaveBlockJsonData(ne);
            }
            else
            {
                // 手动保存
                ManualSaveBlockJsonData(ne);
            }
        }

        private void RequireSaveBlockJsonData(UpdateBlockJsonDataEventArgs ne)
        {
            if (ne.Modified)
            {
                // Cleared first, so that closing the dialog without choosing does not let a later
                // manual save navigate away.
                m_ReturnConfirmed = false;
                m_TeamProgramming.WebForm.DisableOrEnableWebForm(true, false);
                GameEntry.UI.OpenDialog(new DialogParams()
                {
                    Mode = 3,
                    Title = null,
                    Message = GameEntry.Localization.GetString("90044"),
                    ConfirmText = GameEntry.Localization.GetString("30222"),
                    OnClickConfirm = (userData) =>
                    {
                        m_ReturnConfirmed = true;
                        m_TeamProgramming.WebForm.DisableOrEnableWebForm(false, false);
                        // Confirming runs the normal save path. Its reply reaches
                        // ManualSaveBlockJsonData, which then goes to the menu because
                        // m_ReturnConfirmed is now true.
                        OnSaveButtonClickEvent();
                    },
                    CancelText = GameEntry.Localization.GetString("90045"),
                    OnClickCancel = (userData) =>
                    {
                        // Discarding the changes leaves at once without writing anything.
                        DisconnectAllDevicesWhenClickReturnButton();
                        if (GameEntry.Procedure.CurrentProcedure is ProcedureMain procedureMain)
                        {
                            procedureMain.GotoMenu();
                        }
                    },
                    OnClickClose = (userData) =>
                    {
                        m_TeamProgramming.WebForm.DisableOrEnableWebForm(false, false);
                    }
                });
            }
            else
            {
                // An unmodified work needs no prompt, so the form leaves directly.
                if (GameEntry.Procedure.CurrentProcedure is ProcedureMain procedureMain)
                {
                    DisconnectAllDevicesWhenClickReturnButton();
                    procedureMain.GotoMenu();
                }
            }
        }

        private void ManualSaveBlockJsonData(UpdateBlockJsonDataEventArgs ne)
        {
            // The files are written before m_FirstSaveSkillInfos is cleared, so the first save of
            // a new work still takes the insert branch.
            OverWriteSkillInfosFile(ne.BlockJsonData);

            m_FirstSaveSkillInfos = false;

            var startSeconds = DateTime.Now;

            // Kills the failure timeout started by OnSaveButtonClickEvent, since the data has
            // arrived.
            m_SaveTimeoutTween?.Kill();
            m_SaveTimeoutTween = null;

            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("30229"),
            () => (DateTime.Now - startSeconds).TotalSeconds >= 2.5);
            // The callback enables the buttons that the save button disabled and, on a confirmed
            // return, disconnects the drones and leaves for the menu.
            DOTweenUtility.SingleDOTweenTo(2, () =>
            {
                var returnBtn = m_ReturnButton;
                var formationBtn = m_FormationButton;

                var hasLink = true;
                returnBtn.interactable = formationBtn.interactable = m_GenerateButton.interactable = m_SaveButton.interactable = hasLink;

                // 如果是返回保存则跳转到菜单界面
                if (m_ReturnConfirmed)
                {
                    DisconnectAllDevicesWhenClickReturnButton();
                    if (GameEntry.Procedure.CurrentProcedure is ProcedureMain procedureMain)
                    {
                        procedureMain.GotoMenu();
                    }
                }

                // Reset on both branches, so only one save per return confirmation navigates away.
                m_ReturnConfirmed = false;
            });
        }

        private void DisconnectAllDevicesWhenClickReturnButton()
        {
            // Looping over a ToArray snapshot instead of the dictionary itself keeps the loop
            // valid even if Disconnect changes UdpPlaneDict.
            var devices = GameEntry.DroneMgr.UdpPlaneDict.Values.ToArray();
            for (int i = devices.Length - 1; i >= 0; i--)
            {
                var plane = devices[i];
                if (plane?.NetDevice != null)
                {
                    // 发送指令要求二维码无人机从空中协同无人机中退出
                    mavlink_plane_command_t command = CommunicationMgr.MavLink.Plane_Cmd_SWITCH_QR(false, plane.PlaneID);
                    // The command is sent before Disconnect, while the link to that plane still
                    // exists.
                    plane.TCP_SendML(command);
                    GameEntry.DroneMgr.Disconnect(plane.NetDevice);
                }
            }
        }

        private void OnGenerateDanceSteps(object sender, GameEventArgs e)
        {
            var ne = e as GenerateDanceStepsEventArgs;
            // Maps the result onto the dialog states: 1 for success, 2 for failure with the page's
            // tips text.
            var generateStatus = ne.GenerateSuccess ? (byte)1 : (byte)2;
            UpdateGenerateDialog(true, generateStatus, ne.FailureTips);
        }

        #endregion

        #region OnClick方法

        private void ButtonsAndTogglesAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_FormationButton.onClick.AddListener(OnFormationButtonClickEvent);
            m_GenerateButton.onClick.AddListener(OnGenerateButtonClickEvent);
            m_SaveButton.onClick.AddListener(OnSaveButtonClickEvent);
            m_CloseGenerateDialogButton.onClick.AddListener(OnCloseGenerateDialogButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            // While a pilot is in flight, return only shows a tip, and the lambda becomes true 2.5
            // seconds after startSeconds.
            if (GameEntry.DroneMgr.PilotInFlight())
            {
                var startSeconds = DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("90025"),
                () => (DateTime.Now - startSeconds).TotalSeconds >= 2.5);
            }
            else
            {
                // The page's reply raises UpdateBlockJsonData, and setting both flags routes that
                // reply to RequireSaveBlockJsonData.
                ProgrammingUtility.SendWebMessage(new FunctionReturnData { FuncType = FunctionCode.HideDataToWeb, FuncReturnValue = "1" });
                m_ReturnConfirmed = m_ReturnAndSave = true;
            }
        }

        private void OnFormationButtonClickEvent()
        {
            m_WebFormInvisible = true;
            m_TeamProgramming.WebForm.DisableOrEnableWebForm(true, false);
            ProcedureMain procedureMain = GameEntry.Procedure.CurrentProcedure as ProcedureMain;
            // Clears the procedure's dance step selection and switches it to Universal store mode
            // before FormationForm opens.
            procedureMain.DanceStepInfo = default;
            procedureMain.DanceStepFolderPath = null;
            procedureMain.StoreMode = StoreMode.Universal;
            GameEntry.UI.OpenUIForm(UIFormId.FormationForm);
        }

        private void OnGenerateButtonClickEvent()
        {
            m_WebFormInvisible = true;
            m_TeamProgramming.WebForm.DisableOrEnableWebForm(true, false);
            (m_TeamProgramming.Adapter as TeamGameProgrammingAdapter).SetDanceStepFolderName(m_CreateTime);
            UpdateGenerateDialog(true, 0);
            // The result comes back as a GenerateDanceSteps event, handled by
            // OnGenerateDanceSteps.
            ProgrammingUtility.SendWebMessage(new FunctionReturnData { FuncType = FunctionCode.RequestBlockJson });
        }

        private void OnSaveButtonClickEvent()
        {
            // The reply arrives as UpdateBlockJsonData while m_ReturnAndSave is false, so it goes
            // to ManualSaveBlockJsonData.
            ProgrammingUtility.SendWebMessage(new FunctionReturnData { FuncType = FunctionCode.HideDataToWeb, FuncReturnValue = "0" });

            var startSeconds = DateTime.Now;
            GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("30228"),
            () => (DateTime.Now - startSeconds).TotalSeconds >= 2.5);

            var returnBtn = m_ReturnButton;
            var formationBtn = m_FormationButton;
            // The buttons stay disabled until either the save callback or the timeout callback
            // enables them again.
            returnBtn.interactable = formationBtn.interactable = m_GenerateButton.interactable = m_SaveButton.interactable = false;

            // Any earlier timeout is killed first, so only one can be pending at a time.
            m_SaveTimeoutTween?.Kill();
            m_SaveTimeoutTween = DOTweenUtility.SingleDOTweenTo(3, () =>
            {
                var failedTime = DateTime.Now;
                GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("30237"),
                () => (DateTime.Now - failedTime).TotalSeconds >= 2.5);

                var timeoutReturnBtn = m_ReturnButton;
                var timeoutFormationBtn = m_FormationButton;
                var hasLink = true;
                timeoutReturnBtn.interactable = timeoutFormationBtn.interactable = m_GenerateButton.interactable = m_SaveButton.interactable = hasLink;
                // A failed save also cancels a pending return, so the user stays on this screen.
                m_ReturnConfirmed = false;
            });
        }

        private void OnCloseGenerateDialogButtonClickEvent()
        {
            // Closing the dialog puts the web page back, because no other form is covering it now.
            m_WebFormInvisible = false;
            m_TeamProgramming.WebForm.DisableOrEnableWebForm(false, false);
            UpdateGenerateDialog(false, 0);
        }

        private void OnGenerateDialogSimulationButtonClickEvent()
        {
            m_WebFormInvisible = true;
            m_TeamProgramming.WebForm.DisableOrEnableWebForm(true, false);

            string danceStepFolder = $"{Application.persistentDataPath}/{m_UserID}/ScratchDanceSteps/";
            string danceStepFolderPath = $"{danceStepFolder}/{m_CreateTime}/";
            // Array.Find returns a default DanceStepInfo when no entry's fileFullPath equals the
            // creation time text.
            var danceStepInfo = Array.Find(GameEntry.ExternalData.FullDanceStepInfos, info => info.fileFullPath == $"{m_CreateTime}");
            ProcedureMain procedureMain = GameEntry.Procedure.CurrentProcedure as ProcedureMain;
            procedureMain.DanceStepInfo = danceStepInfo;
            procedureMain.DanceStepFolderPath = danceStepFolderPath;
            procedureMain.StoreMode = StoreMode.Program;
            // The chosen info, folder and Program store mode travel to PlaySimulationForm through
            // the procedure object.
            GameEntry.UI.OpenUIForm(UIFormId.PlaySimulationForm, procedureMain);

            UpdateGenerateDialog(false, 0);
        }

        #endregion
        #region 工具方法

        private SkillInfo GetSkillInfo(string filePath)
        {
            var skillInfo = default(SkillInfo);
            // A null path (not editing an existing work) or a missing file both fall through to a
            // fresh record.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                // 从文件读取指定数据
                skillInfo = JsonMapper.ToObject<SkillInfo>(File.ReadAllText(filePath, Encoding.UTF8));
            }
            else
            {
                // 构建默认的实体对象
                var programNameKey = m_ProgrammingName;
                // 编程作品名最大长度
                var maxProNameLen = 12;
                var isProNameLenBeyondMaxLen = m_ProgrammingName.Length > maxProNameLen;
                var proNameEnd = isProNameLenBeyondMaxLen ? null : "";
                // Names over 12 characters keep only their first 12, because interpolating the
                // null proNameEnd adds nothing; for example, a 15-character name is stored as its
                // first 12.
                var programName = isProNameLenBeyondMaxLen ? $"{m_ProgrammingName.Substring(0, maxProNameLen)}{proNameEnd}" : programNameKey;
                // This zero is what later makes OnOpen use the current time as CreateTime.
                var time = (long)0;
                var userId = (long)0;
                skillInfo = new SkillInfo(null, 0, null, 0, 0, programName, time, userId, 1, false, (byte)m_LocationMode);
            }
            return skillInfo;
        }

        /// <summary>
        /// Saves one version of the work. The block JSON goes to its own file under TeamProgram,
        /// and a summary record without the block JSON is inserted or replaced in
        /// TeamSkillInfos.json.
        /// </summary>
        private void OverWriteSkillInfosFile(string blockJsonData)
        {
            // 修改实体类数据
            m_SkillInfo.SNCode = null;          // 序列号
            m_SkillInfo.BlockNumber = 0;        // 积木数量
            m_SkillInfo.UploadTime = 1672531200000;
            m_SkillInfo.CreateTime = (long)m_CreateTime;    // 积木编号
            m_SkillInfo.ProgramSkillLevel = 0;  // 积木分数
            m_SkillInfo.SpecialSkillLevel = 0;  // 特色算力值
            m_SkillInfo.MachineType = 1;        // 编程机型
            m_SkillInfo.BlockJsonData = null;   // 实体类数据中不再记录积木Json数据
            m_SkillInfo.Synchronized = false;   // 是否已同步至网页界面
            m_SkillInfo.LocationMode = (byte)m_LocationMode;   // 机型参数

            // 保存作品数据
            var saveFolderPath = $"{Application.persistentDataPath}/{m_UserID}/TeamProgram/";
            if (!Directory.Exists(saveFolderPath))
            {
                Directory.CreateDirectory(saveFolderPath);
            }
            // The first save stores the generated file name in the record. Every later save, and
            // any reopened work that already has a name, reuses it, so the same file is
            // overwritten.
            if (string.IsNullOrEmpty(m_SkillInfo.BlockJsonFileName))
            {
                m_SkillInfo.BlockJsonFileName = m_BlockJsonFileName;
            }
            else
            {
                m_BlockJsonFileName = m_SkillInfo.BlockJsonFileName;
            }
            // UTF8Encoding(false) writes the file without a byte order mark.
            File.WriteAllText($"{saveFolderPath}/{m_BlockJsonFileName}", blockJsonData, new UTF8Encoding(false));

            // 修改我的作品Json数据
            var newSkillInfo = m_SkillInfo;
            var skillInfosFilePath = $"{Application.persistentDataPath}/{m_UserID}/TeamSkillInfos.json";
            SkillInfo[] saveSkillInfos;
            if (File.Exists(skillInfosFilePath))
            {
                // 如果JSON文件存在则修改相同作品数据
                saveSkillInfos = JsonMapper.ToObject<SkillInfo[]>(File.ReadAllText(skillInfosFilePath, Encoding.UTF8));

                // A file holding null or an empty array is treated like a missing one.
                if (saveSkillInfos == null || saveSkillInfos.Length == 0)
                {
                    newSkillInfo = m_SkillInfo;
                    saveSkillInfos = new SkillInfo[1] { newSkillInfo };
                }
                else
                {
                    var oldSkillInfos = saveSkillInfos;
                    var length = oldSkillInfos.Length;
                    if (m_IsSkill)
                    {
                        // In edit mode the record is matched by CreateTime. If none matches, the
                        // error is logged and the list read from disk is written back unchanged.
                        var index = Array.FindIndex(oldSkillInfos, skill => skill.CreateTime == newSkillInfo.CreateTime);
                        if (index >= 0)
                        {
                            oldSkillInfos[index] = newSkillInfo;
                            // Sorts newest CreateTime first; for example, 5, 9, 7 becomes 9, 7, 5.
                            Array.Sort(oldSkillInfos, (s1, s2) => s2.CreateTime.CompareTo(s1.CreateTime));
                            saveSkillInfos = oldSkillInfos;
                            Debug.Log($"修改我的作品积木Json数据成功! {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                        }
                        else
                        {
                            Debug.LogError($"找不到相同数据, 修改我的作品积木Json数据失败! {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                        }
                    }
                    else
                    {
                        // Example: with 3 stored works, the first save writes 4 records with this
                        // one at index 0, and later saves in the same session keep 4 and replace
                        // index 0.
                        if (m_FirstSaveSkillInfos)
                        {
                            newSkillInfo = m_SkillInfo;
                            var newSkillInfos = new SkillInfo[length + 1];
                            newSkillInfos[0] = newSkillInfo;
                            Array.Copy(oldSkillInfos, 0, newSkillInfos, 1, length);
                            saveSkillInfos = newSkillInfos;
                            Debug.Log($"添加编队编程积木Json数据! {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                        }
                        else
                        {
                            // Relies on this work still being first in the file since its insert.
                            saveSkillInfos[0] = newSkillInfo;
                            Debug.Log($"修改编队编程积木Json数据! {DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                        }
                    }

                }
            }
            else
            {
                newSkillInfo = m_SkillInfo;
                saveSkillInfos = new SkillInfo[1] { newSkillInfo };
            }
            // The whole array is serialized and the file is rewritten in full.
            var json = JsonMapper.ToJson(saveSkillInfos);
            File.WriteAllText(skillInfosFilePath, json, new UTF8Encoding(false));
        }

        /// <summary>
        /// Shows or hides the generate dialog and sets it up for status 0 (loading), 1 (success) or
        /// 2 (failure). With active true and any other status, the dialog appears with whatever
        /// content it last had.
        /// </summary>
        private void UpdateGenerateDialog(bool active, byte generateStatus, string failureTips = null)
        {
            m_GenerateDialog.gameObject.SetActive(active);
            if (!active)
            {
                return;
            }

            if (generateStatus == 0)
            {
                m_TipsText.text = GameEntry.Localization.GetString("30243");
                m_LoadingProgressImage.rectTransform.rotation = Quaternion.identity;
                m_LoadingProgressImage.overrideSprite = m_LoadingSprite;
                m_LoadingProgressImageAnimator.enabled = true;
                m_LoadingProgressImage.color = Color.black;
                (m_CloseGenerateDialogButton.transform as RectTransform).anchoredPosition = new Vector2(360, 120);
                m_CloseGenerateDialogButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("90001");
                m_ConfirmGenerateDialogButton.gameObject.SetActive(false);
                (m_ConfirmGenerateDialogButton.transform as RectTransform).anchoredPosition = new Vector2(-235, 120);
                // Listeners are removed before any new one is added, so showing the dialog again
                // never stacks handlers on the confirm button.
                m_ConfirmGenerateDialogButton.onClick.RemoveAllListeners();
            }
            else if (generateStatus == 1)
            {
                m_TipsText.text = GameEntry.Localization.GetString("30244");
                m_LoadingProgressImage.rectTransform.rotation = Quaternion.identity;
                m_LoadingProgressImage.overrideSprite = m_SuccessSprite;
                m_LoadingProgressImageAnimator.enabled = false;
                m_LoadingProgressImage.color = Color.white;
                (m_CloseGenerateDialogButton.transform as RectTransform).anchoredPosition = new Vector2(235, 120);
                m_CloseGenerateDialogButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("90003");
                m_ConfirmGenerateDialogButton.gameObject.SetActive(true);
                (m_ConfirmGenerateDialogButton.transform as RectTransform).anchoredPosition = new Vector2(-235, 120);
                m_ConfirmGenerateDialogButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30238");
                m_ConfirmGenerateDialogButton.onClick.RemoveAllListeners();
                // On success, confirm opens the simulation of the generated dance steps.
                m_ConfirmGenerateDialogButton.onClick.AddListener(OnGenerateDialogSimulationButtonClickEvent);
            }
            else if (generateStatus == 2)
            {
                m_TipsText.text = failureTips;
                m_LoadingProgressImage.rectTransform.rotation = Quaternion.identity;
                m_LoadingProgressImage.overrideSprite = m_FailureSprite;
                m_LoadingProgressImageAnimator.enabled = false;
                m_LoadingProgressImage.color = Color.white;
                (m_CloseGenerateDialogButton.transform as RectTransform).anchoredPosition = new Vector2(235, 120);
                m_CloseGenerateDialogButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("90003");
                m_ConfirmGenerateDialogButton.gameObject.SetActive(true);
                (m_ConfirmGenerateDialogButton.transform as RectTransform).anchoredPosition = new Vector2(-235, 120);
                m_ConfirmGenerateDialogButton.GetComponentInChildren<Text>().text = GameEntry.Localization.GetString("30246");
                m_ConfirmGenerateDialogButton.onClick.RemoveAllListeners();
                // On failure, confirm runs generation again, which brings the dialog back to the
                // loading state.
                m_ConfirmGenerateDialogButton.onClick.AddListener(OnGenerateButtonClickEvent);
            }
        }

        #endregion
    }
}

/*
 * Shows one saved program record as a list entry and turns its clicks into settings, file writes
 * and events. Initialize binds the record and its list position, and OnUpdate restyles the icons,
 * toggle and buttons from the form's current state. In Normal mode a click saves the record to
 * TempSkillInfo.json in the user's folder, stores the program name and location mode in settings,
 * and asks the current menu procedure to open the matching program view. In SelectSkill mode a
 * click writes the chosen skill levels into the local record array and saves that array to a
 * per-mode JSON file. Initialize must run before OnUpdate or any click, since both read
 * m_SkillInfo.
 */
using GameFramework.Resource;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class SkillItem : MonoBehaviour
    {
        /// <summary>
        /// ignoreFade and duration go to whoever closes the form; this item always passes true and
        /// keeps the default duration.
        /// </summary>
        public delegate void CloseSkillFormDelegate(bool ignoreFade, float duration = 0.3f);
        /// <summary>
        /// The settings button always raises this with activeModifyPanel set to true, passing the
        /// stored index and record.
        /// </summary>
        public delegate void OpenModifyPanelDelegate(int modifySkillIndex, bool activeModifyPanel, SkillInfo skillInfo);
        public delegate void SkillToggleClickDelegate(bool isOn, SkillInfo skillInfo);

        public event CloseSkillFormDelegate CloseSkillFormEvent;
        public event SkillToggleClickDelegate SkillToggleClickEvent;
        public event OpenModifyPanelDelegate OpenModifyPanelEvent;

        [SerializeField] private Button m_SkillButton;
        [SerializeField] private Text m_ProgramNameText;
        [Header("同步状态")][SerializeField] private Image m_SyncIcon;
        [Header("定位模式")][SerializeField] private Image m_LocationModeIcon;
        [Header("作品选中按钮")][SerializeField] private Toggle m_Toggle;
        [SerializeField][Tooltip("作品技能图标")] private Image m_SkillIcon;
        [SerializeField][Tooltip("机器类型图标")] private Image m_MachineIcon;
        [Header("更多功能")][SerializeField] private Button m_SettingButton;

        private SkillInfo m_SkillInfo;
        /// <summary>
        /// This is the caller's array as passed to OnUpdate, not a copy, so OverWriteSkillInfos
        /// changes its elements in place before saving them. It is only set by OnUpdate, so a
        /// SelectSkill click needs OnUpdate to have run first.
        /// </summary>
        private SkillInfo[] m_LocalSkillInfos;
        private SkillForm.SkillFormProgramMode m_ProgramMode = SkillForm.SkillFormProgramMode.SingleProgram;
        private SkillForm.SkillFormMode m_SkillFormMode;
        private ProgramOrSpecialSkillInfo m_ProgramOrSpecialSkillInfo;
        /// <summary>
        /// Position of this record in the list, used to index m_LocalSkillInfos when overwriting
        /// and reported to the modify panel.
        /// </summary>
        private int m_SkillIndex;

        /// <summary>
        /// Listeners are added once here, and Shutdown does not remove them.
        /// </summary>
        private void Awake()
        {
            m_SkillButton.onClick.AddListener(OnSkillButtonClickEvent);
            m_Toggle.onValueChanged.AddListener(OnToggleValueChanged);
            m_SettingButton.onClick.AddListener(OnSettingButtonClickEvent);
        }

        public void Initialize(SkillInfo skillInfo, int index)
        {
            m_SkillInfo = skillInfo;
            m_SkillIndex = index;
            // A zero time or the fixed value 1672531200000 counts as unset and gives null, which
            // concatenates as empty and leaves a blank sized line.
            string uploadTime = (skillInfo.UploadTime == 0 || skillInfo.UploadTime == 1672531200000) ? null :
                 DateTimeUtility.FormatDateTime((ulong)skillInfo.UploadTime);
            string createTime = (skillInfo.CreateTime == 0 || skillInfo.CreateTime == 1672531200000) ? null :
                DateTimeUtility.FormatDateTime((ulong)skillInfo.CreateTime);
            m_ProgramNameText.text = skillInfo.ProgramName + "\n<size=18>" + uploadTime + "</size>" + "\n<size=20>" + createTime + "</size>";
        }

        public void OnUpdate(SkillInfo[] localSkillInfos, SkillForm.SkillFormProgramMode programMode, SkillForm.SkillFileStatus fileStatus,
            SkillForm.SkillFormMode skillFormMode, ProgramOrSpecialSkillInfo programOrSpecialSkillInfo,
            Sprite syncSprite, Sprite unSyncSprite, Sprite transparentSprite, Sprite uwbModeSprite, Sprite qrModeSprite,
            Sprite[] skillSprites, Sprite carSprite, Sprite droneSprite,
            Dictionary<string, SkillInfo> toggleDict)
        {
            m_LocalSkillInfos = localSkillInfos;
            m_ProgramMode = programMode;
            m_SkillFormMode = skillFormMode;
            m_ProgramOrSpecialSkillInfo = programOrSpecialSkillInfo;
            // The program level takes precedence and the special level is used only when it is 0.
            // For example, program 0 and special 3 select skillSprites[3], so skillSprites needs
            // an entry for every level value.
            int skillLevel = (int)m_SkillInfo.ProgramSkillLevel;
            skillLevel = (skillLevel == 0) ? m_SkillInfo.SpecialSkillLevel : skillLevel;
            // With no user id, the sync icon is scaled to zero and the location icon moves from x
            // 110 to x 65 to take its place.
            bool isUserNull = string.IsNullOrEmpty(GameEntry.ExternalData.UserDetailInfo.uid);
            m_SyncIcon.transform.localScale = isUserNull ? Vector3.zero : Vector3.one;
            m_SyncIcon.overrideSprite = m_SkillInfo.Synchronized ? syncSprite : unSyncSprite;
            RectTransform locationRect = m_LocationModeIcon.transform as RectTransform;
            // The location icon is hidden in single-program mode, and a LocationMode other than 1
            // or 2 shows the transparent sprite.
            locationRect.localScale = (programMode == SkillForm.SkillFormProgramMode.SingleProgram) ? Vector3.zero : Vector3.one;
            locationRect.anchoredPosition = isUserNull ? new Vector3(65f, -59f) : new Vector3(110f, -59f);
            m_LocationModeIcon.overrideSprite = m_SkillInfo.LocationMode switch
            {
                0 => transparentSprite,
                1 => uwbModeSprite,
                2 => qrModeSprite,
                _ => transparentSprite
            };
            m_SkillIcon.overrideSprite = skillSprites[skillLevel];
            MachineType machineType = (MachineType)m_SkillInfo.MachineType;
            // Any machine type other than Car shows the drone sprite.
            m_MachineIcon.overrideSprite = (machineType == MachineType.Car) ? carSprite : droneSprite;
            bool isExporting = fileStatus == SkillForm.SkillFileStatus.Exporting;
            // The toggle is visible only while exporting. Assigning isOn to a different value
            // fires onValueChanged, and that raises SkillToggleClickEvent.
            m_Toggle.transform.localScale = (isExporting) ? Vector3.one : Vector3.zero;
            bool isOn = (toggleDict.Count > 0 && toggleDict.ContainsKey(m_SkillInfo.BlockJsonFileName)) ? true : false;
            m_Toggle.isOn = isOn;
            bool skillButtonEnable = fileStatus == SkillForm.SkillFileStatus.None;
            // Clicks are blocked through the raycast target whenever a file operation is in
            // progress. The settings button also requires Normal mode.
            m_SkillButton.image.raycastTarget = skillButtonEnable;
            bool settingButtonEnable = skillFormMode == SkillForm.SkillFormMode.Normal && skillButtonEnable;
            m_SettingButton.transform.localScale = settingButtonEnable ? Vector3.one : Vector3.zero;
        }

        public void Shutdown()
        {
            // Only the record and index are reset. Events, the cached array and the mode fields
            // keep their values.
            m_SkillInfo = new SkillInfo();
            m_SkillIndex = 0;
        }

        private void OnSkillButtonClickEvent()
        {
            switch (m_SkillFormMode)
            {
                case SkillForm.SkillFormMode.Normal:
                    GameEntry.Setting.SetString("LabProgramName", m_SkillInfo.ProgramName);
                    OverWriteSkillInfo();
                    ProcedureMenu procedureMenu = GameEntry.Procedure.CurrentProcedure as ProcedureMenu;
                    // Team and drag modes keep the record's own location mode, while
                    // single-program mode and any other value store 0.
                    switch (m_ProgramMode)
                    {
                        case SkillForm.SkillFormProgramMode.TeamProgram:
                            GameEntry.Setting.SetInt("ProgramLocationMode", m_SkillInfo.LocationMode);
                            procedureMenu.OnTeamProgramButtonClickEvent(false, true);
                            break;
                        case SkillForm.SkillFormProgramMode.DragProgram:
                            GameEntry.Setting.SetInt("ProgramLocationMode", m_SkillInfo.LocationMode);
                            procedureMenu.OnSingleProgramButtonClickEvent(false, true);
                            break;
                        case SkillForm.SkillFormProgramMode.SingleProgram:
                        default:
                            GameEntry.Setting.SetInt("ProgramLocationMode", 0);
                            procedureMenu.OnSingleProgramButtonClickEvent(false, true);
                            break;
                    }
                    CloseSkillFormEvent?.Invoke(true);
                    break;
                case SkillForm.SkillFormMode.SelectSkill:
                    // The chosen skill's sprite is shown at once, before the array is rewritten
                    // and the form closes.
                    m_SkillIcon.overrideSprite = m_ProgramOrSpecialSkillInfo.Sprite;
                    OverWriteSkillInfos();
                    CloseSkillFormEvent?.Invoke(true);
                    break;
            }
        }

        private void OnToggleValueChanged(bool isOn)
        {
            SkillToggleClickEvent?.Invoke(isOn, m_SkillInfo);
        }

        private void OnSettingButtonClickEvent()
        {
            OpenModifyPanelEvent?.Invoke(m_SkillIndex, true, m_SkillInfo);
        }

        //将选择的技能覆盖回本地技能信息中
        private void OverWriteSkillInfos()
        {
            SkillInfo[] skillInfos = m_LocalSkillInfos;
            // This is null when no plane is linked, and then SNCode is cleared.
            var selectedPlaneSn = GameEntry.DroneMgr.LinkedPlane?.SN;
            var programSkillLevel = m_ProgramOrSpecialSkillInfo.ProgramSkillLevel;
            var specialSkillLevel = m_ProgramOrSpecialSkillInfo.SpecialSkillLevel;
            // 确保在赋值前不会产生重复的技能等级
            ResetSameSkillLevel(ref skillInfos, programSkillLevel, specialSkillLevel);

            // The target entry takes the chosen levels and the linked plane's serial, and
            // MachineType is always set to 1.
            skillInfos[m_SkillIndex].SNCode = selectedPlaneSn;
            skillInfos[m_SkillIndex].ProgramSkillLevel = (byte)programSkillLevel;
            skillInfos[m_SkillIndex].SpecialSkillLevel = (byte)specialSkillLevel;
            skillInfos[m_SkillIndex].MachineType = 1;

            // When no user id is stored, files go under a folder named NullValue.
            string userId = GameEntry.Setting.GetString("UserId", "NullValue");

            // Select file path based on program mode
            string filePath = m_ProgramMode switch
            {
                SkillForm.SkillFormProgramMode.SingleProgram =>
                    $"{Application.persistentDataPath}/{userId}/SingleSkillInfos.json",
                SkillForm.SkillFormProgramMode.TeamProgram =>
                    $"{Application.persistentDataPath}/{userId}/TeamSkillInfos.json",
                SkillForm.SkillFormProgramMode.DragProgram =>
                    $"{Application.persistentDataPath}/{userId}/DragSkillInfos.json",
                _ =>
                    $"{Application.persistentDataPath}/{userId}/SingleSkillInfos.json"
            };

            // Serialize and save the skillInfos
            string jsonOfSkill = JsonMapper.ToJson(skillInfos);
            // The folder is created first because File.WriteAllText throws if the directory does
            // not exist.
            string directoryPath = $"{Application.persistentDataPath}/{userId}/";
            if (!Directory.Exists(directoryPath))
            {
                // Create the directory
                Directory.CreateDirectory(directoryPath);
            }
            // The file is written without a BOM and replaces any existing file.
            File.WriteAllText(filePath, jsonOfSkill, new UTF8Encoding(false));
        }

        //将相同的技能等级给重置
        private void ResetSameSkillLevel(ref SkillInfo[] skillInfos, ProgramSkillLevel programSkillLevel,
            SpecialSkillLevel specialSkillLevel)
        {
            // Clears only the first entry whose program and special levels both equal the chosen
            // pair. Example: choosing (2,1) when entry 4 holds (2,1) sets entry 4 to (0,0), and
            // entry m_SkillIndex then gets (2,1). If entry 4 is the target itself, it is simply
            // refilled.
            int index = Array.FindIndex(skillInfos,
                skillInfo => skillInfo.ProgramSkillLevel == (byte)programSkillLevel &&
                             skillInfo.SpecialSkillLevel == (byte)specialSkillLevel);

            if (index < 0) return;
            skillInfos[index].ProgramSkillLevel = 0;
            skillInfos[index].SpecialSkillLevel = 0;
        }

        /// <summary>
        /// Saves only this record as TempSkillInfo.json and deletes any SkillInfo.txt in the same
        /// folder before writing.
        /// </summary>
        private void OverWriteSkillInfo()
        {
            string userId = GameEntry.Setting.GetString("UserId", "NullValue");
            string tempFilePath = $"{Application.persistentDataPath}/{userId}/TempSkillInfo.json";
            string json = JsonMapper.ToJson(m_SkillInfo);
            string directoryPath = $"{Application.persistentDataPath}/{userId}/";
            if (!Directory.Exists(directoryPath))
            {
                // Create the directory
                Directory.CreateDirectory(directoryPath);
            }
            string path = $"{Application.persistentDataPath}/{userId}/SkillInfo.txt";
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.WriteAllText(tempFilePath, json, new UTF8Encoding(false));
        }
    }
}

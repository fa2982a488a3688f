/*
 * Runs a console panel in Unity. It keeps a history of typed commands and sends a command in one
 * of two ways: as raw hex bytes to the station module, or as a MAVLink console message to the
 * linked plane. It also mirrors the shared flight log text into a scroll view and lists the online
 * state of each station. The history lives in GameEntry.DroneMgr.ConsoleCommands. InitConsolePanel
 * loads it from a per-user text file and ShutdownConsolePanel writes it back. m_CurrentIndex is
 * the cursor into that list for the up and down buttons, and OnUpdateConsolePanel refreshes both
 * views each time the owner calls it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MAVLink;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameMain
{
    public class ConsolePanel : MonoBehaviour
    {
        /// <summary>
        /// Per-user history file path. It is set only in InitConsolePanel and read in
        /// ShutdownConsolePanel, so Init must run before Shutdown.
        /// </summary>
        private string m_ConsoleCmdPath;
        
        [Header("下载图标")] [SerializeField] protected Sprite m_DownloadSprite;
        [SerializeField] protected Sprite m_DownloadedSprite;

        public Sprite DownloadSprite => m_DownloadSprite;
        public Sprite DownloadedSprite => m_DownloadedSprite;
        
        
        [Header("控制台")]
        [SerializeField] private InputField m_ConsoleInputField;
        [SerializeField] private Button m_MoveUpButton;
        [SerializeField] private Button m_MoveDownButton;
        /// <summary>
        /// Cursor into ConsoleCommands, ranging from 0 to Count. The value Count means the cursor
        /// is past the newest entry, and the input field is then empty.
        /// </summary>
        private int m_CurrentIndex;
        
        /// <summary>
        /// Cap on history size, used both when appending live entries and when loading lines from
        /// the file.
        /// </summary>
        private readonly int m_MaxCache = 20;
        
        [SerializeField, Tooltip("命令类型。True: 基站命令；False: 飞机命令")] 
        private Toggle m_CommandToggle;
        /// <summary>
        /// Mirrors the toggle. When true, Send parses the text as station bytes and the station
        /// info group replaces the flight log group.
        /// </summary>
        private bool m_StationCommand;
        /// <summary>
        /// Settings key under which the toggle state is persisted.
        /// </summary>
        private readonly string m_CommandToggleOn = "CommandToggleOn";
        
        [SerializeField] private Button m_SendButton;

        [Header("飞行日志")] 
        [SerializeField] private RectTransform m_FilghtLogGroup;
        
        [SerializeField] private ScrollRect m_FlightLogScrollView;
        [SerializeField] private Text m_FlightLogText;
        [SerializeField] private Button m_ClearFlightLogButton;

        /// <summary>
        /// True while the user drags the log. OnUpdateConsolePanel then skips its scroll to the
        /// bottom. A pointer up event clears it.
        /// </summary>
        private bool m_FlightLogScrollViewDragging;
        
        
        [Header("基站信息")] 
        [SerializeField] private RectTransform m_StationInfoGroup;
        [SerializeField] private Text m_StationInfoText;
        
        private readonly StringBuilder m_StationInfoStringBuilder = new StringBuilder();

        
        private void Awake()
        {
            ButtonsAddListener();
        }

        private void ButtonsAddListener()
        {
            m_ConsoleInputField.onEndEdit.RemoveAllListeners();
            m_ConsoleInputField.onEndEdit.AddListener(OnConsoleInputFieldEndEdit);

            m_MoveUpButton.onClick.RemoveAllListeners();
            m_MoveUpButton.onClick.AddListener(OnMoveUpButtonClickEvent);

            m_MoveDownButton.onClick.RemoveAllListeners();
            m_MoveDownButton.onClick.AddListener(OnMoveDownButtonClickEvent);

            m_CommandToggle.onValueChanged.RemoveAllListeners();
            m_CommandToggle.onValueChanged.AddListener(OnCommandToggleValueChanged);

            m_SendButton.onClick.RemoveAllListeners();
            m_SendButton.onClick.AddListener(OnSendButtonClickEvent);

            m_ClearFlightLogButton.onClick.RemoveAllListeners();
            m_ClearFlightLogButton.onClick.AddListener(OnClearFlightLogButtonClickEvent);
        }
        

        /// <summary>
        /// Every non-empty end of an edit is recorded, and duplicates are kept. With 20 entries
        /// stored, the oldest is dropped before the new one is appended, so the cursor lands on 19.
        /// </summary>
        private void OnConsoleInputFieldEndEdit(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            
            List<string> consoleCommands = GameEntry.DroneMgr.ConsoleCommands;
            if (consoleCommands.Count >= m_MaxCache)
            {
                consoleCommands.RemoveAt(0);
            }
            consoleCommands.Add(value);
            GameEntry.DroneMgr.ConsoleCommands = consoleCommands;
            
            // Puts the cursor on the newest entry, so the next Up press shows the entry before it.
            m_CurrentIndex = consoleCommands.Count - 1;
        }

        private void OnMoveUpButtonClickEvent()
        {
            int commandCnt = GameEntry.DroneMgr.ConsoleCommands.Count;
            if (commandCnt == 0)
            {
                return;
            }

            int indexMax = commandCnt - 1;
            // Decrements, then clamps. From 0 the cursor stays at 0. From Count, for example 3
            // with three entries, it moves to 2, the newest entry.
            m_CurrentIndex = Mathf.Clamp(--m_CurrentIndex, 0, indexMax);
            m_ConsoleInputField.text = GameEntry.DroneMgr.ConsoleCommands[m_CurrentIndex];
        }

        private void OnMoveDownButtonClickEvent()
        {
            int commandCnt = GameEntry.DroneMgr.ConsoleCommands.Count;
            if (commandCnt == 0)
            {
                return;
            }

            // Once the cursor reaches Count, it stays there and the field is cleared. The next Up
            // press therefore returns the newest entry.
            m_CurrentIndex++;
            if (m_CurrentIndex >= commandCnt)
            {
                m_CurrentIndex = commandCnt;
                m_ConsoleInputField.text = null;
                return;
            }
            m_ConsoleInputField.text = GameEntry.DroneMgr.ConsoleCommands[m_CurrentIndex];
        }

        /// <summary>
        /// Swaps which info group is visible and saves the choice right away, so InitConsolePanel
        /// can restore it.
        /// </summary>
        private void OnCommandToggleValueChanged(bool isOn)
        {
            m_StationCommand = isOn;
            m_FilghtLogGroup.gameObject.SetActive(!isOn);
            m_StationInfoGroup.gameObject.SetActive(isOn);
            
            GameEntry.Setting.SetBool(m_CommandToggleOn, isOn);
            GameEntry.Setting.Save();
        }

        private void OnSendButtonClickEvent()
        {
            if (string.IsNullOrEmpty(m_ConsoleInputField.text))
            {
                string message = "请输入控制台命令!";
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }
            
            if (m_StationCommand)
            {
                // Station commands are space-separated hex tokens, each converted to one byte. For
                // example, "A5 0f 3" becomes {0xA5, 0x0F, 0x03}. If any token fails to convert,
                // for example "G1" or "100" (over 0xFF), the whole send stops with a format tip
                // and no bytes are sent.
                string[] content = m_ConsoleInputField.text.Split(' ');
                byte[] bytes = new byte[content.Length];
                for (int i = 0; i < content.Length; i++)
                {
                    try
                    {
                        bytes[i] = Convert.ToByte(content[i], 16);
                    }
                    catch (Exception)
                    {
                        GameEntry.ShowMessageMgr.ShowBlackTip("控制台命令格式错误!", 2.5f);
                        return;
                    }
                }
                GameEntry.StationModule.SendBytes(bytes);
            }
            else
            {
                // The MAVLink console message is built from the field text, but it is sent over
                // TCP only when a plane is linked.
                LinkedPlane linkedPlane = GameEntry.DroneMgr.LinkedPlane;
                mavlink_console_t pilotConsole = CommunicationMgr.MavLink.GetPilotConsole(m_ConsoleInputField.text);
                if (linkedPlane != null)
                {
                    linkedPlane.TCP_SendML(pilotConsole, true);
                }
            }
            
            // Reached after either branch has finished without returning early.
            string message2 = "控制台命令已发送!";
            GameEntry.ShowMessageMgr.ShowBlackTip(message2, 2.5f);
        }

        private void OnClearFlightLogButtonClickEvent()
        {
            // Clearing the shared builder and its change flag stops OnUpdateConsolePanel from
            // repainting the old text. A vertical position of 0 is the bottom of the scroll view.
            GameEntry.DroneMgr.FlightLogStringBuilder.Clear();
            GameEntry.DroneMgr.FlightLogChanged = false;
            m_FlightLogText.text = null;
            m_FlightLogScrollViewDragging = false;
            m_FlightLogScrollView.verticalNormalizedPosition = 0;        // 0 至 1
        }
        

        public void InitConsolePanel()
        {
            m_StationInfoStringBuilder.Clear();

            m_StationCommand = GameEntry.Setting.GetBool(m_CommandToggleOn, false);
            m_CommandToggle.isOn = m_StationCommand;
            m_FilghtLogGroup.gameObject.SetActive(!m_StationCommand);
            m_StationInfoGroup.gameObject.SetActive(m_StationCommand);

            GameEntry.DroneMgr.ConsoleCommands.Clear();
            
            m_FlightLogScrollViewDragging = false;
            // These triggers are removed in ShutdownConsolePanel, so each Init call should be
            // paired with one Shutdown call.
            m_FlightLogScrollView.AddEventTriggerEvent(EventTriggerType.Drag, OnFlightLogScrollViewDragging);
            m_FlightLogScrollView.AddEventTriggerEvent(EventTriggerType.PointerUp, OnFlightLogScrollViewPointerUp);
            
            
            // 读取持久化数据
            string userId = GameEntry.Setting.GetString("UserId", "NullValue");
            // The file sits in a folder named after the stored user id, or "NullValue" when no id
            // is stored.
            m_ConsoleCmdPath = Application.persistentDataPath + "/" + userId + "/ConsoleCmd.txt";
            string[] array = File.Exists(m_ConsoleCmdPath) ? File.ReadAllLines(m_ConsoleCmdPath, Encoding.UTF8) : null;
            int commandCnt = array == null ? 0 : array.Length;
            // Keeps only the last m_MaxCache lines. A file with 20 lines or fewer is loaded whole.
            int startIndex = commandCnt <= m_MaxCache ? 0 : commandCnt - m_MaxCache;
            for (int i = startIndex; i < commandCnt; i++)
            {
                GameEntry.DroneMgr.ConsoleCommands.Add(array[i]);
            }

            if (commandCnt == 0)
            {
                m_ConsoleInputField.text = null;
                m_CurrentIndex = 0;
                return;
            }

            m_CurrentIndex = commandCnt - 1;
            // The field starts filled with the last line of the file.
            m_ConsoleInputField.text = array[m_CurrentIndex];
        }

        public void OnUpdateConsolePanel()
        {
            // Does work only when the log has changed, then resets the flag after copying the
            // text.
            if (GameEntry.DroneMgr.FlightLogChanged)
            {
                if (!m_FlightLogScrollViewDragging)
                {
                    // Setting the position to 0 keeps the view pinned to the newest text, unless
                    // the user is dragging.
                    m_FlightLogScrollView.verticalNormalizedPosition = 0;
                }
                
                string flightLogStr = GameEntry.DroneMgr.FlightLogStringBuilder.ToString();
                m_FlightLogText.text = flightLogStr;
                GameEntry.DroneMgr.FlightLogChanged = false;
            }

            if (m_StationCommand)
            {
                StationMessage.UWBStationInfo[] stationInfos = GameEntry.StationModule.UWBSystemInfos.StationInfos;
                // A null or empty station list shows a not-connected text and skips the loop.
                if (stationInfos == null || stationInfos.Length == 0)
                {
                    m_StationInfoStringBuilder.Clear();
                    m_StationInfoText.text = "基站未连接";
                    return;
                }

                m_StationInfoStringBuilder.Clear();
                for (int i = 0; i < stationInfos.Length; i++)
                {
                    // Bit 7 of Status marks a station as online. For example, 0x80 shows as online
                    // and 0x7F shows as offline. Stations are numbered by their array index.
                    string status = ((stationInfos[i].Status >> 7 & 1) == 1 ? "在线" : "掉线");
                    m_StationInfoStringBuilder.AppendLine($"{i}号基站: {status}");
                }
                m_StationInfoText.text = $"{m_StationInfoStringBuilder}";
            }
        }
        
        /// <summary>
        /// Resets the transient UI state, then writes the history back as one UTF-8 line per
        /// command. It first creates the user folder if it is missing.
        /// </summary>
        public void ShutdownConsolePanel()
        {
            m_StationInfoStringBuilder.Clear();

            m_FlightLogScrollView.RemoveEventTriggerEvent(EventTriggerType.Drag, OnFlightLogScrollViewDragging);
            m_FlightLogScrollView.RemoveEventTriggerEvent(EventTriggerType.PointerUp, OnFlightLogScrollViewPointerUp);
            m_FlightLogScrollViewDragging = false;
            
            m_ConsoleInputField.text = null;
            m_CurrentIndex = 0;
            
            Directory.CreateDirectory(Path.GetDirectoryName(m_ConsoleCmdPath));
            File.WriteAllLines(m_ConsoleCmdPath, GameEntry.DroneMgr.ConsoleCommands, Encoding.UTF8);
        }

        private void OnFlightLogScrollViewDragging(BaseEventData baseEventData)
        {
            m_FlightLogScrollViewDragging = true;
        }

        private void OnFlightLogScrollViewPointerUp(BaseEventData baseEventData)
        {
            m_FlightLogScrollViewDragging = false;
        }

        /// <summary>
        /// Snaps the log to the bottom and refills the field from the cursor. If the cursor sits at
        /// or past Count, it is set to Count and the field is left empty.
        /// </summary>
        public void RefreshConsolePanel()
        {
            m_FlightLogScrollViewDragging = false;
            m_FlightLogScrollView.verticalNormalizedPosition = 0;        // 0 至 1
            
            int commandCnt = GameEntry.DroneMgr.ConsoleCommands.Count;
            if (commandCnt == 0)
            {
                m_ConsoleInputField.text = null;
                return;
            }

            if (m_CurrentIndex >= commandCnt)
            {
                m_CurrentIndex = commandCnt;
                m_ConsoleInputField.text = null;
                return;
            }
            
            m_ConsoleInputField.text = GameEntry.DroneMgr.ConsoleCommands[m_CurrentIndex];
        }
    }
}

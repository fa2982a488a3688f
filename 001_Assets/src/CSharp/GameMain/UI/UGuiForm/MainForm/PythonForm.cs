/*
 * Shows one program's Python source with Unity rich-text colouring and lets the user upload, run
 * and stop that script on the linked plane. Upload has two phases: a file header goes out over
 * TCP, then replies caught by the file-response listener move m_UploadStatus from 0 to 1 (content
 * is being sent) and on to 2 (success) or 3 (failure). Each frame, OnUpdate polls that status and
 * replaces the waiting dialog with a result dialog once the status ends or 15 seconds pass. Run
 * fires only after the run button is held for a set time. Stop re-sends a status packet carrying
 * the device SN over UDP, several times in a row. The listeners are created in OnOpen and disposed
 * in OnClose.
 */
using CommunicationMgr;
using CoreUnityEntry;
using MAVLink;
using Modules.Communication;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// A UGuiForm whose lifecycle hooks drive all work: OnInit wires the buttons, OnOpen binds the
    /// program data and listeners, OnUpdate polls upload and hold state, and OnClose tears the
    /// listeners down.
    /// </summary>
    public class PythonForm : UGuiForm
    {
        /// <summary>
        /// Set from userData in OnOpen; it supplies the source text, file path, file name and the
        /// sibling forms that the return button touches.
        /// </summary>
        private SingleProgramming m_SingleProgramming = null;

        /// <summary>
        /// Handed to LinkedManager.MicroPython when running a script; it matches plane acks by
        /// their cmd byte.
        /// </summary>
        private MavLinkKeyListener<byte, mavlink_plane_ack_t> m_PlaneAckListener = null;
        /// <summary>
        /// Holds the exact delegate returned at registration so that RemoveListener in OnClose
        /// detaches the same instance.
        /// </summary>
        private UnityAction<MAVLinkMessage, EndPoint> m_OnFileResponse = null;

        [SerializeField]
        private Button m_ReturnButton = null;

        [Header("运行/停止按钮")]
        [SerializeField]
        private Button m_RunButton = null;
        [SerializeField]
        private Button m_StopButton = null;

        /// <summary>
        /// Restarting Stop cancels this coroutine first, so two send loops never run at the same
        /// time.
        /// </summary>
        private Coroutine m_StopRunningMicroPythonCoroutine = null;

        [Header("起飞进度条")]
        [SerializeField]
        protected RectTransform m_TakeOffProgressPanel = null;
        [SerializeField]
        protected Image m_TakeOffProgressImage = null;
        /// <summary>
        /// The pointer-down time is set this far into the future, so the fill stays at 0 for the
        /// first 0.2 s and a full run needs 0.2 + 1.0 = 1.2 s of holding.
        /// </summary>
        private readonly float m_DelaySeconds = 0.2f;
        private readonly float m_MaxPressSeconds = 1.0f;
        /// <summary>
        /// If the button is released before any fill shows, the panel stays visible for up to this
        /// many seconds.
        /// </summary>
        private readonly float m_MaxClickSeconds = 3.0f;
        /// <summary>
        /// Default means the button is not being held.
        /// </summary>
        private DateTime m_PressDateTime = default;
        /// <summary>
        /// Default means no release is waiting to be handled.
        /// </summary>
        private DateTime m_ClickDateTime = default;

        [Header("上传")]
        [SerializeField]
        private Button m_UploadButton = null;

        [Header("Python信息")]
        [SerializeField]
        private Text m_PythonContentText = null;

        [Header("Python界面对话框")]
        [SerializeField]
        private PythonLargeDialog m_PythonLargeDialog = null;
        /// <summary>
        /// 0 waits for the file-info reply, 1 means content is being sent, 2 means success, 3 means
        /// failure; RefreshUploadResult treats any value of 2 or more as final.
        /// </summary>
        private short m_UploadStatus = 0;
        /// <summary>
        /// Default means no upload is pending; the upload click sets it to start the timeout clock.
        /// </summary>
        private DateTime m_UploadDateTime = default;
        private readonly float m_UploadTimeout = 15f;

        [Header("仅供测试")]
        [SerializeField]
        private RectTransform m_TestFunctionPanel = null;

        [SerializeField]
        [Tooltip("重发次数")]
        private InputField m_RepeatNumberInputField = null;
        [SerializeField]
        [Tooltip("重发间隔")]
        private InputField m_RepeatIntervalInputField = null;
        [SerializeField]
        [Tooltip("重发信息")]
        private Text m_RepeatMessageText = null;

        /// <summary>
        /// These are reset to 5 and 0.2 on every open; the input fields below can override them and
        /// Stop passes them to the repeat helper.
        /// </summary>
        private int m_RepeatNumber = 5;
        private float m_RepeatInterval = 0.2f;
        /// <summary>
        /// Each Stop send adds a log line here, and the test panel shows the text every frame.
        /// </summary>
        private readonly StringBuilder m_RepeatMessageStringBuilder = new StringBuilder();

        // 高亮显示Python代码
        [Header("颜色")]
        [SerializeField]
        private Color m_ClassColor = new Color(1f, 0.7f, 0f, 1f);
        [SerializeField]
        [Tooltip("关键字")]
        private Color m_KeywordsColor = new Color32(86, 156, 214, 255); // 569CD6FF
        [SerializeField]
        [Tooltip("单引号及其内容")]
        private Color m_QuotationMarkColor = new Color(1f, 0.447f, 0.2117647f, 1f);
        [SerializeField]
        [Tooltip("小数点")]
        private Color m_PointColor = new Color(0.8773585f, 0.8773585f, 0.8773585f, 1f);
        [SerializeField]
        [Tooltip("数字")]
        private Color m_NumberColor = new Color(0.434541f, 0.877359f, 0.604794f, 1f);
        /// <summary>
        /// The keys are joined into one regex alternation in HighlightPythonCode. They hold no
        /// regex metacharacters, so they are joined without escaping. Every entry has the same
        /// colour as the m_KeywordsColor default.
        /// </summary>
        private readonly Dictionary<string, Color> m_ColorDictionary = new Dictionary<string, Color>()
        {
            { "from", new Color32(86, 156, 214, 255) },
            { "import", new Color32(86, 156, 214, 255) },
            { "def", new Color32(86, 156, 214, 255) },
            { "return", new Color32(86, 156, 214, 255) },
            { "if", new Color32(86, 156, 214, 255) },
            { "else", new Color32(86, 156, 214, 255) },
            { "for", new Color32(86, 156, 214, 255) },
            { "while", new Color32(86, 156, 214, 255) },
            { "in", new Color32(86, 156, 214, 255) },
            { "True", new Color32(86, 156, 214, 255) },
            { "False", new Color32(86, 156, 214, 255) },
            { "None", new Color32(86, 156, 214, 255) },
            { "except", new Color32(86, 156, 214, 255) },
        };

        /// <summary>
        /// Looked up on every access rather than cached, so it can turn null after a disconnect,
        /// for example in the run ack callback.
        /// </summary>
        private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;

        /// <summary>
        /// Listeners are added once here, not in OnOpen, so opening the form again does not
        /// register duplicate handlers.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // If userData is not a SingleProgramming, the method returns before the listeners are
            // created and before the UI is reset.
            m_SingleProgramming = userData as SingleProgramming;
            if (m_SingleProgramming == null)
            {
                Debug.LogWarning("SingleProgramming is invalid when open PythonForm.");
                return;
            }

            // Must run before any upload, since every upload reply reaches this form only through
            // the file-response listener.
            CreateOrDisposeUpgradeAckListeners(true);

            m_TakeOffProgressPanel.gameObject.SetActive(false);

            // The highlighting is done once per open, not per frame.
            m_PythonContentText.text = DisplayHighlightedPythonCode(m_SingleProgramming.PythonContent);

            // Clears upload state left from an earlier open, so an old timer cannot pop a result
            // dialog.
            m_UploadStatus = 0;
            m_UploadDateTime = default;
            m_PythonLargeDialog.CloseDialog();

            // 仅供测试 -Start
            m_RepeatNumber = 5;
            m_RepeatInterval = 0.2f;
            m_RepeatNumberInputField.text = m_RepeatNumber.ToString();
            m_RepeatIntervalInputField.text = m_RepeatInterval.ToString();
            m_RepeatMessageStringBuilder.Clear();
            m_RepeatMessageText.text = null;
            // 仅供测试 -End
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // RefreshUploadResult needs this per-frame poll, because the replies only change
            // m_UploadStatus and never touch the UI.
            RefreshUploadResult();
            ShowOrHideTestFunctionPanel();
            // The run button's hold progress is also advanced only from this per-frame call.
            UpdateTakeOffProgressWhenPressTakeOffButton();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            // Detaches the listeners so that replies arriving after close no longer reach this
            // form.
            CreateOrDisposeUpgradeAckListeners(false);

            m_UploadStatus = 0;
            m_UploadDateTime = default;
            m_PythonLargeDialog.CloseDialog();
        }

        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);

            // Run uses raw pointer events instead of onClick, because it needs both press and
            // release times to measure a hold.
            m_RunButton.AddEventTriggerEvent(EventTriggerType.PointerDown, OnTakeOffButtonPointerDown);
            m_RunButton.AddEventTriggerEvent(EventTriggerType.PointerUp, OnTakeOffButtonPointerUp);
            m_RunButton.AddEventTriggerEvent(EventTriggerType.Deselect, OnTakeOffButtonPointerDeselect);

            m_StopButton.onClick.AddListener(OnStopButtonClickEvent);

            m_UploadButton.onClick.AddListener(OnUploadButtonClickEvent);

            m_RepeatNumberInputField.onEndEdit.AddListener(OnRepeatNumberInputFieldEndEdit);
            m_RepeatIntervalInputField.onEndEdit.AddListener(OnRepeatIntervalInputFieldEndEdit);
        }

        private void OnReturnButtonClickEvent()
        {
            // Uses Unity's object-to-bool check, so the sibling forms are touched only while both
            // still exist.
            if (m_SingleProgramming != null && m_SingleProgramming.SingleForm && m_SingleProgramming.WebForm)
            {
                m_SingleProgramming.SingleForm.UpdateHideOrShowBlockButtonAndText(false);
                // The video form's visibility is passed on so the web form can restore its state
                // alongside it.
                bool otherFormEnable = m_SingleProgramming.VideoForm && m_SingleProgramming.VideoForm.Visible;

                m_SingleProgramming.WebForm.DisableOrEnableWebForm(false, otherFormEnable);
            }

            Close(true, 0.3f);
        }

        private void OnStopButtonClickEvent()
        {
            Debug.Log($"离线模式下停止运行MicroPython! {DateTime.Now:HH:mm:ss:fff}");

            string message = null;
            // "NullValue" is the default returned when no SN was stored. A stored SN comes from a
            // successful run, which also disconnects the plane, so Stop can still reach the device
            // with no live link. If nothing is stored, the linked plane's own SN is used.
            string deviceSNString = GameEntry.Setting.GetString("DeviceSNCode", "NullValue");
            byte[] sn = !string.IsNullOrEmpty(deviceSNString) && deviceSNString != "NullValue" ?
                Encoding.UTF8.GetBytes(deviceSNString) : LinkedPlane?.NetDevice.t232.sn;

            // Returns early with a tip when neither source gives any bytes, including when no
            // plane is linked.
            if (sn == null || sn.Length == 0)
            {
                message = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }

            message = GameEntry.Localization.GetString("30258");
            GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);

            m_RepeatMessageStringBuilder.Clear();
            // NUL padding is stripped only for the log text; the packet carries the raw sn bytes.
            string snCode = Encoding.UTF8.GetString(sn).Replace("\0", null);
            mavlink_broadcast_plane_status_t status = new mavlink_broadcast_plane_status_t()
            {
                sn = sn
            };
            // The target comes from the DRONE_FIXED_ADDRESS environment variable, with a built-in
            // literal used when it is unset; Parse throws if the text is not a valid address.
            byte[] ipBytes = IPAddress.Parse(Environment.GetEnvironmentVariable("DRONE_FIXED_ADDRESS") ?? "192.168.100.1").GetAddressBytes();
            IPAddress ipAddress = new IPAddress(ipBytes);
            byte ipEndValue = ipBytes[3]; // 255表示广播地址
            int port = 8085;

            // Cancels the previous send loop so that a second Stop click restarts the sequence
            // instead of overlapping it.
            if (m_StopRunningMicroPythonCoroutine != null)
            {
                StopCoroutine(m_StopRunningMicroPythonCoroutine);
            }
            // With the defaults the helper gets a count of 5 and an interval of 0.2. The lambda
            // captures the packet and address, which are built once for all repeats.
            m_StopRunningMicroPythonCoroutine = CoroutineUtility.RepeatAction(this, m_RepeatNumber,
                m_RepeatInterval, () =>
                {
                    m_RepeatMessageStringBuilder.AppendLine($"sn:{snCode}, ipAddress:{ipAddress}, " +
                        $"ipEndValue:{ipEndValue}, port:{port} {DateTime.Now:HH:mm:ss:fff}");
                    UDPManager.SendMLStructure(status, ipAddress, ipEndValue, port, true);
                });
        }

        // 上传
        private void OnUploadButtonClickEvent()
        {
            // The file must exist on disk before anything is sent or the timer starts.
            string filePath = m_SingleProgramming.PythonFilePath;
            if (!System.IO.File.Exists(filePath))
            {
                Debug.LogError($"Python界面上传按钮点击时Python文件不存在! {DateTime.Now:HH:mm:ss:fff}");
                return;
            }

            // Same guard order as running a script: first some device must be known, then one must
            // be linked.
            if (GameEntry.DroneMgr.NetDeviceDict.Count == 0)
            {
                string message = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }

            if (LinkedPlane == null)
            {
                string message = GameEntry.Localization.GetString("90020");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }

            // 上传前清空数据
            m_UploadStatus = 0;
            m_UploadDateTime = DateTime.Now;

            // The long file size is cast to uint for the header.
            uint fileSize = (uint)FileUtility.GetFileSize(filePath);
            ushort planeID = LinkedPlane.PlaneID;
            // MD5 is computed in 32768-byte reads and sent as raw bytes in the header's buffer
            // field; the UTF-8 file name goes in its data field.
            byte[] md5 = filePath.GetFileMD5(32768, false).ToMD5Bytes();
            byte[] fileName = Encoding.UTF8.GetBytes(m_SingleProgramming.PythonName);

            mavlink_file_heads_t fileHead = CommunicationMgr.MavLink.FileHeads(fileSize: fileSize,
                deviceSN: null, md5: null, planeID: planeID, cmd: (byte)MAV_CMD.CMD_DOWN_GAIT_FILE_INFO,
                timeStamp: null, buffer: md5, data: fileName);

            // Only the header goes here; the file content is sent later from UploadPythonInfo once
            // the plane accepts it.
            LinkedPlane.TCP_SendML(fileHead, true);

            // Status 0 shows an animating progress indicator with no buttons, so the user waits
            // until RefreshUploadResult swaps in the result dialog.
            m_PythonLargeDialog.RefreshLargeDialog(new PythonLargeDialog.PythonLargeDialogInfo()
            {
                Status = 0,
                Title = GameEntry.Localization.GetString("30212"),
                Message = GameEntry.Localization.GetString("30203"),
                LoadProgressAnimatorEnabled = true,
                LoadProgressImageColor = Color.black,
                CancelButtonActive = false,
                RetryButtonActive = false,
                ConfirmButtonActive = false,
                CancelButtonText = null,
                RetryButtonText = null,
                ConfirmButtonText = null,
                CancelButtonAnchoredPosition = new Vector2(-125f, -195f),
                RetryButtonAnchoredPosition = new Vector2(125f, -195f),
                ConfirmButtonAnchoredPosition = new Vector2(0f, -195f),
                OnClickCancel = null,
                OnClickRetry = null,
                OnClickConfirm = null
            });
        }

        // 仅供测试 -Start
        private void OnRepeatNumberInputFieldEndEdit(string value)
        {
            // Any int that parses is accepted, zero and negative values included; text that fails
            // to parse is replaced with the previous value.
            if (int.TryParse(value, out int number))
            {
                m_RepeatNumber = number;
            }
            else
            {
                m_RepeatNumberInputField.text = m_RepeatNumber.ToString();
            }
        }

        private void OnRepeatIntervalInputFieldEndEdit(string value)
        {
            // float.TryParse uses the current culture, so the decimal separator follows the system
            // locale.
            if (float.TryParse(value, out float number))
            {
                m_RepeatInterval = number;
            }
            else
            {
                m_RepeatIntervalInputField.text = m_RepeatInterval.ToString();
            }
        }
        // 仅供测试 -End

        private void OnTakeOffButtonPointerDown(BaseEventData baseEventData)
        {
            // Example: after holding for 0.7 s, DateTime.Now is 0.5 s past this value, so the fill
            // is 0.5.
            m_PressDateTime = DateTime.Now.AddSeconds(m_DelaySeconds);
            m_ClickDateTime = default;
            m_TakeOffProgressPanel.gameObject.SetActive(true);
        }

        private void OnTakeOffButtonPointerUp(BaseEventData baseEventData)
        {
            // Clearing the press time stops the fill from growing; the click time lets the update
            // loop decide when to hide the panel.
            m_PressDateTime = default;
            m_ClickDateTime = DateTime.Now;
        }

        private void OnTakeOffButtonPointerDeselect(BaseEventData baseEventData)
        {
            // Losing selection cancels the hold outright, and the panel is hidden at once.
            m_PressDateTime = m_ClickDateTime = default;
            m_TakeOffProgressPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Turns the hold timing into the fill amount of the progress image and starts a run once
        /// the fill reaches 1; it is called every frame from OnUpdate.
        /// </summary>
        protected void UpdateTakeOffProgressWhenPressTakeOffButton()
        {
            // With the panel hidden, the fill is reset so the next press starts from 0.
            if (!m_TakeOffProgressPanel.gameObject.activeSelf)
            {
                m_TakeOffProgressImage.fillAmount = 0f;
                if (m_TakeOffProgressPanel.gameObject.activeSelf)
                {
                    m_TakeOffProgressPanel.gameObject.SetActive(false);
                }
                return;
            }

            if (m_PressDateTime != default)
            {
                // During the first 0.2 s this difference is negative, so the clamp holds the
                // progress at 0.
                double diffSeconds = (DateTime.Now - m_PressDateTime).TotalSeconds;
                float progressValue = Mathf.Clamp((float)diffSeconds / m_MaxPressSeconds, 0f, 1f);
                m_TakeOffProgressImage.fillAmount = progressValue;

                // The press time is cleared before the run starts, so the next frame cannot
                // trigger a second run.
                if (progressValue >= 1f)
                {
                    m_PressDateTime = default;
                    m_TakeOffProgressPanel.gameObject.SetActive(false);
                    TakeOffPilotInOfflineMode();
                }
            }
            else if (m_ClickDateTime != default)
            {
                double diffSeconds = (DateTime.Now - m_ClickDateTime).TotalSeconds;

                // If the release came after some fill, the panel hides on the next frame. If it
                // came during the 0.2 s delay with the fill still at 0, the panel stays until 3 s
                // have passed.
                if (m_TakeOffProgressImage.fillAmount > 0f || diffSeconds >= m_MaxClickSeconds)
                {
                    m_ClickDateTime = default;
                    m_TakeOffProgressPanel.gameObject.SetActive(false);
                }
            }
        }

        // 【运行】离线状态下MicroPython文件
        private void TakeOffPilotInOfflineMode()
        {
            Debug.Log($"离线模式下开始运行MicroPython! {DateTime.Now:HH:mm:ss:fff}");

            string message = null;
            // Both guards return with a tip before any command is sent.
            if (GameEntry.DroneMgr.NetDeviceDict.Count == 0)
            {
                message = GameEntry.Localization.GetString("90019");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }
            if (LinkedPlane == null)
            {
                message = GameEntry.Localization.GetString("90020");
                GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                return;
            }

            // 离线状态下运行MicroPython
            GameEntry.DroneMgr.LinkedManager.MicroPython(m_PlaneAckListener, (mavlink_plane_ack_t t) =>
            {
                if (t.result == 0)
                {
                    message = GameEntry.Localization.GetString("90047");
                    GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                }
                else if (t.result == 1 && LinkedPlane != null)
                {
                    // 脚本运行成功，自动断开和机器人的链接
                    GameEntry.Setting.SetString("DeviceSNCode", Encoding.UTF8.GetString(LinkedPlane.NetDevice.t232.sn).Replace("\0", null));
                    GameEntry.DroneMgr.Disconnect(LinkedPlane.NetDevice);

                    message = GameEntry.Localization.GetString("30257");
                    GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                }
                else if (t.result == 2)
                {
                    message = GameEntry.Localization.GetString("30208");
                    GameEntry.ShowMessageMgr.ShowBlackTip(message, 2.5f);
                }
            });
        }

        /// <summary>
        /// Creates the ack listener and the file-response handler when true, or disposes and
        /// unregisters them when false; OnOpen and OnClose call it as a pair.
        /// </summary>
        private void CreateOrDisposeUpgradeAckListeners(bool create)
        {
            if (create)
            {
                // PC端MicroPython上传按钮被点击时期望时间内飞机返回相同军令的ACK
                m_PlaneAckListener = new MavLinkKeyListener<byte, mavlink_plane_ack_t>((t) => t.cmd);

                // 处理上层控制设备的文件信息并响应
                m_OnFileResponse = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_file_response_info_t>(OnFileResponse);
            }
            else
            {
                m_PlaneAckListener.Dispose();
                m_PlaneAckListener = null;

                CommunicationMgr.MavLink.RemoveListener<mavlink_file_response_info_t>(m_OnFileResponse);
                m_OnFileResponse = null;
            }
        }

        /// <summary>
        /// Routes each file reply by upload phase: status 0 goes to the info handler, status 1 to
        /// the content handler. Replies arriving at 2 or 3 are dropped, so late messages cannot
        /// change a finished result.
        /// </summary>
        private void OnFileResponse(mavlink_file_response_info_t fileResponseInfo, EndPoint endPoint)
        {
            uint planeID = fileResponseInfo.plane_id;
            // The plane ID and endpoint are used only in log text; as turns a non-IP endpoint into
            // null, which prints as empty.
            var ipEndPoint = endPoint as IPEndPoint;

            if (m_UploadStatus == 0)
            {
                UploadPythonInfo(fileResponseInfo, planeID, ipEndPoint);
                return;
            }
            else if (m_UploadStatus == 1)
            {
                UploadPythonFile(fileResponseInfo, planeID, ipEndPoint);
                return;
            }
        }

        private void UploadPythonInfo(mavlink_file_response_info_t fileResponseInfo, uint planeID, IPEndPoint ipEndPoint)
        {
            Debug.Log($"上传Python文件信息 {DateTime.Now:HH:mm:ss:fff}");
            // Unknown codes leave the status unchanged, so the 15 s timeout ends the upload as a
            // failure.
            switch (fileResponseInfo.target_info)
            {
                default:
                    return;
                case (byte)FileResponse.File_Info_Validate_Success:
                    Debug.Log($"上传Python文件信息时,PlaneID:{planeID},IP:{ipEndPoint}的飞机文件信息验证成功,开始上传Python文件!");
                    // Set before the transfer starts, so the plane's content replies are routed to
                    // UploadPythonFile.
                    m_UploadStatus = 1;
                    // 发送文件到机器人
#pragma warning disable CS4014
                    Task.Run(async () =>
                    {
                        IPAddress iPAddress = LinkedPlane.IPAddress;
                        await m_SingleProgramming.PythonFilePath.UploadingFile(iPAddress, 8866);
                    });
#pragma warning restore CS4014
                    break;
                case (byte)FileResponse.File_Info_Validate_AlreadyExistSame_File:
                    Debug.Log($"上传Python文件信息时,PlaneID:{planeID},IP:{ipEndPoint}的飞机内存在相同md5文件,不需要发送文件!");
                    // An identical file already on the plane counts as success, and no content is
                    // sent.
                    m_UploadStatus = 2;
                    break;
                case (byte)FileResponse.File_Info_Validate_Create_Tcp_Failed:
                    Debug.Log($"上传Python文件信息时,PlaneID:{planeID},IP:{ipEndPoint}的飞机建立Tcp失败!");
                    // Both this case and the next count as failure and end the wait early.
                    m_UploadStatus = 3;
                    break;
                case (byte)FileResponse.File_Info_Validate_Close_DanceFile:
                    Debug.Log($"上传Python文件信息时,PlaneID:{planeID},IP:{ipEndPoint}的飞机需要关闭舞步文件!");
                    m_UploadStatus = 3;
                    break;
            }
        }

        private void UploadPythonFile(mavlink_file_response_info_t fileResponseInfo, uint planeID, IPEndPoint ipEndPoint)
        {
            Debug.Log($"上传Python文件内容 {DateTime.Now:HH:mm:ss:fff}");
            // The target_info field is read here against FileTransStatus values, not FileResponse
            // values, because the phase decides how the same byte is read.
            switch (fileResponseInfo.target_info)
            {
                default:
                    return;
                case (byte)FileTransStatus.File_Trans_Failed:
                    Debug.Log($"上传Python文件内容时,PlaneID:{planeID},IP:{ipEndPoint}的飞机文件传输错误!");
                    m_UploadStatus = 3;
                    break;
                case (byte)FileTransStatus.File_Trans_Length_Fail:
                    Debug.Log($"上传Python文件内容时,PlaneID:{planeID},IP:{ipEndPoint}的飞机传输的文件大小不一致!");
                    m_UploadStatus = 3;
                    break;
                case (byte)FileTransStatus.File_Trans_Md5_Fail:
                    Debug.Log($"上传Python文件内容时,PlaneID:{planeID},IP:{ipEndPoint}的飞机传输的文件md5不一致!");
                    m_UploadStatus = 3;
                    break;
                case (byte)FileTransStatus.File_Trans_Success:
                    Debug.Log($"上传Python文件内容时,PlaneID:{planeID},IP:{ipEndPoint}的飞机文件传输成功!");
                    // Only this code gives success in the content phase; the four other known
                    // codes all set failure.
                    m_UploadStatus = 2;
                    break;
                case (byte)FileTransStatus.File_Trans_Create_Tcp_Failed:
                    Debug.Log($"上传Python文件内容时,PlaneID:{planeID},IP:{ipEndPoint}的飞机建立Tcp失败!");
                    m_UploadStatus = 3;
                    break;
            }
        }

        /// <summary>
        /// Turns the upload status into a one-time result dialog.
        /// </summary>
        private void RefreshUploadResult()
        {
            if (m_UploadDateTime == default)
            {
                return;
            }

            // Keeps waiting while under 15 s and the status is still 0 or 1. Example: at 15.0 s
            // with status 1, the check fails and a failure dialog is shown.
            TimeSpan diff = DateTime.Now - m_UploadDateTime;
            if (diff.TotalSeconds < m_UploadTimeout && m_UploadStatus < 2)
            {
                return;
            }

            // Clearing the timer makes the dialog appear only once per upload.
            m_UploadDateTime = default;
            bool uploadSuccess = m_UploadStatus == 2;
            m_PythonLargeDialog.RefreshLargeDialog(new PythonLargeDialog.PythonLargeDialogInfo()
            {
                Status = (byte)(uploadSuccess ? 1 : 2),
                Title = GameEntry.Localization.GetString(uploadSuccess ? "60103" : "60104"),
                Message = GameEntry.Localization.GetString(uploadSuccess ? "30204" : "30205"),
                LoadProgressAnimatorEnabled = false,
                LoadProgressImageColor = Color.white,
                CancelButtonActive = !uploadSuccess,
                RetryButtonActive = !uploadSuccess,
                ConfirmButtonActive = uploadSuccess,
                CancelButtonText = GameEntry.Localization.GetString("90001"),
                RetryButtonText = GameEntry.Localization.GetString("30246"),
                ConfirmButtonText = GameEntry.Localization.GetString("20052"),
                CancelButtonAnchoredPosition = new Vector2(-125f, -195f),
                RetryButtonAnchoredPosition = new Vector2(125f, -195f),
                ConfirmButtonAnchoredPosition = new Vector2(0f, -195f),
                OnClickCancel = null,
                OnClickRetry = new Action(OnUploadButtonClickEvent),
                OnClickConfirm = null
            });
        }

        // 仅供测试
        private void ShowOrHideTestFunctionPanel()
        {
            // Does nothing when no test panel is assigned; otherwise it follows developer mode and
            // refreshes the send log each frame.
            if (m_TestFunctionPanel != null)
            {
                bool developMode = GameEntry.DroneMgr.DeveloperMode;
                // SetActive is called only when the state differs, not every frame.
                if (m_TestFunctionPanel.gameObject.activeSelf != developMode)
                {
                    m_TestFunctionPanel.gameObject.SetActive(developMode);
                }
                if (m_RepeatMessageText)
                {
                    m_RepeatMessageText.text = m_RepeatMessageStringBuilder.ToString();
                }
            }
        }

        // 高亮显示Python代码
        private string DisplayHighlightedPythonCode(string pythonCode)
        {
            // Splitting on '\n' leaves any '\r' at the end of each line. AppendLine adds a newline
            // after every line, so the result always ends with one.
            string[] lines = pythonCode.Split('\n');
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string line in lines)
            {
                stringBuilder.AppendLine(HighlightPythonCode(line));
            }
            return stringBuilder.ToString();
        }

        private string HighlightPythonCode(string line)
        {
            // Rebuilt for each line as "\b(from|import|...|except)\b", so only whole words match;
            // "in" inside "print" is not coloured.
            string pattern = "\\b("
                + string.Join("|", m_ColorDictionary.Keys)
                + ")\\b";

            // Each pass wraps its matches in a rich-text color tag with an RRGGBBAA hex value.
            // Later passes run over text that already holds tags, so overlapping matches end up as
            // nested tags.
            line = Regex.Replace(
                line,
                pattern,
                match =>
                {
                    Color color = m_ColorDictionary[match.Value];
                    string hexColor = ColorUtility.ToHtmlStringRGBA(color);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            line = Regex.Replace(
                line,
                @"# initialize variables",
                match =>
                {
                    string hexColor = ColorUtility.ToHtmlStringRGBA(m_KeywordsColor);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            // The four class-colour patterns are plain text without word boundaries, so they also
            // match inside longer identifiers.
            line = Regex.Replace(
                line,
                @"userapi",
                match =>
                {
                    string hexColor = ColorUtility.ToHtmlStringRGBA(m_ClassColor);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            line = Regex.Replace(
                line,
                @"hula.eventmanager",
                match =>
                {
                    string hexColor = ColorUtility.ToHtmlStringRGBA(m_ClassColor);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            line = Regex.Replace(
                line,
                @"@event_manager",
                match =>
                {
                    string hexColor = ColorUtility.ToHtmlStringRGBA(m_ClassColor);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            // Runs after the "@event_manager" pass, so that text is wrapped a second time inside
            // its first tag; the "@event" pass then finds no bare "@event" left in it.
            line = Regex.Replace(
                line,
                @"event_manager",
                match =>
                {
                    string hexColor = ColorUtility.ToHtmlStringRGBA(m_ClassColor);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            line = Regex.Replace(
            line,
            @"@event",
            match =>
            {
                string hexColor = ColorUtility.ToHtmlStringRGBA(m_KeywordsColor);
                return $"<color=#{hexColor}>{match.Value}</color>";
            }
            );

            line = Regex.Replace(
                line,
                @"try:",
                match =>
                {
                    string hexColor = ColorUtility.ToHtmlStringRGBA(m_KeywordsColor);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            // The lazy match pairs each quote with the next one. Keyword tags already inside the
            // quotes stay and are wrapped again in the quote colour.
            line = Regex.Replace(
               line,
               @"'(.*?)'",
               match =>
               {
                   string hexColor = ColorUtility.ToHtmlStringRGBA(m_QuotationMarkColor);
                   return $"<color=#{hexColor}>{match.Value}</color>";
               }
           );

            // Runs before the number pass, so "3.14" first becomes 3, a coloured dot and 14. The
            // number pass then colours 3 and 14 on their own.
            line = Regex.Replace(
                line,
                @"\.",
                match =>
                {
                    string hexColor = ColorUtility.ToHtmlStringRGBA(m_PointColor);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            // Tag text added by earlier passes holds no whole-word digit runs for the colours
            // used, so numbers match only in the source text.
            line = Regex.Replace(
                line,
                @"\b\d+(\.\d+)?\b",
                match =>
                {
                    string hexColor = ColorUtility.ToHtmlStringRGBA(m_NumberColor);
                    return $"<color=#{hexColor}>{match.Value}</color>";
                }
            );

            return line;
        }
    }
}

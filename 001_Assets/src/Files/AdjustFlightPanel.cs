/*
 * Drives a panel that lets the operator pick drones from a list of formation items and send them
 * takeoff, hover or landing commands over TCP. Initialized must run first to supply the procedure.
 * After that, OnUpdate stores the latest item array, selects every device on its first call, and
 * greys out the takeoff and hover buttons while a timed takeoff is pending or a pilot reports
 * flight. Each click handler checks the selection and then starts or stops one of two coroutines,
 * always stopping the other one first, so they never run together. Every command here goes through
 * TcpSendMavlinkWhenSelected, which reaches only selected, connected devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MAVLink;
using static GameMain.DroneManager;
using Cysharp.Threading.Tasks;

namespace GameMain
{
    /// <summary>
    /// 调整起飞降落面板
    /// </summary>
    public class AdjustFlightPanel : MonoBehaviour
    {
        /// <summary>
        /// Source of location mode, store mode and the dance step folder. Initialized sets it and
        /// Shutdown clears it; the click handlers and the send helper read it, so they rely on
        /// Initialized having run.
        /// </summary>
        private ProcedureMain m_ProcedureMain;
        /// <summary>
        /// Array handed in by OnUpdate. Entries may be null or have no NetDevice, and the selection
        /// loops skip those.
        /// </summary>
        private FormationItem[] m_FormationItems;

        [SerializeField] private Button m_SelectAllButton;//全选按钮
        /// <summary>
        /// State last applied by the select-all button; it picks that button's sprite and text.
        /// </summary>
        private bool m_SelectAll;
        /// <summary>
        /// False after Initialized or Shutdown, so the next OnUpdate selects every device once.
        /// </summary>
        private bool m_Initialized;
        [SerializeField] private Sprite m_GuidGraySprite;//引导-置灰贴图
        [SerializeField] private Sprite m_GuidGreenSprite;//引导-可点击贴图

        [Header("起飞/降落")]
        [SerializeField] private Button m_FlyDanceButton;
        /// <summary>
        /// Handle kept so a later click can stop the sequence before its final takeoff command is
        /// sent.
        /// </summary>
        private Coroutine m_PrepareAndTakeOffCoroutine;//准备并起飞协程
        [SerializeField] private Button m_HoverButton;
        [SerializeField] private Button m_AllLandButon;
        /// <summary>
        /// Handle kept so takeoff, hover or a new land click can stop the pending land resends.
        /// </summary>
        private Coroutine m_RepeatLandCoroutine;//重复下降协程

        /// <summary>
        /// Set when the timed sequence starts. Hover, land, Initialized and Shutdown clear it, and
        /// so does OnUpdate once a pilot reports flight. While it is true, the takeoff and hover
        /// buttons stay disabled.
        /// </summary>
        public bool PrepareAndTakeOffClicked { get; private set; }//是否执行了准备并起飞操作

        private DroneManager DroneManager => GameEntry.DroneMgr;

        private void Awake()
        {
            // Listeners are added once here; Initialized and Shutdown leave them alone, so the
            // panel can be reused across sessions.
            m_SelectAllButton.onClick.AddListener(OnSelectAllButtonClickEvent);
            m_FlyDanceButton.onClick.AddListener(OnFlyDanceButtonClickEvent);
            m_HoverButton.onClick.AddListener(OnHoverButtonClickEvent);
            m_AllLandButon.onClick.AddListener(OnAllLandButtonClickEvent);
        }

        /// <summary>
        /// 选择/不选择所有飞机
        /// </summary>
        private void OnSelectAllButtonClickEvent()
        {
            // The flag is flipped before the refresh so the sprite and text match the new state.
            // The first toggle after Initialized turns false into true and selects everything.
            m_SelectAll = !m_SelectAll;
            RefreshSelectButtonImageAndText();
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i] == null || m_FormationItems[i].NetDevice == null)
                    continue;

                // Items without a device are skipped, so they never become selected.
                m_FormationItems[i].Selected = m_SelectAll;
            }
        }

        /// <summary>
        /// 飞舞按钮点击事件
        /// </summary>
        private void OnFlyDanceButtonClickEvent()
        {
            // Checks run in this order: something is selected, all selected items share one dance,
            // and in UWB mode the base station is online and calibrated. The first failure shows a
            // 2.5 second tip and aborts.
            if (NoneDeviceSelected())
            {
                string text = GameEntry.Localization.GetString("62008");
                GameEntry.ShowMessageMgr.ShowBlackTip(text, 2.5f);//2.5s后自动关闭提示
                return;
            }

            if (!AllSameDanceFileID())
            {
                string text = GameEntry.Localization.GetString("60070");
                GameEntry.ShowMessageMgr.ShowBlackTip(text, 2.5f);//2.5s后自动关闭提示
                return;
            }

            // 选择无线定位模式，检查基站状态
            if (m_ProcedureMain.LocationMode == LocationMode.UWB)
            {
                if (!GameEntry.StationModule.IsStationOnline)
                {
                    string text = GameEntry.Localization.GetString("63031");
                    GameEntry.ShowMessageMgr.ShowBlackTip(text, 2.5f);//2.5s后自动关闭提示
                    return;
                }
                if (!GameEntry.StationModule.StationCalibrated)
                {
                    string text = GameEntry.Localization.GetString("63024");
                    GameEntry.ShowMessageMgr.ShowBlackTip(text, 2.5f);//2.5s后自动关闭提示
                    return;
                }
            }

            // Pilot下载升级
            var selectedNetDevices = GetSelectedNetDevices();
            // When this returns true, the click ends here without starting the sequence, and the
            // takeoff flag stays as it was.
            if (GameEntry.DroneMgr.ForceDownloadAndUpgradePilotFirmware(selectedNetDevices))
                return;

            // The flag is set before the coroutine starts, so the next OnUpdate disables the
            // takeoff and hover buttons at once.
            PrepareAndTakeOffClicked = true;
            // Stopping the land resends keeps land commands from mixing with the takeoff steps. A
            // takeoff sequence that is already running is restarted from step one.
            if (m_RepeatLandCoroutine != null)
                StopCoroutine(m_RepeatLandCoroutine);
            m_RepeatLandCoroutine = null;
            if (m_PrepareAndTakeOffCoroutine != null)
                StopCoroutine(m_PrepareAndTakeOffCoroutine);
            m_PrepareAndTakeOffCoroutine = StartCoroutine(PrepareAndTakeOff());

            string text01 = GameEntry.Localization.GetString("62009");
            GameEntry.ShowMessageMgr.ShowBlackTip(text01, 2.5f);//2.5s后自动关闭提示
        }

        /// <summary>
        /// 是否选择的飞机全部都是同一个舞蹈
        /// </summary>
        private bool AllSameDanceFileID()
        {
            // Only selected items count, so an unselected item with a different dance does not
            // block. With nothing selected this returns true, which is why the caller checks
            // NoneDeviceSelected first.
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i] == null || m_FormationItems[i].NetDevice == null)
                    continue;

                if (m_FormationItems[i].Selected && m_FormationItems[i].SameDanceName == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 获取被选择的所有飞机连接设备
        /// </summary>
        private NetDevice[] GetSelectedNetDevices()
        {
            List<NetDevice> list = new List<NetDevice>();

            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i] == null || m_FormationItems[i].NetDevice == null)
                    continue;

                if (m_FormationItems[i].Selected)
                    list.Add(m_FormationItems[i].NetDevice);
            }
            // The order follows m_FormationItems. The result is empty when the list is null or
            // nothing is selected.
            return list.ToArray();
        }

        /// <summary>
        /// 准备并起飞
        /// </summary>
        private IEnumerator PrepareAndTakeOff()
        {
            // One timestamp anchors both the time sync and the takeoff time. Sends go out at about
            // T, T+1s, T+2s and T+3s, and takeoff is stamped T+5s, so the drones get about two
            // seconds after the takeoff command arrives.
            DateTime syncDateTime = DateTime.Now;
            // One WaitForSeconds instance is reused for all three one-second pauses.
            WaitForSeconds waitForSeconds = new WaitForSeconds(1f);
            // Settings are read once, so every step of this run uses the same folder and modes.
            string fileFolder = m_ProcedureMain.DanceStepFolderPath;
            LocationMode locationMode = m_ProcedureMain.LocationMode;
            StoreMode storeMode = m_ProcedureMain.StoreMode;

            ushort startId, endId;
            // startId and endId come back through out parameters and address every command in the
            // sequence. auxSetUp must hold at least four values for the call below.
            short[] auxSetUp = DroneManager.GetAuxSetUp(fileFolder, locationMode, storeMode, out startId, out endId);

            // 1.无人机辅助定位数据设置指令(FormationCmdMode.AUX_SETUP)
            mavlink_formation_cmd_t structure0 = CommunicationMgr.MavLink.GetFormationCmd_AUX_SETUP(startId, endId, auxSetUp[0], auxSetUp[1], auxSetUp[2], auxSetUp[3], 0);
            // 发送给选择的设备
            this.TcpSendMavlinkWhenSelected(structure0, false);
            // 延时1000毫秒
            yield return waitForSeconds;

            // 2.发送对时指令(FormationCmdMode.TIME_SYNC)
            ulong ms = DateTimeUtility.GetMillisecond(syncDateTime);
            // The 64-bit millisecond count is split into two ints. For example, 0x0000018A12345678
            // gives a high part of 0x18A and a low part of 0x12345678. A low half above 0x7FFFFFFF
            // becomes a negative int, but its bits are kept.
            int msInt32 = (int)(ms >> 32);//高32位
            int lsInt32 = (int)(ms & 0xFFFFFFFF);//低32位
            mavlink_formation_cmd_t structure = CommunicationMgr.MavLink.GetFormationCmd_TIME_SYNC(msInt32, lsInt32, startId, endId);
            // 发送给选择的设备
            this.TcpSendMavlinkWhenSelected(structure, false);
            // 延时1000毫秒 等待所有设备对时完成
            yield return waitForSeconds;

            // 3.发送预准备指令(FormationCmdMode.PREPARE)
            mavlink_formation_cmd_t structure1 = CommunicationMgr.MavLink.GetFormationCmd_PREPARE(startId, endId);
            // 发送给选择的设备
            this.TcpSendMavlinkWhenSelected(structure1, false);
            // 延时1000毫秒
            yield return waitForSeconds;

            // 4.发送起飞指令,起飞时间为对时时间后5秒
            ulong takeOffMsTick = DateTimeUtility.GetMillisecond(syncDateTime.AddSeconds(5));
            // The takeoff time is split the same way as the sync time above.
            int takeOffMsInt32 = (int)(takeOffMsTick >> 32);//高32位
            int takeOffLsInt32 = (int)(takeOffMsTick & 0xFFFFFFFF);//低32位
            // Only this last command passes formationTakeOff true, so only it goes through the QR
            // and UWB location check in the send helper.
            mavlink_formation_cmd_t structure2 = CommunicationMgr.MavLink.GetFormationCmd_Takeoff(takeOffMsInt32, takeOffLsInt32, startId, endId);
            // 发送给选择的设备
            this.TcpSendMavlinkWhenSelected(structure2, true);
        }

        /// <summary>
        /// Hover skips the dance and base-station checks and sends a one-key takeoff at once, with
        /// no time sync. It leaves PrepareAndTakeOffClicked false, so the buttons stay enabled
        /// until a pilot reports flight.
        /// </summary>
        private void OnHoverButtonClickEvent()
        {
            if (NoneDeviceSelected())
            {
                // The tip closes itself once the predicate sees that 2.5 seconds have passed since
                // this captured time.
                DateTime dt = DateTime.Now;
                var text = GameEntry.Localization.GetString("62008");
                GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dt).TotalSeconds >= 2.5, TipItem.TipsLevel.Normal);//2.5s后自动关闭提示
                return;
            }

            // Pilot下载升级
            var selectedNetDevices = GetSelectedNetDevices();
            if (GameEntry.DroneMgr.ForceDownloadAndUpgradePilotFirmware(selectedNetDevices))
                return;

            PrepareAndTakeOffClicked = false;
            if (m_RepeatLandCoroutine != null)
                StopCoroutine(m_RepeatLandCoroutine);
            m_RepeatLandCoroutine = null;
            if (m_PrepareAndTakeOffCoroutine != null)
                StopCoroutine(m_PrepareAndTakeOffCoroutine);
            // Both coroutines are stopped and forgotten; hover sends a single command and runs no
            // coroutine.
            m_PrepareAndTakeOffCoroutine = null;
            // The id range comes from DroneManager, not from the selection; the send helper still
            // limits delivery to selected, connected devices.
            DroneManager.GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId);
            AllDeviceTakeOffAndHovering(startId, endId);
        }

        /// <summary>
        /// 所有设备起飞并悬停
        /// </summary>
        private void AllDeviceTakeOffAndHovering(ushort startId, ushort endId)
        {
            //不给对时，直接显示给用户悬停等待提示
            DateTime dt = DateTime.Now;
            var text = GameEntry.Localization.GetString("60032");
            GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dt).TotalSeconds >= 1, TipItem.TipsLevel.Normal);//1s后自动关闭提示
            mavlink_formation_cmd_t structure = CommunicationMgr.MavLink.GetFormationCmd_OneKeyTakeoff(100, 0, FormationCmdMode.Program, 0, startId, endId, 0);
            // formationTakeOff is false here, so the location-mode check does not block this
            // command.
            this.TcpSendMavlinkWhenSelected(structure, false);
        }

        /// <summary>
        /// 所有飞机降落
        /// </summary>
        private void OnAllLandButtonClickEvent()
        {
            // Landing has no selection check; with nothing selected, RepeatLand sends to no one.
            // Stopping the takeoff sequence first keeps a later step from going out after the land
            // command.
            PrepareAndTakeOffClicked = false;
            if (m_PrepareAndTakeOffCoroutine != null)
                StopCoroutine(m_PrepareAndTakeOffCoroutine);
            m_PrepareAndTakeOffCoroutine = null;

            if (m_RepeatLandCoroutine != null)
                StopCoroutine(m_RepeatLandCoroutine);
            // Any earlier landing loop is stopped, and sending restarts from the first of three.
            m_RepeatLandCoroutine = StartCoroutine(RepeatLand());
        }

        /// <summary>
        /// 重复下降
        /// </summary>
        private IEnumerator RepeatLand()
        {
            DroneManager.GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId);
            // The message is built once and resent unchanged.
            mavlink_formation_cmd_t land = CommunicationMgr.MavLink.GetFormationCmd_LAND(FormationCmdMode.Program, startId, endId);
            WaitForSeconds waitForSeconds = new WaitForSeconds(0.3f);
            // Three sends 0.3 s apart: at about 0 s, 0.3 s and 0.6 s after the click.
            for (int i = 0; i < 3; i++)
            {
                //发送给选择的设备
                this.TcpSendMavlinkWhenSelected(land, false);
                yield return waitForSeconds;
            }
        }

        /// <summary>
        /// 调整起飞降落面板初始化
        /// </summary>
        /// <param name="procedureMain"></param>
        public void Initialized(ProcedureMain procedureMain)
        {
            m_ProcedureMain = procedureMain;
            // Clearing m_Initialized makes the next OnUpdate run the select-all toggle. Because
            // m_SelectAll is false, that toggle selects every device.
            m_SelectAll = m_Initialized = false;
            RefreshSelectButtonImageAndText();

            //起飞降落
            PrepareAndTakeOffClicked = false;
            // Both buttons start enabled until the first OnUpdate works out their state.
            RefreshButtonImageAndTextColor(m_FlyDanceButton, true);
            RefreshButtonImageAndTextColor(m_HoverButton, true);
        }

        /// <summary>
        /// Each call replaces the stored array, so the selection loops always use the array from
        /// the latest call.
        /// </summary>
        public void OnUpdate(FormationItem[] formationItems)
        {
            m_FormationItems = formationItems;

            if (m_Initialized == false)
            {
                m_Initialized = true;
                // Runs only once per session; the select-all toggle selects every item that has a
                // device.
                OnSelectAllButtonClickEvent();
            }

            // A pending takeoff flag is dropped once the drone manager reports flight. The buttons
            // stay disabled for as long as that report stays true.
            bool inFlight = DroneManager.PilotInFlight(true);
            if (PrepareAndTakeOffClicked && inFlight)
                PrepareAndTakeOffClicked = false;

            //起飞降落
            RefreshButtonImageAndTextColor(m_FlyDanceButton, !PrepareAndTakeOffClicked && !inFlight);
            RefreshButtonImageAndTextColor(m_HoverButton, !PrepareAndTakeOffClicked && !inFlight);
        }

        public void Shutdown()
        {
            m_ProcedureMain = null;

            //起飞降落
            PrepareAndTakeOffClicked = false;

            // Resetting both flags means a later Initialized and OnUpdate select everything again.
            m_SelectAll = m_Initialized = false;
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                // Every item is deselected, so the next session starts with no selection left over
                // from this one.
                m_FormationItems[i].Selected = false;
            }
            m_FormationItems = null;
        }

        /// <summary>
        /// 刷新全选按钮图片与文本内容
        /// </summary>
        private void RefreshSelectButtonImageAndText()
        {
            // All selected shows the gray sprite with text 62007; otherwise it shows the green
            // sprite with text 62006.
            m_SelectAllButton.image.overrideSprite = m_SelectAll ? m_GuidGraySprite : m_GuidGreenSprite;
            m_SelectAllButton.GetComponentInChildren<Text>().text = m_SelectAll ? GameEntry.Localization.GetString("62007") : GameEntry.Localization.GetString("62006");
        }

        /// <summary>
        /// 刷新按钮图片与文本颜色
        /// </summary>
        private void RefreshButtonImageAndTextColor(Button button, bool raycastTarget)
        {
            // Clicks are blocked by turning off the image's raycast target, not by
            // Button.interactable. When disabled, the image becomes grey at 60% alpha and the text
            // white at 60% alpha.
            button.image.raycastTarget = raycastTarget;
            // includeInactive is true, so a hidden label is recoloured too.
            Text text = button.GetComponentInChildren<Text>(true);

            if (raycastTarget)
            {
                button.image.color = Color.white;
                text.color = Color.white;
            }
            else
            {
                button.image.color = new Color(0.7f, 0.7f, 0.7f, 0.6f);
                text.color = new Color(1f, 1f, 1f, 0.6f);
            }
        }

        /// <summary>
        /// 未选择任何飞机
        /// </summary>
        /// <returns></returns>
        private bool NoneDeviceSelected()
        {
            // Returns true for a null list, and also when no item is both selected and has a
            // device.
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i] != null && m_FormationItems[i].NetDevice != null && m_FormationItems[i].Selected)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 通过Tcp发送Mavlink指令-根据选择的设备
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="structure"></param>
        private void TcpSendMavlinkWhenSelected<T>(T structure, bool formationTakeOff, bool isDebug = true) where T : struct
        {
            // Read once per call. In QR mode, a device whose QR location is off is refused a
            // formation takeoff; in UWB mode, a device with it on is refused. Refusals are only
            // logged.
            var locationMode = m_ProcedureMain.LocationMode;
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i] != null && m_FormationItems[i].NetDevice != null && m_FormationItems[i].Selected)
                {
                    NetDevice netDevice = m_FormationItems[i].NetDevice;
                    bool qrLocationStatus = netDevice.QRLocationStatus();
                    // Selected devices that are not connected are skipped without any log.
                    if (netDevice.ConncetState == NetDevice.ConnectState.Connected)
                    {
                        // For example, in QR mode with QR location off, the takeoff command is
                        // logged and not sent, while a PREPARE to the same device goes out because
                        // formationTakeOff is false.
                        if (formationTakeOff && locationMode == LocationMode.QR && !qrLocationStatus)
                            Debug.LogError($"SN:{netDevice.SN},PlaneID:{netDevice.PlaneID},二维码模式下未开启二维码定位,不允许飞机起飞!");
                        else if (formationTakeOff && locationMode == LocationMode.UWB && qrLocationStatus)
                            Debug.LogError($"SN:{netDevice.SN},PlaneID:{netDevice.PlaneID},无线定位模式下开启了二维码定位,,不允许飞机起飞!");
                        else
                            CommunicationMgr.TCP.SendMavlinkMsg<T>(structure, netDevice, isDebug);
                    }
                }
            }
        }
    }
}

/*
 * Lets the operator select drones from the formation list and send them light-on, light-off,
 * colour-mode and report-number light commands over TCP. OnUpdate stores the item array and
 * selects every device on its first call after Initialized. Each button handler first stops any
 * running report, then checks that something is selected. Light on, off and colour send one
 * command to each selected, connected device. Report number starts a coroutine that blinks those
 * devices one after another. Stopping that coroutine and Shutdown both send cancel commands to
 * clear light effects.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static GameMain.DroneManager;
using MAVLink;


namespace GameMain
{
    /// <summary>
    /// 调整灯光面板
    /// </summary>
    public class AdjustLightPanel : MonoBehaviour
    {
        /// <summary>
        /// Set by OnUpdate. Entries with no NetDevice are skipped by the selection loops.
        /// </summary>
        private FormationItem[] m_FormationItems;

        [Space(5)]
        [SerializeField] private Button m_SelectAllButton;//全选按钮
        private bool m_SelectAll;
        /// <summary>
        /// False after Initialized or Shutdown, so the next OnUpdate selects every device once.
        /// </summary>
        private bool m_Initialized;
        [SerializeField] private Sprite m_GuidGraySprite;//引导-置灰贴图
        [SerializeField] private Sprite m_GuidGreenSprite;//引导-可点击贴图

        [Space(3)]
        [SerializeField] private Button m_LightOnButton;//开灯按钮
        [SerializeField] private Button m_LightOffButton;//关灯按钮
        [SerializeField] private Button m_ColorfulButton;//彩色按钮
        [SerializeField] private Button m_NumberButton;//汇报号码按钮
        /// <summary>
        /// Set when a report starts and cleared only by StopLinkedPlanesReportNumber or Shutdown,
        /// not when the coroutine ends by itself. A later stop after a finished run still sends
        /// cancels to every plane.
        /// </summary>
        private Coroutine m_ReportNumberCoroutine;//汇报号码协程

        private DroneManager DroneManager => GameEntry.DroneMgr;

        private void Awake()
        {
            m_SelectAllButton.onClick.AddListener(OnSelectAllButtonClickEvent);
            m_LightOnButton.onClick.AddListener(OnLightOnButtonClickEvent);
            m_LightOffButton.onClick.AddListener(OnLightOffButtonClickEvent);
            m_ColorfulButton.onClick.AddListener(OnColorfulButtonClickEvent);
            m_NumberButton.onClick.AddListener(OnNumberButtonClickEvent);
        }

        /// <summary>
        /// 选择/不选择所有飞机
        /// </summary>
        private void OnSelectAllButtonClickEvent()
        {
            m_SelectAll = !m_SelectAll;
            RefreshSelectButtonImageAndText();
            // A running report is stopped, and its lights cancelled, before the selection changes.
            StopLinkedPlanesReportNumber();
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i] == null || m_FormationItems[i].NetDevice == null)
                    continue;

                m_FormationItems[i].Selected = m_SelectAll;
            }
        }

        /// <summary>
        /// 开灯按钮点击事件
        /// </summary>
        private void OnLightOnButtonClickEvent()
        {
            // Stopping comes before the selection check, so even a click with nothing selected
            // ends a running report.
            StopLinkedPlanesReportNumber();

            if (NoneDeviceSelected())
            {
                DateTime dt = DateTime.Now;
                var text = GameEntry.Localization.GetString("62008");
                GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dt).TotalSeconds >= 2.5, TipItem.TipsLevel.Normal);//2.5s后自动关闭提示
                return;
            }
            // The id range comes from DroneManager, but the message reaches only selected,
            // connected devices.
            DroneManager.GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId);
            mavlink_formation_cmd_t structure = CommunicationMgr.MavLink.GetFormationCmd_Set_RGB(0, FormationCmdMode.Program, 0x00, 0xFF, 0x00, MAV_RGB_STATUS.ON, startId, endId);
            this.TcpBroadcastMavlink(structure);
        }

        /// <summary>
        /// 关灯按钮点击事件
        /// </summary>
        private void OnLightOffButtonClickEvent()
        {
            StopLinkedPlanesReportNumber();

            if (NoneDeviceSelected())
            {
                DateTime dt = DateTime.Now;
                var text = GameEntry.Localization.GetString("62008");
                GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dt).TotalSeconds >= 2.5, TipItem.TipsLevel.Normal);//2.5s后自动关闭提示
                return;
            }
            DroneManager.GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId);
            // Same command shape as light-on, with all three colour bytes zero and status OFF.
            mavlink_formation_cmd_t structure = CommunicationMgr.MavLink.GetFormationCmd_Set_RGB(0, FormationCmdMode.Program, 0x00, 0x00, 0x00, MAV_RGB_STATUS.OFF, startId, endId);
            this.TcpBroadcastMavlink(structure);
        }

        /// <summary>
        /// 彩色按钮点击事件
        /// </summary>
        private void OnColorfulButtonClickEvent()
        {
            StopLinkedPlanesReportNumber();

            if (NoneDeviceSelected())
            {
                DateTime dt = DateTime.Now;
                var text = GameEntry.Localization.GetString("62008");
                GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dt).TotalSeconds >= 2.5, TipItem.TipsLevel.Normal);//2.5s后自动关闭提示
                return;
            }

            DroneManager.GetZeroLinkedPlaneAndStartEndId(out ushort startId, out ushort endId);
            // Colour bytes are zero and only the COLOR status differs from light-off.
            mavlink_formation_cmd_t structure = CommunicationMgr.MavLink.GetFormationCmd_Set_RGB(0, FormationCmdMode.Program, 0x00, 0x00, 0x00, MAV_RGB_STATUS.COLOR, startId, endId);
            this.TcpBroadcastMavlink(structure);
        }

        /// <summary>
        /// 汇报号码按钮点击事件
        /// </summary>
        private void OnNumberButtonClickEvent()
        {
            StopLinkedPlanesReportNumber();

            if (NoneDeviceSelected())
            {
                DateTime dt = DateTime.Now;
                var text = GameEntry.Localization.GetString("62008");
                GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dt).TotalSeconds >= 2.5, TipItem.TipsLevel.Normal);//2.5s后自动关闭提示
                return;
            }
            // Any earlier run was already stopped at the top of this method, so only one report
            // coroutine exists at a time.
            m_ReportNumberCoroutine = StartCoroutine(LinkedPlanesReportNumber());
        }

        /// <summary>
        /// 机编依次汇报号码
        /// </summary>
        private IEnumerator LinkedPlanesReportNumber()
        {
            // This array serves only as an emptiness check; the loop walks m_FormationItems. With
            // no UDP planes, nothing blinks even when items are selected.
            var planes = DroneManager.UdpPlaneDict.Values.ToArray();
            if (planes == null || planes.Length == 0)
                yield break;

            // lightOnSeconds is both the duration sent in the command and the wait before the
            // cancel. Each device takes about 1 s plus a 0.2 s gap, so five selected devices take
            // about 6 s.
            short lightOnSeconds = 1;
            WaitForSeconds waitForBreathSeconds = new WaitForSeconds(lightOnSeconds);
            WaitForSeconds waitForLightOnSeconds = new WaitForSeconds(0.2f);
            // Selection and connection are checked as each item is reached, so changes made during
            // a run affect the devices still to come.
            for (int i = 0; i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i] == null || m_FormationItems[i].NetDevice == null || !m_FormationItems[i].Selected)
                    continue;

                NetDevice netDevice = m_FormationItems[i].NetDevice;
                if (netDevice.ConncetState != NetDevice.ConnectState.Connected)
                    continue;

                // Passing the same id as start and end sends the command to this one plane only.
                ushort planeID = netDevice.PlaneID;//机编号

                // 亮灯
                mavlink_formation_cmd_t structure = CommunicationMgr.MavLink.GetFormationCmd_Set_RGB(
                    lightOnSeconds, FormationCmdMode.Program, 0xFF, 0x80, 0x00, MAV_RGB_STATUS.FAST_BLINK, planeID, planeID);
                CommunicationMgr.TCP.SendMavlinkMsg(structure, netDevice);
                yield return waitForBreathSeconds;

                // 取消灯效
                mavlink_formation_cmd_t cancelStructure = CommunicationMgr.MavLink.GetFormationCmd_Cancel_RGB(planeID, planeID);
                // A cancel is sent after the wait, and the 0.2 s gap separates it from the next
                // plane's blink.
                CommunicationMgr.TCP.SendMavlinkMsg(cancelStructure, netDevice);
                yield return waitForLightOnSeconds;
            }
        }

        private void StopLinkedPlanesReportNumber()
        {
            if (m_ReportNumberCoroutine != null)
            {
                StopCoroutine(m_ReportNumberCoroutine);

                // Cancels go to every plane in the UDP dictionary through TCP_SendML, not just the
                // selected ones, so a blink cut off mid-step is cleared too.
                var planes = DroneManager.UdpPlaneDict.Values.ToArray();
                for (int i = 0; planes != null && i < planes.Length; i++)
                {
                    ushort planeID = planes[i].PlaneID;
                    mavlink_formation_cmd_t cancelStructure = CommunicationMgr.MavLink.GetFormationCmd_Cancel_RGB(planeID, planeID);
                    planes[i].TCP_SendML(cancelStructure, true);
                }
            }
            // Cleared in both branches, so calling this when nothing is running does nothing.
            m_ReportNumberCoroutine = null;
        }

        /// <summary>
        /// 调整灯光面板初始化
        /// </summary>
        public void Initialized()
        {
            // Clearing m_Initialized makes the next OnUpdate select every device.
            m_SelectAll = m_Initialized = false;
            RefreshSelectButtonImageAndText();//刷新全选按钮图片与文本内容
        }

        public void OnUpdate(FormationItem[] formationItems)
        {
            m_FormationItems = formationItems;

            if (m_Initialized == false)
            {
                m_Initialized = true;
                OnSelectAllButtonClickEvent();
            }
        }

        /// <summary>
        /// This stops the coroutine without the dictionary-wide cancel; the loop below cancels each
        /// item's device instead.
        /// </summary>
        public void Shutdown()
        {
            if (m_ReportNumberCoroutine != null)
            {
                StopCoroutine(m_ReportNumberCoroutine);
                m_ReportNumberCoroutine = null;
            }

            //调整灯光
            m_SelectAll = m_Initialized = false;
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                // Every item is deselected, selected or not. Each one with a device gets a cancel,
                // whatever its connection state.
                m_FormationItems[i].Selected = false;

                if (m_FormationItems[i].NetDevice != null)
                {
                    NetDevice netDevice = m_FormationItems[i].NetDevice;
                    ushort planeID = netDevice.PlaneID;//机编号
                    mavlink_formation_cmd_t cancelStructure = CommunicationMgr.MavLink.GetFormationCmd_Cancel_RGB(planeID, planeID);
                    CommunicationMgr.TCP.SendMavlinkMsg(cancelStructure, netDevice);
                }
            }
            m_FormationItems = null;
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
        /// 通过Tcp广播发送Mavlink指令-根据选择的设备
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="structure"></param>
        /// <param name="isDebug"></param>
        private void TcpBroadcastMavlink<T>(T structure, bool isDebug = true) where T : struct
        {
            // Each selected device with a NetDevice that is Connected gets its own TCP send; other
            // devices are skipped without any log.
            for (int i = 0; m_FormationItems != null && i < m_FormationItems.Length; i++)
            {
                if (m_FormationItems[i] != null && m_FormationItems[i].NetDevice != null && m_FormationItems[i].Selected)
                {
                    NetDevice netDevice = m_FormationItems[i].NetDevice;
                    if (netDevice.ConncetState == NetDevice.ConnectState.Connected)
                        CommunicationMgr.TCP.SendMavlinkMsg(structure, netDevice, isDebug);
                }
            }
        }
    }
}

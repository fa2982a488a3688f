/*
 * Runs the upgrade dialog for the six package modes that OnOpen handles: app software download and
 * install, flight-controller firmware download, UWB firmware download, single-plane firmware
 * upgrade, UWB firmware upgrade, and a batch firmware upgrade across all UDP-linked planes. OnOpen
 * stores the mode and runs the matching Init method, the confirm button runs the matching Confirm
 * method, OnUpdate does each mode's per-frame polling, and OnClose runs the mode's cleanup and
 * clears the shared fields. The firmware upgrade paths send a file header over MAVLink and react
 * to file-response and plane-ack messages through listeners registered on open. They upload the
 * image on a worker task, then send an update command and finally a reboot. Single-plane handlers
 * queue dialog states that OnUpdate applies one per frame, while batch mode keeps per-plane state
 * in concurrent dictionaries that OnUpdate aggregates every frame.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;

using MAVLink;
using GameFramework;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// One form class serves every mode, so widgets such as m_CloseButton, the firmware panel,
    /// m_UpgradeStatus and m_LocalPackagePath are shared. Which of them matter at a given moment
    /// depends on m_PackageMode, and the Init methods of the upgrade modes reset them on each open.
    /// </summary>
    public class UpgradeForm : UGuiForm
    {
        /// <summary>
        /// Selects the layout the Refresh*Group methods apply and gates the file-response handlers:
        /// the header-reply branch only acts in Prepare, the transfer-result branch only in
        /// Uploading.
        /// </summary>
        protected enum UpgradeStatus : byte
        {
            Prepare = 0,          // 准备
            Uploading = 1,        // 上传文件中
            UploadSuccess = 2,    // 上传文件成功
            UploadFailure = 3,    // 上传文件失败
            Upgrading = 4,        // 升级中
            UpgradeSuccess = 5,   // 升级成功
            UpgradeFailure = 6,   // 升级失败
        }

        /// <summary>
        /// A requested dialog state, queued by the single-plane MAVLink handlers and applied later
        /// by RefreshUpgradeDialogInfoQueue during OnUpdate, so widget changes happen in the frame
        /// update rather than inside the message handler.
        /// </summary>
        protected struct UpgradeDialogInfo
        {
            public bool Active;
            public UpgradeStatus UpgradeStatus;
            public string Tips;
        }

        // 批量升级飞控固件
        private readonly ConcurrentDictionary<uint, LinkedPlane> m_LinkedPlaneDict = new ConcurrentDictionary<uint, LinkedPlane>();
        /// <summary>
        /// Used as a set of failed plane IDs, with the same ID as key and value; TryAdd keeps a
        /// plane counted once however many failure messages arrive for it.
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> m_UpgradeFailurePlaneIDDict = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// Planes that acked upgrade success or a repeat upgrade, keyed by plane ID with the serial
        /// number as value. The disconnect scan compares against these serials, so a plane that
        /// drops its link to reboot is not also counted as disconnected.
        /// </summary>
        private readonly ConcurrentDictionary<uint, string> m_RebootDict = new ConcurrentDictionary<uint, string>();
        /// <summary>
        /// Tracked planes seen without a live connection that were not in m_RebootDict at the time;
        /// only ResetBatchUpgradeFirmware clears it, so a plane that reconnects stays counted.
        /// </summary>
        private readonly ConcurrentDictionary<uint, string> m_DisconnectDict = new ConcurrentDictionary<uint, string>();

        /// <summary>
        /// Per-plane batch state. A plane gets an entry only when ConfirmBatchUpgradeFirmware sends
        /// it a header, and file responses from planes without an entry are logged and dropped.
        /// </summary>
        private readonly ConcurrentDictionary<uint, UpgradeStatus> m_UpgradeStatusDict = new ConcurrentDictionary<uint, UpgradeStatus>();
        /// <summary>
        /// Per-plane upload fraction from 0 to 1. It is passed to FileUtility.UploadingFile, and
        /// UpdateBatchUpgradeFirmwareProgress shows only the largest value.
        /// </summary>
        private readonly ConcurrentDictionary<uint, float> m_UploadProgressDict = new ConcurrentDictionary<uint, float>();
        /// <summary>
        /// The delegates returned by AddMLMsgListener are stored because RemoveListener needs those
        /// same instances on close.
        /// </summary>
        private UnityAction<MAVLinkMessage, EndPoint> m_OnBatchFileResponse = null;
        private UnityAction<MAVLinkMessage, EndPoint> m_OnBatchPlaneAck = null;
        /// <summary>
        /// One source per started upload task, queued so that ResetBatchUpgradeFirmware can cancel
        /// every upload still pending.
        /// </summary>
        private readonly ConcurrentQueue<CancellationTokenSource> m_CancelTokenSourceQueue = new ConcurrentQueue<CancellationTokenSource>();
        /// <summary>
        /// Deadline after which the close button may reappear: now plus m_BatchUpgradeTimeout when
        /// a run starts, default after a reset.
        /// </summary>
        private DateTime m_BatchUpgradeDateTime;
        /// <summary>
        /// Seconds; being a byte, it cannot exceed 255.
        /// </summary>
        private readonly byte m_BatchUpgradeTimeout = 180;

        /// <summary>
        /// Developer-mode diagnostics: OnUpdateBatchUpgradeFirmwareGroup shows this panel only
        /// while DroneMgr.DeveloperMode is set and fills the text with the counters and the
        /// accumulated log.
        /// </summary>
        [Header("批量升级测试面板")]
        [SerializeField]
        private RectTransform m_BatchUpgradeTestPanel = null;
        [SerializeField]
        private Text m_BatchUpgradeInfoText = null;
        /// <summary>
        /// Batch log lines, appended by the handlers only in developer mode and cleared on every
        /// reset.
        /// </summary>
        private readonly StringBuilder m_BatchUpgradeStringBuilder = new StringBuilder();

        /// <summary>
        /// Returns all batch state to empty. It runs on open, on every confirm (so a retry starts
        /// from nothing) and on close. The loop takes the queue count once and dequeues that many
        /// sources, cancelling each; a failed TryDequeue yields null, which the null-conditional
        /// call skips.
        /// </summary>
        private void ResetBatchUpgradeFirmware()
        {
            m_LinkedPlaneDict.Clear();
            m_UpgradeFailurePlaneIDDict.Clear();
            m_DisconnectDict.Clear();
            m_RebootDict.Clear();

            m_UpgradeStatusDict.Clear();
            m_UploadProgressDict.Clear();
            m_BatchUpgradeDateTime = default(DateTime);

            m_BatchUpgradeStringBuilder.Clear();

            // Cancelling before a queued Task.Run delegate starts keeps it from running. The
            // 2-second delay inside ignores the token, so after that point only the source handed
            // to BatchUploadFile carries the cancellation.
            for (int index = m_CancelTokenSourceQueue.Count - 1; index >= 0; index--)
            {
                m_CancelTokenSourceQueue.TryDequeue(out CancellationTokenSource source);
                source?.Cancel();
            }
        }

        /// <summary>
        /// Must be called in pairs: InitBatchUpgradeFirmware registers with true and
        /// ShutdownBatchUpgradeFirmwareGroup removes with false, and the stored delegates are the
        /// only handles RemoveListener can use.
        /// </summary>
        private void CreateOrDisposeBatchUpgradeAckListeners(bool create)
        {
            if (create)
            {
                m_OnBatchFileResponse = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_file_response_info_t>(OnBatchFileResponse);
                m_OnBatchPlaneAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_plane_ack_t>(OnBatchPlaneAck);
            }
            else
            {
                CommunicationMgr.MavLink.RemoveListener<mavlink_file_response_info_t>(m_OnBatchFileResponse);
                m_OnBatchFileResponse = null;
                CommunicationMgr.MavLink.RemoveListener<mavlink_plane_ack_t>(m_OnBatchPlaneAck);
                m_OnBatchPlaneAck = null;
            }
        }

        /// <summary>
        /// Reads the plane's state once and passes the same value to both branches, so at most one
        /// of them acts: BatchUploadFirmware only in Prepare, BatchUpgradFirmware only in
        /// Uploading. Because the value is read before the first branch runs, a
        /// Prepare-to-Uploading change made by BatchUploadFirmware does not let BatchUpgradFirmware
        /// also handle the same message.
        /// </summary>
        private void OnBatchFileResponse(mavlink_file_response_info_t fileResponseInfo, EndPoint endPoint)
        {
            if (m_PackageMode != PackageMode.BatchUpgradeFirmware)
            {
                return;
            }

            uint planeID = fileResponseInfo.plane_id;
            IPEndPoint ipEndPoint = endPoint as IPEndPoint;
            // Planes that ConfirmBatchUpgradeFirmware skipped, for example ones already on the
            // target version, have no entry here.
            if (!m_UpgradeStatusDict.TryGetValue(key: planeID, value: out UpgradeStatus upgradeStatus))
            {
                Debug.Log($"批量升级固件时,固件升级状态字典内不存在PlaneID:{planeID},IP:{ipEndPoint}的飞机!");
                return;
            }

            BatchUploadFirmware(fileResponseInfo, upgradeStatus, planeID, ipEndPoint);

            BatchUpgradFirmware(fileResponseInfo, upgradeStatus, planeID, ipEndPoint);
        }

        /// <summary>
        /// Handles the reply to the file header. Code 2 moves the plane to Uploading and starts a
        /// delayed upload task. Code 3 skips the upload and sends the update command at once. Codes
        /// 4 and 5 mark the plane failed. Any other code is ignored and the plane stays in Prepare.
        /// </summary>
        private void BatchUploadFirmware(mavlink_file_response_info_t fileResponseInfo, UpgradeStatus upgradeStatus, uint planeID, IPEndPoint ipEndPoint)
        {
            if (upgradeStatus != UpgradeStatus.Prepare)
            {
                return;
            }

            string log;
            if (!m_LinkedPlaneDict.TryGetValue(planeID, out LinkedPlane linkedPlane))
            {
                log = $"准备批量上传固件时,m_LinkedPlaneDict内找不到PlaneID:{planeID},IP:{ipEndPoint}的飞机!";
                Debug.Log(log);
                if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                return;
            }

            switch (fileResponseInfo.target_info)
            {
                case 2:
                    {
                        // The state changes before the task is queued, so a second code-2 reply
                        // for the same plane finds Uploading and does not start another upload.
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.Uploading;
                        m_UploadProgressDict[planeID] = 0f;
                        CancellationTokenSource source = new CancellationTokenSource();
                        m_CancelTokenSourceQueue.Enqueue(source);

                        // The address bytes are read here and captured by the task, so the upload
                        // uses the address the plane had when the reply arrived.
                        byte[] ipAddressBytes = linkedPlane.IPAddressBytes;
                        // The token passed to Task.Run stops the delegate only if the source is
                        // cancelled before it starts. The same source goes on to BatchUploadFile.
                        // The port argument repeats BatchUploadFile's default.
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            BatchUploadFile(source, m_LocalPackagePath, planeID, ipAddressBytes, 8866);
                        }, source.Token);

                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机文件信息验证成功,开始传输固件!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                case 3:
                    {
                        // Progress is set to 1 so the shared bar can reach 100 percent even though
                        // no upload happens. The outcome then arrives as a plane ack with cmd 12
                        // in OnBatchPlaneAck.
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UploadSuccess;
                        m_UploadProgressDict[planeID] = 1f;
                        // This is the same update command that is sent after a successful
                        // transfer, because a plane that already holds a file with the same md5
                        // can go straight to upgrading.
                        mavlink_plane_command_t updateCmd = CommunicationMgr.MavLink.Plane_Cmd_Update(linkedPlane.PlaneID);
                        linkedPlane.TCP_SendML(updateCmd, true);

                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机内存在相同的md5文件,开始升级固件!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                case 4:
                    {
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UploadFailure;
                        m_UploadProgressDict[planeID] = 0f;
                        // The plane counts toward upgradeFailureCount in the frame update. Its
                        // state stays UploadFailure, so both branches ignore any later file
                        // response from it.
                        m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机建立Tcp失败!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                case 5:
                    {
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UploadFailure;
                        m_UploadProgressDict[planeID] = 0f;
                        m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机需要关闭舞步文件!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles transfer-result replies for uploading planes. Codes 0, 1, 2 and 4 mark the plane
        /// failed. Code 3 marks it UploadSuccess and sends the update command over TCP, and the
        /// upgrade outcome then comes back as a plane ack. Unlike the Prepare branch this never
        /// writes m_UploadProgressDict, so a failed plane keeps its last upload fraction.
        /// </summary>
        private void BatchUpgradFirmware(mavlink_file_response_info_t fileResponseInfo, UpgradeStatus upgradeStatus, uint planeID, IPEndPoint ipEndPoint)
        {
            if (upgradeStatus != UpgradeStatus.Uploading)
            {
                return;
            }

            string log;
            switch (fileResponseInfo.target_info)
            {
                case 0:
                    {
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UploadFailure;
                        m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机固件传输错误!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                case 1:
                    {
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UploadFailure;
                        m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机传输的固件大小不一致!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                case 2:
                    {
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UploadFailure;
                        m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机传输的固件md5不一致!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                case 3:
                    {
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UploadSuccess;
                        if (!m_LinkedPlaneDict.TryGetValue(planeID, out LinkedPlane linkedPlane))
                        {
                            Debug.LogError($"准备批量升级固件时,m_LinkedPlaneDict内找不到PlaneID:{planeID},IP:{ipEndPoint}的飞机!");
                            return;
                        }

                        // The command uses the LinkedPlane's own PlaneID, which
                        // ConfirmBatchUpgradeFirmware also used as this dictionary's key.
                        mavlink_plane_command_t updateCmd = CommunicationMgr.MavLink.Plane_Cmd_Update(linkedPlane.PlaneID);
                        linkedPlane.TCP_SendML(updateCmd, true);

                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机固件传输成功,开始升级固件!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                case 4:
                    {
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UploadFailure;
                        m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机建立Tcp失败!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
            }
        }

        /// <summary>
        /// Batch ack handling: only cmd 12 changes state, cmd 24 is only logged, and any other cmd
        /// is dropped. Result 0 records a failure. Result 1 records the plane in m_RebootDict and
        /// sends a reboot command. Result 2 records it in m_RebootDict without sending one. Other
        /// results leave the plane untouched.
        /// </summary>
        private void OnBatchPlaneAck(mavlink_plane_ack_t t, EndPoint endPoint)
        {
            if (m_PackageMode != PackageMode.BatchUpgradeFirmware)
            {
                return;
            }

            uint planeID = t.plane_id;
            byte cmd = t.cmd;
            byte result = t.result;

            IPEndPoint ipEndPoint = endPoint as IPEndPoint;

            //关机命令
            if (cmd == 24)
            {
                Debug.Log($"批量升级固件成功,PlaneID:{planeID},IP:{ipEndPoint}即将重启!");
                return;
            }

            // 升级回复
            if (cmd != 12)
            {
                return;
            }

            // This looks the plane up in m_LinkedPlaneDict instead of m_UpgradeStatusDict;
            // ConfirmBatchUpgradeFirmware fills both for the same planes.
            if (!m_LinkedPlaneDict.TryGetValue(planeID, out LinkedPlane linkedPlane))
            {
                Debug.LogError($"获取批量升级固件的结果时,m_LinkedPlaneDict内找不到PlaneID:{planeID},IP:{ipEndPoint}的飞机!");
                return;
            }

            string log;
            switch (result)
            {
                //升级失败
                case 0:
                    {
                        m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UpgradeFailure;
                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机固件升级失败!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                //升级成功,需重启飞机
                case 1:
                    {
                        // The serial number stored here lets the disconnect scan skip this plane
                        // once it drops its link during the reboot.
                        m_RebootDict.TryAdd(planeID, linkedPlane.SN);
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UpgradeSuccess;

                        //重启飞机
                        mavlink_plane_command_t shutdownCmd = CommunicationMgr.MavLink.Plane_Cmd_SHUTDOWN_REBOOT(0, linkedPlane.PlaneID);
                        linkedPlane.TCP_SendML(shutdownCmd, true);

                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机固件升级成功,即将重启飞机!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
                //重复升级
                case 2:
                    {
                        // A repeat upgrade is tallied exactly like a success, so a plane that
                        // already holds this image ends up on the success side of the completion
                        // count.
                        m_RebootDict.TryAdd(planeID, linkedPlane.SN);
                        m_UpgradeStatusDict[planeID] = UpgradeStatus.UpgradeSuccess;
                        log = $"批量升级固件时,PlaneID:{planeID},IP:{ipEndPoint}的飞机重复升级固件!";
                        Debug.Log(log);
                        if (GameEntry.DroneMgr.DeveloperMode) { m_BatchUpgradeStringBuilder.AppendLine(log); }
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs inside the Task.Run started for a code-2 reply. An empty path, a missing file or
        /// empty address bytes fail at once. Otherwise FileUtility.UploadingFile gets the plane's
        /// cancellation source, m_UploadProgressDict, maxUploadCount 3 and timeoutMilliseconds
        /// 1000. A false result only adds the plane to the failure set; its m_UpgradeStatusDict
        /// entry stays Uploading.
        /// </summary>
        private async void BatchUploadFile(CancellationTokenSource source, string filePath, uint planeID, byte[] ipAddressBytes, int port = 8866)
        {
            if (string.IsNullOrEmpty(value: filePath) || !File.Exists(path: filePath) || ipAddressBytes == null || ipAddressBytes.Length == 0)
            {
                //上传文件失败
                m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                return;
            }

            // Building an IPAddress from bytes requires an array of length 4 or 16; any other
            // length throws.
            IPAddress ipAddress = new IPAddress(address: ipAddressBytes);

            bool success = await FileUtility.UploadingFile(cancelTokenSource: source, filePath: filePath, planeID: planeID, ipAddress: ipAddress, port: port, uploadProgressDict: m_UploadProgressDict, maxUploadCount: 3, timeoutMilliseconds: 1000);
            if (!success)
            {
                //上传文件失败
                m_UpgradeFailurePlaneIDDict.TryAdd(planeID, planeID);
                return;
            }
        }

        //-----------------------------批量升级飞控固件 ----------------------------------
        private void InitBatchUpgradeFirmware(UpgradePackage upgradePackage)
        {
            // Batch-mode setup on open. Listeners are registered before the reset, the version
            // panel is shown, and the local image path is fixed to Firmware.img under
            // persistentDataPath/Firmware, the same file ConfirmDownloadFirmware downloads to.
            m_FirmwareInfo = upgradePackage.PackageInfo as FirmwareInfo;

            CreateOrDisposeBatchUpgradeAckListeners(true);
            // The reset also cancels any upload sources left over from an earlier run.
            ResetBatchUpgradeFirmware();

            m_TitleText.text = GameEntry.Localization.GetString("12307");
            m_DownloadedPackage = false;
            m_UpgradeStatus = UpgradeStatus.Prepare;
            m_CloseButton.gameObject.SetActive(true);
            m_UnderstandButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(true);
            m_DownloadingGroup.gameObject.SetActive(false);
            m_UpgradeFirmwareGroup.gameObject.SetActive(false);

            string directory = string.Format("{0}/Firmware/", Application.persistentDataPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            m_LocalPackagePath = directory + "Firmware.img";

            // A placeholder is shown when the package has no version; slashes in a real version
            // become dots, so "1/2/3" is shown as "1.2.3".
            string versionDefault = "0.0.0.0.0.0.0.0";
            string version = string.IsNullOrEmpty(m_FirmwareInfo.version) ? versionDefault : m_FirmwareInfo.version;
            version = version.Replace("/", ".");

            // Bytes are converted to MiB and shown with no decimals: 3,407,872 bytes is 3.25,
            // shown as "3".
            float fullSize = (float)m_FirmwareInfo.fullsize / 1024f / 1024f;
            m_VersionText.text = GameEntry.Localization.GetString("41020") + version;
            m_FullSizeText.text = string.Format(GameEntry.Localization.GetString("12217"), string.Format("{0:F0}", fullSize));
            m_UpgradeContentText.text = m_FirmwareInfo.records;
            m_ConfirmButtonText.text = GameEntry.Localization.GetString("12221");
        }

        /// <summary>
        /// Per-frame aggregation for batch mode. It first records tracked planes whose NetDevice is
        /// missing or whose ConncetState is not 2 and that are not rebooting. It then counts
        /// rebooted, failed and disconnected planes, and a disconnected plane that also failed is
        /// counted only once. When every tracked plane falls into one of these groups it shows the
        /// final layout. Finally it updates the shared bar and, once the deadline passes, brings
        /// back the close button.
        /// </summary>
        private void OnUpdateBatchUpgradeFirmwareGroup()
        {
            #region 1 获取断开连接且未重启的飞机
            //获取断开连接且未重启的飞机
            LinkedPlane[] array = m_LinkedPlaneDict.Values.ToArray();
            for (int i = 0; i < array.Length; i++)
            {
                LinkedPlane linkedPlane = array[i];
                // A missing NetDevice counts the same as a lost connection.
                if (linkedPlane == null || linkedPlane.NetDevice == null || linkedPlane.NetDevice.ConncetState != 2)
                {
                    bool exist = false;
                    // The match is by serial number, not plane ID, against the planes that acked
                    // success or a repeat upgrade.
                    string[] snArray = m_RebootDict.Values.ToArray();
                    for (int j = 0; j < snArray.Length; j++)
                    {
                        if (linkedPlane.SN == snArray[j])
                        {
                            exist = true;
                            break;
                        }
                    }

                    if (!exist)
                    {
                        ushort planeID = linkedPlane.PlaneID;
                        m_DisconnectDict.TryAdd((uint)planeID, linkedPlane.SN);
                    }
                }
            }
            #endregion

            #region 2 完成批量升级
            int rebootCount = m_RebootDict.Count;
            int upgradeFailureCount = m_UpgradeFailurePlaneIDDict.Count;
            // Example: planes 1 and 2 are disconnected and plane 2 has also failed;
            // disconnectCount is 1, so plane 2 is counted once in completeCount.
            int disconnectCount = m_DisconnectDict.Keys.Count(id => !m_UpgradeFailurePlaneIDDict.ContainsKey(id));
            int completeCount = rebootCount + upgradeFailureCount + disconnectCount;

            bool developerMode = GameEntry.DroneMgr.DeveloperMode;
            if (m_BatchUpgradeTestPanel.gameObject.activeSelf != developerMode)
            {
                m_BatchUpgradeTestPanel.gameObject.SetActive(value: developerMode);
            }

            if (developerMode)
            {
                string info = $"linkedPlaneCount={m_LinkedPlaneDict.Count}," +
                              $"rebootCount={rebootCount}," +
                              $"upgradeFailureCount={upgradeFailureCount}," +
                              $"disconnectCount={disconnectCount}," +
                              $"completeCount={completeCount}";
                m_BatchUpgradeInfoText.text = $"{info}\n{m_BatchUpgradeStringBuilder}";
            }

            // With an empty m_LinkedPlaneDict, as when every plane already had the version, this
            // condition stays false, so the run never reaches a final layout here.
            if (m_LinkedPlaneDict.Count > 0 && m_LinkedPlaneDict.Count == completeCount)
            {
                // The run counts as a success only when no failures were counted, and disconnected
                // planes count on the success side. Example: with 5 planes, 4 rebooted and 1
                // failed, completeCount is 5 but 4 + 0 is not 5, so the failure layout is shown.
                UpgradeStatus upgradeStatus = (rebootCount + disconnectCount) == completeCount ? UpgradeStatus.UpgradeSuccess : UpgradeStatus.UpgradeFailure;
                RefreshBatchUpgradeFirmwareGroup(active: true, upgradeStatus: upgradeStatus, tips: null);
            }

            // This runs after the completion check. It only acts in the four states before
            // Upgrading, so it cannot overwrite a final layout set just above.
            UpdateBatchUpgradeFirmwareProgress();

            #endregion

            #region 3 超时显示关闭按钮
            // The deadline is not checked while the form-wide status is still Prepare. It only
            // takes effect once the progress update or the completion check has moved the status
            // on.
            if (m_UpgradeStatus != UpgradeStatus.Prepare)
            {
                // Deadline minus now, so the value turns negative m_BatchUpgradeTimeout seconds
                // after the run started.
                TimeSpan span = m_BatchUpgradeDateTime - DateTime.Now;
                if (span.TotalSeconds <= 0 && !m_CloseButton.gameObject.activeSelf)
                {
                    m_CloseButton.gameObject.SetActive(value: true);
                }
            }
            #endregion
        }

        /// <summary>
        /// Called from OnClose in batch mode: it removes both listeners, then cancels pending
        /// uploads and clears all per-plane state.
        /// </summary>
        private void ShutdownBatchUpgradeFirmwareGroup()
        {
            //重置ACK监听
            CreateOrDisposeBatchUpgradeAckListeners(false);

            ResetBatchUpgradeFirmware();
        }

        /// <summary>
        /// Starts a batch run; the retry button also calls it. It takes a snapshot of
        /// DroneMgr.UdpPlaneDict and refuses to start when two planes share a PlaneID, showing a
        /// tip that ends after 2.5 s. Otherwise it sends a file header over TCP to each plane that
        /// the version rule selects and tracks only those planes. Their replies arrive in
        /// OnBatchFileResponse.
        /// </summary>
        private void ConfirmBatchUpgradeFirmware()
        {
            ResetBatchUpgradeFirmware();

            LinkedPlane[] linkedPlaneArray = GameEntry.DroneMgr.UdpPlaneDict.Values.ToArray();
            // Plane IDs key every batch dictionary, so two planes with the same ID would collapse
            // into one entry.
            bool existSamePlaneID = ExistSamePlaneID(linkedPlaneArray);
            if (existSamePlaneID)
            {
                m_BatchUpgradeDateTime = default(DateTime);
                //存在相同的PlaneID
                DateTime startDateTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("62502");
                GameEntry.ShowMessageMgr.ShowTip(
                    content: tips,
                    func: () =>
                    {
                        // The tip's predicate becomes true once 2.5 s have passed since
                        // startDateTime, which was captured at the refusal.
                        TimeSpan times = DateTime.Now - startDateTime;
                        return times.TotalSeconds >= 2.5d;
                    },
                    tipsLevel: TipItem.TipsLevel.Info);
                return;
            }

            // The deadline is only set when a run actually starts; after a refusal it stays
            // default.
            m_BatchUpgradeDateTime = DateTime.Now.AddSeconds(m_BatchUpgradeTimeout);
            m_CloseButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(false);
            RefreshBatchUpgradeFirmwareGroup(active: true, upgradeStatus: UpgradeStatus.Prepare, tips: null);

            // 发送上传文件头信息
            string versionDefault = "0.0.0.0.0.0.0.0";
            string version = string.IsNullOrEmpty(m_FirmwareInfo.version) ? versionDefault : m_FirmwareInfo.version;

            // Slashes and dots are removed to leave a digit string. The placeholder becomes eight
            // zeros, and "0/0/1/2/0/3/0/5" becomes "00120305".
            string softVer = version.Replace("/", ".").Replace(".", string.Empty);
            string fileName = "Firmware.img";
            byte[] md5Bytes = Modules.Communication.MavlinkCUtil.ToMD5Bytes(m_FirmwareInfo.md5);
            byte[] fileNames = Encoding.UTF8.GetBytes(fileName);
            for (int index = linkedPlaneArray.Length - 1; index >= 0; index--)
            {
                LinkedPlane linkedPlane = linkedPlaneArray[index];

                // Each number is zero-padded to four digits: SystemVersion 12 and FirmwareVersion
                // 305 give "00120305", which can be compared with the package string above.
                string softwareVersion = $"{linkedPlane.SystemVersion:D4}{linkedPlane.FirmwareVersion:D4}";
                // For digit strings of equal length, CompareTo orders them the same way as the
                // numbers they spell. Developer mode skips only planes on exactly this version, so
                // it can also push an older image; normal mode also skips newer planes. Example: a
                // plane at "00120306" against a package at "00120305" is skipped normally but
                // upgraded in developer mode.
                bool available = GameEntry.DroneMgr.DeveloperMode ? softwareVersion.CompareTo(softVer) == 0 : softwareVersion.CompareTo(softVer) >= 0;
                if (available)
                {
                    continue;
                }

                ushort planeID = linkedPlane.PlaneID;
                // Only planes that get a header are tracked, so the completion count in the frame
                // update covers just these planes.
                m_LinkedPlaneDict.TryAdd((uint)planeID, linkedPlane);
                m_UpgradeStatusDict.TryAdd((uint)planeID, UpgradeStatus.Prepare);
                m_UploadProgressDict.TryAdd((uint)planeID, 0f);

                // The header is the first step: the plane's code-2 or code-3 reply in
                // BatchUploadFirmware decides whether an upload follows or the update command is
                // sent directly.
                mavlink_file_heads_t heads = CommunicationMgr.MavLink.FileHeads(
                     fileSize: m_FirmwareInfo.fullsize,
                     channel_width: null, version: null, plane_id: linkedPlane.PlaneID, flag: 0, sender_id: null,
                     md5: md5Bytes, filenames: fileNames);

                linkedPlane.TCP_SendML(heads, true);
            }
            Debug.Log(string.Format("升级固件前发送文件头信息: version={0},fileName={1},md5={2},fullSize={3}!", m_FirmwareInfo.version, fileName, m_FirmwareInfo.md5, m_FirmwareInfo.fullsize));
        }

        /// <summary>
        /// Shows one bar for the whole batch using the largest per-plane upload fraction, and the
        /// bar never moves backwards because the fill is the larger of its current value and that
        /// maximum. At 100 percent it switches to the Upgrading layout, which resets the fill to 0,
        /// and after that this method does nothing because Upgrading is not among the accepted
        /// states. Example: fractions 0.4, 0.7 and 0 with a fill of 0.5 give 0.7, shown as 70.
        /// </summary>
        private void UpdateBatchUpgradeFirmwareProgress()
        {
            if (m_UpgradeStatus == UpgradeStatus.Prepare ||
                m_UpgradeStatus == UpgradeStatus.Uploading ||
                m_UpgradeStatus == UpgradeStatus.UploadSuccess ||
                m_UpgradeStatus == UpgradeStatus.UploadFailure)
            {
                if (m_UploadProgressDict.Count > 0)
                {
                    uint[] planeIDArray = m_UploadProgressDict.Keys.ToArray();
                    float[] uploadProgressArray = m_UploadProgressDict.Values.ToArray();

                    float maxUploadProgress = 0f;
                    // Starting from 0 with index -1 leaves the bar as the layout set it until some
                    // plane reports a fraction above 0.
                    int maxUploadProgressIndex = -1;
                    for (int i = 0; i < planeIDArray.Length; i++)
                    {
                        if (uploadProgressArray[i] > maxUploadProgress)
                        {
                            maxUploadProgress = uploadProgressArray[i];
                            maxUploadProgressIndex = i;
                        }
                    }

                    if (maxUploadProgressIndex != -1 && m_UpgradeStatusDict.ContainsKey(planeIDArray[maxUploadProgressIndex]))
                    {
                        m_UpgradeProgressBg.enabled = true;

                        //刷新上传文件或更新固件进度
                        float oldFill = m_UpgradeProgressImage.fillAmount;
                        float currentFill = oldFill > maxUploadProgress ? oldFill : maxUploadProgress;
                        currentFill = Mathf.Clamp(currentFill, 0f, 1f);
                        m_UpgradeProgressImage.fillAmount = currentFill;
                        float currentPercent = currentFill * 100f;
                        m_UpgradeProgressText.text = string.Format(GameEntry.Localization.GetString("12322"), string.Format("{0:F0}", currentPercent));

                        if (currentPercent >= 100f)
                        {
                            //显示升级中
                            RefreshBatchUpgradeFirmwareGroup(active: true, upgradeStatus: UpgradeStatus.Upgrading, tips: null);
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Returns true at the first PlaneID already seen, and a null array counts as having no
        /// duplicates. Example: IDs 3, 7, 3 return true on the third element.
        /// </summary>
        private bool ExistSamePlaneID(LinkedPlane[] linkedPlanes)
        {
            Dictionary<ushort, LinkedPlane> linkedPlaneDict = new Dictionary<ushort, LinkedPlane>();
            for (int i = 0; linkedPlanes != null && i < linkedPlanes.Length; i++)
            {
                LinkedPlane linkedPlane = linkedPlanes[i];
                ushort planeID = linkedPlane.PlaneID;
                if (linkedPlaneDict.ContainsKey(planeID)) { return true; }

                linkedPlaneDict.Add(planeID, linkedPlane);
            }

            return false;
        }


        /// <summary>
        /// Stores the form-wide status and applies the matching layout to the shared firmware
        /// panel; when active is false it hides the panel and closes the form. Unlike the
        /// single-plane and UWB variants it never writes m_UploadFailure. Failure layouts swap in
        /// the failure sprite and show the retry and close buttons, the success layout shows the
        /// acknowledge button, and wherever tips are shown a null or empty value falls back to a
        /// localized default.
        /// </summary>
        private void RefreshBatchUpgradeFirmwareGroup(bool active, UpgradeStatus upgradeStatus, string tips)
        {
            m_UpgradeStatus = upgradeStatus;
            m_UpgradeFirmwareGroup.gameObject.SetActive(active);
            if (!active)
            {
                Close(true, 0.3f);
                return;
            }

            switch (upgradeStatus)
            {
                case UpgradeStatus.Prepare:
                case UpgradeStatus.Uploading:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        // The background is restyled as well as enabled, because the failure
                        // layouts resize it to 100×100 and give it the failure sprite.
                        m_UpgradeProgressBg.enabled = true;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -37.5F);
                        m_UpgradeProgressText.color = new Color(0.0745f, 0.1922f, 0.2588f, 1f);
                        // The initial text formats 0 with two decimals; later progress updates use
                        // whole percents.
                        m_UpgradeProgressText.text = string.Format(GameEntry.Localization.GetString("12322"), string.Format("{0:F2}", 0));

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UploadSuccess:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12327") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UploadFailure:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -85f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(100, 100);
                        m_UpgradeProgressBg.color = new Color(1, 1, 1, 1);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgFailureSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -70f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12328") : tips;

                        // The retry button shown here makes OnReUpgradeButtonClickEvent rerun
                        // ConfirmBatchUpgradeFirmware from scratch in batch mode.
                        m_ReUpgradeButton.gameObject.SetActive(true);
                        m_ReUpgradeButtonText.text = GameEntry.Localization.GetString("12329");

                        m_CloseButton.gameObject.SetActive(value: true);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.Upgrading:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = GameEntry.Localization.GetString("12327");

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UpgradeSuccess:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12335");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12336");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12337");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12330") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_CloseButton.gameObject.SetActive(value: false);
                        // Only the success layout shows the acknowledge button, whose handler just
                        // closes the form.
                        m_UnderstandButton.gameObject.SetActive(value: true);
                        break;
                    }
                case UpgradeStatus.UpgradeFailure:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -85f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(100, 100);
                        m_UpgradeProgressBg.color = new Color(1, 1, 1, 1);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgFailureSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -70f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12331") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(true);
                        m_ReUpgradeButtonText.text = GameEntry.Localization.GetString("12333");

                        m_CloseButton.gameObject.SetActive(value: true);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        //-----------------------------升级飞控固件 ----------------------------------

        [Header("升级飞控固件弹窗")]
        [SerializeField]
        private RectTransform m_UpgradeFirmwareGroup = null;
        [SerializeField]
        private Text m_UpgradeTip01Text = null;
        [SerializeField]
        private Text m_UpgradeTip02Text = null;
        [SerializeField]
        private Text m_UpgradeTip03Text = null;
        /// <summary>
        /// This image serves both as the progress bar background and, in failure layouts, as a
        /// 100×100 failure icon, so every layout rewrites its position, size, colour and sprite.
        /// </summary>
        [SerializeField]
        private Image m_UpgradeProgressBg = null;
        [SerializeField]
        private Sprite m_ProgressBgDefaultSprite = null;
        [SerializeField]
        private Sprite m_ProgressBgFailureSprite = null;
        [SerializeField]
        private Image m_UpgradeProgressImage = null;
        [SerializeField]
        private Text m_UpgradeProgressText = null;
        [Space(3f)]
        [SerializeField]
        private Button m_ReUpgradeButton = null;
        [SerializeField]
        private Text m_ReUpgradeButtonText = null;

        /// <summary>
        /// Single-plane dialog states waiting to be applied. A new queue replaces it on open and on
        /// close, which drops any stale states from an earlier run.
        /// </summary>
        private ConcurrentQueue<UpgradeDialogInfo> m_UpgradeDialogQueue = new ConcurrentQueue<UpgradeDialogInfo>();
        private UnityAction<MAVLinkMessage, EndPoint> m_OnFileResponse = null;
        private UnityAction<MAVLinkMessage, EndPoint> m_OnPlaneAck = null;

        /// <summary>
        /// UploadFile sets this on failure and the Refresh layouts set it from their state. While
        /// it is true, or while no plane is linked, the frame update keeps the close button
        /// visible.
        /// </summary>
        private bool m_UploadFailure = false;
        private Progress<float> m_UploadProgress = null;
        /// <summary>
        /// Latest fraction reported by the single-plane upload; UpdateUpgradeFirmwareProgress reads
        /// it each frame while the status is Uploading.
        /// </summary>
        private float m_RealUploadProgress = 0f;
        /// <summary>
        /// Form-wide status shared by the single-plane, UWB and batch paths. Every Refresh*Group
        /// method writes it, and the Init methods of those modes set it to Prepare.
        /// </summary>
        private UpgradeStatus m_UpgradeStatus = UpgradeStatus.Uploading;

        /// <summary>
        /// Both properties read through GameEntry.DroneMgr on every access, so they follow
        /// whichever plane is linked at the moment; the code treats LinkedPlane as possibly null.
        /// </summary>
        private LinkedManager LinkedManager { get { return GameEntry.DroneMgr.LinkedManager; } }
        private LinkedPlane LinkedPlane { get { return GameEntry.DroneMgr.LinkedPlane; } }

        /// <summary>
        /// Single-plane retry, decided by the form-wide status. After an upload failure it returns
        /// to Uploading and reruns the upload after 2 s without sending a new header. After an
        /// upgrade failure it sends the upgrade request again without uploading. Any other status
        /// does nothing.
        /// </summary>
        private void ReUpgradeFirmware()
        {
            if (m_UpgradeStatus == UpgradeStatus.UploadFailure)
            {
                RefreshUpgradeFirmwareGroup(active: true, upgradeStatus: UpgradeStatus.Uploading, tips: null);

                // With no linked plane the bytes are null, and UploadFile then fails at once and
                // sets m_UploadFailure.
                byte[] ipAddressBytes = LinkedPlane?.IPAddressBytes;
                Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    UploadFile(m_LocalPackagePath, ipAddressBytes, 8866);
                });
                return;
            }

            if (m_UpgradeStatus == UpgradeStatus.UpgradeFailure)
            {
                RefreshUpgradeFirmwareGroup(active: true, upgradeStatus: UpgradeStatus.Upgrading, tips: null);
                LinkedManager.UpgradeFirmware();
                return;
            }
        }

        /// <summary>
        /// The same pairing rule as the batch listeners applies: InitUpgradeFirmware registers them
        /// and ShutdownUpgradeFirmwareGroup removes them through the stored delegates.
        /// </summary>
        private void CreateOrDisposeUpgradeAckListeners(bool create)
        {
            if (create)
            {
                m_OnFileResponse = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_file_response_info_t>(OnFileResponse);
                m_OnPlaneAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_plane_ack_t>(OnPlaneAck);
            }
            else
            {
                CommunicationMgr.MavLink.RemoveListener<mavlink_file_response_info_t>(m_OnFileResponse);
                m_OnFileResponse = null;
                CommunicationMgr.MavLink.RemoveListener<mavlink_plane_ack_t>(m_OnPlaneAck);
                m_OnPlaneAck = null;
            }
        }

        /// <summary>
        /// Single-plane counterpart of OnBatchFileResponse. It keys off the form-wide
        /// m_UpgradeStatus rather than a per-plane entry and does not check which plane sent the
        /// reply. Neither branch writes m_UpgradeStatus; they enqueue dialog states, and the status
        /// changes only when RefreshUpgradeDialogInfoQueue applies one.
        /// </summary>
        private void OnFileResponse(mavlink_file_response_info_t fileResponseInfo, EndPoint endPoint)
        {
            if (m_PackageMode != PackageMode.UpgradeFirmware)
            {
                return;
            }

            uint planeID = fileResponseInfo.plane_id;
            IPEndPoint ipEndPoint = endPoint as IPEndPoint;

            UploadFirmware(fileResponseInfo, planeID, ipEndPoint);

            UpgradFirmware(fileResponseInfo, planeID, ipEndPoint);
        }

        /// <summary>
        /// Reply to the header sent by ConfirmUpgradeFirmware, handled only in Prepare. Code 2
        /// starts the upload on a worker task after 2 s and queues the Uploading layout. Code 3
        /// asks LinkedManager to upgrade at once and queues UploadSuccess. Codes 4 and 5 queue
        /// UploadFailure with a localized tip. Other codes are ignored.
        /// </summary>
        private void UploadFirmware(mavlink_file_response_info_t fileResponseInfo, uint planeID, IPEndPoint ipEndPoint)
        {
            if (m_UpgradeStatus != UpgradeStatus.Prepare)
            {
                return;
            }

            UpgradeDialogInfo dialogInfo;
            switch (fileResponseInfo.target_info)
            {
                case 2:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机文件信息验证成功,开始传输固件!", planeID, ipEndPoint));
                        // The address comes from whichever plane is linked now; if none is linked
                        // it is null and UploadFile fails.
                        byte[] ipAddressBytes = LinkedPlane?.IPAddressBytes;
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            UploadFile(m_LocalPackagePath, ipAddressBytes, 8866);
                        });
                        // The status becomes Uploading only when this entry is dequeued in the
                        // frame update; from then on transfer results go to UpgradFirmware.
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.Uploading, Tips = null };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                case 3:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机内存在相同md5文件,开始升级固件!", planeID, ipEndPoint));
                        LinkedManager.UpgradeFirmware();
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UploadSuccess, Tips = null };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                case 4:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机建立Tcp失败!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UploadFailure, Tips = GameEntry.Localization.GetString("12324") };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                case 5:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机需要关闭舞步文件!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UploadFailure, Tips = GameEntry.Localization.GetString("12323") };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Transfer result while Uploading. Codes 0, 1, 2 and 4 queue UploadFailure, each with its
        /// own localized tip. Code 3 queues UploadSuccess and then asks LinkedManager to start the
        /// upgrade, whose outcome comes back through OnPlaneAck.
        /// </summary>
        private void UpgradFirmware(mavlink_file_response_info_t fileResponseInfo, uint planeID, IPEndPoint ipEndPoint)
        {
            if (m_UpgradeStatus != UpgradeStatus.Uploading)
            {
                return;
            }

            UpgradeDialogInfo dialogInfo;
            switch (fileResponseInfo.target_info)
            {
                case 0:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机固件传输错误!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UploadFailure, Tips = GameEntry.Localization.GetString("12324") };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                case 1:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机传输的固件大小不一致!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UploadFailure, Tips = GameEntry.Localization.GetString("12325") };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                case 2:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机传输的固件md5不一致!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UploadFailure, Tips = GameEntry.Localization.GetString("12326") };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                case 3:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机固件传输成功,开始升级固件!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UploadSuccess, Tips = null };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        LinkedManager.UpgradeFirmware();
                        break;
                    }
                case 4:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机建立Tcp失败!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UploadFailure, Tips = GameEntry.Localization.GetString("12324") };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
            }
        }

        /// <summary>
        /// Single-plane ack handling with the same cmd filter as the batch version. Result 0 queues
        /// UpgradeFailure. Result 1 asks LinkedManager for a shutdown-or-reboot with type 0 and
        /// queues UpgradeSuccess. Result 2 queues UpgradeSuccess without a reboot. The plane ID
        /// appears only in the log text.
        /// </summary>
        private void OnPlaneAck(mavlink_plane_ack_t t, EndPoint endPoint)
        {
            if (m_PackageMode != PackageMode.UpgradeFirmware)
            {
                return;
            }

            uint planeID = t.plane_id;
            byte cmd = t.cmd;
            byte result = t.result;

            IPEndPoint ipEndPoint = endPoint as IPEndPoint;

            //关机命令
            if (cmd == 24)
            {
                Debug.Log(string.Format("设备升级飞控固件成功,设备PlaneID:{0},IP:{1}即将重启!", planeID, ipEndPoint));
                return;
            }

            // 升级回复
            if (cmd != 12)
            {
                return;
            }

            UpgradeDialogInfo dialogInfo;
            switch (result)
            {
                //升级失败
                case 0:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机固件升级失败!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UpgradeFailure, Tips = null };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                //升级成功,需重启飞机
                case 1:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机固件升级成功,即将重启飞机!", planeID, ipEndPoint));
                        LinkedManager.SystemShutdownOrReboot(type: 0);
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UpgradeSuccess, Tips = null };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
                //重复升级
                case 2:
                    {
                        Debug.Log(string.Format("设备升级飞控固件时,PlaneID:{0},IP:{1}的飞机重复升级固件!", planeID, ipEndPoint));
                        dialogInfo = new UpgradeDialogInfo() { Active = true, UpgradeStatus = UpgradeStatus.UpgradeSuccess, Tips = null };
                        m_UpgradeDialogQueue.Enqueue(dialogInfo);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on a worker thread started by Task.Run and blocks that thread on uploadTask.Result
        /// until FileUtility.UploadingFile finishes, using maxUploadCount 3 and timeoutMilliseconds
        /// 1000. Bad input or a false result sets m_UploadFailure, and a false result also shows a
        /// tip that ends after 2.5 s. A successful upload leaves the dialog unchanged; the
        /// transfer-result reply in UpgradFirmware moves it on.
        /// </summary>
        private void UploadFile(string filePath, byte[] ipAddressBytes, int port = 8866)
        {
            if (string.IsNullOrEmpty(value: filePath) || !File.Exists(path: filePath) || ipAddressBytes == null || ipAddressBytes.Length == 0)
            {
                //上传文件失败
                m_UploadFailure = true;
                return;
            }

            IPAddress ipAddress = new IPAddress(address: ipAddressBytes);

            m_UploadProgress = null;
            // This is created on a thread-pool thread with no synchronization context, so the
            // Progress handler also runs on the thread pool; it only stores the latest value for
            // the frame update to read.
            m_UploadProgress = new Progress<float>((float value) => { m_RealUploadProgress = value; });
            Task<bool> uploadTask = FileUtility.UploadingFile(filePath: filePath, ipAddress: ipAddress, port: port, progress: m_UploadProgress, maxUploadCount: 3, timeoutMilliseconds: 1000);
            m_UploadFailure = !uploadTask.Result;
            if (m_UploadFailure)
            {
                //上传文件失败
                DateTime startDateTime = DateTime.Now;
                string tips = GameEntry.Localization.GetString("12332");
                GameEntry.ShowMessageMgr.ShowTip(
                    content: tips,
                    func: () =>
                    {
                        TimeSpan times = DateTime.Now - startDateTime;
                        return times.TotalSeconds >= 2.5d;
                    },
                    tipsLevel: TipItem.TipsLevel.Info);
                return;
            }
        }

        //-----------------------------升级飞控固件初始化 ----------------------------------
        private void InitUpgradeFirmware(UpgradePackage upgradePackage)
        {
            // Single-plane setup on open. The local image path is the Firmware.img that
            // ConfirmDownloadFirmware downloads to.
            m_FirmwareInfo = upgradePackage.PackageInfo as FirmwareInfo;

            // The queue is replaced before the listeners are added, so no reply can land in a
            // queue that is about to be discarded.
            m_UpgradeDialogQueue = new ConcurrentQueue<UpgradeDialogInfo>();
            CreateOrDisposeUpgradeAckListeners(true);

            m_TitleText.text = GameEntry.Localization.GetString("12307");
            m_DownloadedPackage = false;
            m_UpgradeStatus = UpgradeStatus.Prepare;
            m_CloseButton.gameObject.SetActive(true);
            m_UnderstandButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(true);
            m_DownloadingGroup.gameObject.SetActive(false);
            m_UpgradeFirmwareGroup.gameObject.SetActive(false);

            string directory = string.Format("{0}/Firmware/", Application.persistentDataPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            m_LocalPackagePath = directory + "Firmware.img";

            string versionDefault = "0.0.0.0.0.0.0.0";
            string version = string.IsNullOrEmpty(m_FirmwareInfo.version) ? versionDefault : m_FirmwareInfo.version;
            version = version.Replace("/", ".");

            float fullSize = (float)m_FirmwareInfo.fullsize / 1024f / 1024f;
            m_VersionText.text = GameEntry.Localization.GetString("41020") + version;
            m_FullSizeText.text = string.Format(GameEntry.Localization.GetString("12217"), string.Format("{0:F0}", fullSize));
            m_UpgradeContentText.text = m_FirmwareInfo.records;
            m_ConfirmButtonText.text = GameEntry.Localization.GetString("12221");
        }

        /// <summary>
        /// Progress runs first, then at most one queued dialog state is applied per frame, so
        /// several queued replies take several frames to show, in arrival order.
        /// </summary>
        private void OnUpdateUpgradeFirmwareGroup()
        {
            UpdateUpgradeFirmwareProgress();

            RefreshUpgradeDialogInfoQueue();
        }

        /// <summary>
        /// The listeners are removed first; the new empty queue then drops any states not yet
        /// shown.
        /// </summary>
        private void ShutdownUpgradeFirmwareGroup()
        {
            CreateOrDisposeUpgradeAckListeners(false);
            m_UpgradeDialogQueue = new ConcurrentQueue<UpgradeDialogInfo>();
        }

        /// <summary>
        /// Starts a single-plane upgrade. It clears the last progress, hides the version panel and
        /// shows the Prepare layout, which also clears m_UploadFailure. It then sends the file
        /// header through LinkedManager with fileType 0, and the plane's reply arrives in
        /// UploadFirmware.
        /// </summary>
        private void ConfirmUpgradeFirmware()
        {
            m_UploadProgress = null;
            m_RealUploadProgress = 0f;
            m_CloseButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(false);
            RefreshUpgradeFirmwareGroup(active: true, upgradeStatus: UpgradeStatus.Prepare, tips: null);

            // 发送上传文件头信息
            string fileName = "Firmware.img";
            byte[] md5Bytes = Modules.Communication.MavlinkCUtil.ToMD5Bytes(m_FirmwareInfo.md5);
            byte[] fileNames = Encoding.UTF8.GetBytes(fileName);
            LinkedManager.FirmwareFileHeads(m_FirmwareInfo.fullsize, fileType: 0, md5Bytes: md5Bytes, fileNameBytes: fileNames);
            Debug.Log(string.Format("升级飞控固件前发送文件头信息: version={0},fileName={1},md5={2},fullSize={3}!", m_FirmwareInfo.version, fileName, m_FirmwareInfo.md5, m_FirmwareInfo.fullsize));
        }

        /// <summary>
        /// Keeps the close button visible while the upload has failed or no plane is linked,
        /// whatever the status. The bar only moves while Uploading: the fraction times 100, clamped
        /// to 0..100. Example: 0.537 gives a fill of 0.537 and the text 54.
        /// </summary>
        private void UpdateUpgradeFirmwareProgress()
        {
            if (m_UploadFailure || LinkedPlane == null)
            {
                if (!m_CloseButton.gameObject.activeSelf)
                {
                    m_CloseButton.gameObject.SetActive(true);
                }
            }

            if (m_UpgradeStatus != UpgradeStatus.Uploading)
            {
                return;
            }

            m_UpgradeProgressBg.enabled = true;

            //刷新上传文件或更新固件进度
            float currentPercent = m_RealUploadProgress * 100f;
            currentPercent = Mathf.Clamp(currentPercent, 0f, 100f);
            m_UpgradeProgressImage.fillAmount = currentPercent / 100f;
            m_UpgradeProgressText.text = string.Format(GameEntry.Localization.GetString("12322"), string.Format("{0:F0}", currentPercent));
        }

        /// <summary>
        /// Applies one queued state per call; the Count check means an empty queue returns quietly
        /// instead of reaching the failed-dequeue log.
        /// </summary>
        private void RefreshUpgradeDialogInfoQueue()
        {
            if (m_UpgradeDialogQueue.Count == 0)
            {
                return;
            }

            if (!m_UpgradeDialogQueue.TryDequeue(out UpgradeDialogInfo dialogInfo))
            {
                Debug.LogError("刷新更新飞控固件返回的消息队列时,从m_UpgradeDialogQueue获取的消息失败!");
                return;
            }

            RefreshUpgradeFirmwareGroup(dialogInfo.Active, dialogInfo.UpgradeStatus, dialogInfo.Tips);
        }

        /// <summary>
        /// The layouts match the batch variant, except that each branch also writes
        /// m_UploadFailure: true for UploadFailure and UpgradeFailure, false otherwise. This keeps
        /// the close-button rule in UpdateUpgradeFirmwareProgress in line with the layout on
        /// screen.
        /// </summary>
        private void RefreshUpgradeFirmwareGroup(bool active, UpgradeStatus upgradeStatus, string tips)
        {
            m_UpgradeStatus = upgradeStatus;
            m_UpgradeFirmwareGroup.gameObject.SetActive(active);
            if (!active)
            {
                Close(true, 0.3f);
                return;
            }

            switch (upgradeStatus)
            {
                case UpgradeStatus.Prepare:
                case UpgradeStatus.Uploading:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = true;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -37.5F);
                        m_UpgradeProgressText.color = new Color(0.0745f, 0.1922f, 0.2588f, 1f);
                        m_UpgradeProgressText.text = string.Format(GameEntry.Localization.GetString("12322"), string.Format("{0:F2}", 0));

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_UploadFailure = false;
                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UploadSuccess:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12327") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_UploadFailure = false;
                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UploadFailure:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -85f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(100, 100);
                        m_UpgradeProgressBg.color = new Color(1, 1, 1, 1);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgFailureSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -70f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12328") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(true);
                        m_ReUpgradeButtonText.text = GameEntry.Localization.GetString("12329");

                        // Setting the flag here means a failure shown from a queued reply keeps
                        // the close button on in later frames as well.
                        m_UploadFailure = true;
                        m_CloseButton.gameObject.SetActive(value: true);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.Upgrading:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = GameEntry.Localization.GetString("12327");

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_UploadFailure = false;
                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UpgradeSuccess:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12335");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12336");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12337");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12330") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_UploadFailure = false;
                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: true);
                        break;
                    }
                case UpgradeStatus.UpgradeFailure:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -85f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(100, 100);
                        m_UpgradeProgressBg.color = new Color(1, 1, 1, 1);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgFailureSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -70f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12331") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(true);
                        m_ReUpgradeButtonText.text = GameEntry.Localization.GetString("12333");

                        m_UploadFailure = true;
                        m_CloseButton.gameObject.SetActive(value: true);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Sets up the UWB upgrade panel. Unlike the flight-controller modes it registers no
        /// MAVLink listeners, and the local file is HG_UWB.bin, the name ConfirmDownloadUWBFirmware
        /// downloads to. The size is shown with two decimals: 1,572,864 bytes is shown as 1.50.
        /// </summary>
        public void InitUpgradeUWBFirmware(UpgradePackage upgradePackage)
        {
            m_UWBFirmwareInfo = upgradePackage.PackageInfo as UWBFirmwareInfo;
            m_TitleText.text = GameEntry.Localization.GetString("12344");
            m_DownloadedPackage = false;
            m_UpgradeStatus = UpgradeStatus.Prepare;
            m_CloseButton.gameObject.SetActive(true);
            m_UnderstandButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(true);
            m_DownloadingGroup.gameObject.SetActive(false);
            m_UpgradeFirmwareGroup.gameObject.SetActive(false);

            string directory = string.Format("{0}/Firmware/", Application.persistentDataPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            m_LocalPackagePath = directory + "HG_UWB.bin";

            string versionDefault = "0.0.0.0.0.0.0.0";
            string version = string.IsNullOrEmpty(m_UWBFirmwareInfo.version) ? versionDefault : m_UWBFirmwareInfo.version;
            version = version.Replace("/", ".");

            float fullSize = (float)m_UWBFirmwareInfo.fullsize / 1024f / 1024f;
            m_VersionText.text = GameEntry.Localization.GetString("41020") + version;
            m_FullSizeText.text = string.Format(GameEntry.Localization.GetString("12217"), string.Format("{0:F2}", fullSize));
            m_UpgradeContentText.text = m_UWBFirmwareInfo.records;
            m_ConfirmButtonText.text = GameEntry.Localization.GetString("12221");
        }
        /// <summary>
        /// UWB progress is driven by time alone; no reply is read here.
        /// </summary>
        private void OnUpdateUpgradeUWBFirmwareGroup()
        {
            UpdateUpgradeUWBFirmwareProgress();
        }

        /// <summary>
        /// Clearing the deadline is the only cleanup, since this mode holds no listeners.
        /// </summary>
        private void ShutdownUpgradeUWBFirmwareGroup()
        {
            m_UpgradeUWBDateTime = default(DateTime);
        }

        /// <summary>
        /// Length in seconds of the UWB countdown: the bar fills over this span and the success
        /// layout appears when it ends.
        /// </summary>
        private readonly int m_UpgradeUWBWaitTime = 120;
        private DateTime m_UpgradeUWBDateTime;
        /// <summary>
        /// This is also the UWB retry action. It sets the deadline 120 s ahead, shows Uploading,
        /// and asks StationModule to send the file with downgrade set to true. Nothing reports back
        /// to this form, so completion is decided by time in UpdateUpgradeUWBFirmwareProgress.
        /// </summary>
        private void ConfirmUpgradeUWBFirmware()
        {
            m_UpgradeUWBDateTime = DateTime.Now.AddSeconds(m_UpgradeUWBWaitTime);
            m_CloseButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(false);
            RefreshUpgradeUWBFirmwareGroup(active: true, upgradeStatus: UpgradeStatus.Uploading, tips: null);

            // 发送上传文件头信息
            GameEntry.StationModule.SendUpgradeStation(filePath: m_LocalPackagePath, downgrade: true);
        }

        /// <summary>
        /// Acts only while Uploading. Once the deadline has passed it shows UpgradeSuccess with a
        /// localized tip, and that status change stops further calls from doing anything.
        /// </summary>
        private void UpdateUpgradeUWBFirmwareProgress()
        {
            if (m_UpgradeStatus != UpgradeStatus.Uploading)
            {
                return;
            }

            TimeSpan span = m_UpgradeUWBDateTime - DateTime.Now;
            // The countdown ends on the first frame where the remaining time is below zero, not at
            // exactly zero.
            if (span.TotalSeconds < 0)
            {
                string text = GameEntry.Localization.GetString("12345");
                RefreshUpgradeUWBFirmwareGroup(active: true, upgradeStatus: UpgradeStatus.UpgradeSuccess, tips: text);
                return;
            }

            m_UpgradeProgressBg.enabled = true;

            //刷新上传文件或更新固件进度
            float currentPercent = (100f - (float)(span.TotalSeconds / m_UpgradeUWBWaitTime) * 100f);
            currentPercent = Mathf.Clamp(currentPercent, 0f, 100f);
            m_UpgradeProgressImage.fillAmount = currentPercent / 100f;
            m_UpgradeProgressText.text = string.Format(GameEntry.Localization.GetString("12322"), string.Format("{0:F0}", currentPercent));
        }

        /// <summary>
        /// A copy of the single-plane layouts, including the m_UploadFailure writes; the UWB flow
        /// in this class only reaches Uploading and UpgradeSuccess.
        /// </summary>
        private void RefreshUpgradeUWBFirmwareGroup(bool active, UpgradeStatus upgradeStatus, string tips)
        {
            m_UpgradeStatus = upgradeStatus;
            m_UpgradeFirmwareGroup.gameObject.SetActive(active);
            if (!active)
            {
                Close(true, 0.3f);
                return;
            }

            switch (upgradeStatus)
            {
                case UpgradeStatus.Prepare:
                case UpgradeStatus.Uploading:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = true;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -37.5F);
                        m_UpgradeProgressText.color = new Color(0.0745f, 0.1922f, 0.2588f, 1f);
                        m_UpgradeProgressText.text = string.Format(GameEntry.Localization.GetString("12322"), string.Format("{0:F2}", 0));

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_UploadFailure = false;
                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UploadSuccess:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12327") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_UploadFailure = false;
                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UploadFailure:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -85f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(100, 100);
                        m_UpgradeProgressBg.color = new Color(1, 1, 1, 1);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgFailureSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -70f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12328") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(true);
                        m_ReUpgradeButtonText.text = GameEntry.Localization.GetString("12329");

                        m_UploadFailure = true;
                        m_CloseButton.gameObject.SetActive(value: true);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.Upgrading:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = GameEntry.Localization.GetString("12327");

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_UploadFailure = false;
                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                case UpgradeStatus.UpgradeSuccess:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12335");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12336");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12337");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -88f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(480, 24);
                        m_UpgradeProgressBg.color = new Color(0, 0, 0, 0.6f);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgDefaultSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, 0f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12330") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(false);
                        m_ReUpgradeButtonText.text = null;

                        m_UploadFailure = false;
                        m_CloseButton.gameObject.SetActive(value: false);
                        m_UnderstandButton.gameObject.SetActive(value: true);
                        break;
                    }
                case UpgradeStatus.UpgradeFailure:
                    {
                        m_UpgradeTip01Text.text = GameEntry.Localization.GetString("12319");
                        m_UpgradeTip02Text.text = GameEntry.Localization.GetString("12320");
                        m_UpgradeTip03Text.text = GameEntry.Localization.GetString("12321");

                        m_UpgradeProgressBg.enabled = false;
                        m_UpgradeProgressBg.rectTransform.anchoredPosition = new Vector2(0f, -85f);
                        m_UpgradeProgressBg.rectTransform.sizeDelta = new Vector2(100, 100);
                        m_UpgradeProgressBg.color = new Color(1, 1, 1, 1);
                        m_UpgradeProgressBg.overrideSprite = m_ProgressBgFailureSprite;
                        m_UpgradeProgressImage.fillAmount = 0f;

                        m_UpgradeProgressText.rectTransform.anchoredPosition = new Vector2(0f, -70f);
                        m_UpgradeProgressText.color = new Color(1f, 0f, 0f, 1f);
                        m_UpgradeProgressText.text = string.IsNullOrEmpty(tips) ? GameEntry.Localization.GetString("12331") : tips;

                        m_ReUpgradeButton.gameObject.SetActive(true);
                        m_ReUpgradeButtonText.text = GameEntry.Localization.GetString("12333");

                        m_UploadFailure = true;
                        m_CloseButton.gameObject.SetActive(value: true);
                        m_UnderstandButton.gameObject.SetActive(value: false);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        //-----------------------------软件升级相关--------------------------------------

        [Header("关闭升级界面")]
        [SerializeField] private Button m_CloseButton = null;
        [SerializeField] private Button m_UnderstandButton = null;

        [Header("版本信息")]
        [SerializeField]
        private RectTransform m_VersionInfoGroup = null;
        [SerializeField]
        private Text m_TitleText = null;
        [SerializeField]
        private Text m_VersionText = null;
        [SerializeField]
        private Text m_FullSizeText = null;
        [SerializeField]
        private Text m_UpgradeContentText = null;
        [SerializeField]
        private Button m_ConfirmButton = null;
        [SerializeField]
        private Text m_ConfirmButtonText = null;

        [Header("下载进度")]
        [SerializeField]
        private RectTransform m_DownloadingGroup = null;
        [SerializeField]
        private Image m_DownloadProgressImage = null;
        [SerializeField]
        private Text m_DownloadProgressText = null;

        /// <summary>
        /// Path of the current mode's package file. Each Init or Confirm method sets it, and it is
        /// cleared on close or after a failed md5 check.
        /// </summary>
        private string m_LocalPackagePath = null;
        /// <summary>
        /// Set once the download poll reports a complete file, which stops further polling in
        /// UpdateDownloadProgress.
        /// </summary>
        private bool m_DownloadedPackage = false;
        /// <summary>
        /// Reset to UpgradeSoftware on close; every listener and OnUpdate branch checks it before
        /// acting.
        /// </summary>
        private PackageMode m_PackageMode = PackageMode.UpgradeSoftware;
        private UpgradePackage m_UpgradePackage = null;
        private SoftwareInfo m_SoftwareInfo = null;
        private FirmwareInfo m_FirmwareInfo = null;
        private UWBFirmwareInfo m_UWBFirmwareInfo = null;
        /// <summary>
        /// Kept so that a later completed download stops the earlier install coroutine before
        /// starting a new one.
        /// </summary>
        private Coroutine m_InstallPackageCoroutine = null;

        public PackageMode PackageMode { get { return m_PackageMode; } }

        #region Unity Callback

        /// <summary>
        /// Buttons are wired once per form instance here, not on every open, so their listeners are
        /// not added twice.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData: userData);

            ButtonsAddListener();
        }

        /// <summary>
        /// Expects an UpgradePackage; anything else logs a warning and leaves the form open with
        /// whatever content it last had.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData: userData);

            UpgradePackage upgradePackage = userData as UpgradePackage;
            if (upgradePackage == null)
            {
                Log.Warning("Invalid userData when open UpgradeForm.");
                return;
            }

            m_UpgradePackage = upgradePackage;
            m_PackageMode = upgradePackage.PackageMode;
            FadeInAlpha(0.3f);
            switch (m_PackageMode)
            {
                case PackageMode.UpgradeSoftware:
                    {
                        InitSoftwareInfo(upgradePackage);
                        break;
                    }
                case PackageMode.DownloadFirmware:
                    {
                        InitFirmwareInfo(upgradePackage);
                        break;
                    }
                case PackageMode.DownloadUWBFirmware:
                    {
                        InitUWBFirmwareInfo(upgradePackage);
                        break;
                    }
                case PackageMode.UpgradeFirmware:
                    {
                        InitUpgradeFirmware(upgradePackage);
                        break;
                    }
                case PackageMode.UpgradeUWBFirmware:
                    {
                        InitUpgradeUWBFirmware(upgradePackage);
                        break;
                    }
                case PackageMode.BatchUpgradeFirmware:
                    {
                        InitBatchUpgradeFirmware(upgradePackage);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Download progress runs in every mode but returns early unless a download is under way.
        /// Each of the three upgrade modes gets its own per-frame work, and the form finally closes
        /// itself if the form it was opened for is gone.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            UpdateDownloadProgress();

            if (m_PackageMode == PackageMode.UpgradeFirmware)
            {
                OnUpdateUpgradeFirmwareGroup();
            }

            if (m_PackageMode == PackageMode.UpgradeUWBFirmware)
            {
                OnUpdateUpgradeUWBFirmwareGroup();
            }

            if (m_PackageMode == PackageMode.BatchUpgradeFirmware)
            {
                OnUpdateBatchUpgradeFirmwareGroup();
            }

            CloseWhenRelatedFormInvalid();
        }

        /// <summary>
        /// The mode-specific cleanup must run before m_PackageMode is reset below, because the
        /// switch reads it; otherwise listeners and upload sources would be left behind.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown: isShutdown, userData: userData);

            switch (m_PackageMode)
            {
                case PackageMode.UpgradeFirmware:
                    {
                        ShutdownUpgradeFirmwareGroup();
                        break;
                    }
                case PackageMode.UpgradeUWBFirmware:
                    {
                        ShutdownUpgradeUWBFirmwareGroup();
                        break;
                    }
                case PackageMode.BatchUpgradeFirmware:
                    {
                        ShutdownBatchUpgradeFirmwareGroup();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            m_PackageMode = PackageMode.UpgradeSoftware;
            m_UpgradePackage = null;
            m_SoftwareInfo = null;
            m_FirmwareInfo = null;
            m_UWBFirmwareInfo = null;
            m_LocalPackagePath = null;
            m_DownloadedPackage = false;
        }

        protected virtual void ButtonsAddListener()
        {
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);
            m_UnderstandButton.onClick.AddListener(OnUnderstandButtonClickEvent);

            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
            m_ReUpgradeButton.onClick.AddListener(OnReUpgradeButtonClickEvent);
        }

        /// <summary>
        /// Closing sets the matching Ignore flag on GameEntry.Http first; all three upgrade modes
        /// share IgnoreUpgradeFirmware.
        /// </summary>
        private void OnCloseButtonClickEvent()
        {
            switch (m_PackageMode)
            {
                case PackageMode.UpgradeSoftware:
                    {
                        GameEntry.Http.IgnoreUpgradeSoftware = true;
                        break;
                    }
                case PackageMode.DownloadFirmware:
                    {
                        GameEntry.Http.IgnoreDownloadFirmware = true;
                        break;
                    }
                case PackageMode.DownloadUWBFirmware:
                    {
                        GameEntry.Http.IgnoreDownloadUWBFirmware = true;
                        break;
                    }
                case PackageMode.UpgradeFirmware:
                case PackageMode.UpgradeUWBFirmware:
                case PackageMode.BatchUpgradeFirmware:
                    {
                        GameEntry.Http.IgnoreUpgradeFirmware = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            Close(true, 0.3f);
        }

        private void OnUnderstandButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// Each mode sets the same Ignore flag the close button would, then runs its Confirm
        /// method.
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            switch (m_PackageMode)
            {
                case PackageMode.UpgradeSoftware:
                    {
                        GameEntry.Http.IgnoreUpgradeSoftware = true;
                        ConfirmUpgradeSoftware();
                        break;
                    }
                case PackageMode.DownloadFirmware:
                    {
                        GameEntry.Http.IgnoreDownloadFirmware = true;
                        ConfirmDownloadFirmware();
                        break;
                    }
                case PackageMode.DownloadUWBFirmware:
                    {
                        GameEntry.Http.IgnoreDownloadUWBFirmware = true;
                        ConfirmDownloadUWBFirmware();
                        break;
                    }
                case PackageMode.UpgradeFirmware:
                    {
                        GameEntry.Http.IgnoreUpgradeFirmware = true;
                        ConfirmUpgradeFirmware();
                        break;
                    }
                case PackageMode.UpgradeUWBFirmware:
                    {
                        GameEntry.Http.IgnoreUpgradeFirmware = true;
                        ConfirmUpgradeUWBFirmware();
                        break;
                    }
                case PackageMode.BatchUpgradeFirmware:
                    {
                        GameEntry.Http.IgnoreUpgradeFirmware = true;
                        ConfirmBatchUpgradeFirmware();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// UWB and batch retries rerun their Confirm methods in full, single-plane mode retries
        /// only the failed step through ReUpgradeFirmware, and other modes have no retry.
        /// </summary>
        private void OnReUpgradeButtonClickEvent()
        {
            switch (m_PackageMode)
            {
                case PackageMode.UpgradeFirmware:
                    {
                        ReUpgradeFirmware();
                        break;
                    }
                case PackageMode.UpgradeUWBFirmware:
                    {
                        ConfirmUpgradeUWBFirmware();
                        break;
                    }
                case PackageMode.BatchUpgradeFirmware:
                    {
                        ConfirmBatchUpgradeFirmware();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Polls the downloaded file each frame in the three download modes. It returns early once
        /// the download is marked complete, when the mode has no package info or URL, or while the
        /// download panel is hidden, which is how it waits for the Confirm method. When the
        /// reported fraction reaches 1, software mode starts the install coroutine and the firmware
        /// modes show the acknowledge button and a finished message.
        /// </summary>
        private void UpdateDownloadProgress()
        {
            PackageInfo packageInfo = null;
            if (m_PackageMode == PackageMode.UpgradeSoftware) { packageInfo = m_SoftwareInfo; }
            else if (m_PackageMode == PackageMode.DownloadFirmware) { packageInfo = m_FirmwareInfo; }
            else if (m_PackageMode == PackageMode.DownloadUWBFirmware) { packageInfo = m_UWBFirmwareInfo; }

            if (m_DownloadedPackage || packageInfo == null || string.IsNullOrEmpty(value: packageInfo.storeurl) || !m_DownloadingGroup.gameObject.activeSelf)
            {
                return;
            }

            //刷新下载进度
            float percent = FileUtility.DownloadProgress(filePath: m_LocalPackagePath, targetSize: packageInfo.fullsize);
            // Example: a fraction of 0.456 fills 0.456 of the bar and is shown as 46%.
            m_DownloadedPackage = percent >= 1f;
            m_DownloadProgressImage.fillAmount = percent;
            percent *= 100f;
            m_DownloadProgressText.text = GameEntry.Localization.GetString("12223") + string.Format("{0:F0}%", percent);
            if (m_DownloadedPackage)
            {
                switch (m_PackageMode)
                {
                    case PackageMode.UpgradeSoftware:
                        {
                            if (m_InstallPackageCoroutine != null)
                            {
                                StopCoroutine(routine: m_InstallPackageCoroutine);
                            }
                            m_InstallPackageCoroutine = StartCoroutine(InstallPackage());
                            break;
                        }
                    case PackageMode.DownloadFirmware:
                        {
                            m_UnderstandButton.gameObject.SetActive(value: true);
                            m_DownloadProgressText.text = GameEntry.Localization.GetString("12338");
                            break;
                        }
                    case PackageMode.DownloadUWBFirmware:
                        {
                            m_UnderstandButton.gameObject.SetActive(value: true);
                            m_DownloadProgressText.text = GameEntry.Localization.GetString("12338");
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        #endregion

        /// <summary>
        /// Shows the app's own version when the package has none, then deletes earlier installer
        /// files from persistentDataPath.
        /// </summary>
        private void InitSoftwareInfo(UpgradePackage upgradePackage)
        {
            m_SoftwareInfo = upgradePackage.PackageInfo as SoftwareInfo;

            m_TitleText.text = GameEntry.Localization.GetString("12218");
            m_DownloadedPackage = false;
            m_CloseButton.gameObject.SetActive(true);
            m_UnderstandButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(true);
            m_DownloadingGroup.gameObject.SetActive(false);
            m_UpgradeFirmwareGroup.gameObject.SetActive(false);

            string version = string.IsNullOrEmpty(m_SoftwareInfo.version) ? Application.version : m_SoftwareInfo.version;
            float fullSize = (float)m_SoftwareInfo.fullsize / 1024f / 1024f;
            m_VersionText.text = string.Format(GameEntry.Localization.GetString("12216"), version);
            m_FullSizeText.text = string.Format(GameEntry.Localization.GetString("12217"), string.Format("{0:F0}", fullSize));
            m_UpgradeContentText.text = m_SoftwareInfo.records;
            m_ConfirmButtonText.text = GameEntry.Localization.GetString("12221");

            DeleteOldVersionFiles();
        }

        /// <summary>
        /// Deletes top-level .apk files on Android, or .exe files on other platforms, whose
        /// lowercased name starts with a fixed prefix; other files and subfolders are left alone.
        /// </summary>
        private void DeleteOldVersionFiles()
        {
            string seachPattern = Application.platform == RuntimePlatform.Android ? "*.apk" : "*.exe";

            DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath);
            FileInfo[] fileInfos = directoryInfo.GetFiles(searchPattern: seachPattern, searchOption: SearchOption.TopDirectoryOnly);
            if (fileInfos == null || fileInfos.Length == 0)
            {
                return;
            }

            for (int i = fileInfos.Length - 1; i >= 0; i--)
            {
                if (fileInfos[i].Name.ToLower().StartsWith("hula"))
                {
                    File.Delete(fileInfos[i].FullName);
                }
            }
        }


        /// <summary>
        /// Needs a file name and URL, or it closes. On macOS it closes without downloading. On
        /// Windows the user picks a folder, and cancelling or picking a missing folder closes the
        /// form; elsewhere the file goes to persistentDataPath. It then starts the HTTP download
        /// and shows the download panel, which lets UpdateDownloadProgress start polling.
        /// </summary>
        private void ConfirmUpgradeSoftware()
        {
            if (m_SoftwareInfo == null || string.IsNullOrEmpty(value: m_SoftwareInfo.filename) || string.IsNullOrEmpty(value: m_SoftwareInfo.storeurl))
            {
                Debug.LogError("升级软件界面软件下载需要的地址和文件名为空值!");
                Close(true, 0.3f);
                return;
            }

            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                Close(true, 0.3f);
                return;
            }

            string folder;
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                folder = DialogUtility.OpenFolderDialogOnWindows(title: GameEntry.Localization.GetString("12235"));
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    Close(true, 0.3f);
                    return;
                }
            }
            else
            {
                folder = Application.persistentDataPath;
            }
            m_LocalPackagePath = folder + "/" + m_SoftwareInfo.filename;

            DownloadUtility.GetHttpClientResponse(url: m_SoftwareInfo.storeurl, filePath: m_LocalPackagePath, fullSize: m_SoftwareInfo.fullsize);
            m_CloseButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(false);
            m_DownloadingGroup.gameObject.SetActive(true);
        }

        /// <summary>
        /// Coroutine started when the download poll reports completion. It waits until the file is
        /// no longer occupied, then checks the md5. A bad file is deleted and the form returns to
        /// the version panel so the user can confirm again; a good file goes to the platform
        /// installer.
        /// </summary>
        private IEnumerator InstallPackage()
        {
            bool isOccupied = true;
            WaitForSeconds seconds = new WaitForSeconds(0.3f);
            while (isOccupied)
            {
                // The check runs before each 0.3 s wait, so there is always at least one wait even
                // if the file is free at once.
                isOccupied = FileUtility.CheckFileOccupied(filePath: m_LocalPackagePath);
                yield return seconds;
            }
            Debug.Log(string.Format("安装包下载完成,开始安装! {0:HH:mm:ss}", DateTime.Now));

            // When the package carries no md5, the value stored under the LocalPackageMD5Info
            // setting is used instead.
            string md5 = string.IsNullOrEmpty(m_SoftwareInfo.md5) ? GameEntry.Setting.GetString("LocalPackageMD5Info") : m_SoftwareInfo.md5;
            bool checkFullFile = FileUtility.CheckFullFile(filePath: m_LocalPackagePath, full: md5);
            if (!checkFullFile)
            {
                //删除错误的安装包
                if (File.Exists(path: m_LocalPackagePath))
                {
                    File.Delete(path: m_LocalPackagePath);
                }
                m_LocalPackagePath = null;
                string text = GameEntry.Localization.GetString("12222");
                GameEntry.ShowMessageMgr.ShowBlackTip(content: text, duration: 2.5f);
                m_DownloadedPackage = false;
                m_DownloadProgressImage.fillAmount = 0f;
                m_DownloadProgressText.text = null;
                m_VersionInfoGroup.gameObject.SetActive(true);
                m_DownloadingGroup.gameObject.SetActive(false);

                yield break;
            }

            m_DownloadedPackage = false;
            m_DownloadProgressImage.fillAmount = 0f;
            m_DownloadProgressText.text = null;
            m_VersionInfoGroup.gameObject.SetActive(true);
            m_DownloadingGroup.gameObject.SetActive(false);
            InstallPackageOnAndroidOrWindows();
        }

        /// <summary>
        /// Finds an update module component in the scene, or instantiates one from Resources as a
        /// child of this form, and closes if neither works. Windows and Android hand the local path
        /// to their installer call, other platforms only log, and every path ends by closing the
        /// form.
        /// </summary>
        private void InstallPackageOnAndroidOrWindows()
        {
            com.zalbevia.f09.update.UpdateModule UpdateModule = UnityEngine.Object.FindObjectOfType<com.zalbevia.f09.update.UpdateModule>();
            // Unity's bool check on the component also treats a destroyed instance as missing.
            if (!UpdateModule)
            {
                com.zalbevia.f09.update.UpdateModule item = Resources.Load<com.zalbevia.f09.update.UpdateModule>("UpdateModulePrefab/update_module");
                if (item == null)
                {
                    Debug.LogWarning(message: "加载Resources资源UpdateModulePrefab/update_module失败!");
                    Close(true, 0.3f);
                    return;
                }
                else
                {
                    UpdateModule = Instantiate(item, transform);
                }
            }

            if (UpdateModule == null)
            {
                Debug.LogWarning(message: "更新模块UpdateModule为空, 不能更新软件!");
                Close(true, 0.3f);
                return;
            }

            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    {
                        UpdateModule.OpenWindowsInstallPackage(exe_path: m_LocalPackagePath);
                        Debug.Log(message: "下载完成后调用Windows自动安装的功能!");
                        Close(true, 0.3f);
                        break;
                    }
                case RuntimePlatform.Android:
                    {
                        UpdateModule.OpenAndroidInstallPackage(apk_path: m_LocalPackagePath);
                        Debug.Log(message: "下载完成后调用Android自动安装的功能!");
                        Close(true, 0.3f);
                        break;
                    }
                default:
                    {
                        Debug.Log(message: "下载完成后调用其它系统自动安装的功能!");
                        Close(true, 0.3f);
                        break;
                    }
            }
        }

        //-----------------------------固件下载下载 ----------------------------------
        private void InitFirmwareInfo(UpgradePackage upgradePackage)
        {
            // Download prompt for flight-controller firmware; this method leaves
            // m_LocalPackagePath alone, and ConfirmDownloadFirmware sets it.
            m_FirmwareInfo = upgradePackage.PackageInfo as FirmwareInfo;

            m_TitleText.text = GameEntry.Localization.GetString("12346");
            m_DownloadedPackage = false;
            m_CloseButton.gameObject.SetActive(true);
            m_UnderstandButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(true);
            m_DownloadingGroup.gameObject.SetActive(false);
            m_UpgradeFirmwareGroup.gameObject.SetActive(false);

            string versionDefault = "0.0.0.0.0.0.0.0";
            string version = string.IsNullOrEmpty(m_FirmwareInfo.version) ? versionDefault : m_FirmwareInfo.version;
            version = version.Replace("/", ".");

            float fullSize = (float)m_FirmwareInfo.fullsize / 1024f / 1024f;
            m_VersionText.text = GameEntry.Localization.GetString("41020") + version;
            m_FullSizeText.text = string.Format(GameEntry.Localization.GetString("12217"), string.Format("{0:F0}", fullSize));
            m_UpgradeContentText.text = m_FirmwareInfo.records;
            m_ConfirmButtonText.text = GameEntry.Localization.GetString("12305");
        }

        /// <summary>
        /// Requires a version, an md5 and a URL. It writes the package info through ExternalData
        /// before downloading and deletes any previous Firmware.img so the progress poll does not
        /// read the old file. It then downloads to the path that the firmware upgrade modes later
        /// upload from.
        /// </summary>
        private void ConfirmDownloadFirmware()
        {
            if (m_FirmwareInfo == null || string.IsNullOrEmpty(value: m_FirmwareInfo.version) || string.IsNullOrEmpty(value: m_FirmwareInfo.md5) || string.IsNullOrEmpty(value: m_FirmwareInfo.storeurl))
            {
                Debug.LogError("升级软件界面飞控固件下载需要的地址和文件名为空值!");
                Close(true, 0.3f);
                return;
            }

            //覆写飞控固件
            GameEntry.ExternalData.OverWriteLocalPilotFirmwareInfo(firmwareInfo: m_FirmwareInfo);

            string directory = string.Format("{0}/Firmware/", Application.persistentDataPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            m_LocalPackagePath = directory + "Firmware.img";

            //删除上一个飞控固件文件
            if (File.Exists(m_LocalPackagePath))
            {
                File.Delete(m_LocalPackagePath);
            }

            DownloadUtility.GetHttpClientResponse(url: m_FirmwareInfo.storeurl, filePath: m_LocalPackagePath, fullSize: m_FirmwareInfo.fullsize);
            m_CloseButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(false);
            m_DownloadingGroup.gameObject.SetActive(true);
        }

        //-----------------------------基站固件下载----------------------------------
        private void InitUWBFirmwareInfo(UpgradePackage upgradePackage)
        {
            // Same as InitFirmwareInfo but for the UWB image, with the size shown to two decimals.
            m_UWBFirmwareInfo = upgradePackage.PackageInfo as UWBFirmwareInfo;

            m_TitleText.text = GameEntry.Localization.GetString("12347");
            m_DownloadedPackage = false;
            m_CloseButton.gameObject.SetActive(true);
            m_UnderstandButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(true);
            m_DownloadingGroup.gameObject.SetActive(false);
            m_UpgradeFirmwareGroup.gameObject.SetActive(false);

            string versionDefault = "0.0.0.0.0.0.0.0";
            string version = string.IsNullOrEmpty(m_UWBFirmwareInfo.version) ? versionDefault : m_UWBFirmwareInfo.version;
            version = version.Replace("/", ".");

            float fullSize = (float)m_UWBFirmwareInfo.fullsize / 1024f / 1024f;
            m_VersionText.text = GameEntry.Localization.GetString("41020") + version;
            m_FullSizeText.text = string.Format(GameEntry.Localization.GetString("12217"), string.Format("{0:F2}", fullSize));
            m_UpgradeContentText.text = m_UWBFirmwareInfo.records;
            m_ConfirmButtonText.text = GameEntry.Localization.GetString("12305");
        }

        /// <summary>
        /// Same flow as ConfirmDownloadFirmware, writing HG_UWB.bin, the file
        /// InitUpgradeUWBFirmware later points to.
        /// </summary>
        private void ConfirmDownloadUWBFirmware()
        {
            if (m_UWBFirmwareInfo == null || string.IsNullOrEmpty(value: m_UWBFirmwareInfo.version) || string.IsNullOrEmpty(value: m_UWBFirmwareInfo.md5) || string.IsNullOrEmpty(value: m_UWBFirmwareInfo.storeurl))
            {
                Debug.LogError("升级软件界面基站固件下载需要的地址和文件名为空值!");
                Close(true, 0.3f);
                return;
            }

            //覆写基站固件
            GameEntry.ExternalData.OverWriteLocalUWBFirmwareInfo(m_UWBFirmwareInfo);

            string directory = string.Format("{0}/Firmware/", Application.persistentDataPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            m_LocalPackagePath = directory + "HG_UWB.bin";

            //删除上一个基站固件文件
            if (File.Exists(m_LocalPackagePath))
            {
                File.Delete(m_LocalPackagePath);
            }

            DownloadUtility.GetHttpClientResponse(url: m_UWBFirmwareInfo.storeurl, filePath: m_LocalPackagePath, fullSize: m_UWBFirmwareInfo.fullsize);
            m_CloseButton.gameObject.SetActive(false);
            m_VersionInfoGroup.gameObject.SetActive(false);
            m_DownloadingGroup.gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes this form once the form it was opened for is hidden or, for a MenuForm, is
        /// closing. Clearing m_UpgradePackage first makes later frames return early instead of
        /// calling Close again.
        /// </summary>
        private void CloseWhenRelatedFormInvalid()
        {
            if (m_UpgradePackage == null || m_UpgradePackage.RelatedUGuiForm == null)
            {
                return;
            }

            bool isClose;
            UGuiForm gUIForm = m_UpgradePackage.RelatedUGuiForm;
            MenuForm menuForm = gUIForm as MenuForm;
            if (menuForm != null)
            {
                // For a MenuForm, one that is still visible but in the middle of closing also
                // triggers the close.
                isClose = !gUIForm.Visible || menuForm.ClosingForm;
            }
            else
            {
                isClose = !gUIForm.Visible;
            }

            if (isClose)
            {
                m_UpgradePackage = null;
                Close(true, 0.3f);
            }
        }
    }
}

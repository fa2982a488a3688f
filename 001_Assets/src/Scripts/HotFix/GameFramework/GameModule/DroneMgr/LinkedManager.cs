/*
 * Turns drone actions into MAVLink structures built by the MavLink factory and sends them to the
 * plane currently linked in GameEntry.DroneMgr. The actions cover Wi-Fi, laser, firmware, camera,
 * flight moves, lights, battery and recognition tasks. Most public methods build one message with
 * the linked plane's ID and pass it to the send helper for that message type at the end of the
 * class. Every helper except the two broadcast ones and the colour-track sender first checks for a
 * linked plane; without one, a supplied callback is invoked at once with an empty or zero-filled
 * result and nothing is sent. With a plane, the helper registers a supplied callback on the given
 * listener under a key taken from the message, then sends over the plane's TCP link, or over UDP
 * for the gimbal angle. No state is kept here beyond the lookup of the linked plane, which is read
 * anew on every access.
 */
using CommunicationMgr;
using MAVLink;
using System;
using UnityEngine;

namespace GameMain
{
    public class LinkedManager : MonoBehaviour
    {
        /// <summary>
        /// Looked up through GameEntry.DroneMgr on every access rather than stored, so each command
        /// targets whichever plane is linked at the moment it runs; null means no plane is linked,
        /// and every send helper below branches on that null.
        /// </summary>
        private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;
        /// <summary>
        /// Falls back to 0 when no plane is linked, so the MavLink builders can still be called
        /// before any check is made. The send helpers then see the null plane and drop the message.
        /// Example: with no link, SwitchWifiToSTAMode builds its command with ID 0 and
        /// TCPSendPlaneCommand returns before sending it.
        /// </summary>
        private ushort LinkedPlaneId => LinkedPlane == null ? (ushort)0 : LinkedPlane.PlaneID;

        #region 命令 Commands
        #region Wifi
        /// <summary>
        /// 将飞机的连接方式切换为sta模式并且wifi驱动准备接入无线路由
        /// </summary>
        public void SwitchWifiToSTAMode(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // Plain plane command: the reply is a mavlink_plane_ack_t matched by this command's
            // cmd byte, so only the basic listener and callback are passed and both extended slots
            // are null.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_SwitchWifiToSTA(LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <param name="type">0自动切换 1频段调整 2信道调整</param>
        public void SwitchWiFiBand(byte type, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // type is forwarded to the builder unchanged; no range check is made here, so a value
            // outside the listed ones reaches the plane as given.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_SwitchWiFiBand(type, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// Wifi仿射开关
        /// </summary>
        public void WiFiBroadcast(bool isOn, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // isOn is handed to a single builder, unlike the laser, battery and avoidance methods
            // further down, which pick between two builders from their flag.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_WiFiBroadcast(isOn, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 设置Wifi模式
        /// </summary>
        /// <param name="bandId">频段：默认最优（0）/2.4G（1）/5.8G（2）/双频段（3）</param>
        public void SetWiFiChannelMode(bool manual, ushort bandId, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // manual and bandId travel together in one command, ahead of the plane ID; bandId is
            // not checked against the listed range before it is sent.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_SetWiFiChannelMode(manual, bandId, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 获取Wifi信号强度
        /// </summary>
        public void GetWiFiChannelStrength(MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null)
        {
            // The reply here is an extended ack, so only the extended listener and callback are
            // wired and the basic slots stay null. The builder's second argument is fixed in this
            // call. With no linked plane the callback gets an extended ack whose numeric fields
            // are all 0 and whose payload is null.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_GetWiFiChannelStrength(LinkedPlaneId, 9), null, planeAckExtendListener, planeAckExtendCallback);
        }

        /// <summary>
        /// 获取或更改Wifi翻译驱动的名称或密码
        /// </summary>
        /// <param name="type">1：先修改密码再修改名称。2：先修改名称再修改密码。3：修改密码。4：修改名称</param>
        /// <param name="wifiName">名称</param>
        /// <param name="password">密码</param>
        public void UpdateWiFiNameOrPassword(byte type, string wifiName, string password, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // Name and password go out as a mavlink_wifi_sets_t rather than a plane command, so
            // this uses TCPSendWifiCommand, which keys the ack listener on a fixed value instead
            // of a cmd field. Both strings are handed to the builder without any check on length
            // or null.
            TCPSendWifiCommand(MavLink.Get_SetWifi(LinkedPlaneId, type, wifiName, password, 1), planeAckListener, planeAckCallback);
        }

        /// <summary>
        /// Forwards low to the Wi-Fi power builder and sends the result as an ordinary plane
        /// command, with the same basic-ack wiring and no-plane fallback as the other Wi-Fi
        /// commands.
        /// </summary>
        public void SwitchDBM(bool low, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            TCPSendPlaneCommand(MavLink.Plane_Cmd_SwitchWiFiPower(low, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 获取连接无人机wifi的四个endpoint连接状态和速度
        /// </summary>
        /// <param name="type">0确认获取，1主动发送</param>
        public void GetRouteInfo(byte type, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // Accepts both ack kinds: the basic callback and the extended callback are each
            // registered, under the same cmd byte, on their own listener, so a reply of either
            // type reaches its matching callback. Either pair may be left null independently.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_GET_ROUTE_INFO(type, LinkedPlaneId), planeAckListener, planeAckExtendListener, planeAckExtendCallback, planeAckCallback);
        }
        #endregion

        /// <summary>
        /// 蓝牙和ble set
        /// </summary>
        /// <param name="type">0蓝牙 1ble</param>
        public void BTBleSet(byte type, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // Same basic-ack pattern as the Wi-Fi commands; type is forwarded unchecked ahead of
            // the plane ID.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_BT_BLE_SET(type, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 活动数据
        /// </summary>
        public void PilotActive(DateTime dateTime, byte type, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null)
        {
            // The message built here is itself a mavlink_plane_ack_extend_t, not a plane command,
            // so it goes through TcpSendPlaneAckExtendCommand, which keys the listener on that
            // struct's cmd. dateTime and type are passed straight to the builder, with the plane
            // ID between them.
            TcpSendPlaneAckExtendCommand(MavLink.Plane_Cmd_Pilot_Active(dateTime, LinkedPlaneId, type), planeAckExtendListener, planeAckExtendCallback);
        }
        #region 飞机教育

        /// <summary>
        /// 向飞机发送python脚本的指令
        /// </summary>
        public void MicroPython(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // Sends the command with the basic-ack wiring only; no script content travels in this
            // message.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_MicroPython(LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 单激光
        /// </summary>
        public void SingleLaser(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            TCPSendPlaneCommand(MavLink.Plane_Cmd_SingleLaser(LinkedPlaneId), planeAckListener, null, planeAckExtendCallback, planeAckCallback);
        }

        /// <summary>
        /// 打开保留激光
        /// </summary>
        public void OpenOrCloseReserveLaser(bool openReserveLaser, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // The flag chooses between two separate builders; both return the same command type,
            // so one send path serves open and close.
            var plane_command = openReserveLaser ? MavLink.Plane_Cmd_OpenReserveLaser(LinkedPlaneId) : MavLink.Plane_Cmd_CloseReserveLaser(LinkedPlaneId);
            TCPSendPlaneCommand(plane_command, planeAckListener, null, planeAckExtendCallback, planeAckCallback);
        }

        /// <summary>
        /// 多频激光
        /// </summary>
        public void MultiLaser(byte frequency, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            TCPSendPlaneCommand(MavLink.Plane_Cmd_MultiLaser(LinkedPlaneId, frequency), planeAckListener, null, planeAckExtendCallback, planeAckCallback);
        }

        /// <summary>
        /// 多频激光，发指定的回合数
        /// </summary>
        public void MultiLaser(byte frequency, byte loops, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // Overload that adds loops and switches to the loop builder; a call that omits loops
            // binds to the overload above, which uses the plain multi-laser builder.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_MultiLoopLaser(LinkedPlaneId, frequency, loops), planeAckListener, null, planeAckExtendCallback, planeAckCallback);
        }

        /// <summary>
        /// 停止激光
        /// </summary>
        public void StopLaser(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            TCPSendPlaneCommand(MavLink.Plane_Cmd_StopLaser(LinkedPlaneId), planeAckListener, null, planeAckExtendCallback, planeAckCallback);
        }

        /// <summary>
        /// 激光认证
        /// </summary>
        public void LaserCertification(byte reserve, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // reserve is forwarded unchanged after the plane ID.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_LaserCertification(LinkedPlaneId, reserve), planeAckListener, null, planeAckExtendCallback, planeAckCallback);
        }
        #endregion

        #region 飞机固件
        /// <summary>
        /// 飞机固件升级的文件头
        /// </summary>
        public void FirmwareFileHeads(uint fileSize, byte fileType, byte[] md5Bytes, byte[] fileNameBytes)
        {
            // This method calls TCP_SendML on LinkedPlane directly instead of through a helper, so
            // this guard is what keeps a missing plane from throwing a NullReferenceException; no
            // callback exists to notify.
            if (LinkedPlane == null) return;
            // Only size, type, the MD5 bytes and the file name bytes are supplied; the other
            // builder arguments are null. The header is sent with no listener, so nothing reports
            // its receipt back to the caller.
            var file_heads = MavLink.FileHeads(fileSize, null, null, LinkedPlaneId, fileType, null, md5Bytes, fileNameBytes);
            LinkedPlane.TCP_SendML(file_heads);
        }

        /// <summary>
        /// 固件升级
        /// </summary>
        public void UpgradeFirmware(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // Sent as a normal plane command; nothing here ties it to a header sent earlier by
            // FirmwareFileHeads, so the calling code sets the order of the two.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_Update(LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }
        #endregion

        #region 云台
        /// <summary>
        /// 设置云台上下角度
        /// </summary>
        /// <param name="angle">角度(0~3600)，为实际角度的10倍</param>
        /// <param name="type">0: 绝对角度,1: 正方向运动,2: 负方向运动,3: 停止运动,绝对角度是按照相机的初始imu角度进行角度运动,运动类型，0：绝对角度（参照相机开机之前的imu角度进行），1：向相机的正方向运动，2：向相机的负方向运动，3：停止</param>
        public void UpdatePlaneCameraAngle(ushort angle, byte type, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // The builder takes the plane ID first, then type, then angle, the reverse of this
            // method's parameter order. Example: to move to 30.5 degrees as an absolute angle,
            // pass angle 305 and type 0.
            var mavlink_plane_command_t = MavLink.Plane_Cmd_Pitch(LinkedPlaneId, type, angle);
            // Gimbal angle goes over UDP rather than TCP; UDPSendPlaneCommand sends to port 8085
            // with its logging flag set to false.
            UDPSendPlaneCommand(mavlink_plane_command_t, planeAckListener, null, null, planeAckCallback);
        }
        #endregion

        #region 飞机相机
        /// <summary>
        /// 拍照
        /// </summary>
        public void PlaneTakePhoto(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null)
        {
            // Only the extended callback is passed, so the basic listener gets no callback and
            // TCPSendPlaneCommand skips registering it; a result for the photo can only come back
            // through the extended ack.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_TAKE_PHOTO(LinkedPlaneId), planeAckListener, planeAckExtendListener, planeAckExtendCallback);
        }

        /// <summary>
        /// 开始录屏
        /// </summary>
        public void PlaneStartRecording(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null)
        {
            // Same wiring as the photo command: the extended callback is registered under this
            // command's cmd byte and the basic listener stays unarmed.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_VIDEO_BeginRecord(LinkedPlaneId), planeAckListener, planeAckExtendListener, planeAckExtendCallback);
        }

        /// <summary>
        /// 停止录屏
        /// </summary>
        public void PlaneStopRecording(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener = null, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null)
        {
            // Mirrors the start command with the end-record builder; the two use different
            // commands, so their callbacks are keyed separately.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_VIDEO_EndRecord(LinkedPlaneId), planeAckListener, planeAckExtendListener, planeAckExtendCallback);
        }
        #endregion

        /// <summary>
        /// type_ta_flag 	切换码流：（0：低码率  1 高码率） 996 super  997480p 998720p 999 1080p
        /// </summary>
        public void SwitchVideoResolution(byte type = 0, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // type defaults to 0 and is forwarded unchanged to the builder before the plane ID.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_SelectVideoResolution(type, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 抗屏幕闪烁（0不抗闪烁，1抗闪烁）
        /// </summary>
        public void ResistScreenFlicker(byte type = 0, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // type defaults to 0, so a call with no arguments sends the first listed setting.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_ResistScreenFlicker(type, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 系统关机
        /// </summary>
        public void SystemShutdownOrReboot(byte type = 0, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // type defaults to 0; the same method sends either action, selected only by this byte.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_SHUTDOWN_REBOOT(type, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 获取主板和固件的版本
        /// </summary>
        public void GetMainboardVersion(MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // Takes no settings; the version data comes back in the basic ack passed to
            // planeAckCallback.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_51VERSION(LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 开关QR
        /// </summary>
        public void SwitchQRCode(bool switchOn = false, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // switchOn defaults to false, so a call with no arguments sends the off form.
            TCPSendPlaneCommand(MavLink.Plane_Cmd_SWITCH_QR(switchOn, LinkedPlaneId), planeAckListener, null, null, planeAckCallback);
        }

        /// <summary>
        /// 电池低压报警, 打开报警并不会开启自动返航， 需要再发一次
        /// </summary>
        public void OpenOrCloseBatteryWarning(bool isOn, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // Formation commands take the linked plane's ID for both ID arguments. The flag
            // chooses between the show-on and show-off builders, and the reply is a
            // mavlink_formation_cmd_ack_t matched by the built command's cmd.
            var formation_cmd = isOn ? MavLink.GetFormationCmd_SHOWON_WARNING_BATT(LinkedPlaneId, LinkedPlaneId) : MavLink.GetFormationCmd_SHOWOFF_WARNING_BATT(LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 飞机加速度校准，需要先发打开上报指用于判断加速度是否合适和接受结果
        /// </summary>
        public void CalibrateAcceleration(bool isOn, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // Only the enter or exit command is sent here; the reporting step the summary asks for
            // is not sent by this method, so callers must issue it first.
            var formation_cmd = isOn ? MavLink.GetFormationCmd_ENTER_CALACC(LinkedPlaneId, LinkedPlaneId) : MavLink.GetFormationCmd_EXIT_CALACC(LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 一键起飞
        /// </summary>
        public void OneKeyTakeOff(short height = 100, short resetYaw = 0, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // height and resetYaw default to 100 and 0 and are sent as given, without scaling; the
            // builder's fourth argument is fixed at 0 in this call.
            var formation_cmd_onekey_takeoff = MavLink.GetFormationCmd_OneKeyTakeoff(height, resetYaw, mode, 0, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_onekey_takeoff, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 降落
        /// </summary>
        public void Land(FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // mode defaults to Flight; only mode and the plane IDs go into the land command.
            var formation_cmd_land = MavLink.GetFormationCmd_LAND(mode, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_land, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 上锁
        /// </summary>
        public void Locked(FormationCmdMode mode)
        {
            // Lock and unlock pass a null listener and no callback, so no ack is tracked; with no
            // linked plane TCPSendFormationCommand just returns, since there is no callback to
            // invoke.
            var formation_cmd_Locked = MavLink.GetFormationCmd_DISARM(mode, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Locked, null);
        }

        /// <summary>
        /// 解锁
        /// </summary>
        public void Unlocked(FormationCmdMode mode)
        {
            // mode has no default here, unlike most flight commands, so callers must always choose
            // it.
            var formation_cmd_Unlock = MavLink.GetFormationCmd_ARM(mode, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Unlock, null);
        }

        /// <summary>
        /// 蹦跳模式
        /// </summary>
        public void Bounce(short time = 3, short distance = 30, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // Defaults give time 3 and distance 30; both values reach the builder without scaling,
            // ahead of mode.
            var formation_cmd_Bounce = MavLink.GetFormationCmd_Bounce(time, distance, mode, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Bounce, formationCmdAckListener, formationCmdAckCallback);
        }
        #region 飞机教育
        /// <summary>
        /// 色块跟随
        /// </summary>
        public void ColorTrackTarget(byte fun_id, uint data_w, uint data_h, byte[] data, uint rect_x, uint rect_y, uint rect_w, uint rect_h)
        {

            // No listener or callback is involved: TCPSendColorTrackTarget only makes a
            // null-conditional send, so with no plane the call does nothing and the caller is not
            // told.
            TCPSendColorTrackTarget(MavLink.ColorTrackTarget(fun_id, data_w, data_h, data, rect_x, rect_y, rect_w, rect_h));
        }

        /// <summary>
        /// 巡线
        /// </summary>
        public void LineWalking(uint fun_id, uint dist, uint tv, uint way_color, byte line_width, MavLinkKeyListener<uint, mavlink_line_walking_t> lineWalkingAckListener = null, Action<mavlink_line_walking_t> lineWalkingAckCallback = null)
        {
            // The ack for this request is matched by the fun_id carried in the built struct, using
            // a listener keyed by uint rather than byte.
            TCPSendLineWalking(MavLink.LineWalking(fun_id, dist, tv, way_color, line_width), lineWalkingAckListener, lineWalkingAckCallback);
        }

        /// <summary>
        /// 二维码识别处理
        /// </summary>
        /// <param name="duration">持续时间（0~255）</param>
        /// <param name="radius">半径（30~150）</param>
        /// <param name="qrSize">二维码大小（30~150）</param>
        /// <param name="runRate">运行频率（10~50）</param>
        /// <param name="qrId">二维码id</param>
        /// <param name="mode">  0不自动降落  1自动降落</param>
        /// <param name="yaw_r">偏航角</param>
        /// <param name="backgroundGrayscale">背景灰度（-127~127）</param>
        public void QRRecogniteDeal(double duration, float radius, float qrSize, int runRate, int qrId, byte mode, float yaw_r, sbyte backgroundGrayscale = 0, MavLinkKeyListener<int, mavlink_qrrecognite_deal_t> qrRecogniteAckListener = null, Action<mavlink_qrrecognite_deal_t> qrRecogniteAckCallback = null)
        {
            // Arguments go to the builder in declared order; the ranges listed above are not
            // enforced here. The reply is matched by the qr_id field of the built struct, an int
            // key.
            TCPSendQRRecogniteDeal(MavLink.QRRecogniteDeal(duration, radius, qrSize, runRate, qrId, mode, yaw_r, backgroundGrayscale), qrRecogniteAckListener, qrRecogniteAckCallback);
        }

        /// <summary>
        /// 颜色识别
        /// </summary>
        /// <param name="mode">模式 0：颜色代码识别，1:启动颜色识别  2:停止颜色识别</param>
        public void ColorRecognite(byte mode, MavLinkKeyListener<byte, mavlink_colorrecog_t> colorRecogniteAckListener = null, Action<mavlink_colorrecog_t> colorRecogniteAckCallback = null)
        {
            // The reply is matched by the mode field of the built message on a byte-keyed
            // listener; mode is not range-checked here.
            TCPSendColorRecognite(MavLink.ColorRecognite(mode), colorRecogniteAckListener, colorRecogniteAckCallback);
        }

        /// <summary>
        /// 开启或停止检测二维码
        /// </summary>
        /// <param name="mode">0：开启检测 1：停止检测</param>
        public void MarkRecognise(byte mode, MavLinkKeyListener<byte, mavlink_camera_t> markRecogniteAckListener = null, Action<mavlink_camera_t> markRecogniteAckCallback = null)
        {
            // Mark recognition and QR tracking both build a mavlink_camera_t and share
            // TCPSendQROrMarkRecognite, which keys the reply on that struct's type field.
            TCPSendQROrMarkRecognite(MavLink.MarkRecognite(mode), markRecogniteAckListener, markRecogniteAckCallback);
        }

        /// <summary>
        /// 开启或停止追踪二维码
        /// </summary>
        /// <param name="mode">模式， 0：开启 1：停止</param>
        /// <param name="type">0:开绿灯 闪烁  1:停 2:开 不闪烁 </param>
        /// <param name="duration">持续时间</param>
        public void TrackingQR(byte mode, byte type, ushort duration, MavLinkKeyListener<byte, mavlink_camera_t> trackingAckListener = null, Action<mavlink_camera_t> trackingAckCallback = null)
        {
            // mode, type and duration all go to the builder; the type field of the built struct,
            // which becomes the listener key, is set there rather than here.
            TCPSendQROrMarkRecognite(MavLink.TrackingQR(mode, type, duration), trackingAckListener, trackingAckCallback);
        }

        #endregion

        /// <summary>
        /// 绕点飞行
        /// </summary>
        public void RotateAroundPoint(short radius = 30, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // radius defaults to 30 and is sent unscaled before mode.
            var formation_cmd_Circle = MavLink.GetFormationCmd_Circle(radius, mode, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Circle, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 自转
        /// </summary>
        public void RotateSelf(short loops = 1, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // loops defaults to 1, so a bare call requests a single turn.
            var formation_cmd_Yaw_Turn = MavLink.GetFormationCmd_Yaw_Turn(loops, mode, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Yaw_Turn, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 翻滚
        /// </summary>
        public void Flip(DIRECTION_OF_MOTION direction = DIRECTION_OF_MOTION.DIRECTION_FORWARD, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // direction defaults to forward; the enum value goes to the builder as is.
            var formation_cmd_Filp = MavLink.GetFormationCmd_Filp(direction, mode, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Filp, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 曲线飞行
        /// </summary>
        public void CurveFlight(short speed = 30, short curveMode = 0, FormationCmdMode mode = FormationCmdMode.Flight, short x = 50, short y = 50, short z = 100, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // All tuning values have defaults (speed 30, curveMode 0, x 50, y 50, z 100), so a
            // bare call still sends a complete curve command; they are forwarded in builder order
            // speed, curveMode, mode, x, y, z.
            var formation_cmd_Curve_Flight = MavLink.GetFormationCmd_Curve_Flight(speed, curveMode, mode, x, y, z, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Curve_Flight, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 垂直绕圈
        /// </summary>
        public void VerticalCircle(short radius = 30, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // radius defaults to 30, as in RotateAroundPoint, but goes to the vertical-circle
            // builder.
            var formation_cmd_Vertical_Circle = MavLink.GetFormationCmd_Vertical_Circle(radius, mode, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Vertical_Circle, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 进入或退出避障
        /// </summary>
        public void EnableOrDisableAvoidance(bool enableAvoidance, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // The flag picks the enable or disable builder; both yield a formation command sent
            // through the same helper.
            var formation_cmd_Avoidance_Barrier = enableAvoidance ? MavLink.GetFormationCmd_Enable_Avoidance(LinkedPlaneId, LinkedPlaneId) : MavLink.GetFormationCmd_Disable_Avoidance(LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Avoidance_Barrier, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 设置避障距离
        /// </summary>
        public void SetAvoidance(short avoidanceValue, FormationCmdMode mode, short x, short y, short z, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // avoidanceValue, mode and the x, y and z values are forwarded in that order, followed
            // by the plane ID twice; none is range-checked.
            var formation_cmd_Set_Avoidance = MavLink.GetFormationCmd_Set_Avoidance(avoidanceValue, mode, x, y, z, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Set_Avoidance, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 设置飞行速度
        /// </summary>
        public void SetVelocity(byte speed, short horizontalSpeed, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // speed is a byte while horizontalSpeed is a short; both are forwarded unscaled.
            var setvelocity = MavLink.GetFormationCmd_SET_VELOCITY(speed, horizontalSpeed, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(setvelocity, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 设置降落速度
        /// </summary>
        public void SetLandSpeed(byte speed, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // Single byte setting, forwarded unchanged with the usual formation-ack wiring.
            var formation_cmd_SET_LAND_SPEED = MavLink.GetFormationCmd_SET_LAND_SPEED(speed, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_SET_LAND_SPEED, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 设置偏航灵敏度
        /// </summary>
        public void SetYawRate(byte sensitivity, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // sensitivity is forwarded unchanged; no bounds are applied here.
            var formation_cmd_SET_YAWRATE = MavLink.GetFormationCmd_SET_YAWRATE(sensitivity, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_SET_YAWRATE, formationCmdAckListener, formationCmdAckCallback);
        }

        #region 飞机呼吸灯
        /// <summary>
        /// Packs duration, mode, the r, g and b channels (each 0 to 255 by their byte type) and
        /// status into one formation command and sends it with the usual ack wiring.
        /// </summary>
        public void UpdateRGB(short duration, FormationCmdMode mode, byte r, byte g, byte b, MAV_RGB_STATUS status, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            var formation_cmd_Set_RGB = MavLink.GetFormationCmd_Set_RGB(duration, mode, r, g, b, status, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Set_RGB, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 开关LED灯
        /// </summary>
        public void EnableOrDisableLed(byte lightMode, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // Only 0 disables; any other value, such as 1 or 255, selects the enable builder.
            var formation_cmd_Enable_Led = lightMode == 0 ? MavLink.GetFormationCmd_DISABLE_LED(LinkedPlaneId, LinkedPlaneId) : MavLink.GetFormationCmd_ENABLE_LED(LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Enable_Led, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 设置亮度
        /// </summary>
        public void SetRGBBrightness(byte brightness, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // brightness is a byte, so it is limited to 0 to 255 by type; it is forwarded
            // unchanged.
            var formation_cmd_Brightness = MavLink.GetFormationCmd_SET_RGB_BRIGHTNESS(brightness, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Brightness, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 取消呼吸灯
        /// </summary>
        public void CancelRGB(MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // Takes no settings; only the plane ID goes into the cancel command.
            var formation_cmd_Cancel_Rgb = MavLink.GetFormationCmd_Cancel_RGB(LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Cancel_Rgb, formationCmdAckListener, formationCmdAckCallback);
        }
        #endregion

        #region 电池压低
        /// <summary>
        /// 打开或关闭低电压上锁功能
        /// </summary>
        public void EnableOrDisableBattery(bool enable, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // The flag picks the enable or disable builder for the low-voltage setting.
            var formation_cmd_battery_fs = enable ? MavLink.GetFormationCmd_ENABLE_BATTERY_FS(LinkedPlaneId, LinkedPlaneId) : MavLink.GetFormationCmd_DISABLE_BATTERY_FS(LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_battery_fs, formationCmdAckListener, formationCmdAckCallback);
        }
        #endregion

        /// <summary>
        /// 开关飞机视频
        /// </summary>
        public void OpenOrCloseVideo(VideoDecodeSample videoDecodeSample, bool open = false, Action playingCallback = null, Action errorCallback = null, Action stopCallback = null)
        {
            // The stop branch runs whenever open is false or no plane is linked, so asking to open
            // without a plane calls StopPlay with stopCallback, and playingCallback and
            // errorCallback are not used.
            if (open && LinkedPlane != null)
            {
                // Playback starts for the linked plane's ID; playingCallback and errorCallback are
                // handed to the decoder.
                videoDecodeSample.StartPlay(LinkedPlaneId, playingCallback, errorCallback);
            }
            else
            {
                videoDecodeSample.StopPlay(stopCallback);
            }
        }

        /// <summary>
        /// 移动上升或者下降
        /// </summary>
        public void MoveUpOrDown(float distance = 0, short speed = 1, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // distance arrives as a float but is cast to short, which drops the fractional part:
            // 12.7 is sent as 12 and -3.9 as -3. The builder takes speed, then mode, then the
            // distance.
            var formation_cmd_Up_Down = MavLink.GetFormationCmd_UP_DOWN(speed, mode, (short)distance, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Up_Down, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 移动前进或者后退
        /// </summary>
        public void MoveForwardOrBack(float distance = 0, short speed = 1, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // Same truncation as MoveUpOrDown: a distance of 49.9 is sent as 49.
            var formation_cmd_Fore_Back = MavLink.GetFormationCmd_FORWARD_BACK(speed, mode, (short)distance, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Fore_Back, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 向左或者向右移动
        /// </summary>
        public void MoveLeftOrRight(float distance = 0, short speed = 1, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // Same float-to-short truncation of distance; the sign is kept, so -20.5 is sent as
            // -20.
            var formation_cmd_Left_Right = MavLink.GetFormationCmd_LEFT_RIGHT(speed, mode, (short)distance, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_Left_Right, formationCmdAckListener, formationCmdAckCallback);
        }

        /// <summary>
        /// 自转， 向左或者向右
        /// </summary>
        public void RotateLeftOrRight(float angle = 0, short speed = 1, FormationCmdMode mode = FormationCmdMode.Flight, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener = null, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null)
        {
            // angle is truncated the same way, e.g. 90.6 is sent as 90.
            var formation_cmd_RotateL_R = MavLink.GetFormationCmd_RotateL_R(speed, mode, (short)angle, LinkedPlaneId, LinkedPlaneId);
            TCPSendFormationCommand(formation_cmd_RotateL_R, formationCmdAckListener, formationCmdAckCallback);
        }
        #endregion

        #region 发送操作

        /// <summary>
        /// Broadcasts a plane command over UDP instead of sending to the linked plane, so no
        /// linked-plane check is made and the command goes out even when none is linked. Each
        /// callback is registered by cmd only when both it and its listener are present, before the
        /// broadcast on the given port.
        /// </summary>
        private void BroadCastPlaneCommand(mavlink_plane_command_t mavlink_plane_command_t, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null, int port = 8085, bool islog = true)
        {
            if (planeAckCallback != null)
            {
                planeAckListener?.Listen(mavlink_plane_command_t.cmd, planeAckCallback);
            }
            if (planeAckExtendCallback != null)
            {
                planeAckExtendListener?.Listen(mavlink_plane_command_t.cmd, planeAckExtendCallback);
            }
            UDP.BroadCast_MLStructure(mavlink_plane_command_t, port, islog);
        }

        /// <summary>
        /// Formation broadcast over UDP with no linked-plane check. Unlike the other senders, when
        /// no callback is given but a listener is, it registers a fallback callback that only logs
        /// the result and cmd of the reply.
        /// </summary>
        private void BroadCastFormationCommand(mavlink_formation_cmd_t mavlink_formation_cmd_t, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null, int port = 8085, bool islog = true)
        {
            if (formationCmdAckCallback != null)
            {
                formationCmdAckListener?.Listen(mavlink_formation_cmd_t.cmd, formationCmdAckCallback);
            }
            else
            {
                formationCmdAckListener?.Listen(mavlink_formation_cmd_t.cmd, (rt) =>
                {
                    Debug.Log($"操作返回结果: result = {rt.result}, cmd = {rt.cmd}");
                });
            }
            UDP.BroadCast_MLStructure(mavlink_formation_cmd_t, port, islog);
        }

        /// <summary>
        /// UDP counterpart of TCPSendPlaneCommand; in this class only the gimbal angle command uses
        /// it.
        /// </summary>
        private void UDPSendPlaneCommand(mavlink_plane_command_t mavlink_plane_command_t, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            // With no plane, both callbacks are invoked synchronously with zero-filled acks, the
            // extended one with a null payload, and nothing is registered or sent, so the caller's
            // flow continues even though no command went out.
            if (LinkedPlane == null)
            {
                var rt1 = new mavlink_plane_ack_extend_t(0, 0, 0, 0, 0, null);
                planeAckExtendCallback?.Invoke(rt1);

                var rt2 = new mavlink_plane_ack_t(0, 0, 0, 0, 0);
                planeAckCallback?.Invoke(rt2);
                return;
            }


            // Each callback is registered only when it is non-null and its listener is non-null,
            // keyed by the command's cmd byte; the two checks are independent.
            if (planeAckCallback != null)
            {
                planeAckListener?.Listen(mavlink_plane_command_t.cmd, planeAckCallback);
            }
            if (planeAckExtendCallback != null)
            {
                planeAckExtendListener?.Listen(mavlink_plane_command_t.cmd, planeAckExtendCallback);
            }

            // Port 8085 and a false logging flag are fixed here, since this method takes neither
            // as a parameter.
            LinkedPlane.UDP_SendML(mavlink_plane_command_t, 8085, false);
        }

        /// <summary>
        /// Central sender for plane commands; it is public, so other code can send a command it
        /// built itself under the same callback rules.
        /// </summary>
        public void TCPSendPlaneCommand(mavlink_plane_command_t mavlink_plane_command_t, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null, Action<mavlink_plane_ack_t> planeAckCallback = null, int port = 8085, bool islog = true)
        {
            // Example: PlaneTakePhoto with no linked plane hands its extended callback an ack with
            // every numeric field 0 and a null payload at once, and a basic callback, if one was
            // given, a zero ack.
            if (LinkedPlane == null)
            {
                var rt1 = new mavlink_plane_ack_extend_t(0, 0, 0, 0, 0, null);
                planeAckExtendCallback?.Invoke(rt1);

                var rt2 = new mavlink_plane_ack_t(0, 0, 0, 0, 0);
                planeAckCallback?.Invoke(rt2);
                return;
            }

            // Registration happens before the send so the listener is already in place when the
            // plane answers; either, both or neither callback may be armed.
            if (planeAckCallback != null)
            {
                planeAckListener?.Listen(mavlink_plane_command_t.cmd, planeAckCallback);
            }
            if (planeAckExtendCallback != null)
            {
                planeAckExtendListener?.Listen(mavlink_plane_command_t.cmd, planeAckExtendCallback);
            }
            LinkedPlane.TCP_SendML(mavlink_plane_command_t);
        }

        /// <summary>
        /// Sends an extended-ack structure as an outgoing message, as PilotActive does; only the
        /// extended callback exists, and with no plane it receives a zero-filled extended ack with
        /// a null payload.
        /// </summary>
        public void TcpSendPlaneAckExtendCommand(mavlink_plane_ack_extend_t mavlink_Plane_Ack_Extend_T, MavLinkKeyListener<byte, mavlink_plane_ack_extend_t> planeAckExtendListener, Action<mavlink_plane_ack_extend_t> planeAckExtendCallback = null)
        {
            if (LinkedPlane == null )
            {
                var rt1 = new mavlink_plane_ack_extend_t(0, 0, 0, 0, 0, null);
                planeAckExtendCallback?.Invoke(rt1);
                return;
            }

            if (planeAckExtendCallback != null)
            {
                planeAckExtendListener?.Listen(mavlink_Plane_Ack_Extend_T.cmd, planeAckExtendCallback);
            }
            LinkedPlane.TCP_SendML(mavlink_Plane_Ack_Extend_T);
        }

        /// <summary>
        /// Formation sender used by every flight, light and battery command here. Unlike the
        /// broadcast version, a null callback means nothing is registered, not even a logging
        /// fallback.
        /// </summary>
        public void TCPSendFormationCommand(mavlink_formation_cmd_t mavlink_formation_cmd_t, MavLinkKeyListener<byte, mavlink_formation_cmd_ack_t> formationCmdAckListener, Action<mavlink_formation_cmd_ack_t> formationCmdAckCallback = null, int port = 8085, bool islog = true)
        {
            if (LinkedPlane == null)
            {
                var rt = new mavlink_formation_cmd_ack_t(0, 0, 0, 0, 0);
                formationCmdAckCallback?.Invoke(rt);
                return;
            }
            if (formationCmdAckCallback != null)
            {
                formationCmdAckListener?.Listen(mavlink_formation_cmd_t.cmd, formationCmdAckCallback);
            }
            LinkedPlane.TCP_SendML(mavlink_formation_cmd_t);
        }

        /// <summary>
        /// The Wi-Fi set structure is not keyed by a cmd field here; the basic ack is listened for
        /// under the fixed key 18 instead. With no plane the callback receives a zero ack.
        /// </summary>
        private void TCPSendWifiCommand(mavlink_wifi_sets_t mavlink_wifi_sets_t, MavLinkKeyListener<byte, mavlink_plane_ack_t> planeAckListener, Action<mavlink_plane_ack_t> planeAckCallback = null)
        {
            if (LinkedPlane == null)
            {
                var rt = new mavlink_plane_ack_t(0, 0, 0, 0, 0);
                planeAckCallback?.Invoke(rt);
                return;
            }
            if (planeAckCallback != null)
            {
                planeAckListener?.Listen((byte)18, planeAckCallback);
            }

            LinkedPlane.TCP_SendML(mavlink_wifi_sets_t);
        }

        /// <summary>
        /// No ack path and no early return: the null-conditional call means nothing happens when no
        /// plane is linked.
        /// </summary>
        private void TCPSendColorTrackTarget(mavlink_color_track_target_t mavlink_color_track_target_t)
        {
            LinkedPlane?.TCP_SendML(mavlink_color_track_target_t);// 色块跟随是每次都要发，不需要回调
        }

        /// <summary>
        /// Line-walking replies use a uint-keyed listener; with no plane the callback receives a
        /// default-constructed struct instead of a reply.
        /// </summary>
        private void TCPSendLineWalking(mavlink_line_walking_t mavlink_line_walking_t, MavLinkKeyListener<uint, mavlink_line_walking_t> lineWalkingAckListener, Action<mavlink_line_walking_t> lineWalkingAckCallback = null)
        {
            if (LinkedPlane == null)
            {
                var rt = new mavlink_line_walking_t();
                lineWalkingAckCallback?.Invoke(rt);

                return;
            }
            if (lineWalkingAckCallback != null)
            {
                lineWalkingAckListener?.Listen(mavlink_line_walking_t.fun_id, lineWalkingAckCallback);
            }
            LinkedPlane.TCP_SendML(mavlink_line_walking_t);
        }

        /// <summary>
        /// Keyed by deal.qr_id as an int; with no plane, lineWalkingAckCallback receives a default
        /// mavlink_qrrecognite_deal_t and nothing is sent.
        /// </summary>
        private void TCPSendQRRecogniteDeal(mavlink_qrrecognite_deal_t deal, MavLinkKeyListener<int, mavlink_qrrecognite_deal_t> lineWalkingAckListener, Action<mavlink_qrrecognite_deal_t> lineWalkingAckCallback = null)
        {
            if (LinkedPlane == null)
            {
                var rt = new mavlink_qrrecognite_deal_t();
                lineWalkingAckCallback?.Invoke(rt);
                return;
            }
            if (lineWalkingAckCallback != null)
            {
                lineWalkingAckListener?.Listen(deal.qr_id, lineWalkingAckCallback);
            }
            LinkedPlane.TCP_SendML(deal);
        }

        /// <summary>
        /// Keyed by deal.mode; with no plane the callback receives a default mavlink_colorrecog_t.
        /// </summary>
        private void TCPSendColorRecognite(mavlink_colorrecog_t deal, MavLinkKeyListener<byte, mavlink_colorrecog_t> colorRecogniteAckListener, Action<mavlink_colorrecog_t> colorRecogniteAckCallback = null)
        {
            if (LinkedPlane == null)
            {
                var rt = new mavlink_colorrecog_t();
                colorRecogniteAckCallback?.Invoke(rt);
                return;
            }

            if (colorRecogniteAckCallback != null)
            {
                colorRecogniteAckListener?.Listen(deal.mode, colorRecogniteAckCallback);
            }
            LinkedPlane.TCP_SendML(deal);
        }

        /// <summary>
        /// Shared by MarkRecognise and TrackingQR and keyed by mark.type; with no plane the
        /// callback receives a default mavlink_camera_t.
        /// </summary>
        private void TCPSendQROrMarkRecognite(mavlink_camera_t mark, MavLinkKeyListener<byte, mavlink_camera_t> recogniteAckListener, Action<mavlink_camera_t> recogniteAckCallback = null)
        {
            if (LinkedPlane == null)
            {
                var rt = new mavlink_camera_t();
                recogniteAckCallback?.Invoke(rt);
                return;
            }

            if (recogniteAckCallback != null)
            {
                recogniteAckListener?.Listen(mark.type, recogniteAckCallback);
            }
            LinkedPlane.TCP_SendML(mark);
        }

        #endregion
    }

}

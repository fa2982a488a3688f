/*
 * Static factory for the MAVLink messages sent to planes, plus helpers to listen for incoming
 * message types. Plane commands go through PlaneCommand, which stamps each with the next
 * systemToken. Formation commands go through FormationCmd, which uses the caller's token or, for
 * token 0, the next formationToken. Other builders fill their structs directly and fit byte fields
 * to fixed lengths with Fixed. The two token counters are shared static state, so building a
 * message advances them whether or not it is ever sent.
 */
using System;
using System.Net;
using System.Text;
using GameMain;
using MAVLink;
using UnityEngine.Events;

namespace CommunicationMgr
{
    /// <summary>
    /// mavlink消息: 监听接收的消息,组装发送给飞机的命令
    /// </summary>
    public static class MavLink
    {
        /// <summary> 飞机命令的令牌(每条命令递增) </summary>
        public static uint systemToken = 1;
        /// <summary> 编队命令的令牌(每条命令递增) </summary>
        public static uint formationToken = 1;

        /// <summary> 飞机命令编号(mavlink_plane_command_t.cmd,飞机回执的cmd与之相同) </summary>
        private static class PlaneCmd
        {
            /// <summary>
            /// These numbers are sent in cmd and echoed back in acknowledgements, so changing one
            /// affects both the command and the matching of the plane's replies.
            /// </summary>
            public const byte SWITCH_QR = 1;
            /// <summary>
            /// PITCH carries an angle ten times the real value, so 45.5 degrees is sent as 455 in
            /// data.
            /// </summary>
            public const byte PITCH = 2;
            /// <summary>
            /// SWITCH_RTP toggles the video stream, with type 1 for open and 0 for closed.
            /// </summary>
            public const byte SWITCH_RTP = 3;
            public const byte VIDEO_RESOLUTION = 4;
            public const byte TAKE_PHOTO = 5;
            /// <summary>
            /// VIDEO_RECORD starts with type 1 and stops with type 0.
            /// </summary>
            public const byte VIDEO_RECORD = 6;
            /// <summary>
            /// LASER with type 0 fires once; types 1 and 2 switch the laser receiver on and off.
            /// </summary>
            public const byte LASER = 7;
            /// <summary>
            /// MULTI_LASER serves continuous fire (type 0), looped fire (type set to the loop
            /// count) and stop (data 0), with the frequency always in data.
            /// </summary>
            public const byte MULTI_LASER = 8;
            /// <summary>
            /// WIFI_CHANNEL_STRENGTH passes the caller's type through unchanged.
            /// </summary>
            public const byte WIFI_CHANNEL_STRENGTH = 9;
            public const byte WIFI_TO_STA = 10;
            public const byte WIFI_BAND = 11;
            public const byte UPDATE = 12;
            /// <summary>
            /// WIFI_CHANNEL_MODE sends manual as type and the band id in data.
            /// </summary>
            public const byte WIFI_CHANNEL_MODE = 13;
            /// <summary>
            /// WIFI_POWER and WIFI_BROADCAST are boolean switches mapped to type 1 or 0.
            /// </summary>
            public const byte WIFI_POWER = 14;
            public const byte WIFI_BROADCAST = 15;
            public const byte ROUTE_INFO = 16;
            public const byte BT_BLE_SET = 17;
            public const byte MICRO_PYTHON = 19;
            public const byte SCREEN_FLICKER = 20;
            public const byte VERSION_51 = 21;
            /// <summary>
            /// CLAMP_ELECTROMAGNET takes the action in type and a servo angle in data.
            /// </summary>
            public const byte CLAMP_ELECTROMAGNET = 22;
            public const byte LASER_CERTIFICATION = 23;
            public const byte SHUTDOWN_REBOOT = 24;
            /// <summary>
            /// ACTIVATE is both the status query command and the cmd of the activation extended ack
            /// built by Plane_Cmd_Pilot_Active.
            /// </summary>
            public const byte ACTIVATE = 28;
        }

        #region 监听
        /// <summary>
        /// 监听一种mavlink消息,返回注册的监听(用于移除)
        /// </summary>
        /// <param name="isMainThread">在主线程回调,否则在网络线程回调</param>
        public static UnityAction<MAVLinkMessage, EndPoint> AddMLMsgListener<T>(Action<T, EndPoint> callback, bool isMainThread = false) where T : struct
        {
            // Wraps the typed callback in the one UnityAction shape that the manager stores per
            // message id. The pattern test skips messages whose data is not a T, so the callback
            // never receives data of another type. The endpoint is passed through unchanged.
            UnityAction<MAVLinkMessage, EndPoint> action = (msg, endPoint) =>
            {
                if (msg.data is T t)
                    callback(t, endPoint);
            };
            // The message id comes from T's entry in MAVLINK_MESSAGE_INFOS, so T must be a
            // registered MAVLink message struct; isMainThread is handed straight to the manager.
            MavlinkMessageMgr.Instance.AddMLListener(MAVLINK_MESSAGE_INFOS.GetMessageInfo(typeof(T)).msgid, action, isMainThread);
            // Keep the returned wrapper: it is the only handle RemoveListener can match, because
            // the caller's callback itself is never registered.
            return action;
        }

        /// <summary> 移除监听 </summary>
        public static void RemoveListener<T>(UnityAction<MAVLinkMessage, EndPoint> action, bool isMainThread = false) where T : struct
        {
            // Does nothing for a null action or a missing manager instance.
            if (action == null || MavlinkMessageMgr.Instance == null)
                return;
            // T selects the message id, so pass the same T and isMainThread that were used when
            // adding.
            MavlinkMessageMgr.Instance.RemoveListener(MAVLINK_MESSAGE_INFOS.GetMessageInfo(typeof(T)).msgid, action, isMainThread);
        }
        #endregion

        #region 飞机命令
        /// <summary>
        /// Every plane command goes through here. Post-increment gives the first command token 1
        /// and leaves systemToken at 2, and the token is taken when the struct is built, not when
        /// it is sent. data and type carry the per-command arguments, and planeId names the target
        /// plane.
        /// </summary>
        private static mavlink_plane_command_t PlaneCommand(byte cmd, byte type, ushort data, ushort planeId)
        {
            return new mavlink_plane_command_t
            {
                token = systemToken++,
                plane_id = planeId,
                data = data,
                cmd = cmd,
                type = type
            };
        }

        /// <summary>
        /// type 1 turns the QR function on and type 0 turns it off; data is sent as 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_SWITCH_QR(bool switchOn, ushort planeId) => PlaneCommand(PlaneCmd.SWITCH_QR, switchOn ? (byte)1 : (byte)0, 0, planeId);

        /// <param name="type">0:绝对角度 1:正方向运动 2:负方向运动 3:停止 4:回中 5:向上 6:向下</param>
        /// <param name="angle">角度的10倍</param>
        public static mavlink_plane_command_t Plane_Cmd_Pitch(ushort planeId, byte type, ushort angle) => PlaneCommand(PlaneCmd.PITCH, type, angle, planeId);

        /// <summary> 开关RTP视频流 </summary>
        public static mavlink_plane_command_t Plane_Cmd_Swith_RTP(bool open, ushort planeId) => PlaneCommand(PlaneCmd.SWITCH_RTP, open ? (byte)1 : (byte)0, 0, planeId);

        /// <summary>
        /// The resolution choice travels in type, with data 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_SelectVideoResolution(byte type, ushort planeId) => PlaneCommand(PlaneCmd.VIDEO_RESOLUTION, type, 0, planeId);

        /// <summary>
        /// Taking a photo needs no arguments, so type and data are both 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_TAKE_PHOTO(ushort planeId) => PlaneCommand(PlaneCmd.TAKE_PHOTO, 0, 0, planeId);

        /// <summary>
        /// Begin and end recording share VIDEO_RECORD and differ only in type: 1 starts and 0
        /// stops.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_VIDEO_BeginRecord(ushort planeId) => PlaneCommand(PlaneCmd.VIDEO_RECORD, 1, 0, planeId);

        /// <summary>
        /// Same command as BeginRecord, only with type 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_VIDEO_EndRecord(ushort planeId) => PlaneCommand(PlaneCmd.VIDEO_RECORD, 0, 0, planeId);

        /// <summary> 单发激光 </summary>
        public static mavlink_plane_command_t Plane_Cmd_SingleLaser(ushort planeId) => PlaneCommand(PlaneCmd.LASER, 0, 0, planeId);

        /// <summary> 打开激光接收 </summary>
        public static mavlink_plane_command_t Plane_Cmd_OpenReserveLaser(ushort planeId) => PlaneCommand(PlaneCmd.LASER, 1, 0, planeId);

        /// <summary> 关闭激光接收 </summary>
        public static mavlink_plane_command_t Plane_Cmd_CloseReserveLaser(ushort planeId) => PlaneCommand(PlaneCmd.LASER, 2, 0, planeId);

        /// <summary> 多频激光(持续发射) </summary>
        public static mavlink_plane_command_t Plane_Cmd_MultiLaser(ushort planeId, byte frequency) => PlaneCommand(PlaneCmd.MULTI_LASER, 0, frequency, planeId);

        /// <summary> 多频激光,发射指定回合数 </summary>
        public static mavlink_plane_command_t Plane_Cmd_MultiLoopLaser(ushort planeId, byte frequency, byte loops) => PlaneCommand(PlaneCmd.MULTI_LASER, loops, frequency, planeId);

        /// <summary> 停止激光(频率为0) </summary>
        public static mavlink_plane_command_t Plane_Cmd_StopLaser(ushort planeId, byte type = 0) => PlaneCommand(PlaneCmd.MULTI_LASER, type, 0, planeId);

        /// <summary>
        /// reserve is sent in the type field, with data 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_LaserCertification(ushort planeId, byte reserve) => PlaneCommand(PlaneCmd.LASER_CERTIFICATION, reserve, 0, planeId);

        /// <param name="type">夹子/电磁铁 0:关舵机 1:开舵机 2:舵机角度 3:关电磁铁 4:开电磁铁</param>
        public static mavlink_plane_command_t Plane_Cmd_CLAMP_ELECTROMAGNET(byte type, ushort angle, ushort planeId) => PlaneCommand(PlaneCmd.CLAMP_ELECTROMAGNET, type, angle, planeId);

        /// <summary>
        /// type is passed through unchanged; data stays 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_GetWiFiChannelStrength(ushort planeId, byte type) => PlaneCommand(PlaneCmd.WIFI_CHANNEL_STRENGTH, type, 0, planeId);

        /// <summary>
        /// Like UPDATE, the STA switch carries no type or data.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_SwitchWifiToSTA(ushort planeId) => PlaneCommand(PlaneCmd.WIFI_TO_STA, 0, 0, planeId);

        /// <param name="type">0自动切换 1频段调整 2信道调整</param>
        public static mavlink_plane_command_t Plane_Cmd_SwitchWiFiBand(byte type, ushort planeId) => PlaneCommand(PlaneCmd.WIFI_BAND, type, 0, planeId);

        /// <summary>
        /// UPDATE carries no arguments, so type and data are 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_Update(ushort planeId) => PlaneCommand(PlaneCmd.UPDATE, 0, 0, planeId);

        /// <param name="bandId">频段：默认最优（0）/2.4G（1）/5.8G（2）/双频段（3）</param>
        public static mavlink_plane_command_t Plane_Cmd_SetWiFiChannelMode(bool manual, ushort bandId, ushort planeId) => PlaneCommand(PlaneCmd.WIFI_CHANNEL_MODE, manual ? (byte)1 : (byte)0, bandId, planeId);

        /// <summary>
        /// Low power maps to type 1 and normal power to type 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_SwitchWiFiPower(bool low, ushort planeId) => PlaneCommand(PlaneCmd.WIFI_POWER, low ? (byte)1 : (byte)0, 0, planeId);

        /// <summary>
        /// As with the other switches here, true becomes type 1 and false becomes type 0.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_WiFiBroadcast(bool isOn, ushort planeId) => PlaneCommand(PlaneCmd.WIFI_BROADCAST, isOn ? (byte)1 : (byte)0, 0, planeId);

        /// <param name="type">0确认获取，1主动发送</param>
        public static mavlink_plane_command_t Plane_Cmd_GET_ROUTE_INFO(byte type, ushort planeId) => PlaneCommand(PlaneCmd.ROUTE_INFO, type, 0, planeId);

        /// <param name="type">0蓝牙 1ble</param>
        public static mavlink_plane_command_t Plane_Cmd_BT_BLE_SET(byte type, ushort planeId) => PlaneCommand(PlaneCmd.BT_BLE_SET, type, 0, planeId);

        public static mavlink_plane_command_t Plane_Cmd_MicroPython(ushort planeId) => PlaneCommand(PlaneCmd.MICRO_PYTHON, 0, 0, planeId);

        /// <param name="type">0不抗闪烁，1抗闪烁</param>
        public static mavlink_plane_command_t Plane_Cmd_ResistScreenFlicker(byte type, ushort planeId) => PlaneCommand(PlaneCmd.SCREEN_FLICKER, type, 0, planeId);

        /// <summary>
        /// VERSION_51 carries no arguments.
        /// </summary>
        public static mavlink_plane_command_t Plane_Cmd_51VERSION(ushort planeId) => PlaneCommand(PlaneCmd.VERSION_51, 0, 0, planeId);

        /// <param name="type">0重启 1关机</param>
        public static mavlink_plane_command_t Plane_Cmd_SHUTDOWN_REBOOT(byte type, ushort planeId) => PlaneCommand(PlaneCmd.SHUTDOWN_REBOOT, type, 0, planeId);

        /// <summary> 查询飞机激活状态,飞机以mavlink_plane_ack_extend_t(cmd=28)回复 </summary>
        public static mavlink_plane_command_t Plane_Cmd_ActivateStatus(ushort planeId) => PlaneCommand(PlaneCmd.ACTIVATE, 0, 0, planeId);

        /// <summary> 激活/取消激活飞机(extend为激活时间) </summary>
        /// <param name="type">1激活 0取消激活</param>
        public static mavlink_plane_ack_extend_t Plane_Cmd_Pilot_Active(DateTime dateTime, ushort planeId, byte type)
        {
            // The time is formatted as yyyy-MM-dd HH:mm:ss, 19 ASCII bytes, then zero-padded to
            // 100 bytes by Fixed.
            byte[] extend = Fixed(Encoding.UTF8.GetBytes($"{dateTime:yyyy-MM-dd HH:mm:ss}"), 100);
            // Although it activates a plane, this builds an extended ack rather than a plane
            // command. It still takes the next systemToken, so activation and ordinary commands
            // share one token sequence.
            return new mavlink_plane_ack_extend_t(systemToken++, planeId, PlaneCmd.ACTIVATE, type, 0, extend);
        }
        #endregion

        #region 编队命令
        /// <summary>
        /// Central builder for every formation command. param1 to param4 carry the command's
        /// arguments, and cmd and mode are cast to byte. x, y and z carry coordinates or, for some
        /// commands, other values: Set_RGB puts r, g and b there, and AUX_SETUP puts latitude,
        /// longitude and altitude there.
        /// </summary>
        private static mavlink_formation_cmd_t FormationCmd(MAV_FORM_CMD cmd, FormationCmdMode mode, ushort startId, ushort endId, uint token,
            int param1 = 0, int param2 = 0, int param3 = 0, int param4 = 0, int x = 0, int y = 0, int z = 0)
        {
            // Token 0 means allocate a new one: with formationToken at 5, token 0 gives 5 and
            // leaves the counter at 6, while an explicit token 5 is used as is and the counter
            // stays put. A short holds -32768 to 32767, so an x of 40000 wraps to -25536.
            return new mavlink_formation_cmd_t
            {
                token = token == 0 ? formationToken++ : token,
                param1 = param1,
                param2 = param2,
                param3 = param3,
                param4 = param4,
                start_id = startId,
                end_id = endId,
                x = (short)x,
                y = (short)y,
                z = (short)z,
                cmd = (byte)cmd,
                mode = (byte)mode
            };
        }

        /// <summary>
        /// Arm and disarm take only the mode and the plane range, so param1 to param4 and x, y and
        /// z are all 0. start and end give the range of plane ids addressed; a single plane uses
        /// the same id twice, as CHANGE_ID does.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_ARM(FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ARM, mode, start_planeid, end_planeid, token);

        /// <summary>
        /// Same shape as ARM, differing only in the MAV_FORM_CMD value.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_DISARM(FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_DISARM, mode, start_planeid, end_planeid, token);

        /// <summary> 定时起飞(对时后的起飞时间,高低32位) </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_Takeoff(int delayHigh, int delayLow, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_TAKEOFF, FormationCmdMode.Program, start_planeid, end_planeid, token, delayHigh, delayLow);

        /// <summary>
        /// Land also sends only the mode and the plane range.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_LAND(FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_LAND, mode, start_planeid, end_planeid, token);

        /// <summary> 悬停(秒的整数部分和小数部分) </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_HOLD(int time, int decimalTime, FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_HOLD, mode, start_planeid, end_planeid, token, time, decimalTime);

        /// <summary>
        /// Prepare fixes mode to Program, as do takeoff, operate, time sync, aux setup and erase;
        /// the caller cannot choose the mode for these.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_PREPARE(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_PREPARE, FormationCmdMode.Program, start_planeid, end_planeid, token);

        /// <summary> 编队舞步操作(开始/暂停/继续/停止) </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_OPERATE(int status, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_OPERATE, FormationCmdMode.Program, start_planeid, end_planeid, token, status);

        /// <param name="height">起飞高度(厘米)</param>
        /// <param name="yaw">起飞后重置偏航</param>
        /// <param name="t_force_Cmd">强制起飞</param>
        public static mavlink_formation_cmd_t GetFormationCmd_OneKeyTakeoff(int height, int yaw, FormationCmdMode mode, byte t_force_Cmd, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ONEKEY_TAKEOFF, mode, start_planeid, end_planeid, token, height, yaw, t_force_Cmd);

        /// <param name="distance">距离(厘米),正数上升,负数下降</param>
        public static mavlink_formation_cmd_t GetFormationCmd_UP_DOWN(int speed, FormationCmdMode mode, int distance, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_UP_DOWN, mode, start_planeid, end_planeid, token, speed, distance);

        /// <param name="distance">距离(厘米),正数前进,负数后退</param>
        public static mavlink_formation_cmd_t GetFormationCmd_FORWARD_BACK(int speed, FormationCmdMode mode, int distance, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_FORWARD_BACK, mode, start_planeid, end_planeid, token, speed, distance);

        /// <param name="distance">距离(厘米),正数向左,负数向右</param>
        public static mavlink_formation_cmd_t GetFormationCmd_LEFT_RIGHT(int speed, FormationCmdMode mode, int distance, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_LEFT_RIGHT, mode, start_planeid, end_planeid, token, speed, distance);

        /// <param name="angle">角度,正数向左,负数向右</param>
        public static mavlink_formation_cmd_t GetFormationCmd_RotateL_R(int speed, FormationCmdMode mode, int angle, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ROTATE_L_R, mode, start_planeid, end_planeid, token, speed, angle);

        /// <summary> 直线飞到相对位置(厘米) </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_Straight_Flight(int speed, FormationCmdMode mode, int x, int y, int z, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_STRAIGHT_FLIGHT, mode, start_planeid, end_planeid, token, speed, 0, 0, 0, x, y, z);

        /// <summary> 曲线飞行到相对位置(厘米) </summary>
        /// <param name="rotateSpeed">速度,负数为顺时针</param>
        /// <param name="modelId">曲线模式</param>
        public static mavlink_formation_cmd_t GetFormationCmd_Curve_Flight(int rotateSpeed, int modelId, FormationCmdMode mode, int speed, int height, int distance, ushort start_planeid, ushort end_planeid, uint token = 0, int param4 = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_CURVE_FLIGHT, mode, start_planeid, end_planeid, token, rotateSpeed, modelId, 0, param4, speed, height, distance);

        /// <param name="radius">半径(厘米),负数为顺时针</param>
        public static mavlink_formation_cmd_t GetFormationCmd_Circle(int radius, FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0, int param4 = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_CIRCLE, mode, start_planeid, end_planeid, token, radius, 0, 0, param4);

        /// <summary>
        /// For a flip, the direction enum's integer value goes in param1. param4 passes through
        /// like the optional param4 of the curve, circle, vertical circle, yaw turn and bounce
        /// builders.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_Filp(DIRECTION_OF_MOTION direction, FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0, int param4 = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_FLIP, mode, start_planeid, end_planeid, token, (int)direction, 0, 0, param4);

        /// <param name="radius">半径(厘米)</param>
        public static mavlink_formation_cmd_t GetFormationCmd_Vertical_Circle(int radius, FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0, int param4 = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_VERTICAL_CIRCLE, mode, start_planeid, end_planeid, token, radius, 0, 0, param4);

        /// <param name="loops">圈数,负数为顺时针</param>
        public static mavlink_formation_cmd_t GetFormationCmd_Yaw_Turn(int loops, FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0, int param4 = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_YAW_TURN, mode, start_planeid, end_planeid, token, loops, 0, 0, param4);

        /// <param name="time">次数</param>
        /// <param name="distance">高度(厘米)</param>
        public static mavlink_formation_cmd_t GetFormationCmd_Bounce(int time, int distance, FormationCmdMode mode, ushort start_planeid, ushort end_planeid, uint token = 0, int param4 = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_BOUNCE, mode, start_planeid, end_planeid, token, time, distance, 0, param4);

        /// <param name="duration">持续时间(秒),0为一直亮</param>
        public static mavlink_formation_cmd_t GetFormationCmd_Set_RGB(int duration, FormationCmdMode mode, byte r, byte g, byte b, MAV_RGB_STATUS status, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SET_RGB, mode, start_planeid, end_planeid, token, duration, (int)status, 0, 0, r, g, b);

        /// <summary>
        /// Cancel RGB, like the LED, avoidance and calibration switches further down, fixes mode to
        /// Flight and sends only the plane range.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_Cancel_RGB(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_CANCEL_RGB, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        /// <summary>
        /// ENABLE_LED and DISABLE_LED form an on/off pair with no arguments, under Flight mode.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_ENABLE_LED(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ENABLE_LED, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_DISABLE_LED(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_DISABLE_LED, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        /// <summary>
        /// Brightness goes in param1 unchecked, under Flight mode; GetFormationCmd_SET_PARAMETER
        /// can also carry brightness, packed into bits 16 and up of its param1.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_SET_RGB_BRIGHTNESS(int brightness, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SET_RGB_BRIGHTNESS, FormationCmdMode.Flight, start_planeid, end_planeid, token, brightness);

        /// <summary>
        /// This is only the on/off switch; direction and action settings go through
        /// GetFormationCmd_Set_Avoidance.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_Enable_Avoidance(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ENABLE_AVOIDANCE, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        /// <summary>
        /// Disabling avoidance needs no arguments either.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_Disable_Avoidance(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_DISABLE_AVOIDANCE, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        /// <param name="avoidanceValue">避障方向(低8位)和动作(高8位)</param>
        public static mavlink_formation_cmd_t GetFormationCmd_Set_Avoidance(int avoidanceValue, FormationCmdMode mode, int x, int y, int z, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SET_AVOIDANCE, mode, start_planeid, end_planeid, token, avoidanceValue, 0, 0, 0, x, y, z);

        /// <summary>
        /// param1 holds speed and param2 holds horizontal speed; SET_PARAMETER also packs a
        /// movement speed into its param1.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_SET_VELOCITY(int speed, int horizontalSpeed, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SET_VELOCITY, FormationCmdMode.Flight, start_planeid, end_planeid, token, speed, horizontalSpeed);

        /// <summary>
        /// Yaw sensitivity goes in param1; SET_PARAMETER can carry sensitivity in bits 8 to 15.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_SET_YAWRATE(int sensitivity, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SET_YAWRATE, FormationCmdMode.Flight, start_planeid, end_planeid, token, sensitivity);

        /// <summary>
        /// Landing speed goes in param1; SET_PARAMETER's param2 can carry it in bits 16 and up.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_SET_LAND_SPEED(int speed, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SET_LAND_SPEED, FormationCmdMode.Flight, start_planeid, end_planeid, token, speed);

        /// <param name="param1">移动速度 + (灵敏度 &lt;&lt; 8) + (灯光亮度 &lt;&lt; 16)</param>
        /// <param name="param2">自动避障 + (低电量自动降落 &lt;&lt; 8) + (降落速度 &lt;&lt; 16)</param>
        public static mavlink_formation_cmd_t GetFormationCmd_SET_PARAMETER(int param1, int param2, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SET_PARAMETER, FormationCmdMode.Flight, start_planeid, end_planeid, token, param1, param2);

        /// <summary>
        /// The battery fail-safe and battery warning commands come in on/off pairs of identical
        /// shape; only the MAV_FORM_CMD value differs.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_ENABLE_BATTERY_FS(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ENABLE_BATTERY_FS, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_DISABLE_BATTERY_FS(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_DISABLE_BATTERY_FS, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_SHOWON_WARNING_BATT(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SHOWON_WARNING_BATT, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_SHOWOFF_WARNING_BATT(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_SHOWOFF_WARNING_BATT, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        /// <summary>
        /// The calibration commands come as ENTER/EXIT pairs of identical shape, with
        /// CLEAR_CALLEVEL on its own; all use Flight mode and no arguments.
        /// </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_ENTER_CALACC(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ENTER_CALACC, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_EXIT_CALACC(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_EXIT_CALACC, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_CLEAR_CALLEVEL(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_CLEAR_CALLEVEL, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_ENTER_CALLEVEL(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ENTER_CALLEVEL, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_EXIT_CALLEVEL(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_EXIT_CALLEVEL, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_ENTER_CALMAG(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ENTER_CALMAG, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        public static mavlink_formation_cmd_t GetFormationCmd_EXIT_CALMAG(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_EXIT_CALMAG, FormationCmdMode.Flight, start_planeid, end_planeid, token);

        /// <summary> 对时(本机时间毫秒数的高低32位) </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_TIME_SYNC(int timeHigh, int timeLow, ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_TIME_SYNC, FormationCmdMode.Program, start_planeid, end_planeid, token, timeHigh, timeLow);

        /// <summary> 辅助定位数据:起点纬度/经度/高度(x/y/z)和偏航 </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_AUX_SETUP(ushort start_planeid, ushort end_planeid, int latitude, int longitude, int altitude, int yaw, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_AUX_SETUP, FormationCmdMode.Program, start_planeid, end_planeid, token, yaw, 0, 0, 0, latitude, longitude, altitude);

        /// <summary> 修改飞机编号 </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_CHANGE_ID(ushort planeId, int newPlaneId, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_CHANGE_ID, FormationCmdMode.Flight, planeId, planeId, token, newPlaneId);

        /// <summary> 擦除舞步 </summary>
        public static mavlink_formation_cmd_t GetFormationCmd_ERASE_DANCE(ushort start_planeid, ushort end_planeid, uint token = 0)
            => FormationCmd(MAV_FORM_CMD.CMD_ERASE_DANCE, FormationCmdMode.Program, start_planeid, end_planeid, token);
        #endregion

        #region 其他消息
        /// <summary> 修改WiFi名称或密码 </summary>
        /// <param name="type">1：先修改密码再修改名称。2：先修改名称再修改密码。3：修改密码。4：修改名称</param>
        public static mavlink_wifi_sets_t Get_SetWifi(ushort planeId, byte type, string wifiName, string password, byte mode)
        {
            // Name and password are UTF-8 encoded and fitted to 32 and 64 bytes. Null becomes all
            // zeros, and a longer string is cut at the limit, so a 40-byte name keeps its first 32
            // bytes.
            return new mavlink_wifi_sets_t
            {
                plane_id = planeId,
                type = type,
                mode = mode,
                name = Fixed(Encoding.UTF8.GetBytes(wifiName ?? ""), 32),
                password = Fixed(Encoding.UTF8.GetBytes(password ?? ""), 64)
            };
        }

        /// <summary> 文件头(上传文件前发送) </summary>
        /// <param name="cmd">文件类型</param>
        /// <param name="buffer">MD5(16字节)</param>
        /// <param name="data">文件名</param>
        public static mavlink_file_heads_t FileHeads(uint fileSize, byte[] deviceSN, byte[] md5, ushort planeID, byte cmd, byte[] timeStamp, byte[] buffer, byte[] data)
        {
            // Adapter onto the general overload: a non-null timeStamp wins over deviceSN as the
            // version bytes, md5 wins over buffer, cmd becomes the flag, and channel width and
            // sender id fall back to 0. For example, with timeStamp null and deviceSN set,
            // deviceSN is sent as the version.
            return FileHeads(fileSize, null, timeStamp ?? deviceSN, planeID, (int)cmd, null, md5 ?? buffer, data);
        }

        /// <summary> 文件头(上传文件前发送) </summary>
        /// <param name="flag">文件类型</param>
        public static mavlink_file_heads_t FileHeads(uint fileSize, byte? channel_width, byte[] version, ushort plane_id, int flag, ushort? sender_id, byte[] md5, byte[] filenames)
        {
            // version, md5 and file_name are fitted to 8, 16 and 64 bytes, so a null array gives
            // zeros and a longer file name is cut. flag keeps only the low byte of the int, so 258
            // becomes 2.
            return new mavlink_file_heads_t
            {
                file_size = fileSize,
                plane_id = plane_id,
                sender_id = sender_id ?? 0,
                flag = (byte)flag,
                channel_width = channel_width ?? 0,
                version = Fixed(version, 8),
                md5 = Fixed(md5, 16),
                file_name = Fixed(filenames, 64)
            };
        }

        /// <summary> 控制台命令 </summary>
        public static mavlink_console_t GetPilotConsole(string text)
        {
            // Console text is UTF-8, fitted to 128 bytes; null sends an all-zero buffer.
            return new mavlink_console_t { text = Fixed(Encoding.UTF8.GetBytes(text ?? ""), 128) };
        }

        /// <summary> 手机的经纬度 </summary>
        public static mavlink_longitude_latitude_t SetLongitudeAndLatitude(double longitude, double latitude)
        {
            // Longitude and latitude are copied as doubles without range checks; the parameter
            // order is longitude first.
            return new mavlink_longitude_latitude_t { longitude = longitude, latitude = latitude };
        }

        /// <summary> 色块跟随 </summary>
        public static mavlink_color_track_target_t ColorTrackTarget(byte fun_id, uint data_w, uint data_h, byte[] data, uint rect_x, uint rect_y, uint rect_w, uint rect_h)
        {
            // data is fitted to 147 bytes, padded or cut as Fixed does; the frame size and
            // rectangle pass through unchanged as uints.
            return new mavlink_color_track_target_t
            {
                fun_id = fun_id,
                data_w = data_w,
                data_h = data_h,
                data = Fixed(data, 147),
                rect_x = rect_x,
                rect_y = rect_y,
                rect_w = rect_w,
                rect_h = rect_h
            };
        }

        /// <summary> 巡线 </summary>
        public static mavlink_line_walking_t LineWalking(uint fun_id, uint dist, uint tv, uint way_color, byte line_width)
        {
            // All five values copy straight across; line_width is the only byte field, and nothing
            // needs padding.
            return new mavlink_line_walking_t { fun_id = fun_id, dist = dist, tv = tv, way_color = way_color, line_width = line_width };
        }

        /// <summary> 二维码识别处理 </summary>
        public static mavlink_qrrecognite_deal_t QRRecogniteDeal(double duration, float radius, float qrSize, int runRate, int qrId, byte mode, float yaw_r, sbyte backgroundGrayscale)
        {
            // Fields copy straight across; only the names change, from camel case to the struct's
            // snake case.
            return new mavlink_qrrecognite_deal_t
            {
                duration = duration,
                radius = radius,
                qr_size = qrSize,
                run_rate = runRate,
                qr_id = qrId,
                mode = mode,
                yaw_r = yaw_r,
                background_grayscale = backgroundGrayscale
            };
        }

        /// <param name="mode">模式 0：颜色代码识别，1:启动颜色识别  2:停止颜色识别</param>
        public static mavlink_colorrecog_t ColorRecognite(byte mode)
        {
            // Only mode is set; the struct's other fields stay at their defaults.
            return new mavlink_colorrecog_t { mode = mode };
        }

        /// <param name="mode">0：开启检测 1：停止检测</param>
        public static mavlink_camera_t MarkRecognite(byte mode)
        {
            // Mark detection always sends type 0 and leaves duration at its default.
            return new mavlink_camera_t { mode = mode, type = 0 };
        }

        /// <param name="mode">模式， 0：开启 1：停止</param>
        /// <param name="type">0:开绿灯 闪烁  1:停 2:开 不闪烁 </param>
        public static mavlink_camera_t TrackingQR(byte mode, byte type, ushort duration)
        {
            // Unlike MarkRecognite, this sets type and duration from the caller.
            return new mavlink_camera_t { mode = mode, type = type, duration = duration };
        }

        /// <summary> 定长数组(mavlink结构体的数组字段) </summary>
        private static byte[] Fixed(byte[] bytes, int length)
        {
            // The result always has exactly length bytes, zero-filled beyond the copied part.
            byte[] result = new byte[length];
            // Copies at most length bytes: 5 bytes into 8 leave 3 trailing zeros, 20 bytes into 16
            // keep the first 16, and null input leaves all zeros.
            if (bytes != null)
                Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            // Returning a fresh array means later changes to the input do not affect the message.
            return result;
        }
        #endregion
    }
}

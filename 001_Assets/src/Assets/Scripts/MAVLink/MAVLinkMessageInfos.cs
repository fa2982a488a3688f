/*
 * Links MAVLink message ids to the payload structs that carry them. MAVLINK_MSG_ID names each id.
 * The Infos table holds, for each id, the name, the checksum seed, the minimum and full payload
 * lengths and the struct type, and each full length equals that struct's declared Size. When a
 * message is added or changed, the enum entry, the table row and the struct Size must all agree.
 */
namespace MAVLink
{
    /// <summary>
    /// Ids are not contiguous: 69, then 200 to 218, then 231, 232 and 253.
    /// </summary>
    public enum MAVLINK_MSG_ID
    {
        MANUAL_CONTROL = 69,
        PLANE_COMMAND = 200,
        PLANE_ACK = 201,
        PLANE_ACK_EXTEND = 202,
        FORMATION_CMD = 203,
        FORMATION_CMD_ACK = 204,
        APP_HEARTBEAT = 205,
        REPORT_FLIGHT_DATA = 206,
        REPORT_STATS = 207,
        FILE_HEADS = 208,
        FILE_RESPONSE_INFO = 209,
        WIFI_SETS = 210,
        CONSOLE = 211,
        LONGITUDE_LATITUDE = 212,
        CAMERA = 213,
        COLORRECOG = 214,
        QRRECOGNITE_DEAL = 215,
        LINE_WALKING = 216,
        COLOR_TRACK_TARGET = 217,
        COLOR_TRACK_TARGET_RET = 218,
        PLANE_STATUS = 231,
        BROADCAST_PLANE_STATUS = 232,
        /// <summary>
        /// STATUSTEXT is the only message whose minimum length (51) differs from its full length
        /// (54). Every other row uses one number for both.
        /// </summary>
        STATUSTEXT = 253,
    }

    public static partial class MAVLINK_MESSAGE_INFOS
    {
        // msgid, name, crc extra, min length, length, type
        private static readonly message_info[] Infos =
        {
            new message_info(69, "MANUAL_CONTROL", 243, 11, 11, typeof(mavlink_manual_control_t)),
            new message_info(200, "PLANE_COMMAND", 38, 10, 10, typeof(mavlink_plane_command_t)),
            new message_info(201, "PLANE_ACK", 52, 9, 9, typeof(mavlink_plane_ack_t)),
            new message_info(202, "PLANE_ACK_EXTEND", 188, 109, 109, typeof(mavlink_plane_ack_extend_t)),
            new message_info(203, "FORMATION_CMD", 165, 32, 32, typeof(mavlink_formation_cmd_t)),
            new message_info(204, "FORMATION_CMD_ACK", 79, 9, 9, typeof(mavlink_formation_cmd_ack_t)),
            new message_info(205, "APP_HEARTBEAT", 19, 1, 1, typeof(mavlink_app_heartbeat_t)),
            new message_info(206, "REPORT_FLIGHT_DATA", 222, 31, 31, typeof(mavlink_report_flight_data_t)),
            new message_info(207, "REPORT_STATS", 10, 46, 46, typeof(mavlink_report_stats_t)),
            new message_info(208, "FILE_HEADS", 151, 98, 98, typeof(mavlink_file_heads_t)),
            new message_info(209, "FILE_RESPONSE_INFO", 137, 3, 3, typeof(mavlink_file_response_info_t)),
            new message_info(210, "WIFI_SETS", 249, 100, 100, typeof(mavlink_wifi_sets_t)),
            new message_info(211, "CONSOLE", 98, 128, 128, typeof(mavlink_console_t)),
            new message_info(212, "LONGITUDE_LATITUDE", 20, 16, 16, typeof(mavlink_longitude_latitude_t)),
            new message_info(213, "CAMERA", 107, 21, 21, typeof(mavlink_camera_t)),
            new message_info(214, "COLORRECOG", 204, 4, 4, typeof(mavlink_colorrecog_t)),
            new message_info(215, "QRRECOGNITE_DEAL", 170, 47, 47, typeof(mavlink_qrrecognite_deal_t)),
            new message_info(216, "LINE_WALKING", 43, 18, 18, typeof(mavlink_line_walking_t)),
            new message_info(217, "COLOR_TRACK_TARGET", 135, 172, 172, typeof(mavlink_color_track_target_t)),
            new message_info(218, "COLOR_TRACK_TARGET_RET", 225, 17, 17, typeof(mavlink_color_track_target_ret_t)),
            new message_info(231, "PLANE_STATUS", 4, 10, 10, typeof(mavlink_plane_status_t)),
            new message_info(232, "BROADCAST_PLANE_STATUS", 69, 53, 53, typeof(mavlink_broadcast_plane_status_t)),
            new message_info(253, "STATUSTEXT", 83, 51, 54, typeof(mavlink_statustext_t)),
        };
    }
}

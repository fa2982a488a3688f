/*
 * Names the byte codes used in MAVLink payload fields. Every enum has byte as its base, so values
 * cast directly to and from the byte fields of the message structs. The numbers are wire codes and
 * must keep their values.
 */
namespace MAVLink
{
    // 灯光状态
    public enum MAV_RGB_STATUS : byte
    {
        OFF = 0,
        ON = 1,
        COLOR = 2,
        FAST_BLINK = 3,
        BREATHING = 4,
    }

    // 命令回执结果
    public enum CMD_ACK_RESULT : byte
    {
        /// <summary>
        /// Only 1 has a name. Any other result byte casts to an unnamed value.
        /// </summary>
        RESULT_ACCEPTED = 1,
    }

    // 运动方向
    public enum DIRECTION_OF_MOTION : byte
    {
        /// <summary>
        /// Six directions numbered 0 to 5, in pairs: forward/back, left/right, up/down.
        /// </summary>
        DIRECTION_FORWARD = 0,
        DIRECTION_BACK = 1,
        DIRECTION_LEFT = 2,
        DIRECTION_RIGHT = 3,
        DIRECTION_UP = 4,
        DIRECTION_DOWN = 5,
    }

    // 文件命令
    public enum MAV_CMD : byte
    {
        CMD_DOWN_GAIT_FILE_INFO = 1,
    }

    // 编队命令
    public enum MAV_FORM_CMD : byte
    {
        CMD_ARM = 1,
        CMD_DISARM = 2,
        CMD_TAKEOFF = 3,
        CMD_LAND = 4,
        CMD_HOLD = 5,
        CMD_PREPARE = 6,
        CMD_OPERATE = 7,
        CMD_ONEKEY_TAKEOFF = 8,
        /// <summary>
        /// Codes skip numbers (9, 15 to 19, 25 to 31, 38 to 39, 47 to 49, 54 to 59, 67 to 69). A
        /// byte in a gap casts to a value with no name.
        /// </summary>
        CMD_UP_DOWN = 10,
        CMD_FORWARD_BACK = 11,
        CMD_LEFT_RIGHT = 12,
        CMD_ROTATE_L_R = 13,
        CMD_STRAIGHT_FLIGHT = 14,
        CMD_SET_RGB = 20,
        CMD_CANCEL_RGB = 21,
        CMD_ENABLE_LED = 22,
        CMD_DISABLE_LED = 23,
        CMD_SET_RGB_BRIGHTNESS = 24,
        CMD_CIRCLE = 32,
        CMD_FLIP = 33,
        CMD_VERTICAL_CIRCLE = 34,
        CMD_YAW_TURN = 35,
        CMD_CURVE_FLIGHT = 36,
        CMD_BOUNCE = 37,
        CMD_ENABLE_AVOIDANCE = 40,
        CMD_DISABLE_AVOIDANCE = 41,
        CMD_SET_AVOIDANCE = 42,
        CMD_SET_VELOCITY = 43,
        CMD_SET_YAWRATE = 44,
        CMD_SET_LAND_SPEED = 45,
        CMD_SET_PARAMETER = 46,
        CMD_ENABLE_BATTERY_FS = 50,
        CMD_DISABLE_BATTERY_FS = 51,
        CMD_SHOWON_WARNING_BATT = 52,
        CMD_SHOWOFF_WARNING_BATT = 53,
        CMD_ENTER_CALACC = 60,
        CMD_EXIT_CALACC = 61,
        CMD_CLEAR_CALLEVEL = 62,
        CMD_ENTER_CALLEVEL = 63,
        CMD_EXIT_CALLEVEL = 64,
        CMD_ENTER_CALMAG = 65,
        CMD_EXIT_CALMAG = 66,
        CMD_TIME_SYNC = 70,
        CMD_AUX_SETUP = 71,
        CMD_CHANGE_ID = 72,
        CMD_ERASE_DANCE = 73,
        CMD_SET_TARGET_YAW = 74,
    }
}

/*
 * Payload layouts for the messages in MAVLINK_MESSAGE_INFOS. Each struct uses Pack = 1 and an
 * explicit Size, so it maps byte for byte to the payload with no padding. Fields run from the
 * widest type to the narrowest, as MAVLink's wire order requires. Fixed text and blobs are
 * ByValArray blocks inlined at their SizeConst length. A few structs have constructors that set
 * every field, and the others are filled field by field.
 */
using System.Runtime.InteropServices;

namespace MAVLink
{
    // 手动控制(摇杆)
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 11)]
    public struct mavlink_manual_control_t
    {
        /// <summary>
        /// Four shorts, ushort buttons and byte target add up to 11 bytes. Changing a field means
        /// changing Size and the MANUAL_CONTROL lengths to match.
        /// </summary>
        public short x; // 前后
        public short y; // 左右
        public short z; // 油门
        public short r; // 偏航
        public ushort buttons; // 按键
        public byte target; // 目标系统
    }

    // 飞机命令
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 10)]
    public struct mavlink_plane_command_t
    {
        /// <summary>
        /// token 4 + plane_id 2 + data 2 + cmd 1 + type 1 = 10 bytes.
        /// </summary>
        public uint token; // 令牌
        public ushort plane_id; // 飞机编号
        public ushort data; // 数据
        public byte cmd; // 命令
        public byte type; // 类型
    }

    // 飞机命令回执
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 9)]
    public struct mavlink_plane_ack_t
    {
        /// <summary>
        /// A struct constructor must assign all fields. The 9 bytes are 4+2+1+1+1.
        /// </summary>
        public mavlink_plane_ack_t(uint token, ushort plane_id, byte cmd, byte type, byte result)
        {
            this.token = token;
            this.plane_id = plane_id;
            this.cmd = cmd;
            this.type = type;
            this.result = result;
        }

        public uint token; // 令牌
        public ushort plane_id; // 飞机编号
        public byte cmd; // 命令
        public byte type; // 类型
        public byte result; // 结果
    }

    // 飞机命令扩展回执
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 109)]
    public struct mavlink_plane_ack_extend_t
    {
        /// <summary>
        /// extend is stored as given. To fit the 109-byte layout it must be 100 bytes, after the 9
        /// header bytes.
        /// </summary>
        public mavlink_plane_ack_extend_t(uint token, ushort plane_id, byte cmd, byte type, byte result, byte[] extend)
        {
            this.token = token;
            this.plane_id = plane_id;
            this.cmd = cmd;
            this.type = type;
            this.result = result;
            this.extend = extend;
        }

        public uint token; // 令牌
        public ushort plane_id; // 飞机编号
        public byte cmd; // 命令
        public byte type; // 类型
        public byte result; // 结果
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public byte[] extend; // 扩展数据
    }

    // 编队命令
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
    public struct mavlink_formation_cmd_t
    {
        /// <summary>
        /// token, four int parameters, two ushorts, three shorts and two bytes total 4+16+4+6+2 =
        /// 32 bytes.
        /// </summary>
        public uint token; // 令牌
        public int param1; // 参数1
        public int param2; // 参数2
        public int param3; // 参数3
        public int param4; // 参数4
        public ushort start_id; // 起始编号
        public ushort end_id; // 结束编号
        public short x; // x
        public short y; // y
        public short z; // z
        /// <summary>
        /// A MAV_FORM_CMD value is cast to byte here, which is why that enum has byte as its base.
        /// </summary>
        public byte cmd; // 命令 MAV_FORM_CMD
        public byte mode; // 模式
    }

    // 编队命令回执
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 9)]
    public struct mavlink_formation_cmd_ack_t
    {
        /// <summary>
        /// Builds the 9-byte acknowledgement, 4+2+1+1+1. Here id is the plane number.
        /// </summary>
        public mavlink_formation_cmd_ack_t(uint token, ushort id, byte cmd, byte result, byte mode)
        {
            this.token = token;
            this.id = id;
            this.cmd = cmd;
            this.result = result;
            this.mode = mode;
        }

        public uint token; // 令牌
        public ushort id; // 飞机编号
        public byte cmd; // 命令
        public byte result; // 结果
        public byte mode; // 模式
    }

    // 应用心跳
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1)]
    public struct mavlink_app_heartbeat_t
    {
        /// <summary>
        /// The whole payload is one byte, matching the length of 1 for APP_HEARTBEAT.
        /// </summary>
        public mavlink_app_heartbeat_t(byte mode)
        {
            this.mode = mode;
        }

        public byte mode; // 应用模式
    }

    // 飞行数据
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 31)]
    public struct mavlink_report_flight_data_t
    {
        /// <summary>
        /// The float comes first as the widest field. Then come thirteen shorts and one byte:
        /// 4+26+1 = 31 bytes.
        /// </summary>
        public float baro_alt; // 气压高度
        public short x; // x(cm)
        public short y; // y(cm)
        public short z; // 高度(cm)
        public short vel_x; // 速度x(cm/s)
        public short vel_y; // 速度y(cm/s)
        public short vel_z; // 速度z(cm/s)
        public short accx; // 加速度x
        public short accy; // 加速度y
        public short accz; // 加速度z
        /// <summary>
        /// Angles are sent in hundredths: a raw 4500 means 45.00, so divide by 100 before use.
        /// </summary>
        public short yaw; // 偏航(x100)
        public short pitch; // 俯仰(x100)
        public short roll; // 横滚(x100)
        public short distance; // TOF距离(cm)
        /// <summary>
        /// barrier is a bit mask, so several sides can be set at once: 5 = 1 + 4 means front and
        /// left. Test each side with a bitwise AND.
        /// </summary>
        public byte barrier; // 障碍物标志 1前 2后 4左 8右 16下
    }

    // 飞机状态
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 46)]
    public struct mavlink_report_stats_t
    {
        /// <summary>
        /// The only 8-byte field leads. The total is 8+12+10+6+2+4+4 = 46 bytes.
        /// </summary>
        public ulong flight_time; // 飞行总时长(us)
        public int lat; // 纬度
        public int lon; // 经度
        public int alt; // 高度
        public ushort drone_id; // 飞机编号
        public ushort firmware_version; // 固件版本
        public ushort system_version; // 系统版本
        public ushort sensors_present; // 传感器存在
        public ushort sensors_health; // 传感器健康
        public short x; // 定位x
        public short y; // 定位y
        public short z; // 定位z
        public ushort yaw; // 偏航
        public byte drone_status; // 飞机状态
        public byte battery_volumn; // 电量
        /// <summary>
        /// Signed, unlike the byte fields around it, so it covers -128 to 127.
        /// </summary>
        public sbyte temperature; // 温度
        public byte rgb_status; // 灯光状态
        /// <summary>
        /// A fixed 4-byte inline block, not a string field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] dance_name; // 舞步编号
    }

    // 文件头
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 98)]
    public struct mavlink_file_heads_t
    {
        /// <summary>
        /// The head fields take 10 bytes. version, md5 and file_name add 8+16+64 to reach 98.
        /// </summary>
        public uint file_size; // 文件大小
        public ushort plane_id; // 飞机编号
        public ushort sender_id; // 发送者
        public byte flag; // 文件类型
        public byte channel_width; // 通道宽度
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] version; // 版本
        /// <summary>
        /// 16 bytes, the size of a raw MD5 digest rather than its hex text.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] md5; // MD5
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] file_name; // 文件名
    }

    // 文件回复
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 3)]
    public struct mavlink_file_response_info_t
    {
        public ushort plane_id; // 飞机编号
        public byte target_info; // 结果信息
    }

    // WiFi设置
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 100)]
    public struct mavlink_wifi_sets_t
    {
        /// <summary>
        /// The 4 header bytes, then fixed name and password blocks: 4+32+64 = 100. Longer text
        /// cannot fit.
        /// </summary>
        public ushort plane_id; // 飞机编号
        public byte type; // 类型
        public byte mode; // 模式
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] name; // 名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] password; // 密码
    }

    // 控制台
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 128)]
    public struct mavlink_console_t
    {
        /// <summary>
        /// This single inline block is the whole 128-byte payload.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] text; // 命令
    }

    // 经纬度
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct mavlink_longitude_latitude_t
    {
        /// <summary>
        /// Two doubles, 8+8 = 16 bytes. Longitude precedes latitude on the wire.
        /// </summary>
        public double longitude; // 经度
        public double latitude; // 纬度
    }

    // 识别结果
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 21)]
    public struct mavlink_camera_t
    {
        /// <summary>
        /// Four floats (16), ushort duration (2) and three bytes give 21 bytes.
        /// </summary>
        public float x; // x
        public float y; // y
        public float z; // z
        public float angle; // 角度
        public ushort duration; // 时长
        public byte mode; // 模式
        public byte type; // 类型
        public byte result; // 结果
    }

    // 颜色识别
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4)]
    public struct mavlink_colorrecog_t
    {
        public byte mode; // 模式
        public byte r; // r
        public byte g; // g
        public byte b; // b
    }

    // 二维码识别
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 47)]
    public struct mavlink_qrrecognite_deal_t
    {
        /// <summary>
        /// One double, nine 4-byte fields (36) and three 1-byte fields: 8+36+3 = 47.
        /// </summary>
        public double duration; // 时长
        public float radius; // 半径
        public float qr_size; // 二维码尺寸
        public int run_rate; // 运行频率
        public int qr_id; // 二维码编号
        public float yaw_r; // 偏航
        public float x_com; // x
        public float y_com; // y
        public float z_com; // z
        public float yaw_com; // 偏航
        public byte mode; // 模式
        /// <summary>
        /// Signed, unlike the byte fields next to it.
        /// </summary>
        public sbyte background_grayscale; // 背景灰度
        public byte status; // 状态
    }

    // 巡线
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 18)]
    public struct mavlink_line_walking_t
    {
        /// <summary>
        /// Four uint fields (16) and two bytes: 18 bytes.
        /// </summary>
        public uint fun_id; // 功能
        public uint dist; // 距离
        public uint tv; // 时间
        public uint way_color; // 线颜色
        public byte line_width; // 线宽
        public byte result; // 结果
    }

    // 颜色追踪
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 172)]
    public struct mavlink_color_track_target_t
    {
        /// <summary>
        /// Six uint fields (24), fun_id (1) and the 147-byte data block add up to 172.
        /// </summary>
        public uint data_w; // 数据宽
        public uint data_h; // 数据高
        public uint rect_x; // 区域x
        public uint rect_y; // 区域y
        public uint rect_w; // 区域宽
        public uint rect_h; // 区域高
        public byte fun_id; // 功能
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 147)]
        public byte[] data; // 颜色数据
    }

    // 颜色追踪结果
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 17)]
    public struct mavlink_color_track_target_ret_t
    {
        /// <summary>
        /// The same rectangle fields and fun_id as the request, without its data: 16+1 = 17 bytes.
        /// </summary>
        public uint rect_x; // 区域x
        public uint rect_y; // 区域y
        public uint rect_w; // 区域宽
        public uint rect_h; // 区域高
        public byte fun_id; // 功能
    }

    // 飞机连接状态
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 10)]
    public struct mavlink_plane_status_t
    {
        /// <summary>
        /// Both sizes are uint, so free space is capacity minus occupied.
        /// </summary>
        public uint capacity; // 存储总空间
        public uint occupied; // 存储已用空间
        public ushort plane_id; // 飞机编号
    }

    // 飞机广播
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 53)]
    public struct mavlink_broadcast_plane_status_t
    {
        /// <summary>
        /// 2+1+1+1 header bytes plus sn (32) and ip (16) give 53.
        /// </summary>
        public ushort plane_id; // 飞机编号
        public byte bind_client; // 绑定状态
        public byte wifi_mode; // WiFi模式
        public byte wifi_power; // WiFi信号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] sn; // SN
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ip; // IP
    }

    // 状态文本
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 54)]
    public struct mavlink_statustext_t
    {
        /// <summary>
        /// severity and text make up the first 51 bytes, the minimum length. id and chunk_seq come
        /// after text rather than in size order, bringing the full payload to 54.
        /// </summary>
        public byte severity; // 等级
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        public byte[] text; // 文本
        public ushort id; // 编号
        public byte chunk_seq; // 分块序号
    }
}

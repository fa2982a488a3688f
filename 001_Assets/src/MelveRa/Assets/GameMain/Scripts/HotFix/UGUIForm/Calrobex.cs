namespace Calrobex
{
    /// <summary>
    /// 飞机的WiFi模式(t232.wifi_mode，0 2.4GHz，1 5.8GHz，10 5.2GHz)
    /// </summary>
    public enum WiFiMode : byte
    {
        DedicatedLine = 2,  //专线
        ImageTransfer = 3   //图传
    }

    /// <summary>
    /// 云台角度(为实际角度的10倍)
    /// </summary>
    public static class HorizontalMode
    {
        public const ushort Center = 0;     //回中
    }

    /// <summary>
    /// 云台运动类型
    /// </summary>
    public static class VerticalMode
    {
        public const byte DefaultValue = 4; //恢复默认角度
    }
}

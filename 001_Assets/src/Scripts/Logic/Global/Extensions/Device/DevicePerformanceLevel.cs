/*
 * Three device performance tiers, from Low (0) up to High (2).
 */
namespace GameMain
{
    /// <summary>
    /// 设备性能等级
    /// </summary>
    public enum DevicePerformanceLevel : byte
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}

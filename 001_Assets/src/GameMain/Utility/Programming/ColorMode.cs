/*
 * Drone light colours; None is value 0 and the colours follow in declared order.
 */
namespace DroneProgramming
{
    /// <summary>
    /// 无人机灯光颜色（编程页面按名称传入）。
    /// </summary>
    public enum ColorMode
    {
        None,
        RedColor,
        OrangeColor,
        YellowColor,
        GreenColor,
        CyanColor,
        BlueColor,
        PurpleColor
    }
}

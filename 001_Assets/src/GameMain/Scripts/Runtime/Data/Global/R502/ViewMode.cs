/*
 * Byte-sized view modes; Roaming is 0, so an unset value reads as Roaming.
 */
namespace GameMain
{
    public enum ViewMode : byte
    {
        Roaming = 0,
        Tracking = 1,
        FPVView = 2,
        TopView = 3,
        Default = 4,
    }
}

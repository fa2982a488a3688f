/*
 * Byte-backed states; values 0 and 2 are named, and 1 is not.
 */
namespace GameMain
{
    /// <summary>
    /// 飞机状态(空闲/怠速时可升级固件)
    /// </summary>
    public enum DroneStateMode : byte
    {
        DroneState_Free = 0,
        DroneState_Idle = 2
    }
}

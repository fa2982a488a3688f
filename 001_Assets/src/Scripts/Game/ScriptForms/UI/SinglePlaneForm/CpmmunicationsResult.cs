namespace Modules.RealMachine
{
    /// <summary>
    /// 飞机回执的结果(mavlink_plane_ack_t.result)
    /// </summary>
    public enum CpmmunicationsResult : byte
    {
        SUCCESS_START = 1,  //开启成功
        START_V2 = 2        //正在开启
    }
}

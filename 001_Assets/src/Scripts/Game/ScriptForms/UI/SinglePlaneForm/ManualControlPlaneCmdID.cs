namespace Modules.RealMachine
{
    /// <summary>
    /// 手动控制时飞机回执的命令编号(mavlink_plane_ack_t.cmd)
    /// </summary>
    public enum ManualControlPlaneCmdID : byte
    {
        R_TRANSFER2D = 1,   //二维码开关
        SINGLE_EMPTY = 7    //单发激光
    }
}

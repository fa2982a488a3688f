namespace GameMain
{
    /// <summary>
    /// 编程中无人机的状态
    /// </summary>
    public enum ProgramDroneStatus
    {
        Standby,        //待机
        Launch,         //起飞
        Flying,         //飞行中
        Land,           //降落
        ErrorCommand    //错误指令
    }
}

namespace GameMain
{
    /// <summary>
    /// 单机编程运行状态
    /// </summary>
    public enum ProgrammingStatus
    {
        Standby,    //待机
        Playing,    //运行中
        Paused,     //暂停
        Stopped     //停止
    }
}

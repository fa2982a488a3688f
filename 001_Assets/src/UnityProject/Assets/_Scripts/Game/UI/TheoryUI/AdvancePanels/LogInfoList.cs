namespace GameMain
{
    /// <summary>
    /// 飞机的飞行日志列表
    /// </summary>
    public class LogInfoList
    {
        public LogInfo[] loglist;
    }
}

namespace GameMain
{
    /// <summary>
    /// 编程界面模式(打开WebForm时按名称传入)
    /// </summary>
    public enum ProgrammingMode
    {
        Single, //单机指令编程
        Team,   //多机指令编程
        Level   //闯关模式
    }
}

namespace GameMain
{
    /// <summary>
    /// 编队指令的执行模式
    /// </summary>
    public enum FormationCmdMode : byte
    {
        /// <summary> 飞行控制 </summary>
        Flight = 0,
        /// <summary> 编程/编队 </summary>
        Program = 1
    }
}

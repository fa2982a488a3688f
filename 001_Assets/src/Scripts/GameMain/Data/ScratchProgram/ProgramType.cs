namespace GameMain
{
    /// <summary>
    /// 舞步文件类型(与StoreMode取值一致)
    /// </summary>
    public enum ProgramType : byte
    {
        UserProgram = 2 //用户编程舞步
    }
}

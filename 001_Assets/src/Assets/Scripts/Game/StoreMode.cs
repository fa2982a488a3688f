namespace GameMain
{
    /// <summary>
    /// 舞步文件的来源
    /// </summary>
    public enum StoreMode : byte
    {
        /// <summary> 通用舞步 </summary>
        Universal = 0,
        /// <summary> 授权舞步 </summary>
        Authorize = 1,
        /// <summary> 编程舞步 </summary>
        Program = 2
    }
}

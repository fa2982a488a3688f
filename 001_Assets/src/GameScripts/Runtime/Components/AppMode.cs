namespace GameMain
{
    /// <summary>
    /// App广播给飞机的软件模式(App心跳)
    /// </summary>
    public enum AppMode : byte
    {
        /// <summary> 其他界面 </summary>
        Other = 0,
        /// <summary> 编程模式 </summary>
        Program = 1,
        /// <summary> 编队模式 </summary>
        Formation = 2,
        /// <summary> 对战模式 </summary>
        Battle = 3,
        /// <summary> 航拍模式 </summary>
        Aerial = 4
    }
}

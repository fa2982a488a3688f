namespace GameMain
{
    /// <summary>
    /// 进入飞行场景时的游戏模式
    /// </summary>
    public enum EGameMode : byte
    {
        /// <summary>
        /// 多人对战
        /// </summary>
        Battle = 1,
    }
}

namespace GameMain
{
    /// <summary>
    /// AR游戏模式（数值保存在设置"m_ARGameMode"中，0表示未进入AR游戏）
    /// </summary>
    public enum ARGameMode : byte
    {
        /// <summary>
        /// 打气球
        /// </summary>
        BalloonGame = 1,
        /// <summary>
        /// 障碍赛（躲避）
        /// </summary>
        DodgeGame = 2,
        /// <summary>
        /// 交通
        /// </summary>
        TrafficGame = 3,
        /// <summary>
        /// 穿越
        /// </summary>
        ThroughGame = 4,
        /// <summary>
        /// 救援
        /// </summary>
        RescueGame = 5,
    }
}

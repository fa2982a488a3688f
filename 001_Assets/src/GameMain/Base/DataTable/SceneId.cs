namespace GameMain
{
    /// <summary>
    /// 场景编号（场景表 Scene 的行编号）。
    /// </summary>
    public enum SceneId
    {
        /// <summary>
        /// 菜单场景。
        /// </summary>
        MenuScene = 1,

        /// <summary>
        /// 飞行场景。
        /// </summary>
        FlightScene = 2,
    }
}

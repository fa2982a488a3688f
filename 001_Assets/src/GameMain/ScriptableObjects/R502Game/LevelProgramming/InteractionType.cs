namespace LevelProgramming
{
    /// <summary>
    /// 互动积木交互种类
    /// </summary>
    public enum InteractionType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 起点
        /// </summary>
        StartPoint = 1,
        /// <summary>
        /// 中转点
        /// </summary>
        CenterPoint = 2,
        /// <summary>
        /// 终点
        /// </summary>
        EndPoint = 3,
        /// <summary>
        /// 默认(非交互点)
        /// </summary>
        Default = 4
    }
}

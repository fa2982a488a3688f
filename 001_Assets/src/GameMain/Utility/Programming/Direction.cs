namespace DroneProgramming
{
    /// <summary>
    /// 无人机相对自身的运动方向（编程页面按名称传入）。
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// 前
        /// </summary>
        Forward,
        /// <summary>
        /// 后
        /// </summary>
        Back,
        /// <summary>
        /// 左
        /// </summary>
        Left,
        /// <summary>
        /// 右
        /// </summary>
        Right,
        /// <summary>
        /// 上
        /// </summary>
        Up,
        /// <summary>
        /// 下
        /// </summary>
        Down
    }
}

namespace GameMain
{
    /// <summary>
    /// 无人机灯光效果（编程页面按名称传入）。
    /// </summary>
    public enum LightEffectMode
    {
        /// <summary>
        /// 呼吸
        /// </summary>
        Bln,
        /// <summary>
        /// 常亮
        /// </summary>
        LightOn,
        /// <summary>
        /// 熄灭
        /// </summary>
        LightOff,
        /// <summary>
        /// 七彩
        /// </summary>
        Colorful,
        /// <summary>
        /// 闪烁
        /// </summary>
        Flicker
    }
}

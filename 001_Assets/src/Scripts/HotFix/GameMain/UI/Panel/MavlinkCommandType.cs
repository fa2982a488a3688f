namespace GameMain
{
    /// <summary>
    /// 特殊动作面板的指令类型
    /// </summary>
    public enum MavlinkCommandType : byte
    {
        /// <summary> 编队指令 </summary>
        FormationCommand = 0,
        /// <summary> 巡线 </summary>
        LineWalking = 1,
        /// <summary> 目标跟随 </summary>
        TrackingTarget = 2,
        /// <summary> 校准 </summary>
        Calibration = 3,
        /// <summary> 翻滚 </summary>
        Flip = 4
    }
}

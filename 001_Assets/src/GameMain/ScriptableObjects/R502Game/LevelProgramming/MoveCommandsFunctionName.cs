namespace LevelProgramming
{
    /// <summary>
    /// Movement commands run from 5010001 to 5010016, and the entries from 5011002 up form a
    /// separate run. New entries must keep every number unique, because equal values would compare
    /// as the same command.
    /// </summary>
    public enum MoveCommandsFunctionName
    {
        None = 0,
        /// <summary>
        /// 发射起飞
        /// </summary>
        Launch = 5010001,
        /// <summary>
        /// 围裙开合
        /// </summary>
        Apron = 5010002,
        /// <summary>
        /// 悬停
        /// </summary>
        Hovering = 5010003,
        /// <summary>
        /// 平移
        /// </summary>
        HorizontalMovement = 5010004,
        /// <summary>
        /// 旋转度数
        /// </summary>
        RotateDegrees = 5010005,
        /// <summary>
        /// 翻滚
        /// </summary>
        Flip = 5010006,
        /// <summary>
        /// 弧形摆动飞行
        /// </summary>
        BouncingFlight = 5010007,
        /// <summary>
        /// 围绕点旋转
        /// </summary>
        RotateAroundPoint = 5010008,
        /// <summary>
        /// 自旋
        /// </summary>
        RotateSelf = 5010009,
        /// <summary>
        /// 移动到点
        /// </summary>
        MoveToPoint = 5010010,
        /// <summary>
        /// 椭圆曲线移动
        /// </summary>
        MoveByEllipticCurve = 5010011,
        /// <summary>
        /// 更新无人机灯效
        /// </summary>
        UpdateDroneLightEffect = 5010012,
        /// <summary>
        /// 升降
        /// </summary>
        VerticalMovement = 5010013,
        /// <summary>
        /// These entries have no summaries, but the values carry on the 501 sequence without gaps
        /// up to 5010016.
        /// </summary>
        EmitLaser = 5010014,
        TagCard = 5010015,
        OpticalFlowLandingPoint = 5010016,
        /// <summary>
        /// Numbering jumps here to 5011002, and 5011001, 5011003 and 5011004 are not defined.
        /// </summary>
        AllCommandClear = 5011002,
        BlocksNumber = 5011005,
        Connected = 5011006,
        BlockJsonData = 5011007,
        ScratchLoadComplete = 5011008
    }
}

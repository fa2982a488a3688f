namespace GameMain
{
    /// <summary>
    /// 积木生成舞步的检查结果
    /// </summary>
    public enum ScratchResultStatus
    {
        Normal,                             //正常
        NeedEvent,                          //缺少开始事件
        NeedTakeOffCoordinate,              //缺少起飞坐标
        NeedTakeOff,                        //缺少起飞
        NeedLand,                           //缺少降落
        TakeOffCoordinateMustBeforeTakeOff, //起飞坐标须在起飞之前
        TakeOffMustAfterTakeOffCoordinate,  //起飞须在起飞坐标之后
        LandMustAtEnd,                      //降落须在最后
        FrameOverLimit,                     //帧数超出上限
        TakeOffMustAfterEvent               //起飞须在开始事件之后
    }
}

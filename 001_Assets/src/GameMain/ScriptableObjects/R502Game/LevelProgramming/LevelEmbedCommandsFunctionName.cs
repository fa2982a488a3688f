namespace LevelProgramming
{
    /// <summary>
    /// Every value after None is 503 followed by a four-digit sequence from 0001 to 0021.
    /// UpdateDroneLightEffect, TagCard and OpticalFlowLandingPoint also appear in
    /// MoveCommandsFunctionName with different numbers, so a name does not map to one value across
    /// both enums.
    /// </summary>
    public enum LevelEmbedCommandsFunctionName
    {
        None = 0,
        UpdateDroneLightEffect = 5030001,
        /// <summary>
        /// 杂草除除除
        /// </summary>
        Weeding = 5030002,
        /// <summary>
        /// 为果树除虫
        /// </summary>
        Deworming = 5030003,
        /// <summary>
        /// 为果树浇水
        /// </summary>
        Irrigating = 5030004,
        /// <summary>
        /// 为果树施肥
        /// </summary>
        Fertilizing = 5030005,
        /// <summary>
        /// 采摘水果
        /// </summary>
        PickingFruit = 5030006,
        /// <summary>
        /// 抓取物品
        /// </summary>
        Grabbing = 5030007,
        /// <summary>
        /// 放置物品
        /// </summary>
        PutDown = 5030008,
        /// <summary>
        /// 激活石门
        /// </summary>
        ActivateStoneGate = 5030009,
        /// <summary>
        /// 激活指示牌
        /// </summary>
        ActivateGuidepost = 5030010,
        TagCard = 5030011,
        OpticalFlowLandingPoint = 5030012,
        CountLandingPoint = 5030013,
        HideGround = 5030014,
        PickElement = 5030015,
        ThrowElement = 5030016,
        HitTarget = 5030017,
        CircleTarget = 5030018,
        OpenWing = 5030019,
        QRCode = 5030020,
        SetLaserRay = 5030021
    }
}

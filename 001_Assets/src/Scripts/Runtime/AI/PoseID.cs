namespace com.zalbevia.f09.ai
{
    /// <summary>
    /// 识别结果
    /// 为空——OTM
    /// 左手——HAND_TO_HEAD
    /// 右手——HAND_TO_SOULDER
    /// 右手平举——RIGHT_HAND_HORIZON
    /// 左手平举——LEFT_HAND_HORIZON
    /// 站立——STANDUP
    /// 跪——SIT_DOWN
    /// </summary>
    public enum PoseID
    {
        /// <summary>
        /// 为空
        /// </summary>
        OTM = 0,

        /// <summary>
        /// 左手
        /// </summary>
        HAND_TO_HEAD = 1,

        /// <summary>
        /// 右手
        /// </summary>
        HAND_TO_SOULDER = 2,

        /// <summary>
        /// 右手平举
        /// </summary>
        RIGHT_HAND_HORIZON = 3,

        /// <summary>
        /// 左手平举
        /// </summary>
        LEFT_HAND_HORIZON = 4,

        /// <summary>
        /// 站立
        /// </summary>
        STANDUP = 5,

        /// <summary>
        /// 跪
        /// </summary>
        SIT_DOWN = 6,
        
        /// <summary>
        /// 无效状态
        /// </summary>
        NONE = 7
    }
}

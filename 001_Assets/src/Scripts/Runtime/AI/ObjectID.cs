namespace com.zalbevia.f09.ai
{
    /// <summary>
    /// Enum values run 0 to 8 and differ from the numbers written in the member comments, so never
    /// use those numbers as enum values. An unset ObjectID reads as BOOK.
    /// </summary>
    public enum ObjectID
    {
        /// <summary>
        /// 书本-255
        /// </summary>
        BOOK = 0,

        /// <summary>
        /// 猫-150
        /// </summary>
        CAT = 1,

        /// <summary>
        /// 狗-252
        /// </summary>
        DOG = 2,

        /// <summary>
        /// 花-245
        /// </summary>
        FLOWER = 3,

        /// <summary>
        /// 笔-254
        /// </summary>
        PEN = 4,

        /// <summary>
        /// 人-250
        /// </summary>
        PERSON = 5,

        /// <summary>
        /// 拳头
        /// </summary>
        FIST = 6,

        /// <summary>
        /// 手掌
        /// </summary>
        HAND = 7,
        
        /// <summary>
        /// 呼拉圈-234
        /// </summary>
        HULA_UAV = 8
    }
}

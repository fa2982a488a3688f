namespace com.zalbevia.f09.ai
{
    /// <summary>
    /// Box values are ints. A default value has ID BOOK, because BOOK is 0.
    /// </summary>
    public struct DetectObjectData
    {
        /// <summary>
        /// 标签ID
        /// </summary>
        public ObjectID ID;

        /// <summary>
        /// 横坐标
        /// </summary>
        public int x;

        /// <summary>
        /// 纵坐标
        /// </summary>
        public int y;

        /// <summary>
        /// 宽度
        /// </summary>
        public int width;

        /// <summary>
        /// 高度
        /// </summary>
        public int height;
    }
}

namespace com.zalbevia.f09.ai
{
    /// <summary>
    /// xy_s is null in a default value, so check it before indexing.
    /// </summary>
    public struct DetectPoseData
    {
        /// <summary>
        /// 标签ID
        /// </summary>
        public PoseID ID;

        /// <summary>
        /// 八个点坐标数组
        /// </summary>
        public float[] xy_s;
    }
}

namespace UnityGameFramework.Runtime
{
    /// <summary>
    /// 相册媒体类型
    /// </summary>
    public enum AlbumMedioType : byte
    {
        /// <summary>
        /// 前置摄像头视频
        /// </summary>
        ForwardVideo = 0,

        /// <summary>
        /// 后置摄像头视频
        /// </summary>
        BackwardVideo = 1,

        /// <summary>
        /// 照片
        /// </summary>
        Photo = 2,
    }
}

namespace com.zalbevia.f09.scene.fighting3
{
    /// <summary>
    /// 对战场景常量
    /// </summary>
    public static class Define
    {
        /// <summary>
        /// 飞机扩展应答的命令号（mavlink_plane_ack_extend_t.cmd）
        /// </summary>
        public enum PlaneMessageACKExtend : byte
        {
            /// <summary>
            /// 被红外激光击中
            /// </summary>
            HIT = 7,
        }
    }
}

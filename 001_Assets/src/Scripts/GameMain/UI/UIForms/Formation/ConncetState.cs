namespace GameMain
{
    /// <summary>
    /// 飞机连接状态(与NetDevice.ConncetState比较)
    /// </summary>
    public static class ConncetState
    {
        /// <summary> 未连接 </summary>
        public const int NotConncet = 0;
        /// <summary> 连接成功 </summary>
        public const int Success = 2;
    }
}

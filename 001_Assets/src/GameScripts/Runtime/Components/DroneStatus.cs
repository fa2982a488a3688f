namespace GameMain
{
    /// <summary>
    /// 飞机状态值(与NetDevice.DroneStatus的字节值比较)
    /// </summary>
    public static class DroneStatus
    {
        /// <summary> 上锁 </summary>
        public const byte Locked = 0;
        /// <summary> 待机 </summary>
        public const byte Standby = 0;
        /// <summary> 未解锁 </summary>
        public const byte Disarmed = 0;
        /// <summary> 已降落,电机怠速 </summary>
        public const byte Landed = 2;
        /// <summary> 电机怠速运转 </summary>
        public const byte Driving = 2;
        /// <summary> 返航降落 </summary>
        public const byte ReturingLanding = 7;
        /// <summary> 遥控降落 </summary>
        public const byte RcLanding = 9;
    }
}

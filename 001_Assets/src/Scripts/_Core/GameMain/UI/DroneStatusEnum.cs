namespace GameMain
{
    /// <summary>
    /// 飞机飞行状态
    /// </summary>
    public enum DroneStatusEnum : byte
    {
        /// <summary> 上锁 </summary>
        Locked = 0,
        /// <summary> 电机启动 </summary>
        MotorsStarting = 1,
        /// <summary> 电机怠速 </summary>
        MotorsRunningIdle = 2,
        /// <summary> 起飞中 </summary>
        TakingOff = 3,
        /// <summary> 自动飞行 </summary>
        AutoFlying = 4,
        /// <summary> 定点警告 </summary>
        FixedPlaneWarning = 5,
        /// <summary> 手动飞行 </summary>
        FlyingByPilot = 6,
        /// <summary> 返航 </summary>
        ReturningHome = 7,
        /// <summary> 快速下坠 </summary>
        RapidFalling = 8,
        /// <summary> 强制降落 </summary>
        ForcedLanding = 9,
        /// <summary> 回到中心 </summary>
        BackingToTheCenter = 10
    }
}

namespace GameMain
{
    /// <summary>
    /// 飞机未解锁时的状态(LinkedPlane.DroneStatus)
    /// </summary>
    public enum DroneStatusMask : byte
    {
        Unlock = 0,             //未解锁
        UnlockSelfCheckOK = 2   //未解锁，自检通过
    }
}

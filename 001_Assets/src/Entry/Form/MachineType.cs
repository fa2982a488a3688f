namespace GameMain
{
    /// <summary>
    /// 编程机型(SkillInfo.MachineType)
    /// </summary>
    public enum MachineType
    {
        Drone = 1,  //无人机
        Car = 2     //小车
    }
}

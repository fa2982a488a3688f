namespace GameMain
{
    /// <summary>
    /// 断开飞机连接的原因(DroneManager.Disconnect的unbind参数)
    /// </summary>
    public enum UDPQuitReason : byte
    {
        Normal = 0  //主动解绑
    }
}

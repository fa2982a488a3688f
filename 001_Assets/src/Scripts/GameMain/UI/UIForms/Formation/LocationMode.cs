namespace GameMain
{
    /// <summary>
    /// 定位方式(设置"ProgramLocationMode":1 UWB,2 二维码)
    /// </summary>
    public enum LocationMode : byte
    {
        UWB = 1,
        QR = 2
    }
}

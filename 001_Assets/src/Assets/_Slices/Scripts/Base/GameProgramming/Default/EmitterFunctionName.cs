namespace GameMain
{
    /// <summary>
    /// 发射器类积木
    /// </summary>
    public enum EmitterFunctionName
    {
        SetFrequency = 1030001,     //设置激光频率
        FireSingleLaser = 1030002,  //发射单次激光
        StopLaser = 1030003,        //停止激光
        FireMultiLaser = 1030004    //发射多次激光
    }
}

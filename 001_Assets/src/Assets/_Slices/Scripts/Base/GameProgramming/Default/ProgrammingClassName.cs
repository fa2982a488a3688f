namespace GameMain
{
    /// <summary>
    /// 单机编程积木类别(积木编号 = 类别 * 10000 + 序号)
    /// </summary>
    public enum ProgrammingClassName
    {
        BasicFunctions = 101,   //基础飞行类
        SensorValues = 102,     //传感器类
        EmitterFunctions = 103, //发射器类
        MediaFunctions = 104,   //媒体类
        AIIntelligence = 105    //AI智能类
    }
}

namespace GameMain
{
    /// <summary>
    /// 传感器类积木
    /// </summary>
    public enum SensorFunctionName
    {
        GetAngles = 1020001,            //姿态角
        GetAcceleration = 1020002,      //加速度
        GetSpeed = 1020003,             //速度
        GetBattery = 1020004,           //电量
        GetObstacle = 1020005,          //障碍物
        GetPosition = 1020006,          //位置
        QRCodeCarpet = 1020007,         //二维码地毯
        ObstacleAvoidance = 1020008,    //避障开关
        LaserReception = 1020009,       //激光接收
        HitByLaser = 1020010,           //被激光击中
        Electromagnet = 1020011,        //电磁铁
        SteeringEngine = 1020012,       //舵机
        GetTOFAltitude = 1020013,       //TOF高度
        SteeringEngineSwitch = 1020014, //舵机开关
        EmbedElectromagnet = 1020015,   //嵌入式电磁铁
        EmbedSteeringEngine = 1020016   //嵌入式舵机
    }
}

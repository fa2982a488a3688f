namespace GameMain
{
    /// <summary>
    /// 基础飞行类积木
    /// </summary>
    public enum BasicFunctionName
    {
        Undefined = 0,
        LaunchHeight = 1010001,             //起飞
        Land = 1010002,                     //降落
        Hovering = 1010003,                 //悬停
        RotateAroundPoint = 1010004,        //围绕点旋转
        RotateSelf = 1010005,               //自旋
        MoveByDirection = 1010006,          //朝向飞行
        RotateDegrees = 1010007,            //旋转度数
        Flip = 1010008,                     //翻滚
        BouncingFlight = 1010009,           //弹跳飞行
        MoveToPoint = 1010010,              //移动到点
        MoveByEllipticCurve = 1010011,      //椭圆曲线移动
        UpdateDroneLightEffect = 1010012,   //更新无人机灯效
        SetAvoidance = 1010013,             //设置避障
        SetDroneStatus = 1010014,           //设置无人机状态
        QRLand = 1010015,                   //二维码降落
        LaunchHeightWithClamp = 1010016,    //带夹爪起飞
        QRLandWithLimit = 1010017,          //限定二维码降落
        AllCommandClear = 1011002,          //所有飞行指令已清除
        BlocksNumber = 1011005,             //积木数量
        Connected = 1011006,                //网页连接成功
        BlockJsonData = 1011007,            //积木Json数据
        ScratchLoadComplete = 1011008,      //网页加载完成
        GenerateDanceStep = 1011009,        //生成舞步文件
        BlockPythonAndJsonData = 1011010    //积木Python和Json数据
    }
}

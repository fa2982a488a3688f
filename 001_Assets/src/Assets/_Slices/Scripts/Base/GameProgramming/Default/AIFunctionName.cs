namespace GameMain
{
    /// <summary>
    /// AI智能类积木
    /// </summary>
    public enum AIFunctionName
    {
        TrackingQRCode = 1050001,           //追踪二维码
        FlowLineWalking = 1050002,          //光流巡线
        AimingColor = 1050003,              //对准颜色
        TrackingPose = 1050004,             //识别姿态
        TrackingTag = 1050005,              //识别标签
        TrackingPicture = 1050006,          //识别图片
        IdentifyQRCode = 1050007,           //识别二维码
        FrontCameraIdentifyQRCode = 1050008,//前置相机识别二维码
        GetIdentifyResult = 1050009,        //获取识别结果
        GetIdentifyColorResult = 1050010,   //获取颜色识别结果
        GetTargetPosition = 1050011,        //获取目标位置
        AimingQRCode = 1050012,             //对准二维码
        FrontCameraAimingQRCode = 1050013,  //前置相机对准二维码
        GetQRAndDroneProperty = 1050014,    //获取二维码与无人机属性
        CoordinateDrawingFrame = 1050015,   //坐标画框
        DeleteImageFrame = 1050016,         //删除画框
        CameraLineWalking = 1050017,        //相机巡线
        IdentifyQRCodeWithRadius = 1050018, //识别指定范围二维码
        AimingQRCodeToDegree = 1050019      //对准二维码到角度
    }
}

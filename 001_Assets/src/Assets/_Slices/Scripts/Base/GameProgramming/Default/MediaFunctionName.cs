namespace GameMain
{
    /// <summary>
    /// 媒体类积木
    /// </summary>
    public enum MediaFunctionName
    {
        TakePhoto = 1040001,    //拍照
        Recording = 1040002,    //录像
        CameraAngle = 1040003,  //相机角度
        CameraReset = 1040004   //相机复位
    }
}

/*
 * Plane replies to a dance-step file transfer, numbered 0 to 4; value 4 has the same name and
 * meaning as in UploadBroadTargetInfo.
 */
namespace GameMain
{
    /// <summary>
    /// 飞机对舞步文件传输结果的回复(mavlink_file_response_info_t.target_info)
    /// </summary>
    public enum UploadFileTargetInfo : byte
    {
        TransferFileErrorTargetInfo = 0,    //舞步文件传输错误
        SizeInconsistentTargetInfo = 1,     //舞步文件大小不一致
        MD5InconsistentTargetInfo = 2,      //舞步文件md5不一致
        TransferFileSuccessTargetInfo = 3,  //舞步文件传输成功
        ConnectTcpFailureTargetInfo = 4     //飞机建立Tcp失败
    }
}

/*
 * Plane replies to a dance-step file header; values start at 2, so any other byte casts to an
 * unnamed member.
 */
namespace GameMain
{
    /// <summary>
    /// 飞机对舞步文件头部信息的回复(mavlink_file_response_info_t.target_info)
    /// </summary>
    public enum UploadBroadTargetInfo : byte
    {
        ReceivedInfoSuccessTargetInfo = 2,  //舞步文件头部信息验证成功
        DanceStepFileExistTargetInfo = 3,   //舞步文件已存在
        ConnectTcpFailureTargetInfo = 4,    //飞机建立Tcp失败
        CloseDanceStepFileTargetInfo = 5    //飞机需要关闭舞步文件
    }
}

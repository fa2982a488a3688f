/*
 * Codes the drone returns after a file transfer; only 3 means success, and 4 carries the same
 * meaning as in FileResponse.
 */
namespace GameMain
{
    /// <summary>
    /// 飞机对文件传输结果的回复(mavlink_file_response_info_t.target_info)
    /// </summary>
    public enum FileTransStatus : byte
    {
        File_Trans_Failed = 0,              //文件传输错误
        File_Trans_Length_Fail = 1,         //文件大小不一致
        File_Trans_Md5_Fail = 2,            //文件md5不一致
        File_Trans_Success = 3,             //文件传输成功
        File_Trans_Create_Tcp_Failed = 4    //飞机建立Tcp失败
    }
}

/*
 * Codes the drone returns after checking a file's header info; numbering starts at 2, and only
 * these four values are named.
 */
namespace GameMain
{
    /// <summary>
    /// 飞机对文件头部信息的回复(mavlink_file_response_info_t.target_info)
    /// </summary>
    public enum FileResponse : byte
    {
        File_Info_Validate_Success = 2,                 //文件信息验证成功，开始传输文件
        File_Info_Validate_AlreadyExistSame_File = 3,   //飞机内存在相同md5文件
        File_Info_Validate_Create_Tcp_Failed = 4,       //飞机建立Tcp失败
        File_Info_Validate_Close_DanceFile = 5          //飞机需要关闭舞步文件
    }
}

/*
 * Extension methods on a file path string that forward MD5 hashing and TCP upload to FileUtility.
 */
using System.Net;
using System.Threading.Tasks;
using GameMain;

namespace CoreUnityEntry
{
    /// <summary>
    /// 文件路径的扩展方法
    /// </summary>
    public static class FileExtension
    {
        /// <summary>
        /// 文件的md5
        /// </summary>
        public static string GetFileMD5(this string filePath, int bufferSize, bool upper)
        {
            return FileUtility.GetFileMD5(filePath, bufferSize, upper);
        }

        /// <summary>
        /// 通过Tcp把文件发送到飞机
        /// </summary>
        public static Task<bool> UploadingFile(this string filePath, IPAddress ipAddress, int port)
        {
            // Passes null as the first argument and fixes the last two at 3 and 1000; callers
            // cannot change them.
            return FileUtility.UploadingFile(null, filePath, ipAddress, port, 3, 1000);
        }
    }
}

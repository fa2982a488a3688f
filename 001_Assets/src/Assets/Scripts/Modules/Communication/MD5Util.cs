/*
 * Hashes a byte array with MD5 and returns the digest as lowercase hexadecimal text.
 */
using System.Security.Cryptography;
using System.Text;

namespace Manager
{
    public class MD5Util
    {
        /// <summary>
        /// 文件内容的 MD5（32 位小写）
        /// </summary>
        public static string getFileMD5(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(bytes);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    // Each byte becomes two lowercase hex digits, so the 16-byte digest yields 32
                    // characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}

// Stand-in for Aliyun's OSS SDK helpers (Aliyun.OSS.Util): request signing and name checks used by OssClient.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Aliyun.OSS.Util
{
    internal static class OssUtils
    {
        public static string Sign(string secret, string stringToSign)
        {
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secret ?? "")))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
        }

        public static void CheckBucketAndKey(string bucketName, string key)
        {
            if (string.IsNullOrEmpty(bucketName)) throw new ArgumentException("bucketName is empty");
            if (string.IsNullOrEmpty(key) || key.StartsWith("/") || key.StartsWith("\\")) throw new ArgumentException("invalid object key: " + key);
        }

        public static bool IsPathStyleHost(Uri endpoint)
        {
            return endpoint.HostNameType == UriHostNameType.IPv4 || endpoint.HostNameType == UriHostNameType.IPv6
                || string.Equals(endpoint.Host, "localhost", StringComparison.OrdinalIgnoreCase);
        }

        public static string EscapeKey(string key)
        {
            string[] parts = key.Split('/');
            for (int i = 0; i < parts.Length; i++) parts[i] = Uri.EscapeDataString(parts[i]);
            return string.Join("/", parts);
        }
    }
}

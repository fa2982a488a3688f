// Stand-in for Aliyun's OSS SDK request/result models (Aliyun.OSS.Model): GeneratePresignedUriRequest, PutObjectResult.
using System;
using System.Net;

namespace Aliyun.OSS.Model
{
    public class GeneratePresignedUriRequest
    {
        /// <summary>
        /// Takes its arguments unchecked; the SDK's constructor validates bucket, key and method.
        /// </summary>
        public GeneratePresignedUriRequest(string bucketName, string key, SignHttpMethod httpMethod)
        {
            BucketName = bucketName;
            Key = key;
            Method = httpMethod;
            Expiration = DateTime.Now.AddMinutes(15);
        }

        public string BucketName { get; }
        public string Key { get; }
        public SignHttpMethod Method { get; }
        public DateTime Expiration { get; set; }
    }

    public class PutObjectResult
    {
        public HttpStatusCode HttpStatusCode { get; internal set; }
        public string ETag { get; internal set; }
    }
}

// Stand-in for Aliyun's OSS SDK client (Aliyun.OSS.OssClient): PUTs objects over HTTP, signed with the OSS
// V1 scheme (HMAC-SHA1 of the canonical request; STS token sent as x-oss-security-token / security-token).
// URL style: an endpoint whose host is a domain name is addressed virtual-hosted,
// {scheme}://{bucket}.{endpoint-host}/{key}; an endpoint whose host is an IP address or "localhost" is
// addressed path style, {endpoint}/{bucket}/{key}. An endpoint given without a scheme is taken as http.
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using Aliyun.OSS.Model;
using Aliyun.OSS.Util;

namespace Aliyun.OSS
{
    /// <summary>
    /// Only Put exists here, where the SDK's SignHttpMethod also names Get, Delete, Head and Post.
    /// The client keeps just the plain and presigned-URL PutObject calls and GeneratePresignedUri.
    /// </summary>
    public enum SignHttpMethod { Put }

    public class OssClient
    {
        private static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private readonly Uri m_Endpoint;
        private readonly string m_AccessKeyId;
        private readonly string m_AccessKeySecret;
        private readonly string m_SecurityToken;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
            if (string.IsNullOrEmpty(endpoint)) throw new ArgumentException("endpoint is empty", nameof(endpoint));
            if (!endpoint.Contains("://")) endpoint = "http://" + endpoint;
            m_Endpoint = new Uri(endpoint);
            m_AccessKeyId = accessKeyId;
            m_AccessKeySecret = accessKeySecret;
            m_SecurityToken = string.IsNullOrEmpty(securityToken) ? null : securityToken;
        }

        public PutObjectResult PutObject(string bucketName, string key, Stream content)
        {
            OssUtils.CheckBucketAndKey(bucketName, key);
            string date = DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture);
            const string contentType = "application/octet-stream";
            string ossHeaders = m_SecurityToken != null ? "x-oss-security-token:" + m_SecurityToken + "\n" : "";
            string stringToSign = "PUT\n\n" + contentType + "\n" + date + "\n" + ossHeaders + "/" + bucketName + "/" + key;

            var request = new HttpRequestMessage(HttpMethod.Put, ObjectUri(bucketName, key, null));
            request.Headers.TryAddWithoutValidation("Date", date);
            request.Headers.TryAddWithoutValidation("Authorization", "OSS " + m_AccessKeyId + ":" + OssUtils.Sign(m_AccessKeySecret, stringToSign));
            if (m_SecurityToken != null) request.Headers.TryAddWithoutValidation("x-oss-security-token", m_SecurityToken);
            request.Content = new StreamContent(content);
            request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            return Send(request);
        }

        public PutObjectResult PutObject(Uri signedUrl, Stream content)
        {
            if (signedUrl == null) throw new ArgumentNullException(nameof(signedUrl));
            var request = new HttpRequestMessage(HttpMethod.Put, signedUrl) { Content = new StreamContent(content) };
            return Send(request);
        }

        public Uri GeneratePresignedUri(GeneratePresignedUriRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            OssUtils.CheckBucketAndKey(request.BucketName, request.Key);
            long expires = new DateTimeOffset(request.Expiration.ToUniversalTime()).ToUnixTimeSeconds();
            string resource = "/" + request.BucketName + "/" + request.Key;
            if (m_SecurityToken != null) resource += "?security-token=" + m_SecurityToken;
            string stringToSign = request.Method.ToString().ToUpperInvariant() + "\n\n\n" + expires + "\n" + resource;
            string query = "Expires=" + expires
                + "&OSSAccessKeyId=" + Uri.EscapeDataString(m_AccessKeyId ?? "")
                + "&Signature=" + Uri.EscapeDataString(OssUtils.Sign(m_AccessKeySecret, stringToSign));
            if (m_SecurityToken != null) query += "&security-token=" + Uri.EscapeDataString(m_SecurityToken);
            return ObjectUri(request.BucketName, request.Key, query);
        }

        private Uri ObjectUri(string bucketName, string key, string query)
        {
            string basePath = m_Endpoint.AbsolutePath.TrimEnd('/');
            string escapedKey = OssUtils.EscapeKey(key);
            string authority, path;
            if (OssUtils.IsPathStyleHost(m_Endpoint))
            {
                authority = m_Endpoint.GetLeftPart(UriPartial.Authority);
                path = basePath + "/" + bucketName + "/" + escapedKey;
            }
            else
            {
                authority = new UriBuilder(m_Endpoint) { Host = bucketName + "." + m_Endpoint.Host }.Uri.GetLeftPart(UriPartial.Authority);
                path = basePath + "/" + escapedKey;
            }
            return new Uri(authority + path + (query != null ? "?" + query : ""));
        }

        private static PutObjectResult Send(HttpRequestMessage request)
        {
            using (request)
            using (HttpResponseMessage response = s_Http.Send(request))
            {
                if (!response.IsSuccessStatusCode)
                {
                    string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // A failed request throws InvalidOperationException with the status code and
                    // response body. The SDK throws its OssException, carrying the service's error
                    // code and request id.
                    throw new InvalidOperationException("OSS PUT " + request.RequestUri + " failed: " + (int)response.StatusCode + " " + body);
                }
                return new PutObjectResult
                {
                    HttpStatusCode = response.StatusCode,
                    ETag = response.Headers.ETag?.Tag?.Trim('"'),
                };
            }
        }
    }
}

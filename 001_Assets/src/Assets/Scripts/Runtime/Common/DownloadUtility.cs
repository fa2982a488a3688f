/*
 * Downloads remote files to local paths and logs failures through Unity's Debug rather than
 * throwing. GetHttpClientResponse resumes a partial file with a Range header built from the
 * current local size. On connection errors it passes itself to WaitForNetworkRestore, which
 * repeatedly requests a fixed public page until one succeeds and then calls it again, so each
 * retry resumes from the freshly measured file size. The two WebClient overloads start background
 * downloads that report progress or completion through the caller's handler, and StreamVideo
 * copies a whole response body into a new file.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace GameMain
{
    public static class DownloadUtility
    {
        /// <summary>
        /// HttpRequestMessage方式下载文件,支持断点续传
        /// </summary>
        public static async void GetHttpClientResponse(string url,string filePath, long fullSize)
        {
            // Resuming starts from whatever is already on disk; a local size at or above fullSize
            // means nothing is left to fetch.
            long localFileSize = FileUtility.GetFileSize(filePath);
            if (localFileSize >= fullSize)
            {
                Debug.Log(string.Format("文件已下载完成!localFileSize={0},fullSize={1},filePath={2}", localFileSize, fullSize, filePath));
                return;
            }

            using (HttpClient client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                // Requests only the bytes after the local ones, e.g. 1000 bytes already saved
                // gives "bytes=1000-".
                request.Headers.Add("Range", $"bytes={localFileSize}-");
                try
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // to disk in chunks instead of being buffered in memory.
                    using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                    using (var responseStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new System.IO.FileStream(filePath, response.StatusCode == HttpStatusCode.OK ? System.IO.FileMode.Create : System.IO.FileMode.Append))
                    {
                        // A non-success status ends the download after logging; by then the file
                        // has already been opened in the mode chosen above.
                        if (!response.IsSuccessStatusCode)
                        {
                            Debug.Log(string.Format("服务器未返回断点续传内容,StatusCode:{0},filePath={1}", response.StatusCode, filePath));
                            return;
                        }
                        byte[] buffer = new byte[256 * 1024]; // 256KB
                        int bytesRead;

                        while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, bytesRead);
                        }
                    }
                }
                catch(WebException ex)
                {
                    // Only connect, receive and name-resolution failures wait for the network;
                    // other WebException statuses are just logged.
                    if(ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.ReceiveFailure || ex.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        Debug.Log("网络连接中断,等待网络恢复…");
                        // GetHttpClientResponse passes itself as the callback, so once the network
                        // is back it runs again, re-measures the local file and resumes from the
                        // new size.
                        WaitForNetworkRestore(GetHttpClientResponse,url , filePath, fullSize);
                    }
                    else
                    {
                        Debug.Log(string.Format("发生其他网络错误,Status:{0},Message:{1}", ex.Status, ex.Message));
                    }
                }
                catch (HttpRequestException)
                {
                    // HttpRequestException is always treated as a lost connection and waits for
                    // the network in the same way.
                    Debug.Log("网络连接中断,等待网络恢复…");
                    WaitForNetworkRestore(GetHttpClientResponse, url, filePath, fullSize);
                }
                catch (Exception ex)
                {
                    Debug.Log("下载文件时发生错误:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends a string request to a fixed public page. Success invokes the callback with the
        /// original arguments, while an error, a cancellation or a failure to start calls this
        /// method again to begin another check.
        /// </summary>
        private static void WaitForNetworkRestore(Action<string,string,long> callback,string url, string filePath, long fullSize)
        {
            using (WebClient client = new WebClient())
            {
                string pingUrl = "https://www.baidu.com/";

                client.DownloadStringCompleted += (sender, e) =>
                {
                    if (e.Error == null && !e.Cancelled)
                    {
                        Debug.Log("网络连接已恢复!");
                        callback?.Invoke(url, filePath, fullSize);
                    }
                    else
                    {
                        WaitForNetworkRestore(callback, url, filePath, fullSize);
                        Debug.Log("异步下载指定为String的资源结束时出现异常,网络仍未恢复,继续等待!");
                    }
                };

                try
                {
                    client.DownloadStringAsync(new Uri(pingUrl));
                }
                catch (Exception)
                {
                    WaitForNetworkRestore(callback, url, filePath, fullSize);
                    Debug.Log("开始异步下载指定为String的资源时出现异常,网络仍未恢复,继续等待!");
                }
            }
        }

        /// <summary>
        /// WebClient异步下载文件
        /// </summary>
        public static void WebClientDownloadFileAsync(string url, string filePath, DownloadProgressChangedEventHandler downloadProgressChangedEventHandler)
        {
            // Starts the download in the background and returns at once; progress reaches only the
            // caller's handler, and only exceptions thrown while starting are caught here.
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadProgressChanged += downloadProgressChangedEventHandler;
                    webClient.DownloadFileAsync(new Uri(url), filePath);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("WebClient异步下载文件异常,{0}",ex));
            }
        }

        /// <summary>
        /// Works like the overload above, but reports completion instead of progress through the
        /// caller's AsyncCompletedEventHandler.
        /// </summary>
        public static void WebClientDownloadFileAsync(string url, string filePath, AsyncCompletedEventHandler downloadFileCompletedEventHandler)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFileCompleted += downloadFileCompletedEventHandler;
                    webClient.DownloadFileAsync(new Uri(url), filePath);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("WebClient异步下载文件异常,{0}", ex));
            }
        }

        /// <summary>
        /// Copies the response body into tempVideoFilePath, replacing any existing file.
        /// FileShare.Read lets others open the file for reading while it is still being written.
        /// </summary>
        public static async Task StreamVideo(string url, string tempVideoFilePath)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // 使用 ResponseHeadersRead 模式仅下载响应头部
                    using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // 确保响应状态码为成功
                        response.EnsureSuccessStatusCode();

                        // 获取响应内容流
                        using (System.IO.Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            // 将流保存到tempVideoFilePath文件中
                            using (System.IO.FileStream fileStream = new System.IO.FileStream(tempVideoFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                            {
                                // Uses 8 KB chunks; the loop ends when ReadAsync returns 0 at the
                                // end of the body.
                                byte[] buffer = new byte[8192];
                                int bytesRead;

                                // 逐块读取并写入文件
                                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    await fileStream.WriteAsync(buffer, 0, bytesRead);
                                }
                            }
                        }
                    }
                }
                catch (HttpRequestException e)
                {
                    Debug.LogError("下载视频失败,HttpRequestException.Message="+ e.Message);
                }
                catch (Exception e)
                {
                    Debug.LogError("下载视频失败,Exception.Message=" + e.Message);
                }
            }
        }
    }
}

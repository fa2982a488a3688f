/*
 * Static helpers for checking files on disk and for sending a file to an IP address and port over
 * TCP. The size, MD5 and occupied checks return 0, null or false for a null, empty or missing path
 * instead of throwing. CheckFullFile compares the result of GetFileMD5 with an expected hash, and
 * DownloadProgress divides the current size by a target size. DecompressedAsync extracts a ZIP on
 * a thread-pool task. The three public UploadingFile overloads differ only in how progress is
 * reported, and all of them call one private method that reads the file with ReadAllBytesExtend
 * and retries the TCP send.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public static class FileUtility
    {
        /// <summary> 获取文件大小(文件不存在时为0) </summary>
        public static long GetFileSize(string filePath)
        {
            // A null, empty or missing path gives 0, so DownloadProgress treats a file that does
            // not exist yet as empty.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return 0;
            return new FileInfo(filePath).Length;
        }

        /// <summary> 获取文件的MD5值 </summary>
        public static string GetFileMD5(string filePath, int bufferSize, bool upper)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return null;
            try
            {
                // FileShare.ReadWrite lets the hash be taken while another stream still has the
                // file open for writing; the hash then covers only the bytes present at that
                // moment.
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize))
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(stream);
                    // MD5 gives 16 bytes, each written as two hex digits, so the result has 32
                    // characters; byte 0xAB becomes "ab" with "x2" and "AB" with "X2".
                    StringBuilder builder = new StringBuilder(hash.Length * 2);
                    foreach (byte b in hash)
                        builder.Append(b.ToString(upper ? "X2" : "x2"));
                    return builder.ToString();
                }
            }
            catch (Exception e)
            {
                // Any I/O or hashing error is logged and returned as null, the same value a
                // missing file gives.
                Debug.LogError($"获取文件MD5失败,FilePath:{filePath},{e.Message}");
                return null;
            }
        }

        /// <summary> 文件是否被占用(正在写入) </summary>
        public static bool CheckFileOccupied(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return false;
            try
            {
                // Opening with FileShare.None fails with IOException while any other handle holds
                // the file. The stream is disposed at once, so the probe keeps no lock. Other
                // exceptions, such as a denied access, are not caught here.
                using (new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary> 文件是否完整(MD5一致) </summary>
        public static bool CheckFullFile(string filePath, string full)
        {
            // The case used for hashing does not matter, because the comparison below ignores
            // case.
            string md5 = GetFileMD5(filePath, 32768, false);
            // Both hashes must be non-empty, so a missing file or a missing expected hash never
            // counts as complete.
            return !string.IsNullOrEmpty(md5) && !string.IsNullOrEmpty(full) && string.Equals(md5, full, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary> 下载进度(0~1) </summary>
        public static float DownloadProgress(string filePath, long targetSize)
        {
            if (targetSize <= 0)
                return 0f;
            // For 250 bytes on disk and a 1000-byte target, the result is 0.25. A file larger than
            // the target is clamped to 1. The 1f* forces float division; integer division would
            // give 0.
            return Mathf.Clamp01(1f * GetFileSize(filePath) / targetSize);
        }

        /// <summary> 读取文件全部字节(允许其他进程同时读写) </summary>
        public static byte[] ReadAllBytesExtend(string filePath)
        {
            // There is no existence check here, so a missing file throws to the caller.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The buffer is sized from the length when the file is opened; bytes appended
                // later are not read.
                byte[] buffer = new byte[stream.Length];
                int offset = 0;
                while (offset < buffer.Length)
                {
                    // Read can return fewer bytes than requested, so the loop keeps filling the
                    // buffer from offset.
                    int read = stream.Read(buffer, offset, buffer.Length - offset);
                    // If the file shrinks after it is opened, Read returns 0 early and the rest of
                    // the buffer stays zero.
                    if (read <= 0) break;
                    offset += read;
                }
                return buffer;
            }
        }

        /// <summary> 解压ZIP文件到文件夹,跳过指定后缀名的文件 </summary>
        public static Task DecompressedAsync(string zipFilePath, string folderPath, string[] ignoreExtensions)
        {
            return Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(folderPath);
                    using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // Directory entries have an empty Name and are skipped; their folders
                            // are created from the file paths instead.
                            if (string.IsNullOrEmpty(entry.Name))
                                continue;
                            // The extension is lowercased before the lookup, so ignoreExtensions
                            // needs lowercase values with the dot, such as ".txt". A null array
                            // skips nothing.
                            if (ignoreExtensions != null && Array.IndexOf(ignoreExtensions, Path.GetExtension(entry.Name).ToLowerInvariant()) >= 0)
                                continue;
                            string path = Path.GetFullPath(Path.Combine(folderPath, entry.FullName));
                            // The resolved path must start with the target folder plus one
                            // separator. An entry such as "../a.txt" resolves outside and is
                            // skipped. The added separator stops a sibling folder "out2" from
                            // matching "out".
                            if (!path.StartsWith(Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                                continue;
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            entry.ExtractToFile(path, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"解压文件失败,ZipFilePath:{zipFilePath},{e.Message}");
                    // Rethrowing after logging leaves the returned Task faulted.
                    throw;
                }
            });
        }

        /// <summary> 通过TCP向飞机上传文件 </summary>
        public static Task<bool> UploadingFile(CancellationTokenSource cancelTokenSource, string filePath, IPAddress ipAddress, int port, int maxUploadCount, int timeoutMilliseconds)
        {
            return UploadingFile(cancelTokenSource, filePath, ipAddress, port, null, maxUploadCount, timeoutMilliseconds);
        }

        /// <summary> 通过TCP向飞机上传文件,上传进度写入字典 </summary>
        public static Task<bool> UploadingFile(CancellationTokenSource cancelTokenSource, string filePath, uint planeID, IPAddress ipAddress, int port, ConcurrentDictionary<uint, float> uploadProgressDict, int maxUploadCount, int timeoutMilliseconds)
        {
            // Each report overwrites the latest fraction stored under planeID; the indexer adds
            // the key on the first report.
            return UploadingFile(cancelTokenSource, filePath, ipAddress, port, new Action<float>(value => uploadProgressDict[planeID] = value), maxUploadCount, timeoutMilliseconds);
        }

        /// <summary> 通过TCP向飞机上传文件,报告上传进度 </summary>
        public static Task<bool> UploadingFile(string filePath, IPAddress ipAddress, int port, IProgress<float> progress, int maxUploadCount, int timeoutMilliseconds)
        {
            // No cancellation source is passed, so only success or running out of attempts ends
            // this upload.
            return UploadingFile(null, filePath, ipAddress, port, new Action<float>(value => progress?.Report(value)), maxUploadCount, timeoutMilliseconds);
        }

        private static Task<bool> UploadingFile(CancellationTokenSource cancelTokenSource, string filePath, IPAddress ipAddress, int port, Action<float> progress, int maxUploadCount, int timeoutMilliseconds)
        {
            CancellationToken token = cancelTokenSource == null ? CancellationToken.None : cancelTokenSource.Token;
            return Task.Run(async () =>
            {
                // These checks run inside the task, so bad input gives a completed task with the
                // value false.
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath) || ipAddress == null)
                    return false;
                // The file is read once and reused by every attempt. This call is outside the try,
                // so a read error faults the task.
                byte[] bytes = ReadAllBytesExtend(filePath);
                // A maxUploadCount of 0 or less makes no attempt. Cancellation is checked before
                // each attempt.
                for (int count = 1; count <= maxUploadCount && !token.IsCancellationRequested; count++)
                {
                    try
                    {
                        using (TcpClient client = new TcpClient { NoDelay = true, SendTimeout = timeoutMilliseconds })
                        {
                            Task connect = client.ConnectAsync(ipAddress, port);
                            // The connect races a delay. If the token is cancelled, the cancelled
                            // delay wins the race, so the cancellation also appears here as a
                            // TimeoutException. That exception is logged as a failed attempt, and
                            // the loop condition then stops.
                            if (await Task.WhenAny(connect, Task.Delay(timeoutMilliseconds, token)).ConfigureAwait(false) != connect || !client.Connected)
                                throw new TimeoutException($"连接超时 {ipAddress}:{port}");
                            NetworkStream stream = client.GetStream();
                            int offset = 0;
                            while (offset < bytes.Length)
                            {
                                token.ThrowIfCancellationRequested();
                                // For a 10000-byte file the chunks are 4096, 4096 and 1808 bytes,
                                // and progress is reported as about 0.41, 0.82 and 1.0.
                                int size = Math.Min(4096, bytes.Length - offset);
                                await stream.WriteAsync(bytes, offset, size, token).ConfigureAwait(false);
                                offset += size;
                                progress?.Invoke(1f * offset / bytes.Length);
                            }
                            await stream.FlushAsync(token).ConfigureAwait(false);
                            // No length is sent ahead of the data, so closing the send side is
                            // what marks the end of the file for the receiver.
                            client.Client.Shutdown(SocketShutdown.Send);
                            // This report also covers an empty file, where the chunk loop never
                            // runs.
                            progress?.Invoke(1f);
                            Debug.Log($"上传文件成功,FilePath:{filePath},Ip:{ipAddress}:{port},Size:{bytes.Length}");
                            return true;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during the writes ends all retries, and the method returns
                        // false.
                        break;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"第{count}次上传文件失败,FilePath:{filePath},Ip:{ipAddress}:{port},{e.Message}");
                        // Progress is reset to 0 after a failed attempt, so a retry reports from 0
                        // again.
                        progress?.Invoke(0f);
                    }
                }
                return false;
            });
        }
    }
}

// Stand-in for UnityGameFramework's DownloadComponent (and GameFramework's download manager and DownloadInfo):
// downloads wait for one of a few agents, each fetched with HttpClient into "<path>.download" and moved to the path when
// complete; success and failure events are fired on the main thread through the EventComponent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using GameFramework;
using GameFramework.Download;
using GameFramework.Event;
using UnityEngine;

namespace GameFramework
{
    public struct DownloadInfo
    {
        internal DownloadInfo(int serialId, DownloadStatus status, object userData)
        {
            IsValid = true;
            SerialId = serialId;
            Status = status;
            UserData = userData;
        }

        public bool IsValid { get; }
        public int SerialId { get; }
        public DownloadStatus Status { get; }
        public object UserData { get; }
    }
}

namespace GameFramework.Download
{
    public enum DownloadStatus : byte { Todo = 0, Doing, Done, Error }
}

namespace UnityGameFramework.Runtime
{
    public sealed class DownloadComponent : GameFrameworkComponent
    {
        private sealed class Task
        {
            public int SerialId;
            public string Path;
            public string Uri;
            public object UserData;
            public DownloadStatus Status;
            public long CurrentLength;
            public long ReportedLength = -1;
            public float IdleTime;
            public bool TimedOut;
            public CancellationTokenSource Cancel;
        }

        private sealed class Module : GameFrameworkModule
        {
            public DownloadComponent Owner;
            internal override void Update(float elapseSeconds, float realElapseSeconds) => Owner.ModuleUpdate(realElapseSeconds);
            internal override void Shutdown() => Owner.ModuleShutdown();
        }

        private static readonly HttpClient s_Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly List<Task> m_Waiting = new List<Task>();
        private readonly List<Task> m_Working = new List<Task>();
        private readonly ConcurrentQueue<(Task Task, string Error)> m_Finished = new ConcurrentQueue<(Task, string)>();
        private int m_Serial;

        public int DownloadAgentHelperCount = 3;
        public float Timeout = 30f;

        protected override void Awake()
        {
            base.Awake();
            GameFrameworkEntry.Register(new Module { Owner = this });
        }

        public int AddDownload(string downloadPath, string downloadUri) => AddDownload(downloadPath, downloadUri, null);

        public int AddDownload(string downloadPath, string downloadUri, object userData)
        {
            if (string.IsNullOrEmpty(downloadPath)) throw new GameFrameworkException("Download path is invalid.");
            if (string.IsNullOrEmpty(downloadUri)) throw new GameFrameworkException("Download uri is invalid.");
            Task task = new Task { SerialId = ++m_Serial, Path = downloadPath, Uri = downloadUri, UserData = userData };
            m_Waiting.Add(task);
            return task.SerialId;
        }

        public DownloadInfo GetDownloadInfo(int serialId)
        {
            Task task = m_Waiting.Find(t => t.SerialId == serialId) ?? m_Working.Find(t => t.SerialId == serialId);
            return task == null ? default(DownloadInfo) : new DownloadInfo(task.SerialId, task.Status, task.UserData);
        }

        public bool RemoveDownload(int serialId)
        {
            if (m_Waiting.RemoveAll(t => t.SerialId == serialId) > 0) return true;
            Task task = m_Working.Find(t => t.SerialId == serialId);
            if (task == null) return false;
            task.Cancel.Cancel();
            m_Working.Remove(task);
            return true;
        }

        /// <summary>
        /// This is private here, so nothing outside this class can clear the queue;
        /// UnityGameFramework's DownloadComponent has a public RemoveAllDownloads that returns the
        /// number of downloads removed.
        /// </summary>
        private int RemoveAllDownloads()
        {
            int count = m_Waiting.Count + m_Working.Count;
            m_Waiting.Clear();
            foreach (Task task in m_Working) task.Cancel.Cancel();
            m_Working.Clear();
            return count;
        }

        private async void Run(Task task)
        {
            string tempPath = task.Path + ".download";
            string error = null;
            try
            {
                string directory = System.IO.Path.GetDirectoryName(task.Path);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                using (HttpResponseMessage response = await s_Client.GetAsync(task.Uri, HttpCompletionOption.ResponseHeadersRead, task.Cancel.Token))
                {
                    if (!response.IsSuccessStatusCode)
                        throw new GameFrameworkException(Utility.Text.Format("HTTP/1.1 {0} {1}", (int)response.StatusCode, response.ReasonPhrase));
                    // FileMode.Create starts every download from zero; GameFramework's download
                    // agent instead appends to an existing .download file and asks the server only
                    // for the remaining bytes.
                    using (Stream source = await response.Content.ReadAsStreamAsync(task.Cancel.Token))
                    using (FileStream target = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, task.Cancel.Token)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, task.Cancel.Token);
                            Interlocked.Add(ref task.CurrentLength, read);
                        }
                    }
                }
                if (File.Exists(task.Path)) File.Delete(task.Path);
                File.Move(tempPath, task.Path);
            }
            catch (Exception exception)
            {
                error = task.TimedOut ? "Timeout" : exception is OperationCanceledException ? "Canceled" : exception.Message;
                try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch (IOException) { }
            }
            m_Finished.Enqueue((task, error));
        }

        private void Fire(GameEventArgs e)
        {
            EventComponent eventComponent = GameEntry.GetComponent<EventComponent>();
            if (eventComponent != null) eventComponent.Fire(this, e);
        }

        private void ModuleUpdate(float realElapseSeconds)
        {
            while (m_Finished.TryDequeue(out var finished))
            {
                Task task = finished.Task;
                if (!m_Working.Remove(task)) continue;
                if (finished.Error == null)
                {
                    task.Status = DownloadStatus.Done;
                    Fire(DownloadSuccessEventArgs.Create(task.SerialId, task.Path, task.Uri, Interlocked.Read(ref task.CurrentLength), task.UserData));
                }
                else
                {
                    task.Status = DownloadStatus.Error;
                    Log.Warning("Download failure, download serial id '{0}', download path '{1}', download uri '{2}', error message '{3}'.", task.SerialId, task.Path, task.Uri, finished.Error);
                    Fire(DownloadFailureEventArgs.Create(task.SerialId, task.Path, task.Uri, finished.Error, task.UserData));
                }
            }
            foreach (Task task in m_Working.ToArray())
            {
                long length = Interlocked.Read(ref task.CurrentLength);
                if (length == task.ReportedLength)
                {
                    task.IdleTime += realElapseSeconds;
                    if (task.IdleTime >= Timeout && !task.TimedOut) { task.TimedOut = true; task.Cancel.Cancel(); }
                    continue;
                }
                task.IdleTime = 0f;
                task.ReportedLength = length;
            }
            while (m_Waiting.Count > 0 && m_Working.Count < Math.Max(1, DownloadAgentHelperCount))
            {
                Task task = m_Waiting[0];
                m_Waiting.RemoveAt(0);
                // No DownloadStart or DownloadUpdate event is fired, here or while bytes arrive;
                // UnityGameFramework fires both, so a listener for progress hears nothing from
                // this stub.
                task.Status = DownloadStatus.Doing;
                task.Cancel = new CancellationTokenSource();
                m_Working.Add(task);
                Run(task);
            }
        }

        private void ModuleShutdown() => RemoveAllDownloads();
    }

    public sealed class DownloadSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(DownloadSuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public int SerialId { get; private set; }
        public string DownloadPath { get; private set; }
        public string DownloadUri { get; private set; }
        public long CurrentLength { get; private set; }
        public object UserData { get; private set; }

        public static DownloadSuccessEventArgs Create(int serialId, string downloadPath, string downloadUri, long currentLength, object userData)
        {
            DownloadSuccessEventArgs e = ReferencePool.Acquire<DownloadSuccessEventArgs>();
            e.SerialId = serialId; e.DownloadPath = downloadPath; e.DownloadUri = downloadUri; e.CurrentLength = currentLength; e.UserData = userData;
            return e;
        }

        public override void Clear() { SerialId = 0; DownloadPath = null; DownloadUri = null; CurrentLength = 0L; UserData = null; }
    }

    public sealed class DownloadFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(DownloadFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public int SerialId { get; private set; }
        public string DownloadPath { get; private set; }
        public string DownloadUri { get; private set; }
        public string ErrorMessage { get; private set; }
        public object UserData { get; private set; }

        public static DownloadFailureEventArgs Create(int serialId, string downloadPath, string downloadUri, string errorMessage, object userData)
        {
            DownloadFailureEventArgs e = ReferencePool.Acquire<DownloadFailureEventArgs>();
            e.SerialId = serialId; e.DownloadPath = downloadPath; e.DownloadUri = downloadUri; e.ErrorMessage = errorMessage; e.UserData = userData;
            return e;
        }

        public override void Clear() { SerialId = 0; DownloadPath = null; DownloadUri = null; ErrorMessage = null; UserData = null; }
    }
}

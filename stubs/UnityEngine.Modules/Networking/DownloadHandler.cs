// Stand-in for Unity's UnityEngine.Networking.DownloadHandler, DownloadHandlerBuffer and DownloadHandlerFile:
// receive the response body of a UnityWebRequest (in memory, or written to a file).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal string m_Charset;
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return null; }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            if (bytes == null) return null;
            Encoding enc = Encoding.UTF8;
            if (!string.IsNullOrEmpty(m_Charset))
            {
                try { enc = Encoding.GetEncoding(m_Charset); } catch (ArgumentException) { }
            }
            string s = enc.GetString(bytes);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        // Called from the transfer thread as the body arrives.
        internal virtual void Begin(long contentLength) { }
        internal virtual void Receive(byte[] buffer, int count) { }
        internal virtual void End() { }
        // Called on the main thread when the request completes; throw to report a data processing error.
        internal virtual void Finish() { }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream m_Stream = new MemoryStream();
        byte[] m_Bytes;

        internal override void Receive(byte[] buffer, int count) { lock (m_Stream) m_Stream.Write(buffer, 0, count); }
        internal override void End() { lock (m_Stream) m_Bytes = m_Stream.ToArray(); }

        protected override byte[] GetData()
        {
            if (m_Bytes != null) return m_Bytes;
            lock (m_Stream) return m_Stream.ToArray();
        }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        FileStream m_File;

        public DownloadHandlerFile(string path) { m_Path = path; }

        internal override void Begin(long contentLength)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            m_File = new FileStream(m_Path, FileMode.Create, FileAccess.Write);
        }

        internal override void Receive(byte[] buffer, int count) { m_File.Write(buffer, 0, count); }

        internal override void End() { Close(); }

        void Close()
        {
            if (m_File != null) { m_File.Dispose(); m_File = null; }
        }

        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for DownloadHandlerFile"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported for DownloadHandlerFile"); }

        public override void Dispose() { Close(); }
    }
}

// Stand-in for Unity's UnityEngine.Networking.DownloadHandler and DownloadHandlerBuffer:
// receive the response body of a UnityWebRequest in memory.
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
}

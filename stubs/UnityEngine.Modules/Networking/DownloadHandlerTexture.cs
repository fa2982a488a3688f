// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerTexture and UnityWebRequestTexture:
// downloads an image and decodes it into a Texture2D (via Texture2D.LoadImage) when the request completes.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly MemoryStream m_Stream = new MemoryStream();
        Texture2D m_Texture;

        public Texture2D texture { get { return m_Texture; } }

        internal override void Receive(byte[] buffer, int count) { lock (m_Stream) m_Stream.Write(buffer, 0, count); }

        protected override byte[] GetData() { lock (m_Stream) return m_Stream.ToArray(); }

        internal override void Finish()
        {
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(GetData())) throw new InvalidDataException("Failed to decode texture data");
            m_Texture = tex;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            // The request is not checked for being finished, so before Finish runs this returns a
            // null texture. Unity throws InvalidOperationException for an unfinished request.
            var handler = www.downloadHandler as DownloadHandlerTexture;
            if (handler == null) throw new InvalidOperationException("Can't get texture: download handler is not a DownloadHandlerTexture");
            return handler.texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
        }
    }
}

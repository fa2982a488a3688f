// Stand-in for the drone: receiving a file from the app (dance steps, Python programs, firmware alike).
// file_heads_t (size, md5, name, type flag) -> file_response_info_t (2 ready, 3 same file already kept, 4 no TCP)
// -> the file's bytes over TCP 8866 until the app closes the connection -> file_response_info_t
// (3 kept, 0 nothing announced, 1 size differs, 2 md5 differs), as the app's FileResponse/FileTransStatus read them.
// A file is kept by its name (the part before '|', the dances' name|fileId) under a folder per type flag, beside the
// drone's state file: <state>-files/<flag>/<name>.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MAVLink;

namespace DroneStandIn
{
    public partial class Drone
    {
        public const int FilePort = 8866;
        public const byte InfoReady = 2, InfoSameFile = 3, InfoNoTcp = 4;
        public const byte TransFailed = 0, TransLength = 1, TransMd5 = 2, TransDone = 3;

        private TcpListener m_FileListener;
        private mavlink_file_heads_t? m_PendingHeads; // the last announced file, waiting for its bytes
        private EndPoint m_PendingReplyTo;

        /// <summary>The last file received, by its full path (null before any).</summary>
        public string LastFile { get; private set; }

        private string FilesFolder => Path.ChangeExtension(State.GetPath(), null) + "-files";

        private void StartFileTransfer()
        {
            try
            {
                m_FileListener = new TcpListener(m_Ip, FilePort);
                m_FileListener.Start();
                new Thread(FileAcceptLoop) { IsBackground = true }.Start();
            }
            catch (SocketException e)
            {
                m_FileListener = null;
                Log($"no file port {m_Ip}:{FilePort}: {e.Message}");
            }
            StartPythonStopListener();
        }

        private static string NameOf(byte[] bytes)
        {
            string name = bytes == null ? "" : Encoding.UTF8.GetString(bytes).Replace("\0", "");
            int bar = name.IndexOf('|');
            return Path.GetFileName(bar >= 0 ? name.Substring(0, bar) : name);
        }

        public string KeptPath(byte flag, string name) => Path.Combine(FilesFolder, flag.ToString(), name);

        private static string Hex(byte[] md5) => md5 == null ? "" : Convert.ToHexString(md5).ToLowerInvariant();

        private void OnFileHeads(mavlink_file_heads_t t, EndPoint replyTo)
        {
            string name = NameOf(t.file_name);
            string kept = KeptPath(t.flag, name);
            byte info;
            lock (Lock)
            {
                if (m_FileListener == null) info = InfoNoTcp;
                else if (File.Exists(kept) && new FileInfo(kept).Length == t.file_size &&
                         MD5.HashData(File.ReadAllBytes(kept)).SequenceEqual(t.md5 ?? Array.Empty<byte>()))
                {
                    info = InfoSameFile;
                    LastFile = kept;
                    m_PendingHeads = null;
                }
                else
                {
                    info = InfoReady;
                    m_PendingHeads = t;
                    m_PendingReplyTo = replyTo;
                }
            }
            Log($"file heads \"{NameOf(t.file_name)}\" type {t.flag} size {t.file_size} md5 {Hex(t.md5)} -> file response {info}" +
                (info == InfoReady ? $", waiting on tcp {FilePort}" : info == InfoSameFile ? " (kept already)" : ""));
            Send(new mavlink_file_response_info_t { plane_id = State.Id, target_info = info }, replyTo);
        }

        private void FileAcceptLoop()
        {
            while (m_Running)
            {
                TcpClient client;
                try { client = m_FileListener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => ReceiveFile(client)) { IsBackground = true }.Start();
            }
        }

        private void ReceiveFile(TcpClient client)
        {
            var bytes = new MemoryStream();
            EndPoint from = client.Client.RemoteEndPoint;
            try
            {
                using (client)
                {
                    client.ReceiveTimeout = 10000;
                    client.GetStream().CopyTo(bytes);
                }
            }
            catch (Exception e) { Log($"file from {from}: {e.Message}"); }
            mavlink_file_heads_t heads;
            EndPoint replyTo;
            lock (Lock)
            {
                if (m_PendingHeads == null)
                {
                    Log($"file of {bytes.Length} bytes from {from} with no file heads before it -> transfer result {TransFailed}");
                    Send(new mavlink_file_response_info_t { plane_id = State.Id, target_info = TransFailed });
                    return;
                }
                heads = m_PendingHeads.Value;
                replyTo = m_PendingReplyTo;
                m_PendingHeads = null;
            }
            byte[] data = bytes.ToArray();
            byte[] md5 = MD5.HashData(data);
            byte result = data.Length != heads.file_size ? TransLength
                : !md5.SequenceEqual(heads.md5 ?? Array.Empty<byte>()) ? TransMd5 : TransDone;
            string name = NameOf(heads.file_name);
            if (result == TransDone)
            {
                string kept = KeptPath(heads.flag, name);
                Directory.CreateDirectory(Path.GetDirectoryName(kept));
                File.WriteAllBytes(kept, data);
                LastFile = kept;
                Log($"file \"{name}\" received from {from}: {data.Length} bytes, md5 {Hex(md5)}, kept as {kept} -> transfer result {result}");
            }
            else
            {
                Log($"file \"{name}\" received from {from}: {data.Length} of {heads.file_size} bytes, md5 {Hex(md5)} (announced {Hex(heads.md5)}) -> transfer result {result}");
            }
            Send(new mavlink_file_response_info_t { plane_id = State.Id, target_info = result }, replyTo);
        }
    }
}

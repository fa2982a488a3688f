// Stand-in for the drone: its HTTP server on port 12346. "/http.cgi?media_type=N" answers the list (or the action) of
// that kind of media, each kind added by its own part of the drone (AddMediaType); other paths are files of the
// folders added with AddFolder ("/log/NAME" from the log folder, ...).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace DroneStandIn
{
    public class DroneHttp
    {
        public const int Port = 12346;

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Dictionary<int, Func<NameValueCollection, string>> m_MediaTypes = new Dictionary<int, Func<NameValueCollection, string>>();
        private readonly Dictionary<string, string> m_Folders = new Dictionary<string, string>();

        public DroneHttp(IPAddress ip)
        {
            m_Listener.Prefixes.Add($"http://{ip}:{Port}/");
        }

        /// <summary>The answer (JSON) to http.cgi?media_type=TYPE, given the query.</summary>
        public void AddMediaType(int type, Func<NameValueCollection, string> answer)
        {
            lock (m_MediaTypes) m_MediaTypes[type] = answer;
        }

        /// <summary>Files of that folder served under "/NAME/" (e.g. "log").</summary>
        public void AddFolder(string name, string folder)
        {
            lock (m_Folders) m_Folders[name] = Path.GetFullPath(folder);
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        private void Loop()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_Listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Drone.Log($"http {context.Request.Url}: {e.Message}"); }
                finally { context.Response.Close(); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path == "/http.cgi")
            {
                Func<NameValueCollection, string> answer = null;
                lock (m_MediaTypes)
                {
                    if (int.TryParse(request.QueryString["media_type"] ?? request.QueryString["del_type"], out int type)) m_MediaTypes.TryGetValue(type, out answer);
                }
                if (answer == null)
                {
                    Reply(context, 404, $"no media_type {request.QueryString["media_type"]}", "text/plain");
                    return;
                }
                Reply(context, 200, answer(request.QueryString), "application/json");
                return;
            }
            string[] parts = path.TrimStart('/').Split('/', 2);
            string folder;
            lock (m_Folders) m_Folders.TryGetValue(parts[0], out folder);
            string file = folder == null || parts.Length < 2 ? null : Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(parts[1])));
            if (file == null || !file.StartsWith(folder + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                Reply(context, 404, "not found: " + path, "text/plain");
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            Drone.Log($"http {path}: sent {bytes.Length} bytes");
        }

        private static void Reply(HttpListenerContext context, int status, string body, string type)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            Drone.Log($"http {context.Request.Url.PathAndQuery}: {status}");
        }
    }
}

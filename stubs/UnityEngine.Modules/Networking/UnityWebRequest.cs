// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation.
// The request really goes over HTTP (System.Net.Http.HttpClient); file:// URLs read the local file.
// The transfer runs in the background; its outcome is applied on the main thread (EngineLoop.Post),
// so isDone, result and the async operation change between frames as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Finish() { SetDone(); }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler
        {
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All,
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32
        }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;
        bool m_Sent, m_Aborted, m_Disposed;
        long m_ContentLength = -1, m_Downloaded;

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; } = -1;

        public float downloadProgress
        {
            get
            {
                if (isDone) return 1f;
                long total = m_ContentLength, got = Interlocked.Read(ref m_Downloaded);
                return total > 0 ? Math.Min(1f, (float)got / total) : (m_Sent ? 0f : -1f);
            }
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), null);
            byte[] body = formData != null ? formData.data : null;
            if (body != null && body.Length > 0)
            {
                var upload = new UploadHandlerRaw(body);
                foreach (var kv in formData.headers)
                {
                    request.SetRequestHeader(kv.Key, kv.Value);
                    if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) upload.contentType = kv.Value;
                }
                request.uploadHandler = upload;
            }
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null value");
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            m_RequestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            string value;
            return m_ResponseHeaders != null && name != null && m_ResponseHeaders.TryGetValue(name, out value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Sent = true;
            result = Result.InProgress;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            Task.Run(() => Transfer(m_Cancel.Token));
            return m_Operation;
        }

        public void Abort()
        {
            if (!m_Sent || isDone) return;
            m_Aborted = true;
            try { m_Cancel.Cancel(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            Abort();
            m_Disposed = true;
            // Always disposes both handlers. Unity does so only while
            // disposeDownloadHandlerOnDispose and disposeUploadHandlerOnDispose are true, which is
            // their default.
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }

        async Task Transfer(CancellationToken token)
        {
            Result outcome = Result.Success;
            string message = null;
            long code = -1;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            DownloadHandler handler = downloadHandler;
            bool begun = false;
            try
            {
                Uri uri = ResolveUri(url);
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath)) throw new HttpRequestException("Cannot connect to destination host");
                    using (var file = new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536, true))
                    {
                        code = 0;
                        if (handler != null) { handler.Begin(file.Length); begun = true; }
                        await Pump(file, file.Length, handler, token).ConfigureAwait(false);
                    }
                }
                else
                {
                    using (var request = BuildRequest(uri))
                    using (var response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        code = (long)response.StatusCode;
                        foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        if (response.Content.Headers.ContentType != null && handler != null) handler.m_Charset = response.Content.Headers.ContentType.CharSet;
                        long length = response.Content.Headers.ContentLength ?? -1;
                        if (handler != null) { handler.Begin(length); begun = true; }
                        using (var body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                            await Pump(body, length, handler, token).ConfigureAwait(false);
                        if (code >= 400)
                        {
                            outcome = Result.ProtocolError;
                            message = "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                outcome = Result.ConnectionError;
                message = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                outcome = Result.ConnectionError;
                message = ConnectionMessage(e);
            }
            catch (UriFormatException)
            {
                outcome = Result.ConnectionError;
                message = "Cannot resolve destination host";
            }
            catch (Exception e) when (!begun || m_Aborted)
            {
                outcome = Result.ConnectionError;
                message = m_Aborted ? "Request aborted" : "Cannot connect to destination host";
                if (!(e is IOException || e is UnauthorizedAccessException || e is ObjectDisposedException)) Debug.LogException(e);
            }
            catch (Exception e)
            {
                outcome = Result.DataProcessingError;
                message = e.Message;
            }
            finally
            {
                if (begun)
                {
                    try { handler.End(); }
                    catch (Exception e) { if (outcome == Result.Success) { outcome = Result.DataProcessingError; message = e.Message; } }
                }
            }
            EngineLoop.Post(() => Complete(outcome, message, code, headers, handler));
        }

        void Complete(Result outcome, string message, long code, Dictionary<string, string> headers, DownloadHandler handler)
        {
            if (outcome == Result.Success && handler != null)
            {
                try { handler.Finish(); }
                catch (Exception e) { outcome = Result.DataProcessingError; message = e.Message; handler.error = e.Message; }
            }
            responseCode = code;
            m_ResponseHeaders = headers;
            result = outcome;
            error = message;
            if (handler != null) handler.isDone = true;
            isDone = true;
            if (m_Cancel != null) m_Cancel.Dispose();
            m_Operation.Finish();
        }

        async Task Pump(Stream source, long length, DownloadHandler handler, CancellationToken token)
        {
            m_ContentLength = length;
            var buffer = new byte[65536];
            int n;
            while ((n = await source.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
            {
                if (handler != null) handler.Receive(buffer, n);
                Interlocked.Add(ref m_Downloaded, n);
            }
        }

        HttpRequestMessage BuildRequest(Uri uri)
        {
            var request = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method), uri);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
                string type;
                if (!m_RequestHeaders.TryGetValue("Content-Type", out type))
                    type = string.IsNullOrEmpty(uploadHandler.contentType) ? "application/octet-stream" : uploadHandler.contentType;
                request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            foreach (var kv in m_RequestHeaders)
            {
                if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!request.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && request.Content != null)
                    request.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
            }
            return request;
        }

        static Uri ResolveUri(string value)
        {
            if (string.IsNullOrEmpty(value)) throw new UriFormatException();
            Uri uri;
            if (Uri.TryCreate(value, UriKind.Absolute, out uri) && (uri.IsFile || uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return uri;
            if (Path.IsPathRooted(value)) return new Uri(Path.GetFullPath(value));
            return new Uri("http://" + value);
        }

        static string ConnectionMessage(HttpRequestException e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                var socket = inner as SocketException;
                if (socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.NoData || socket.SocketErrorCode == SocketError.TryAgain))
                    return "Cannot resolve destination host";
                if (inner is System.Security.Authentication.AuthenticationException) return "Unable to complete SSL connection";
            }
            return "Cannot connect to destination host";
        }
    }
}

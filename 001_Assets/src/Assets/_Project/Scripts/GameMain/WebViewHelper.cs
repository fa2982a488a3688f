using System;
using UnityEngine;
using Vuplex.WebView;
using WebSocketSharp.Server;
using WebSocketSharp;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class WebViewHelper : GameFrameworkComponent
    {
        /// <summary>
        /// Read in Awake to decide whether the server starts; the other methods check it again on
        /// each call.
        /// </summary>
        [SerializeField]
        private bool m_UseWebSocket = true;
        private CanvasWebViewPrefab m_CanvasWebViewPrefab = null;

        /// <summary>
        /// 获取是否使用WebSocket通讯
        /// </summary>
        public bool UseWebSocket => m_UseWebSocket;
        private WebSocketServer m_WebSocketServer = null;
        /// <summary>
        /// In WebSocket mode, set this before clients connect, because each session copies the
        /// value when it is created.
        /// </summary>
        public Action<string> MessageCallback { get; set; }

        protected override void Awake()
        {
            base.Awake();
            if (m_UseWebSocket)
            {
                ListenOnPort(4649);
            }
            else
            {
                Web.SetStorageEnabled(false);
            }
        }


        /// <summary>
        /// Stops the server and closes its sessions when the component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            m_WebSocketServer?.Stop();
            m_WebSocketServer = null;
        }

        /// <summary>
        /// 监听指定端口(WebSocket)
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private bool ListenOnPort(int port)
        {
            //指定WebSocket
            m_WebSocketServer = new WebSocketServer($"ws://127.0.0.1:{port}");
            // The initializer runs once for each new session and copies the current
            // MessageCallback into it, so a callback assigned after a client connects does not
            // reach that client.
            m_WebSocketServer.AddWebSocketService<CallUnity>("/CallUnity", (callUnity) =>
            {
                callUnity.MessageCallback = MessageCallback;
            });

            //开始监听
            m_WebSocketServer.Start();

            // Returns false if Start did not leave the server listening; on success, the bound
            // port and service paths are logged.
            if (m_WebSocketServer.IsListening)
            {
                UnityEngine.Debug.Log("Listening on port " + m_WebSocketServer.Port + ", and providing WebSocket services:");
                //检测是否监听成功
                foreach (string path in m_WebSocketServer.WebSocketServices.Paths)
                {
                    UnityEngine.Debug.Log("- " + path);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 初始化(WebView)
        /// </summary>
        public void Initialized(CanvasWebViewPrefab webViewPrefab)
        {
            if (m_UseWebSocket) { return; }
            m_CanvasWebViewPrefab = webViewPrefab;
            // In WebView mode this must run before WebViewPostMessage, which dereferences
            // m_CanvasWebViewPrefab.
            m_CanvasWebViewPrefab.WebView.MessageEmitted += WebViewMessageEmitted;
        }

        /// <summary>
        /// 关闭(WebView)
        /// </summary>
        public void Shutdown()
        {
            if (m_UseWebSocket) { return; }
            m_CanvasWebViewPrefab = null;
            MessageCallback = null;
        }

        private void WebViewMessageEmitted(object sender, EventArgs<string> e)
        {
            MessageCallback?.Invoke(e.Value);
        }

        /// <summary>
        /// 发送消息到Scratch(WebView)
        /// </summary>
        /// <param name="json"></param>
        public void WebViewPostMessage(string json)
        {

            if (!m_UseWebSocket)
            {
                m_CanvasWebViewPrefab.WebView.PostMessage(json);
                return;
            }

            string path = "/CallUnity";
            // Nothing is sent while the server is not listening; otherwise every open session on
            // /CallUnity receives the same text.
            if (m_WebSocketServer.IsListening && m_WebSocketServer.WebSocketServices[path] != null)
            {
                m_WebSocketServer.WebSocketServices[path].Sessions.Broadcast(json);
            }
        }

        /// <summary>
        /// WebSocket实际类
        /// </summary>
        private class CallUnity : WebSocketBehavior
        {
            public Action<string> MessageCallback { get; set; }

            protected override void OnOpen()
            {
                UnityEngine.Debug.Log("CallUnity:OnOpen");
            }
            protected override void OnClose(global::WebSocketSharp.CloseEventArgs e)
            {
                base.OnClose(e);
            }
            protected override void OnError(global::WebSocketSharp.ErrorEventArgs e)
            {
                base.OnError(e);
            }
            /// <summary>
            /// Called by the WebSocket server rather than from Unity's update loop; null or empty
            /// text is logged with the local time and dropped.
            /// </summary>
            protected override void OnMessage(MessageEventArgs e)
            {
                if (string.IsNullOrEmpty(e.Data))
                {
                    UnityEngine.Debug.LogError($"Scratch发来的消息为空! {DateTime.Now:HH:mm:ss}");
                    return;
                }
                MessageCallback?.Invoke(e.Data);
            }
        }
    }
}

/*
 * Lazily created single instance that holds one WebSocket to a LAN battle room. StartListen
 * replaces any earlier socket with a new one for the given room and drone. Every text message is
 * wrapped in an OnBattleRoomWSMessageEventArgs carrying its raw text and, when present, its msgId,
 * then fired through the game event system.
 */
using System;
using GameMain;
using Modules.RealMachine.Game;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WebSocketSharp;

namespace Modules.Communication
{
    /// <summary>
    /// 局域网对战房间WebSocket：收到的房间消息以OnBattleRoomWSMessageEventArgs事件抛出
    /// </summary>
    public class BattleRoomWebSocketHandle
    {
        private static BattleRoomWebSocketHandle s_Instance;

        public static BattleRoomWebSocketHandle Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new BattleRoomWebSocketHandle();
                }
                return s_Instance;
            }
        }

        private WebSocket m_WebSocket;

        /// <summary>
        /// 连接对战服务器的房间消息
        /// </summary>
        /// <param name="ip">服务器IP</param>
        /// <param name="port">服务器端口</param>
        /// <param name="roomId">房间ID</param>
        /// <param name="linkId">无人机ID</param>
        public void StartListen(string ip, int port, string roomId, int linkId)
        {
            Close();
            // The path carries room and drone; room r1 and drone 3 end the path in /room/ws/r1/3.
            m_WebSocket = new WebSocket(string.Format("ws://{0}:{1}/room/ws/{2}/{3}", ip, port, roomId, linkId));
            m_WebSocket.OnMessage += OnMessage;
            m_WebSocket.OnError += (sender, e) => { Debug.LogError($"对战房间WebSocket异常:{e.Message}"); };
            // 连接完成后再发出加入房间等请求：连接打开时已到的消息会被WebSocketSharp在.NET上丢失
            m_WebSocket.Connect();
        }

        /// <summary>
        /// 关闭房间消息连接
        /// </summary>
        public void Close()
        {
            if (m_WebSocket == null)
            {
                return;
            }
            // Unhooking first means no message from the old socket reaches the handler after
            // Close.
            m_WebSocket.OnMessage -= OnMessage;
            if (m_WebSocket.ReadyState == WebSocketState.Open || m_WebSocket.ReadyState == WebSocketState.Connecting)
            {
                // The local copy keeps the socket for the background close after the field is
                // cleared. Closing on a task keeps the caller from waiting for the close
                // handshake.
                var closing = m_WebSocket;
                System.Threading.Tasks.Task.Run(() => closing.Close(CloseStatusCode.Normal));
            }
            m_WebSocket = null;
        }

        private void OnMessage(object sender, MessageEventArgs e)
        {
            if (!e.IsText)
            {
                return;
            }
            // Data is set before parsing, so the raw text is delivered even when parsing fails.
            var args = OnBattleRoomWSMessageEventArgs.Create();
            args.Data = e.Data;
            try
            {
                JObject jo = JObject.Parse(e.Data);
                // A missing msgId, or a parse failure, still fires the event, with msgID left at
                // its default value.
                if (jo.ContainsKey("msgId"))
                {
                    args.msgID = (WS_RoomMsgID)(int)jo["msgId"];
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"对战房间消息解析失败:{e.Data} {ex.Message}");
            }
            GameMain.GameEntry.Event.Fire(this, args);
        }
    }
}

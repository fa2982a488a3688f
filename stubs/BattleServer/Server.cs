// Stand-in for the LAN battle server: the UDP announcement, the HTTP room API and the room WebSockets, each call
// printed as it comes in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace BattleServer
{
    public sealed class Server
    {
        public const int AnnouncePort = 8280;
        public readonly Rooms Rooms = new Rooms();
        private readonly string m_Ip;
        private readonly int m_Port;
        private readonly IPAddress m_Broadcast;
        private readonly HttpListener m_Http = new HttpListener();
        // open room sockets: room id -> (link id -> socket)
        private readonly Dictionary<string, Dictionary<int, WebSocket>> m_Sockets = new Dictionary<string, Dictionary<int, WebSocket>>();

        public Server(string ip, int port, IPAddress broadcast)
        {
            m_Ip = ip;
            m_Port = port;
            m_Broadcast = broadcast;
        }

        public static void Log(string text) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {text}");

        public void Start()
        {
            m_Http.Prefixes.Add($"http://*:{m_Port}/");
            m_Http.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            new Thread(AnnounceLoop) { IsBackground = true }.Start();
            new Thread(ClockLoop) { IsBackground = true }.Start();
        }

        private void AnnounceLoop()
        {
            using var udp = new UdpClient { EnableBroadcast = true };
            byte[] text = Encoding.UTF8.GetBytes(m_Ip);
            while (true)
            {
                try { udp.Send(text, text.Length, new IPEndPoint(m_Broadcast, AnnouncePort)); }
                catch (SocketException e) { Log($"announce failed: {e.Message}"); }
                Thread.Sleep(1000);
            }
        }

        // the game clock: a countdown message each second, the end when it runs out
        private void ClockLoop()
        {
            while (true)
            {
                Thread.Sleep(1000);
                var pushes = new List<Push>();
                lock (Rooms.Lock)
                {
                    foreach (Room room in Rooms.All.Where(r => r.Playing))
                    {
                        room.SecondsLeft = Math.Max(0, room.SecondsLeft - 1);
                        // the players' final records reach the app before the countdown's last second ends its game
                        if (room.SecondsLeft == 0) pushes.AddRange(Rooms.End(room));
                        else pushes.AddRange(Rooms.Tick(room));
                        pushes.Add(new Push(room.RoomId, Rooms.CountDown, $"{room.SecondsLeft / 60:D2}:{room.SecondsLeft % 60:D2}"));
                    }
                }
                Send(pushes);
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext ctx = m_Http.GetContext();
                Task.Run(() => Handle(ctx));
            }
        }

        private async Task Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            try
            {
                string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (ctx.Request.IsWebSocketRequest && parts.Length == 4 && parts[0] == "room" && parts[1] == "ws")
                {
                    await RoomSocket(ctx, parts[2], int.Parse(parts[3]));
                    return;
                }
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JsonObject j = body.Length > 0 ? JsonNode.Parse(body) as JsonObject : new JsonObject();
                JsonObject reply;
                var pushes = new List<Push>();
                lock (Rooms.Lock) reply = Route(path, ctx.Request.QueryString["over"], j ?? new JsonObject(), pushes);
                Log($"{ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery} {body.Replace("\n", "").Replace("  ", "")} -> status {reply["status"]} {reply["tips"]}");
                byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                Send(pushes);
            }
            catch (Exception e)
            {
                Log($"{path} failed: {e.Message}");
                ctx.Response.StatusCode = 500;
                ctx.Response.Close();
            }
        }

        private static JsonObject Ok(string key = null, JsonNode value = null)
        {
            var o = new JsonObject { ["status"] = 1, ["tips"] = "success" };
            if (key != null) o[key] = value;
            return o;
        }

        private static JsonObject Fail(string tips) => new JsonObject { ["status"] = 0, ["tips"] = tips };

        private JsonObject Route(string path, string over, JsonObject j, List<Push> pushes)
        {
            if (path == "/room/list") return Ok("data", new JsonArray(Rooms.All.Select(r => (JsonNode)r.Info()).ToArray()));
            if (path == "/room/create")
            {
                if (string.IsNullOrWhiteSpace((string)j["roomName"])) return Fail("a room needs a name");
                return Ok("data", Rooms.Create(j).Info());
            }
            Room room = Rooms.Get((string)j["roomId"]);
            if (room == null) return Fail($"no room {j["roomId"]}");
            switch (path)
            {
                case "/room/edit":
                    Rooms.Edit(room, j);
                    pushes.Add(new Push(room.RoomId, Rooms.RoomInfoMsg, room.Info().ToJsonString()));
                    return Ok();
                case "/room/adjust":
                    room.FreeTeam = (int?)j["freeTeam"] ?? room.FreeTeam;
                    pushes.Add(new Push(room.RoomId, Rooms.RoomInfoMsg, room.Info().ToJsonString()));
                    return Ok();
                case "/player/add":
                    JsonObject p = Rooms.AddPlayer(room, j);
                    if (p == null) return Fail("the room is full");
                    pushes.Add(new Push(room.RoomId, Rooms.PlayerInfoMsg, p.ToJsonString()));
                    return Ok("playerInfos", new JsonArray(room.Players.Select(x => x.DeepClone()).ToArray()));
                case "/drone/edit":
                    string refused = Rooms.EditDrone(room, j, out JsonObject d);
                    if (refused != null) return Fail(refused);
                    pushes.Add(new Push(room.RoomId, Rooms.PlayerInfoMsg, d.ToJsonString()));
                    return Ok("data", "ok");
                case "/game/start":
                    string notStarted = Rooms.Start(room);
                    if (notStarted != null) return Fail(notStarted);
                    pushes.Add(new Push(room.RoomId, Rooms.PlayerInfoList, new JsonArray(room.Players.Select(x => x.DeepClone()).ToArray()).ToJsonString()));
                    pushes.Add(new Push(room.RoomId, Rooms.CountDown, $"{room.SecondsLeft / 60:D2}:{room.SecondsLeft % 60:D2}"));
                    return Ok();
                case "/battle/attack":
                    pushes.AddRange(Rooms.Attack(room, (string)j["sn"], (string)j["attackerSn"]));
                    return Ok("data", pushes.Count > 0 ? "hit" : "not counted");
                case "/game/save":
                    room.Saved = j.DeepClone();
                    if (over == "1" && room.Playing) pushes.AddRange(Rooms.End(room));
                    return Ok();
            }
            return Fail("unknown path " + path);
        }

        private async Task RoomSocket(HttpListenerContext ctx, string roomId, int linkId)
        {
            WebSocket ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            lock (Rooms.Lock)
            {
                if (!m_Sockets.TryGetValue(roomId, out var links)) m_Sockets[roomId] = links = new Dictionary<int, WebSocket>();
                links[linkId] = ws;
            }
            Log($"room {roomId}: websocket of drone {linkId} open");
            var buffer = new byte[4096];
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                }
            }
            catch (WebSocketException) { }
            Push left = null;
            lock (Rooms.Lock)
            {
                if (m_Sockets.TryGetValue(roomId, out var links) && links.TryGetValue(linkId, out var mine) && mine == ws) links.Remove(linkId);
            }
            // the app reopens a drone's room socket when it comes back to the room: only a socket not reopened within a second has left
            await Task.Delay(1000);
            lock (Rooms.Lock)
            {
                Room room = m_Sockets.TryGetValue(roomId, out var links) && links.ContainsKey(linkId) ? null : Rooms.Get(roomId);
                JsonObject p = room?.Players.FirstOrDefault(x => (int?)x["linkId"] == linkId);
                // a player whose room socket closes has left the room
                if (p != null) left = Rooms.Remove(room, (string)p["uid"], Rooms.OutRoom);
            }
            Log($"room {roomId}: websocket of drone {linkId} closed{(left != null ? ", player left" : "")}");
            if (left != null) Send(new List<Push> { left });
        }

        private void Send(List<Push> pushes)
        {
            foreach (Push push in pushes)
            {
                List<WebSocket> to;
                lock (Rooms.Lock)
                {
                    if (!m_Sockets.TryGetValue(push.RoomId, out var links)) continue;
                    to = links.Values.ToList();
                }
                byte[] bytes = Encoding.UTF8.GetBytes(new JsonObject { ["msgId"] = push.MsgId, ["data"] = push.Data }.ToJsonString());
                foreach (WebSocket ws in to)
                {
                    try { lock (ws) ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).Wait(); }
                    catch (Exception) { }
                }
                if (push.MsgId != Rooms.CountDown) Log($"room {push.RoomId}: ws msgId {push.MsgId} {push.Data}");
            }
        }

        public string Kick(string roomId, string uid)
        {
            Push kicked;
            WebSocket ws = null;
            int linkId;
            lock (Rooms.Lock)
            {
                Room room = Rooms.Get(roomId);
                JsonObject p = room?.ByUid(uid);
                if (p == null) return $"no player {uid} in room {roomId}";
                kicked = Rooms.Remove(room, uid, Rooms.KickPlayer);
                linkId = (int?)p["linkId"] ?? -1;
            }
            // the kicked player hears it too, then its room socket closes
            Send(new List<Push> { kicked });
            lock (Rooms.Lock)
            {
                if (m_Sockets.TryGetValue(roomId, out var links) && links.Remove(linkId, out ws)) { }
            }
            // a moment for the kicked app to take the notice before its socket closes
            if (ws != null) Task.Delay(1000).ContinueWith(_ => ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "kicked", CancellationToken.None));
            return $"player {uid} kicked from room {roomId}";
        }

        public string Dissolve(string roomId)
        {
            lock (Rooms.Lock)
            {
                Room room = Rooms.Get(roomId);
                if (room == null) return $"no room {roomId}";
                Rooms.Delete(room);
            }
            Send(new List<Push> { new Push(roomId, Rooms.Dissolve, "") });
            return $"room {roomId} dissolved";
        }
    }
}

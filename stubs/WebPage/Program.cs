// Stand-in for the maker's block programming web page (StreamingAssets/CustomFolder/{Single,Team,Level}/index.html),
// a program of its own: it connects to the app's WebSocket ws://127.0.0.1:4649/CallUnity (WebViewHelper) when the
// app's web view opens the page (typed `open`; the app hands each new connection the message handler of the
// programming screen open at that time), sends the page's FunctionData messages from typed lines (or a file of them) and prints what the app sends back.
// Start: dotnet run --project stubs/WebPage [-- --url ws://127.0.0.1:4649/CallUnity] [--run FILE]
// Typed lines (one a line; also the lines of a `run FILE`):
//   open | close                                     the web view loads the page (connects) / drops it (disconnects)
//   level                                            the level page: the lines below send ClassType 501 (5011006, 5011005 ...)
//   connected | loaded | clear                       1011006 page connected, 1011008 page loaded, 1011002 all cleared
//   count N [DATA]                                   1011005 the block count (Data: the page's note)
//   json FILE [on]                                   1011007 the blocks' JSON read from FILE (SwitchOn: save and leave)
//   dance FILE                                       1011009 the team blocks' JSON, to generate the dance steps
//   python FILE PYFILE [on]                          1011010 the blocks' JSON and their Python text
//   block CLASS FUNC [Field=Value ...]                one block (any FunctionData field: Position=100,0,0 Height=1.2 ...)
//   send JSON                                        a message as it is
//   await FUNC [SECONDS]                             waits until the app sends FuncType FUNC back (default 30 s)
//   run FILE | wait SECONDS | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace WebPage
{
    public static class Program
    {
        // the FunctionData fields the page fills, by JSON kind
        private static readonly string[] s_IntFields = { "ClassType", "FuncType", "EmbedId", "BlocksNumber", "Loops", "Frequency",
            "LaserLoops", "VariableType", "TrackingTargetType", "DeviceMode", "LineColor" };
        private static readonly string[] s_FloatFields = { "Height", "Radius", "Angle", "EmbedAngle", "Distance", "Duration", "Speed", "SpeedPercent" };
        private static readonly string[] s_BoolFields = { "SwitchOn", "EmbedSwitchOn", "ClockWise" };
        private static readonly string[] s_StringFields = { "Data", "BlockJsonData", "BlockPythonData", "Position", "Direction", "Space",
            "LightColor", "LightEffectMode" };

        private static readonly Dictionary<int, string> s_Returns = new Dictionary<int, string>
        {
            { 1001, "run" }, { 1002, "stop" }, { 1004, "local blocks" }, { 1005, "save and leave" }, { 1006, "generate" }, { 1008, "python" },
        };

        private static Uri s_Url;
        private static ClientWebSocket s_Socket;
        private static readonly object s_Lock = new object();
        private static readonly List<int> s_Received = new List<int>();

        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            string url = "ws://127.0.0.1:4649/CallUnity", run = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--url") url = args[i + 1];
                else if (args[i] == "--run") run = args[i + 1];
                else { Console.Error.WriteLine("usage: WebPage [--url ws://127.0.0.1:4649/CallUnity] [--run FILE]"); return 2; }
            }
            s_Url = new Uri(url);
            if (run != null && !Do("run " + run)) return 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Do(line)) return 0;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void Log(string text) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {text}");

        // the page is opened once the app listens: try until it does (for 30 s)
        private static void Connect(Uri url)
        {
            for (DateTime end = DateTime.Now.AddSeconds(30); DateTime.Now < end;)
            {
                var socket = new ClientWebSocket();
                try
                {
                    socket.ConnectAsync(url, CancellationToken.None).GetAwaiter().GetResult();
                    s_Socket = socket;
                    Log($"connected to {url}");
                    new Thread(ReceiveLoop) { IsBackground = true }.Start();
                    return;
                }
                catch (Exception)
                {
                    socket.Dispose();
                    Thread.Sleep(500);
                }
            }
            Log($"no app listening at {url}");
        }

        private static void ReceiveLoop()
        {
            var buffer = new byte[1 << 16];
            var message = new MemoryStream();
            try
            {
                while (s_Socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r = s_Socket.ReceiveAsync(buffer, CancellationToken.None).GetAwaiter().GetResult();
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    string text = Encoding.UTF8.GetString(message.ToArray());
                    message.SetLength(0);
                    OnMessage(text);
                }
            }
            catch (Exception e) { Log($"connection lost: {e.Message}"); return; }
            Log("connection closed by the app");
        }

        private static void OnMessage(string text)
        {
            int func = 0;
            string what = "";
            try
            {
                JsonNode node = JsonNode.Parse(text);
                func = node?["FuncType"]?.GetValue<int>() ?? 0;
                int cls = node?["ClassType"]?.GetValue<int>() ?? 0;
                what = s_Returns.TryGetValue(func, out string name) ? name : cls != 0 ? $"block {cls}/{func} done" : $"{func}";
                string value = node?["FuncReturnValue"]?.GetValue<string>();
                if (value != null) what += $", returns {value}";
                string json = node?["BlockJsonData"]?.GetValue<string>();
                if (json != null) what += $", blocks {json.Length} chars";
            }
            catch (Exception) { what = "not FunctionReturnData"; }
            lock (s_Lock)
            {
                s_Received.Add(func);
                Monitor.PulseAll(s_Lock);
            }
            Log($"<- {what}: {text}");
        }

        private static void Send(JsonObject message)
        {
            string text = message.ToJsonString();
            Log($"-> {text}");
            if (s_Socket == null || s_Socket.State != WebSocketState.Open) throw new InvalidOperationException("the page is not open");
            s_Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        private static int s_Class = 101;
        private static JsonObject Basic(int func) => new JsonObject { ["ClassType"] = s_Class, ["FuncType"] = func + (s_Class - 101) * 10000 };

        private static bool Do(string line)
        {
            string[] w = Split(line);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            try
            {
                switch (w[0])
                {
                    case "quit": return false;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(w[1]))); break;
                    case "open": Connect(s_Url); break;
                    case "close":
                        s_Socket?.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).GetAwaiter().GetResult();
                        break;
                    case "level": s_Class = 501; break;
                    case "connected": Send(Basic(1011006)); break;
                    case "loaded": Send(Basic(1011008)); break;
                    case "clear": Send(Basic(1011002)); break;
                    case "count":
                        {
                            JsonObject m = Basic(1011005);
                            m["BlocksNumber"] = int.Parse(w[1]);
                            if (w.Length > 2) m["Data"] = w[2];
                            Send(m);
                            break;
                        }
                    case "json":
                        {
                            JsonObject m = Basic(1011007);
                            m["BlockJsonData"] = File.ReadAllText(w[1]);
                            m["SwitchOn"] = w.Length > 2 && w[2] == "on";
                            Send(m);
                            break;
                        }
                    case "dance":
                        {
                            JsonObject m = Basic(1011009);
                            m["BlockJsonData"] = File.ReadAllText(w[1]);
                            Send(m);
                            break;
                        }
                    case "python":
                        {
                            JsonObject m = Basic(1011010);
                            m["BlockJsonData"] = File.ReadAllText(w[1]);
                            m["BlockPythonData"] = File.ReadAllText(w[2]);
                            m["SwitchOn"] = w.Length > 3 && w[3] == "on";
                            Send(m);
                            break;
                        }
                    case "block":
                        {
                            var m = new JsonObject { ["ClassType"] = int.Parse(w[1]), ["FuncType"] = int.Parse(w[2]) };
                            foreach (string pair in w.Skip(3))
                            {
                                int eq = pair.IndexOf('=');
                                string key = pair.Substring(0, eq), value = pair.Substring(eq + 1);
                                m[key] = s_IntFields.Contains(key) ? JsonValue.Create(int.Parse(value))
                                    : s_FloatFields.Contains(key) ? JsonValue.Create(float.Parse(value))
                                    : s_BoolFields.Contains(key) ? JsonValue.Create(bool.Parse(value))
                                    : s_StringFields.Contains(key) ? JsonValue.Create(value)
                                    : throw new FormatException($"no field {key}");
                            }
                            Send(m);
                            break;
                        }
                    case "send": Send(JsonNode.Parse(line.Substring(line.IndexOf("send") + 4)).AsObject()); break;
                    case "await":
                        {
                            int func = int.Parse(w[1]);
                            TimeSpan timeout = TimeSpan.FromSeconds(w.Length > 2 ? double.Parse(w[2]) : 30);
                            DateTime end = DateTime.Now + timeout;
                            lock (s_Lock)
                            {
                                while (!s_Received.Remove(func) && DateTime.Now < end) Monitor.Wait(s_Lock, end - DateTime.Now);
                            }
                            Log(DateTime.Now < end ? $"{func} came back" : $"{func} did not come back in {timeout.TotalSeconds} s");
                            break;
                        }
                    case "run":
                        foreach (string l in File.ReadAllLines(w[1]))
                        {
                            if (!Do(l)) return false;
                        }
                        break;
                    default:
                        Log($"unknown: {line}");
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is IOException || e is JsonException
                || e is WebSocketException || e is InvalidOperationException)
            {
                Log($"bad line \"{line}\": {e.Message}");
            }
            return true;
        }

        // words split at spaces, a word in quotes kept whole
        private static string[] Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (c == ' ' && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                    continue;
                }
                word.Append(c);
                any = true;
            }
            if (any) words.Add(word.ToString());
            return words.ToArray();
        }
    }
}

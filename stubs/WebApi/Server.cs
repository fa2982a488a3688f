// Stand-in for the company's web API: request parsing, routing, the answer envelope and the kept state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace WebApi
{
    // One incoming request: query, urlencoded form and top-level JSON fields merged into Fields.
    public sealed class Req
    {
        public HttpListenerRequest Raw;
        public string Method, Path, SendSessid, OutSessid;
        public byte[] Body;
        public JsonObject Json;
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        public string this[string key] => Fields.TryGetValue(key, out var v) ? v : null;

        public int Int(string key, int fallback = 0) => int.TryParse(this[key], out int v) ? v : fallback;

        public static Req Read(HttpListenerRequest raw)
        {
            var r = new Req { Raw = raw, Method = raw.HttpMethod, Path = raw.Url.AbsolutePath };
            string sendsessid = raw.Headers["sendsessid"];
            r.SendSessid = string.IsNullOrEmpty(sendsessid) ? null : sendsessid;
            r.Add(HttpUtility.ParseQueryString(raw.Url.Query));
            using (var ms = new MemoryStream())
            {
                raw.InputStream.CopyTo(ms);
                r.Body = ms.ToArray();
            }
            if (r.Path.StartsWith("/oss/") || r.Body.Length == 0) return r;
            string text = Encoding.UTF8.GetString(r.Body).Trim();
            if (text.StartsWith("{"))
            {
                try { r.Json = JsonNode.Parse(text) as JsonObject; } catch (JsonException) { }
                if (r.Json != null)
                    foreach (var kv in r.Json)
                        if (kv.Value is JsonValue v) r.Fields[kv.Key] = v.ToString();
            }
            else if (text.Contains('='))
            {
                r.Add(HttpUtility.ParseQueryString(text));
            }
            return r;
        }

        private void Add(NameValueCollection values)
        {
            foreach (string key in values.AllKeys)
                if (key != null) Fields[key] = values[key];
        }
    }

    public sealed class Reply
    {
        public int Status;
        public string Tips;
        public JsonNode Data;
        public bool Written;    // the handler wrote the HTTP response itself (objects, files)

        public static Reply Ok(JsonNode data = null, string tips = "success") => new Reply { Status = 1, Tips = tips, Data = data };
        public static Reply Ok(string data, string tips = "success") => Ok(data == null ? null : JsonValue.Create(data), tips);
        public static Reply Fail(int status, string tips) => new Reply { Status = status, Tips = tips };
    }

    public sealed class Account
    {
        public string Uid, Phone, PasswordHash, Nname, Address, PhotoFullName, Avatar, Session;
        public int Sex;
        public long ModifiedTime;
    }

    public sealed class Session
    {
        public string Id, Uid, ResetPhone, LogoffPhone;
        public bool Replaced;   // the account logged in again elsewhere
    }

    public sealed class Code
    {
        public string Value, SessionId;
        public long Expires;
    }

    public sealed class Cred
    {
        public string Secret, Token, Uid, Bucket, Prefix;
        public long Expire;
    }

    public sealed class LevelRecord
    {
        public int ChapterId, ChapterStarNumber, LevelId, LevelStarNumber, Success;
        public string BlockJsonData;
        public long UpdateTime, ModifiedTime;
    }

    public sealed class State
    {
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();   // by phone number
        public Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public Dictionary<string, Code> Codes = new Dictionary<string, Code>();             // by "purpose:phone"
        public Dictionary<string, Cred> Creds = new Dictionary<string, Cred>();             // by access key id
        public Dictionary<string, byte[]> Objects = new Dictionary<string, byte[]>();       // by "bucket/key"
        public Dictionary<string, List<JsonObject>> Skills = new Dictionary<string, List<JsonObject>>();
        public Dictionary<string, Dictionary<string, int>> Scores = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, List<LevelRecord>> Progress = new Dictionary<string, List<LevelRecord>>();
        public Dictionary<string, List<string>> NoticeReads = new Dictionary<string, List<string>>();
        public int NextUid = 100001, NextInfoId = 1;
    }

    public sealed partial class Server
    {
        private static readonly JsonSerializerOptions s_StateJson = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        private static readonly JsonSerializerOptions s_ReplyJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly object m_Lock = new object();
        private readonly Dictionary<string, Func<Req, Reply>> m_Routes;
        private readonly string m_BaseUrl, m_DataDir, m_StatePath;
        private readonly Random m_Random = new Random();
        private State S;

        public Server(string baseUrl, string dataDir, string statePath)
        {
            m_BaseUrl = baseUrl;
            m_DataDir = dataDir;
            m_StatePath = statePath;
            S = statePath != null && File.Exists(statePath)
                ? JsonSerializer.Deserialize<State>(File.ReadAllText(statePath), s_StateJson) : new State();
            m_Routes = new Dictionary<string, Func<Req, Reply>>
            {
                ["/"] = r => Reply.Ok("web api stand-in"),
                ["/sign/game"] = SendLoginCode,
                ["/sign/game/verifyCode"] = CheckLoginCode,
                ["/sign/game/reg"] = CodeLogin,
                ["/sign/game/login"] = PasswordLogin,
                ["/sign/game/getpasswd"] = SendResetCode,
                ["/sign/game/verifyPassCode"] = CheckResetCode,
                ["/sign/game/setPasswd"] = SetPassword,
                ["/sign/game/loginout"] = Logout,
                ["/sign/game/isLogin"] = IsLogin,
                ["/sign/game/getPhoneStatus"] = PhoneStatus,
                ["/sign/game/getPhoneStatusForLogoff"] = PhoneStatus,
                ["/signForLogoff/game"] = SendLogoffCode,
                ["/sign/game/verifyCodeForLogoff"] = CheckLogoffCode,
                ["/sign/game/logoff"] = Logoff,
                ["/usernew/game/getUInfo"] = GetDetailInfo,
                ["/usernew/game/editUInfo"] = EditInfo,
                ["/user/game/getuser"] = GetUser,
                ["/usernew/game/getUploadPicPass"] = GetUploadPass,
                ["/usernew/game/uploadPicCallback"] = AvatarCallback,
                ["/api/game/notice/list"] = NoticeList,
                ["/api/game/notice/detail"] = NoticeDetail,
                ["/api/game/pass"] = LevelPass,
                ["/api/game/passLevels"] = PassLevels,
                ["/sign/game/skill/list"] = SkillList,
                ["/sign/game/skill/add"] = SkillAdd,
                ["/sign/game/skill/update"] = SkillUpdate,
                ["/sign/game/skill/delete"] = SkillDelete,
                ["/sign/game/addScore"] = AddScore,
                ["/sign/game/getScore"] = GetScore,
                ["/sign/game/getScoreRank"] = GetScoreRank,
                ["/Apps/version"] = AppVersion,
                ["/Pc/Firmware2"] = Firmware,
                ["/user/danceTypelist3"] = DanceList,
                ["/api/game/raceMode/list"] = RaceModeList,
            };
        }

        public void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                Req r = Req.Read(context.Request);
                response.Headers["Date"] = DateTime.UtcNow.ToString("r");
                Reply reply = r.Path.StartsWith("/files/") ? ServeFile(r, response) : null; // a download takes its time outside the lock
                string sessid;
                lock (m_Lock)
                {
                    if (reply != null || r.Path.StartsWith("/files/")) { }
                    else if (r.Path.StartsWith("/oss/")) reply = ObjectStore(r, response);
                    else if (m_Routes.TryGetValue(r.Path.TrimEnd('/').Length == 0 ? "/" : r.Path.TrimEnd('/'), out var route)) reply = route(r);
                    else reply = null;
                    if (m_StatePath != null && reply != null) Save();
                    sessid = r.OutSessid ?? (Sess(r)?.Id);
                }
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {r.Method} {context.Request.Url.PathAndQuery}"
                    + (r.SendSessid != null ? " sendsessid=" + r.SendSessid : "")
                    + (reply == null ? " -> 404" : reply.Written ? " -> " + response.StatusCode : $" -> status {reply.Status} {reply.Tips}"));
                if (reply == null)
                {
                    response.StatusCode = 404;
                    Write(response, "text/plain", Encoding.UTF8.GetBytes("no such path: " + r.Path));
                }
                else if (!reply.Written)
                {
                    if (sessid != null) response.Headers["sessid"] = sessid;
                    // no "data" at all on a refusal: the app reads it into structs, which cannot take null
                    var envelope = new JsonObject { ["status"] = reply.Status, ["tips"] = reply.Tips };
                    if (reply.Data != null) envelope["data"] = reply.Data;
                    envelope["uploadTimes"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    Write(response, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(envelope.ToJsonString(s_ReplyJson)));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("request failed: " + e);
                try { response.StatusCode = 500; Write(response, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private void Save()
        {
            string tmp = m_StatePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(S, s_StateJson));
            File.Move(tmp, m_StatePath, true);
        }

        private static long NowMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private string NewToken(int bytes)
        {
            var b = new byte[bytes];
            m_Random.NextBytes(b);
            return Convert.ToHexString(b).ToLowerInvariant();
        }

        private JsonNode LoadData(string fileName)
        {
            string path = Path.Combine(m_DataDir, fileName);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
        }
    }
}

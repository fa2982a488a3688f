// Stand-in for the company's web API: notices, chapter progress, programming works (skills), AR game scores,
// app/firmware versions, the dance store, downloads, and the Aliyun OSS bucket the avatar is put to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApi
{
    public sealed partial class Server
    {
        // Notices come from notices.json; noticeStat is 1 until the reader (account, else session) opens the detail.
        private string Reader(Req r)
        {
            Session s = Sess(r);
            return s == null ? null : s.Uid != null && !s.Replaced ? s.Uid : s.Id;
        }

        private JsonObject NoticeFor(JsonObject notice, string reader)
        {
            var copy = (JsonObject)notice.DeepClone();
            if (copy["updateTime"] is JsonValue t && t.TryGetValue(out string text) && DateTime.TryParse(text, out DateTime dt))
                copy["updateTime"] = new DateTimeOffset(dt).ToUnixTimeMilliseconds();
            bool read = reader != null && S.NoticeReads.TryGetValue(reader, out var ids) && ids.Contains((string)copy["noticeId"]);
            copy["noticeStat"] = read ? 0 : 1;
            return copy;
        }

        private IEnumerable<JsonObject> Notices() => (LoadData("notices.json") as JsonArray ?? new JsonArray()).OfType<JsonObject>();

        private Reply NoticeList(Req r)
        {
            int type = r.Int("noticeType", -1);
            long begin = long.TryParse(r["beginTime"], out long b) ? b : 0;
            long end = long.TryParse(r["endTime"], out long e) ? e : long.MaxValue;
            string reader = Reader(r);
            var list = new JsonArray();
            foreach (JsonObject n in Notices().Select(n => NoticeFor(n, reader)))
            {
                long time = (long)n["updateTime"];
                if ((type < 0 || (int?)n["noticeType"] == type) && time >= begin && time <= end) list.Add(n);
            }
            return Reply.Ok(list);
        }

        private Reply NoticeDetail(Req r)
        {
            string id = r["noticeId"] ?? (string)r.Json?["data"]?["noticeId"];
            JsonObject notice = Notices().FirstOrDefault(n => (string)n["noticeId"] == id);
            if (notice == null) return Reply.Fail(0, "no notice " + id);
            string reader = Reader(r);
            if (reader != null)
            {
                if (!S.NoticeReads.TryGetValue(reader, out var ids)) S.NoticeReads[reader] = ids = new List<string>();
                if (!ids.Contains(id)) ids.Add(id);
            }
            return Reply.Ok(NoticeFor(notice, reader));
        }

        // Chapter progress: what LevelPass sent, per account, laid over the catalogue in chapters.json (if any).
        private Reply LevelPass(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            if (r["registrantId"] != a.Uid) return Reply.Fail(0, "registrantId does not match the logged-in account");
            if (!S.Progress.TryGetValue(a.Uid, out var levels)) S.Progress[a.Uid] = levels = new List<LevelRecord>();
            int chapterId = r.Int("chapterId"), levelId = r.Int("levelId");
            LevelRecord level = levels.FirstOrDefault(l => l.ChapterId == chapterId && l.LevelId == levelId);
            if (level == null) levels.Add(level = new LevelRecord { ChapterId = chapterId, LevelId = levelId, UpdateTime = NowMs() });
            level.LevelStarNumber = r.Int("levelStarNumber");
            level.BlockJsonData = r["blockJsonData"] ?? "";
            level.Success = r.Int("success");
            level.ModifiedTime = NowMs();
            foreach (LevelRecord l in levels.Where(l => l.ChapterId == chapterId)) l.ChapterStarNumber = r.Int("chapterStarNumber");
            return Reply.Ok((string)null, "level saved");
        }

        private Reply PassLevels(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            if (r["registrantId"] != a.Uid) return Reply.Fail(0, "registrantId does not match the logged-in account");
            var chapters = (LoadData("chapters.json") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Select(c => (JsonObject)c.DeepClone()).ToList();
            foreach (LevelRecord l in S.Progress.TryGetValue(a.Uid, out var levels) ? levels : new List<LevelRecord>())
            {
                JsonObject chapter = chapters.FirstOrDefault(c => (int?)c["chapterId"] == l.ChapterId);
                if (chapter == null) chapters.Add(chapter = new JsonObject { ["chapterId"] = l.ChapterId, ["levelStarList"] = new JsonArray() });
                chapter["chapterStarNumber"] = l.ChapterStarNumber;
                chapter["updateTime"] = Math.Max((long?)chapter["updateTime"] ?? 0, l.UpdateTime);
                chapter["modifiedTime"] = Math.Max((long?)chapter["modifiedTime"] ?? 0, l.ModifiedTime);
                if (!(chapter["levelStarList"] is JsonArray list)) chapter["levelStarList"] = list = new JsonArray();
                JsonObject level = list.OfType<JsonObject>().FirstOrDefault(x => (int?)x["levelId"] == l.LevelId);
                if (level == null) list.Add(level = new JsonObject { ["levelId"] = l.LevelId });
                level["levelStarNumber"] = l.LevelStarNumber;
                level["blockJsonData"] = l.BlockJsonData;
                level["success"] = l.Success;
                level["updateTime"] = l.UpdateTime;
                level["modifiedTime"] = l.ModifiedTime;
            }
            foreach (JsonObject c in chapters)
                if (c["levelStarList"] is JsonArray list)
                {
                    var sorted = list.OfType<JsonObject>().OrderBy(x => (int?)x["levelId"] ?? 0).ToList();
                    list.Clear();
                    foreach (JsonObject x in sorted) list.Add(x);
                }
            return Reply.Ok(new JsonArray(chapters.OrderBy(c => (int?)c["chapterId"] ?? 0).Cast<JsonNode>().ToArray()));
        }

        // Programming works: the JSON body the app posts, kept per account under an infoId.
        private List<JsonObject> SkillsOf(Account a)
        {
            if (!S.Skills.TryGetValue(a.Uid, out var list)) S.Skills[a.Uid] = list = new List<JsonObject>();
            return list;
        }

        private Reply SkillList(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            var condition = r.Json?["condition"] as JsonObject;
            var list = new JsonArray();
            foreach (JsonObject skill in SkillsOf(a))
                if (condition == null || condition.All(kv => kv.Value == null || skill[kv.Key]?.ToJsonString() == kv.Value.ToJsonString()))
                    list.Add(skill.DeepClone());
            return Reply.Ok(list);
        }

        private Reply SkillAdd(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            if (r.Json == null) return Reply.Fail(0, "no programming work in the request body");
            var skill = (JsonObject)r.Json.DeepClone();
            int id = S.NextInfoId++;
            skill["infoId"] = id;
            skill["registrantId"] = a.Uid;
            SkillsOf(a).Add(skill);
            return Reply.Ok(id.ToString(), "programming work added");
        }

        private Reply SkillUpdate(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            int id = r.Int("infoId", -1);
            JsonObject skill = SkillsOf(a).FirstOrDefault(x => (int)x["infoId"] == id);
            if (skill == null || r.Json == null) return Reply.Fail(0, "no programming work " + id + " of this account");
            foreach (var kv in r.Json.ToList())
                if (kv.Key != "infoId" && kv.Key != "registrantId") skill[kv.Key] = kv.Value?.DeepClone();
            return Reply.Ok(id.ToString(), "programming work updated");
        }

        private Reply SkillDelete(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            int id = r.Int("infoId", -1);
            int removed = SkillsOf(a).RemoveAll(x => (int)x["infoId"] == id);
            return removed == 0 ? Reply.Fail(0, "no programming work " + id + " of this account") : Reply.Ok(id.ToString(), "programming work deleted");
        }

        // AR game scores: scoreG_D (game 1..5, difficulty 1..3); a posted score keeps the best one.
        private static readonly Regex s_ScoreKey = new Regex(@"^score[1-5]_[1-3]$");

        private Dictionary<string, int> ScoresOf(string uid)
        {
            if (!S.Scores.TryGetValue(uid, out var scores)) S.Scores[uid] = scores = new Dictionary<string, int>();
            return scores;
        }

        private Reply AddScore(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            var posted = r.Fields.Where(kv => s_ScoreKey.IsMatch(kv.Key) && int.TryParse(kv.Value, out _)).ToList();
            if (posted.Count == 0) return Reply.Fail(0, "no score in the request body");
            Dictionary<string, int> scores = ScoresOf(a.Uid);
            foreach (var kv in posted) scores[kv.Key] = Math.Max(scores.TryGetValue(kv.Key, out int old) ? old : 0, int.Parse(kv.Value));
            return Reply.Ok((string)null, "score saved");
        }

        private Reply GetScore(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            Dictionary<string, int> scores = ScoresOf(a.Uid);
            var data = new JsonObject { ["registrantId"] = a.Uid };
            for (int game = 1; game <= 5; game++)
                for (int level = 1; level <= 3; level++)
                    data[$"score{game}_{level}"] = scores.TryGetValue($"score{game}_{level}", out int v) ? v : 0;
            return Reply.Ok(data);
        }

        // rankN: the account's place among all accounts at difficulty N of the game `type` ("" without a score)
        private Reply GetScoreRank(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            int game = r.Int("type");
            if (game < 1 || game > 5) return Reply.Fail(0, "unknown game type " + r["type"]);
            var data = new JsonObject();
            for (int level = 1; level <= 3; level++)
            {
                string key = $"score{game}_{level}";
                int mine = ScoresOf(a.Uid).TryGetValue(key, out int v) ? v : 0;
                int better = S.Scores.Count(kv => kv.Key != a.Uid && kv.Value.TryGetValue(key, out int o) && o > mine);
                data["rank" + level] = mine > 0 ? (better + 1).ToString() : "";
            }
            return Reply.Ok(data);
        }

        // Packages named in versions.json; a "file" under files/ gives filename, storeurl, md5 and sizes.
        private JsonObject Package(JsonNode entry)
        {
            if (!(entry is JsonObject configured)) return null;
            var package = (JsonObject)configured.DeepClone();
            string file = (string)package["file"];
            package.Remove("file");
            if (file == null) return package;
            package["filename"] ??= Path.GetFileName(file);
            package["storeurl"] = m_BaseUrl + "/files/" + Uri.EscapeDataString(file);
            string path = Path.Combine(m_DataDir, "files", file);
            if (File.Exists(path))
            {
                using (FileStream fs = File.OpenRead(path)) package["md5"] = Convert.ToHexString(MD5.HashData(fs)).ToLowerInvariant();
                long size = new FileInfo(path).Length;
                package["filesize"] = size;
                package["fullsize"] = size;
            }
            return package;
        }

        private Reply AppVersion(Req r)
        {
            JsonObject package = Package(Versions()["apps"]?[r["upobject"] ?? ""]);
            return package == null ? Reply.Fail(0, "no install package for upobject " + r["upobject"]) : Reply.Ok(package);
        }

        private Reply Firmware(Req r)
        {
            if (!(Versions()["firmware"]?[r["upobject"] ?? ""] is JsonObject entry))
                return Reply.Fail(0, "no firmware for upobject " + r["upobject"]);
            var data = new JsonObject();
            foreach (var kv in entry) data[kv.Key] = Package(kv.Value);
            return Reply.Ok(data);
        }

        // The dance store: dances.json entries of the asked bookType; "file"/"preview" under files/ give their URLs.
        private Reply DanceList(Req r)
        {
            string bookType = r.Json?["condition"]?["bookType"]?.ToJsonString() ?? r["bookType"];
            var list = new JsonArray();
            foreach (JsonObject dance in (LoadData("dances.json") as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                if (bookType != null && dance["bookType"]?.ToJsonString() != bookType) continue;
                var copy = (JsonObject)dance.DeepClone();
                DanceFiles.Make(m_DataDir, copy);
                if (copy["file"] is JsonValue f && copy.Remove("file"))
                {
                    string path = Path.Combine(m_DataDir, "files", (string)f);
                    copy["fileUrl"] = m_BaseUrl + "/files/" + Uri.EscapeDataString((string)f);
                    if (File.Exists(path)) using (FileStream fs = File.OpenRead(path)) copy["md5"] = Convert.ToHexString(MD5.HashData(fs)).ToLowerInvariant();
                }
                if (copy["preview"] is JsonValue p && copy.Remove("preview"))
                    copy["previewImageUrl"] = m_BaseUrl + "/files/" + Uri.EscapeDataString((string)p);
                list.Add(copy);
            }
            return Reply.Ok(new JsonObject { ["dancestep"] = list });
        }

        // Downloads: GET /files/NAME from files/ beside the program, with "Range: bytes=N-[M]".
        private Reply ServeFile(Req r, HttpListenerResponse response)
        {
            string name = Uri.UnescapeDataString(r.Path.Substring("/files/".Length));
            string root = Path.GetFullPath(Path.Combine(m_DataDir, "files")) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(root, name));
            if (r.Method != "GET" || !path.StartsWith(root) || !File.Exists(path)) return null;
            byte[] bytes = File.ReadAllBytes(path);
            long from = 0, to = bytes.Length - 1;
            Match range = Regex.Match(r.Raw.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
            if (range.Success)
            {
                from = long.Parse(range.Groups[1].Value);
                if (range.Groups[2].Value.Length > 0) to = Math.Min(to, long.Parse(range.Groups[2].Value));
                if (from > to)
                {
                    response.StatusCode = 416;
                    response.Headers["Content-Range"] = "bytes */" + bytes.Length;
                    Write(response, "text/plain", new byte[0]);
                    return new Reply { Written = true };
                }
                response.StatusCode = 206;
                response.Headers["Content-Range"] = $"bytes {from}-{to}/{bytes.Length}";
            }
            response.Headers["Accept-Ranges"] = "bytes";
            WriteFile(response, bytes.Skip((int)from).Take((int)(to - from + 1)).ToArray());
            return new Reply { Written = true };
        }

        // The OSS bucket: PUT /oss/BUCKET/KEY signed with credentials handed out by getUploadPicPass, either as a
        // presigned URL (Expires, OSSAccessKeyId, Signature, security-token) or with an "Authorization: OSS kid:sig"
        // header (HMAC-SHA1, OSS V1); GET /oss/BUCKET/KEY reads the stored object.
        private Reply ObjectStore(Req r, HttpListenerResponse response)
        {
            string rest = r.Path.Substring("/oss/".Length);
            int slash = rest.IndexOf('/');
            if (slash <= 0) return null;
            string bucket = rest.Substring(0, slash), key = Uri.UnescapeDataString(rest.Substring(slash + 1));
            if (r.Method == "GET")
            {
                if (!S.Objects.TryGetValue(bucket + "/" + key, out byte[] stored)) return null;
                // This stub picks the content type only from a ".png" ending and otherwise sends
                // octet-stream, ignoring the Content-Type given at PUT. OSS returns the type
                // stored with the object.
                Write(response, key.EndsWith(".png") ? "image/png" : "application/octet-stream", stored);
                return new Reply { Written = true };
            }
            if (r.Method != "PUT") return null;
            string error = CheckOssSignature(r, bucket, key);
            if (error != null)
            {
                Console.WriteLine("oss put refused: " + error);
                response.StatusCode = 403;
                Write(response, "application/xml", Encoding.UTF8.GetBytes("<Error><Code>AccessDenied</Code><Message>" + WebUtility.HtmlEncode(error) + "</Message></Error>"));
                return new Reply { Written = true };
            }
            S.Objects[bucket + "/" + key] = r.Body;
            Console.WriteLine($"oss stored {bucket}/{key} ({r.Body.Length} bytes)");
            response.Headers["ETag"] = "\"" + Convert.ToHexString(MD5.HashData(r.Body)) + "\"";
            Write(response, "text/plain", new byte[0]);
            return new Reply { Written = true };
        }

        private string CheckOssSignature(Req r, string bucket, string key)
        {
            var q = System.Web.HttpUtility.ParseQueryString(r.Raw.Url.Query);
            string auth = r.Raw.Headers["Authorization"];
            string kid, signature, token, stringToSign;
            if (q["Signature"] != null)
            {
                kid = q["OSSAccessKeyId"];
                signature = q["Signature"];
                token = q["security-token"];
                if (!long.TryParse(q["Expires"], out long expires) || expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return "the presigned URL has expired";
                // This stub signs a presigned PUT with Content-MD5 and Content-Type left empty,
                // whatever the request sends. OSS instead signs the request's own values, so a
                // client that presigned a Content-Type is refused here.
                stringToSign = "PUT\n\n\n" + expires + "\n/" + bucket + "/" + key + (token != null ? "?security-token=" + token : "");
            }
            else if (auth != null && auth.StartsWith("OSS ") && auth.Contains(':'))
            {
                kid = auth.Substring(4, auth.IndexOf(':') - 4);
                signature = auth.Substring(auth.IndexOf(':') + 1);
                token = r.Raw.Headers["x-oss-security-token"];
                // Only x-oss-security-token is signed as an OSS header here, and the Date header
                // is not checked for age. OSS signs every x-oss- header in sorted order and
                // refuses a Date too far from its own clock.
                stringToSign = "PUT\n" + (r.Raw.Headers["Content-MD5"] ?? "") + "\n" + (r.Raw.ContentType ?? "") + "\n" + r.Raw.Headers["Date"] + "\n"
                    + (token != null ? "x-oss-security-token:" + token + "\n" : "") + "/" + bucket + "/" + key;
            }
            else return "the request is not signed";
            if (kid == null || !S.Creds.TryGetValue(kid, out Cred cred)) return "unknown access key id " + kid;
            if (cred.Expire < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return "the credentials have expired";
            if (cred.Token != token) return "wrong security token";
            if (cred.Bucket != bucket || !key.StartsWith(cred.Prefix + "/")) return $"the credentials do not cover {bucket}/{key}";
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(cred.Secret)))
                if (Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign))) != signature) return "the signature does not match";
            return null;
        }
    }
}

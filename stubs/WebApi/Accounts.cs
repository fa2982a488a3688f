// Stand-in for the company's web API: accounts, sessions, verify codes (register/login, reset password, logoff),
// multi-login check, profiles and the avatar upload credentials/callback.
// Status values are the ones the app's forms handle: 1 success; 204 invalid request; 205 wrong verify code;
// 209 code login refused; 109 wrong password; 210 password login / code sending refused; 211 password not changed;
// 214 account not registered; 107 not logged in or logged in elsewhere (HttpComponent.LoginInvalid); 0 other failure.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WebApi
{
    public sealed partial class Server
    {
        private const long CodeLifetimeMs = 5 * 60 * 1000;

        private Session Sess(Req r) => r.SendSessid != null && S.Sessions.TryGetValue(r.SendSessid, out var s) ? s : null;

        private Session OpenSess(Req r)
        {
            Session s = Sess(r);
            if (s == null)
            {
                s = new Session { Id = NewToken(16) };
                S.Sessions[s.Id] = s;
            }
            r.OutSessid = s.Id;
            return s;
        }

        private Account Find(string phone) => phone != null && S.Accounts.TryGetValue(phone, out var a) ? a : null;

        private Account FindUid(string uid) => S.Accounts.Values.FirstOrDefault(a => a.Uid == uid);

        // null when the request's session is logged in and current; otherwise the refusal to answer
        private Reply NeedLogin(Req r, out Account a)
        {
            a = null;
            Session s = Sess(r);
            if (s == null || s.Uid == null) return Reply.Fail(107, "not logged in");
            if (s.Replaced) return Reply.Fail(107, "this account has logged in on another device");
            a = FindUid(s.Uid);
            return a == null ? Reply.Fail(107, "account no longer exists") : null;
        }

        private static bool ValidAccount(string account) =>
            !string.IsNullOrEmpty(account) && (Regex.IsMatch(account, @"^\+?\d{5,15}$") || Regex.IsMatch(account, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"));

        private static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

        private void IssueCode(string purpose, string phone, Session s)
        {
            string code = m_Random.Next(0, 1000000).ToString("D6");
            S.Codes[purpose + ":" + phone] = new Code { Value = code, SessionId = s.Id, Expires = NowMs() + CodeLifetimeMs };
            Console.WriteLine($"verify code for {phone}: {code} ({purpose})");
        }

        // null when the code is the one issued for this phone, purpose and session; otherwise why not
        private string CheckCode(string purpose, string phone, string code, Session s)
        {
            if (phone == null || !S.Codes.TryGetValue(purpose + ":" + phone, out var c)) return "please request a verify code first";
            if (c.Expires < NowMs()) return "the verify code has expired";
            if (s == null || c.SessionId != s.Id) return "the verify code was not requested in this session";
            return c.Value == code ? null : "the verify code is wrong";
        }

        private void LogIn(Session s, Account a)
        {
            if (a.Session != null && a.Session != s.Id && S.Sessions.TryGetValue(a.Session, out var old) && old.Uid == a.Uid)
                old.Replaced = true;
            s.Uid = a.Uid;
            s.Replaced = false;
            a.Session = s.Id;
        }

        private Reply SendLoginCode(Req r)
        {
            string phone = r["phone"];
            if (!ValidAccount(phone)) return Reply.Fail(204, "invalid phone number or email");
            IssueCode("login", phone, OpenSess(r));
            return Reply.Ok((string)null, "verify code sent");
        }

        private Reply CheckLoginCode(Req r)
        {
            string error = CheckCode("login", r["account"], r["code"], Sess(r));
            return error != null ? Reply.Fail(205, error) : Reply.Ok((string)null, "verify code accepted");
        }

        private Reply CodeLogin(Req r)
        {
            string phone = r["account"];
            Session s = Sess(r);
            string error = CheckCode("login", phone, r["code"], s);
            if (error != null) return Reply.Fail(209, error);
            S.Codes.Remove("login:" + phone);
            Account a = Find(phone);
            if (a == null)
            {
                a = new Account { Uid = (S.NextUid++).ToString(), Phone = phone, Nname = "User" + phone.Substring(Math.Max(0, phone.Length - 4)), ModifiedTime = NowMs() };
                S.Accounts[phone] = a;
                Console.WriteLine($"registered {phone} as uid {a.Uid}");
            }
            LogIn(s, a);
            r.OutSessid = s.Id;
            return Reply.Ok(a.Uid, "login success");
        }

        private Reply PasswordLogin(Req r)
        {
            Account a = Find(r["phone"]);
            if (a == null) return Reply.Fail(210, "this account is not registered");
            if (a.PasswordHash == null) return Reply.Fail(210, "no password is set for this account; log in with a verify code or reset the password");
            if (a.PasswordHash != Hash(r["password"] ?? "")) return Reply.Fail(109, "wrong password");
            LogIn(OpenSess(r), a);
            return Reply.Ok(a.Uid, "login success");
        }

        private Reply SendResetCode(Req r)
        {
            string phone = r["phone"];
            if (!ValidAccount(phone)) return Reply.Fail(204, "invalid phone number or email");
            if (Find(phone) == null) return Reply.Fail(210, "this account is not registered; no verify code sent");
            IssueCode("reset", phone, OpenSess(r));
            return Reply.Ok((string)null, "verify code sent");
        }

        private Reply CheckResetCode(Req r)
        {
            string phone = r["account"];
            if (Find(phone) == null) return Reply.Fail(214, "this account is not registered");
            Session s = Sess(r);
            string error = CheckCode("reset", phone, r["passcode"], s);
            if (error != null) return Reply.Fail(205, error);
            s.ResetPhone = phone;
            return Reply.Ok((string)null, "verify code accepted");
        }

        private Reply SetPassword(Req r)
        {
            Session s = Sess(r);
            Account a = Find(s?.ResetPhone);
            if (a == null) return Reply.Fail(211, "the verify code has not been confirmed; password not changed");
            string password = r["password"];
            if (string.IsNullOrEmpty(password) || password.Length < 6) return Reply.Fail(211, "the password needs at least 6 characters");
            a.PasswordHash = Hash(password);
            S.Codes.Remove("reset:" + a.Phone);
            s.ResetPhone = null;
            return Reply.Ok((string)null, "password changed");
        }

        private Reply Logout(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            Session s = Sess(r);
            s.Uid = null;
            if (a.Session == s.Id) a.Session = null;
            return Reply.Ok((string)null, "logged out");
        }

        private Reply IsLogin(Req r) => NeedLogin(r, out Account a) ?? Reply.Ok(a.Uid, "logged in");

        private Reply PhoneStatus(Req r)
        {
            Account a = Find(r["phone"]);
            return a == null ? Reply.Fail(214, "this account is not registered") : Reply.Ok("registered", "this account is registered");
        }

        private Reply SendLogoffCode(Req r)
        {
            string phone = r["phone"];
            if (Find(phone) == null) return Reply.Fail(214, "this account is not registered");
            IssueCode("logoff", phone, OpenSess(r));
            return Reply.Ok((string)null, "verify code sent");
        }

        private Reply CheckLogoffCode(Req r)
        {
            string phone = r["account"];
            if (Find(phone) == null) return Reply.Fail(214, "this account is not registered");
            Session s = Sess(r);
            string error = CheckCode("logoff", phone, r["code"], s);
            if (error != null) return Reply.Fail(205, error);
            s.LogoffPhone = phone;
            return Reply.Ok((string)null, "verify code accepted");
        }

        private Reply Logoff(Req r)
        {
            Session s = Sess(r);
            Account a = Find(s?.LogoffPhone);
            if (a == null) return Reply.Fail(205, "the verify code has not been confirmed; account not deleted");
            S.Accounts.Remove(a.Phone);
            S.Codes.Remove("logoff:" + a.Phone);
            S.Skills.Remove(a.Uid);
            S.Scores.Remove(a.Uid);
            S.Progress.Remove(a.Uid);
            S.NoticeReads.Remove(a.Uid);
            foreach (string key in S.Objects.Keys.Where(k => k.Contains("/avatar/" + a.Uid + "/")).ToList()) S.Objects.Remove(key);
            foreach (Session other in S.Sessions.Values.Where(x => x.Uid == a.Uid)) other.Uid = null;
            s.LogoffPhone = null;
            Console.WriteLine($"deleted account {a.Phone} (uid {a.Uid})");
            return Reply.Ok((string)null, "account deleted");
        }

        private Reply GetDetailInfo(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            return refused ?? Reply.Ok(new JsonObject
            {
                ["uid"] = a.Uid, ["nname"] = a.Nname, ["sex"] = a.Sex, ["address"] = a.Address,
                ["photoFullName"] = a.PhotoFullName, ["avatar"] = a.Avatar, ["modifiedTime"] = a.ModifiedTime,
            });
        }

        private Reply GetUser(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            string photoName = a?.PhotoFullName?.Split('/').Last();
            return refused ?? Reply.Ok(new JsonObject
            {
                ["uid"] = a.Uid, ["nickname"] = a.Nname, ["sex"] = a.Sex, ["introduce"] = "",
                ["thumb_path"] = a.Avatar, ["photopath"] = a.Avatar, ["photoFullName"] = a.PhotoFullName,
                ["photoName"] = photoName == null ? null : System.IO.Path.GetFileNameWithoutExtension(photoName),
            });
        }

        private Reply EditInfo(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            if (r["uid"] != a.Uid) return Reply.Fail(0, "uid does not match the logged-in account");
            if (string.IsNullOrEmpty(r["nname"])) return Reply.Fail(0, "the nickname is empty");
            a.Nname = r["nname"];
            a.Sex = r.Int("sex", a.Sex);
            if (r["address"] != null) a.Address = r["address"];
            a.ModifiedTime = NowMs();
            return Reply.Ok((string)null, "user info saved");
        }

        private const string AvatarBucket = "avatars";

        private Reply GetUploadPass(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            string kid = "STS." + NewToken(8);
            var cred = new Cred
            {
                Secret = NewToken(16), Token = NewToken(24), Uid = a.Uid, Bucket = AvatarBucket,
                Prefix = "avatar/" + a.Uid, Expire = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
            };
            S.Creds[kid] = cred;
            return Reply.Ok(new JsonObject
            {
                ["kid"] = kid, ["ksecret"] = cred.Secret, ["ktoken"] = cred.Token, ["expire"] = cred.Expire.ToString(),
                ["bname"] = cred.Bucket, ["oname"] = cred.Prefix, ["epoint"] = m_BaseUrl + "/oss",
                ["callback"] = m_BaseUrl + "/usernew/game/uploadPicCallback",
            });
        }

        private Reply AvatarCallback(Req r)
        {
            Reply refused = NeedLogin(r, out Account a);
            if (refused != null) return refused;
            if (r["uid"] != a.Uid) return Reply.Fail(0, "uid does not match the logged-in account");
            string key = "avatar/" + a.Uid + "/" + r["fname"] + (string.IsNullOrEmpty(r["fext"]) ? "" : "." + r["fext"]);
            if (!S.Objects.TryGetValue(AvatarBucket + "/" + key, out byte[] bytes)) return Reply.Fail(0, "no uploaded object " + key);
            if (r["fsize"] != null && r["fsize"] != bytes.Length.ToString()) return Reply.Fail(0, $"object {key} has {bytes.Length} bytes, not {r["fsize"]}");
            a.PhotoFullName = key;
            a.Avatar = m_BaseUrl + "/oss/" + AvatarBucket + "/" + key;
            a.ModifiedTime = NowMs();
            return Reply.Ok(a.Avatar, "avatar saved");
        }
    }
}

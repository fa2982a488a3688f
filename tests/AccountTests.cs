using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using GameFramework.Event;
using GameMain;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>The account jobs, typed on the screens against the web API stand-in; each starts and ends on the login screen.</summary>
    [Collection("app")]
    public class AccountTests
    {
        /// <summary>
        /// The shared running app; its WebApi.Output log is where verify codes and the requests the
        /// app sent are read from.
        /// </summary>
        private readonly RunningApp m_App;
        /// <summary>
        /// One client for the direct calls that build accounts, apart from the app's own HTTP
        /// component and its headers.
        /// </summary>
        private static readonly HttpClient s_Http = new HttpClient();

        public AccountTests(RunningApp app)
        {
            m_App = app;
            // The counter is 0 only before the first test object is built. Setting it to 1 marks
            // the handler as subscribed, so later instances don't add a second one. The handler
            // stays subscribed for the whole run, and InMenu only compares the counter with its
            // own earlier value, so the starting 1 changes nothing.
            if (s_UserDetailResponses == 0)
            {
                s_UserDetailResponses = 1;
                GameMain.GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, (sender, e) => s_UserDetailResponses++);
            }
            // a test that failed half-way leaves its screens: back to the login screen
            foreach (UIForm form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => !(f.Logic is LoginForm || f.Logic is MenuForm)))
                GameMain.GameEntry.UI.CloseUIForm(form);
            // The loop above keeps the login and menu forms, so a menu left open needs the real
            // logout path to get back to the login screen.
            if (GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)) Logout();
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin));
        }

        /// <summary>
        /// Runs the lines one after another without waiting for any answer; Step is used instead
        /// where a response event must arrive before the next line can be checked.
        /// </summary>
        private static void Do(params string[] lines) => Typed(lines);

        private string Code(string purpose, string phone)
        {
            string code = null;
            Assert.True(Until(() => (code = Regex.Matches(m_App.WebApi.Output, $@"verify code for {phone}: (\d+) \({purpose}\)").LastOrDefault()?.Groups[1].Value) != null));
            return code;
        }

        // an account made on the stand-in the way the app makes one (verify code, then a password set by reset)
        private void Account(string phone, string password)
        {
            string sessid = Get("/sign/game?phone=" + phone, null);
            Post("/sign/game/reg", sessid, ("account", phone), ("code", Code("login", phone)));
            sessid = Get("/sign/game/getpasswd?phone=" + phone, null);
            Get($"/sign/game/verifyPassCode?account={phone}&passcode={Code("reset", phone)}", sessid);
            Post("/sign/game/setPasswd", sessid, ("password", password));
        }

        /// <summary>
        /// Returns the sessid header of the answer, which the following Account step sends back as
        /// "sendsessid".
        /// </summary>
        private string Get(string path, string sessid) => Send(new HttpRequestMessage(HttpMethod.Get, m_App.WebApiUrl + path), sessid);

        /// <summary>
        /// The tuple pairs become a form-url-encoded body, for example ("password", "secret77").
        /// </summary>
        private string Post(string path, string sessid, params (string, string)[] form) =>
            Send(new HttpRequestMessage(HttpMethod.Post, m_App.WebApiUrl + path) { Content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))) }, sessid);

        /// <summary>
        /// Sends synchronously and asserts "status":1 in the body, so any failing setup step stops
        /// the test at that step. First() expects the answer to carry a sessid header.
        /// </summary>
        private static string Send(HttpRequestMessage request, string sessid)
        {
            if (sessid != null) request.Headers.Add("sendsessid", sessid);
            HttpResponseMessage response = s_Http.Send(request);
            Assert.Contains("\"status\":1", response.Content.ReadAsStringAsync().Result);
            return response.Headers.GetValues("sessid").First();
        }

        /// <summary>
        /// The agree toggle and the manual-verification slider are set before the login button is
        /// pressed. Step waits for PasswordLoginResponse, so a refusal tip can be read right after
        /// this returns.
        /// </summary>
        private static void PasswordLogin(string phone, string password)
        {
            Do("click LoginForm/m_PasswordGroupButton", "type LoginForm/m_AccountInputField " + phone, "type LoginForm/m_PasswordInputField " + password,
                "set LoginForm/m_AgreeToggle true", "set LoginForm/m_ManualVerificationSlider 1");
            // Waiting on the response event, rather than on the menu, also covers refused logins.
            Step("click LoginForm/m_RegisterOrLoginButton", PasswordLoginResponse.EventId);
        }

        // logged in with the password, in the menu once it has synced the user's details (the login's and the menu's answers)
        private static void EnterMenu(string phone, string password)
        {
            // Counted locally and subscribed just before the login, so only answers for this login
            // count.
            int details = 0;
            EventHandler<GameEventArgs> handler = (s, e) => details++;
            GameMain.GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, handler);
            PasswordLogin(phone, password);
            InMenu();
            // Exactly two answers are expected after the menu is up; a third one would make this
            // wait fail.
            Assert.True(Until(() => details == 2));
            GameMain.GameEntry.Event.Unsubscribe(GetUserDetailInfoResponse.EventId, handler);
        }

        /// <summary>
        /// Grows by one for each user-detail answer in the whole run; only differences are read.
        /// </summary>
        private static int s_UserDetailResponses;

        private static void InMenu()
        {
            // The menu procedure, the menu form and the closed login screen must all hold together
            // before the detail answer is awaited.
            Assert.True(Until(() => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm)));
            int answered = s_UserDetailResponses;
            // the menu asks for the user's details once the login screen is gone: a hand is not faster than that answer
            Until(() => s_UserDetailResponses > answered, 3);
        }

        private static void Logout()
        {
            // The user button is clicked only while the settings panel is hidden, so an already
            // open panel goes straight to the logout button.
            if (!Start.Commands.Find("MenuForm/m_UserSettingsPanel").activeSelf) Do("click MenuForm/m_UserButton");
            Do("click MenuForm/m_UserSettingsPanel/m_LogoutButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
        }

        [Fact]
        public void RegisterWithVerifyCodeRefusesWrongCode()
        {
            // The code group is chosen, the phone is typed, a code is requested, and a wrong code
            // 000000 is entered first.
            Do("click LoginForm/m_VerifyGroupButton", "type LoginForm/m_AccountInputField 13900000001");
            Step("click LoginForm/m_SendVerificationCodeButton", GetVerifyCodeWhenRegisterOrLoginResponse.EventId);
            Step("type LoginForm/m_VerificationCodeInputField 000000", GetVerifyCodeStatusWhenRegisterOrLoginResponse.EventId);
            Do("set LoginForm/m_AgreeToggle true", "set LoginForm/m_ManualVerificationSlider 1", "click LoginForm/m_RegisterOrLoginButton");
            Assert.Equal("the verify code is wrong", Text("LoginForm/m_TipsText"));
            // The real code from the log now replaces the wrong one; the slider is set again
            // before the second try.
            Step("type LoginForm/m_VerificationCodeInputField " + Code("login", "13900000001"), GetVerifyCodeStatusWhenRegisterOrLoginResponse.EventId);
            Do("set LoginForm/m_ManualVerificationSlider 1");
            Step("click LoginForm/m_RegisterOrLoginButton", VerifyCodeLoginResponse.EventId);
            InMenu();
            Assert.Equal("User0001", Text("MenuForm/m_NickNameText"));
            // the login session goes with every later request (the menu sets it again once the login screen closed)
            Assert.True(Until(() => GameMain.GameEntry.Http.HeaderDict.TryGetValue("sendsessid", out string s) && s == GameMain.GameEntry.Setting.GetString("LoginSessid")));
            Logout();
        }

        [Fact]
        public void PasswordLoginRefusesWrongPasswordAndEmptyAccount()
        {
            Account("13900000002", "secret77");
            // The log's length so far; the check below reads only what was logged after this
            // point.
            int sent = m_App.WebApi.Output.Length;
            Do("click LoginForm/m_PasswordGroupButton", "type LoginForm/m_AccountInputField", "type LoginForm/m_PasswordInputField secret77",
                "set LoginForm/m_AgreeToggle true", "set LoginForm/m_ManualVerificationSlider 1", "click LoginForm/m_RegisterOrLoginButton");
            Assert.Equal("The phone number or email is not valid. Please check and try again.", Text("LoginForm/m_TipsText"));
            Assert.DoesNotContain("/sign/game/login", m_App.WebApi.Output.Substring(sent));
            PasswordLogin("13900000002", "wrongpass");
            Assert.Equal("wrong password", Text("LoginForm/m_TipsText"));
            PasswordLogin("13900000002", "secret77");
            InMenu();
            Logout();
        }

        [Fact]
        public void VisitorLogin()
        {
            Do("click LoginForm/m_VisitorLoginButton");
            InMenu();
            // The menu shows "Guest" for a visitor, and the user button opens a dialog instead of
            // the settings panel; confirming it returns to the login screen.
            Assert.Equal("Guest", Text("MenuForm/m_NickNameText"));
            Do("click MenuForm/m_UserButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.DialogForm)));
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
        }

        [Fact]
        public void ResetForgottenPasswordThenLogInWithIt()
        {
            Account("13900000004", "oldpass1");
            // Forgotten-password path: a reset code, then the new password typed twice.
            Do("click LoginForm/m_ResetPasswordButton", "type LoginPasswordForm/m_PhoneNumberInputField 13900000004");
            Step("click LoginPasswordForm/m_SendVerificationCodeButton", GetVerifyCodeWhenResetPasswordResponse.EventId);
            Step("type LoginPasswordForm/m_VerificationCodeInputField " + Code("reset", "13900000004"), GetVerifyCodeStatusWhenResetPasswordResponse.EventId);
            Do("click LoginPasswordForm/m_NextButton", "type LoginPasswordForm/m_NewPasswordInputField newpass4", "type LoginPasswordForm/m_VerifyPasswordInputField newpass4");
            Step("click LoginPasswordForm/m_ConfirmButton", ResetPasswordResponse.EventId);
            Assert.True(Until(() => !GameMain.GameEntry.UI.HasUIForm(UIFormId.ResetPasswordPanel)));
            // After the reset, the old password "oldpass1" must be refused and "newpass4"
            // accepted.
            PasswordLogin("13900000004", "oldpass1");
            Assert.Equal("wrong password", Text("LoginForm/m_TipsText"));
            PasswordLogin("13900000004", "newpass4");
            InMenu();
            Logout();
        }

        [Fact]
        public void DeletedAccountCannotLogIn()
        {
            Account("13900000005", "pass5555");
            // Deletes the account through the logoff panel: account status, code, code check,
            // confirm; each step waits for its own response event.
            Do("click LoginForm/m_LogoffButton");
            Step("type LoginForm/m_LogoffPanel/m_AccountInputField 13900000005", GetAccountStatusWhenLogoffResponse.EventId);
            Step("click LoginForm/m_LogoffPanel/m_SendVerificationCodeButton", GetVerifyCodeWhenLogoffResponse.EventId);
            Step("type LoginForm/m_LogoffPanel/m_VerificationCodeInputField " + Code("logoff", "13900000005"), GetVerifyCodeStatusWhenLogoffResponse.EventId);
            Step("click LoginForm/m_LogoffPanel/m_ConfirmButton", LogoffResponse.EventId);
            Do("click LoginForm/m_LogoffPanel/m_CloseButton");
            PasswordLogin("13900000005", "pass5555");
            // The deleted phone then gets the not-registered tip at login.
            Assert.Equal("this account is not registered", Text("LoginForm/m_TipsText"));
        }

        [Fact]
        public void EditedProfileIsOnTheServer()
        {
            Account("13900000006", "pass6666");
            // Nickname, sex and avatar are changed on the user info screen and confirmed.
            EnterMenu("13900000006", "pass6666");
            Do("click MenuForm/m_UserButton");
            Step("click MenuForm/m_UserSettingsPanel/m_UserInfoButton", GetOssRelatedInfoResponse.EventId);
            Do("type UserInfoForm/m_NicknameInputField Pilot_Six", "click UserInfoForm/m_ModifyUserSexButton", "set UserInfoForm/m_ModifyUserSexPanel/m_FemaleToggle true",
                "click UserInfoForm/m_CloseModifyUserSexPanelButton", "click UserInfoForm/m_ModifyUserIconButton", "set UserInfoForm/m_UserIconToggleGroup/Avatar02 true",
                "click UserInfoForm/m_ConfirmModifyUserIconButton", "click UserInfoForm/m_ConfirmButton");
            Assert.True(Until(() => !GameMain.GameEntry.UI.HasUIForm(UIFormId.UserInfoForm)));
            Logout();
            // A fresh login reads the details back from the server, so the asserts below show what
            // was stored. The female toggle is expected as sex 2.
            EnterMenu("13900000006", "pass6666");
            UserDetailInfo info = GameMain.GameEntry.ExternalData.UserDetailInfo;
            Assert.Equal(("Pilot_Six", 2), (info.nname, info.sex));
            Assert.EndsWith("/Avatar02.png", info.photoFullName);
            Logout();
        }

        [Fact]
        public void SecondLoginOfTheSameAccountIsNoticedThenLogout()
        {
            Account("13900000007", "pass7777");
            EnterMenu("13900000007", "pass7777");
            Assert.False(GameMain.GameEntry.Http.LoginInvalid);
            // A second login of the same account from outside the app, with no sessid; the app has
            // to notice it on its own within 20 seconds through LoginInvalid.
            Post("/sign/game/login", null, ("phone", "13900000007"), ("password", "pass7777"));
            Assert.True(Until(() => GameMain.GameEntry.Http.LoginInvalid, 20));
            Logout();
            // After logging out, the stored login session reads "NullValue".
            Assert.Equal("NullValue", GameMain.GameEntry.Setting.GetString("LoginSessid"));
        }

        [Fact]
        public void NoticeListAndDetail()
        {
            Account("13900000008", "pass8888");
            EnterMenu("13900000008", "pass8888");
            Do("click MenuForm/m_UserButton");
            Step("click MenuForm/m_UserSettingsPanel/m_MessageButton", GetNoticeListResponse.EventId);
            Assert.Equal("Welcome", Text("m_NoticeButton/m_TitleText"));
            Step("click m_NoticeButton", GetNoticeDetailResponse.EventId);
            Assert.StartsWith("Welcome\n", Text("MessageForm/m_DetailTitleText"));
            Assert.StartsWith("Thank you for registering.", Text("MessageForm/m_DetailContentText"));
            Do("click MessageForm/m_ReturnButton");
            Assert.True(Until(() => !GameMain.GameEntry.UI.HasUIForm(UIFormId.MessageForm)));
            Logout();
        }

        // the rules the jobs rest on

        [Fact]
        public void EveryRequestPacketComesBackAsItsResponseEvent()
        {
            // A real account with the phone used below as every string argument.
            Account("13900000042", "pass4242");
            // Each concrete packet type with a WebAttribute, keyed by its Id; ToDictionary throws
            // if two packets share one Id.
            var web = typeof(HttpComponent).Assembly.GetTypes().Where(t => !t.IsAbstract && t.GetCustomAttributes(typeof(WebAttribute), false).Length > 0)
                .ToDictionary(t => ((WebAttribute)t.GetCustomAttributes(typeof(WebAttribute), false)[0]).Id, t => t);
            var waiting = new HashSet<int>();
            EventHandler<GameEventArgs> handler = (s, e) => waiting.Remove(e.Id);
            // Request packets with Ids below 20000. Each is paired with the type at Id + 1, whose
            // static EventId is awaited: a request with Id 10005 expects the response type with Id
            // 10006.
            var requests = web.Where(p => p.Value.IsSubclassOf(typeof(WebRequestPacketBase)) && p.Key < 20000).ToList();
            Assert.True(requests.Count > 30);
            foreach (var request in requests)
            {
                var create = request.Value.GetMethod("Create");
                // Arguments for Create: strings get the phone, DateTime gets now, object gets
                // null, and any other type gets 1 converted to it (true for bool).
                object[] args = create.GetParameters().Select(a => a.ParameterType == typeof(string) ? "13900000042"
                    : a.ParameterType == typeof(DateTime) ? DateTime.Now : a.ParameterType == typeof(object) ? null : Convert.ChangeType(1, a.ParameterType)).ToArray();
                int eventId = (int)web[request.Key + 1].GetField("EventId").GetValue(null);
                waiting.Add(eventId);
                GameMain.GameEntry.Event.Subscribe(eventId, handler);
                // AddWebRequest is generic over the packet type, which here is known only at run
                // time, so it is made and called through reflection.
                typeof(HttpComponent).GetMethod("AddWebRequest").MakeGenericMethod(request.Value).Invoke(GameMain.GameEntry.Http, new[] { create.Invoke(null, args) });
                // The handler removes the Id when its event fires; on a timeout the failure
                // message names the request type.
                Assert.True(Until(() => !waiting.Contains(eventId)), request.Value.Name);
                GameMain.GameEntry.Event.Unsubscribe(eventId, handler);
            }
        }

        [Fact]
        public void ResponseFiresItsEventWithUserDataAndSessidHeader()
        {
            Account("13900000009", "pass9999");
            (int, object, string)? got = null; // read in the handler: the packet goes back to its pool after the event
            EventHandler<GameEventArgs> handler = (s, e) => { var r = (GetVerifyCodeWhenResetPasswordResponse)e; got = (r.status, r.UserData, r.sessid); };
            GameMain.GameEntry.Event.Subscribe(GetVerifyCodeWhenResetPasswordResponse.EventId, handler);
            var request = GetVerifyCodeWhenResetPasswordRequest.Create("13900000009");
            request.UserData = this;
            GameMain.GameEntry.Http.AddWebRequest(request);
            Assert.True(Until(() => got != null));
            GameMain.GameEntry.Event.Unsubscribe(GetVerifyCodeWhenResetPasswordResponse.EventId, handler);
            // Status 1 and the same UserData object prove the response event carries the request's
            // UserData.
            Assert.Equal((1, this), (got.Value.Item1, got.Value.Item2));
            Assert.Matches("^[0-9a-f]{32}$", got.Value.Item3);
            // GetHeader gives null for a missing header. After reading "abc", the test expects
            // WebUtility.Sessid to hold that value too.
            Assert.Null(WebUtility.GetHeader(new Dictionary<string, string>(), "sessid"));
            Assert.Equal("abc", WebUtility.GetHeader(new Dictionary<string, string> { ["sessid"] = "abc" }, "sessid"));
            Assert.Equal("abc", WebUtility.Sessid);
        }

        [Theory]
        [InlineData("13800000000", true)]
        [InlineData("+4915112345678", true)]
        [InlineData("pilot@example.com", true)]
        [InlineData(null, false)]
        [InlineData("", false)]
        [InlineData("12345", false)]
        [InlineData("pilot@", false)]
        public void AccountInputCheck(string account, bool valid)
        {
            // Valid if either check passes: 11-digit numbers, "+" international numbers and full
            // e-mails pass, while null, "", a 5-digit number and "pilot@" fail both.
            Assert.Equal(valid, RegexUtility.ValidPhoneNumber(account) || RegexUtility.ValidEmail(account));
        }
    }
}

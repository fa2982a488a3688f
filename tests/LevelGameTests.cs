/*
 * Integration tests that drive the running app through its screens with typed commands, reading
 * verify codes and request results from the web API process's output. The constructor waits for
 * the login screen, and Dispose walks back from level to selection to menu to login, so the shared
 * app is left where the next test expects it. Login, OpenChapter, BackToMenu and Logout are the
 * navigation steps, each waiting on forms, procedures or response events. Send talks to the web
 * API directly, and Page plays the level's web page over the app's WebSocket. A few tests call
 * ChapterInfoComponent, ProcedureLevel and the block components directly.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GameMain;
using LevelProgramming;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>The level game: chapters and levels with progress on the web API stand-in, and a level played from the page; each starts and ends on the login screen.</summary>
    [Collection("app")]
    public class LevelGameTests : IDisposable
    {
        private readonly RunningApp m_App;
        /// <summary>
        /// One client is reused for every direct request to the web API.
        /// </summary>
        private static readonly HttpClient s_Http = new HttpClient();

        public LevelGameTests(RunningApp app)
        {
            m_App = app;
            // On timeout, the failure message names the current procedure and lists the asset
            // names of all loaded forms.
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin),
                GameMain.GameEntry.Procedure.CurrentProcedure + ": " + string.Join(", ", GameMain.GameEntry.UI.GetAllLoadedUIForms().Select(f => f.UIFormAssetName)));
        }

        // a slow machine's pace: each wait ends as soon as it holds
        private static bool Until(Func<bool> done, double seconds = 60) => AppDriver.Until(done, seconds);

        private static void Do(params string[] lines) => Typed(lines);

        /// <summary>
        /// Sends one command line and waits up to 60 s for the response event with the given id.
        /// </summary>
        private static void Step(string line, int responseEventId) => AppDriver.Step(line, responseEventId, 60);

        /// <summary>
        /// Reads the name of the override sprite on the Image at the path; tests compare it with
        /// sprite names such as m_SuccessSprite.
        /// </summary>
        private static string Sprite(string path) => Start.Commands.Find(path).GetComponent<Image>().overrideSprite.name;

        // logged in with a verify code (registering the phone the first time), in the menu once the chapters have synced
        private void Login(string phone)
        {
            // The lambdas capture these locals, so they count every matching event until the
            // handlers are unsubscribed below.
            int synced = 0, details = 0;
            EventHandler<GameFramework.Event.GameEventArgs> handler = (s, e) => synced++;
            EventHandler<GameFramework.Event.GameEventArgs> detail = (s, e) => details++;
            GameMain.GameEntry.Event.Subscribe(GetChapterInfosResponse.EventId, handler);
            GameMain.GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, detail);
            Do("click LoginForm/m_VerifyGroupButton", "type LoginForm/m_AccountInputField " + phone);
            Step("click LoginForm/m_SendVerificationCodeButton", GetVerifyCodeWhenRegisterOrLoginResponse.EventId);
            // Takes the last code logged for this phone, because the output keeps the codes from
            // every earlier login with the same number.
            Step("type LoginForm/m_VerificationCodeInputField " + Codes(phone).Last().Groups[1].Value, GetVerifyCodeStatusWhenRegisterOrLoginResponse.EventId);
            Do("set LoginForm/m_AgreeToggle true", "set LoginForm/m_ManualVerificationSlider 1", "click LoginForm/m_RegisterOrLoginButton");
            // in the menu once the chapters and the user's details (the login's and the menu's answers) have synced
            Assert.True(Until(() => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu && synced > 0 && details == 2));
            // Removing the handlers keeps later logins from adding more counters that go on
            // counting the same events.
            GameMain.GameEntry.Event.Unsubscribe(GetChapterInfosResponse.EventId, handler);
            GameMain.GameEntry.Event.Unsubscribe(GetUserDetailInfoResponse.EventId, detail);
        }

        // a test that failed half-way leaves the level's screens: back to the menu, then to the login screen
        public void Dispose()
        {
            // Each check re-reads the current procedure, so a test that stopped in the menu or in
            // selection skips the earlier steps.
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLevel level)
            {
                // once the screens closing on the way in are gone, as the level screen's return does
                RunSeconds(1f);
                // The wait below expects the chapter map form, which BackToMenu's first click on
                // SelectForm needs.
                GameMain.GameEntry.Setting.SetBool("DirectlyOpenSelectForm", true);
                level.GotoSelection();
                Until(() => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureSelection && GameMain.GameEntry.UI.HasUIForm(UIFormId.ChapterMapForm));
            }
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureSelection) BackToMenu();
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu) Logout();
        }

        /// <summary>
        /// Group 1 is the digits of each "verify code for &lt;phone&gt;: N (login)" line. Matches
        /// come in output order, so Last() is the newest code.
        /// </summary>
        private System.Collections.Generic.IList<Match> Codes(string phone) =>
            Regex.Matches(m_App.WebApi.Output, $@"verify code for {phone}: (\d+) \(login\)").ToList();

        private static void Logout()
        {
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            // The settings panel is opened only when it is not already active, so the logout
            // button can be reached either way.
            if (!Start.Commands.Find("MenuForm/m_UserSettingsPanel").activeSelf) Do("click MenuForm/m_UserButton");
            Do("click MenuForm/m_UserSettingsPanel/m_LogoutButton");
            // Also waits for the menu form to close, so the next test does not find both forms
            // loaded.
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
        }

        private static void OpenChapter(int chapterItem)
        {
            Do("click MenuForm/m_LevelButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.ChapterForm)));
            // D2 pads the index, so chapter 2 becomes "ChapterItem02".
            Do($"click ChapterForm/m_ChapterItemParent/ChapterItem{chapterItem:D2}/m_ChapterButton");
        }

        // back to the menu once it has synced the user's details (an answer arriving after a logout would log in again)
        private static void BackToMenu()
        {
            Do("click SelectForm/m_ReturnButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.ChapterForm)));
            // Exactly one detail answer is expected on the way back; waiting for it means no
            // answer is left in flight when Logout follows.
            int details = 0;
            EventHandler<GameFramework.Event.GameEventArgs> detail = (s, e) => details++;
            GameMain.GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, detail);
            Do("click ChapterForm/m_ReturnButton");
            Assert.True(Until(() => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && details == 1));
            GameMain.GameEntry.Event.Unsubscribe(GetUserDetailInfoResponse.EventId, detail);
        }

        [Fact]
        public void ChaptersShowStarsAndLocksAndAChapterShowsItsLevels()
        {
            Login("13900001401");
            OpenChapter(2);
            // A new phone has no stars, so chapter 1 shows 0 of its 9.
            Assert.Equal("0/9", Text("ChapterForm/m_ChapterItemParent/ChapterItem01/m_ChapterStarNumber"));
            Assert.Equal("Locked", Text("ChapterForm/m_ChapterItemParent/ChapterItem02/m_LockedText"));
            // OpenChapter(2) clicked the locked second chapter, which opens the tips form instead
            // of the chapter.
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LevelTipsForm)));
            // Seven matches GetUnlockChapterNeedStarNumber(2) for a user with no stars in chapter
            // 1.
            Assert.Equal("Earn 7 more stars in the chapters before to unlock this chapter.", Text("LevelTipsForm/m_SecondaryPanel/m_WordPanel/m_WordText"));
            Do("click LevelTipsForm/m_SecondaryPanel/m_UnderstoodButton", "click ChapterForm/m_ChapterItemParent/ChapterItem01/m_ChapterButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.ChapterMapForm)));
            // Items LevelItem00 to LevelItem02 show the level numbers 1 to 3.
            Assert.Equal(new[] { "1", "2", "3" }, Enumerable.Range(0, 3).Select(i => Text($"SelectForm/m_LevelItemParent/LevelItem{i:D2}/m_LevelIdText")));
            Assert.Equal("0/9", Text("SelectForm/m_ChapterStarNumberText"));
            BackToMenu();
            Logout();
        }

        [Fact]
        public void LevelPlayedFromThePageSettlesStarsPostsThemAndShowsThemInTheList()
        {
            Login("13900001402");
            OpenChapter(1);
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.ChapterMapForm)));
            Do("click SelectForm/m_LevelItemParent/LevelItem00/m_LevelButton");
            // Also waits for a BlockManager in the scene, so the level's blocks exist before the
            // page starts sending.
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LevelForm) && UnityEngine.Object.FindObjectOfType<BlockManager>() != null));
            using (var page = new Page())
            {
                // These FuncType codes are sent as the page would send them; the wait below treats
                // reply 1004, together with the briefing form being closed, as the level being
                // ready to play.
                page.Send(5011006);
                page.Send(5011008);
                Assert.True(Until(() => page.Got(1004) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.MissionBriefingForm)));
                // The extra field follows FuncType inside the same JSON object, and the level form
                // then shows 3 as both the current and the best count.
                page.Send(5011005, ",\"BlocksNumber\":3");
                Assert.True(Until(() => Text("LevelForm/m_BlocksNumberText") == "Blocks: 3 (best: 3)"));
                Do("click LevelForm/m_RunningButton");
                Assert.True(Until(() => page.Got(1001)));
                page.Send(5010001);
                Assert.True(Until(() => page.Got(5010001)));
                page.Send(5010004, ",\"Direction\":\"Forward\",\"Distance\":2");
                Assert.True(Until(() => page.Got(5010004)));
                // Flying forward two cells picks up the level's only diamond, so the counter reads
                // 1/1.
                Assert.Equal("1/1", Text("LevelForm/m_VerticalLayoutGroup/Diamond/m_DiamondNumberText"));
                page.Send(5010002);
                Assert.True(Until(() => page.Got(1002) && GameMain.GameEntry.UI.HasUIForm(UIFormId.SettlementForm)));
            }
            // 3 is what GetStarsNumber(true, 2) gives: one star for finishing plus two bonus
            // stars.
            Assert.Equal(3, GameMain.GameEntry.Setting.GetInt("Settlement"));
            Assert.Equal("m_SuccessSprite", Sprite("SettlementForm/m_Background"));
            // The app's pass result is posted to the server, which logs it with status 1.
            Assert.True(Until(() => Regex.IsMatch(m_App.WebApi.Output, @"POST /api/game/pass sendsessid=\w+ -> status 1")));
            Do("click SettlementForm/m_ReturnButton");
            // Also waits until the star text exists, because the chapter map form can report as
            // loaded before the select form's objects are found.
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.ChapterMapForm) && Start.Commands.Find("SelectForm/m_ChapterStarNumberText") != null));
            Assert.Equal("m_FullStarSprite", Sprite("SelectForm/m_LevelItemParent/LevelItem00/m_StarsImage"));
            // The level's 3 stars now count in the chapter's 9.
            Assert.Equal("3/9", Text("SelectForm/m_ChapterStarNumberText"));
            BackToMenu();
            Logout();
        }

        [Fact]
        public void StarsAreOneForTheEndAndOneEachForFewestBlocksAndAllItems()
        {
            // One star for reaching the end plus the bonus count (0 to 2), and no stars at all
            // without the end, whatever the bonus.
            Assert.Equal(3, ProcedureLevel.GetStarsNumber(true, 2));
            Assert.Equal(1, ProcedureLevel.GetStarsNumber(true, 0));
            Assert.Equal(0, ProcedureLevel.GetStarsNumber(false, 2));
        }

        [Fact]
        public void StoneStopsTheDroneAndADiamondIsCollectedWhenTheDroneFliesIntoIt()
        {
            // The drone starts one unit behind the diamond; both have trigger colliders, so
            // collection needs their boxes to overlap.
            var drone = new GameObject("Drone");
            drone.AddComponent<BoxCollider>().isTrigger = true;
            drone.transform.position = new Vector3(0f, 0.2f, -1f);
            var stone = new GameObject("Stone").AddComponent<StoneBlock>();
            var diamond = new GameObject("Diamond");
            diamond.transform.position = new Vector3(0f, 0.2f, 0f);
            diamond.AddComponent<BoxCollider>().isTrigger = true;
            DiamondBlock diamondBlock = diamond.AddComponent<DiamondBlock>();
            stone.Initialize(drone.transform);
            diamondBlock.Initialize(drone.transform);
            bool keepMoving = true;
            // A stone clears keepMoving, while a diamond leaves it as it was, so the drone flies
            // on into it.
            stone.UpdateInteractionPerformance(DroneProgramming.Direction.Forward, ref keepMoving);
            Assert.False(keepMoving);
            diamondBlock.UpdateInteractionPerformance(DroneProgramming.Direction.Forward, ref keepMoving);
            Assert.True(keepMoving);

            int diamonds = 0;
            EventHandler<GameFramework.Event.GameEventArgs> collected = (s, e) => diamonds += ((UpdateCollectItemsEventArgs)e).DiamondNumber;
            GameMain.GameEntry.Event.Subscribe(UpdateCollectItemsEventArgs.EventId, collected);
            // Runs 0.2 s while the drone is still a unit away, to show that nothing is collected
            // without contact.
            Until(() => false, 0.2);
            Assert.Equal(0, diamonds);
            // At z 0.1 the drone's box overlaps the diamond's, so the trigger fires, the diamond
            // reports one item and deactivates itself.
            drone.transform.position = new Vector3(0f, 0.2f, 0.1f);
            Assert.True(Until(() => diamonds == 1 && !diamond.activeSelf));
            GameMain.GameEntry.Event.Unsubscribe(UpdateCollectItemsEventArgs.EventId, collected);
            foreach (GameObject go in new[] { drone, stone.gameObject, diamond }) UnityEngine.Object.Destroy(go);
        }

        [Fact]
        public void ChapterUnlocksAtEightyPercentOfTheStarsBeforeAndKeepsTheBestStars()
        {
            ChapterInfoComponent chapters = GameMain.GameEntry.ChapterInfo;
            // The current user id is saved here and restored at the end, so other tests keep their
            // own progress.
            string userId = GameMain.GameEntry.Setting.GetString("UserId", "NullValue");
            // A separate user keeps this test's progress in its own folder under the persistent
            // data path, which is deleted at the end.
            GameMain.GameEntry.Setting.SetString("UserId", "LevelRules");
            chapters.InitChapterInfo();
            Assert.Equal(LevelProgramming.ChapterState.Locked, chapters.GetChapterState(2));
            Assert.Equal(7, chapters.GetUnlockChapterNeedStarNumber(2));
            chapters.UpdateChapterInfos(1, 1001, 3, "");
            chapters.UpdateChapterInfos(1, 1002, 3, "");
            chapters.UpdateChapterInfos(1, 1002, 1, "");
            // The second result for 1002 (1 star) does not replace the earlier 3, so the chapter
            // has 3 + 3 = 6 stars and chapter 2 needs 7 − 6 = 1 more.
            Assert.Equal(6, chapters.GetChapterStarNumber(1));
            Assert.Equal(1, chapters.GetUnlockChapterNeedStarNumber(2));
            chapters.UpdateChapterInfos(1, 1003, 1, "");
            // One star on 1003 brings the chapter to 7, the unlock threshold for chapter 2.
            Assert.Equal(0, chapters.GetUnlockChapterNeedStarNumber(2));
            chapters.UpdateChapterInfos(1, 1003, 0, "");
            Assert.True(chapters.GetLevelStar(1, 1002, out LevelInfo level) && level.Success && level.LevelStarNumber == 3);
            // The later 0-star result leaves 1003 at its best of 1 star, while its Success flag
            // reads false.
            Assert.True(chapters.GetLevelStar(1, 1003, out level) && !level.Success && level.LevelStarNumber == 1);
            // The folder is deleted, then the saved user is restored and reloaded, so the app's
            // chapter state matches that user again.
            Directory.Delete(Path.Combine(Application.persistentDataPath, "LevelRules"), true);
            GameMain.GameEntry.Setting.SetString("UserId", userId);
            chapters.InitChapterInfo();
        }

        [Fact]
        public void ProgressFromTheServerReplacesOlderLocalProgressAndNewerLocalProgressIsSent()
        {
            // the server holds 2 stars on 1-2 (passed on another device): logging in here takes them
            const string phone = "13900001403";
            Login(phone);
            string uid = GameMain.GameEntry.Setting.GetString("UserId");
            Logout();
            // The phone's sign-in page returns a sessid header and logs a second code; the wait
            // needs at least two codes because Login already logged one.
            string sessid = Send(HttpMethod.Get, "/sign/game?phone=" + phone, null);
            Assert.True(Until(() => Codes(phone).Count >= 2));
            sessid = Send(HttpMethod.Post, "/sign/game/reg", sessid, ("account", phone), ("code", Codes(phone).Last().Groups[1].Value));
            // Stores 2 stars on level 1002 on the server directly, as a result from another device
            // would arrive.
            Send(HttpMethod.Post, "/api/game/pass", sessid, ("registrantId", uid), ("chapterId", "1"), ("chapterStarNumber", "2"), ("levelId", "1002"),
                ("levelStarNumber", "2"), ("blockJsonData", ""), ("success", "1"));
            Login(phone);
            Assert.True(GameMain.GameEntry.ChapterInfo.GetLevelStar(1, 1002, out LevelInfo level) && level.LevelStarNumber == 2 && level.Success);
            // a better result kept here only goes to the server at the next sync
            GameMain.GameEntry.ChapterInfo.UpdateChapterInfos(1, 1001, 3, "{}");
            Logout();
            // Counts the pass posts so far; the next login's sync has to add at least one.
            int posts = Posts();
            Login(phone);
            Assert.True(Until(() => Posts() > posts));
            // The app's own session from this login authorizes the request that reads back the
            // server's levels.
            sessid = GameMain.GameEntry.Setting.GetString("LoginSessid");
            string body = null;
            Send(HttpMethod.Post, "/api/game/passLevels", sessid, out body, ("registrantId", uid));
            // The server now holds 3 stars on 1001, the result kept locally while logged out.
            Assert.Matches("\"levelId\":1001,\"levelAssetName\":\"Level1001\",\"levelStarNumber\":3,", body);
            Logout();
        }

        private int Posts() => Regex.Matches(m_App.WebApi.Output, @"POST /api/game/pass sendsessid=\w+ -> status 1").Count;

        private string Send(HttpMethod method, string path, string sessid, params (string, string)[] form) => Send(method, path, sessid, out _, form);

        /// <summary>
        /// Asserts a status of 1 in the JSON body and returns the response's sessid header;
        /// GetValues throws when that header is missing.
        /// </summary>
        private string Send(HttpMethod method, string path, string sessid, out string body, params (string, string)[] form)
        {
            var request = new HttpRequestMessage(method, m_App.WebApiUrl + path);
            // A request with no form fields is sent with no content.
            if (form.Length > 0) request.Content = new FormUrlEncodedContent(form.Select(x => new System.Collections.Generic.KeyValuePair<string, string>(x.Item1, x.Item2)));
            if (sessid != null) request.Headers.Add("sendsessid", sessid);
            HttpResponseMessage response = s_Http.Send(request);
            body = response.Content.ReadAsStringAsync().Result;
            Assert.Contains("\"status\":1", body);
            return response.Headers.GetValues("sessid").First();
        }

        /// <summary>The level page's side of the app's WebSocket: sends ClassType 501 messages, keeps the FuncTypes sent back.</summary>
        private sealed class Page : IDisposable
        {
            private readonly ClientWebSocket m_Socket = new ClientWebSocket();
            private readonly ConcurrentBag<int> m_Got = new ConcurrentBag<int>();

            public Page()
            {
                // Connects to the app's WebSocket server at the fixed port and the CallUnity path.
                m_Socket.ConnectAsync(new Uri("ws://127.0.0.1:4649/CallUnity"), CancellationToken.None).Wait();
                // the app's server opens the session before the page's first message: websocket-sharp hands a message that
                // arrives while it opens one to Delegate.BeginInvoke, which .NET does not support, and drops the session
                RunSeconds(1f);
                // A background reader records the FuncType of every message the app sends, so
                // waits on the test thread can poll Got. Any exception, including the one raised
                // when Dispose aborts the socket, ends the loop quietly.
                new Thread(() =>
                {
                    // Each receive reads up to 64 KiB, and the FuncType is taken from that chunk
                    // alone.
                    var buffer = new byte[1 << 16];
                    try
                    {
                        while (m_Socket.State == WebSocketState.Open)
                        {
                            WebSocketReceiveResult r = m_Socket.ReceiveAsync(buffer, CancellationToken.None).Result;
                            Match m = Regex.Match(Encoding.UTF8.GetString(buffer, 0, r.Count), "\"FuncType\":(\\d+)");
                            if (m.Success) m_Got.Add(int.Parse(m.Groups[1].Value));
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Reports whether this code has arrived at any time since connecting; the concurrent
            /// bag lets the test thread read while the reader thread adds.
            /// </summary>
            public bool Got(int funcType) => m_Got.Contains(funcType);

            /// <summary>
            /// fields must begin with a comma; for example, Send(5011005, ",\"BlocksNumber\":3")
            /// sends {"ClassType":501,"FuncType":5011005,"BlocksNumber":3}.
            /// </summary>
            public void Send(int funcType, string fields = "") =>
                m_Socket.SendAsync(Encoding.UTF8.GetBytes($"{{\"ClassType\":501,\"FuncType\":{funcType}{fields}}}"), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

            /// <summary>
            /// Aborting closes the socket at once, which ends the reader thread's loop.
            /// </summary>
            public void Dispose() => m_Socket.Abort();
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using com.zalbevia.f09.ar;
using GameFramework.Event;
using GameMain;
using UnityEngine;
using UnityGameFramework.Runtime;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>One activated drone stand-in for the AR tests, on 127.0.0.16.</summary>
    public sealed class ARDrone : ActivatedDrone
    {
        public const string Ip = "127.0.0.16";

        public ARDrone() : base(16, "ar")
        {
        }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, never in parallel, so these tests
    /// can share the one running app and its screens.
    /// </summary>
    [Collection("app")]
    public class ARTests : IClassFixture<ARDrone>
    {
        private static readonly HttpClient s_Http = new HttpClient();
        private readonly RunningApp m_App;
        private readonly ARDrone m_Drone;
        // the AR scene's marker design (light cells 1), as a card held upside down in the drone's view: the app turns
        // the camera's picture round before it looks for it
        private const string MarkerCells = "1000111100010111001001101";

        public ARTests(RunningApp app, ARDrone drone)
        {
            m_App = app;
            m_Drone = drone;
            // a test that failed half-way leaves its screens: back to the menu, then to the login screen
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureDrivingAR driving)
            {
                driving.GotoMenu();
                Until(() => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu);
            }
            CloseForms();
            if (GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)) Logout();
            else if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu menu) menu.OnLogoutButtonClickEvent();
            // Every test starts from the same point: the login screen open and the login procedure
            // current.
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin));
        }

        /// <summary>
        /// The default is 10 seconds. Calls of the form Until(() =&gt; false, s) never succeed, so
        /// they are plain waits of s seconds.
        /// </summary>
        private static bool Until(Func<bool> done, double seconds = 10) => AppDriver.Until(done, seconds, 2);

        // the screen shown five frames on
        private static string Show(string path) => Run("show " + path);

        private static void OpenARMode()
        {
            Run("click MenuForm/m_ARButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.ARGameForm)));
        }

        // the visitor's menu links the drone; the balloon game's easy level enters AR, whose scene the start builds
        [Fact]
        public void BalloonGameFindsTheMarkerInTheDronesFrameAndScoresTheBalloonsItsShotsHit()
        {
            Assert.True(Until(() => GameMain.GameEntry.DroneMgr.NetDeviceDict.ContainsKey(ARDrone.Ip)));
            // The web API log is shared with earlier tests, so only requests after this count are
            // compared at the end.
            int ranks = Regex.Matches(m_App.WebApi.Output, "getScoreRank").Count;
            Run("click LoginForm/m_VisitorLoginButton");
            Assert.True(Until(() => GameMain.GameEntry.DroneMgr.LinkedPlane != null && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            OpenARMode();
            Run("click ARModeForm/m_BalloonButton");
            Run("click ARModeForm/m_DifficultyPanel/m_EasyModeButton");
            Assert.True(Until(() => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureDrivingAR && Show("ARBalloonForm").Contains("AR marker not found")));
            // the main screen the mode screen opens for a linked drone does not stay over the AR screens
            Assert.True(Until(() => !GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            Assert.NotNull(GameObject.Find("ARCamera"));
            // the drone's live video, decoded by the app: no marker in view, nothing found; the marker card in view: found
            m_Drone.Drone.Type("marker none");
            // Wait for the first decoded video frame. Otherwise a false CodeHide below could only
            // mean that no picture has arrived yet.
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<com.zalbevia.f09.videocode.VideoPlayer>()?.Texture2D != null));
            Until(() => false, 1);
            Assert.False(UnityEngine.Object.FindObjectOfType<ARModule>().CodeHide);
            m_Drone.Drone.Type($"marker 320 52 64 {MarkerCells}");
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<ARModule>().CodeHide && !Show("ARBalloonForm").Contains("AR marker not found")));

            // The take-off button is pressed and held for 1.4 s, not clicked.
            Run("down ARForm/m_TakeOffButton");
            Until(() => false, 1.4);
            Run("up ARForm/m_TakeOffButton");
            Assert.True(Until(() => Show("ARForm/m_FlyText").Contains("Hovering")));
            Run("click ARBalloonForm/ARBalloonTips/TipsBg/button_start");
            Assert.True(Until(() => Show("ARBalloonForm/ARRun").Contains("txt_time_countdown"), 6));

            // the camera aimed at each spawn column in turn (the marker to the left, centre, right of its picture), a shot each
            int[] columns = { 435, 320, 205 };
            // Each attempt aims at the next column in turn. Attempts 0, 1, 2, 3 use 435, 320, 205,
            // 435, and this repeats until a shot scores or 25 s pass.
            int shot = 0;
            Assert.True(Until(() =>
            {
                m_Drone.Drone.Type($"marker {columns[shot++ % 3]} 52 64 {MarkerCells}");
                Until(() => false, 0.15);
                Run("click ARForm/m_RightFireButton");
                Until(() => false, 0.4);
                // A leading digit of 1 to 9 means some score; a score of 0 does not match.
                return Regex.IsMatch(Show("ARBalloonForm/ARRun"), @"txt_total_score: [1-9]");
            }, 25));

            // landed, leaving the game asks first; confirmed, the app is back in the menu and the AR scene is gone
            Run("click ARForm/m_TakeOffButton");
            Run("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(Until(() => Show("ARForm/m_FlyText").Contains("Standby")));
            Run("click ARForm/m_ReturnButton");
            Run("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(Until(() => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            Assert.True(Until(() => GameObject.Find("ARCamera") == null));
            // a visitor asks the web API for no ranking
            Assert.Equal(ranks, Regex.Matches(m_App.WebApi.Output, "getScoreRank").Count);
        }

        /// <summary>
        /// The cases sit on each side of the band edges. For example, 5 gives 1 and 6 gives 2,
        /// while 93 gives 7 and 94 gives 8. Every value up to 99 stays at 8.
        /// </summary>
        [Theory]
        [InlineData(0, 1)]
        [InlineData(5, 1)]
        [InlineData(6, 2)]
        [InlineData(31, 3)]
        [InlineData(49, 4)]
        [InlineData(67, 5)]
        [InlineData(82, 6)]
        [InlineData(93, 7)]
        [InlineData(94, 8)]
        [InlineData(99, 8)]
        public void BalloonScoreFollowsItsRandomNumbersBands(int random, int score)
        {
            Assert.Equal(score, Balloon.RandomScore(random));
        }

        // a prop the race track brings onto the drone ("...Target") fires its kind's score event and goes
        [Theory]
        [InlineData(61004, 1, 0, 0, 0, 0)]
        [InlineData(61005, 0, 1, 0, 0, 0)]
        [InlineData(61003, 0, 0, 1, 0, 0)]
        [InlineData(61002, 0, 0, 0, 1, 0)]
        [InlineData(61022, 0, 0, 0, 0, 1)]
        [InlineData(61009, -1, 0, 0, 0, 0)]
        public void AvoidingPropHittingTheDroneCountsItsKind(int typeId, int star, int blood, int shield, int bomb, int obstacle)
        {
            var drone = new GameObject("DroneTarget", typeof(BoxCollider));
            // Placed where the prop is shown (0, 1, -3.5), so the two overlap as soon as the prop
            // appears.
            drone.transform.position = new Vector3(0, 1, -3.5f);
            (int, int, int, int, int)? fired = null;
            EventHandler<GameEventArgs> handler = (s, e) =>
            {
                var args = (ARAvoidingScoreEventArgs)e;
                fired = (args.StarNumber, args.BloodNumber, args.ShieldNumber, args.BombNumber, args.Obstacle);
            };
            GameMain.GameEntry.Event.Subscribe(ARAvoidingScoreEventArgs.EventId, handler);
            try
            {
                ARAvoidingPropData data = ARAvoidingPropData.Create(typeId, 0, CampType.Enemy, null);
                data.Position = new Vector3(0, 1, -3.5f);
                GameMain.GameEntry.Entity.ShowAvoiding(data);
                // A negative star count marks the kind that fires no event, so the test waits only
                // 0.5 s for it; the others get up to 3 s.
                Until(() => fired != null, star < 0 ? 0.5 : 3);
                if (star < 0)
                {
                    Assert.Null(fired);
                    Assert.True(GameMain.GameEntry.Entity.HasEntity(data.Id));
                    // The prop that stays is hidden here so that it does not linger into the next
                    // case.
                    GameMain.GameEntry.Entity.HideEntity(data.Id);
                    return;
                }
                Assert.Equal((star, blood, shield, bomb, obstacle), fired);
                Assert.False(GameMain.GameEntry.Entity.HasEntity(data.Id));
            }
            finally
            {
                // Unsubscribed in finally, so a failed assert does not leave the handler firing in
                // later tests.
                GameMain.GameEntry.Event.Unsubscribe(ARAvoidingScoreEventArgs.EventId, handler);
                UnityEngine.Object.Destroy(drone);
                // Unity's Destroy takes effect only at the end of the frame. The short wait lets
                // the collider go before the next case runs.
                Until(() => false, 0.1);
            }
        }

        // before uploading, the mode screen compares the local best scores with the account's: a higher local one is
        // sent (at most 9999), a lower one is replaced by the account's
        [Fact]
        public void ModeScreenUploadsAHigherLocalScoreCappedAndTakesTheAccountsHigherOne()
        {
            const string phone = "13900000016", password = "pilot016";
            string uid = Account(phone, password);
            // in the menu once it has synced the user's details (the login's and the menu's answers)
            int details = 0;
            EventHandler<GameEventArgs> counted = (sender, e) => details++;
            GameMain.GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, counted);
            Run("click LoginForm/m_PasswordGroupButton");
            Run("type LoginForm/m_AccountInputField " + phone);
            Run("type LoginForm/m_PasswordInputField " + password);
            Run("set LoginForm/m_AgreeToggle true");
            Run("set LoginForm/m_ManualVerificationSlider 1");
            Run("click LoginForm/m_RegisterOrLoginButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && details >= 2));
            GameMain.GameEntry.Event.Unsubscribe(GetUserDetailInfoResponse.EventId, counted);
            Assert.Equal(uid, GameMain.GameEntry.Setting.GetString("UserId"));
            string local = Path.Combine(Application.persistentDataPath, uid, "userScore.json");
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            // 12000 is above the 9999 cap, so this first upload is the capped one.
            File.WriteAllText(local, "{\"lastFinal_Score_easy\":\"12000\",\"lastFinal_Score_hard\":\"0\",\"lastFinal_Score_hardest\":\"0\",\"PassLevel_easy\":true,\"PassLevel_hard\":false,\"PassLevel_hardest\":false}");

            OpenARMode();
            Run("click ARModeForm/m_BalloonButton");
            // On failure the web API log is shown.
            Assert.True(Until(() => Regex.IsMatch(m_App.WebApi.Output, @"POST /sign/game/addScore sendsessid=\S+ -> status 1 score saved")), m_App.WebApi.Output);

            // the local best now below the account's: the account's scores are written to the local file
            File.WriteAllText(local, "{\"lastFinal_Score_easy\":\"100\",\"lastFinal_Score_hard\":\"0\",\"lastFinal_Score_hardest\":\"0\",\"PassLevel_easy\":false,\"PassLevel_hard\":false,\"PassLevel_hardest\":false}");
            Run("click ARModeForm/m_BalloonButton");
            // The account now holds 9999 (the capped 12000 sent above), which is above the local
            // 100, so the local file takes the account's scores.
            Assert.True(Until(() => File.ReadAllText(local).Contains("\"lastFinal_Score_easy\":\"9999\"")));
            Assert.Contains("\"PassLevel_easy\":true", File.ReadAllText(local));
            // the ranking of the account's score is asked for and shown
            Assert.True(Until(() => Show("ARModeForm/m_DifficultyPanel").Contains("m_EasyModeRankText: 1")), Show("ARModeForm/m_DifficultyPanel") + m_App.WebApi.Output);

            Run("click ARModeForm/m_ReturnButton");
            Assert.True(Until(() => !GameMain.GameEntry.UI.HasUIForm(UIFormId.ARGameForm) && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
        }

        private string Code(string purpose, string phone)
        {
            string code = null;
            // The log keeps every code sent, so the last one for this phone and purpose is used.
            // The code stays null, and the wait goes on, until one appears.
            Assert.True(Until(() => (code = Regex.Matches(m_App.WebApi.Output, $@"verify code for {phone}: (\d+) \({purpose}\)").LastOrDefault()?.Groups[1].Value) != null));
            return code;
        }

        // an account made on the stand-in the way the app makes one (verify code, then a password set by reset); its uid
        private string Account(string phone, string password)
        {
            // Registering and resetting the password each start their own session. The reset's
            // session carries on to verify the code and set the password.
            string sessid = Send(HttpMethod.Get, "/sign/game?phone=" + phone, null, out _);
            Send(HttpMethod.Post, $"/sign/game/reg?account={phone}&code={Code("login", phone)}", sessid, out string registered);
            sessid = Send(HttpMethod.Get, "/sign/game/getpasswd?phone=" + phone, null, out _);
            Send(HttpMethod.Get, $"/sign/game/verifyPassCode?account={phone}&passcode={Code("reset", phone)}", sessid, out _);
            Send(HttpMethod.Post, "/sign/game/setPasswd?password=" + password, sessid, out _);
            // The uid is read from "data", whether it is quoted or not.
            return Regex.Match(registered, "\"data\":\"?(\\d+)").Groups[1].Value;
        }

        private string Send(HttpMethod method, string path, string sessid, out string body)
        {
            var request = new HttpRequestMessage(method, m_App.WebApiUrl + path);
            if (sessid != null) request.Headers.Add("sendsessid", sessid);
            // Every call must answer status 1. The sessid header is returned, and GetValues throws
            // if the header is missing.
            HttpResponseMessage response = s_Http.Send(request);
            body = response.Content.ReadAsStringAsync().Result;
            Assert.Contains("\"status\":1", body);
            return response.Headers.GetValues("sessid").First();
        }
    }
}

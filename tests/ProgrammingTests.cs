/*
 * End-to-end tests drive the running app through its UI with command strings (Do, Show,
 * RunSeconds), using drone processes started from state files in a temp folder and a
 * ClientWebSocket that stands in for the programming page. A background thread stores every text
 * message the app sends in m_PageReceived. PageGot polls that list for a FuncType, so each page
 * step sends a message and then waits for the app's matching answer. Dispose walks the app back to
 * login, then disposes the page socket and the drones. Two tests skip the UI and call the
 * dance-step builder directly on generated team blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using GameMain;
using UnityEngine;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>
    /// Shares the RunningApp fixture with the other classes of the "app" collection. xUnit runs a
    /// collection's tests one at a time, and these tests need that because they all drive the same
    /// app and its static GameEntry state.
    /// </summary>
    [Collection("app")]
    public class ProgrammingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets a fresh folder and no drone state
        /// file or kept upload from one test reaches another.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "drone-tests-programming-" + Guid.NewGuid().ToString("N"));
        private readonly RunningApp m_App;
        /// <summary>
        /// The single drone of the Python test, set directly. The other tests go through StartDrone
        /// and m_Drones, and Dispose disposes both kinds.
        /// </summary>
        private DroneProcess m_Drone;
        private readonly List<DroneProcess> m_Drones = new List<DroneProcess>();
        /// <summary>
        /// Null until OpenPage runs, which is why Dispose uses ?. on it.
        /// </summary>
        private ClientWebSocket m_Page;
        /// <summary>
        /// The receive thread writes this list while PageGot and the AI test read it on the test
        /// thread, so every access locks on the list itself.
        /// </summary>
        private readonly List<string> m_PageReceived = new List<string>();

        public ProgrammingTests(RunningApp app)
        {
            m_App = app;
        }

        public void Dispose()
        {
            // back to the login screen, whatever screen the test stopped on
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMain procedureMain) procedureMain.GotoMenu();
            // The result is ignored: Dispose must keep tidying even when the app never reaches the
            // menu or login.
            RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu || GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin);
            // the tips form stays open: the app opens it once, at the start
            foreach (var form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => !(f.Logic is LoginForm || f.Logic is MenuForm || f.Logic is TipsForm)).ToArray())
                GameMain.GameEntry.UI.CloseUIForm(form);
            // Only when the menu form shows does it click the user button and confirm its Mode2
            // dialog, the log-out path. If the app is already at login, nothing is clicked.
            if (RunSeconds(3, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm))) Do("click MenuForm/m_UserButton", "click DialogForm/Mode2/m_ConfirmButton");
            // Waits for both the login form and the login procedure, the state every test begins
            // from.
            RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin);
            m_Page?.Dispose();
            m_Drone?.Dispose();
            foreach (DroneProcess drone in m_Drones) drone.Dispose();
            // Only when this test started a drone: waits until the drone manager's device
            // dictionary is empty, so the next test's login does not find this test's drone still
            // listed.
            if (m_Drone != null || m_Drones.Count > 0) RunSeconds(8, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.IsEmpty);
        }

        // the page as the web view loads it: connects to the app's WebSocket and keeps what the app sends
        private void OpenPage()
        {
            m_Page = new ClientWebSocket();
            // Wait(5000) bounds the connect. If it times out, the socket is not Open and the
            // receive loop below never runs.
            m_Page.ConnectAsync(new Uri("ws://127.0.0.1:4649/CallUnity"), CancellationToken.None).Wait(5000);
            // the app's server opens the session before the page's first message (see LevelGameTests.Page)
            RunSeconds(1f);
            // A local copy, so the thread keeps reading the socket it started with even if m_Page
            // is later replaced.
            var socket = m_Page;
            // A background thread, so it cannot keep the test process alive at the end of the run.
            new Thread(() =>
            {
                // Each receive stores one entry decoded from the first r.Count bytes of this 64
                // KiB buffer, which is reused for the next receive.
                var buffer = new byte[1 << 16];
                // Any exception, such as the socket being disposed in Dispose, just ends the
                // thread without failing the test.
                try
                {
                    while (socket.State == WebSocketState.Open)
                    {
                        WebSocketReceiveResult r = socket.ReceiveAsync(buffer, CancellationToken.None).Result;
                        // A Close frame from the app ends the thread.
                        if (r.MessageType == WebSocketMessageType.Close) return;
                        lock (m_PageReceived) m_PageReceived.Add(Encoding.UTF8.GetString(buffer, 0, r.Count));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends the JSON as one complete text message and waits at most five seconds.
        /// </summary>
        private void PageSends(string json) =>
            m_Page.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait(5000);

        /// <summary>
        /// PageGot matches anything still in the list. Clearing it makes the next PageGot see only
        /// later messages, which matters where a FuncType such as 1001 or 1005 is expected twice in
        /// one test.
        /// </summary>
        private void PageForgets() { lock (m_PageReceived) m_PageReceived.Clear(); }

        // an activated drone, its state file written as the drone keeps it
        private DroneProcess StartDrone(int last, int id, int wifiMode)
        {
            Directory.CreateDirectory(m_Dir);
            // The SN, id, name and WiFiMode come from the arguments. For example, last 9 gives an
            // SN and a name ending in 09 (D2 pads to two digits). The tests then expect the linked
            // drone at 127.0.0.{last}.
            File.WriteAllText(Path.Combine(m_Dir, $"drone{last}.json"), $"{{\"SN\":\"2508050000{last:D2}\",\"Id\":{id},\"Name\":\"Hula-000{last:D2}\",\"Activated\":true,\"ActivateTime\":\"2026-01-01 00:00:00\",\"WiFiMode\":{wifiMode}}}");
            var drone = new DroneProcess(last, m_Dir);
            // Tracked so Dispose disposes it and waits for its device to drop.
            m_Drones.Add(drone);
            return drone;
        }

        // from the menu: the lab, a new program of that kind and name, the page connected
        private void NewProgram(string kind, string name, UIFormId screen)
        {
            // Assumes the menu is showing. kind picks the lab button, so "Single" clicks
            // LabForm/m_SingleButton and "Team" clicks LabForm/m_TeamButton.
            Do("click MenuForm/m_ProgramButton", $"click LabForm/m_{kind}Button", $"type LabForm/m_ProgramPanelTransform/m_ProgramNameInputField {name}", "click LabForm/m_ProgramPanelTransform/m_ConfirmButton");
            // The program screen and the web view must both be open before the page connects.
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(screen) && GameMain.GameEntry.UI.HasUIForm(UIFormId.WebForm)));
            OpenPage();
            // The page's opening message; the app's FuncType 1004 reply completes the handshake
            // the Python test performs inline.
            PageSends("{\"ClassType\":101,\"FuncType\":1011006}");
            Assert.True(PageGot("1004"));
        }

        /// <summary>
        /// A project with only the Stage target, with its quotes escaped so it can sit inside a
        /// JSON string value as BlockJsonData. The save test later looks for its "targets" key in
        /// the saved file.
        /// </summary>
        private const string SingleBlocks = "{\\\"targets\\\":[{\\\"isStage\\\":true,\\\"name\\\":\\\"Stage\\\",\\\"blocks\\\":{}}]}";

        /// <summary>
        /// Polls for up to five seconds for any stored message whose text contains "FuncType":
        /// followed by the given digits. Messages from before the last PageForgets also count.
        /// </summary>
        private bool PageGot(string funcType) => RunSeconds(5, () => { lock (m_PageReceived) return m_PageReceived.Any(m => m.Contains("\"FuncType\":" + funcType)); });

        [Fact]
        public void LabRefusesEmptyNameThenPythonFromThePageIsUploadedAndRun()
        {
            // an activated drone, linked by the menu
            Directory.CreateDirectory(m_Dir);
            // Written by hand with no WiFiMode field, unlike StartDrone's files.
            File.WriteAllText(Path.Combine(m_Dir, "drone6.json"), "{\"SN\":\"250805000006\",\"Id\":6,\"Name\":\"Hula-00006\",\"Activated\":true,\"ActivateTime\":\"2026-01-01 00:00:00\"}");
            m_Drone = new DroneProcess(6, m_Dir);
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(25, () => GameMain.GameEntry.DroneMgr.LinkedPlane?.IPAddressString == "127.0.0.6" && GameMain.GameEntry.DroneMgr.GetActivateStatus()
                && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));

            Do("click MenuForm/m_ProgramButton");
            // The check is for MBlockForm, while the clicks that follow address controls on
            // LabForm.
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MBlockForm)));
            // The type command has no text, so the name field stays empty. Confirming then brings
            // up the tip instead of a program screen.
            Do("click LabForm/m_SingleButton", "type LabForm/m_ProgramPanelTransform/m_ProgramNameInputField", "click LabForm/m_ProgramPanelTransform/m_ConfirmButton");
            Assert.Contains("Please enter a program name.", Show("TipsForm"));
            Do("type LabForm/m_ProgramPanelTransform/m_ProgramNameInputField Pyone", "click LabForm/m_ProgramPanelTransform/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.SingleForm) && GameMain.GameEntry.UI.HasUIForm(UIFormId.WebForm)));

            // the page: connected (the app answers with the saved blocks), block count, then the Python text asked for
            OpenPage();
            PageSends("{\"ClassType\":101,\"FuncType\":1011006}");
            Assert.True(PageGot("1004"));
            // BlocksNumber 4 must appear on the single screen's block count as ": 4".
            PageSends("{\"ClassType\":101,\"FuncType\":1011005,\"BlocksNumber\":4}");
            Assert.True(RunSeconds(2, () => Show("SingleForm/m_BlockNumberText").Contains(": 4")));
            Do("click SingleForm/m_PythonButton");
            // The Python button makes the app send the page a 1008 message. The page answers with
            // 1011010, carrying the Python text.
            Assert.True(PageGot("1008"));
            string python = "from hula import userapi\napi = userapi()\napi.single_fly_takeoff()\napi.single_fly_touchdown()\n";
            // Newlines are escaped as \n so the text stays a valid JSON string. The exact
            // comparison of the kept file below depends on the app turning them back into
            // newlines.
            PageSends("{\"ClassType\":101,\"FuncType\":1011010,\"BlockJsonData\":\"{}\",\"BlockPythonData\":\"" + python.Replace("\n", "\\n") + "\"}");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.PythonForm)));

            // upload: file heads, file response, the file over TCP, the transfer result
            Do("click PythonForm/m_UploadButton");
            Assert.True(RunSeconds(8, () => Show("PythonForm/m_PythonLargeDialog").Contains("The program was uploaded to the drone.")));
            string kept = Path.Combine(m_Dir, "drone6-files", "1", "Pyone.py");
            // Equal rather than Contains: the drone's kept copy must match the page's text
            // exactly, newlines included.
            Assert.Equal(python, File.ReadAllText(kept));
            Assert.Contains("transfer result 3", m_Drone.Output);

            // run: a long press, the drone runs it and the app lets the drone go
            Do("click PythonForm/m_PythonLargeDialog/m_ConfirmButton", "down PythonForm/m_RunButton");
            RunSeconds(1.5f);
            Do("up PythonForm/m_RunButton");
            Assert.True(RunSeconds(5, () => m_Drone.Output.Contains("python program Pyone.py running")));
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.DroneMgr.LinkedPlane == null));

            // stop: no drone is linked now; the stop message carries the SN kept at the run, to the drone's fixed address
            Environment.SetEnvironmentVariable("DRONE_FIXED_ADDRESS", "127.0.0.6");
            Do("click PythonForm/m_StopButton");
            // Cleared straight after the click so no later step or test sees the fixed address.
            Environment.SetEnvironmentVariable("DRONE_FIXED_ADDRESS", null);
            Assert.True(RunSeconds(5, () => m_Drone.Output.Contains("python program Pyone.py stopped")));

            // leaving closes the programming screens
            ((ProcedureMain)GameMain.GameEntry.Procedure.CurrentProcedure).GotoMenu();
            // All three programming forms must be gone, not just the menu back.
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.SingleForm)
                && !GameMain.GameEntry.UI.HasUIForm(UIFormId.PythonForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.WebForm)));
        }

        [Fact]
        public void SingleProgramBlocksRunInSimulationThenOnTheDroneAndAreSavedOnLeaving()
        {
            // Drone 9 with id 9 and WiFiMode 0.
            DroneProcess drone = StartDrone(9, 9, 0);
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(25, () => GameMain.GameEntry.DroneMgr.LinkedPlane?.IPAddressString == "127.0.0.9" && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            NewProgram("Single", "Hopper", UIFormId.SingleForm);

            // simulation: the page's block comes back once the drone object has done it
            Do("click SingleForm/m_RunningButton");
            // The running button puts the screen into simulation, and the page receives 1001
            // before any block is sent.
            Assert.True(PageGot("1001"));
            PageSends("{\"ClassType\":101,\"FuncType\":1010001,\"Height\":1.2,\"Speed\":1}");
            Assert.True(PageGot("1010001"));
            // No "program block" line in the drone's output shows the simulated block never
            // reached the real drone.
            Assert.DoesNotContain("program block", drone.Output);

            // on the drone after take-off (a long press): the block goes to the drone, and comes back once the drone has done it
            PageForgets();
            // A second click on the running button leaves simulation, and the long press on
            // take-off follows.
            Do("click SingleForm/m_RunningButton", "down SingleForm/m_TakeOffButton");
            RunSeconds(1.5f);
            Do("up SingleForm/m_TakeOffButton");
            Assert.True(PageGot("1001"));
            PageSends("{\"ClassType\":101,\"FuncType\":1010003,\"Duration\":2}");
            // The 1010003 block with a Duration shows up in the drone's output as CMD_HOLD before
            // the page gets its echo.
            Assert.True(RunSeconds(5, () => drone.Output.Contains("program block CMD_HOLD")));
            Assert.True(PageGot("1010003"));

            // the link lost in flight and back: the app asks for standby until the drone has landed
            PageSends("{\"ClassType\":101,\"FuncType\":1010001,\"Height\":1.2,\"Speed\":1}");
            Assert.True(RunSeconds(5, () => Show("SingleForm/m_FlyText").Contains("Hovering")));
            // Typed into the drone process's input. The app must notice the lost link within 15
            // seconds and show the standby tip.
            drone.Type("kick");
            Assert.True(RunSeconds(15, () => Show("TipsForm").Contains("Put the drone in standby")));
            // Another long press on the same button, now while the drone is in the air.
            Do("down SingleForm/m_TakeOffButton");
            RunSeconds(1.5f);
            Do("up SingleForm/m_TakeOffButton");
            // Passes only when the drone reports it has landed and the standby tip is gone.
            Assert.True(RunSeconds(8, () => drone.Output.Contains("landed, motors locked") && !Show("TipsForm").Contains("Put the drone in standby")));

            // leaving with changes: the page sends its blocks, the app asks, and saves them before the menu
            Do("click SingleForm/m_ReturnButton");
            // Return makes the app ask the page for its blocks with 1005.
            Assert.True(PageGot("1005"));
            PageForgets();
            // The page's blocks with SwitchOn true make the app open its save question. The list
            // was cleared first, so the second 1005 below has to be a new request.
            PageSends("{\"ClassType\":101,\"FuncType\":1011007,\"SwitchOn\":true,\"BlockJsonData\":\"" + SingleBlocks + "\"}");
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.DialogForm)));
            // Confirming in the Mode3 dialog makes the app ask again. The answer without SwitchOn
            // is then saved before the menu opens.
            Do("click DialogForm/Mode3/m_ConfirmButton");
            Assert.True(PageGot("1005"));
            PageSends("{\"ClassType\":101,\"FuncType\":1011007,\"BlockJsonData\":\"" + SingleBlocks + "\"}");
            Assert.True(RunSeconds(6, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.SingleForm)));
            // Saved per user under the persistent data path, in a folder named after the UserId
            // setting, or "NullValue" when it is unset.
            string folder = Path.Combine(Application.persistentDataPath, GameMain.GameEntry.Setting.GetString("UserId", "NullValue"));
            Assert.Contains("\"ProgramName\":\"Hopper\"", File.ReadAllText(Path.Combine(folder, "SingleSkillInfos.json")));
            // Exactly one file whose name starts with Hopper-0@ must exist, and it must hold the
            // blocks' "targets" key.
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "SingleProgram"), "Hopper-0@*.json"), f => File.ReadAllText(f).Contains("\"targets\""));
        }

        // the AI blocks run the AI module's detection on the drone's live video (the native library finds nothing): each
        // block comes back to the page once detected, and the result reads "not found"
        [Fact]
        public void SingleProgramAIBlocksDetectOnTheLiveVideoAndAnswerNotFound()
        {
            // Drone 10, WiFiMode 0.
            StartDrone(10, 10, 0);
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(25, () => GameMain.GameEntry.DroneMgr.LinkedPlane?.IPAddressString == "127.0.0.10" && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            NewProgram("Single", "Seer", UIFormId.SingleForm);
            Do("click SingleForm/m_VideoButton");
            // Waits up to 15 seconds for the scene's video player to have its first frame in a
            // texture, before take-off.
            Assert.True(RunSeconds(15, () => UnityEngine.Object.FindObjectOfType<com.zalbevia.f09.videocode.VideoPlayer>()?.Texture2D != null));
            Do("down SingleForm/m_TakeOffButton");
            RunSeconds(1.5f);
            Do("up SingleForm/m_TakeOffButton");
            // ClassType 105 messages go to the AI module, and each is echoed to the page under its
            // own FuncType once handled.
            PageSends("{\"ClassType\":105,\"FuncType\":1050004,\"TrackingTargetType\":1}");
            Assert.True(PageGot("1050004"));
            PageSends("{\"ClassType\":105,\"FuncType\":1050006,\"TrackingTargetType\":1}");
            Assert.True(PageGot("1050006"));
            PageSends("{\"ClassType\":105,\"FuncType\":1050009}");
            // The detection result must match both the FuncType and FuncReturnValue "0" in one
            // message, read under the same lock PageGot uses.
            Assert.True(RunSeconds(5, () => { lock (m_PageReceived) return m_PageReceived.Any(m => m.Contains("\"FuncType\":1050009") && m.Contains("\"FuncReturnValue\":\"0\"")); }));
        }

        [Fact]
        public void TeamProgramDanceIsSimulatedThenChosenOnTheFormationScreenAndUploaded()
        {
            // Drones 7 and 8 with ids 1 and 2 and WiFiMode 2. The ids match the UAV 1 and UAV 2
            // targets of TeamBlocks and the plane ids the formation screen lists.
            StartDrone(7, 1, 2);
            StartDrone(8, 2, 2);
            Do("click LoginForm/m_VisitorLoginButton");
            // Any linked drone will do here, not one at a given address.
            Assert.True(RunSeconds(25, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && GameMain.GameEntry.DroneMgr.LinkedPlane != null));
            // a dialog opened before the formation screen (the visitor's log-out question, declined)
            Do("click MenuForm/m_UserButton", "click DialogForm/Mode2/m_CancelButton");
            NewProgram("Team", "Duet", UIFormId.TeamForm);

            // generate: the app asks the page for its blocks, the page's team blocks become the dance steps
            Do("click TeamForm/m_GenerateButton");
            Assert.True(PageGot("1006"));
            // Serializing the string gives a quoted, escaped JSON string, so BlockJsonData arrives
            // as a string value just as in the single program's messages.
            PageSends("{\"ClassType\":101,\"FuncType\":1011009,\"BlockJsonData\":" + System.Text.Json.JsonSerializer.Serialize(TeamBlocks(true)) + "}");
            Assert.True(RunSeconds(5, () => Show("TeamForm/m_GenerateDialog").Contains("m_TipsText: The dance was generated.")));

            // simulate, then back to the team screen with the dialog closed
            Do("click TeamForm/m_GenerateDialog/m_ConfirmGenerateDialogButton");
            // The first position item shows X 200. Uav sets X to id * 100, so 200 belongs to UAV
            // 2, which is listed first in the targets.
            Assert.True(RunSeconds(3, () => Show("SimulationForm/m_DancePositionItemParent").Contains("DancePositionItem001/m_XPositionText: 200")));
            Do("click SimulationForm/m_ReturnButton");
            Assert.True(RunSeconds(3, () => !GameMain.GameEntry.UI.HasUIForm(UIFormId.PlaySimulationForm)));
            Assert.DoesNotContain("m_GenerateDialog", Show("TeamForm"));

            // the formation screen: the program's dance chosen from the store's program tab, uploaded to both drones
            Do("click TeamForm/m_FormationButton");
            // Both plane ids must appear as formation items before the store is opened.
            Assert.True(RunSeconds(10, () => Show("FormationForm/m_FormationItemsParent").Contains("m_PlaneIdText: 2") && Show("FormationForm/m_FormationItemsParent").Contains("m_PlaneIdText: 1")));
            Do("click FormationForm/m_StoreButton");
            // the store's own listing of the universal dances comes first
            Assert.True(RunSeconds(8, () => Show("StoreForm").Contains("m_StoreItem 0/m_DanceNameText: Circle Dance")));
            Do("click StoreForm/m_ProgramButton");
            Assert.True(RunSeconds(5, () => Show("StoreForm").Contains("m_StoreItem 0/m_DanceNameText: Duet")));
            // The quotes let the command address the store item whose name contains a space.
            Do("click \"m_StoreItem 0/m_BackgroundButton\"");
            // The chosen dance reports two drones, one for each UAV target.
            Assert.True(RunSeconds(3, () => Show("FormationForm/m_DanceInfoText").Contains("Duet (2 drones)")));
            // the upload button shows once every drone is ready
            Assert.True(RunSeconds(10, () => Start.Commands.Find("FormationForm/m_UploadButton").activeInHierarchy));
            Do("click FormationForm/m_UploadButton");
            // On failure the message shows the dialog text and every drone's output.
            Assert.True(RunSeconds(20, () => Show("FormationForm/m_FormationLargeDialog").Contains("Duet (2 drones): 2 succeeded, 0 failed.")),
                Show("FormationForm/m_FormationLargeDialog") + string.Join("\n", m_Drones.Select(d => d.Output)));
            // Every drone's output must show the transfer result line, not just one of them.
            Assert.True(RunSeconds(5, () => m_Drones.All(d => d.Output.Contains("transfer result 3"))));

            // leaving the formation screen after its question: back to the team screen
            Do("click FormationForm/m_FormationLargeDialog/m_ConfirmButton", "click FormationForm/m_ReturnButton");
            // Returning from the formation screen raises a question, and confirming it goes back
            // to the team screen.
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.DialogForm)));
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(10, () => !GameMain.GameEntry.UI.HasUIForm(UIFormId.FormationForm) && GameMain.GameEntry.UI.HasUIForm(UIFormId.TeamForm)));
        }

        [Fact]
        public void WorksAreListedUploadedRenamedCopiedAndDeletedFromTheCloud()
        {
            // an account, by verify code
            string phone = "13900000020";
            // The account is made by verify code. The code is read from the test web API's output
            // below.
            Do("click LoginForm/m_VerifyGroupButton", "type LoginForm/m_AccountInputField " + phone, "click LoginForm/m_SendVerificationCodeButton");
            string code = null;
            // The assignment inside the lambda keeps the matched code. Polling stops once the
            // regex group is non-empty.
            Assert.True(RunSeconds(5, () => (code = System.Text.RegularExpressions.Regex.Match(m_App.WebApi.Output, $@"verify code for {phone}: (\d+)").Groups[1].Value) != ""));
            Do("type LoginForm/m_VerificationCodeInputField " + code);
            RunSeconds(1);
            // The agreement toggle and the manual verification slider are set before
            // register-or-login is clicked.
            Do("set LoginForm/m_AgreeToggle true", "set LoginForm/m_ManualVerificationSlider 1", "click LoginForm/m_RegisterOrLoginButton");
            // The check also needs a filled-in uid in the user details, not just the menu.
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && !string.IsNullOrEmpty(GameMain.GameEntry.ExternalData.UserDetailInfo.uid)));

            // a work saved from the single program screen
            NewProgram("Single", "Hopper", UIFormId.SingleForm);
            Do("click SingleForm/m_SaveButton");
            Assert.True(PageGot("1005"));
            PageSends("{\"ClassType\":101,\"FuncType\":1011007,\"BlockJsonData\":\"" + SingleBlocks + "\"}");
            // A fixed 2.5 seconds of frames with no check, before leaving through the procedure.
            RunSeconds(2.5f);
            ((ProcedureMain)GameMain.GameEntry.Procedure.CurrentProcedure).GotoMenu();
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));

            // listed, uploaded, renamed (and uploaded again), copied, the copy deleted, the work deleted with its cloud copy
            const string item = "m_SkillItemTemplate(Clone)";
            Do("click MenuForm/m_ProgramButton", "click LabForm/m_SkillButton");
            // Hopper must be listed, and the web API's output must show the skill list request.
            Assert.True(RunSeconds(5, () => Show("SkillForm").Contains("m_ProgramNameText: Hopper") && m_App.WebApi.Output.Contains("/sign/game/skill/list")));
            // Every action on the work starts from the item's settings button, which opens the
            // modify panel.
            Do($"click {item}/m_SettingButton", "click SkillForm/m_ModifySkillPanel/m_UploadButton");
            Assert.True(RunSeconds(5, () => Show("SkillForm/m_TipsText").Contains("Uploaded to the cloud!")));
            // The rename is followed by another upload, which the web API logs as an update rather
            // than a new work.
            Do($"click {item}/m_SettingButton", "click SkillForm/m_ModifySkillPanel/m_RenameButton", "type SkillForm/m_ModifySkillPanel/m_NewSkillNameInputField Skipper",
                "click SkillForm/m_ModifySkillPanel/m_ConfirmButton", $"click {item}/m_SettingButton", "click SkillForm/m_ModifySkillPanel/m_UploadButton");
            Assert.True(RunSeconds(5, () => m_App.WebApi.Output.Contains("programming work updated")));
            Do($"click {item}/m_SettingButton", "click SkillForm/m_ModifySkillPanel/m_CopyButton");
            // After the copy, both items read Skipper.
            Assert.Equal(2, Regex(Show("SkillForm/m_SkillItemParent"), "m_ProgramNameText: Skipper"));
            // [0] targets the first clone and deletes it locally only. The second deletion sets
            // the cloud toggle, removing the remaining work and its cloud copy.
            Do($"click {item}[0]/m_SettingButton", "click SkillForm/m_ModifySkillPanel/m_DeleteButton", "click SkillForm/m_ModifySkillPanel/m_ConfirmButton",
                $"click {item}/m_SettingButton", "click SkillForm/m_ModifySkillPanel/m_DeleteButton", "set SkillForm/m_ModifySkillPanel/m_DeleteCloudToggle true",
                "click SkillForm/m_ModifySkillPanel/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => Show("SkillForm/m_TipsText").Contains("The cloud work was deleted!")));
            // No item name is left anywhere on the skill form.
            Assert.DoesNotContain("m_ProgramNameText", Show("SkillForm"));
            Assert.Contains("programming work deleted", m_App.WebApi.Output);

            Do("click SkillForm/m_ReturnButton", "click LabForm/m_ReturnButton");
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            // The logout button is inside the user settings panel. The user button is clicked only
            // when the panel is not already active.
            if (!Start.Commands.Find("MenuForm/m_UserSettingsPanel").activeSelf) Do("click MenuForm/m_UserButton");
            Do("click MenuForm/m_UserSettingsPanel/m_LogoutButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm)));
        }

        /// <summary>
        /// Counts literal, non-overlapping matches. Escape turns the pattern into plain text, so
        /// each listed "m_ProgramNameText: Skipper" counts once.
        /// </summary>
        private static int Regex(string text, string pattern) => System.Text.RegularExpressions.Regex.Matches(text, System.Text.RegularExpressions.Regex.Escape(pattern)).Count;

        /// <summary>
        /// One sprite target in block form: a flag hat, a coordinate, take-off, a 2-unit hover, and
        /// landing only when land is true. X is id * 100 and Y is 0, so UAV 1 sits at 100 and UAV 2
        /// at 200. Without land, the hover's next is null and no landing block exists.
        /// </summary>
        private static string Uav(int id, bool land)
        {
            // A number block keyed by the id the inputs refer to. Num("hd", 2) gives "hd" with
            // opcode math_number and NUM ["2", null].
            string Num(string key, int value) => $"\"{key}\":{{\"opcode\":\"math_number\",\"fields\":{{\"NUM\":[\"{value}\",null]}}}}";
            return $"{{\"isStage\":false,\"name\":\"UAV {id}\",\"blocks\":{{" +
                "\"go\":{\"opcode\":\"event_whenflagclicked\",\"next\":\"pos\",\"topLevel\":true}," +
                "\"pos\":{\"opcode\":\"droneNormal_coordinate\",\"next\":\"up\",\"inputs\":{\"X\":[1,\"px\"],\"Y\":[1,\"py\"]}}," + Num("px", id * 100) + "," + Num("py", 0) + "," +
                $"\"up\":{{\"opcode\":\"droneNormal_takeOff\",\"next\":\"hold\"}}," +
                $"\"hold\":{{\"opcode\":\"droneNormal_hovering\",\"next\":{(land ? "\"down\"" : "null")},\"inputs\":{{\"DURATION\":[1,\"hd\"]}}}}," + Num("hd", 2) +
                (land ? ",\"down\":{\"opcode\":\"droneNormal_landing\",\"next\":null}" : "") + "}}";
        }

        /// <summary>
        /// A Stage target, then UAV 2 before UAV 1, so the test's check that steps come out as 1, 2
        /// does not just repeat the input order.
        /// </summary>
        private static string TeamBlocks(bool land) =>
            "{\"targets\":[{\"isStage\":true,\"name\":\"Stage\",\"blocks\":{}}," + Uav(2, land) + "," + Uav(1, land) + "],\"meta\":{\"pattern\":\"ADVENTURE\"}}";

        [Fact]
        public void TeamBlocksGiveOneDanceStepFilePerDroneAndTheHeader()
        {
            // With landing blocks the status is Normal, and the steps come back ordered by
            // DanceStepID even though UAV 2 is listed first.
            List<ScratchDanceInfo> steps = ScratchDanceInfo.CreateDanceByJson(TeamBlocks(true), false, out ScratchResultStatus status);
            Assert.Equal(ScratchResultStatus.Normal, status);
            Assert.Equal(new[] { 1, 2 }, steps.Select(s => s.DanceStepID));
            // A fixed stamp names the output folder under ScratchDanceSteps, so the paths below
            // can be built from it.
            ulong stamp = 1796900000123;
            Assert.NotNull(ScratchDanceInfo.CreateDanceFile(steps, stamp));
            string folder = $"{Application.persistentDataPath}/{GameMain.GameEntry.Setting.GetString("UserId", "NullValue")}/ScratchDanceSteps/{stamp}";
            string[] header = File.ReadAllLines(Path.Combine(folder, "dancestep_header.dac"));
            Assert.Equal("V2.0.0", header[0]);
            foreach (int id in new[] { 1, 2 })
            {
                string file = Path.Combine(folder, $"dancestep{id}.dac");
                // Each step file's MD5, as FileUtility computes it, must equal a whole line of the
                // header.
                Assert.Contains(FileUtilityMd5(file), header);
            }
        }

        private static string FileUtilityMd5(string path) => FileUtility.GetFileMD5(path, 32768, true);

        [Fact]
        public void TeamBlocksWithoutLandingAreRefused()
        {
            // Without landing blocks the builder returns null instead of steps, with status
            // NeedLand.
            Assert.Null(ScratchDanceInfo.CreateDanceByJson(TeamBlocks(false), false, out ScratchResultStatus status));
            Assert.Equal(ScratchResultStatus.NeedLand, status);
        }
    }
}

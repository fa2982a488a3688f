/*
 * Tests the formation screens end to end: the dance store, a downloaded dance zip parsed without
 * the UI, the simulation, renumbering and lights, and a full upload, check, take-off and landing.
 * Tests that need drones start their own DroneProcess instances from JSON config files written to
 * a temporary folder unique to each test instance. Dispose ends those processes and waits for the
 * app to forget them. UI tests enter with OpenFormation from the login screen and leave with
 * LeaveFormation back to it. Most results are captured into locals during the UI run and asserted
 * only after LeaveFormation, so a failing check there still finds the app back at login for the
 * next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using GameMain;
using MAVLink;
using Modules.Communication;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>The formation screens: the dance store, the show, the simulation, renumbering and lights.</summary>
    [Collection("app")]
    public class FormationTests : IDisposable
    {
        /// <summary>
        /// Kept for its WebApiUrl, which the zip test calls directly.
        /// </summary>
        private readonly RunningApp m_App;
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own config folder, named with
        /// a fresh GUID.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "drone-tests-formation-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every drone started by StartDrone is added here so that Dispose can end it.
        /// </summary>
        private readonly List<DroneProcess> m_Drones = new List<DroneProcess>();

        public FormationTests(RunningApp app)
        {
            m_App = app;
        }

        /// <summary>
        /// The wait is skipped when no drone was started; otherwise the app has up to 8 s to empty
        /// NetDeviceDict, so the next test does not see these drones.
        /// </summary>
        public void Dispose()
        {
            foreach (DroneProcess drone in m_Drones) drone.Dispose();
            if (m_Drones.Count > 0) RunSeconds(8, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.IsEmpty);
        }

        /// <summary>
        /// Casts the open form's logic to T; a form of another type makes the cast throw.
        /// </summary>
        private static T Form<T>(UIFormId id) where T : UGuiForm => (T)GameMain.GameEntry.UI.GetUIForm(id);

        // a drone on the formation's router (station Wi-Fi mode), as a person sets it up before the show
        private DroneProcess StartDrone(int last, int id = -1)
        {
            // Example: StartDrone(13, 0) writes drone13.json with Id 0, while StartDrone(11) keeps
            // the default -1 and so takes Id 11; D2 pads single digits, so 5 becomes "05".
            Directory.CreateDirectory(m_Dir);
            File.WriteAllText(Path.Combine(m_Dir, $"drone{last}.json"), $"{{\"SN\":\"2508050000{last:D2}\",\"Id\":{(id < 0 ? last : id)},\"Name\":\"Hula-000{last:D2}\",\"WiFiMode\":2}}");
            // The config file is written before the process is created with the same number and
            // folder.
            var drone = new DroneProcess(last, m_Dir);
            m_Drones.Add(drone);
            return drone;
        }

        // the visitor enters the formation screen from the menu
        private void OpenFormation()
        {
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            RunSeconds(1);
            // After login an activation form may open on top of the menu; it is closed if present
            // after a 1 s wait, so the formation button can be clicked.
            if (GameMain.GameEntry.UI.HasUIForm(UIFormId.ActivateForm)) Do("click ActivateForm/m_CloseButton");
            Do("click MenuForm/m_FormationButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.FormationForm)));
        }

        // back to the menu, then the visitor logs out: the app is left at the login screen
        private void LeaveFormation()
        {
            // Only the formation, menu and login forms are kept, so the return button and the
            // dialog it opens are the ones clicked.
            CloseFormsBut(f => f.Logic is FormationForm || f.Logic is MenuForm || f.Logic is LoginForm);
            Do("click FormationForm/m_ReturnButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            // Either condition counts as left, since the formation form may still be closing when
            // the procedure is already the menu's.
            Assert.True(RunSeconds(5, () => !GameMain.GameEntry.UI.HasUIForm(UIFormId.FormationForm) || GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu));
            CloseFormsBut(f => f.Logic is MenuForm || f.Logic is LoginForm);
            // The user button with a confirmation logs the visitor out, which the wait on
            // ProcedureLogin checks.
            Do("click MenuForm/m_UserButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin));
        }

        // a button of the open dialog (a closed one waits in the pool under the same name)
        private void DialogButton(string name)
        {
            UGuiForm dialog = Form<UGuiForm>(UIFormId.DialogForm);
            // Inactive buttons are included in the search, so the activeInHierarchy test is what
            // skips the pooled dialog; First throws when no active button has the name.
            dialog.GetComponentsInChildren<Button>(true).First(b => b.name == name && b.gameObject.activeInHierarchy).onClick.Invoke();
            RunSeconds(0.3f);
        }

        /// <summary>
        /// Folder the tests check after a dance is downloaded (for its step file) and after it is
        /// deleted (for its absence).
        /// </summary>
        private string DanceFolder(string zipName) =>
            $"{Application.persistentDataPath}/NullValue/DanceStepZip//{zipName}/";

        // the store lists the dances of the location mode, one is downloaded, previewed and chosen
        private void DownloadAndChooseFirstDance()
        {
            // The store is ready once its first item is named Circle Dance.
            Do("click FormationForm/m_StoreButton");
            Assert.True(RunSeconds(8, () => Show("StoreForm").Contains("m_StoreItem 0/m_DanceNameText: Circle Dance")));
            Do("click \"m_StoreItem 0/m_DownloadButton\"");
            // The download counts as done once dancestep1.dac exists in the unpacked folder, and a
            // further half second is run before the caller goes on.
            Assert.True(RunSeconds(8, () => File.Exists(DanceFolder("CircleDance_1001") + "dancestep1.dac")));
            RunSeconds(0.5f);
        }

        [Fact]
        public void StoreListsDownloadsPreviewsChoosesAndDeletesADance()
        {
            OpenFormation();
            DownloadAndChooseFirstDance();
            // The store text is captured before the preview opens, for the listing checks made at
            // the end.
            string listed = Show("StoreForm");
            Do("click \"m_StoreItem 0/m_GIFPreviewButton\"");
            var store = Form<StoreForm>(UIFormId.Store);
            var preview = store.transform.Find("m_GIFPreviewRawImage").GetComponent<RawImage>();
            // the preview plays the GIF's frames: the drones' lights show once they rise
            bool lit = RunSeconds(4, () => preview.texture is Texture2D t && t.width == 64 && t.GetPixels32().Any(p => p.r + p.g + p.b > 0));
            Do("click StoreForm/m_CloseGIFPreviewPanelButton");
            Do("click \"m_StoreItem 0/m_BackgroundButton\"");
            // The procedure is read right after the dance is chosen, and its DanceStepInfo is
            // checked at the end.
            var procedure = (ProcedureMain)GameMain.GameEntry.Procedure.CurrentProcedure;
            RunSeconds(0.5f);
            string formation = Show("FormationForm/m_DanceInfoText");
            Do("click FormationForm/m_StoreButton");
            Assert.True(RunSeconds(8, () => Show("StoreForm").Contains("m_StoreItem 0/m_DanceNameText: Circle Dance")));
            RunSeconds(0.5f);
            Do("click \"m_StoreItem 0/m_DeleteDanceButton\"");
            // The folder is checked right after the delete click, before leaving.
            bool deleted = !Directory.Exists(DanceFolder("CircleDance_1001"));
            LeaveFormation();

            // QR mode (the setting's default) lists the QR dances of the universal books only
            Assert.Contains("m_StoreItem 1/m_DanceNameText: Wave", listed);
            Assert.DoesNotContain("Station Circle", listed);
            Assert.DoesNotContain("Custom Wave", listed);
            Assert.True(lit);
            Assert.Equal("1001", procedure.DanceStepInfo.fileId);
            // The dance info shows the name cut to "Circle Dan" and the drone count.
            Assert.Contains("m_DanceInfoText: Circle Dan (2 drones)", formation);
            Assert.True(deleted);
        }

        [Fact]
        public void DanceZipFromTheStoreParsesIntoStepsHeadsAndRanges()
        {
            string dir = Path.Combine(m_Dir, "zip");
            Directory.CreateDirectory(dir);
            using (var http = new HttpClient())
            {
                // the list names the zip (the web API makes it on listing); the app reads the zip it downloads
                http.PostAsync(m_App.WebApiUrl + "/user/danceTypelist3", new StringContent("{\"condition\":{\"bookType\":0}}")).Result.EnsureSuccessStatusCode();
                File.WriteAllBytes(Path.Combine(dir, "Wave_1002.zip"), http.GetByteArrayAsync(m_App.WebApiUrl + "/files/Wave_1002.zip").Result);
            }
            string folder = Path.Combine(dir, "Wave_1002");
            FileUtility.DecompressedAsync(Path.Combine(dir, "Wave_1002.zip"), folder, new[] { ".jpg" }).Wait();
            // The header's lines from index 3 on are the checksums of the step files, compared
            // below.
            string[] header = File.ReadAllLines(Path.Combine(folder, "dancestep_header.dac"));

            // The folder holds step files for drone ids 0 to 3, so the channel width below is 4.
            Assert.Equal(new uint[] { 0, 1, 2, 3 }, GameMain.GameEntry.ExternalData.GetDanceStepIds(folder));
            mavlink_file_heads_t heads = MavlinkCUtil.GenerateHeadInfo(header);
            Assert.Equal(4, heads.channel_width);
            Assert.Equal("V2.0.0", System.Text.Encoding.ASCII.GetString(heads.version));
            for (int i = 0; i < 4; i++)
                Assert.Equal(header[3 + i], FileUtility.GetFileMD5(Path.Combine(folder, $"dancestep{i}.dac"), 32768, true));
            // The flight range is read with a zero offset; only the frame rate and height are
            // checked.
            GameMain.GameEntry.ExternalData.GetDanceStepFlightRange(folder, Vector2.zero, out int fps, out float length, out float width, out float height);
            Assert.Equal(30, fps);
            Assert.Equal(130f, height, 1);
            DanceStep steps = GameMain.GameEntry.ExternalData.LoadDanceStepFile(folder, StoreMode.Universal, Vector3.zero);
            // drone 3 starts on the grid's fourth place, on the ground; drone 0 is at 1 m once the 3 s climb is over
            Assert.Equal(2.8f, steps.x[3, 0], 2);
            Assert.Equal(0f, steps.z[3, 0], 2);
            // At 30 fps, frame 90 is 3 s in, the end of the climb, when drone 0 must be at 1 m.
            Assert.Equal(1f, steps.z[0, 90], 2);
            Vector3 takeOff = GameMain.GameEntry.ExternalData.GetTakeOffPosition(folder)[0];
            // The first take-off position lies at 0.4 on both x and z.
            Assert.Equal(0.4f, takeOff.x, 2);
            Assert.Equal(0.4f, takeOff.z, 2);
        }

        [Fact]
        public void SimulationPlaysTheChosenDance()
        {
            OpenFormation();
            DownloadAndChooseFirstDance();
            Do("click \"m_StoreItem 0/m_SimulationButton\"");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.SimulationForm)));
            RunSeconds(0.5f);
            // The simulation form is captured right after it opens, while every drone is still on
            // the ground.
            string opened = Show("SimulationForm");
            Do("click SimulationForm/m_PlayButton");
            // Four seconds of play are enough for the first drone to reach 100.
            RunSeconds(4);
            string played = Show("SimulationForm/m_DancePositionItemParent");
            Do("click SimulationForm/m_ReturnButton");
            Do("click \"m_StoreItem 0/m_DeleteDanceButton\"");
            LeaveFormation();

            Assert.Contains("m_DanceNameText: Circle Dance", opened);
            // The total time reads 00:20:000 for this dance.
            Assert.Contains("m_TotalTimeText: 00:20:000", opened);
            Assert.Contains("DancePositionItem000/m_ZPositionText: 0", opened);
            Assert.Contains("DancePositionItem000/m_ZPositionText: 100", played);
        }

        [Fact]
        public void DronesAreRenumberedAndTheirLightsSwitched()
        {
            // Without an id the config ids are 11 and 12, so the new ids 0 and 1 must come from
            // the renumbering.
            DroneProcess first = StartDrone(11), second = StartDrone(12);
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.Count == 2));
            OpenFormation();
            // Discovery alone is not enough: both drones must also join UdpPlaneDict after the
            // formation screen opens.
            Assert.True(RunSeconds(12, () => GameMain.GameEntry.DroneMgr.UdpPlaneDict.Count == 2));
            Assert.True(RunSeconds(6, () => Show("FormationForm/m_FormationItemsParent").Contains("m_PlaneIdText: 12")));
            Do("click m_FormationItemPrefab(Clone)/m_BackgroundButton");
            // The light button is clicked on the detail panel of the first drone item.
            Do("click FormationForm/m_FormationDetailPanel/m_LightButton");
            RunSeconds(0.5f);
            // the adjust screen renumbers every drone from 0 and lights them
            Do("click FormationForm/m_AdjustButton");
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.Adjust)));
            Do("click AdjustForm/m_AdjustPlaneIdButton");
            Do("click AdjustForm/m_AdjustPlaneIdPanel/m_RandomIdButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            // The result is captured rather than asserted, so the test still leaves the formation
            // screen before checking it.
            bool renumbered = RunSeconds(4, () => Show("AdjustForm/m_AdjustPlaneIdPanel").Contains("m_TipsText: Drone IDs updated."));
            Do("click AdjustForm/m_AdjustPlaneIdPanel/m_UpdatePlaneIDPanel/m_ConfirmButton");
            Do("click AdjustForm/m_AdjustLightButton");
            Do("click AdjustForm/m_AdjustLightPanel/m_LightOffButton");
            RunSeconds(0.5f);
            Do("click AdjustForm/m_ReturnButton");
            LeaveFormation();

            Assert.Contains("CMD_DISABLE_LED", first.Output + second.Output);
            // the new ids count from 0, each drone acking its own with the result the screen reads as done
            string[] changed = new[] { first.Output, second.Output }.Select(o => o.Substring(o.LastIndexOf("CMD_CHANGE_ID", StringComparison.Ordinal))).ToArray();
            Assert.Contains(changed, c => c.StartsWith("CMD_CHANGE_ID -> id 0 ") && c.Contains("ack result 1"));
            // Which drone gets 0 and which gets 1 is not fixed, so each id only has to appear in
            // one of the two logs.
            Assert.Contains(changed, c => c.StartsWith("CMD_CHANGE_ID -> id 1 ") && c.Contains("ack result 1"));
            Assert.Contains("CMD_SET_RGB OFF", first.Output);
            Assert.Contains("CMD_SET_RGB OFF", second.Output);
            Assert.True(renumbered);
        }
        [Fact]
        public void DanceIsUploadedCheckedThenTheDronesTakeOffInTimeAndLand()
        {
            // Ids 0 and 1 are given to the two drones, one for each place of the two-drone dance.
            DroneProcess first = StartDrone(13, 0), second = StartDrone(14, 1);
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.Count == 2));
            OpenFormation();
            Assert.True(RunSeconds(12, () => GameMain.GameEntry.DroneMgr.UdpPlaneDict.Count == 2));
            DownloadAndChooseFirstDance();
            // the dance is chosen once its files are all unpacked
            Assert.True(RunSeconds(5, () => { Do("click \"m_StoreItem 0/m_BackgroundButton\""); return !GameMain.GameEntry.UI.HasUIForm(UIFormId.Store); }));
            // the upload button shows once every drone is ready
            Assert.True(RunSeconds(10, () => Start.Commands.Find("FormationForm/m_UploadButton").activeInHierarchy));
            Do("click FormationForm/m_UploadButton");
            Assert.True(RunSeconds(8, () => Show("FormationForm/m_FormationLargeDialog").Contains("Circle Dance (2 drones): 2 succeeded, 0 failed.")));
            Do("click FormationForm/m_FormationLargeDialog/m_ConfirmButton");
            // After the upload each plane's DanceName must equal the dance's file id, 1001.
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.DroneMgr.UdpPlaneDict.Values.All(p => p.DanceName == "1001")));
            // a drone low on battery fails the hardware check; charged, the check passes
            second.Type("battery 5");
            // The app must see the low battery before the check starts, or the check would still
            // read the old value.
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.DroneMgr.UdpPlaneDict.Values.Any(p => p.BatteryVolume == 5)));
            RunSeconds(0.5f);
            Do("click FormationForm/m_TakeOffCheckButton");
            Do("click FormationForm/m_ConfirmPlacementButton");
            // each drone blinks its number in turn, then the check's result
            Assert.True(RunSeconds(5, () => Show("FormationForm/m_FormationLargeDialog").Contains("m_RetryButtonText: Check again")));
            string failedCheck = Show("FormationForm/m_FormationLargeDialog");
            second.Type("battery 100");
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.DroneMgr.UdpPlaneDict.Values.All(p => p.BatteryVolume == 100)));
            RunSeconds(0.5f);
            // Check again and confirm placement are sent in one Do call.
            Do("click FormationForm/m_FormationLargeDialog/m_RetryButton", "click FormationForm/m_ConfirmPlacementButton");
            Assert.True(RunSeconds(5, () => Show("FormationForm/m_FormationLargeDialog").Contains("m_RetryButtonText: Check again")));
            string passedCheck = Show("FormationForm/m_FormationLargeDialog");
            Do("click FormationForm/m_FormationLargeDialog/m_ConfirmButton");
            Assert.True(RunSeconds(2, () => Show("FormationForm/m_TipsText").Contains("m_TipsText: Check passed")));

            // a drone low on battery stops the take-off with the app's question
            second.Type("battery 5");
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.DroneMgr.UdpPlaneDict.Values.Any(p => p.BatteryVolume == 5)));
            RunSeconds(0.5f);
            Do("click FormationForm/m_TakeOffButton");
            Assert.True(RunSeconds(2, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.DialogForm)));
            string lowBattery = Show("DialogForm");
            DialogButton("m_CancelButton");
            RunSeconds(1);
            // The cancelled take-off must not have started the time sync on either drone.
            bool syncedBeforeCharge = (first.Output + second.Output).Contains("CMD_TIME_SYNC");
            second.Type("battery 100");
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.DroneMgr.UdpPlaneDict.Values.All(p => p.BatteryVolume == 100)));
            RunSeconds(0.5f);

            // time sync, the delay, then both take off at the same time and fly the dance; then they land
            Do("click FormationForm/m_TakeOffButton");
            Assert.True(RunSeconds(5, () => Show("FormationForm/m_FormationLargeDialog").Contains("Time sync done: 2 succeeded, 0 failed.")));
            Do("click FormationForm/m_FormationLargeDialog/m_ConfirmButton");
            // No countdown is shown before the take-off delay is confirmed.
            Assert.DoesNotContain("m_TakeOffCountDownText", Show("FormationForm"));
            Do("click FormationForm/m_ConfirmModifyTakeOffDelayButton");
            // After confirming, the countdown shows a single digit from 1 to 3.
            Assert.Matches("m_TakeOffCountDownText: [1-3]\n", Show("FormationForm"));
            Assert.True(RunSeconds(10, () => first.Output.Contains("flying the dance: status 4") && second.Output.Contains("flying the dance: status 4")));
            Assert.True(RunSeconds(3, () => Show("FormationForm/m_TakeOffButton").Contains("m_TakeOffButton/Text: Land")));
            Do("click FormationForm/m_TakeOffButton");
            string land = Show("DialogForm");
            DialogButton("m_ConfirmButton");
            Assert.True(RunSeconds(6, () => first.Output.Contains("landed: status 2") && second.Output.Contains("landed: status 2")));
            // The form must report no drone in flight before the test leaves.
            Assert.True(RunSeconds(10, () => !Form<FormationForm>(UIFormId.FormationForm).PilotInFlight));
            LeaveFormation();

            // entered again, the dance is already on both drones: the upload counts them as done
            OpenFormation();
            Assert.True(RunSeconds(12, () => GameMain.GameEntry.DroneMgr.UdpPlaneDict.Count == 2));
            Do("click FormationForm/m_StoreButton");
            Assert.True(RunSeconds(8, () => Show("StoreForm").Contains("m_StoreItem 0/m_DanceNameText: Circle Dance")));
            Assert.True(RunSeconds(5, () => { Do("click \"m_StoreItem 0/m_BackgroundButton\""); return !GameMain.GameEntry.UI.HasUIForm(UIFormId.Store); }));
            Assert.True(RunSeconds(10, () => Start.Commands.Find("FormationForm/m_UploadButton").activeInHierarchy));
            Do("click FormationForm/m_UploadButton");
            // The second upload must also report both drones succeeded, with the dance already
            // kept on them.
            Assert.True(RunSeconds(8, () => Show("FormationForm/m_FormationLargeDialog").Contains("Circle Dance (2 drones): 2 succeeded, 0 failed.")));
            Do("click FormationForm/m_FormationLargeDialog/m_ConfirmButton");
            LeaveFormation();

            Assert.Contains("Result1/Text: Hardware problem found", failedCheck);
            Assert.Contains("Result3/Text: All drones have the same dance", failedCheck);
            Assert.Contains("Result1/Text: Hardware normal", passedCheck);
            Assert.Contains("Result5/Text: QR positioning normal", passedCheck);
            Assert.Contains("m_MessageText: Drones 1 have low battery or are not ready. Continue?", lowBattery);
            Assert.False(syncedBeforeCharge);
            Assert.Contains("m_MessageText: Land the drone now?", land);
            foreach (DroneProcess drone in new[] { first, second })
            {
                string log = drone.Output;
                // Each index is the first appearance of a step in the drone's log, or -1 if it is
                // missing.
                int sync = log.IndexOf("CMD_TIME_SYNC", StringComparison.Ordinal), aux = log.IndexOf("CMD_AUX_SETUP", StringComparison.Ordinal),
                    prepare = log.IndexOf("CMD_PREPARE motors starting", StringComparison.Ordinal), takeOff = log.IndexOf("CMD_TAKEOFF at", StringComparison.Ordinal),
                    up = log.IndexOf("taking off: status 3", StringComparison.Ordinal), land9 = log.IndexOf("CMD_LAND landing: status 9", StringComparison.Ordinal);
                // Because sync is at least 0 and every later index is strictly greater, all six
                // steps must be present and in this order; the log is the failure message.
                Assert.True(sync >= 0 && sync < aux && aux < prepare && prepare < takeOff && takeOff < up && up < land9, log);
                // Both drones must report keeping dance 1001 at the same size of 7244 bytes.
                Assert.Contains("dance 1001 kept: 7244 bytes", log);
            }
        }
    }
}

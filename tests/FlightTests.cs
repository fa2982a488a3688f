/*
 * Tests single-drone flying by driving the running app through AppDriver: Do sends UI input, Show
 * returns a form's text dump and RunSeconds advances the app until a condition holds or the time
 * runs out. Each test starts from the login screen, since the constructor calls
 * LeaveDrivingToLogin. Each test leaves the app at login again through BackToLogin or Logout, so
 * the next test in the shared "app" collection starts from the same place. All tests share one
 * FlightDrone fixture: its Drone.Output log is searched for the commands the app sent, and
 * Drone.Type changes its state, such as the battery. The last two tests skip the drone and feed
 * MAVLink frames straight into MavlinkMessageMgr to check how the screens read acks and status
 * texts.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using GameMain;
using MAVLink;
using Modules.Communication;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>One activated drone stand-in for the flight tests, on 127.0.0.12.</summary>
    public sealed class FlightDrone : ActivatedDrone
    {
        /// <summary>
        /// Key under which the app lists this drone in DroneMgr.NetDeviceDict; tests wait for it
        /// there before logging in, and OpenDrivingScreen is given it.
        /// </summary>
        public const string Ip = "127.0.0.12";

        /// <summary>
        /// The third base argument begins with a comma, so it is a fragment appended inside a JSON
        /// object; here it sets WiFiMode to 2.
        /// </summary>
        public FlightDrone() : base(12, "flight", ", \"WiFiMode\": 2")
        {
        }
    }

    /// <summary>
    /// xUnit runs tests of one collection one after another, never in parallel, which these tests
    /// need because they all drive the same app and its UI state.
    /// </summary>
    [Collection("app")]
    public class FlightTests : IClassFixture<FlightDrone>
    {
        private readonly FlightDrone m_Drone;

        /// <summary>
        /// xUnit builds a new instance for every test, so LeaveDrivingToLogin runs before each one;
        /// the RunningApp parameter is taken but not stored.
        /// </summary>
        public FlightTests(RunningApp app, FlightDrone drone)
        {
            m_Drone = drone;
            LeaveDrivingToLogin();
        }

        /// <summary>
        /// Opens the driving screen for this class's drone address.
        /// </summary>
        private static void OpenDrivingScreen() => AppDriver.OpenDrivingScreen(FlightDrone.Ip);

        /// <summary>
        /// Take-off is a long press: the button is held down for 1.4 s before being released, then
        /// the fly text must read Hovering within 5 s; callers rely on the drone being airborne
        /// once this returns.
        /// </summary>
        private static void TakeOff()
        {
            Do("down AerialForm/m_TakeOffButton");
            RunSeconds(1.4f);
            Do("up AerialForm/m_TakeOffButton");
            Assert.True(RunSeconds(5, () => Show("AerialForm").Contains("m_FlyText: Hovering")));
        }

        // back to the menu with the drone on the ground, then the visitor logs out
        private static void BackToLogin()
        {
            // Forms are closed before the return button is clicked, and the menu must appear
            // within 5 s before the remaining forms are closed and the visitor logs out.
            CloseForms(true);
            Do("click AerialForm/m_ReturnButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            CloseForms();
            Logout();
        }

        [Fact]
        public void FlyTakesOffClimbsOnTheStickLandsAndRefusesTakeOffOnCriticalBattery()
        {
            // The drone starts on the ground, so a take-off from here ends hovering at 1 m.
            OpenDrivingScreen();
            TakeOff();
            Assert.Contains("m_HeightText: H: 1m", Show("AerialForm"));
            // the left stick held up climbs (throttle), released it hovers
            Do("down AerialForm/m_LeftStick");
            // The stick is pressed, dragged by (0, 40) and held for one second of app time before
            // release, so the throttle stays applied long enough for the height to rise.
            Do("drag AerialForm/m_LeftStick 0 40");
            RunSeconds(1);
            Do("up AerialForm/m_LeftStick");
            string climbed = Show("AerialForm/m_HeightText");
            // Example: a climbed text of "m_HeightText: H: 1.7m" splits on "H: " into "1.7m", then
            // on 'm' into "1.7", which passes the 1.5 m bound; the raw text is the failure
            // message.
            Assert.True(float.Parse(climbed.Split("H: ")[1].Split('m')[0]) >= 1.5f, climbed);
            // Clicking take-off while hovering asks for confirmation, and the confirm button lands
            // the drone back to Standby at 0 m.
            Do("click AerialForm/m_TakeOffButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(8, () => Show("AerialForm").Contains("m_FlyText: Standby")));
            Assert.Contains("m_HeightText: H: 0m", Show("AerialForm"));

            // The fixture's battery is set to 8, and the test waits until the power text shows it
            // before it presses take-off.
            m_Drone.Drone.Type("battery 8");
            Assert.True(RunSeconds(3, () => Show("AerialForm").Contains("m_PowerText: 8")));
            Do("down AerialForm/m_TakeOffButton");
            RunSeconds(1.4f);
            Do("up AerialForm/m_TakeOffButton");
            // The refusal is checked in the drone's own log, and the fly text must still read
            // Standby.
            Assert.True(RunSeconds(3, () => m_Drone.Drone.Output.Contains("take-off refused: battery 8% critical")));
            Assert.Contains("m_FlyText: Standby", Show("AerialForm"));
            // The battery is restored because the fixture is shared, and later tests take off with
            // it.
            m_Drone.Drone.Type("battery 100");
            BackToLogin();
        }

        [Fact]
        public void SpecialMotionIsRefusedOnTheGroundAndDoneInTheAir()
        {
            // On the ground a special motion must be refused with a height tip before the test
            // takes off and tries another.
            OpenDrivingScreen();
            Do("click AerialForm/m_OptionsButton");
            Do("click m_OptionsPanel/m_VerticalCircleButton");
            Do("click m_OptionsPanel/m_IntroducePanelConfirmButton");
            Assert.True(RunSeconds(3, () => Show("TipsForm").Contains("Fly higher than 1 before doing this move.")));
            TakeOff();
            Do("click AerialForm/m_OptionsButton");
            Do("click m_OptionsPanel/m_BounceButton");
            Do("click m_OptionsPanel/m_IntroducePanelConfirmButton");
            // While the bounce runs, the fly text reads Flying and the options button is disabled,
            // so no second motion can start.
            Assert.True(RunSeconds(1, () => Show("AerialForm").Contains("m_FlyText: Flying")));
            Assert.False(Start.Commands.Find("AerialForm/m_OptionsButton").GetComponent<Button>().interactable);
            // done: the drone acks when the motion ends, and the screen gives the options back
            Assert.True(RunSeconds(5, () => Start.Commands.Find("AerialForm/m_OptionsButton").GetComponent<Button>().interactable));
            // The token is any number; the drone must report the bounce ending at 100 cm and ack
            // it with result 1.
            Assert.Matches(@"CMD_BOUNCE \(token \d+\) done at 100 cm -> ack result 1", m_Drone.Drone.Output);
            Assert.True(RunSeconds(1, () => Show("AerialForm").Contains("m_FlyText: Hovering")));
            // emergency stop: the lock slider pulled to its end locks the motors
            Do("click AerialForm/m_LockButton");
            // The slider is set to its end value 1, then released; the release is what the lock
            // reacts to before the motors stop to Standby.
            Do("set AerialForm/m_LockSlider 1");
            Do("up AerialForm/m_LockSlider");
            Assert.True(RunSeconds(3, () => Show("AerialForm").Contains("m_FlyText: Standby")));
            BackToLogin();
        }

        [Fact]
        public void LevelCalibrationFromTheDrivingScreenIsDone()
        {
            // The driving screen is opened first so that a drone is linked when the level screen
            // sends its calibration.
            OpenDrivingScreen();
            // the level screen, as the settings' Control tab opens it
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.DeviationCalibratePanel);
            RunSeconds(0.5f);
            Do("click DeviationForm/m_CalibrateButton");
            // The "please wait" tip is shown right after the click, before the success tip arrives
            // within 4 s.
            Assert.Contains("Calibrating. Please wait.", Show("TipsForm"));
            Assert.True(RunSeconds(4, () => Show("TipsForm").Contains("Calibration succeeded.")));
            BackToLogin();
        }

        [Fact]
        public void AvoidanceScreenTurnsAvoidanceOnWhileOpenAndKeepsItsThresholds()
        {
            // This test goes through the menu rather than the driving screen: it waits for the
            // drone to be discovered, logs in as visitor and waits for the drone to be linked and
            // activated.
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.ContainsKey(FlightDrone.Ip)));
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.LinkedPlane != null && GameMain.GameEntry.DroneMgr.GetActivateStatus()));
            Do("click MenuForm/m_SettingButton");
            Do("click SettingsForm/m_ControlButton");
            Do("click m_ControlPanel/m_AvoidanceCalibrateButton");
            // Opening the avoidance screen turns avoidance on at the drone, and closing it turns
            // it off again.
            Assert.True(RunSeconds(3, () => m_Drone.Drone.Output.Contains("CMD_ENABLE_AVOIDANCE avoidance on")));
            Do("type AvoidanceForm/m_ForwardInputField 40");
            Do("type AvoidanceForm/m_RightInputField 150");
            Do("click AvoidanceForm/m_CalibrateButton");
            Do("click AvoidanceForm/m_CloseButton");
            Assert.True(RunSeconds(3, () => m_Drone.Drone.Output.Contains("CMD_DISABLE_AVOIDANCE avoidance off")));
            // kept on the phone: the screen opens again with them (150 held to 100)
            Do("click m_ControlPanel/m_AvoidanceCalibrateButton");
            string shown = Show("AvoidanceForm");
            Assert.Contains("m_ForwardInputField = \"40\"", shown);
            Assert.Contains("m_RightInputField = \"100\"", shown);
            // The app is on the settings screens here, not the driving screen, so forms are closed
            // and the visitor logs out instead of calling BackToLogin.
            CloseForms();
            Logout();
        }

        [Fact]
        public void HeadingIsSentToTheDronesOnTheGroundAndRefusedWhileOneFlies()
        {
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.ContainsKey(FlightDrone.Ip)));
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.LinkedPlane != null && GameMain.GameEntry.DroneMgr.GetActivateStatus()));
            Do("click MenuForm/m_FormationButton");
            // The formation procedure must be running with exactly this one drone in UdpPlaneDict
            // before the heading form is opened for it.
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMain && GameMain.GameEntry.DroneMgr.UdpPlaneDict.Count == 1));
            // the stations' heading button opens it with the formation's procedure
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.OpenAngleForm, GameMain.GameEntry.Procedure.CurrentProcedure);
            RunSeconds(0.5f);
            Do("type CourseForm/m_CourseInputField 90");
            Do("click CourseForm/m_CourseButton");
            Assert.Contains("Heading set.", Show("TipsForm"));
            // A heading on the ground is sent to the drone with origin 0,0,0 and the typed yaw,
            // and the procedure's Yaw keeps 90.
            Assert.True(RunSeconds(3, () => m_Drone.Drone.Output.Contains("CMD_AUX_SETUP origin 0,0,0 yaw 90")));
            Assert.Equal(90, ((ProcedureMain)GameMain.GameEntry.Procedure.CurrentProcedure).Yaw);

            // the drone taken off from its detail panel: the heading is refused
            int logged = m_Drone.Drone.Output.Length;
            // Only output after this point is searched, so the hovering line must come from this
            // take-off and not an earlier one.
            Do("click m_FormationItemPrefab(Clone)/m_BackgroundButton");
            Do("click FormationForm/m_FormationDetailPanel/m_TakeOffButton");
            Assert.True(RunSeconds(5, () => m_Drone.Drone.Output.Substring(logged).Contains("hovering at 100 cm") && GameMain.GameEntry.DroneMgr.PilotInFlight(true)));
            Do("type CourseForm/m_CourseInputField 180");
            Do("click CourseForm/m_CourseButton");
            Assert.Contains("The drone is busy or flying. Please land it and try again.", Show("TipsForm"));
            // The whole log is searched here, so a refused heading must never have reached the
            // drone.
            Assert.DoesNotContain("yaw 180", m_Drone.Drone.Output);
            Do("click CourseForm/m_ReturnButton");
            // The same take-off button on the detail panel lands the drone, and PilotInFlight must
            // turn false within 6 s.
            Do("click m_FormationItemPrefab(Clone)/m_BackgroundButton");
            Do("click FormationForm/m_FormationDetailPanel/m_TakeOffButton");
            Assert.True(RunSeconds(6, () => !GameMain.GameEntry.DroneMgr.PilotInFlight(true)));
            ((ProcedureMain)GameMain.GameEntry.Procedure.CurrentProcedure).GotoMenu();
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            CloseForms();
            Logout();
        }

        // the rules: how the screens read the drone's acks and calibration steps (frames as they come off the link)

        private static readonly IPEndPoint s_From = new IPEndPoint(IPAddress.Parse("127.0.0.13"), 8888);

        // the screen shows the text within a second (frames are read on the next frames)
        private static void Shows(string path, string text) => Assert.True(RunSeconds(1, () => Show(path).Contains(text)), Show(path));

        private static void Receive<T>(T message) where T : struct
        {
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(MavlinkCUtil.GenerateMAVLinkPacket(message, 13, false), s_From);
            RunSeconds(0.1f);
        }

        /// <summary>
        /// The text is written into a zero-filled 50-byte field, so shorter texts end in zeros; a
        /// text longer than 50 bytes would make GetBytes throw, and text.Length counts characters,
        /// which equals bytes only for ASCII like every text used here.
        /// </summary>
        private static void StatusText(ushort id, string text)
        {
            var bytes = new byte[50];
            Encoding.UTF8.GetBytes(text, 0, text.Length, bytes, 0);
            Receive(new mavlink_statustext_t { id = id, text = bytes });
        }

        [Fact]
        public void AckResultsReadAsFailureOnlyWhereEachScreenSaysSo()
        {
            // the driving screen: 241 height out of range, 242 not high enough (30 for a flip or bounce), else done
            GameMain.GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("AerialForm"), "Default");
            RunSeconds(0.5f);
            Receive(new mavlink_formation_cmd_ack_t(1, 13, (byte)MAV_FORM_CMD.CMD_CIRCLE, 241, 0));
            Shows("TipsForm", "The flight height must be between 0.5 m and 3 m.");
            Receive(new mavlink_formation_cmd_ack_t(2, 13, (byte)MAV_FORM_CMD.CMD_FLIP, 242, 0));
            Shows("TipsForm", "Fly higher than 30 before doing this move.");
            // The options button is disabled by hand so that the result-1 ack that follows can be
            // seen to enable it again.
            Start.Commands.Find("AerialForm/m_OptionsButton").GetComponent<Button>().interactable = false;
            Receive(new mavlink_formation_cmd_ack_t(3, 13, (byte)MAV_FORM_CMD.CMD_YAW_TURN, 1, 0));
            // No wait is needed here because Receive has already run the app for 0.1 s.
            Assert.True(Start.Commands.Find("AerialForm/m_OptionsButton").GetComponent<Button>().interactable);
            CloseForms();

            // the level screen: 1 accepted (nothing shown), 0xff busy, anything else shown as done
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.DeviationCalibratePanel);
            // The level screen is given 3 s after opening before any ack arrives.
            RunSeconds(3);
            Receive(new mavlink_formation_cmd_ack_t(4, 13, (byte)MAV_FORM_CMD.CMD_ENTER_CALLEVEL, 1, 0));
            // A shown tip would list child paths under "TipsForm/", so their absence means the
            // accepted ack showed nothing.
            Assert.DoesNotContain("TipsForm/", Show("TipsForm"));
            Receive(new mavlink_formation_cmd_ack_t(5, 13, (byte)MAV_FORM_CMD.CMD_ENTER_CALLEVEL, 0xff, 0));
            Shows("TipsForm", "The device is busy. Please try again later.");
            CloseForms();
        }

        [Fact]
        public void CalibrationStepsFollowTheDronesStatusTextsAndAFailedStepStartsOver()
        {
            // the app reads the drone's status texts only while a drone is linked: the menu links it, and it stays after logout
            if (GameMain.GameEntry.DroneMgr.LinkedPlane == null)
            {
                Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.ContainsKey(FlightDrone.Ip)));
                Do("click LoginForm/m_VisitorLoginButton");
                Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.LinkedPlane != null));
                Logout();
            }
            // The device carries the same address as the injected frames, so the calibration
            // screens opened for it read those frames.
            var device = new NetDevice(IPAddress.Parse("127.0.0.13"), new mavlink_broadcast_plane_status_t { sn = Encoding.UTF8.GetBytes("SN13"), ip = Encoding.UTF8.GetBytes("127.0.0.13") });
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.IMUCalibratePanel, device);
            RunSeconds(0.5f);
            StatusText(38, "acc_cal_hold_still");
            // Status text id 38 starts the six-step accelerometer calibration at step 1.
            Shows("CalibrateForm", "m_TipsText: Step 1/6");
            StatusText(39, "acc_cal_side_0_ok");
            // Each side-ok text (id 39) moves one step on, whichever side it names: two of them
            // take step 1 to step 3.
            StatusText(39, "acc_cal_side_3_ok");
            Shows("CalibrateForm", "m_TipsText: Step 3/6");
            StatusText(41, "acc_cal_failed");
            Shows("CalibrateForm", "m_TipsText: Calibration failed.");
            // Id 41 marks the calibration failed and turns the button into Recalibrate.
            Assert.Contains("m_CalibrateButton/Text: Recalibrate", Show("CalibrateForm"));
            StatusText(39, "acc_cal_side_0_ok");
            // After the failure the count starts over, so one side-ok now gives step 2, not step
            // 4.
            Shows("CalibrateForm", "m_TipsText: Step 2/6");
            // a status text of another screen's steps is not read here
            StatusText(141, "level_cal_ok");
            Shows("CalibrateForm", "m_TipsText: Step 2/6");
            CloseForms();

            // the compass: level done (4) turns to the upright step, 51 fails, 50 passes
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.FormationMagnetometerCalibrationForm, device);
            RunSeconds(0.5f);
            // The compass screen starts on the level step without any status text.
            Shows("MagnetometerForm", "m_TipsText: Hold the drone level and turn it slowly.");
            StatusText(4, "mag_cal_level_ok");
            Shows("MagnetometerForm", "m_TipsText: Hold the drone upright and turn it slowly.");
            StatusText(51, "mag_cal_failed");
            Shows("MagnetometerForm", "m_TipsText: Magnetometer calibration failed. Please try again.");
            StatusText(50, "mag_cal_passed");
            // After the pass text the button reads Calibrate again, ready for a new run.
            Shows("MagnetometerForm", "m_CalibrateButtonText: Calibrate");
            CloseForms();
        }
    }
}

/*
 * Drives the settings screens through the driver's click, type, set and drag commands, then checks
 * what the app stores and what a linked drone process prints. Tests that need a drone write its
 * state file into a per-instance temporary folder, start the process, wait until the app discovers
 * it at 127.0.0.N, and link it through DeviceForm. The constructor records the forms already
 * loaded and makes sure TipsForm is open, because tip texts are asserted. Dispose closes every
 * form opened since then, unlinks and stops the drone, and waits until the manager lists no
 * devices. Several tests put the shared app's settings back before asserting, so a failed check
 * does not leave them changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using GameFramework.Localization;
using GameMain;
using MAVLink;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>The settings screen's jobs, typed on the screens against a linked drone stand-in.</summary>
    [Collection("app")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format is 32 hex digits without hyphens, which gives each test instance
        /// its own folder for drone state files.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "drone-tests-settings-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set only by LinkDrone. It stays null in tests without a drone, and Dispose uses that to
        /// skip the drone teardown.
        /// </summary>
        private DroneProcess m_Drone;
        /// <summary>
        /// CloseForms never closes these forms, and Dispose closes TipsForm only when it is not
        /// among them.
        /// </summary>
        private readonly UnityGameFramework.Runtime.UIForm[] m_OpenBefore;

        public SettingsTests(RunningApp app)
        {
            // the tips show on TipsForm, which the app opens at its start
            m_OpenBefore = GameMain.GameEntry.UI.GetAllLoadedUIForms();
            if (!GameMain.GameEntry.UI.HasUIForm(UIFormId.TipsForm)) GameMain.GameEntry.UI.OpenUIForm(UIFormId.TipsForm);
            // The 0.3 seconds let a TipsForm opened here finish loading before the first tip text
            // is read.
            RunSeconds(0.3f);
        }

        public void Dispose()
        {
            // Forms are closed first, before the drone is unlinked and its process stopped.
            CloseForms();
            // Closes TipsForm only if this instance opened it; a TipsForm that was already loaded
            // stays open.
            if (!m_OpenBefore.Any(f => f.Logic is TipsForm)) GameMain.GameEntry.UI.CloseUIForm(GameMain.GameEntry.UI.GetUIForm(UIFormId.TipsForm).UIForm);
            if (m_Drone == null) return;
            // The drone is disconnected through the manager while its process is still running,
            // and only then is the process disposed.
            if (Drones.LinkedPlane != null) Drones.Disconnect(Drones.LinkedPlane.NetDevice, 1);
            m_Drone.Dispose();
            // Waits up to eight seconds for the device dictionary to empty, so the next test does
            // not find this drone still listed.
            RunSeconds(8, () => Drones.NetDeviceDict.IsEmpty);
        }

        private static DroneManager Drones => GameMain.GameEntry.DroneMgr;

        /// <summary>
        /// Each command list in this class is passed to DoThen with the same 0.2 value.
        /// </summary>
        private static void Do(params string[] lines) => DoThen(0.2f, lines);

        private void CloseForms()
        {
            // Keeps the forms loaded at construction and any TipsForm, so tip texts can still be
            // read after a step closes the screens.
            CloseFormsBut(f => m_OpenBefore.Contains(f) || f.Logic is TipsForm);
        }

        // an activated drone at 127.0.0.LAST (its state file written as the drone keeps it), linked by hand in DeviceForm
        private DroneProcess LinkDrone(int last, string state = "")
        {
            Directory.CreateDirectory(m_Dir);
            // Doubled braces are literal JSON braces, and last:D2 pads to two digits, so drone 21
            // gets an SN ending "21" and drone 5 would get "05". The optional state text is
            // inserted right after the last field, so it must begin with a comma.
            File.WriteAllText(Path.Combine(m_Dir, $"drone{last}.json"),
                $"{{\"SN\":\"2508050000{last:D2}\",\"Id\":{last},\"Name\":\"Hula-000{last:D2}\",\"Activated\":true,\"ActivateTime\":\"2026-12-01 10:00:00\"{state}}}");
            // The process reads its state from the file just written in m_Dir.
            m_Drone = new DroneProcess(last, m_Dir);
            string ip = "127.0.0." + last;
            // The device list item only exists once discovery has added the drone's IP, so linking
            // waits up to ten seconds for that.
            Assert.True(RunSeconds(10, () => Drones.NetDeviceDict.ContainsKey(ip)));
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.DeviceForm);
            RunSeconds(1);
            // Clicks the cloned list item, then the link button. Linking counts as done only when
            // LinkedPlane reports this drone's address.
            Do("click m_DeviceItemPrefab(Clone)", "click DeviceForm/m_FightOrUnfightButton");
            Assert.True(RunSeconds(5, () => Drones.LinkedPlane?.IPAddressString == ip));
            // Closes DeviceForm so each test's own screens open over only the forms kept by
            // CloseForms.
            CloseForms();
            return m_Drone;
        }

        private void OpenSettings(string panelButton)
        {
            // The form id is SettingForm, while the driver's paths start at the SettingsForm
            // object. The one-second run lets the form load before its tab button named by
            // panelButton is clicked.
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.SettingForm);
            RunSeconds(1);
            Do("click SettingsForm/" + panelButton);
        }

        // the user's folder under the app's data (NullValue for a visitor)
        private static string UserFolder()
        {
            string uid = GameMain.GameEntry.ExternalData.UserDetailInfo.uid;
            // A null or empty uid both map to the NullValue folder.
            return Path.Combine(Application.persistentDataPath, string.IsNullOrEmpty(uid) ? "NullValue" : uid);
        }

        /// <summary>
        /// Polls the drone's accumulated output, for three seconds by default. Text printed earlier
        /// in the test also matches.
        /// </summary>
        private bool DroneSaid(string text, float seconds = 3) => RunSeconds(seconds, () => m_Drone.Output.Contains(text));

        [Fact]
        public void ApWiFiPasswordTooShortIsRefusedThenTheDroneTakesNameChannelAndBand()
        {
            LinkDrone(21);
            OpenSettings("m_SystemButton");
            // The five-character password "sky12" is typed first; it must be refused with a tip
            // and never reach the drone.
            Do("click m_APWiFiGroup/m_APWiFiButton", "type m_ModifyAPWiFiPanel/m_APWiFiNameInputField Falcon1",
                "type m_ModifyAPWiFiPanel/m_APWiFiPasswordInputField sky12", "click m_ModifyAPWiFiPanel/m_ConfirmModifyWiFiButton");
            Assert.Contains("The password needs at least 8 characters.", Show("TipsForm"));
            Do("type m_ModifyAPWiFiPanel/m_APWiFiPasswordInputField skyline88", "click m_ModifyAPWiFiPanel/m_ConfirmModifyWiFiButton");
            // An ack result 0 in the drone's line marks the name and eight-or-more-character
            // password as taken.
            Assert.True(DroneSaid("wifi set type 1: name \"Hula-Falcon1\" password \"skyline88\" -> ack result 0"));
            // Checks that the refused password never appeared in anything the drone printed.
            Assert.DoesNotContain("sky12", m_Drone.Output);

            // the channel scan lists the band's channels; one is chosen
            Do("click m_WiFiChannelGroup/m_SwitchChannelButton");
            // The test expects item 010 to show channel 11, and selecting item 005 to send channel
            // 6: in both cases the channel is one more than the item index.
            Assert.True(RunSeconds(4, () => Show("m_APWiFiChannelPanel").Contains("ChannelInfoItem@010/m_ChannelIDText: 11")));
            Assert.Contains("m_BandText: 2.4GHz", Show("m_APWiFiChannelPanel"));
            Do("click ChannelInfoItem@005/m_ChannelSelectButton");
            Assert.True(DroneSaid("wifi channel 6 in mode 0"));
            Assert.True(RunSeconds(5, () => Show("m_APWiFiChannelPanel").Contains("Channel switch finished.")));
            // The finish dialog inside the channel panel is closed before the band group is used.
            Do("click m_APWiFiChannelPanel/m_ConfirmSwitchChannelDialogButton");

            // 5.8 GHz: the band the drone announces is the one shown selected
            Do("click m_WiFiBandGroup/m_WiFi58GBandButton", "click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(4, () => Show("m_WiFiBandGroup").Contains("m_WiFi58GBandButton <m_SelectedSprite>")));
            // After the switch, the linked plane's WiFiMode is expected to be 1 and the app's
            // WiFiHighBand setting true.
            Assert.Equal(1, Drones.LinkedPlane.WiFiMode);
            Assert.True(GameMain.GameEntry.Setting.GetBool("WiFiHighBand"));
        }

        [Fact]
        public void RouterSetThroughConnectFormThenStationModeHidesTheDronesOwnWiFi()
        {
            LinkDrone(22);
            // The developer flag is saved here and restored in finally, so it comes back even when
            // an assertion fails.
            bool developer = Drones.DeveloperMode;
            Drones.DeveloperMode = true;
            try
            {
                GameMain.GameEntry.UI.OpenUIForm(UIFormId.ConnectForm);
                RunSeconds(1);
                // The switch to station mode is tried once before any router has been given to the
                // drone.
                Do("click ConnectForm/m_RouterConnectButton", "click ConnectForm/m_ModifyDeviceWifiButton", "click ConnectForm/m_SwitchSTAModeButton");
                // no router known yet: the drone stays an AP (result 0, read as a failure)
                Assert.True(DroneSaid("wifi to station mode (router \"\") (token"));
                // Waits up to two seconds for the switch-failure tip.
                Assert.True(RunSeconds(2, () => Show("TipsForm").Contains("STA模式切换失败")));
                // The router name and password typed here reach the drone, which answers with ack
                // result 0.
                Do("type ConnectForm/m_RouteNameInputField HomeNet", "type ConnectForm/m_RoutePwdInputField router123", "click ConnectForm/m_ModifyWifiButton");
                Assert.True(DroneSaid("router set: name \"HomeNet\" password \"router123\" -> ack result 0"));
                // Reading the Wi-Fi back from the drone must fill the password field with the
                // value the drone holds.
                Do("click ConnectForm/m_ModifyRouterWifiButton", "click ConnectForm/m_ModifyDeviceWifiButton", "click ConnectForm/m_GetWifiButton");
                Assert.True(RunSeconds(2, () => Show("ConnectForm/m_RoutePwdInputField").Contains("= \"router123\"")));
                Do("click ConnectForm/m_SwitchSTAModeButton");
                // After the second switch, the linked plane announces WiFiMode 2.
                Assert.True(RunSeconds(3, () => Drones.LinkedPlane.WiFiMode == 2));
                Assert.Contains("wifi \"Hula-00022\"", WaitStatus());
                CloseForms();
                OpenSettings("m_SystemButton");
                // While the drone is in mode 2, the system panel hides the AP Wi-Fi, band and
                // channel groups.
                Assert.False(Start.Commands.Find("m_SystemPanel/m_APWiFiGroup").activeSelf);
                Assert.False(Start.Commands.Find("m_SystemPanel/m_WiFiBandGroup").activeSelf);
                Assert.False(Start.Commands.Find("m_SystemPanel/m_WiFiChannelGroup").activeSelf);
            }
            finally
            {
                Drones.DeveloperMode = developer;
            }
        }

        // the drone's console "status" line (its own name kept apart from the router's)
        private string WaitStatus()
        {
            // Types "status" to the drone and waits up to three seconds for its line. The whole
            // output is returned, so the caller's check can also match earlier lines.
            m_Drone.Type("status");
            RunSeconds(3, () => m_Drone.Output.Contains("mode 2 channel"));
            return m_Drone.Output;
        }

        [Fact]
        public void DroneSettingsAreKeptByTheDroneAndShownAgainAfterAWrongDeveloperPassword()
        {
            LinkDrone(23);
            OpenSettings("m_VideoButton");
            // Picking high frequency asks for confirmation; the drone logs anti-flicker 3.
            Do("click m_VideoPanel/m_HighFrequencyButton", "click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(DroneSaid("anti-flicker 3"));
            // developer mode: five taps show it; the wrong password leaves it off
            Do("click m_MultipleGroup/m_MultipleButton", "click m_MultipleGroup/m_MultipleButton", "click m_MultipleGroup/m_MultipleButton",
                "click m_MultipleGroup/m_MultipleButton", "click m_MultipleGroup/m_MultipleButton",
                "click m_DeveloperGroup/m_DeveloperModeButton", "type m_DeveloperGroup/m_PasswordInputField 12345678", "click m_DeveloperGroup/m_DeveloperModeButton");
            // The wrong password leaves the toggle showing its off sprite, and the manager's
            // DeveloperMode stays false.
            Assert.Contains("m_DeveloperModeButton <m_ToggleOffSprite>", Show("m_VideoPanel/m_DeveloperGroup"));
            Assert.False(Drones.DeveloperMode);

            // Five control choices are clicked in order, with avoidance last. The test waits for
            // the avoidance line before asking the drone for its status.
            Do("click SettingsForm/m_ControlButton", "click m_MovingSpeedGroup/m_HighSpeedButton", "click m_ControlPanel/m_LowSensitivityButton",
                "click m_ControlPanel/m_FastLandingButton", "click m_ControlPanel/m_LowLightIntensityButton", "click m_ControlPanel/m_AvoidanceButton");
            Assert.True(DroneSaid("CMD_ENABLE_AVOIDANCE avoidance on"));
            m_Drone.Type("status");
            // The status line reports all five values as the drone holds them.
            Assert.True(DroneSaid("speed 3 yaw rate 1 landing 1 brightness 1 leds on avoidance on"));
            CloseForms();

            OpenSettings("m_ControlButton");
            // The panel text is captured before the defaults are restored. The assertions then
            // check the reopened screen while the shared app is already set back.
            string shown = Show("SettingsForm/m_ControlPanel");
            OpenSettingsBackToDefaults();
            Assert.Contains("m_HighSpeedButton <m_SelectedSprite>", shown);
            Assert.Contains("m_LowSensitivityButton <m_SelectedSprite>", shown);
            Assert.Contains("m_FastLandingButton <m_SelectedSprite>", shown);
            Assert.Contains("m_LowLightIntensityButton <m_SelectedSprite>", shown);
            Assert.Contains("m_AvoidanceButton <m_ToggleOnSprite>", shown);
        }

        // the shared app's settings as they were
        private void OpenSettingsBackToDefaults()
        {
            // Reverts each control choice and the video frequency. The avoidance button is clicked
            // again to toggle it back off.
            Do("click m_MovingSpeedGroup/m_MediumSpeedButton", "click m_ControlPanel/m_MediumSensitivityButton", "click m_ControlPanel/m_SlowLandingButton",
                "click m_ControlPanel/m_MediumLightIntensityButton", "click m_ControlPanel/m_AvoidanceButton",
                "click SettingsForm/m_VideoButton", "click m_VideoPanel/m_LowFrequencyButton", "click DialogForm/Mode2/m_ConfirmButton");
        }

        [Fact]
        public void LanguageSwitchLoadsThatDictionaryAndIsKept()
        {
            OpenSettings("m_SystemButton");
            // The "set" command turns on the Russian toggle in the language list before
            // confirming.
            Do("click m_SystemPanel/m_LanguageButton", "set m_ChangeLanguagePanel/m_Parent/Russian true", "click m_ChangeLanguagePanel/m_ConfirmButton");
            RunSeconds(1);
            // The language and the stored setting are read before switching back to English, so a
            // failed assertion still leaves the app in English.
            Language language = GameMain.GameEntry.Localization.Language;
            string saved = GameMain.GameEntry.Setting.GetString("Setting.Language");
            // the Russian dictionary is a blank placeholder: its texts are missing keys
            string button = Show("m_SystemPanel/m_LanguageButton");
            Do("click m_SystemPanel/m_LanguageButton", "set m_ChangeLanguagePanel/m_Parent/English true", "click m_ChangeLanguagePanel/m_ConfirmButton");
            RunSeconds(1);
            Assert.Equal(Language.Russian, language);
            Assert.Equal("Russian", saved);
            Assert.Contains("<NoKey>12231", button);
            // After switching back, both the stored setting and the button text must be English
            // again.
            Assert.Equal("English", GameMain.GameEntry.Setting.GetString("Setting.Language"));
            Assert.Contains("m_LanguageButton/Text: English", Show("m_SystemPanel/m_LanguageButton"));
        }

        [Fact]
        public void MutedMusicAndSoundAreKeptAndApplied()
        {
            OpenSettings("m_SystemButton");
            // Both mute toggles are clicked. The stored settings and the sound groups' Mute flags
            // are read at once, then the toggles are clicked back before anything is asserted.
            Do("click m_SystemPanel/m_MusicButton", "click m_SystemPanel/m_SoundButton");
            bool music = GameMain.GameEntry.Setting.GetBool("Setting.MusicMuted");
            bool ui = GameMain.GameEntry.Setting.GetBool("Setting.UISoundMuted");
            bool applied = GameMain.GameEntry.Sound.GetSoundGroup("Music").Mute && GameMain.GameEntry.Sound.GetSoundGroup("UISound").Mute;
            CloseForms();
            // The panel is reopened so the shown toggle state comes from the stored setting rather
            // than from the open form.
            OpenSettings("m_SystemButton");
            string shown = Show("m_SystemPanel/m_MusicButton");
            Do("click m_SystemPanel/m_MusicButton", "click m_SystemPanel/m_SoundButton");
            Assert.True(music && ui && applied);
            Assert.Contains("m_MusicButton <m_ToggleOffSprite>", shown);
            // Unmuting must also reach the music sound group, not just the setting.
            Assert.False(GameMain.GameEntry.Sound.GetSoundGroup("Music").Mute);
        }

        [Fact]
        public void CustomStickLayoutIsSavedInTheUsersFolderAndReadBack()
        {
            string file = Path.Combine(UserFolder(), "CustomSettings.json");
            // Deleting the file and reloading starts the test from the app's default custom
            // settings.
            if (File.Exists(file)) File.Delete(file);
            GameMain.GameEntry.ExternalData.LoadCustomSettings();
            OpenSettings("m_ControlButton");
            // The test expects a drag of (120, 40) on the left stick to save it at (380, 300).
            Do("click m_ButtonsLayoutGroup/m_CustomButton", "drag m_CustomStickPanel/m_LeftStickRect 120 40", "click m_CustomStickPanel/m_SaveButton");
            string saved = File.ReadAllText(file);
            // Reloading parses the saved file back into CustomSettings. The file is then deleted
            // and reloaded again, so the shared app returns to its defaults before the assertions
            // run.
            GameMain.GameEntry.ExternalData.LoadCustomSettings();
            CustomSettings read = GameMain.GameEntry.ExternalData.CustomSettings;
            File.Delete(file);
            GameMain.GameEntry.ExternalData.LoadCustomSettings();
            Assert.Contains("\"LeftStickAnchoredPositionX\":380,\"LeftStickAnchoredPositionY\":300", saved);
            // Positions are cast to int so they compare as whole numbers; the right stick's X is
            // expected to read -260.
            Assert.Equal((380, 300, -260), ((int)read.LeftStickAnchoredPositionX, (int)read.LeftStickAnchoredPositionY, (int)read.RightStickAnchoredPositionX));
        }

        [Fact]
        public void FlightLogIsDownloadedAndTheConsoleShowsTheDronesAnswer()
        {
            LinkDrone(24);
            // The DeveloperMode setting is saved and restored in finally, with a default of false
            // when it is absent.
            bool developer = GameMain.GameEntry.Setting.GetBool("DeveloperMode", false);
            GameMain.GameEntry.Setting.SetBool("DeveloperMode", true);
            try
            {
                OpenSettings("m_FirmwareButton");
                Assert.True(RunSeconds(3, () => Show("m_FlightLogItemParent").Contains(".log")));
                // The name comes from the first log item's text and is then used as the downloaded
                // file's name.
                string name = Start.Commands.Find("m_FlightLogItemParent/m_FlightLogItemPrefab/m_LogNameText").GetComponent<Text>().text;
                Do("click m_FlightLogItemParent/m_FlightLogItemPrefab/m_DownloadButton");
                // The download is expected in the log subfolder of the user's folder, under the
                // same name.
                string file = Path.Combine(UserFolder(), "log", name);
                Assert.True(RunSeconds(3, () => File.Exists(file) && Show("m_FlightLogItemParent").Contains("Downloaded")));
                // The downloaded file must contain the drone's own log line about the TCP link.
                Assert.Contains("tcp link from", File.ReadAllText(file));

                // Sends "version" through the console panel; the drone's reply must appear in the
                // panel's log group.
                Do("click SettingsForm/m_ConsoleButton", "type m_ConsolePanel/m_ConsoleInputField version", "click m_ConsolePanel/m_SendButton");
                Assert.True(RunSeconds(3, () => Show("m_ConsolePanel/m_FilghtLogGroup").Contains("system 1507 firmware 1150 SN 250805000024")));
            }
            finally
            {
                GameMain.GameEntry.Setting.SetBool("DeveloperMode", developer);
                CloseForms();
                Drones.DeveloperMode = developer;
            }
        }

        // the rule the Wi-Fi screens rest on: every announcement refreshes the drone's Wi-Fi mode and power

        [Fact]
        public void AnnouncedWiFiModeAndPowerAreKeptWhileTheLinkIsUnchanged()
        {
            // The device is created from an announcement with wifi_power 1. The same value's
            // wifi_mode and wifi_power are then changed before it is passed to Update.
            var announce = new mavlink_broadcast_plane_status_t { sn = Encoding.UTF8.GetBytes("SN1"), ip = Encoding.UTF8.GetBytes("127.0.0.9"), bind_client = 1, wifi_power = 1 };
            var device = new NetDevice(IPAddress.Parse("127.0.0.9"), announce);
            announce.wifi_mode = 1;
            announce.wifi_power = 0;
            // With sn, ip and bind_client unchanged, Update is expected to return 0 while still
            // taking the new mode 1 and power 0.
            Assert.Equal(0, device.Update(announce));
            Assert.Equal(1, device.WiFiMode);
            Assert.Equal(0, device.WiFiPower);
        }
    }
}

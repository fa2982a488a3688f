/*
 * Drives the running app end to end to check app and firmware updates: each test sends a publish
 * command to the web API process, clicks through the settings and upgrade forms by their object
 * paths, and checks the saved files' md5 and the lines the drone process prints. All tests share
 * one RunningApp through the "app" collection, so each instance records the UI forms loaded at
 * construction and closes every other form on Dispose, then unlinks and stops its own drone
 * process. LinkDrone must come before any firmware step, and DownloadFirmwareInPanel before the
 * panel's upgrade button.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using GameMain;
using UnityEngine;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>The app's new version and the drone's firmware: published on the web API stand-in, downloaded, checked and installed.</summary>
    [Collection("app")]
    public class UpdateTests : IDisposable
    {
        private readonly RunningApp m_App;
        /// <summary>
        /// Each instance gets its own temp directory, so drone config files from one test never mix
        /// with another's.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "drone-tests-update-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Snapshot of the forms already loaded; Dispose keeps these open and closes the rest.
        /// </summary>
        private readonly UnityGameFramework.Runtime.UIForm[] m_OpenBefore;
        /// <summary>
        /// Stays null unless LinkDrone ran; Dispose uses that to skip the drone teardown.
        /// </summary>
        private DroneProcess m_Drone;

        public UpdateTests(RunningApp app)
        {
            m_App = app;
            m_OpenBefore = GameMain.GameEntry.UI.GetAllLoadedUIForms();
            // TipsForm must be loaded for Show("TipsForm") to read messages such as the
            // damaged-installer tip; the 0.3 s lets it open.
            if (!GameMain.GameEntry.UI.HasUIForm(UIFormId.TipsForm)) GameMain.GameEntry.UI.OpenUIForm(UIFormId.TipsForm);
            RunSeconds(0.3f);
        }

        public void Dispose()
        {
            CloseFormsBut(f => m_OpenBefore.Contains(f));
            if (m_Drone == null) return;
            // Unlinks through the manager before the process is disposed, then waits up to 8 s for
            // the device table to empty so the next test in the collection starts with no device.
            if (Drones.LinkedPlane != null) Drones.Disconnect(Drones.LinkedPlane.NetDevice, 1);
            m_Drone.Dispose();
            RunSeconds(8, () => Drones.NetDeviceDict.IsEmpty);
        }

        private static DroneManager Drones => GameMain.GameEntry.DroneMgr;

        // a person at the server puts out a build; the stand-in prints its size and md5
        private string Publish(string what)
        {
            // Output only grows, so remembering its length lets the helper read just the text
            // printed after this command and not an earlier publish's md5.
            int before = m_App.WebApi.Output.Length;
            m_App.WebApi.Process.StandardInput.WriteLine("publish " + what);
            Assert.True(RunSeconds(5, () => m_App.WebApi.Output.Length > before && m_App.WebApi.Output.Substring(before).Contains("md5 ")));
            string said = m_App.WebApi.Output.Substring(before);
            // Takes the 32 characters after "md5 ", the length of a hex MD5 digest.
            return said.Substring(said.IndexOf("md5 ") + 4, 32);
        }

        /// <summary>
        /// Lowercased because Convert.ToHexString gives uppercase, while the published md5 is
        /// compared as printed.
        /// </summary>
        private static string Md5(string path) => Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path))).ToLowerInvariant();

        private void OpenSettings(string panelButton)
        {
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.SettingForm);
            RunSeconds(1);
            // The button path under SettingsForm picks the panel; the one-second waits let the
            // form open and the panel switch.
            Do("click SettingsForm/" + panelButton);
            RunSeconds(1);
        }

        private void CloseSettings()
        {
            GameMain.GameEntry.UI.CloseUIForm(GameMain.GameEntry.UI.GetUIForm(UIFormId.SettingForm).UIForm);
            RunSeconds(0.5f);
        }

        // an activated drone at 127.0.0.LAST reporting system 1507, firmware FIRMWARE, linked by hand in DeviceForm
        private void LinkDrone(int last, int firmware, int battery)
        {
            Directory.CreateDirectory(m_Dir);
            // {last:D2} pads to two digits, so last 7 gives "07" in SN and Name; firmware and
            // battery come from the caller, and the drone process is given m_Dir to read this
            // file.
            File.WriteAllText(Path.Combine(m_Dir, $"drone{last}.json"),
                $"{{\"SN\":\"2508050000{last:D2}\",\"Id\":{last},\"Name\":\"Hula-000{last:D2}\",\"Activated\":true,\"ActivateTime\":\"2026-12-01 10:00:00\",\"FirmwareVersion\":{firmware},\"Battery\":{battery}}}");
            m_Drone = new DroneProcess(last, m_Dir);
            Link("127.0.0." + last);
        }

        private void Link(string ip)
        {
            // Discovery keys devices by IP string; the device item is selected and the link button
            // pressed, and the link counts only once LinkedPlane has this IP.
            Assert.True(RunSeconds(10, () => Drones.NetDeviceDict.ContainsKey(ip)));
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.DeviceForm);
            RunSeconds(1);
            Do("click m_DeviceItemPrefab(Clone)", "click DeviceForm/m_FightOrUnfightButton");
            Assert.True(RunSeconds(5, () => Drones.LinkedPlane?.IPAddressString == ip));
            GameMain.GameEntry.UI.CloseUIForm(GameMain.GameEntry.UI.GetUIForm(UIFormId.DeviceForm).UIForm);
            RunSeconds(0.5f);
        }

        // the settings' firmware panel downloads the server's firmware (UpgradeForm, download mode)
        private string DownloadFirmwareInPanel(string version)
        {
            // The returned md5 is checked against the file the panel saves.
            string md5 = Publish("firmware 2 " + version);
            OpenSettings("m_FirmwareButton");
            // The panel shows the server's version once it has fetched it.
            Assert.True(RunSeconds(5, () => Show("m_FirmwarePanel").Contains("m_LocalFirmwareVersionText: Latest firmware: V" + version)));
            Do("click m_FirmwarePanel/m_DownloadFirmwareButton", "click UpgradeForm/m_ConfirmButton");
            Assert.True(RunSeconds(10, () => Show("UpgradeForm").Contains("Download complete")));
            Do("click UpgradeForm/m_UnderstandButton");
            // The download must match the published build byte for byte.
            Assert.Equal(md5, Md5(Application.persistentDataPath + "/Firmware/Firmware.img"));
            return md5;
        }

        [Fact]
        public void NewAppVersionIsOfferedDownloadedCheckedAndHandedToTheInstaller()
        {
            // the server's version is compared with the app's (1.0): the same is up to date, a newer one is offered
            Publish("app 0 1.0");
            OpenSettings("m_SystemButton");
            // The sprite name in Show's text tells the state: m_LastestSprite means up to date,
            // m_OldVersionSprite means an update is offered.
            Assert.True(RunSeconds(5, () => Show("m_SystemPanel/m_UpgradeButton").Contains("<m_LastestSprite>")));
            CloseSettings();

            // the parts compare as numbers: 1.10 is newer than 1.9
            Application.version = "1.9";
            // With the app at 1.9, comparing as text would rank "1.10" lower; an offer here shows
            // each part is compared as a number.
            Publish("app 0 1.10");
            OpenSettings("m_SystemButton");
            Assert.True(RunSeconds(5, () => Show("m_SystemPanel/m_UpgradeButton").Contains("<m_OldVersionSprite>")));
            CloseSettings();
            // Restored so later steps and tests see the app at 1.0.
            Application.version = "1.0";

            string md5 = Publish("app 0 1.1");
            OpenSettings("m_SystemButton");
            Assert.True(RunSeconds(5, () => Show("m_SystemPanel/m_UpgradeButton").Contains("<m_OldVersionSprite>")));
            Do("click m_SystemPanel/m_UpgradeButton");
            Assert.Contains("m_VersionText: Version: 1.1", Show("UpgradeForm"));
            Do("click UpgradeForm/m_ConfirmButton");

            // this platform's installer branch logs and closes the form; the package is the server's, byte for byte
            Assert.True(RunSeconds(15, () => !GameMain.GameEntry.UI.HasUIForm(UIFormId.UpgradeForm)));
            string package = Path.Combine(Application.persistentDataPath, "DroneApp_Setup_1.1.exe");
            // 4 * 1024 * 1024 = 4194304 bytes, the size of the published build.
            Assert.Equal(4 * 1024 * 1024, new FileInfo(package).Length);
            Assert.Equal(md5, Md5(package));
        }

        [Fact]
        public void PackageWhoseMd5DiffersFromTheOfferedOneIsDeletedAndOfferedAgain()
        {
            Publish("app 0 1.1");
            OpenSettings("m_SystemButton");
            Assert.True(RunSeconds(5, () => Show("m_SystemPanel/m_UpgradeButton").Contains("<m_OldVersionSprite>")));
            Do("click m_SystemPanel/m_UpgradeButton");
            // the server puts out another build of the same name after the app read the md5
            Publish("app 0 1.1");
            // The app still holds the md5 read before the second publish, so the downloaded file
            // no longer matches it.
            Do("click UpgradeForm/m_ConfirmButton");

            Assert.True(RunSeconds(15, () => Show("TipsForm").Contains("The installer is damaged. Please download it again.")));
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "DroneApp_Setup_1.1.exe")));
            string form = Show("UpgradeForm");
            Assert.Contains("m_VersionInfoGroup/m_VersionText: Version: 1.1", form);
            // The form is back to offering version 1.1, with no download progress shown.
            Assert.DoesNotContain("m_DownloadProgressText", form);
        }

        [Fact]
        public void FirmwareIsSentToTheDroneWhichInstallsRebootsAndReportsTheNewVersion()
        {
            LinkDrone(31, 1150, 90);
            DownloadFirmwareInPanel("1.5.0.7.1.1.6.0");
            // The drone's firmware 1150 shows as V1.5.0.7.1.1.5.0, older than the downloaded
            // 1.5.0.7.1.1.6.0.
            Assert.Contains("m_DeviceFirmwareVersionText: SoC0  <size=30><b>|</b></size>  V1.5.0.7.1.1.5.0", Show("m_FirmwarePanel"));
            Do("click m_FirmwarePanel/m_UpgradeFirmwareButton", "click UpgradeForm/m_ConfirmButton");

            Assert.True(RunSeconds(15, () => Show("UpgradeForm").Contains("m_UpgradeProgressText: Upgrade succeeded.")));
            // The drone process prints the result codes it sends; result 1 means installed,
            // applied after a reboot.
            Assert.Contains("-> transfer result 3", m_Drone.Output);
            Assert.Contains("installed, runs after the reboot -> ack result 1", m_Drone.Output);
            // after its reboot the drone is linked again by hand and reports the installed version
            Assert.True(RunSeconds(5, () => m_Drone.Output.Contains("booting firmware 1.5.0.7.1.1.6.0 (was 1.5.0.7.1.1.5.0)")));
            Do("click UpgradeForm/m_UnderstandButton");
            // The reboot drops the link; 6 more seconds pass before linking again.
            Assert.True(RunSeconds(10, () => Drones.LinkedPlane == null));
            RunSeconds(6);
            Link("127.0.0.31");
            Assert.True(RunSeconds(5, () => Drones.LinkedPlane?.FirmwareVersion == 1160));
            // Settings is still open; clicking the firmware button again refreshes the panel with
            // the new device version.
            Do("click SettingsForm/m_FirmwareButton");
            Assert.True(RunSeconds(3, () => Show("m_FirmwarePanel").Contains("m_DeviceFirmwareVersionText: SoC0  <size=30><b>|</b></size>  V1.5.0.7.1.1.6.0")));
            // Drone and server now match, so no upgrade is offered.
            Assert.Contains("m_UpgradeFirmwareButtonText: Latest version", Show("m_FirmwarePanel"));
        }

        // the drone's answer to command 12: 0 failed (offered again), 2 installed already (done, no reboot); a drone on the
        // server's version is up to date
        [Fact]
        public void UpgradeAnswersShowAsTheFormReadsThem()
        {
            LinkDrone(32, 1160, 20);
            string md5 = DownloadFirmwareInPanel("1.5.0.7.1.1.6.0");
            // The drone already runs the server's version, so the panel offers no upgrade.
            Assert.Contains("m_UpgradeFirmwareButtonText: Latest version", Show("m_FirmwarePanel"));

            // The upgrade form is opened by hand with the downloaded firmware's info, since the
            // panel's button would not offer it.
            LocalFirmwareInfo local = GameMain.GameEntry.ExternalData.LocalFirmwareInfo;
            var package = new UpgradePackage
            {
                PackageMode = PackageMode.UpgradeFirmware,
                PackageInfo = new FirmwareInfo { version = local.FirmwareVersion, md5 = md5, fullsize = local.FirmwareFullSize },
                RelatedUGuiForm = (UGuiForm)GameMain.GameEntry.UI.GetUIForm(UIFormId.SettingForm),
            };
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.UpgradeFirmwareForm, package);
            RunSeconds(1);
            Do("click UpgradeForm/m_ConfirmButton");
            // At 20% battery the drone answers 0, which the form shows as failed and offers again.
            Assert.True(RunSeconds(10, () => Show("UpgradeForm").Contains("m_UpgradeProgressText: Upgrade failed.")));
            Assert.Contains("m_ReUpgradeButtonText: Upgrade again", Show("UpgradeForm"));
            Assert.Contains("battery 20% under 30% -> ack result 0", m_Drone.Output);

            // Raises the drone's battery so the retry passes its battery check.
            m_Drone.Type("battery 90");
            RunSeconds(0.5f);
            Do("click m_UpgradeFirmwareGroup/m_ReUpgradeButton");
            Assert.True(RunSeconds(10, () => Show("UpgradeForm").Contains("m_UpgradeProgressText: Upgrade succeeded.")));
            // Answer 2 counts as success even though nothing new was installed.
            Assert.Contains("firmware 1.5.0.7.1.1.6.0 installed already -> ack result 2", m_Drone.Output);
            RunSeconds(1);
            // After a further second the drone has printed no reboot, as answer 2 needs none.
            Assert.DoesNotContain("rebooting", m_Drone.Output);
        }
    }
}

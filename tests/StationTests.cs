/*
 * Tests the app's station module against a station process started with four stations, and against
 * frames written straight to the app's station server. When DRONE_STATION_ADDRESS is unset, a
 * module initializer sets it to loopback before any test runs. The job tests go from visitor login
 * to the formation screen in UWB location mode, drive the station screens and read the process's
 * log lines. BackToLogin retraces that route and removes the LocationMode setting. The lower tests
 * connect through AsStation from the local port the server expects, send bytes, and return
 * whatever the app writes back before the connection closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameMain;
using StationMessage;
using UnityEngine;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    public static class StationSettings
    {
        // the station's Wi-Fi set-up address, read when the Wi-Fi form is built
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Apply()
        {
            // The variable is set only when absent, so an address supplied by the environment is
            // kept. A module initializer runs when the module loads, before any test.
            if (Environment.GetEnvironmentVariable("DRONE_STATION_ADDRESS") == null) Environment.SetEnvironmentVariable("DRONE_STATION_ADDRESS", "127.0.0.1");
        }
    }

    [Collection("app")]
    public class StationTests : IDisposable
    {
        /// <summary>
        /// Null until StartStation runs; Dispose skips it when it is null.
        /// </summary>
        private DroneProcess.Child m_Station;

        public StationTests(RunningApp app)
        {
        }

        public void Dispose()
        {
            m_Station?.Dispose();
            // Lets the app run 0.3 seconds after the process stops.
            RunSeconds(0.3f);
        }

        private static StationModule Stations => GameMain.GameEntry.StationModule;

        // the station stand-in, linked to the app's server from the one endpoint the server keeps
        private void StartStation(string typed = null)
        {
            // The process is started with four stations, and the wait below expects four station
            // infos.
            m_Station = new DroneProcess.Child(DroneProcess.Built("Station"), "--stations 4");
            // The optional line is typed before the wait for the link.
            if (typed != null) Type(typed);
            // Waits up to ten seconds for both the process's link message and four station infos
            // on the module.
            Assert.True(RunSeconds(10, () => m_Station.Output.Contains("linked to the app") && Stations.UWBSystemInfos.StationInfos?.Length == 4));
        }

        /// <summary>
        /// Writes one line to the station process's standard input.
        /// </summary>
        private void Type(string line) => m_Station.Process.StandardInput.WriteLine(line);

        /// <summary>
        /// Polls the process output, for five seconds by default; earlier lines also match.
        /// </summary>
        private bool Logged(string text, float seconds = 5) => RunSeconds(seconds, () => m_Station.Output.Contains(text));

        // the visitor's way to the formation screen in UWB mode, and back to the login screen
        private void ToFormation()
        {
            // The UWB location mode is set before login and removed again in BackToLogin.
            GameMain.GameEntry.Setting.SetInt("LocationMode", (int)LocationMode.UWB);
            Do("click LoginForm/m_VisitorLoginButton");
            // Waits for both the menu procedure and MenuForm, then half a second more, before
            // clicking the formation button.
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            RunSeconds(0.5f);
            Do("click MenuForm/m_FormationButton");
            Assert.True(RunSeconds(6, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.FormationForm)));
        }

        private void BackToLogin()
        {
            Do("click FormationForm/m_ReturnButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu));
            // Closes every form except the menu and login forms before logging out.
            CloseFormsBut(f => f.Logic is MenuForm || f.Logic is LoginForm);
            Do("click MenuForm/m_UserButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin));
            // The LocationMode setting is removed so later tests start without it.
            GameMain.GameEntry.Setting.RemoveSetting("LocationMode");
        }

        [Fact]
        public void StationsShowOnTheFormationScreenAndTheirSetUpIsAnsweredByTheStation()
        {
            StartStation();
            ToFormation();
            Do("click FormationForm/m_StationButton");
            // Takes station 3 off line in the process; its power text on the form is expected to
            // read 0.
            Type("offline 3");
            Assert.True(RunSeconds(3, () => Show("StationForm").Contains("Station3/m_StationPowerText: 0")));
            // A height of 1.8 is typed; the process later reports 1800mm, that is 1.8 m, for each
            // of the four stations.
            Do("type StationForm/m_OperateGroup/m_StationHeightInputField 1.8");
            Do("click StationForm/m_OperateGroup/m_CalibrateButton");
            Do("click StationForm/m_StationCalibratePanel/m_CalibrateConfirmButton");
            // Calibration fails because station 3 is off line, yet the heights were still written
            // to all four stations.
            Assert.True(Logged("calibrate: failed, station 3 is off line"));
            Assert.Contains("heights: 4 given; stations hold 0:1800mm 1:1800mm 2:1800mm 3:1800mm", m_Station.Output);
            Assert.True(RunSeconds(2, () => Show("TipsForm").Contains("Base station calibration failed.")));
            Do("click StationForm/m_StationSetUpButton");
            Do("click StationSetupForm/m_StationBandButton");
            // The third band item, index [2], is chosen, and the station logs writing band 3.
            Do("click m_StationBandItemPrefab(Clone)[2]/m_BackgroundButton");
            Do("click StationSetupForm/m_ModifyStationPanel/m_ConfirmButton");
            Assert.True(Logged("band: write 3, now 3"));
            Assert.True(RunSeconds(2, () => Show("StationSetupForm").Contains("m_WiFiBandText: Band: 3")));
            BackToLogin();
        }

        [Fact]
        public void StationWiFiFormGivesTheRouterToTheStation()
        {
            StartStation();
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.StationWiFiForm);
            RunSeconds(0.5f);
            Do("type StationWiFiForm/m_RouterNameInputField HomeNet");
            Do("type StationWiFiForm/m_RouterPasswordInputField pass1234");
            Do("click StationWiFiForm/m_ModifyButton");
            Assert.True(Logged("wifi: stations join router \"HomeNet\" with password \"pass1234\""));
            Do("click StationWiFiForm/m_ReturnButton");
            // The return button must close StationWiFiForm.
            Assert.False(GameMain.GameEntry.UI.HasUIForm(UIFormId.StationWiFiForm));
        }
        [Fact]
        public void DownloadedFirmwareIsTakenByTheStations()
        {
            // The version line is typed before the station links to the app.
            StartStation("version 3 0.9.0.0");
            // the formation screen's adjust and station buttons open these with the formation procedure; the settings
            // screen's developer switch shows the station firmware on the adjust screen
            var formation = GameMain.GameEntry.Procedure.GetProcedure<ProcedureMain>();
            GameMain.GameEntry.DroneMgr.DeveloperMode = true;
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.Adjust, formation);
            RunSeconds(0.5f);
            Do("click AdjustForm/m_AdjustUpgradeButton");
            // Waits for the download button's text before clicking it.
            Assert.True(RunSeconds(3, () => Show("AdjustForm").Contains("m_DownloadUWBFirmwareButtonText: Download")));
            Do("click m_DownloadUWBFirmwareButton");
            Do("click UpgradeForm/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => Show("UpgradeForm").Contains("Download complete")));
            Do("click UpgradeForm/m_UnderstandButton");
            Do("click AdjustForm/m_ReturnButton");
            // Developer mode is switched back off before the station form opens.
            GameMain.GameEntry.DroneMgr.DeveloperMode = false;
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.Station, formation);
            RunSeconds(0.5f);
            Do("click StationForm/m_StationSetUpButton");
            Do("click StationSetupForm/m_UpgradeStationButton");
            Do("click UpgradeForm/m_ConfirmButton");
            Assert.True(Logged("firmware: taken; versions 0:1.1.0.0 1:1.1.0.0 2:1.1.0.0 3:1.1.0.0", 12));
            // The process logs the size of the bin it received and its checksum, and both must
            // match.
            Assert.Contains("firmware: app bin 0: 1500 of 1500 bytes, md5 1263a0c23ae9d054b84ef074b536a917", m_Station.Output);
            // Closes every loaded form except LoginForm; ToArray copies the list first so forms
            // can be closed while iterating.
            foreach (var form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => !(f.Logic is LoginForm)).ToArray())
                GameMain.GameEntry.UI.CloseUIForm(form);
            RunSeconds(0.5f);
        }

        // the rules the jobs rest on: the station's frames as the server reads them, and the polled replies

        // one connection as the station makes it: from the endpoint the server keeps, our bytes out, the app's in
        private static byte[] AsStation(byte[] bytes)
        {
            // Tries up to 21 times, attempts 0 through 20, sleeping 100 ms after each
            // SocketException. When the last attempt fails, the filter is false and the exception
            // propagates.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // ReuseAddress allows the fixed local port 8886 to be bound again right after
                    // the previous connection from it closed.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    socket.Bind(new IPEndPoint(IPAddress.Loopback, 8886));
                    socket.Connect(IPAddress.Loopback, 8887);
                    // The loop reads until the app closes the connection, when Receive returns 0.
                    // The two-second timeout bounds a silent wait.
                    socket.ReceiveTimeout = 2000;
                    socket.Send(bytes);
                    var received = new MemoryStream();
                    var buffer = new byte[4096];
                    int n;
                    while ((n = socket.Receive(buffer)) > 0) received.Write(buffer, 0, n);
                    return received.ToArray();
                }
                catch (SocketException) when (attempt < 20)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The tests expect band to become CurrentBand, 8 StationMaxNumber, 2 the number of station
        /// infos, and 0x80|battery the first station's Status. For example, battery 61 gives 128 +
        /// 61 = 189.
        /// </summary>
        private static byte[] SystemInfo(byte band, byte battery) =>
            StationCommand.BuildFrame(StationMsgId.SystemInfo, band, 8, 2, (byte)(0x80 | battery), 1, 0, 0, 0, 1, 1, 0, 1, 0, 0, 0, 1, 1);

        [Fact]
        public void SystemInfoFrameIsReadOnlyWithItsSum()
        {
            byte[] bad = SystemInfo(7, 42);
            // Incrementing the last byte makes the frame fail its check, so band 7 must not be
            // applied.
            bad[bad.Length - 1]++;
            AsStation(bad);
            Assert.NotEqual(7, Stations.CurrentBand);
            AsStation(SystemInfo(5, 42));
            Assert.Equal(5, Stations.CurrentBand);
            Assert.Equal(8, Stations.UWBSystemInfos.StationMaxNumber);
            Assert.Equal(2, Stations.UWBSystemInfos.StationInfos.Length);
            // Station 0 passes all five checks, while station 1's first check is false.
            Assert.Equal((true, true, true, true, true), Stations.CheckStationStatus(0));
            Assert.False(Stations.CheckStationStatus(1).Item1);
        }

        [Fact]
        public void FrameSplitAcrossTwoConnectionsIsJoined()
        {
            byte[] frame = SystemInfo(4, 61);
            // The first 9 bytes go in one connection and the rest in the next; the band changes
            // only after the second.
            AsStation(frame.Take(9).ToArray());
            Assert.NotEqual(4, Stations.CurrentBand);
            AsStation(frame.Skip(9).ToArray());
            Assert.Equal(4, Stations.CurrentBand);
            Assert.Equal(0x80 | 61, Stations.UWBSystemInfos.StationInfos[0].Status);
            // nothing is left over for the next connection
            AsStation(SystemInfo(2, 61));
            Assert.Equal(2, Stations.CurrentBand);
            // a connection from another device is closed, and the station's next one is still read
            using (var other = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                other.Connect(IPAddress.Loopback, 8887);
                other.GetStream().Write(SystemInfo(6, 61));
                RunSeconds(0.5f);
            }
            // The band 6 frame from the other address is not applied, so the next station frame's
            // band 3 is what shows.
            AsStation(SystemInfo(3, 61));
            Assert.Equal(3, Stations.CurrentBand);
        }

        [Fact]
        public void PolledRequestIsSentAgainAfterEachTimeoutUntilItsReplyComes()
        {
            // The expected request bytes are built from the same message the poll sends, so the
            // two can be compared byte for byte.
            byte[] request = new StationCapicity(6).ToBytes();
            // The poll is started but not awaited; its awaiter is checked across the station
            // connections below.
            var awaiter = Stations.LoopPollMsg<StationCapicityResponse, StationCapicity>(new StationCapicity(6), CancellationToken.None).GetAwaiter();
            RunSeconds(0.5f);
            // The app writes the pending request on a connection the station opens, so the reply
            // to a system-info frame is the request itself.
            Assert.Equal(request, AsStation(SystemInfo(1, 80)));
            RunSeconds(0.5f);
            // With no reply sent yet, the poll must still be waiting after its timeout.
            Assert.False(awaiter.IsCompleted);
            // from now on each request the station gets is answered
            Assert.True(RunSeconds(3, () =>
            {
                // Each pass opens one connection with a system-info frame. When the request comes
                // back, a second connection sends a Capicity frame carrying a single 0 byte.
                if (AsStation(SystemInfo(1, 80)).SequenceEqual(request)) AsStation(StationCommand.BuildFrame(StationMsgId.Capicity, 0));
                return awaiter.IsCompleted;
            }));
            // The completed poll's reply is expected to carry Result 0.
            Assert.Equal(0, awaiter.GetResult().Result);
        }
    }
}

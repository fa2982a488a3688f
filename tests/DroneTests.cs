using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GameMain;
using MAVLink;
using Modules.Communication;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>
    /// Settings applied as the test assembly loads.
    /// </summary>
    public static class DroneSettings
    {
        // the app reads these at its start (before the shared app is built): the drones' broadcast address on loopback,
        // and a host name that resolves here for the network check (the network time URL is read at each try)
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Apply()
        {
            // A value already present in the environment wins, so a run can point the app
            // elsewhere.
            if (Environment.GetEnvironmentVariable("DRONE_BROADCAST_ADDRESS") == null) Environment.SetEnvironmentVariable("DRONE_BROADCAST_ADDRESS", "127.255.255.255");
            // The machine's own host name resolves locally, so the network check succeeds without
            // outside access.
            if (Environment.GetEnvironmentVariable("DRONE_NETWORK_HOST") == null) Environment.SetEnvironmentVariable("DRONE_NETWORK_HOST", Dns.GetHostName());
        }
    }

    /// <summary>A drone stand-in (stubs/Drone) run as a child process on its own loopback address.</summary>
    public sealed class DroneProcess : IDisposable
    {
        private readonly Child m_Child;

        public DroneProcess(int last, string stateDir)
        {
            // LAST becomes the last part of the loopback address and names the state file in the
            // given folder, e.g. LAST 5 uses drone5.json.
            m_Child = new Child(Built("Drone"), $"--ip 127.0.0.{last} --state \"{Path.Combine(stateDir, $"drone{last}.json")}\"");
        }

        /// <summary>
        /// Everything the drone has printed so far.
        /// </summary>
        public string Output => m_Child.Output;

        /// <summary>A typed line on the drone's console (battery N, temp N, sensor X ok|fail, kick, ...).</summary>
        public void Type(string line) => m_Child.Process.StandardInput.WriteLine(line);

        public void Dispose() => m_Child.Dispose();

        /// <summary>A stand-in program of stubs/, its output kept.</summary>
        public sealed class Child : IDisposable
        {
            /// <summary>
            /// Started with redirected input, so tests can type console commands through it.
            /// </summary>
            public readonly Process Process;
            /// <summary>
            /// Filled by output callbacks on another thread, hence the lock on every access.
            /// </summary>
            private readonly StringBuilder m_Output = new StringBuilder();

            public Child(string dll, string arguments)
            {
                // Runs the built dll through dotnet; redirection requires UseShellExecute to be
                // false.
                Process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
                {
                    RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
                });
                // Each line read is appended; at end of stream e.Data is null and AppendLine adds
                // only a line break.
                Process.OutputDataReceived += (s, e) => { lock (m_Output) m_Output.AppendLine(e.Data); };
                // Starts the asynchronous reads; without it the handler is never called.
                Process.BeginOutputReadLine();
            }

            /// <summary>
            /// A snapshot taken under the same lock as the appends.
            /// </summary>
            public string Output { get { lock (m_Output) return m_Output.ToString(); } }

            public void Dispose()
            {
                // An exited process is left alone; otherwise it is killed and waited for up to
                // five seconds.
                if (Process.HasExited) return;
                Process.Kill();
                Process.WaitForExit(5000);
            }
        }

        // a stand-in's build output; built once into the test output folder when missing
        public static string Built(string project)
        {
            // Walks up from the test output folder until a parent contains stubs/PROJECT, and
            // takes that parent as root.
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", project))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            // Output goes to a lower-case folder inside the test output, e.g. Drone builds into
            // drone/Drone.dll.
            string output = Path.Combine(AppContext.BaseDirectory, project.ToLowerInvariant());
            string dll = Path.Combine(output, project + ".dll");
            // The lock keeps two tests from building the same project at once; the second finds
            // the dll and returns it.
            lock (typeof(DroneProcess))
            {
                if (File.Exists(dll)) return dll;
                // Standard output is read to the end before waiting, so a full pipe cannot stall
                // the build.
                using var build = Process.Start(new ProcessStartInfo("dotnet", $"build \"{Path.Combine(root, "stubs", project)}\" -o \"{output}\"") { RedirectStandardOutput = true });
                build.StandardOutput.ReadToEnd();
                build.WaitForExit();
            }
            return dll;
        }
    }

    /// <summary>The web API stand-in (stubs/WebApi) as a child process on a free port (the network time).</summary>
    public static class WebApiProcess
    {
        public static DroneProcess.Child Start(out int port)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new DroneProcess.Child(DroneProcess.Built("WebApi"), $"--port {port}");
        }
    }

    [Collection("app")]
    public class DroneTests : IDisposable
    {
        /// <summary>
        /// One state folder per test instance, shared by every drone the test starts.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "drone-tests-drones-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Drones started by the test, each stopped in Dispose.
        /// </summary>
        private readonly List<DroneProcess> m_Drones = new List<DroneProcess>();

        public DroneTests(RunningApp app)
        {
        }

        public void Dispose()
        {
            foreach (DroneProcess drone in m_Drones) drone.Dispose();
            // the app forgets the stopped drones (no more announcements)
            if (m_Drones.Count > 0) RunSeconds(8, () => Drones.NetDeviceDict.IsEmpty);
        }

        /// <summary>
        /// Recording the drone here lets Dispose stop it even when the test fails.
        /// </summary>
        private DroneProcess StartDrone(int last)
        {
            var drone = new DroneProcess(last, m_Dir);
            m_Drones.Add(drone);
            return drone;
        }

        private static DroneManager Drones => GameMain.GameEntry.DroneMgr;

        /// <summary>
        /// Opening takes frames, so the form is waited for up to two seconds; the result is null if
        /// it never came.
        /// </summary>
        private DeviceForm OpenDeviceForm()
        {
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.DeviceForm);
            RunSeconds(2, () => GameMain.GameEntry.UI.GetUIForm(UIFormId.DeviceForm) != null);
            return (DeviceForm)GameMain.GameEntry.UI.GetUIForm(UIFormId.DeviceForm);
        }

        /// <summary>
        /// Keeps only the login form, so tips forms are closed too, unlike the shared CloseForms.
        /// </summary>
        private void CloseForms()
        {
            CloseFormsBut(f => f.Logic is LoginForm);
        }

        [Fact]
        public void DiscoveredDronesAppearInDeviceFormWithTheirOwnState()
        {
            StartDrone(2);
            StartDrone(3);
            Assert.True(RunSeconds(10, () => Drones.NetDeviceDict.Count == 2));
            OpenDeviceForm();
            RunSeconds(0.5f);
            string shown = Show("DeviceForm/m_DeviceItemParent");
            // Forms are closed before asserting, so a failed assertion does not leave them open
            // for later tests.
            CloseForms();
            // Each serial appears after a fixed prefix and ends in 0000 plus the two-digit id.
            Assert.Contains("SN:1952F090250805000002", shown);
            Assert.Contains("SN:1952F090250805000003", shown);
            Assert.Contains("Hula-00002", shown);
            Assert.Contains("Hula-00003", shown);
        }

        [Fact]
        public void ConnectAndDisconnectByHandThenStoppedDroneGoesOffline()
        {
            DroneProcess drone = StartDrone(2);
            var offline = new List<string>();
            // Offline events are collected by SN from before the drone is even discovered.
            GameMain.GameEntry.Event.Subscribe(OnDroneOfflineEventArgs.EventId, (s, e) => offline.Add(((OnDroneOfflineEventArgs)e).NetDevice.SN));
            Assert.True(RunSeconds(10, () => Drones.NetDeviceDict.Count == 1));
            OpenDeviceForm();
            RunSeconds(0.3f);
            Do("click m_DeviceItemPrefab(Clone)");
            // The same button connects and, clicked again, disconnects.
            Do("click DeviceForm/m_FightOrUnfightButton");
            Assert.True(RunSeconds(5, () => Drones.LinkedPlane != null));
            RunSeconds(0.3f);
            Assert.Contains("m_DeviceStatusText: Connected", Show("DeviceForm"));
            Do("click DeviceForm/m_FightOrUnfightButton");
            // A disconnect by hand clears the link at once, while the drone stays listed as long
            // as it broadcasts.
            Assert.Null(Drones.LinkedPlane);
            Assert.True(RunSeconds(3, () => Drones.NetDeviceDict.Count == 1));
            // Stopping the process ends its broadcasts; the app must raise the offline event
            // within eight seconds.
            drone.Dispose();
            Assert.True(RunSeconds(8, () => offline.Contains("250805000002")));
            RunSeconds(0.3f);
            CloseForms();
            // The offline drone is also gone from the device list.
            Assert.Empty(Drones.NetDeviceDict);
        }

        // connects the drone at that address by hand, as in DeviceForm (select it, then the connect button)
        private void ConnectByHand(string ip)
        {
            Assert.True(RunSeconds(10, () => Drones.NetDeviceDict.ContainsKey(ip)));
            // An open device form is reused; otherwise one is opened.
            if (GameMain.GameEntry.UI.GetUIForm(UIFormId.DeviceForm) == null) OpenDeviceForm();
            RunSeconds(0.3f);
            Do("click m_DeviceItemPrefab(Clone)");
            Do("click DeviceForm/m_FightOrUnfightButton");
            // The null-conditional keeps the wait going while nothing is linked yet.
            Assert.True(RunSeconds(5, () => Drones.LinkedPlane?.IPAddressString == ip));
        }

        [Fact]
        public void RenamedDroneKeepsItsNameWhenTheListIsLoadedAgain()
        {
            StartDrone(4);
            Assert.True(RunSeconds(10, () => Drones.NetDeviceDict.Count == 1));
            OpenDeviceForm();
            RunSeconds(0.3f);
            Do("click m_DeviceItemPrefab(Clone)");
            // Typing in the name field while the drone is selected renames it.
            Do("type DeviceForm/m_DroneNameInputField Falcon");
            // Closing and reopening loads the list again, and the new name must still be shown.
            CloseForms();
            OpenDeviceForm();
            RunSeconds(0.3f);
            string shown = Show("DeviceForm/m_DeviceItemParent");
            CloseForms();
            Assert.Contains("m_DroneNameText: Falcon", shown);
        }

        [Fact]
        public void LinkedDroneIsActivatedThroughActivateForm()
        {
            // the network time comes from the web API stand-in (the shared app's, else one of its own)
            int port = 0;
            using DroneProcess.Child web = Environment.GetEnvironmentVariable("DRONE_NETWORK_TIME_URL") != null ? null : WebApiProcess.Start(out port);
            if (web != null) Environment.SetEnvironmentVariable("DRONE_NETWORK_TIME_URL", $"http://127.0.0.1:{port}/");
            StartDrone(5);
            ConnectByHand("127.0.0.5");
            // Waits for the linked drone to report unactivated and for the app to hold a network
            // time other than default.
            Assert.True(RunSeconds(8, () => !Drones.GetActivateStatus() && GameMain.GameEntry.Http.NetworkDateTime != default));
            CloseForms();
            // Opens the activation form directly, with an ActivatePilot argument of true.
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.ActivateForm, new ActivateForm.ActivatePilot(true));
            RunSeconds(0.5f);
            Do("click ActivateForm/m_OperateButton");
            // A fixed 3.5 s wait for the activation to finish before the form is read.
            RunSeconds(3.5f);
            string shown = Show("ActivateForm");
            CloseForms();
            Assert.Contains("Activation succeeded.", shown);
            Assert.True(Drones.GetActivateStatus());
            // The drone's own log confirms it was activated.
            Assert.Contains("activated at", m_Drones[0].Output);
        }

        [Fact]
        public void StatusFollowsTheDroneAndLowBatteryShowsAsWarning()
        {
            DroneProcess drone = StartDrone(6);
            ConnectByHand("127.0.0.6");
            CloseForms();
            // Console commands set the battery to 10, the temperature to 61 and a failed barometer
            // on the drone.
            drone.Type("battery 10");
            drone.Type("temp 61");
            drone.Type("sensor baro fail");
            // Both values must reach the linked plane through its reports within three seconds.
            Assert.True(RunSeconds(3, () => Drones.LinkedPlane.BatteryVolume == 10 && Drones.LinkedPlane.Temperature == 61));
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.SelfStatusForm, Drones.LinkedPlane.NetDevice);
            RunSeconds(0.5f);
            var form = (StatusForm)GameMain.GameEntry.UI.GetUIForm(UIFormId.SelfStatusForm);
            string shown = Show("StatusForm");
            // Sprites are read from the form's children while it is still open.
            Sprite power = form.transform.Find("m_PowerBackground").GetComponent<Image>().overrideSprite;
            Sprite barometer = form.transform.Find("m_BarometerBackground").GetComponent<Image>().overrideSprite;
            Sprite imu = form.transform.Find("m_IMUBackground").GetComponent<Image>().overrideSprite;
            CloseForms();
            Assert.Contains("m_PowerText: 10", shown);
            Assert.Contains("m_TemperatureText: 61", shown);
            // A battery of 10 and the failed barometer both show the warning background, while the
            // IMU keeps the normal one.
            Assert.Equal("m_WarningBgSprite", power.name);
            Assert.Equal("m_WarningBgSprite", barometer.name);
            Assert.Equal("m_NormalBgSprite", imu.name);
        }

        [Fact]
        public void StatusFormOpensFromTheFormationScreenAndFollowsTheDrone()
        {
            DroneProcess drone = StartDrone(7);
            Assert.True(RunSeconds(10, () => Drones.NetDeviceDict.ContainsKey("127.0.0.7")));
            Do("click LoginForm/m_VisitorLoginButton");
            // the menu connects the drone; an unactivated one opens ActivateForm, closed here
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.ActivateForm)));
            Do("click ActivateForm/m_CloseButton");
            Do("click MenuForm/m_FormationButton");
            // The formation list shows the drone by its id, 7.
            Assert.True(RunSeconds(6, () => Show("FormationForm/m_FormationItemsParent").Contains("m_PlaneIdText: 7")));
            Do("click m_FormationItemPrefab(Clone)/m_BackgroundButton");
            Do("click FormationForm/m_FormationDetailPanel/m_StatusButton");
            drone.Type("battery 15");
            drone.Type("temp 70");
            string shown = null;
            Assert.True(RunSeconds(3, () => (shown = Show("StatusForm")).Contains("m_PowerText: 15") && shown.Contains("m_TemperatureText: 70")));
            // back to the menu, then the visitor logs out
            Do("click FormationForm/m_ReturnButton");
            // Leaving the formation screen is confirmed in a dialog.
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.FormationForm)));
            // Status forms opened from the formation screen are closed by hand before the logout.
            foreach (var form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => f.Logic is StatusForm).ToArray())
                GameMain.GameEntry.UI.CloseUIForm(form);
            Do("click MenuForm/m_UserButton");
            // A visitor's logout is confirmed in the same dialog form.
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin));
        }

        // the rules the jobs rest on: MAVLink frames as the app reads them (UDP bytes and TCP stream), and the offline timeout

        private static readonly IPEndPoint s_From = new IPEndPoint(IPAddress.Parse("127.0.0.2"), 8085);

        /// <summary>
        /// Registers a listener for one message id that records each heartbeat's mode in arrival
        /// order; each test gets its own list.
        /// </summary>
        private static List<byte> Listen(uint msgid)
        {
            var modes = new List<byte>();
            MavlinkMessageMgr.Instance.AddMLListener(msgid, (msg, from) => modes.Add(((mavlink_app_heartbeat_t)msg.data).mode));
            return modes;
        }

        /// <summary>
        /// Builds a MAVLink 2 app heartbeat frame with the given mode and system id 7, as the
        /// round-trip test checks.
        /// </summary>
        private static byte[] Frame(byte mode) => MavlinkCUtil.GenerateMAVLinkPacket(new mavlink_app_heartbeat_t(mode), 7, false);

        [Fact]
        public void FrameRoundTripsAndBadChecksumIsDropped()
        {
            byte[] frame = Frame(42);
            // 0xFD is the MAVLink 2 start byte.
            Assert.Equal(0xFD, frame[0]);
            MAVLinkMessage message = MavlinkCUtil.MavlinkParse.ReadPacket(new MemoryStream(frame));
            Assert.Equal(7, message.sysid);
            Assert.Equal(42, ((mavlink_app_heartbeat_t)message.data).mode);

            byte[] bad = (byte[])frame.Clone();
            // Flipping every bit of the last byte corrupts the checksum, so the parser returns
            // null.
            bad[bad.Length - 1] ^= 0xFF;
            Assert.Null(MavlinkCUtil.MavlinkParse.ReadPacket(new MemoryStream(bad)));
            List<byte> modes = Listen(message.msgid);
            // Through the manager the bad frame reaches no listener and the good one after it
            // does, so only 43 is recorded.
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(bad, s_From);
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(Frame(43), s_From);
            Assert.Equal(new byte[] { 43 }, modes);
        }

        [Fact]
        public void FrameSplitAcrossTwoReadsIsJoined()
        {
            byte[] frame = Frame(5);
            // The id is read from the frame itself, so the listener covers exactly this message.
            List<byte> modes = Listen(new MAVLinkMessage(frame).msgid);
            // Six bytes are less than a frame: no listener call, and the manager returns them as
            // the unfinished rest.
            byte[] rest = MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(frame.Take(6).ToArray(), s_From);
            Assert.Empty(modes);
            // The rest joined with the remaining bytes completes the frame, and mode 5 is
            // recorded.
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(rest.Concat(frame.Skip(6)).ToArray(), s_From);
            Assert.Equal(new byte[] { 5 }, modes);

            // the TCP link reads a frame whose halves come apart in time
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            using Socket drone = listener.AcceptSocket();
            // Starts the app's TCP reading on the client side, while the accepted socket plays the
            // drone.
            CommunicationMgr.TCP.TCPStartReceveMavlinkMsg(client, null);
            // Four bytes, then the rest 100 ms later, so the reader gets the frame in pieces.
            drone.Send(Frame(6).Take(4).ToArray());
            System.Threading.Thread.Sleep(100);
            drone.Send(Frame(6).Skip(4).ToArray());
            // The same listener still records, so the TCP frame shows up as the second mode, 6,
            // after the 5 from above.
            Assert.True(RunSeconds(2, () => modes.Count == 2));
            CommunicationMgr.TCP.StopReceive(client);
            listener.Stop();
            Assert.Equal(6, modes[1]);
        }

        [Fact]
        public void UnknownMessageIdIsSkippedAndTheNextFrameRead()
        {
            // a MAVLink 2 frame with an id the dialect does not know (0x0ABCDE)
            byte[] unknown = { 0xFD, 2, 0, 0, 0, 7, 190, 0xDE, 0xBC, 0x0A, 1, 2, 0x34, 0x12 };
            // Header: start byte, payload length 2, two flag bytes, sequence 0, system id 7,
            // component 190, then the id bytes DE BC 0A, little-endian 0x0ABCDE, then two payload
            // and two checksum bytes.
            var message = new MAVLinkMessage(unknown);
            Assert.Equal(0x0ABCDEu, message.msgid);
            // An unknown id gives no data, but the frame is still read.
            Assert.Null(message.data);
            byte[] frame = Frame(9);
            List<byte> modes = Listen(new MAVLinkMessage(frame).msgid);
            // The unknown frame and a known one in a single buffer: only the known one reaches the
            // listener.
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(unknown.Concat(frame).ToArray(), s_From);
            Assert.Equal(new byte[] { 9 }, modes);
            // a stray byte before a frame is skipped, not kept as the start of an unfinished frame
            Assert.Null(MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(new byte[] { 0 }.Concat(Frame(10)).ToArray(), s_From));
            Assert.Equal(new byte[] { 9, 10 }, modes);
        }

        [Fact]
        public void DeviceIsOfflineAfterFiveSecondsWithoutItsReports()
        {
            // A status record with only the SN and address bytes set is enough to build a device.
            var announce = new mavlink_broadcast_plane_status_t { sn = Encoding.UTF8.GetBytes("SN1"), ip = Encoding.UTF8.GetBytes("127.0.0.9") };
            var device = new NetDevice(IPAddress.Parse("127.0.0.9"), announce);
            // A new device counts as online.
            Assert.False(device.CheckUdpIsOffline());
            // 5.1 s since the last UDP report is past the five-second limit.
            device.T232UpdateTime = DateTime.Now.AddSeconds(-5.1);
            Assert.True(device.CheckUdpIsOffline());

            // Before any flight data arrives, the TCP check reports online.
            Assert.False(device.CheckTcpIsOffline(2));
            // A flight report starts the TCP timing; its time is then moved back by hand.
            device.Update(new mavlink_report_flight_data_t());
            device.T206UpdateTime = DateTime.Now.AddSeconds(-4.5);
            // 4.5 s is still under the limit, 5.1 s is over it.
            Assert.False(device.CheckTcpIsOffline(2));
            device.T206UpdateTime = DateTime.Now.AddSeconds(-5.1);
            Assert.True(device.CheckTcpIsOffline(2));
        }
    }
}

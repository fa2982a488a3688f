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

namespace Tests
{
    /// <summary>A drone stand-in (stubs/Drone) run as a child process on its own loopback address.</summary>
    public sealed class DroneProcess : IDisposable
    {
        public readonly string Ip;
        public readonly string StatePath;
        private readonly Process m_Process;
        private readonly StringBuilder m_Output = new StringBuilder();

        public DroneProcess(int last, string stateDir)
        {
            Ip = $"127.0.0.{last}";
            StatePath = Path.Combine(stateDir, $"drone{last}.json");
            m_Process = Process.Start(new ProcessStartInfo("dotnet", $"\"{DronePath()}\" --ip {Ip} --state \"{StatePath}\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
            });
            m_Process.OutputDataReceived += (s, e) => { lock (m_Output) m_Output.AppendLine(e.Data); };
            m_Process.BeginOutputReadLine();
        }

        public string Output { get { lock (m_Output) return m_Output.ToString(); } }

        /// <summary>A typed line on the drone's console (battery N, temp N, sensor X ok|fail, kick, ...).</summary>
        public void Type(string line) => m_Process.StandardInput.WriteLine(line);

        public void Dispose()
        {
            if (m_Process.HasExited) return;
            m_Process.Kill();
            m_Process.WaitForExit(5000);
        }

        // the stand-in's build output; built once into the test output folder when missing
        private static string DronePath()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "Drone"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            string output = Path.Combine(AppContext.BaseDirectory, "drone");
            string dll = Path.Combine(output, "Drone.dll");
            lock (typeof(DroneProcess))
            {
                if (File.Exists(dll)) return dll;
                using var build = Process.Start(new ProcessStartInfo("dotnet", $"build \"{Path.Combine(root, "stubs", "Drone")}\" -o \"{output}\"") { RedirectStandardOutput = true });
                build.StandardOutput.ReadToEnd();
                build.WaitForExit();
            }
            return dll;
        }
    }

    [Collection("app")]
    public class DroneTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "drone-tests-drones-" + Guid.NewGuid().ToString("N"));
        private readonly List<DroneProcess> m_Drones = new List<DroneProcess>();
        private readonly StringWriter m_Out = new StringWriter();
        private readonly Start.Commands m_Commands;

        public DroneTests(RunningApp app)
        {
            m_Commands = new Start.Commands(m_Out);
        }

        public void Dispose()
        {
            foreach (DroneProcess drone in m_Drones) drone.Dispose();
            // the app forgets the stopped drones (no more announcements)
            RunningApp.RunUntil(() => GameMain.GameEntry.DroneMgr.NetDeviceDict.IsEmpty, 60 * 8);
        }

        private DroneProcess StartDrone(int last)
        {
            var drone = new DroneProcess(last, m_Dir);
            m_Drones.Add(drone);
            return drone;
        }

        private static DroneManager Drones => GameMain.GameEntry.DroneMgr;

        private static bool RunSeconds(float seconds, Func<bool> done = null)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                if (done != null && done()) return true;
                EngineLoop.Tick(1f / 60f);
                System.Threading.Thread.Sleep(5);
            }
            return done == null || done();
        }

        private string Show(string path = null)
        {
            m_Out.GetStringBuilder().Clear();
            m_Commands.Run(path == null ? "show" : "show " + path);
            return m_Out.ToString();
        }

        // a typed line, then a few frames (a hand is not faster than the screen)
        private void Do(string line)
        {
            m_Commands.Run(line);
            RunSeconds(0.3f);
        }

        private DeviceForm OpenDeviceForm()
        {
            GameMain.GameEntry.UI.OpenUIForm(UIFormId.DeviceForm);
            RunSeconds(2, () => GameMain.GameEntry.UI.GetUIForm(UIFormId.DeviceForm) != null);
            return (DeviceForm)GameMain.GameEntry.UI.GetUIForm(UIFormId.DeviceForm);
        }

        private void CloseForms()
        {
            foreach (var form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => !(f.Logic is LoginForm)).ToArray())
                GameMain.GameEntry.UI.CloseUIForm(form);
            RunSeconds(0.5f);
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
            CloseForms();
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
            GameMain.GameEntry.Event.Subscribe(OnDroneOfflineEventArgs.EventId, (s, e) => offline.Add(((OnDroneOfflineEventArgs)e).NetDevice.SN));
            Assert.True(RunSeconds(10, () => Drones.NetDeviceDict.Count == 1));
            OpenDeviceForm();
            RunSeconds(0.3f);
            Do("click m_DeviceItemPrefab(Clone)");
            Do("click DeviceForm/m_FightOrUnfightButton");
            Assert.True(RunSeconds(5, () => Drones.LinkedPlane != null));
            RunSeconds(0.3f);
            Assert.Contains("m_DeviceStatusText: Connected", Show("DeviceForm"));
            Do("click DeviceForm/m_FightOrUnfightButton");
            Assert.Null(Drones.LinkedPlane);
            Assert.True(RunSeconds(3, () => Drones.NetDeviceDict.Count == 1));
            drone.Dispose();
            Assert.True(RunSeconds(8, () => offline.Count > 0));
            RunSeconds(0.3f);
            CloseForms();
            Assert.Equal("250805000002", offline[0]);
            Assert.Empty(Drones.NetDeviceDict);
        }

        // the rules the jobs rest on: MAVLink frames as the app reads them (UDP bytes and TCP stream), and the offline timeout

        private static readonly IPEndPoint s_From = new IPEndPoint(IPAddress.Parse("127.0.0.2"), 8085);

        private static List<byte> Listen(uint msgid)
        {
            var modes = new List<byte>();
            MavlinkMessageMgr.Instance.AddMLListener(msgid, (msg, from) => modes.Add(((mavlink_app_heartbeat_t)msg.data).mode));
            return modes;
        }

        private static byte[] Frame(byte mode) => MavlinkCUtil.GenerateMAVLinkPacket(new mavlink_app_heartbeat_t(mode), 7, false);

        [Fact]
        public void FrameRoundTripsAndBadChecksumIsDropped()
        {
            byte[] frame = Frame(42);
            Assert.Equal(0xFD, frame[0]);
            MAVLinkMessage message = MavlinkCUtil.MavlinkParse.ReadPacket(new MemoryStream(frame));
            Assert.Equal(7, message.sysid);
            Assert.Equal(42, ((mavlink_app_heartbeat_t)message.data).mode);

            byte[] bad = (byte[])frame.Clone();
            bad[bad.Length - 1] ^= 0xFF;
            Assert.Null(MavlinkCUtil.MavlinkParse.ReadPacket(new MemoryStream(bad)));
            List<byte> modes = Listen(message.msgid);
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(bad, s_From);
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(Frame(43), s_From);
            Assert.Equal(new byte[] { 43 }, modes);
        }

        [Fact]
        public void FrameSplitAcrossTwoReadsIsJoined()
        {
            byte[] frame = Frame(5);
            List<byte> modes = Listen(new MAVLinkMessage(frame).msgid);
            byte[] rest = MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(frame.Take(6).ToArray(), s_From);
            Assert.Empty(modes);
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(rest.Concat(frame.Skip(6)).ToArray(), s_From);
            Assert.Equal(new byte[] { 5 }, modes);

            // the TCP link reads a frame whose halves come apart in time
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            using Socket drone = listener.AcceptSocket();
            CommunicationMgr.TCP.TCPStartReceveMavlinkMsg(client, null);
            drone.Send(Frame(6).Take(4).ToArray());
            System.Threading.Thread.Sleep(100);
            drone.Send(Frame(6).Skip(4).ToArray());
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
            var message = new MAVLinkMessage(unknown);
            Assert.Equal(0x0ABCDEu, message.msgid);
            Assert.Null(message.data);
            byte[] frame = Frame(9);
            List<byte> modes = Listen(new MAVLinkMessage(frame).msgid);
            MavlinkMessageMgr.Instance.ReceveMavlinkMsgBytes(unknown.Concat(frame).ToArray(), s_From);
            Assert.Equal(new byte[] { 9 }, modes);
        }

        [Fact]
        public void DeviceIsOfflineAfterFiveSecondsWithoutItsReports()
        {
            var announce = new mavlink_broadcast_plane_status_t { sn = Encoding.UTF8.GetBytes("SN1"), ip = Encoding.UTF8.GetBytes("127.0.0.9") };
            var device = new NetDevice(IPAddress.Parse("127.0.0.9"), announce);
            Assert.False(device.CheckUdpIsOffline());
            device.T232UpdateTime = DateTime.Now.AddSeconds(-5.1);
            Assert.True(device.CheckUdpIsOffline());

            Assert.False(device.CheckTcpIsOffline(2));
            device.Update(new mavlink_report_flight_data_t());
            device.T206UpdateTime = DateTime.Now.AddSeconds(-4.5);
            Assert.False(device.CheckTcpIsOffline(2));
            device.T206UpdateTime = DateTime.Now.AddSeconds(-5.1);
            Assert.True(device.CheckTcpIsOffline(2));
        }
    }
}

// Stand-in for the drone: running the Python program the app uploaded (plane command MICRO_PYTHON) and stopping it
// when the app's stop message arrives (broadcast_plane_status_t carrying this drone's SN, sent to the drone's fixed
// address, port 8085: DRONE_FIXED_ADDRESS here, as the app reads it).
// Ack results as the app's PythonForm reads them: 1 running (the app then drops its link), 2 could not be run.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MAVLink;

namespace DroneStandIn
{
    public partial class Drone
    {
        public const byte MicroPythonCmd = 19;
        public const byte PythonRunning = 1, PythonNotRun = 2;

        private Socket m_FixedUdp;

        /// <summary>The program running (its kept path), null when none runs.</summary>
        public string RunningProgram { get; private set; }

        private void StartPythonStopListener()
        {
            string fixedAddress = Environment.GetEnvironmentVariable("DRONE_FIXED_ADDRESS");
            if (string.IsNullOrEmpty(fixedAddress) || IPAddress.Parse(fixedAddress).Equals(m_Ip)) return;
            try
            {
                var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                s.Bind(new IPEndPoint(IPAddress.Parse(fixedAddress), UdpPort));
                m_FixedUdp = s;
                new Thread(() => UdpLoop(s)) { IsBackground = true }.Start();
                Log($"listening for the stop message on the fixed address {fixedAddress}:{UdpPort}");
            }
            catch (SocketException e) { Log($"no listener on the fixed address {fixedAddress}:{UdpPort}: {e.Message}"); }
        }

        private void OnMicroPython(mavlink_plane_command_t t, EndPoint replyTo)
        {
            string program = LastFile != null && LastFile.EndsWith(".py", StringComparison.OrdinalIgnoreCase) ? LastFile : null;
            byte result;
            lock (Lock)
            {
                result = program != null ? PythonRunning : PythonNotRun;
                // Only the path is recorded; nothing is executed, unlike the drone, which runs the
                // uploaded program.
                if (program != null) RunningProgram = program;
            }
            Log(program != null
                ? $"python program {Path.GetFileName(program)} running ({File.ReadAllLines(program).Length} lines) (token {t.token}) -> ack result {result}"
                : $"python: no program received (token {t.token}) -> ack result {result}");
            Send(new mavlink_plane_ack_t(t.token, State.Id, t.cmd, t.type, result), replyTo);
        }

        private void OnPythonStop(mavlink_broadcast_plane_status_t t, EndPoint from)
        {
            string sn = t.sn == null ? "" : Encoding.UTF8.GetString(t.sn).Replace("\0", "");
            if (sn != State.SN)
            {
                Log($"stop message from {from} for SN {sn}: not this drone");
                return;
            }
            string program;
            lock (Lock)
            {
                program = RunningProgram;
                // Clearing the record is all the stopping done here, since no program ever ran.
                RunningProgram = null;
            }
            Log(program != null ? $"stop message from {from}: python program {Path.GetFileName(program)} stopped"
                : $"stop message from {from}: no python program running");
        }
    }
}

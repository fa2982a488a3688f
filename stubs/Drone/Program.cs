// Stand-in for the drone (the Hula flight controller's network side), a program of its own on a loopback address.
// It announces itself the way the app's DroneManager listens (broadcast_plane_status_t to UDP 8668), takes the app's
// TCP link on port 8888 and its UDP messages on port 8085 (app heartbeat, commands), acks commands with the same
// cmd/token, keeps its own state (id, SN, Wi-Fi name and password, activation, battery...) in a JSON file and reports it
// (plane_status_t, report_stats_t, report_flight_data_t) while linked. Typed lines on stdin change it (see Console.cs).
// Its HTTP server on port 12346 (Http.cs) lists and serves its media and log files.
// Start: dotnet run --project stubs/Drone -- --ip 127.0.0.2 --state DIR/drone2.json [--id N] [--broadcast 127.255.255.255]
// (one process per drone, each on its own 127.x address; the app's DRONE_BROADCAST_ADDRESS=127.255.255.255 reaches them all).
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace DroneStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            string ip = "127.0.0.2", state = null, broadcast = "127.255.255.255";
            int? id = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--ip": ip = args[i + 1]; break;
                    case "--state": state = args[i + 1]; break;
                    case "--id": id = int.Parse(args[i + 1]); break;
                    case "--broadcast": broadcast = args[i + 1]; break;
                    default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
                }
            }
            if (args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: Drone --ip 127.0.0.2 [--state FILE.json] [--id N] [--broadcast 127.255.255.255]");
                return 2;
            }
            IPAddress address = IPAddress.Parse(ip);
            state ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DroneStandIn", $"drone-{ip}.json");
            byte last = address.GetAddressBytes()[3];
            DroneState s = DroneState.Load(state, (ushort)(id ?? last), last);
            if (id.HasValue) s.Id = (ushort)id.Value;
            s.Save();

            var drone = new Drone(address, IPAddress.Parse(broadcast), s);
            drone.Start();
            drone.StartHttp();
            drone.StartLogs(state);
            drone.StartCamera();
            Console.WriteLine($"drone {s.Id} SN {s.SN} \"{s.Name}\" on {ip}: tcp {Drone.TcpPort}, udp {Drone.UdpPort}, announcing to {broadcast}:{Drone.AppPort}; state {state}");
            DroneConsole.Run(drone);
            drone.Stop();
            return 0;
        }
    }
}

// Stand-in for the drone: typed lines on stdin change what the drone reports (a person's hands on the real drone).
using System;

namespace DroneStandIn
{
    public static class DroneConsole
    {
        private const string Help =
            "commands: battery N | drain SECONDS (1% per SECONDS while linked, 0 off) | temp N | sensor imu|mag|baro|flow|bottom|qr|tof ok|fail\n" +
            "          hit ATTACKER_SN | marker X Y SIDE CELLS (a marker card in the camera's view; CELLS 1 light, 0 dark) | marker none\n" +
            "          deactivate | kick (drop the app's link) | reboot [SECONDS] | status | help | quit";

        public static void Run(Drone drone)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                if (w[0] == "quit" || w[0] == "exit") return;
                try
                {
                    Console.WriteLine(Do(drone, w));
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine($"bad command: {line}\n{Help}");
                }
            }
            // stdin closed: keep running until the process is ended
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private static string Do(Drone drone, string[] w)
        {
            DroneState s = drone.State;
            switch (w[0])
            {
                case "battery":
                    lock (drone.Lock) { s.Battery = byte.Parse(w[1]) > 100 ? (byte)100 : byte.Parse(w[1]); s.Save(); }
                    return $"battery {s.Battery}%";
                case "drain":
                    drone.DrainSeconds = int.Parse(w[1]);
                    return drone.DrainSeconds > 0 ? $"battery drains 1% every {drone.DrainSeconds} s while linked" : "drain off";
                case "temp":
                    lock (drone.Lock) { s.Temperature = sbyte.Parse(w[1]); s.Save(); }
                    return $"temperature {s.Temperature}";
                case "sensor":
                    {
                        ushort bit = w[1] switch
                        {
                            "imu" => DroneState.Imu, "mag" => DroneState.Magnetometer, "baro" => DroneState.Barometer,
                            "flow" => DroneState.Flow, "bottom" => DroneState.BottomCamera, "qr" => DroneState.QR, "tof" => DroneState.TOF,
                            _ => throw new FormatException()
                        };
                        bool ok = w[2] == "ok" ? true : w[2] == "fail" ? false : throw new FormatException();
                        lock (drone.Lock) { s.SensorsHealth = ok ? (ushort)(s.SensorsHealth | bit) : (ushort)(s.SensorsHealth & ~bit); s.Save(); }
                        return $"sensor {w[1]} {(ok ? "ok" : "fail")}, health 0x{s.SensorsHealth:X4}";
                    }
                case "deactivate":
                    lock (drone.Lock) { s.Activated = false; s.ActivateTime = null; s.Save(); }
                    return "not activated";
                case "hit":
                    return drone.Hit(w[1]);
                case "marker":
                    return drone.Marker(w);
                case "kick":
                    drone.Unlink("link dropped by hand");
                    return "ok";
                case "reboot":
                    drone.Reboot(w.Length > 1 ? int.Parse(w[1]) : 5);
                    return "rebooting";
                case "status":
                    lock (drone.Lock)
                        return $"id {s.Id} SN {s.SN} wifi \"{s.Name}\"/\"{s.Password}\" mode {s.WiFiMode} channel {s.WiFiChannel} broadcast {s.WiFiBroadcast}\n" +
                            $"activated {s.Activated} {s.ActivateTime} | battery {s.Battery}% temp {s.Temperature} health 0x{s.SensorsHealth:X4}/0x{s.SensorsPresent:X4}\n" +
                            $"{drone.SettingsLine()}\n" +
                            $"link {(drone.ClientEndPoint?.ToString() ?? "none")} | app heartbeat {(drone.LastAppHeartbeat == default ? "never" : drone.LastAppHeartbeat.ToString("HH:mm:ss"))} mode {drone.AppMode} | app time {drone.AppTime}";
                default:
                    return drone.FlightInput(w) ?? Help + "\n" + Drone.FlightHelp;
            }
        }
    }
}

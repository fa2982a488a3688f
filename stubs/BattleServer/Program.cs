// Stand-in for the LAN battle server, a program of its own: it announces its address on UDP 8280 (the race mode
// screen listens there), serves the room HTTP API on 8281 and each player's room WebSocket /room/ws/{roomId}/{linkId}.
// Typed lines on stdin are what a person at the server does: rooms | kick ROOMID UID | dissolve ROOMID | quit.
// Start: dotnet run --project stubs/BattleServer -- [--ip ADDRESS] [--port 8281] [--broadcast 255.255.255.255]
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BattleServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            string ip = null, broadcast = "255.255.255.255";
            int port = 8281;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--ip": ip = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--broadcast": broadcast = args[i + 1]; break;
                    default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
                }
            }
            // the address announced: the first non-loopback IPv4 address, as a LAN server has
            ip ??= NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))?.ToString() ?? "127.0.0.1";
            var server = new Server(ip, port, IPAddress.Parse(broadcast));
            server.Start();
            Server.Log($"battle server on {ip}: http and room websocket on port {port}, announcing to {broadcast}:{Server.AnnouncePort}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                if (w[0] == "quit") return 0;
                Console.WriteLine(w[0] switch
                {
                    "rooms" => server.Rooms.Describe(),
                    "kick" when w.Length == 3 => server.Kick(w[1], w[2]),
                    "dissolve" when w.Length == 2 => server.Dissolve(w[1]),
                    _ => "commands: rooms | kick ROOMID UID | dissolve ROOMID | quit",
                });
            }
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }
}

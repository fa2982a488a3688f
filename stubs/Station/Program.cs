// Stand-in for a set of UWB base stations (a program of its own). The station the app's phone joins is a TCP client
// of the app's StationModule server (port 8887): it connects from one fixed local port (the server takes a second
// connection only from the first endpoint), sends its frames in one write, reads what the app has queued until the app
// closes, and connects again every 40 ms. The stations' own Wi-Fi set-up is a TCP server on port 8889 (the address the
// app's StationWiFiForm calls 192.168.1.1) taking "ssid:NAME,passwd:PASS".
// Start: dotnet run --project stubs/Station -- [--app 127.0.0.1] [--port 8887] [--local-port 8886] [--wifi-ip 127.0.0.1]
//        [--stations 4]
// Typed lines on stdin: offline N, online N, battery N PERCENT, version N A.B.C.D, status, quit.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StationStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            string app = "127.0.0.1", wifiIp = "127.0.0.1";
            int port = 8887, localPort = 8886, count = 4;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--app": app = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--local-port": localPort = int.Parse(args[i + 1]); break;
                    case "--wifi-ip": wifiIp = args[i + 1]; break;
                    case "--stations": count = int.Parse(args[i + 1]); break;
                    default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
                }
            }
            var stations = new Stations(count, Console.Out);
            var server = new IPEndPoint(IPAddress.Parse(app), port);
            var wifi = new TcpListener(IPAddress.Parse(wifiIp), 8889);
            wifi.Start();
            new Thread(() => Link(stations, server, localPort)) { IsBackground = true }.Start();
            new Thread(() => WiFi(stations, wifi)) { IsBackground = true }.Start();
            Console.WriteLine($"{count} stations: linking to the app at {server} from port {localPort}; Wi-Fi set-up on {wifiIp}:8889");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                stations.Type(line);
            }
            wifi.Stop();
            return 0;
        }

        // one exchange a connection: our frames out, the app's queued bytes in until it closes
        private static void Link(Stations stations, IPEndPoint server, int localPort)
        {
            bool linked = false;
            while (true)
            {
                try
                {
                    using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        socket.Bind(new IPEndPoint(server.Address, localPort));
                        socket.Connect(server);
                        socket.ReceiveTimeout = 2000;
                        socket.Send(stations.Outgoing());
                        var received = new MemoryStream();
                        var buffer = new byte[4096];
                        int n;
                        while ((n = socket.Receive(buffer)) > 0) received.Write(buffer, 0, n);
                        if (!linked) Console.WriteLine($"linked to the app at {server}");
                        linked = true;
                        stations.Receive(received.ToArray());
                    }
                }
                catch (SocketException e)
                {
                    if (linked) Console.WriteLine($"link to the app lost: {e.SocketErrorCode}");
                    linked = false;
                    Thread.Sleep(500);
                }
                Thread.Sleep(40);
            }
        }

        private static void WiFi(Stations stations, TcpListener listener)
        {
            while (true)
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        var received = new MemoryStream();
                        stream.CopyTo(received);
                        stations.WiFi(Encoding.UTF8.GetString(received.ToArray()));
                    }
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                    if (e is SocketException s && s.SocketErrorCode == SocketError.Interrupted) return;
                    Console.WriteLine($"wifi: {e.Message}");
                }
            }
        }
    }
}

// Stand-in for the company's web API (the app's HttpComponent base URL: /sign/game/..., /usernew/game/...,
// /api/game/..., /user/..., /Apps/version, /Pc/Firmware2) and for the Aliyun OSS bucket the avatar is put to.
// A program of its own on loopback: http://127.0.0.1:8900/ by default; the port is taken from `--port N` or the
// env var WEBAPI_PORT. `--state FILE` (or WEBAPI_STATE) keeps accounts, sessions, profiles... in that JSON file
// across runs; without it everything lives in memory.
// Every answer is {"status":..,"tips":..,"data":..,"uploadTimes":..} with a `Date` header (read by the app's
// network-time check) and a `sessid` header (the session the request used or the one it opened); the app sends
// its session back in the `sendsessid` header. Verify codes are not sent anywhere: each one is printed.
// Data beside the program: notices.json (notices), versions.json (app packages by upobject, firmware by upobject),
// dances.json (dance store), chapters.json (chapter/level catalogue merged with each user's progress), files/
// (downloads named by versions.json / dances.json, served at /files/NAME with Range support).
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace WebApi
{
    public static class Program
    {
        public const int DefaultPort = 8900;

        public static int Main(string[] args)
        {
            int port = DefaultPort;
            string statePath = Environment.GetEnvironmentVariable("WEBAPI_STATE");
            string env = Environment.GetEnvironmentVariable("WEBAPI_PORT");
            if (!string.IsNullOrEmpty(env)) port = int.Parse(env);
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--state") statePath = args[++i];
            }

            string baseUrl = "http://127.0.0.1:" + port;
            var server = new Server(baseUrl, AppContext.BaseDirectory, statePath);
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            Console.WriteLine("web api stand-in listening on " + baseUrl + (statePath != null ? ", state " + Path.GetFullPath(statePath) : ""));
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; listener.Stop(); };
            new System.Threading.Thread(() => { string line; while ((line = Console.ReadLine()) != null) { string said = server.Typed(line); if (said != null) Console.WriteLine(said); } }) { IsBackground = true }.Start();
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { break; }
                Task.Run(() => server.Handle(context));
            }
            return 0;
        }
    }
}

// The start: plays Unity's part and no more. It builds what the app's launch scene holds, runs the player
// loop in real time and reads typed input from standard input, one command a line (see README).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Launcher.Build();
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }) { IsBackground = true };
            reader.Start();

            var commands = new Commands(Console.Out);
            var clock = Stopwatch.StartNew();
            double last = 0, resumeAt = 0;
            while (true)
            {
                double now = clock.Elapsed.TotalSeconds;
                EngineLoop.Tick((float)(now - last));
                last = now;
                while (now >= resumeAt && lines.TryTake(out string line))
                {
                    double wait = commands.Run(line);
                    if (wait < 0)
                    {
                        EngineLoop.Quit();
                        return 0;
                    }
                    resumeAt = now + wait;
                }
                // a player runs at Application.targetFrameRate when it is set, else at its default
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : Launcher.FrameRate;
                double sleep = now + 1.0 / rate - clock.Elapsed.TotalSeconds;
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, sleep)));
            }
        }
    }
}

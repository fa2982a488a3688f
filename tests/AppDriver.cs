using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GameMain;
using UnityEngine;
using UnityGameFramework.Runtime;
using Xunit;

namespace Tests
{
    /// <summary>The shared app driven as a person does: the engine run while waiting, lines typed through the start's commands.</summary>
    public static class AppDriver
    {
        /// <summary>
        /// One writer takes the output of every typed line. Show and Run clear it first, so they
        /// return only what their own line printed. Do and DoThen never clear it.
        /// </summary>
        private static readonly StringWriter s_Out = new StringWriter();
        private static readonly Start.Commands s_Commands = new Start.Commands(s_Out);

        // the engine run for SECONDS, or until DONE holds (true if it does at the end)
        public static bool RunSeconds(float seconds, Func<bool> done = null, int sleep = 5)
        {
            // Time here is wall-clock time, not frame count. Each pass ticks one 1/60 s frame and
            // then sleeps, so a slow tick means fewer frames in the same seconds.
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                if (done != null && done()) return true;
                EngineLoop.Tick(1f / 60f);
                System.Threading.Thread.Sleep(sleep);
            }
            // With no condition, running the full time counts as success. With a condition, it is
            // checked once more so that one met on the last frame still counts.
            return done == null || done();
        }

        // the engine run until DONE holds, false after SECONDS
        public static bool Until(Func<bool> done, double seconds = 10, int sleep = 1)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // The timeout is checked only while DONE is false. A condition that already holds
                // returns true before any frame runs, even when SECONDS is 0.
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                EngineLoop.Tick(1f / 60f);
                System.Threading.Thread.Sleep(sleep);
            }
            return true;
        }

        public static string Show(string path = null)
        {
            s_Out.GetStringBuilder().Clear();
            s_Commands.Run(path == null ? "show" : "show " + path);
            return s_Out.ToString();
        }

        // typed lines, each followed by a short run (a hand is not faster than the screen)
        public static void Do(params string[] lines) => DoThen(0.3f, lines);

        public static void DoThen(float seconds, params string[] lines)
        {
            foreach (string line in lines)
            {
                s_Commands.Run(line);
                RunSeconds(seconds);
            }
        }

        // a typed line, then five frames; what it printed
        public static string Run(string line)
        {
            s_Out.GetStringBuilder().Clear();
            s_Commands.Run(line);
            // The five frames let the UI react to the line, and anything printed during them is
            // part of the result.
            for (int i = 0; i < 5; i++) EngineLoop.Tick(1f / 60f);
            return s_Out.ToString();
        }

        // typed lines that must print nothing
        public static void Typed(params string[] lines)
        {
            foreach (string line in lines) Assert.Equal("", Run(line));
        }

        // a typed line whose request must come back as the response event with that id
        public static void Step(string line, int responseEventId, double seconds = 10)
        {
            bool answered = false;
            EventHandler<GameFramework.Event.GameEventArgs> handler = (s, e) => answered = true;
            GameMain.GameEntry.Event.Subscribe(responseEventId, handler);
            try
            {
                // Typed asserts the line printed nothing, so a rejected command fails here instead
                // of waiting out the timeout.
                Typed(line);
                Assert.True(Until(() => answered, seconds), line + " got no response " + responseEventId);
            }
            finally
            {
                // Unsubscribed in finally so that a failed assertion does not leave the handler
                // attached for later tests.
                GameMain.GameEntry.Event.Unsubscribe(responseEventId, handler);
            }
        }

        public static string Text(string path) => Start.Commands.Find(path).GetComponent<UnityEngine.UI.Text>().text;

        // every form closed but those KEEP holds for
        public static void CloseFormsBut(Func<UIForm, bool> keep)
        {
            // The matching forms are copied to an array first, so none is closed while the loaded
            // forms are still being enumerated.
            foreach (UIForm form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => !keep(f)).ToArray())
                GameMain.GameEntry.UI.CloseUIForm(form);
            RunSeconds(0.5f);
        }

        // back to the menu's screens (the tips form stays: the app opens it once, at the start)
        public static void CloseForms(bool keepDrivingScreen = false) =>
            CloseFormsBut(f => f.Logic is LoginForm || f.Logic is MenuForm || f.Logic is TipsForm || (keepDrivingScreen && f.Logic is AerialForm));

        public static void Logout()
        {
            // a visitor confirms in a dialog, an account logs out from its panel
            if (!Start.Commands.Find("MenuForm/m_UserSettingsPanel").activeSelf) Do("click MenuForm/m_UserButton");
            // A dialog at this point means the visitor path. Without one, the account's logout
            // button is used.
            if (GameMain.GameEntry.UI.HasUIForm(UIFormId.DialogForm)) Do("click DialogForm/Mode2/m_ConfirmButton");
            else Do("click MenuForm/m_UserSettingsPanel/m_LogoutButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
        }

        // a test that failed half-way leaves its screens: back to the menu, then to the login screen with the tips form open
        public static void LeaveDrivingToLogin()
        {
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureDriving driving)
            {
                driving.GotoMenu(false);
                RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm));
            }
            CloseForms();
            // Logout runs only from the menu. If the login screen is already up, there is nothing
            // to log out.
            if (GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)) Logout();
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin));
            // CloseForms keeps an open tips form but never reopens one. It is opened here so every
            // test starts with it.
            if (!GameMain.GameEntry.UI.HasUIForm(UIFormId.TipsForm)) GameMain.GameEntry.UI.OpenUIForm(UIFormId.TipsForm);
        }

        // the visitor logs in once the drone at IP is seen; the menu links it
        public static void VisitorLogin(string ip)
        {
            // The login is clicked only after the app has seen the drone at IP.
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.ContainsKey(ip)));
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.LinkedPlane != null && GameMain.GameEntry.DroneMgr.GetActivateStatus()));
        }

        // the visitor logs in, then the menu's Aerial button opens the driving screen
        public static void OpenDrivingScreen(string ip)
        {
            VisitorLogin(ip);
            Do("click MenuForm/m_AerialButton");
            // "Standby" in the fly text is taken as the driving screen being ready.
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureDriving && Show("AerialForm").Contains("m_FlyText: Standby")));
        }
    }

    /// <summary>One activated drone stand-in for a test class, on 127.0.0.LAST; its state file kept as a real one keeps it.</summary>
    public abstract class ActivatedDrone : IDisposable
    {
        public readonly string Dir;
        public readonly DroneProcess Drone;

        protected ActivatedDrone(int last, string name, string more = "")
        {
            // A fresh directory per instance, so drone state files from earlier or concurrent runs
            // never mix.
            Dir = Path.Combine(Path.GetTempPath(), $"drone-tests-{name}-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            // The name drone{last}.json is the path DroneProcess passes as --state. For last 5 the
            // SN is "250805000005"; for 21 it is "250805000021". MORE is inserted inside the
            // object, so it must begin with a comma.
            File.WriteAllText(Path.Combine(Dir, $"drone{last}.json"),
                $"{{ \"SN\": \"2508050000{last:D2}\", \"Id\": {last}, \"Name\": \"Hula-000{last:D2}\", \"Activated\": true, \"ActivateTime\": \"2026-01-01 00:00:00\"{more} }}");
            Drone = new DroneProcess(last, Dir);
        }

        public void Dispose()
        {
            Drone.Dispose();
            // the app forgets the stopped drone (no more announcements)
            AppDriver.RunSeconds(8, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.IsEmpty);
        }
    }
}

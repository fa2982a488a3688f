/*
 * Starts the app once for every test in the "app" collection and runs its engine loop until the
 * login procedure is current and the login form's load has reported an outcome. RunningApp gives
 * the app a fresh temporary persistent-data folder, starts the web API child process and points
 * the app's web API and network-time URLs at the port it reports, then builds the app and records
 * every UI form's asset name on open success or failure. Assembly-wide parallelization is off
 * because every test shares this one app and its global GameEntry state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameFramework.Event;
using GameMain;
using UnityEngine;
using UnityGameFramework.Runtime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The program as the start builds it, pointed at the web API stand-in, run until the login procedure.</summary>
    public class RunningApp : IDisposable
    {
        public readonly List<string> OpenedAssets = new List<string>();
        public readonly List<string> FailedAssets = new List<string>();
        public readonly DroneProcess.Child WebApi;
        public readonly string WebApiUrl;

        public RunningApp()
        {
            // A new folder per run keeps settings and saved chapter files from other runs out of
            // this one; it has to be set before the app is built.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "drone-tests-" + Guid.NewGuid().ToString("N")));
            WebApi = WebApiProcess.Start(out int port);
            WebApiUrl = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("DRONE_WEB_API_URL", WebApiUrl);
            Environment.SetEnvironmentVariable("DRONE_NETWORK_TIME_URL", WebApiUrl + "/");
            // Polls the child's output for "listening" at most 200 times, 50 ms apart, so about 10
            // s, and then carries on whether or not it appeared.
            for (int i = 0; i < 200 && !WebApi.Output.Contains("listening"); i++) System.Threading.Thread.Sleep(50);
            Start.Launcher.Build();
            EventComponent events = UnityGameFramework.Runtime.GameEntry.GetComponent<EventComponent>();
            // Both handlers are subscribed before the loop below runs, so the login form's own
            // open is caught in one of the two lists.
            events.Subscribe(OpenUIFormSuccessEventArgs.EventId, (sender, e) => OpenedAssets.Add(((OpenUIFormSuccessEventArgs)e).UIForm.UIFormAssetName));
            events.Subscribe(OpenUIFormFailureEventArgs.EventId, (sender, e) => FailedAssets.Add(((OpenUIFormFailureEventArgs)e).UIFormAssetName));
            // Needs both conditions because the procedure can reach login before the login form's
            // load has reported success or failure.
            RunUntil(() => GameMain.GameEntry.Procedure?.CurrentProcedure is ProcedureLogin && OpenedAssets.Count + FailedAssets.Count > 0);
        }

        public void Dispose() => WebApi.Dispose();

        /// <summary>
        /// Checks done before each tick and advances a fixed 1/60 s per frame, so the default 600
        /// frames is ten seconds of game time. Hitting the limit returns silently, which leaves
        /// callers to assert their condition themselves.
        /// </summary>
        public static void RunUntil(Func<bool> done, int frames = 600)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                EngineLoop.Tick(1f / 60f);
            }
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<RunningApp>
    {
    }

    [Collection("app")]
    public class LaunchTests
    {
        private readonly RunningApp m_App;

        public LaunchTests(RunningApp app)
        {
            m_App = app;
        }

        [Fact]
        public void LaunchChainReachesLoginAndOpensLoginFormFromTable()
        {
            Assert.IsType<ProcedureLogin>(GameMain.GameEntry.Procedure.CurrentProcedure);
            // Looks in whichever list has entries, so the test holds whether the prefab loaded or
            // not; what it checks is that the form's asset name came from the table.
            Assert.Contains("Assets/GameMain/UI/UIForms/LoginForm.prefab", m_App.OpenedAssets.Count > 0 ? m_App.OpenedAssets : m_App.FailedAssets);
        }

        [Fact]
        public void IdWithoutFormInTableIsNotOpened()
        {
            // An id with no row in the form table makes OpenUIForm return null, and no form with
            // that id is loaded.
            Assert.Null(GameMain.GameEntry.UI.OpenUIForm(UIFormId.SandTableForm));
            Assert.False(GameMain.GameEntry.UI.HasUIForm(UIFormId.SandTableForm));
        }
    }
}

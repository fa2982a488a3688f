using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using GameMain;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("app")]
    public class ProgrammingTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "drone-tests-programming-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter m_Out = new StringWriter();
        private readonly Start.Commands m_Commands;
        private DroneProcess m_Drone;
        private ClientWebSocket m_Page;
        private readonly List<string> m_PageReceived = new List<string>();

        public ProgrammingTests(RunningApp app)
        {
            m_Commands = new Start.Commands(m_Out);
        }

        public void Dispose()
        {
            // back to the login screen, whatever screen the test stopped on
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMain procedureMain) procedureMain.GotoMenu();
            RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu || GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin);
            foreach (var form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => !(f.Logic is LoginForm || f.Logic is MenuForm)).ToArray())
                GameMain.GameEntry.UI.CloseUIForm(form);
            if (RunSeconds(3, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm))) Do("click MenuForm/m_UserButton", "click DialogForm/Mode2/m_ConfirmButton");
            RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin);
            m_Page?.Dispose();
            m_Drone?.Dispose();
            if (m_Drone != null) RunSeconds(8, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.IsEmpty);
        }

        private static bool RunSeconds(float seconds, Func<bool> done = null)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                if (done != null && done()) return true;
                EngineLoop.Tick(1f / 60f);
                Thread.Sleep(5);
            }
            return done == null || done();
        }

        private void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                m_Commands.Run(line);
                RunSeconds(0.3f);
            }
        }

        private string Show(string path)
        {
            m_Out.GetStringBuilder().Clear();
            m_Commands.Run("show " + path);
            return m_Out.ToString();
        }

        // the page as the web view loads it: connects to the app's WebSocket and keeps what the app sends
        private void OpenPage()
        {
            m_Page = new ClientWebSocket();
            m_Page.ConnectAsync(new Uri("ws://127.0.0.1:4649/CallUnity"), CancellationToken.None).Wait(5000);
            var socket = m_Page;
            new Thread(() =>
            {
                var buffer = new byte[1 << 16];
                try
                {
                    while (socket.State == WebSocketState.Open)
                    {
                        WebSocketReceiveResult r = socket.ReceiveAsync(buffer, CancellationToken.None).Result;
                        if (r.MessageType == WebSocketMessageType.Close) return;
                        lock (m_PageReceived) m_PageReceived.Add(Encoding.UTF8.GetString(buffer, 0, r.Count));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private void PageSends(string json) =>
            m_Page.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait(5000);

        private bool PageGot(string funcType) => RunSeconds(5, () => { lock (m_PageReceived) return m_PageReceived.Any(m => m.Contains("\"FuncType\":" + funcType)); });

        [Fact]
        public void LabRefusesEmptyNameThenPythonFromThePageIsUploadedAndRun()
        {
            // an activated drone, linked by the menu
            Directory.CreateDirectory(m_Dir);
            File.WriteAllText(Path.Combine(m_Dir, "drone6.json"), "{\"SN\":\"250805000006\",\"Id\":6,\"Name\":\"Hula-00006\",\"Activated\":true,\"ActivateTime\":\"2026-01-01 00:00:00\"}");
            m_Drone = new DroneProcess(6, m_Dir);
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(25, () => GameMain.GameEntry.DroneMgr.LinkedPlane?.IPAddressString == "127.0.0.6" && GameMain.GameEntry.DroneMgr.GetActivateStatus()
                && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));

            Do("click MenuForm/m_ProgramButton");
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MBlockForm)));
            Do("click LabForm/m_SingleButton", "type LabForm/m_ProgramPanelTransform/m_ProgramNameInputField", "click LabForm/m_ProgramPanelTransform/m_ConfirmButton");
            Assert.Contains("Please enter a program name.", Show("TipsForm"));
            Do("type LabForm/m_ProgramPanelTransform/m_ProgramNameInputField Pyone", "click LabForm/m_ProgramPanelTransform/m_ConfirmButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.SingleForm) && GameMain.GameEntry.UI.HasUIForm(UIFormId.WebForm)));

            // the page: connected (the app answers with the saved blocks), block count, then the Python text asked for
            OpenPage();
            PageSends("{\"ClassType\":101,\"FuncType\":1011006}");
            Assert.True(PageGot("1004"));
            PageSends("{\"ClassType\":101,\"FuncType\":1011005,\"BlocksNumber\":4}");
            Assert.True(RunSeconds(2, () => Show("SingleForm/m_BlockNumberText").Contains(": 4")));
            Do("click SingleForm/m_PythonButton");
            Assert.True(PageGot("1008"));
            string python = "from hula import userapi\napi = userapi()\napi.single_fly_takeoff()\napi.single_fly_touchdown()\n";
            PageSends("{\"ClassType\":101,\"FuncType\":1011010,\"BlockJsonData\":\"{}\",\"BlockPythonData\":\"" + python.Replace("\n", "\\n") + "\"}");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.PythonForm)));

            // upload: file heads, file response, the file over TCP, the transfer result
            Do("click PythonForm/m_UploadButton");
            Assert.True(RunSeconds(8, () => Show("PythonForm/m_PythonLargeDialog").Contains("The program was uploaded to the drone.")));
            string kept = Path.Combine(m_Dir, "drone6-files", "1", "Pyone.py");
            Assert.Equal(python, File.ReadAllText(kept));
            Assert.Contains("transfer result 3", m_Drone.Output);

            // run: a long press, the drone runs it and the app lets the drone go
            Do("click PythonForm/m_PythonLargeDialog/m_ConfirmButton", "down PythonForm/m_RunButton");
            RunSeconds(1.5f);
            Do("up PythonForm/m_RunButton");
            Assert.True(RunSeconds(5, () => m_Drone.Output.Contains("python program Pyone.py running")));
            Assert.True(RunSeconds(3, () => GameMain.GameEntry.DroneMgr.LinkedPlane == null));

            // stop: no drone is linked now; the stop message carries the SN kept at the run, to the drone's fixed address
            Environment.SetEnvironmentVariable("DRONE_FIXED_ADDRESS", "127.0.0.6");
            Do("click PythonForm/m_StopButton");
            Environment.SetEnvironmentVariable("DRONE_FIXED_ADDRESS", null);
            Assert.True(RunSeconds(5, () => m_Drone.Output.Contains("python program Pyone.py stopped")));

            // leaving closes the programming screens
            ((ProcedureMain)GameMain.GameEntry.Procedure.CurrentProcedure).GotoMenu();
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.SingleForm)
                && !GameMain.GameEntry.UI.HasUIForm(UIFormId.PythonForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.WebForm)));
        }

        private static string Uav(int id, bool land)
        {
            string Num(string key, int value) => $"\"{key}\":{{\"opcode\":\"math_number\",\"fields\":{{\"NUM\":[\"{value}\",null]}}}}";
            return $"{{\"isStage\":false,\"name\":\"UAV {id}\",\"blocks\":{{" +
                "\"go\":{\"opcode\":\"event_whenflagclicked\",\"next\":\"pos\",\"topLevel\":true}," +
                "\"pos\":{\"opcode\":\"droneNormal_coordinate\",\"next\":\"up\",\"inputs\":{\"X\":[1,\"px\"],\"Y\":[1,\"py\"]}}," + Num("px", id * 100) + "," + Num("py", 0) + "," +
                $"\"up\":{{\"opcode\":\"droneNormal_takeOff\",\"next\":\"hold\"}}," +
                $"\"hold\":{{\"opcode\":\"droneNormal_hovering\",\"next\":{(land ? "\"down\"" : "null")},\"inputs\":{{\"DURATION\":[1,\"hd\"]}}}}," + Num("hd", 2) +
                (land ? ",\"down\":{\"opcode\":\"droneNormal_landing\",\"next\":null}" : "") + "}}";
        }

        private static string TeamBlocks(bool land) =>
            "{\"targets\":[{\"isStage\":true,\"name\":\"Stage\",\"blocks\":{}}," + Uav(2, land) + "," + Uav(1, land) + "],\"meta\":{\"pattern\":\"ADVENTURE\"}}";

        [Fact]
        public void TeamBlocksGiveOneDanceStepFilePerDroneAndTheHeader()
        {
            List<ScratchDanceInfo> steps = ScratchDanceInfo.CreateDanceByJson(TeamBlocks(true), false, out ScratchResultStatus status);
            Assert.Equal(ScratchResultStatus.Normal, status);
            Assert.Equal(new[] { 1, 2 }, steps.Select(s => s.DanceStepID));
            ulong stamp = 1796900000123;
            Assert.NotNull(ScratchDanceInfo.CreateDanceFile(steps, stamp));
            string folder = $"{Application.persistentDataPath}/{GameMain.GameEntry.Setting.GetString("UserId", "NullValue")}/ScratchDanceSteps/{stamp}";
            string[] header = File.ReadAllLines(Path.Combine(folder, "dancestep_header.dac"));
            Assert.Equal("V2.0.0", header[0]);
            foreach (int id in new[] { 1, 2 })
            {
                string file = Path.Combine(folder, $"dancestep{id}.dac");
                Assert.Contains(FileUtilityMd5(file), header);
            }
        }

        private static string FileUtilityMd5(string path) => FileUtility.GetFileMD5(path, 32768, true);

        [Fact]
        public void TeamBlocksWithoutLandingAreRefused()
        {
            Assert.Null(ScratchDanceInfo.CreateDanceByJson(TeamBlocks(false), false, out ScratchResultStatus status));
            Assert.Equal(ScratchResultStatus.NeedLand, status);
        }
    }
}

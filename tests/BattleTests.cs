using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using GameMain;
using UnityEngine;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>
    /// The app collection keeps this test from running alongside the other tests that drive the
    /// same app.
    /// </summary>
    [Collection("app")]
    public class BattleTests : IDisposable
    {
        /// <summary>
        /// SN of the second player, who exists only on the server; the drone's hit command names it
        /// as the shooter.
        /// </summary>
        private const string OtherSn = "250805000031";
        /// <summary>
        /// A fresh temporary folder for each test instance holds the drone's state file.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "drone-tests-battle-" + Guid.NewGuid().ToString("N"));
        private readonly DroneProcess m_Drone;
        private readonly DroneProcess.Child m_Server;

        public BattleTests(RunningApp app)
        {
            Directory.CreateDirectory(m_Dir);
            // The state file makes drone 21 activated, so the login is not held up by activation;
            // WiFiMode 2 is set as well.
            File.WriteAllText(Path.Combine(m_Dir, "drone21.json"),
                "{\"SN\":\"250805000021\",\"Id\":21,\"Name\":\"Hula-00021\",\"Activated\":true,\"ActivateTime\":\"2026-01-01 00:00:00\",\"WiFiMode\":2}");
            m_Drone = new DroneProcess(21, m_Dir);
            m_Server = new DroneProcess.Child(DroneProcess.Built("BattleServer"), "--ip 127.0.0.1 --broadcast 127.255.255.255");
        }

        /// <summary>
        /// Runs after the test, pass or fail, and undoes screens in the reverse order the test
        /// entered them.
        /// </summary>
        public void Dispose()
        {
            // back at the login screen, as the other tests expect, whatever step failed
            foreach (string key in new[] { "OpenRaceModeForm", "OpenRoomInfoForm", "OpenBattleModeForm" }) GameMain.GameEntry.Setting.SetBool(key, false);
            // Leaves a battle or a room through the procedures' own return calls, whichever one is
            // current.
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureBattle battle) battle.GotoMenu(true, false);
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureRoom room) room.OnReturnMenuEvent();
            // Both ways end at the menu, which is waited for before logging out.
            RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu);
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu menu)
            {
                menu.OnLogoutButtonClickEvent();
                RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin);
            }
            // Closes every form but the login screen, the tips form included.
            foreach (var form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => !(f.Logic is LoginForm)).ToArray())
                GameMain.GameEntry.UI.CloseUIForm(form);
            // The processes are stopped only after the app has left the screens that use them.
            m_Server.Dispose();
            m_Drone.Dispose();
            RunSeconds(8, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.IsEmpty);
        }

        [Fact]
        public void ServerRoomBattleLowersHpEndsWithResultsAndReturnsToTheRoom()
        {
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.NetDeviceDict.ContainsKey("127.0.0.21")));
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.DroneMgr.LinkedPlane != null && GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            Do("click MenuForm/m_RaceButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.RaceSelectForm)));
            Do("click BattleModeForm/m_BattleRoyaleButton");
            Assert.True(RunSeconds(10, () => Show("RaceModeForm").Contains("Team battle")));
            Do("click RaceModeForm/m_ModeMenuContent/Item_ModeMenuBtn(Clone)[0]");
            Do("click RaceModeForm/CreateRoomMenuButton");
            Do("type RaceModeForm/CreateRoomInputField Arena");
            Do("click RaceModeForm/CreateRoomSureButton");
            Assert.True(RunSeconds(10, () => Show("RoomForm").Contains("Txt_RoomName: Arena")));
            Do("type RoomForm/uidInputField 7001");
            Do("click RoomForm/uidSureButton");
            // The room procedure is current once RoomForm shows the room; its player dictionary is
            // watched directly.
            var room = (ProcedureRoom)GameMain.GameEntry.Procedure.CurrentProcedure;
            Assert.True(RunSeconds(10, () => room.playerInfoDict.Count == 1));
            // kicked by the server, the player's own room screen drops its seat; the player takes it again
            Assert.True(RunSeconds(10, () => Show("RoomForm").Contains("redItem(Clone)/Name_Text: 玩家7001")));
            // The server's console command names the room and the uid; the server output is the
            // failure message if the seat stays taken.
            m_Server.Process.StandardInput.WriteLine($"kick {room.RoomInfo.roomId} 7001");
            Assert.True(RunSeconds(10, () => room.playerInfoDict.Count == 0), m_Server.Output);
            Do("type RoomForm/uidInputField 7001", "click RoomForm/uidSureButton");
            Assert.True(RunSeconds(10, () => room.playerInfoDict.Count == 1));
            // the owner lowers the score to 100: one kill ends the game
            for (int i = 0; i < 9; i++) Do("click RoomForm/RoomStatusContent/m_RoomStatusItem(Clone)[1]/SubButton");
            Do("click RoomForm/m_SaveButton");
            // a second player joins from another app and gets ready
            Post("/player/add", $"{{\"uid\":\"7002\",\"roomId\":\"{room.RoomInfo.roomId}\",\"nickname\":\"Blue\",\"droneHP\":1000,\"droneLV\":100,\"attackPower\":100,\"isHomeowner\":2,\"linkId\":31,\"sn\":\"{OtherSn}\"}}");
            // gameStat 1 is the value the test then waits for on every player, so this marks the
            // other player ready.
            Post("/drone/edit", $"{{\"roomId\":\"{room.RoomInfo.roomId}\",\"gameStat\":1,\"sn\":\"{OtherSn}\"}}");
            Do("click RoomForm/m_ReadyButton");
            Assert.True(RunSeconds(10, () => room.playerInfoDict.Count == 2 && room.playerInfoDict.Values.All(p => p.gameStat == 1)));
            Do("click RoomForm/m_StartButton");
            // With both ready the owner can start; HP 1000 on the battle control form shows the
            // game began.
            Assert.True(RunSeconds(15, () => Show("BattleControlForm").Contains("hp_text: HP 1000")), Show());
            // the other player's laser lands: the hit drone reports it, the server lowers its HP
            m_Drone.Type("hit " + OtherSn);
            // One hit takes 100 of 1000, matching the attack power posted for the other player.
            Assert.True(RunSeconds(10, () => Show("BattleControlForm").Contains("hp_text: HP 900/1000")), m_Drone.Output);
            // Nine more hits take HP from 900 to 0: ten hits of 100 make the kill.
            for (int i = 0; i < 9; i++)
            {
                m_Drone.Type("hit " + OtherSn);
                // A done test that is never true makes each pause last the full 0.2 s.
                RunSeconds(0.2f, () => false);
            }
            // shot down: blue reaches the score, the results show the kill and the death, red lost
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.CompleteForm)), m_Drone.Output + m_Server.Output + Show());
            string results = Show("CompleteForm");
            Assert.Contains("Red1/m_PlayerNameText: 玩家7001", results);
            Assert.Contains("Red1/m_DeathNumberText: 1", results);
            Assert.Contains("Blue1/m_KillNumberText: 1", results);
            // The red side lost, so the title shows the defeat sprite.
            Assert.Contains("m_TitleBackground <m_DefeatSprite>", results);
            Do("click CompleteForm/m_ReturnRoomButton");
            // Returning leads into the same room, which must be the current procedure again.
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureRoom && Show("RoomForm").Contains("Txt_RoomName: Arena")), GameMain.GameEntry.Procedure.CurrentProcedure + Show());
        }

        /// <summary>
        /// Blocks until the server answers; the answer itself is not checked, the room's state
        /// afterwards is.
        /// </summary>
        private static void Post(string path, string json)
        {
            using var http = new HttpClient();
            http.PostAsync("http://127.0.0.1:8281" + path, new StringContent(json, Encoding.UTF8, "application/json")).Wait();
        }
    }
}

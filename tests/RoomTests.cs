/*
 * Tests of room and battle code. One drives the race screens against a spawned battle server
 * process. One feeds the room manager queued host messages through reflection. One points the
 * battle-room WebSocket client at a local HttpListener. Dispose clears the three form-opening
 * settings, leaves a room procedure for the menu, logs out, and closes every form except login, so
 * the next test of the shared app collection starts there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using GameMain;
using LitJson;
using Modules.Communication;
using Modules.RealMachine.Game;
using UnityEngine;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    [Collection("app")]
    public class RoomTests : IDisposable
    {

        /// <summary>
        /// The fixture is taken only so xUnit supplies the shared running app; it is not kept.
        /// </summary>
        public RoomTests(RunningApp app)
        {
        }

        public void Dispose()
        {
            // back at the login screen, as the other tests expect, whatever step failed
            foreach (string key in new[] { "OpenRaceModeForm", "OpenRoomInfoForm", "OpenBattleModeForm" }) GameMain.GameEntry.Setting.SetBool(key, false);
            // Each step waits for its procedure before the next: the room must be left before the
            // menu's logout can run.
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureRoom room)
            {
                room.OnReturnMenuEvent();
                RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu);
            }
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu menu)
            {
                menu.OnLogoutButtonClickEvent();
                RunSeconds(5, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin);
            }
            // Runs even when the waits above timed out, so no form other than login stays open.
            foreach (var form in GameMain.GameEntry.UI.GetAllLoadedUIForms().Where(f => !(f.Logic is LoginForm)).ToArray())
                GameMain.GameEntry.UI.CloseUIForm(form);
        }

        [Fact]
        public void ServerRoomIsCreatedFromTheRaceScreensAndLeft()
        {
            using var server = new DroneProcess.Child(DroneProcess.Built("BattleServer"), "--ip 127.0.0.1 --broadcast 127.255.255.255");
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            // no drone linked: the race button opens the battle modes; the app-hosted room needs a linked drone
            Do("click MenuForm/m_RaceButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.RaceSelectForm)));
            Do("click BattleModeForm/m_ScuffleButton");
            // Checked at once: with no drone linked, the scuffle button opens no ScuffleForm.
            Assert.False(GameMain.GameEntry.UI.HasUIForm(UIFormId.ScuffleForm));
            // the battle server's rooms: found by its announcement, the modes from the web API
            Do("click BattleModeForm/m_BattleRoyaleButton");
            Assert.True(RunSeconds(10, () => CommunicationMgr.HTTP.LANServerIP == "127.0.0.1" && Show("RaceModeForm").Contains("Free for all")));
            // [1] picks the second mode clone. The server's room listing below shows this room's
            // mode as mode 2 Free for all.
            Do("click RaceModeForm/m_ModeMenuContent/Item_ModeMenuBtn(Clone)[1]");
            Do("click RaceModeForm/CreateRoomMenuButton");
            Do("type RaceModeForm/CreateRoomInputField Arena");
            Do("click RaceModeForm/CreateRoomSureButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureRoom && Show("RoomForm").Contains("Txt_RoomName: Arena")));
            // Written to the server's standard input. The whole reported line is matched, from the
            // room id 1001 to its settings.
            server.Process.StandardInput.WriteLine("rooms");
            Assert.True(RunSeconds(10, () => server.Output.Contains("room 1001 \"Arena\" mode 2 Free for all duration 180s score 1000 speed 2 3v3")));
            // the race screen left for the room has faded out (a screen still open is not opened again)
            Assert.True(RunSeconds(5, () => !GameMain.GameEntry.UI.HasUIForm(UIFormId.RaceModeForm)));
            // back to the race screen, then out of the server's rooms to the battle modes
            Do("click RoomForm/m_ReturnButton");
            // On failure the message shows the current procedure and the full UI dump.
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.RaceModeForm)), GameMain.GameEntry.Procedure.CurrentProcedure + Show());
            Do("click RaceModeForm/m_ReturnButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureMenu && GameMain.GameEntry.UI.HasUIForm(UIFormId.RaceSelectForm)));
            // The OpenRaceModeForm setting must be false again after leaving.
            Assert.False(GameMain.GameEntry.Setting.GetBool("OpenRaceModeForm", false));
            // the battle modes return to the menu; the visitor logs out
            Do("click BattleModeForm/m_ReturnButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            Do("click MenuForm/m_UserButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(RunSeconds(10, () => GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin));
        }

        [Fact]
        public void HostAssignsCampsAndCreditsAKillUntilTheCampScoreIsFull()
        {
            RoomManager room = GameMain.GameEntry.Room;
            // Private state reached by reflection. The room info field is replaced, the server's
            // receive queue is fed directly, and RoomOwner is set to true.
            var field = typeof(RoomManager).GetField("m_RoomAndBattleInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            var queue = (Queue<byte[]>)typeof(RoomManager).GetField("m_WebSocketServerReceiveDataQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(room);
            typeof(RoomManager).GetProperty("RoomOwner").SetValue(room, true);
            try
            {
                // GameScore 200: two credits of 100 points make a camp full.
                field.SetValue(room, new RoomAndBattleInfo { GameScore = 200 });
                // the owner's own info, then two guests joining: camps alternate red, blue, red
                Receive(queue, 1, Guest("A"));
                Receive(queue, 0, Guest("B"), Guest("C"));
                RoomGuestInfo[] infos = room.RoomAndBattleInfo.RoomGuestInfos;
                // Camps follow join order: red (1), blue (2), red (1).
                Assert.Equal(new byte[] { 1, 2, 1 }, infos.Select(i => i.Camp).ToArray());
                // B (blue) reports being shot down by A (red): A gets the kill and 100 points, B waits to respawn
                RoomGuestInfo b = Guest("B");
                b.AttackerSNCode = Encoding.UTF8.GetBytes("A");
                b.RespawnStatus = 1;
                b.HpVolume = 0;
                // B is resent with attacker A, RespawnStatus 1 and HP 0. After one frame, A has
                // one kill and 100 points, and B's RespawnStatus is 2.
                Receive(queue, 0, b);
                infos = room.RoomAndBattleInfo.RoomGuestInfos;
                Assert.Equal(1, infos[0].KillNumber);
                Assert.Equal(100, infos[0].GuestScore);
                Assert.Equal(2, infos[1].RespawnStatus);
                // the red camp's score reaching the game score is full
                Assert.False(room.FullScoreForKillNumber(infos, infos[0]));
                // Red's score becomes A's 100 plus C's 100, which reaches the GameScore of 200.
                infos[2].GuestScore = 100;
                Assert.True(room.FullScoreForKillNumber(infos, infos[0]));
                // B shot down again by A once the red camp is full: the kill is not credited
                Receive(queue, 0, b);
                Assert.Equal(1, room.RoomAndBattleInfo.RoomGuestInfos[0].KillNumber);
            }
            finally
            {
                // Runs even when an assertion fails.
                room.Shutdown(0);
            }
        }

        [Fact]
        public void RoomMessagesAreDispatchedByTheirMsgId()
        {
            var listener = new HttpListener();
            // A fixed port, passed both to the listener and to StartListen below.
            int port = 8390;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var received = new List<(WS_RoomMsgID msgID, string Data)>();
            var events = UnityGameFramework.Runtime.GameEntry.GetComponent<UnityGameFramework.Runtime.EventComponent>();
            // Records each dispatched message's id and raw data for the checks below.
            EventHandler<GameFramework.Event.GameEventArgs> handler = (s, e) =>
            {
                var a = (OnBattleRoomWSMessageEventArgs)e;
                received.Add((a.msgID, a.Data));
            };
            events.Subscribe(OnBattleRoomWSMessageEventArgs.EventId, handler);
            string path = null;
            // Serves one connection: it records the path, accepts the upgrade, waits 300 ms, sends
            // four messages, then blocks on a receive.
            var serve = new Thread(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                path = ctx.Request.Url.AbsolutePath;
                WebSocket ws = ctx.AcceptWebSocketAsync(null).Result.WebSocket;
                Thread.Sleep(300);
                // Ids 1, 5 and 6, then one message with no msgId, which must dispatch with the
                // enum's default value.
                foreach (string m in new[] { "{\"msgId\":1,\"data\":\"{}\"}", "{\"msgId\":5,\"data\":\"\\\"7002\\\"\"}", "{\"msgId\":6,\"data\":\"02:59\"}", "{\"data\":\"x\"}" })
                    ws.SendAsync(Encoding.UTF8.GetBytes(m), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                // held open until the app closes it
                try { ws.ReceiveAsync(new byte[16], CancellationToken.None).Wait(); } catch (AggregateException) { }
            }) { IsBackground = true };
            serve.Start();
            try
            {
                // The room id "1001" and 3 appear in the request path as /room/ws/1001/3.
                BattleRoomWebSocketHandle.Instance.StartListen("127.0.0.1", port, "1001", 3);
                // On failure the message shows how many messages arrived and which path was
                // requested.
                Assert.True(RunSeconds(10, () => received.Count == 4), $"{received.Count} {path}");
                Assert.Equal("/room/ws/1001/3", path);
                Assert.Equal(new[] { WS_RoomMsgID.RoomInfo, WS_RoomMsgID.KickPlayer, WS_RoomMsgID.CountDown, default }, received.Select(r => r.msgID).ToArray());
                // Data carries the whole message text, not just its data field.
                Assert.Equal("{\"msgId\":6,\"data\":\"02:59\"}", received[2].Data);
            }
            finally
            {
                // Unsubscribes and closes the client and the listener, whatever the outcome.
                events.Unsubscribe(OnBattleRoomWSMessageEventArgs.EventId, handler);
                BattleRoomWebSocketHandle.Instance.Close();
                listener.Close();
            }
        }

        /// <summary>
        /// HpVolume 100, so a newly joined guest is alive.
        /// </summary>
        private static RoomGuestInfo Guest(string sn) => new RoomGuestInfo { SNCode = Encoding.UTF8.GetBytes(sn), HpVolume = 100 };

        // one client message as the room's WebSocket server queues it, then a frame of the room manager
        private static void Receive(Queue<byte[]> queue, byte owner, params RoomGuestInfo[] guests)
        {
            // Every message carries GameScore 200 and the owner flag as passed: 1 for the owner's
            // own info, 0 for guests.
            queue.Enqueue(Encoding.UTF8.GetBytes(JsonMapper.ToJson(new RoomAndBattleInfo { RoomOwner = owner, GameScore = 200, RoomGuestInfos = guests })));
            // One frame of 1/60 s lets the room manager take the queued message before the test
            // reads its state.
            EngineLoop.Tick(1f / 60f);
        }
    }
}

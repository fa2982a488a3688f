// Stand-in for the LAN battle server: its rooms, players and seats, the game clock, attacks and results, kept as the
// app's room packets (RoomInfo, PlayerInfo) and its room screens read them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace BattleServer
{
    public sealed class Room
    {
        public string RoomId, RoomName, ModeName;
        public int ModeId, Duration = 180, Score = 1000, FlightSpeed = 2, TeamSize = 3, FreeTeam = 2;
        public bool Playing;
        public int SecondsLeft;
        public readonly List<JsonObject> Players = new List<JsonObject>();
        public JsonNode Saved;

        public JsonObject Info() => new JsonObject
        {
            ["roomId"] = RoomId, ["roomName"] = RoomName, ["modeId"] = ModeId, ["modeName"] = ModeName, ["duration"] = Duration,
            ["score"] = Score, ["flightSpeed"] = FlightSpeed, ["teamSize"] = TeamSize, ["freeTeam"] = FreeTeam,
        };

        // seats 1-5 are red, 6-10 blue; a team has TeamSize seats
        public bool IsSeat(int seat) => (seat >= 1 && seat <= TeamSize) || (seat >= 6 && seat <= 5 + TeamSize);
        public static bool Red(int seat) => seat <= 5;
        public JsonObject BySn(string sn) => Players.FirstOrDefault(p => (string)p["sn"] == sn);
        public JsonObject ByUid(string uid) => Players.FirstOrDefault(p => (string)p["uid"] == uid);
        public int TeamPoints(bool red) => Players.Where(p => Red((int)p["droneId"]) == red).Sum(p => (int)p["killNum"]) * 100;
    }

    /// <summary>A message for a room's WebSocket: msgId (WS_RoomMsgID) and its data text; only to one uid when set.</summary>
    public sealed class Push
    {
        public string RoomId, Uid, Data;
        public int MsgId;
        public Push(string roomId, int msgId, string data, string uid = null) { RoomId = roomId; MsgId = msgId; Data = data; Uid = uid; }
    }

    public sealed class Rooms
    {
        public const int RespawnSeconds = 15;
        public const int RoomInfoMsg = 1, Dissolve = 2, PlayerInfoList = 3, PlayerInfoMsg = 4, KickPlayer = 5, CountDown = 6,
            EndGame = 7, AttackEvent = 8, BehitEvent = 9, OutRoom = 10;
        private readonly Dictionary<string, Room> m_Rooms = new Dictionary<string, Room>();
        private int m_NextId = 1001;
        public readonly object Lock = new object();

        public Room Get(string roomId) => roomId != null && m_Rooms.TryGetValue(roomId, out var r) ? r : null;
        public IEnumerable<Room> All => m_Rooms.Values;

        public Room Create(JsonObject j)
        {
            var room = new Room
            {
                RoomId = (m_NextId++).ToString(), RoomName = (string)j["roomName"], ModeId = (int?)j["modeId"] ?? 0,
                ModeName = (string)j["modeName"], Duration = (int?)j["duration"] ?? 180, Score = (int?)j["score"] ?? 1000,
                FlightSpeed = (int?)j["flightSpeed"] ?? 2, TeamSize = Math.Clamp((int?)j["teamSize"] ?? 3, 1, 5),
            };
            m_Rooms[room.RoomId] = room;
            return room;
        }

        public void Edit(Room room, JsonObject j)
        {
            room.Duration = (int?)j["duration"] ?? room.Duration;
            room.Score = (int?)j["score"] ?? room.Score;
            room.FlightSpeed = (int?)j["flightSpeed"] ?? room.FlightSpeed;
            room.TeamSize = Math.Clamp((int?)j["teamSize"] ?? room.TeamSize, 1, 5);
        }

        /// <summary>Seats a player (or updates one already seated); null when every seat of the room is taken.</summary>
        public JsonObject AddPlayer(Room room, JsonObject j)
        {
            string uid = (string)j["uid"];
            JsonObject p = room.ByUid(uid);
            if (p == null)
            {
                int seat = FreeSeat(room, room.Players.Count(x => Room.Red((int)x["droneId"])) <= room.Players.Count(x => !Room.Red((int)x["droneId"])));
                if (seat == 0) return null;
                p = new JsonObject { ["uid"] = uid, ["droneId"] = seat, ["gameStat"] = 2, ["killNum"] = 0, ["killStreak"] = 0, ["deathNum"] = 0, ["assistNum"] = 0, ["attackDroneIds"] = 0 };
                room.Players.Add(p);
            }
            foreach (string k in new[] { "nickname", "photopath", "linkId", "sn", "droneHP", "droneLV", "attackPower", "isHomeowner" })
                if (j[k] != null) p[k] = j[k].DeepClone();
            p["maxHP"] = p["droneHP"]?.DeepClone();
            return p;
        }

        // the first free seat, of the team asked first, then of the other
        private static int FreeSeat(Room room, bool redFirst)
        {
            var taken = room.Players.Select(x => (int)x["droneId"]).ToHashSet();
            var red = Enumerable.Range(1, room.TeamSize);
            var blue = Enumerable.Range(6, room.TeamSize);
            return (redFirst ? red.Concat(blue) : blue.Concat(red)).FirstOrDefault(s => !taken.Contains(s));
        }

        /// <summary>Ready state (gameStat 1 ready, 2 not) or a seat change (only in a free-team room, to a free seat).</summary>
        public string EditDrone(Room room, JsonObject j, out JsonObject p)
        {
            p = room.BySn((string)j["sn"]);
            if (p == null) return "no such drone in the room";
            if (j["droneId"] != null)
            {
                int seat = (int)j["droneId"];
                if (room.FreeTeam != 1) return "seats are fixed in this room";
                if (!room.IsSeat(seat) || room.Players.Any(x => (int)x["droneId"] == seat)) return $"seat {seat} is not free";
                p["droneId"] = seat;
            }
            if (j["gameStat"] != null) p["gameStat"] = (int)j["gameStat"];
            return null;
        }

        public string Start(Room room)
        {
            if (room.Players.Count < 2) return "too few players";
            if (room.Players.Any(p => (int)p["gameStat"] != 1)) return "not every player is ready";
            room.Playing = true;
            room.SecondsLeft = room.Duration;
            foreach (var p in room.Players)
            {
                p["droneHP"] = p["maxHP"]?.DeepClone();
                p["killNum"] = 0;
                p["killStreak"] = 0;
                p["deathNum"] = 0;
            }
            return null;
        }

        /// <summary>A hit reported by the hit drone: it loses the attacker's attack power; at 0 the attacker scores a kill.</summary>
        public List<Push> Attack(Room room, string sn, string attackerSn)
        {
            var pushes = new List<Push>();
            JsonObject victim = room.BySn(sn), attacker = room.BySn(attackerSn);
            if (!room.Playing || victim == null || attacker == null || (int)victim["droneHP"] <= 0
                || Room.Red((int)victim["droneId"]) == Room.Red((int)attacker["droneId"])) return pushes;
            int hp = Math.Max(0, (int)victim["droneHP"] - ((int?)attacker["attackPower"] ?? 100));
            victim["droneHP"] = hp;
            pushes.Add(new Push(room.RoomId, BehitEvent, victim.ToJsonString()));
            if (hp > 0) return pushes;
            victim["deathNum"] = (int)victim["deathNum"] + 1;
            victim["respawn"] = RespawnSeconds;
            victim["killStreak"] = 0;
            attacker["killNum"] = (int)attacker["killNum"] + 1;
            attacker["killStreak"] = (int)attacker["killStreak"] + 1;
            attacker["attackDroneIds"] = (int)victim["droneId"];
            pushes.Add(new Push(room.RoomId, AttackEvent, attacker.ToJsonString()));
            if (room.TeamPoints(Room.Red((int)attacker["droneId"])) >= room.Score) pushes.AddRange(End(room));
            return pushes;
        }

        /// <summary>A second of the game: a drone shot down is back at full HP when its respawn time (as the app's respawn board counts it) is over.</summary>
        public List<Push> Tick(Room room)
        {
            var pushes = new List<Push>();
            foreach (JsonObject p in room.Players.Where(p => p["respawn"] != null))
            {
                int left = (int)p["respawn"] - 1;
                if (left > 0)
                {
                    p["respawn"] = left;
                    continue;
                }
                p.Remove("respawn");
                p["droneHP"] = p["maxHP"]?.DeepClone();
                pushes.Add(new Push(room.RoomId, PlayerInfoMsg, p.ToJsonString()));
            }
            return pushes;
        }

        /// <summary>The game's end: every player's final record, then the end.</summary>
        public List<Push> End(Room room)
        {
            room.Playing = false;
            foreach (JsonObject p in room.Players) p.Remove("respawn");
            Server.Log($"room {room.RoomId} game over: red {room.TeamPoints(true)} blue {room.TeamPoints(false)}");
            return new List<Push>
            {
                new Push(room.RoomId, PlayerInfoList, new JsonArray(room.Players.Select(x => x.DeepClone()).ToArray()).ToJsonString()),
                new Push(room.RoomId, EndGame, ""),
            };
        }

        public Push Remove(Room room, string uid, int msgId)
        {
            JsonObject p = room.ByUid(uid);
            if (p == null) return null;
            room.Players.Remove(p);
            return new Push(room.RoomId, msgId, JsonValue.Create(uid).ToJsonString());
        }

        public void Delete(Room room) => m_Rooms.Remove(room.RoomId);

        public string Describe()
        {
            lock (Lock)
            {
                if (m_Rooms.Count == 0) return "no rooms";
                var sb = new StringBuilder();
                foreach (Room r in m_Rooms.Values)
                {
                    sb.AppendLine($"room {r.RoomId} \"{r.RoomName}\" mode {r.ModeId} {r.ModeName} duration {r.Duration}s score {r.Score} speed {r.FlightSpeed} " +
                        $"{r.TeamSize}v{r.TeamSize} freeTeam {r.FreeTeam} {(r.Playing ? $"playing, {r.SecondsLeft}s left, red {r.TeamPoints(true)} blue {r.TeamPoints(false)}" : "waiting")}");
                    foreach (JsonObject p in r.Players.OrderBy(p => (int)p["droneId"]))
                        sb.AppendLine($"  seat {p["droneId"]} ({(Room.Red((int)p["droneId"]) ? "red" : "blue")}) uid {p["uid"]} \"{p["nickname"]}\" sn {p["sn"]} " +
                            $"{((int)p["gameStat"] == 1 ? "ready" : "not ready")}{((int?)p["isHomeowner"] == 1 ? " owner" : "")} hp {p["droneHP"]} kills {p["killNum"]} deaths {p["deathNum"]}");
                }
                return sb.ToString().TrimEnd();
            }
        }
    }
}

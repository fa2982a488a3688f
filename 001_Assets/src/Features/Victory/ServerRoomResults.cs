/*
 * Converts the room procedure's players into the result records the finish screen reads, sorted by
 * ascending drone id. Drone ids up to 5 go to camp 1 and all others to camp 2. Score is kills
 * times 100, so 3 kills give 300.
 */
using System.Collections.Generic;
using System.Text;

namespace GameMain
{
    /// <summary>
    /// 对战服务器房间的对战结果：房间玩家信息转为完成界面读取的玩家客户端信息（1-5号红方，6-10号蓝方，每击落一架得100分）。
    /// </summary>
    public static class ServerRoomResults
    {
        public static RoomGuestInfo[] GuestInfos(ProcedureRoom procedureRoom)
        {
            var players = new List<PlayerInfo>(procedureRoom.playerInfoDict.Values);
            players.Sort((a, b) => a.droneId - b.droneId);
            // A null nickname or serial becomes an empty byte array. Counts are cast to byte and
            // ushort, which in the default unchecked context wrap rather than throw.
            return players.ConvertAll(player => new RoomGuestInfo
            {
                NickName = Encoding.UTF8.GetBytes(player.nickname ?? string.Empty),
                SNCode = Encoding.UTF8.GetBytes(player.sn ?? string.Empty),
                Camp = (byte)(player.droneId <= 5 ? 1 : 2),
                KillNumber = (byte)player.killNum,
                DeathNumber = (byte)player.deathNum,
                AssistNumber = (byte)player.assistNum,
                GuestScore = (ushort)(player.killNum * 100),
                Combos = (ushort)player.killStreak,
            }).ToArray();
        }
    }
}

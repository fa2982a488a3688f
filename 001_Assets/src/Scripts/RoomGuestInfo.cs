using System;

namespace GameMain
{
    /// <summary>
    /// 房间玩家客户端信息
    /// </summary>
    [Serializable]
    public struct RoomGuestInfo
    {
        //IP地址
        public byte[] IpAddress;
        //昵称
        public byte[] NickName;
        //无人机SN码
        public byte[] SNCode;
        //阵营（1：红方，2：蓝方）
        public byte Camp;
        //攻击者的SN码
        public byte[] AttackerSNCode;
        //重生状态（0：存活，1：被击落，2：已计分等待重生）
        public byte RespawnStatus;
        //血量
        public byte HpVolume;
        //击落数
        public byte KillNumber;
        //死亡数
        public byte DeathNumber;
        //助攻数
        public byte AssistNumber;
        //得分
        public ushort GuestScore;
        //连杀数
        public ushort Combos;
        //玩家游戏状态（0：准备中，3：结算界面）
        public byte GuestBattleGameStatus;
    }
}

using System;

namespace GameMain
{
    /// <summary>
    /// 房间和对战信息（WebSocket房主与房客之间同步）
    /// </summary>
    [Serializable]
    public struct RoomAndBattleInfo
    {
        //是否房主发送（0：否，1：是）
        public byte RoomOwner;
        //WiFi名称
        public byte[] WiFiName;
        //房主昵称
        public byte[] RoomOwnerName;
        //游戏时间（分钟）
        public byte GameTime;
        //游戏分数
        public uint GameScore;
        //飞行速度
        public byte FlightSpeed;
        //玩家人数
        public byte PlayerNumber;
        //游戏状态（0：房间中，1：房主确定开始，2：对战中，3：对战结束）
        public byte BattleGameStatus;
        //游戏当前时间（秒，4个Byte）
        public byte[] CurrentGameTime;
        //房间玩家客户端信息数组
        public RoomGuestInfo[] RoomGuestInfos;
    }
}

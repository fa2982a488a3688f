/*
 * Room message ids numbered 1 to 12 with no gaps; a default value of 0 matches no member.
 */
namespace Modules.RealMachine.Game
{
    public enum WS_RoomMsgID
    {
        RoomInfo=1,
        Dissolve=2,
        PlayerInfoList=3,
        PlayerInfo=4,
        KickPlayer=5,
        CountDown=6,
        EndGame=7,
        AttackEvent=8,
        BehitEvent=9,
        OutRoom=10,
        AssistEvent=11,
        HeartBeat=12
    }
}

/*
 * Response packet 20016 whose playerInfos field holds an array of PlayerInfo entries. Clear defers
 * to the base reset.
 */
namespace GameMain
{
    [Web(20016)]
    public class AddPlayerResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 20016;

        public override int Id => EventId;

        public PlayerInfo[] playerInfos;

        public override void Clear()
        {
            base.Clear();
        }
    }
}

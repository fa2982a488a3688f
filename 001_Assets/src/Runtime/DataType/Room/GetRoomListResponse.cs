/*
 * Response packet 20006 that carries the room list as a RoomInfo array in data. Clear calls the
 * base reset.
 */
namespace GameMain
{
    [Web(20006)]
    public class GetRoomListResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 20006;

        public override int Id => EventId;

        public RoomInfo[] data;

        public override void Clear()
        {
            base.Clear();
        }
    }
}

/*
 * Response packet 20004 whose data is a single RoomInfo. Clear calls the base reset.
 */
namespace GameMain
{
    [Web(20004)]
    public class PostCreateRoomResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 20004;

        public override int Id => EventId;

        public RoomInfo data;

        public override void Clear()
        {
            base.Clear();
        }
    }
}

/*
 * Response packet 20010 with no fields of its own. Clear resets only the base fields.
 */
namespace GameMain
{
    [Web(20010)]
    public class EditGameRoomResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 20010;

        public override int Id => EventId;

        public override void Clear()
        {
            base.Clear();
        }
    }
}

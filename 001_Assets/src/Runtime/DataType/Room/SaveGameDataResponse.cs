/*
 * Response packet 20008 with no data field. Clear calls the base reset.
 */
namespace GameMain
{
    [Web(20008)]
    public class SaveGameDataResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 20008;

        public override int Id => EventId;

        public override void Clear()
        {
            base.Clear();
        }
    }
}

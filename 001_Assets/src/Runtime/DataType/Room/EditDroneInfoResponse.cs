/*
 * Response packet 20012 that carries a string data field. Its Clear override calls the base reset.
 */
namespace GameMain
{
    [Web(20012)]
    public class EditDroneInfoResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 20012;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
        }
    }
}

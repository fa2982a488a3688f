/*
 * Response packet 10040 that carries a string data field. Clear resets the base fields and sets
 * data to null.
 */
namespace GameMain
{
    [Web(10040)]
    public class GetPersonalAvatarCallbackResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10040;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

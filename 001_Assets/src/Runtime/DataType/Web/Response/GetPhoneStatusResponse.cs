/*
 * Response packet 10002 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10002)]
    public class GetPhoneStatusResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10002;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;

        }


    }
}

/*
 * Response packet 10046 that carries a string data field. Clear resets the base fields and sets
 * data to null.
 */
namespace GameMain
{
    [Web(10046)]
    public class GetAccountStatusWhenLogoffResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10046;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }
    }
}

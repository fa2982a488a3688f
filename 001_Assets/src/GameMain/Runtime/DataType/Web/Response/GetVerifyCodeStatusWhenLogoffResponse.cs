/*
 * Response packet 10050 that carries a string data field. Clear resets the base fields and sets
 * data to null.
 */
namespace GameMain
{
    [Web(10050)]
    public class GetVerifyCodeStatusWhenLogoffResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10050;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

/*
 * Response packet 10048 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10048)]
    public class GetVerifyCodeWhenLogoffResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10048;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

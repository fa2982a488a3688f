/*
 * Response packet 10008 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10008)]
    public class VerifyCodeLoginResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10008;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

/*
 * Response packet 10004 that carries a string data field. Clear resets the base fields and sets
 * data to null.
 */
namespace GameMain
{
    [Web(10004)]
    public class GetVerifyCodeWhenRegisterOrLoginResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10004;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

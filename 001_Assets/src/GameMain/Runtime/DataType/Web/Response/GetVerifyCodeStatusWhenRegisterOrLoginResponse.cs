/*
 * Response packet 10006 that carries a string data field. Clear resets the base fields and sets
 * data to null.
 */
namespace GameMain
{
    [Web(10006)]
    public class GetVerifyCodeStatusWhenRegisterOrLoginResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10006;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

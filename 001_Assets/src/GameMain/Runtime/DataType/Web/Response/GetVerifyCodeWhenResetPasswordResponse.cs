/*
 * Response packet 10010 that carries a string data field. Clear resets the base fields and sets
 * data to null.
 */
namespace GameMain
{
    [Web(10010)]
    public class GetVerifyCodeWhenResetPasswordResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10010;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

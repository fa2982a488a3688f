/*
 * Response packet 10012 that carries a string data field. Clear resets the base fields and sets
 * data to null.
 */
namespace GameMain
{
    [Web(10012)]
    public class GetVerifyCodeStatusWhenResetPasswordResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10012;
        

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }
    }
}

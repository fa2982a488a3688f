/*
 * Response packet 10014 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10014)]
    public class ResetPasswordResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10014;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }
    }
}

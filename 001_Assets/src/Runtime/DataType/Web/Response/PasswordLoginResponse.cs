/*
 * Response packet 10016 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10016)]
    public class PasswordLoginResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10016;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

/*
 * Response packet 10018 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10018)]
    public class UserLogoutResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10018;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

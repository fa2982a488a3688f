/*
 * Response packet 10020 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10020)]
    public class GetUserLoginStatusResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10020;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

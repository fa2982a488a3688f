/*
 * Response packet 10024 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10024)]
    public class ModifyUserInfoResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10024;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

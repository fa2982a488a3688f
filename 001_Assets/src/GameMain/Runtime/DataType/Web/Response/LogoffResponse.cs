/*
 * Response packet 10052 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10052)]
    public class LogoffResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10052;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

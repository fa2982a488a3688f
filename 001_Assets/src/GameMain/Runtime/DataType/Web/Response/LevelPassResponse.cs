/*
 * Response packet 10026 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10026)]
    public class LevelPassResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10026;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

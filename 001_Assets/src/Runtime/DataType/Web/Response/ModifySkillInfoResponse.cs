/*
 * Response packet 10060 that carries a string data field. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10060)]
    public class ModifySkillInfoResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10060;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }

    }
}

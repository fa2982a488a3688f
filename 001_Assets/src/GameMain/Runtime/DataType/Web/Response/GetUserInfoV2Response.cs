/*
 * Declares DeleteSkillInfoResponse, response packet 10062, which has a string data field. Clear
 * resets data along with the base fields.
 */
namespace GameMain
{
    [Web(10062)]
    public class DeleteSkillInfoResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10062;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }
    }
}

/*
 * Response packet 20014 with no data field of its own. Clear resets only the inherited base
 * fields.
 */
namespace GameMain
{
    [Web(20014)]
    public class AdjustFreeTeamResponse: WebResponsePacketBase
    {
        public new static readonly int EventId = 20014;

        public override int Id => EventId;

        public override void Clear()
        {
            base.Clear();
        }
    }
}

/*
 * Response packet for id 20018; the Web attribute and EventId both use that number, EventId hides
 * the base member, and Id returns it.
 */
namespace GameMain
{
    [Web(20018)]
    public class StartGameResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 20018;

        public override int Id => EventId;

        public override void Clear()
        {
            base.Clear();
        }
    }
}

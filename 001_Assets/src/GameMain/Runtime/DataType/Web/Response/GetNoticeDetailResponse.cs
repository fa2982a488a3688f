/*
 * Response packet 10034 whose data is a single NoticeInfo. Clear resets the base fields and sets
 * data to its default.
 */
namespace GameMain
{
    [Web(10034)]
    public class GetNoticeDetailResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10034;

        public override int Id => EventId;

        
        public NoticeInfo data;
        public override void Clear()
        {
            base.Clear();
            data = default;
        }
    }
}

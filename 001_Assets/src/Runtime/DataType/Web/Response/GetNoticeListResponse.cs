/*
 * Response packet 10032 whose data is a NoticeInfo array. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10032)]
    public class GetNoticeListResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10032;

        public override int Id => EventId;

        public NoticeInfo[] data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }
    }
}

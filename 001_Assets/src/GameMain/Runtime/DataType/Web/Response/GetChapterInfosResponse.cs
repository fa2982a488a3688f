/*
 * Response packet 10028 whose data is a ChapterStars array. Clear resets the base fields and nulls
 * data.
 */
namespace GameMain
{
    [Web(10028)]
    public class GetChapterInfosResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10028;

        public override int Id => EventId;

        public ChapterStars[] data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }


    }
}

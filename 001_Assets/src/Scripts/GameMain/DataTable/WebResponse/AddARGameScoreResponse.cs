/*
 * Holds the reply for event 10066 in one public string field, data. Clear resets the base packet
 * first and then nulls data, so a pooled instance starts empty.
 */
namespace GameMain
{
    /// <summary>
    /// AR上传高分。
    /// </summary>
    [WebAttribute(10066)]
    public class AddARGameScoreResponse : WebResponsePacketBase
    {
        public string data;

        public static readonly int EventId = 10066;

        public override int Id
        {
            get
            {
                return EventId;
            }
        }


        public override void Clear()
        {
            base.Clear();
            data = null;
        }
    }
}

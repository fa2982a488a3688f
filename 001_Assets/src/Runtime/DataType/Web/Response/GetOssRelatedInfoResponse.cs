/*
 * Response packet 10038 whose data is an OssRelatedInfo. Clear resets the base fields and sets
 * data to its default.
 */
namespace GameMain
{
    [Web(10038)]
    public class GetOssRelatedInfoResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10038;

        public override int Id => EventId;

        
        public OssRelatedInfo data;
        public override void Clear()
        {
            base.Clear();
            data = default;
        }
    }
}

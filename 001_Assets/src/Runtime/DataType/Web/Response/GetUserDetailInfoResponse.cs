/*
 * Response packet 10042 whose data is a UserDetailInfo. Clear resets the base fields and sets data
 * to its default.
 */
namespace GameMain
{
    [Web(10042)]
    public class GetUserDetailInfoResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10042;

        public override int Id => EventId;

        public UserDetailInfo data;

        public override void Clear()
        {
            base.Clear();
            data = default;
        }
    }
}

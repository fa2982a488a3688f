/*
 * Declares GetUserInfoResponse, packet 10022, whose data is a UserInfo. Clear sets data to its
 * default.
 */
namespace GameMain
{
    [Web(10022)]
    public class GetUserInfoResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10022;

        public override int Id => EventId;

        
        public UserInfo data;
        public override void Clear()
        {
            base.Clear();
            data = default;
        }
    }
}

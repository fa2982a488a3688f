/*
 * Response packet whose Id is the literal 20002; it carries a ModeInfo array.
 */
namespace GameMain
{
    [Web(20002)]
    public class GetRaceModeListResponse : WebResponsePacketBase
    {
        public override int Id => 20002;

        public ModeInfo[] data;
    }
}

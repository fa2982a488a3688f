/*
 * Response packet 10056 whose data holds a ProgramInfo array. Clear resets the base fields and
 * sets data to null.
 */
using static GameMain.GetDanceInfoListResponse;

namespace GameMain
{
    [Web(10056)]
    public class GetSkillInfoListResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10056;

        public override int Id => EventId;

        public ProgramInfo[] data;

        public override void Clear()
        {
            base.Clear();
            data = null;
        }
    }
}

/*
 * Response packet 20024 that carries a string data field. Its Clear override calls the base reset.
 */
namespace GameMain
{
    [Web(20024)]
    public class BattleBeHitResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 20024;

        public override int Id => EventId;

        public string data;

        public override void Clear()
        {
            base.Clear();
        }


    }
}

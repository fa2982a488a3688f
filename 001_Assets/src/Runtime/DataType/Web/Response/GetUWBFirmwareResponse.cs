/*
 * Response packet 10064 that carries FirmwareInfos data. Clear resets the base fields, returns
 * data to its default and also drops UserData.
 */
namespace GameMain
{
    [Web(10064)]
    public class GetUWBFirmwareResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10064;

        public override int Id => EventId;

        
        public FirmwareInfos data;
        public override void Clear()
        {
            base.Clear();
            data = default;
            UserData = null;
        }
    }
}

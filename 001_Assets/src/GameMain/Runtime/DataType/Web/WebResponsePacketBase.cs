/*
 * Base for the response packets here. It adds the status, tips, uploadTimes and sessid fields and
 * fixes PacketType to Response. Clear resets those four fields but not UserData, and every
 * subclass override shown calls it first.
 */
using GameFramework;

namespace GameMain
{
    public abstract class WebResponsePacketBase : WebPacketBase
    {
        public byte status;

        public string tips;

        public string uploadTimes;

        public string sessid;
        public override WebPacketType PacketType
        {
            get
            {
                return WebPacketType.Response;
            }
        }

        public override void Clear()
        {
            sessid = uploadTimes = tips = null;
            status = 0;
        }
    }
}

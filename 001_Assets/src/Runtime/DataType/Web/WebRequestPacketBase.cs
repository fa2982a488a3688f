/*
 * Abstract base for web requests that fixes PacketType to Request. Subclasses must supply a
 * RequestType, a DataFormat string, a raw PostData body and a WWWForm for sending.
 */
using GameFramework;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public abstract class WebRequestPacketBase : WebPacketBase
    {
        public override WebPacketType PacketType
        {
            get
            {
                return WebPacketType.Request;
            }
        }
        public abstract WebRequestType RequestType
        {
            get;
        }
        public abstract string DataFormat();
        public abstract byte[] PostData();
        public abstract WWWForm WWWFormData();
    }
}

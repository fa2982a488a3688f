/*
 * Pooled POST request packet with id 20011, tagged with the same number through WebAttribute. Its
 * DataFormat comes from HTTP.GetEditDroneInfo, and its body from Json via the base PostData.
 */
using GameFramework;
using GameMain;
using UnityEngine;
using UnityEngine.LowLevel;

namespace Modules.RealMachine.Game
{
    [WebAttribute(20011)]
    public class EditDroneInfoRequest : LANRequestPacketBase
    {
        /// <summary>
        /// Id returns this constant, not the base m_Id.
        /// </summary>
        public static readonly int EventId = 20011;
        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        public override WebPacketType PacketType
        {
            get
            {
                return WebPacketType.Request;
            }
        }

        public override WebRequestType RequestType
        {
            get
            {
                return WebRequestType.Post;
            }
        }

        public override string DataFormat()
        {
            return CommunicationMgr.HTTP.GetEditDroneInfo();
        }
    }    
}

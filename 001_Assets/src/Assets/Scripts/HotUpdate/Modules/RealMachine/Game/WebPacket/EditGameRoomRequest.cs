/*
 * Pooled POST request packet with id 20009, whose DataFormat comes from HTTP.GetEditRoom. The body
 * is the caller-set Json, UTF-8 encoded by the base PostData.
 */
using CommunicationMgr;
using GameFramework;
using GameMain;
using UnityEngine;
using UnityEngine.LowLevel;
namespace Modules.RealMachine.Game
{

    public class EditGameRoomRequest : LANRequestPacketBase
    {
        public static readonly int EventId = 20009;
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

        /// <summary>
        /// Overrides the base, so m_DataFormat is ignored for this packet.
        /// </summary>
        public override string DataFormat()
        {
            return HTTP.GetEditRoom();
        }
    }
    
}

/*
 * Pooled POST request packet with id 20015, whose DataFormat string comes from
 * HTTP.GetAddPlayerInfo. The body is whatever Json holds, encoded by the base PostData.
 */
using CommunicationMgr;
using GameFramework;
using GameMain;
using UnityEngine;
using UnityEngine.LowLevel;

namespace Modules.RealMachine.Game
{
    public class AddPlayerRequest : LANRequestPacketBase
    {
        public static readonly int EventId = 20015;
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
        /// Evaluated on each call rather than cached in m_DataFormat.
        /// </summary>
        public override string DataFormat()
        {
            return HTTP.GetAddPlayerInfo();
        }
    }
    

}

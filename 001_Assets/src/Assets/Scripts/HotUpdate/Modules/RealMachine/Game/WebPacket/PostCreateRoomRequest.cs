/*
 * Describes the create-room request: a POST packet with id 20003 whose address comes from
 * HTTP.GetCreateRoom. It overrides no body method, so its body is left to the base class.
 */
using CommunicationMgr;
using GameFramework;
using GameMain;
using UnityEngine;

namespace Modules.RealMachine.Game
{
    public class PostCreateRoomRequest : LANRequestPacketBase
    {
        /// <summary>
        /// Static so the id can be read without an instance. Id returns the same value.
        /// </summary>
        public static readonly int EventId = 20003;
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
            return HTTP.GetCreateRoom();
        }
    }
}

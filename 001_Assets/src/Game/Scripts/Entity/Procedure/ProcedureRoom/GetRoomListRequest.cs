/*
 * Describes the LAN GET request with event id 20005 that fetches the room list. DataFormat returns
 * the URL built by CommunicationMgr.HTTP.GetRoomList, and PacketType marks the packet as a
 * request.
 */
using Modules.RealMachine.Game;
using UnityEngine;

namespace GameMain
{
    public class GetRoomListRequest : LANRequestPacketBase
    {
        public static readonly int EventId = 20005;

        public override int Id => EventId;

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
                return WebRequestType.Get;
            }
        }

        public override string DataFormat()
        {
            string url = CommunicationMgr.HTTP.GetRoomList();
            return url;
        }
    }
}

/*
 * Describes the start-game request: a POST packet with id 20017 whose address comes from
 * HTTP.GetStartGame. Its JSON body carries roomId.
 */
using CommunicationMgr;
using GameFramework;
using GameMain;
using Newtonsoft.Json.Linq;
using UnityEngine;
namespace Modules.RealMachine.Game
{
    public class StartGameRequest : LANRequestPacketBase
    {
        public static readonly int EventId = 20017;
        public string roomId;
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
            return HTTP.GetStartGame();
        }

        /// <summary>
        /// Builds {"roomId": roomId} into Json first and then hands off to base.PostData, so roomId
        /// must be set before this call.
        /// </summary>
        public override byte[] PostData()
        {
            JObject datajson = new JObject();
            datajson.Add("roomId", roomId);
            Json = datajson.ToString();
            return base.PostData();
        }

        public override void Clear()
        {
            base.Clear();
            // Resets roomId after the base fields so a pooled packet does not reuse the old room.
            roomId = "";
        }
    }
}

/*
 * Builds the POST request, event id 20007, that sends a JSON string as the raw body. Create stores
 * the string, DataFormat supplies the URL from CommunicationMgr.HTTP.GetSaveGameData with false,
 * and PostData encodes json as UTF-8 bytes; WWWFormData returns null.
 */
using System.Text;
using UnityEngine;

namespace GameMain
{
    public class SaveGameDataRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 20007;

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
                return WebRequestType.Post;
            }
        }

        /// <summary>
        /// json数据
        /// </summary>
        public string json;

        public override string DataFormat()
        {
            return CommunicationMgr.HTTP.GetSaveGameData(false);
        }

        /// <summary>
        /// json must be set before this is called, because Encoding.UTF8.GetBytes throws
        /// ArgumentNullException for a null string.
        /// </summary>
        public override byte[] PostData()
        {
            return Encoding.UTF8.GetBytes(json);
        }

        public override WWWForm WWWFormData()
        {
            return null;
        }


        public static SaveGameDataRequest Create(string json)
        {
            SaveGameDataRequest pack = new SaveGameDataRequest();
            pack.json = json;
            return pack;
        }

        public override void Clear()
        {
            json = "";
        }
    }
}

/*
 * Base request packet for these LAN calls. The generic Create pulls a typed subclass from the
 * reference pool, while the non-generic Create configures a plain instance with an id, request
 * type and format string. By default the body is the Json field as UTF-8, and no form data is
 * used.
 */
using GameFramework;
using GameMain;
using UnityEngine;

namespace Modules.RealMachine.Game
{
    public class LANRequestPacketBase : WebRequestPacketBase
    {
        protected int m_Id = 0;
        protected WebRequestType m_RequestType;
        protected string m_DataFormat;
        public string Json;

        public static T Create<T>() where T : LANRequestPacketBase, new()
        {
            T webRequestPacket = ReferencePool.Acquire<T>();
            return webRequestPacket;
        }
        /// <summary>
        /// The fields set here are what Id, RequestType and DataFormat return; subclasses that
        /// override those members ignore them.
        /// </summary>
        public static LANRequestPacketBase Create(int id,WebRequestType type, string dataFormat)
        {
            var webRequestPacket = ReferencePool.Acquire<LANRequestPacketBase>();

            webRequestPacket.m_Id = id;
            webRequestPacket.m_RequestType = type;
            webRequestPacket.m_DataFormat = dataFormat;

            return webRequestPacket;
        }
        public override int Id
        {
            get
            {
                return m_Id;
            }
        }

        public override WebRequestType RequestType
        {
            get
            {
                return m_RequestType;
            }
        }

        public override string DataFormat()
        {
            return m_DataFormat;
        }

        /// <summary>
        /// Json must be set before this is called, since Encoding.UTF8.GetBytes throws on null.
        /// </summary>
        public override byte[] PostData()
        {
            Debug.Log(Json);
            return System.Text.Encoding.UTF8.GetBytes(Json);
        }

        public override WWWForm WWWFormData()
        {
            return null;
        }

        public override void Clear()
        {
        }
    }
}

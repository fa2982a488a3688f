// Stands in for MAVLink's C# library: the message info record and its lookup over the dialect's table.
using System;
using System.Collections.Generic;

namespace MAVLink
{
    public struct message_info
    {
        public uint msgid;
        public string name;
        public byte crc;
        public uint minlength;
        public uint length;
        public Type type;

        public message_info(uint msgid, string name, byte crc, uint minlength, uint length, Type type)
        {
            this.msgid = msgid;
            this.name = name;
            this.crc = crc;
            this.minlength = minlength;
            this.length = length;
            this.type = type;
        }
    }

    public static partial class MAVLINK_MESSAGE_INFOS
    {
        private static readonly Dictionary<uint, message_info> s_ById = new Dictionary<uint, message_info>();
        private static readonly Dictionary<Type, message_info> s_ByType = new Dictionary<Type, message_info>();

        // runs after the field initializers of every part, so the dialect's table is there
        static MAVLINK_MESSAGE_INFOS()
        {
            foreach (var info in Infos)
            {
                s_ById[info.msgid] = info;
                s_ByType[info.type] = info;
            }
        }

        // msgid unknown to the dialect: type == null
        public static message_info GetMessageInfo(uint msgid)
        {
            return s_ById.TryGetValue(msgid, out var info) ? info : default;
        }

        public static message_info GetMessageInfo(Type type)
        {
            if (type != null && s_ByType.TryGetValue(type, out var info)) return info;
            throw new ArgumentException("Not a MAVLink message type: " + type);
        }
    }
}

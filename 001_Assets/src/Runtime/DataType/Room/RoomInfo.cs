/*
 * Serializable battle room record that can be refreshed from a partial room message in JSON.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GameMain
{
    /// <summary>
    /// 对战房间信息
    /// </summary>
    [Serializable]
    public struct RoomInfo
    {
        public string roomId;
        public string roomName;
        public int modeId;
        public string modeName;
        /// <summary>/// 单局时间(秒)/// </summary>
        public int duration;
        public int score;
        public int flightSpeed;
        public int teamSize;
        /// <summary>/// 自由组队(1:是)/// </summary>
        public int freeTeam;

        /// <summary>
        /// 用房间消息中的字段更新房间信息
        /// </summary>
        public RoomInfo UpdateByJson(JToken data)
        {
            // Works on a copy because the struct is a value; callers must store the returned
            // RoomInfo, since this instance stays unchanged.
            RoomInfo info = this;
            // A null or non-object token returns the copy untouched.
            if (data == null || data.Type != JTokenType.Object)
            {
                return info;
            }

            // Only keys present in the message overwrite fields; for example {"duration":300}
            // changes just duration and leaves the other fields as they were.
            if (data["roomId"] != null) info.roomId = (string)data["roomId"];
            if (data["roomName"] != null) info.roomName = (string)data["roomName"];
            if (data["modeId"] != null) info.modeId = (int)data["modeId"];
            if (data["modeName"] != null) info.modeName = (string)data["modeName"];
            if (data["duration"] != null) info.duration = (int)data["duration"];
            if (data["score"] != null) info.score = (int)data["score"];
            if (data["flightSpeed"] != null) info.flightSpeed = (int)data["flightSpeed"];
            if (data["teamSize"] != null) info.teamSize = (int)data["teamSize"];
            if (data["freeTeam"] != null) info.freeTeam = (int)data["freeTeam"];
            return info;
        }
    }
}

/*
 * Holds one player's room data and merges partial room messages into it. Because PlayerInfo is a
 * struct, UpdateByJson copies the current value and overwrites only the fields whose keys appear
 * in the JSON object. It then returns the copy and leaves the original untouched, so callers must
 * store the result. A null token, or one that is not an object, returns an unchanged copy.
 */
using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// 对战玩家信息
/// </summary>
[Serializable]
public struct PlayerInfo
{
    public string uid;
    public string nickname;
    public string photopath;
    /// <summary>/// 连接编号(飞机编号)/// </summary>
    public int linkId;
    public string sn;
    public int droneId;
    public int droneHP;
    public int droneLV;
    public int attackPower;
    public int attackHP;
    /// <summary>/// 是否房主(1:是)/// </summary>
    public int isHomeowner;
    /// <summary>/// 准备状态(1:已准备)/// </summary>
    public int gameStat;
    public int killNum;
    public int killStreak;
    public int deathNum;
    public int assistNum;
    /// <summary>/// 被攻击的无人机编号/// </summary>
    public int attackDroneIds;

    /// <summary>
    /// 用房间消息中的字段更新玩家信息
    /// </summary>
    public PlayerInfo UpdateByJson(JToken data)
    {
        // Copy of the struct; the edits below never touch the caller's value.
        PlayerInfo info = this;
        if (data == null || data.Type != JTokenType.Object)
        {
            return info;
        }

        // Absent keys keep their old values: {"killNum": 3} changes only killNum. A value that
        // cannot convert to the field's type makes the cast throw.
        if (data["uid"] != null) info.uid = (string)data["uid"];
        if (data["nickname"] != null) info.nickname = (string)data["nickname"];
        if (data["photopath"] != null) info.photopath = (string)data["photopath"];
        if (data["linkId"] != null) info.linkId = (int)data["linkId"];
        if (data["sn"] != null) info.sn = (string)data["sn"];
        if (data["droneId"] != null) info.droneId = (int)data["droneId"];
        if (data["droneHP"] != null) info.droneHP = (int)data["droneHP"];
        if (data["droneLV"] != null) info.droneLV = (int)data["droneLV"];
        if (data["attackPower"] != null) info.attackPower = (int)data["attackPower"];
        if (data["attackHP"] != null) info.attackHP = (int)data["attackHP"];
        if (data["isHomeowner"] != null) info.isHomeowner = (int)data["isHomeowner"];
        if (data["gameStat"] != null) info.gameStat = (int)data["gameStat"];
        if (data["killNum"] != null) info.killNum = (int)data["killNum"];
        if (data["killStreak"] != null) info.killStreak = (int)data["killStreak"];
        if (data["deathNum"] != null) info.deathNum = (int)data["deathNum"];
        if (data["assistNum"] != null) info.assistNum = (int)data["assistNum"];
        if (data["attackDroneIds"] != null) info.attackDroneIds = (int)data["attackDroneIds"];
        return info;
    }
}

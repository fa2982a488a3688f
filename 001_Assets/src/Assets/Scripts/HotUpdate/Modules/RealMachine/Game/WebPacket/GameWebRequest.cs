/*
 * Builds the race mode list request as a GET packet with id 20001 and a fixed path. No request
 * class is involved.
 */
using GameMain;

namespace Modules.RealMachine.Game
{
    /// <summary>
    /// 无请求类的网络请求
    /// </summary>
    public static class GameWebRequest
    {
        /// <summary>
        /// 获取竞技模式列表（反馈GetRaceModeListResponse）
        /// </summary>
        public static LANRequestPacketBase GetGameModeList()
        {
            return LANRequestPacketBase.Create(20001, WebRequestType.Get, "/api/game/raceMode/list");
        }
    }
}

/*
 * Numeric message ids for web requests and their responses. Every id from 10001 to 10070 is a
 * ushort, and each response is its request's id plus one, so requests are odd and responses even:
 * GetPhoneStatusRequest 10001 pairs with GetPhoneStatusResponse 10002. The battle-mode ids from
 * 20001 keep the same odd-request, even-response pairing but are declared as int, though their
 * values still fit in a ushort.
 */
namespace GameMain
{
    /// <summary>
    /// The class holds only const fields, and each use is compiled in as a literal, so changing a
    /// value means rebuilding every assembly that reads it.
    /// </summary>
    public static class WebSerialId
    {
        /// <summary>
        /// Going the other way, any even response id minus one gives its request: 10002 - 1 =
        /// 10001.
        /// </summary>
        public const ushort GetPhoneStatusRequest = 10001;
        public const ushort GetPhoneStatusResponse = 10002;
        /// <summary>
        /// Verification-code ids come as two pairs, first getting a code and then checking its
        /// status; the reset-password group (10009–10012) and the logoff group (10047–10050) repeat
        /// that order.
        /// </summary>
        public const ushort GetVerifyCodeWhenRegisterOrLoginRequest = 10003;
        public const ushort GetVerifyCodeWhenRegisterOrLoginResponse = 10004;
        public const ushort GetVerifyCodeStatusWhenRegisterOrLoginRequest = 10005;
        public const ushort GetVerifyCodeStatusWhenRegisterOrLoginResponse = 10006;
        /// <summary>
        /// Code login and password login (10015/10016) each have their own separate pair.
        /// </summary>
        public const ushort VerifyCodeLoginRequest = 10007;
        public const ushort VerifyCodeLoginResponse = 10008;
        public const ushort GetVerifyCodeWhenResetPasswordRequest = 10009;
        public const ushort GetVerifyCodeWhenResetPasswordResponse = 10010;
        public const ushort GetVerifyCodeStatusWhenResetPasswordRequest = 10011;
        public const ushort GetVerifyCodeStatusWhenResetPasswordResponse = 10012;
        /// <summary>
        /// Reset comes after its code and status pairs and takes the next pair, 10013/10014.
        /// </summary>
        public const ushort ResetPasswordRequest = 10013;
        public const ushort ResetPasswordResponse = 10014;
        public const ushort PasswordLoginRequest = 10015;
        public const ushort PasswordLoginResponse = 10016;
        /// <summary>
        /// Logout (10017/10018) and logoff (10051/10052) are different pairs with different ids.
        /// </summary>
        public const ushort UserLogoutRequest = 10017;
        public const ushort UserLogoutResponse = 10018;
        public const ushort GetUserLoginStatusRequest = 10019;
        public const ushort GetUserLoginStatusResponse = 10020;
        /// <summary>
        /// User info has this pair, a detail pair at 10041/10042, and a modify pair at 10023/10024.
        /// </summary>
        public const ushort GetUserInfoRequest = 10021;
        public const ushort GetUserInfoResponse = 10022;
        public const ushort ModifyUserInfoRequest = 10023;
        public const ushort ModifyUserInfoResponse = 10024;
        /// <summary>
        /// Level and chapter ids sit together: pass at 10025/10026, and chapter get and update at
        /// 10027–10030.
        /// </summary>
        public const ushort LevelPassRequest = 10025;
        public const ushort LevelPassResponse = 10026;
        public const ushort GetChapterInfosRequest = 10027;
        public const ushort GetChapterInfosResponse = 10028;
        public const ushort UpdateChapterInfosRequest = 10029;
        public const ushort UpdateChapterInfosResponse = 10030;
        /// <summary>
        /// Notice ids: this list pair, then the detail pair at 10033/10034.
        /// </summary>
        public const ushort GetNoticeListRequest = 10031;
        public const ushort GetNoticeListResponse = 10032;
        public const ushort GetNoticeDetailRequest = 10033;
        public const ushort GetNoticeDetailResponse = 10034;
        /// <summary>
        /// There are two firmware fetches: this pair and the UWB pair at 10063/10064.
        /// </summary>
        public const ushort GetFirmwareRequest = 10035;
        public const ushort GetFirmwareResponse = 10036;
        public const ushort GetOssRelatedInfoRequest = 10037;
        public const ushort GetOssRelatedInfoResponse = 10038;
        public const ushort GetPersonalAvatarCallbackRequest = 10039;
        public const ushort GetPersonalAvatarCallbackResponse = 10040;
        public const ushort GetUserDetailInfoRequest = 10041;
        public const ushort GetUserDetailInfoResponse = 10042;
        public const ushort GetInstallPackageRequest = 10043;
        public const ushort GetInstallPackageResponse = 10044;
        /// <summary>
        /// Logoff uses four pairs in order: account status, get code, code status, then logoff
        /// itself at 10051/10052.
        /// </summary>
        public const ushort GetAccountStatusWhenLogoffRequest = 10045;
        public const ushort GetAccountStatusWhenLogoffResponse = 10046;
        public const ushort GetVerifyCodeWhenLogoffRequest = 10047;
        public const ushort GetVerifyCodeWhenLogoffResponse = 10048;
        public const ushort GetVerifyCodeStatusWhenLogoffRequest = 10049;
        public const ushort GetVerifyCodeStatusWhenLogoffResponse = 10050;
        public const ushort LogoffRequest = 10051;
        public const ushort LogoffResponse = 10052;
        public const ushort GetDanceInfoListRequest = 10053;
        public const ushort GetDanceInfoListResponse = 10054;
        /// <summary>
        /// Skill ids cover list, add, modify and delete as four consecutive pairs, 10055 through
        /// 10062.
        /// </summary>
        public const ushort GetSkillInfoListRequest = 10055;
        public const ushort GetSkillInfoListResponse = 10056;
        public const ushort AddSkillInfoRequest = 10057;
        public const ushort AddSkillInfoResponse = 10058;
        public const ushort ModifySkillInfoRequest = 10059;
        public const ushort ModifySkillInfoResponse = 10060;
        public const ushort DeleteSkillInfoRequest = 10061;
        public const ushort DeleteSkillInfoResponse = 10062;
        public const ushort GetUWBFirmwareRequest = 10063;
        public const ushort GetUWBFirmwareResponse = 10064;
        /// <summary>
        /// The request and response names differ here (AddARGameScore and AddARScore), but the ids
        /// still pair, 10065 with 10066.
        /// </summary>
        public const ushort AddARGameScoreRequest = 10065;
        public const ushort AddARScoreResponse = 10066;
        public const ushort GetARGameHighScoreRequest = 10067;
        public const ushort GetARGameHighScoreResponse = 10068;
        /// <summary>
        /// This is the last ushort pair, and 10070 is the highest id in that range.
        /// </summary>
        public const ushort GetARScoreRequest = 10069;
        public const ushort GetARScoreResponse = 10070;
        #region 对战模式
        /// <summary>
        /// 20001: 获取房间模式列表
        /// </summary>
        public const int GetRaceModeListRequest = 20001;
        /// <summary>
        /// 20002: 获取房间模式列表响应
        /// </summary>
        public const int GetRaceModeListResponse = 20002;
        /// <summary>
        /// 20003: 创建房间
        /// </summary>
        public const int PostCreateRoomRequest = 20003;
        /// <summary>
        /// 20004: 创建房间响应
        /// </summary>
        public const int PostCreateRoomResponse = 20004;
        /// <summary>
        /// 20005: 获取房间列表
        /// </summary>
        public const int GetRoomListRequest = 20005;
        /// <summary>
        /// 20006: 获取房间列表响应
        /// </summary>
        public const int GetRoomListResponse = 20006;
        /// <summary>
        /// 20007: 对战数据保存
        /// </summary>
        public const int SaveGameDataRequest = 20007;
        /// <summary>
        /// 20008: 对战数据保存响应
        /// </summary>
        public const int SaveGameDataResponse = 20008;
        /// <summary>
        /// 20009: 编辑房间
        /// </summary>
        public const int EditGameRoomRequest = 20009;
        /// <summary>
        /// 20010: 编辑房间响应
        /// </summary>
        public const int EditGameRoomResponse = 20010;
        /// <summary>
        /// 20011: 编辑无人机信息
        /// </summary>
        public const int EditDroneInfoRequest = 20011;
        /// <summary>
        /// 20012: 编辑无人机信息响应
        /// </summary>
        public const int EditDroneInfoResponse = 20012;
        /// <summary>
        /// 20013: 自由模式调整队伍
        /// </summary>
        public const int AdjustFreeTeamRequest = 20013;
        /// <summary>
        /// 20014: 自由模式调整队伍响应
        /// </summary>
        public const int AdjustFreeTeamResponse = 20014;
        /// <summary>
        /// 20015: 添加队员
        /// </summary>
        public const int AddPlayerRequest = 20015;
        /// <summary>
        /// 20016: 添加队员响应
        /// </summary>
        public const int AddPlayerResponse = 20016;
        /// <summary>
        /// 20017: 开始游戏
        /// </summary>
        public const int StartGameRequest = 20017;
        /// <summary>
        /// 20018: 开始游戏响应
        /// </summary>
        public const int StartGameResponse = 20018;
        /// <summary>
        /// 20023: 无人机被击中
        /// </summary>
        public const int BattleBeHitRequest = 20023;
        /// <summary>
        /// 20024: 无人机被击中响应
        /// </summary>
        public const int BattleBeHitResponse = 20024;
        /// <summary>
        /// 20025: 无响应
        /// </summary>
        public const int GetNone = 20025;
        #endregion
    }
}

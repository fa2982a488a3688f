/*
 * Request numbers whose members take their values from WebSerialId constants, so casting a member
 * to int yields that serial id.
 */
namespace GameMain
{
    /// <summary>
    /// 网络请求编号
    /// </summary>
    public enum EWebRequestType
    {
        GetAccountStatusWhenLogoffRequest = WebSerialId.GetAccountStatusWhenLogoffRequest,
        AddSkillInfoRequest = WebSerialId.AddSkillInfoRequest,
        DeleteSkillInfoRequest = WebSerialId.DeleteSkillInfoRequest,
        AddARGameScoreRequest = WebSerialId.AddARGameScoreRequest,
        GetARGameHighScoreRequest = WebSerialId.GetARGameHighScoreRequest,
        GetARGameScoreRequest = WebSerialId.GetARScoreRequest,
    }
}

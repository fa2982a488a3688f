/*
 * Builds a pooled GET request that checks a verification code for an account, with both values in
 * the query string of "/sign/game/verifyCodeForLogoff". Create stores the account and the code,
 * and DataFormat joins them into the URL. Clear nulls both in one chained assignment so a reused
 * instance carries neither. There is no body or form.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
	/// <summary>
	/// 退出验证码校验
	/// </summary>
	[WebAttribute(10049)]
    public class GetVerifyCodeStatusWhenLogoffRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10049;

        /// <summary>
        /// Sent under the query key "account"; set only by Create.
        /// </summary>
        public string Account
        {
            get;
            private set;
        }
        public string VerifyCode
        {
            get;
            private set;
        }

        /// <summary>
        /// 编号。
        /// </summary>
        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        /// <summary>
        /// 请求类型。
        /// </summary>
        public override WebRequestType RequestType
        {
            get
            {
                return WebRequestType.Get;
            }
        }
        /// <summary>
        /// 获取API接口
        /// </summary>
        public override string DataFormat()
        {
            // Account "123" with code "4567" gives
            // "/sign/game/verifyCodeForLogoff?account=123&code=4567". Either value being null
            // leaves nothing after its "=".
            return "/sign/game/verifyCodeForLogoff?account=" + Account + "&code=" + VerifyCode;
        }

        public override byte[] PostData()
        {
            return null;
        }
        public override WWWForm WWWFormData()
        {
            return null;
        }

        /// <summary>
        /// 创建退出验证码校验请求
        /// </summary>
        /// <param name="account">手机号</param>
        /// <param name="verifyCode">验证码</param>
        /// <returns>创建的退出验证码校验请求</returns>
        public static GetVerifyCodeStatusWhenLogoffRequest Create(string account, string verifyCode)
        {
            GetVerifyCodeStatusWhenLogoffRequest GetVerifyCodeStatusWhenLogoffRequest = ReferencePool.Acquire<GetVerifyCodeStatusWhenLogoffRequest>();
            GetVerifyCodeStatusWhenLogoffRequest.Account = account;
            GetVerifyCodeStatusWhenLogoffRequest.VerifyCode = verifyCode;
            return GetVerifyCodeStatusWhenLogoffRequest;
        }

        /// <summary>
        /// 清理退出验证码校验请求。
        /// </summary>
        public override void Clear()
        {
            // The chain assigns null to VerifyCode first and then to Account; both are strings, so
            // one assignment clears both.
            Account = VerifyCode = null;
        }
    }
}

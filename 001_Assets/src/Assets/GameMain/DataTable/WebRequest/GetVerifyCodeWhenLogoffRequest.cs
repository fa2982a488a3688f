/*
 * Builds a pooled GET request that asks for a verification code for an account, passing the
 * account in the query string of "/signForLogoff/game". Create stores the account, DataFormat
 * appends it, and Clear nulls it for reuse. No body or form is sent.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{

    /// <summary>
    /// 退出获取验证码
    /// </summary>
    [WebAttribute(10047)]
    public class GetVerifyCodeWhenLogoffRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10047;

        /// <summary>
        /// Sent under the query key "phone", even though the property is named Account.
        /// </summary>
        public string Account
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
            // This path does not start with "/sign/game" as the matching code-check request does.
            // "123" gives "/signForLogoff/game?phone=123", and null gives "?phone=".
            return "/signForLogoff/game?phone=" + Account;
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
        /// 创建退出获取验证码请求
        /// </summary>
        /// <param name="account">手机号</param>
        /// <returns>创建的退出获取验证码请求</returns>
        public static GetVerifyCodeWhenLogoffRequest Create(string account)
        {
            GetVerifyCodeWhenLogoffRequest GetVerifyCodeWhenLogoffRequest = ReferencePool.Acquire<GetVerifyCodeWhenLogoffRequest>();
            GetVerifyCodeWhenLogoffRequest.Account = account;
            return GetVerifyCodeWhenLogoffRequest;
        }

        /// <summary>
        /// 清理退出获取验证码请求。
        /// </summary>
        public override void Clear()
        {
            Account = null;
        }
    }
}

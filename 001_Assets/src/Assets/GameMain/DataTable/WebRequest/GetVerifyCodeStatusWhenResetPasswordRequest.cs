/*
 * Builds a pooled GET request that checks a code for a phone number through the query string of
 * "/sign/game/verifyPassCode". Create stores both values, and DataFormat joins them into the URL.
 * Clear nulls both for reuse. No body or form is built.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 重置密码验证码校验
    /// </summary>
    [WebAttribute(10011)]
    public class GetVerifyCodeStatusWhenResetPasswordRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10011;

        /// <summary>
        /// Sent under the query key "account".
        /// </summary>
        public string PhoneNumber
        {
            get;
            private set;
        }
        /// <summary>
        /// Sent under the query key "passcode", unlike the "code" key that the other two code
        /// checks use.
        /// </summary>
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
            // "123" with "4567" gives "/sign/game/verifyPassCode?account=123&passcode=4567". A
            // null value leaves nothing after its "=".
            return "/sign/game/verifyPassCode?account=" + PhoneNumber + "&passcode=" + VerifyCode;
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
        /// 创建重置密码验证码校验请求
        /// </summary>
        /// <param name="phoneNumber">手机号</param>
        /// <param name="verifyCode">验证码</param>
        /// <returns>创建的重置密码验证码校验请求</returns>
        public static GetVerifyCodeStatusWhenResetPasswordRequest Create(string phoneNumber, string verifyCode)
        {
            GetVerifyCodeStatusWhenResetPasswordRequest GetVerifyCodeStatusWhenResetPasswordRequest = ReferencePool.Acquire<GetVerifyCodeStatusWhenResetPasswordRequest>();
            GetVerifyCodeStatusWhenResetPasswordRequest.PhoneNumber = phoneNumber;
            GetVerifyCodeStatusWhenResetPasswordRequest.VerifyCode = verifyCode;
            return GetVerifyCodeStatusWhenResetPasswordRequest;
        }

        /// <summary>
        /// 清理重置密码验证码校验请求。
        /// </summary>
        public override void Clear()
        {
            // One chained assignment resets both strings.
            PhoneNumber = VerifyCode = null;
        }
    }
}

/*
 * Builds a pooled GET request that checks a verification code for a phone number through the query
 * string of "/sign/game/verifyCode". Create stores the number and the code, and DataFormat joins
 * them into the URL. Clear nulls both so a reused instance sends neither. No body or form is
 * built.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 注册或登录验证码校验
    /// </summary>
    [WebAttribute(10005)]
    public class GetVerifyCodeStatusWhenRegisterOrLoginRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10005;

        /// <summary>
        /// Sent under the query key "account", not "phone", even though the property holds a phone
        /// number.
        /// </summary>
        public string PhoneNumber
        {
            get;
            private set;
        }
        /// <summary>
        /// Sent under the query key "code".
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
            // "123" with code "4567" gives "/sign/game/verifyCode?account=123&code=4567". A null
            // value leaves its key with nothing after "=".
            return "/sign/game/verifyCode?account=" + PhoneNumber + "&code=" + VerifyCode;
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
        /// 创建注册或登录验证码校验请求
        /// </summary>
        /// <param name="phoneNumber">手机号</param>
        /// <param name="verifyCode">验证码</param>
        /// <returns>创建的注册或登录验证码校验请求</returns>
        public static GetVerifyCodeStatusWhenRegisterOrLoginRequest Create(string phoneNumber, string verifyCode)
        {
            GetVerifyCodeStatusWhenRegisterOrLoginRequest GetVerifyCodeStatusWhenRegisterOrLoginRequest = ReferencePool.Acquire<GetVerifyCodeStatusWhenRegisterOrLoginRequest>();
            GetVerifyCodeStatusWhenRegisterOrLoginRequest.PhoneNumber = phoneNumber;
            GetVerifyCodeStatusWhenRegisterOrLoginRequest.VerifyCode = verifyCode;
            return GetVerifyCodeStatusWhenRegisterOrLoginRequest;
        }

        /// <summary>
        /// 清理注册或登录验证码校验请求。
        /// </summary>
        public override void Clear()
        {
            // One chained assignment resets both strings.
            PhoneNumber = VerifyCode = null;
        }
    }
}

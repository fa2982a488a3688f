/*
 * Builds a pooled POST request to "/sign/game/reg" that sends a phone number and a verification
 * code as form fields. Create stores both, WWWFormData writes them under "account" and "code", and
 * Clear nulls both for reuse. Unlike the GET code-check requests, nothing goes in the URL, and the
 * raw body is a fixed literal.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 通过手机号码获取验证码根据验证码获取用户注册或登录
    /// </summary>
    [WebAttribute(10007)]
    public class VerifyCodeLoginRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10007;

        /// <summary>
        /// 手机号
        /// </summary>
        public string PhoneNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// 登录验证码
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
                return WebRequestType.Post;
            }
        }
        /// <summary>
        /// 获取API接口
        /// </summary>
        public override string DataFormat()
        {
            // Constant path; both values travel in the form instead of the query string.
            return "/sign/game/reg";
        }

        public override byte[] PostData()
        {
            // Fixed bytes that do not depend on either property.
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            WWWForm from = new WWWForm();
            // The key is "account", the same query key the GET code check uses for the phone
            // number.
            from.AddField("account", PhoneNumber);
            from.AddField("code", VerifyCode);
            return from;
        }

        /// <summary>
        /// 创建通过手机号码获取验证码根据验证码获取用户注册或登录请求
        /// </summary>
        /// <param name="phoneNumber">手机号码</param>
        /// <param name="verifyCode">验证码</param>
        /// <returns>创建的通过手机号码获取验证码根据验证码获取用户注册或登录请求</returns>
        public static VerifyCodeLoginRequest Create(string phoneNumber, string verifyCode)
        {
            VerifyCodeLoginRequest VerifyCodeLoginRequest = ReferencePool.Acquire<VerifyCodeLoginRequest>();
            VerifyCodeLoginRequest.PhoneNumber = phoneNumber;
            VerifyCodeLoginRequest.VerifyCode = verifyCode;
            return VerifyCodeLoginRequest;
        }

        /// <summary>
        /// 清理通过手机号码获取验证码根据验证码获取用户注册或登录请求。
        /// </summary>
        public override void Clear()
        {
            // One chained assignment nulls both strings.
            PhoneNumber = VerifyCode = null;
        }
    }
}

/*
 * Builds a pooled GET request that asks for a password-reset code for a phone number, passing the
 * number in the query string of "/sign/game/getpasswd". Create stores the number, DataFormat
 * appends it, and Clear nulls it for reuse. No body or form is sent.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{

    /// <summary>
    /// 重置密码获取验证码
    /// </summary>
    [WebAttribute(10009)]
    public class GetVerifyCodeWhenResetPasswordRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10009;

        /// <summary>
        /// The only value the request carries; Create sets it and Clear nulls it.
        /// </summary>
        public string PhoneNumber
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
            // "123" gives "/sign/game/getpasswd?phone=123"; a null value from a cleared instance
            // gives "?phone=".
            return "/sign/game/getpasswd?phone=" + PhoneNumber;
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
        /// 创建重置密码获取验证码请求
        /// </summary>
        /// <param name="phoneNumber">手机号</param>
        /// <returns>创建的重置密码获取验证码请求</returns>
        public static GetVerifyCodeWhenResetPasswordRequest Create(string phoneNumber)
        {
            GetVerifyCodeWhenResetPasswordRequest GetVerifyCodeWhenResetPasswordRequest = ReferencePool.Acquire<GetVerifyCodeWhenResetPasswordRequest>();
            GetVerifyCodeWhenResetPasswordRequest.PhoneNumber = phoneNumber;
            return GetVerifyCodeWhenResetPasswordRequest;
        }

        /// <summary>
        /// 清理重置密码获取验证码请求。
        /// </summary>
        public override void Clear()
        {
            PhoneNumber = null;
        }
    }
}

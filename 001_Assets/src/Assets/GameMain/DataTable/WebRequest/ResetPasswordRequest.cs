/*
 * Builds a pooled POST request to "/sign/game/setPasswd" that sends only a new password as the
 * form field "password". Create stores the password, WWWFormData builds the one-field form, and
 * Clear nulls it for reuse. The raw body is a fixed literal.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 重置密码
    /// </summary>
    [WebAttribute(10013)]
    public class ResetPasswordRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10013;

        /// <summary>
        /// 密码
        /// </summary>
        public string Password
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
            return "/sign/game/setPasswd";
        }

        public override byte[] PostData()
        {
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            WWWForm from = new();
            // This is the only field; this class adds no phone number or verification code.
            from.AddField("password", Password);
            return from;
        }
        /// <summary>
        /// 创建重置密码请求
        /// </summary>
        /// <param name="password">密码</param>
        /// <returns>创建的重置密码请求</returns>
        public static ResetPasswordRequest Create(string password)
        {
            ResetPasswordRequest ResetPasswordRequest = ReferencePool.Acquire<ResetPasswordRequest>();
            ResetPasswordRequest.Password = password;
            return ResetPasswordRequest;
        }

        /// <summary>
        /// 清理重置密码请求。
        /// </summary>
        public override void Clear()
        {
            // Dropping the string means a reused instance never resends an earlier password.
            Password = null;
        }
    }
}

/*
 * Builds a pooled POST request to "/sign/game/login" that sends a phone number and a password as
 * the form fields "phone" and "password". Create stores both strings, WWWFormData builds the form
 * from them, and Clear nulls both. The raw body is a fixed literal, so the credentials travel only
 * in the form, never in the URL.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 通过手机号和密码登录
    /// 密码登录
    /// </summary>
    [WebAttribute(10015)]
    public class PasswordLoginRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10015;

        /// <summary>
        /// 手机号码
        /// </summary>
        public string PhoneNumber
        {
            get;
            private set;
        }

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
            return "/sign/game/login";
        }
        public override byte[] PostData()
        {
            // Fixed bytes that do not depend on PhoneNumber or Password.
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            WWWForm from = new();
            // Both values come only from Create; a cleared instance would pass nulls to AddField.
            from.AddField("phone", PhoneNumber);
            from.AddField("password", Password);
            return from;
        }

        /// <summary>
        /// 创建通过手机号和密码登录请求
        /// </summary>
        /// <param name="phoneNumber">手机号</param>
        /// <param name="password">密码</param>
        /// <returns>创建的通过手机号和密码登录请求</returns>
        public static PasswordLoginRequest Create(string phoneNumber, string password)
        {
            PasswordLoginRequest PasswordLoginRequest = ReferencePool.Acquire<PasswordLoginRequest>();
            PasswordLoginRequest.PhoneNumber = phoneNumber;
            PasswordLoginRequest.Password = password;
            return PasswordLoginRequest;
        }

        /// <summary>
        /// 清理通过手机号和密码登录请求。
        /// </summary>
        public override void Clear()
        {
            // Nulling both strings at once means the pooled object no longer refers to the
            // password after it is cleared.
            PhoneNumber = Password = null;
        }
    }
}

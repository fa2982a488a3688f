/*
 * Builds a pooled GET request that asks for a verification code for a phone number, passing the
 * number in the query string of "/sign/game". Create stores the number, DataFormat appends it, and
 * Clear nulls it for reuse. No body or form is sent.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{

    /// <summary>
    /// 注册或登录获取验证码
    /// </summary>
    [WebAttribute(10003)]
    public class GetVerifyCodeWhenRegisterOrLoginRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10003;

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
            // "123" gives "/sign/game?phone=123"; a null value gives "/sign/game?phone=".
            return "/sign/game?phone=" + PhoneNumber;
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
        /// 创建注册或登录获取验证码请求
        /// </summary>
        /// <param name="phoneNumber">手机号</param>
        /// <returns>创建的注册或登录获取验证码请求</returns>
        public static GetVerifyCodeWhenRegisterOrLoginRequest Create(string phoneNumber)
        {
            GetVerifyCodeWhenRegisterOrLoginRequest GetVerifyCodeWhenRegisterOrLoginRequest = ReferencePool.Acquire<GetVerifyCodeWhenRegisterOrLoginRequest>();
            GetVerifyCodeWhenRegisterOrLoginRequest.PhoneNumber = phoneNumber;
            return GetVerifyCodeWhenRegisterOrLoginRequest;
        }

        /// <summary>
        /// 清理注册或登录获取验证码请求。
        /// </summary>
        public override void Clear()
        {
            PhoneNumber = null;
        }
    }
}

/*
 * Builds a pooled GET request that fetches a user by phone number through the query string of
 * "/user/game/getuser". Create stores the number, and DataFormat appends it to the path. Clear
 * nulls it so a reused instance carries no earlier number. There is no body or form.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 获取用户信息
    /// </summary>
    [WebAttribute(10021)]
    public class GetUserInfoRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10021;

        /// <summary>
        /// 手机号码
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
            // A value of "123" gives "/user/game/getuser?phone=123". A null value after Clear
            // leaves nothing after "phone=".
            return "/user/game/getuser?phone=" + PhoneNumber;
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
        /// 创建获取用户信息请求
        /// </summary>
        /// <param name="phoneNumber">手机号码</param>
        /// <returns>创建的获取用户信息请求</returns>
        public static GetUserInfoRequest Create(string phoneNumber)
        {
            GetUserInfoRequest request = ReferencePool.Acquire<GetUserInfoRequest>();
            request.PhoneNumber = phoneNumber;
            return request;
        }

        /// <summary>
        /// 清理获取用户信息请求。
        /// </summary>
        public override void Clear()
        {
            // PhoneNumber is the only property Create sets, so this is the full reset.
            PhoneNumber = null;
        }
    }
}

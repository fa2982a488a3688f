/*
 * Builds a pooled GET request that looks up a phone number's status by putting the number in the
 * query string of "/sign/game/getPhoneStatus". Create stores the number, DataFormat appends it,
 * and Clear nulls it for reuse. There is no body or form, so the URL carries all the data.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 通过手机号码获取手机状态
    /// </summary>
    [WebAttribute(10001)]
    public class GetPhoneStatusRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10001;

        /// <summary>
        /// Set only by Create; nothing here checks its format.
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
            // A value of "123" gives "/sign/game/getPhoneStatus?phone=123". A null value from a
            // cleared instance leaves nothing after "phone=".
            return "/sign/game/getPhoneStatus?phone=" + PhoneNumber;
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
        /// 创建通过手机号码获取手机状态请求
        /// </summary>
        /// <param name="phoneNumber">手机号</param>
        /// <returns>创建的通过手机号码获取手机状态请求</returns>
        public static GetPhoneStatusRequest Create(string phoneNumber)
        {
            GetPhoneStatusRequest GetPhoneStatusRequest = ReferencePool.Acquire<GetPhoneStatusRequest>();
            GetPhoneStatusRequest.PhoneNumber = phoneNumber;
            return GetPhoneStatusRequest;
        }

        /// <summary>
        /// 清理通过手机号码获取手机状态请求。
        /// </summary>
        public override void Clear()
        {
            PhoneNumber = null;
        }
    }
}

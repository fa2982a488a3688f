/*
 * Builds a pooled GET request to "/usernew/game/getUInfo" with no parameters in the URL, body or
 * form. Create only acquires an instance from ReferencePool. Clear is empty because the class
 * holds no state of its own, so any pooled instance can be reused as it is.
 */
using UnityEngine;
using GameFramework;
using Newtonsoft.Json;
namespace GameMain
{

    /// <summary>
    /// 获取用户详细信息
    /// </summary>
    [WebAttribute(10041)]
    public class GetUserDetailInfoRequest : WebRequestPacketBase
    {
        /// <summary>
        /// 获取用户详细信息
        /// </summary>
        public static readonly int EventId = 10041;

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
            // No user id is appended; the path is the same for every instance.
            return "/usernew/game/getUInfo";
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
        /// 创建获取用户详细信息请求
        /// </summary>
        /// <returns>创建的获取用户详细信息请求请求</returns>
        public static GetUserDetailInfoRequest Create()
        {
            // Nothing to set after acquiring, since every member returns a constant.
            GetUserDetailInfoRequest GetUserDetailInfoRequest = ReferencePool.Acquire<GetUserDetailInfoRequest>();
            return GetUserDetailInfoRequest;
        }

        /// <summary>
        /// 清理获取用户详细信息请求。
        /// </summary>
        public override void Clear()
        {
        }
    }
}

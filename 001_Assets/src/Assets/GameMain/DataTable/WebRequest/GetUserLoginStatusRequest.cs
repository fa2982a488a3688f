/*
 * Builds a pooled GET request to "/sign/game/isLogin" with no parameters. Create returns an
 * instance straight from ReferencePool, and Clear is empty because there is no per-instance state.
 * No body or form is sent.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 判断用户是否为登录状态
    /// </summary>
    [WebAttribute(10019)]
    public class GetUserLoginStatusRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10019;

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
            // No user id is appended; the path is constant.
            return "/sign/game/isLogin";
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
        /// 创建判断用户是否为登录状态请求
        /// </summary>
        /// <returns>创建的判断用户是否为登录状态请求</returns>
        public static GetUserLoginStatusRequest Create()
        {
            // No setup is needed after acquiring, since nothing is stored.
            return ReferencePool.Acquire<GetUserLoginStatusRequest>();
        }

        /// <summary>
        /// 清理判断用户是否为登录状态请求。
        /// </summary>
        public override void Clear()
        {
        }
    }
}

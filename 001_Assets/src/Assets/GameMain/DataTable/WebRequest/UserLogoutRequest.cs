/*
 * Builds a pooled GET request to "/sign/game/loginout" with no parameters. Create returns an
 * instance straight from ReferencePool, and Clear is empty since nothing is stored. No body or
 * form is sent.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
	/// 退出登录
	/// </summary>
	[WebAttribute(10017)]
    public class UserLogoutRequest : WebRequestPacketBase
    {
        /// <summary>
        /// Matches the WebAttribute argument. It is distinct from LogoffRequest's 10051, which
        /// targets "/sign/game/logoff".
        /// </summary>
        public static readonly int EventId = 10017;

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
            // Constant path; no user id is appended.
            return "/sign/game/loginout";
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
        /// 创建退出登录请求
        /// </summary>
        /// <returns>创建的退出登录请求</returns>
        public static UserLogoutRequest Create()
        {
            return ReferencePool.Acquire<UserLogoutRequest>();
        }

        /// <summary>
        /// 清理退出登录请求。
        /// </summary>
        public override void Clear()
        {
        }
    }
}

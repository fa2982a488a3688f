/*
 * Builds a pooled GET request to "/sign/game/logoff" with no parameters. Create returns an
 * instance straight from ReferencePool, and Clear is empty because there is no per-instance state.
 * No body or form is sent.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
	/// 退出
	/// </summary>
	[WebAttribute(10051)]
    public class LogoffRequest : WebRequestPacketBase
    {
        /// <summary>
        /// Matches the WebAttribute argument. It is distinct from UserLogoutRequest's 10017, which
        /// targets "/sign/game/loginout".
        /// </summary>
        public static readonly int EventId = 10051;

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
            // No account is appended; the path is constant.
            return "/sign/game/logoff";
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
        /// 创建退出请求
        /// </summary>
        /// <returns>创建的退出请求</returns>
        public static LogoffRequest Create()
        {
            return ReferencePool.Acquire<LogoffRequest>();
        }

        /// <summary>
        /// 清理退出请求。
        /// </summary>
        public override void Clear()
        {
        }
    }
}

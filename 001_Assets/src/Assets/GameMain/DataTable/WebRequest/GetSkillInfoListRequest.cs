/*
 * Builds a pooled POST request to "/sign/game/skill/list" that carries no parameters of its own.
 * Create only acquires an instance from ReferencePool, the body is a fixed literal, and no form is
 * built. With no properties to reset, Clear is empty, so any pooled instance works the same as a
 * new one.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{

    /// <summary>
    /// 获取技能列表
    /// </summary>
    [WebAttribute(10055)]
    public class GetSkillInfoListRequest : WebRequestPacketBase
    {
        /// <summary>
        /// Matches the WebAttribute argument and is the value Id returns.
        /// </summary>
        public static readonly int EventId = 10055;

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
            return "/sign/game/skill/list";
        }

        public override byte[] PostData()
        {
            // Fixed bytes; the request has no fields to encode.
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            return null;
        }

        /// <summary>
        /// 创建获取技能列表请求
        /// </summary>
        /// <returns>创建的获取技能列表请求</returns>
        public static GetSkillInfoListRequest Create()
        {
            GetSkillInfoListRequest request = ReferencePool.Acquire<GetSkillInfoListRequest>();
            return request;
        }

        /// <summary>
        /// 清理获取技能列表请求。
        /// </summary>
        public override void Clear()
        {
        }
    }
}

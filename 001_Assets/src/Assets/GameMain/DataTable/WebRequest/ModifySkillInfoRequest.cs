/*
 * Builds a pooled POST request to "/sign/game/skill/update" that carries no data of its own. The
 * body is a fixed literal, no form is built, and Create only acquires an instance from
 * ReferencePool. Clear is empty because there is nothing to reset.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{

    /// <summary>
    /// 修改获技能信息
    /// </summary>
    [WebAttribute(10059)]
    public class ModifySkillInfoRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10059;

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
            return "/sign/game/skill/update";
        }

        public override byte[] PostData()
        {
            // Fixed bytes; this class encodes no skill values.
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            return null;
        }

        /// <summary>
        /// 创建修改技能信息请求
        /// </summary>
        /// <returns>创建的修改技能信息请求</returns>
        public static ModifySkillInfoRequest Create()
        {
            // No setup is needed after acquiring.
            ModifySkillInfoRequest request = ReferencePool.Acquire<ModifySkillInfoRequest>();
            return request;
        }

        /// <summary>
        /// 清理修改技能信息请求。
        /// </summary>
        public override void Clear()
        {
        }
    }
}

/*
 * Describes a pooled POST to /sign/game/skill/add, registered by the Web attribute under its
 * EWebRequestType id. It holds no state, so every instance returns the same fixed UTF-8 post data
 * and no form. Create takes an instance from ReferencePool, and Clear has nothing to reset.
 */
using GameFramework;
using UnityEngine;
using System.Text;

namespace GameMain
{
    /// <summary>
    /// 新增技能点的计算、打分明细
    /// </summary>
    [Web((int)EWebRequestType.AddSkillInfoRequest)]
    public class AddSkillInfoRequest : WebRequestPacketBase
    {
        public static readonly int EventId = (int)EWebRequestType.AddSkillInfoRequest;

        public override int Id => EventId;

        public override WebRequestType RequestType => WebRequestType.Post;

        public override string DataFormat() => "/sign/game/skill/add";

        public override byte[] PostData() => Encoding.UTF8.GetBytes("PostData");

        public override WWWForm WWWFormData() => null;

        public static AddSkillInfoRequest Create()
        {
            var webRequest = ReferencePool.Acquire<AddSkillInfoRequest>();
            return webRequest;
        }

        public override void Clear()
        {
        }
    }
}

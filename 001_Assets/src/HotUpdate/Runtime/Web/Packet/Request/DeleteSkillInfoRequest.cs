/*
 * Describes a pooled POST to /sign/game/skill/delete that names the entry to delete by InfoId.
 * Create takes an instance from ReferencePool and stores the id. WWWFormData sends the id as
 * decimal text in the infoId form field, and Clear sets it back to 0 when the packet returns to
 * the pool.
 */
using GameFramework;
using UnityEngine;
using System.Text;

namespace GameMain
{
    /// <summary>
    /// 删除技能差一点
    /// </summary>
    [Web((int)EWebRequestType.DeleteSkillInfoRequest)]
    public class DeleteSkillInfoRequest : WebRequestPacketBase
    {
        public static readonly int EventId = (int)EWebRequestType.DeleteSkillInfoRequest;

        public long InfoId { get; private set; }

        public override int Id => EventId;

        public override WebRequestType RequestType => WebRequestType.Post;

        public override string DataFormat() => "/sign/game/skill/delete";

        public override byte[] PostData() => Encoding.UTF8.GetBytes("PostData");

        public override WWWForm WWWFormData()
        {
            // A new form is built on each call from the current InfoId.
            WWWForm form = new WWWForm();
            form.AddField("infoId", $"{InfoId}");
            return form;
        }

        /// <summary>
        /// The int argument widens into the long InfoId, so this factory can pass only ids up to
        /// int.MaxValue.
        /// </summary>
        public static DeleteSkillInfoRequest Create(int infoId)
        {
            var webRequest = ReferencePool.Acquire<DeleteSkillInfoRequest>();
            webRequest.InfoId = infoId;
            return webRequest;
        }

        public override void Clear()
        {
            InfoId = 0;
        }
    }
}

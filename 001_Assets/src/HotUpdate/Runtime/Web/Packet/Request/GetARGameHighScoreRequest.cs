/*
 * Describes a pooled POST to /sign/game/getScoreRank with an integer Type. Create stores the type
 * on an instance taken from ReferencePool, and WWWFormData sends it in the type form field. Clear
 * resets it to 0, so a reused packet does not carry the previous type.
 */
using GameFramework;
using UnityEngine;
using System.Text;

namespace GameMain
{
    [Web((int)EWebRequestType.GetARGameHighScoreRequest)]
    public class GetARGameHighScoreRequest : WebRequestPacketBase
    {
        public int Type { get; private set; }

        public static readonly int EventId = (int)EWebRequestType.GetARGameHighScoreRequest;
        public override WebRequestType RequestType => WebRequestType.Post;
        public override int Id => EventId;
        public override string DataFormat() => "/sign/game/getScoreRank";
        public override byte[] PostData() => Encoding.UTF8.GetBytes("PostData");
        public override WWWForm WWWFormData()
        {
            WWWForm form = new WWWForm();
            // For example, Create(2) produces a form with type set to "2".
            form.AddField("type", $"{Type}");
            return form;
        }
        public static GetARGameHighScoreRequest Create(int type)
        {
            var webRequest = ReferencePool.Acquire<GetARGameHighScoreRequest>();
            webRequest.Type = type;
            return webRequest;
        }
        public override void Clear()
        {
            Type = 0;
        }
    }
}

/*
 * Describes a pooled POST to /sign/game/addScore, registered by the Web attribute under its
 * EWebRequestType id. It holds no fields: the post data is a fixed UTF-8 string with no form.
 * Create takes an instance from ReferencePool, and Clear has nothing to reset.
 */
using GameFramework;
using UnityEngine;
using System.Text;

namespace GameMain
{

    [Web((int)EWebRequestType.AddARGameScoreRequest)]
    public class AddARGameScoreRequest : WebRequestPacketBase
    {
        public static readonly int EventId = (int)EWebRequestType.AddARGameScoreRequest;
        public override WebRequestType RequestType => WebRequestType.Post;

        public override int Id => EventId;

        public override string DataFormat() => "/sign/game/addScore";

        public override byte[] PostData() => Encoding.UTF8.GetBytes("PostData");

        public override WWWForm WWWFormData() => null;

        public static AddARGameScoreRequest Create()
        {
            var webRequest = ReferencePool.Acquire<AddARGameScoreRequest>();
            return webRequest;
        }

        public override void Clear()
        {
        }
    }
}

/*
 * Describes a pooled GET to /sign/game/getScore with no parameters, so it returns no post data and
 * no form, and Clear has nothing to reset. Create takes an instance from ReferencePool, and the
 * Web attribute registers the class under its EWebRequestType id.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    [Web((int)EWebRequestType.GetARGameScoreRequest)]
    public class GetARGameScoreRequest : WebRequestPacketBase
    {
        public static readonly int EventId = (int)EWebRequestType.GetARGameScoreRequest;
        public override WebRequestType RequestType => WebRequestType.Get;
        public override int Id => EventId;
        public override string DataFormat() => "/sign/game/getScore";
        public override byte[] PostData() => null;
        public override WWWForm WWWFormData() => null;
        public static GetARGameScoreRequest Create()
        {
            var webRequest = ReferencePool.Acquire<GetARGameScoreRequest>();
            return webRequest;
        }
        public override void Clear()
        {
        }
    }
}

/*
 * Describes a pooled GET that asks for an account's status before logoff, passing the account as
 * the phone query parameter. Create stores the account on an instance from ReferencePool, and
 * Clear sets it back to null before reuse.
 */
using GameFramework;
using UnityEngine;
using UnityGameFramework.Runtime;
using LitJson;

namespace GameMain
{
    [Web((int)EWebRequestType.GetAccountStatusWhenLogoffRequest)]
    public class GetAccountStatusWhenLogoffRequest : WebRequestPacketBase
    {
        public static readonly int EventId = (int)EWebRequestType.GetAccountStatusWhenLogoffRequest;

        public override int Id => EventId;

        public override WebRequestType RequestType => WebRequestType.Get;

        public string Account { get; private set; }

        /// <summary>
        /// The path is built on each call from the current Account. The account text is inserted
        /// without escaping, and a null Account gives an empty phone value.
        /// </summary>
        public override string DataFormat() => $"/sign/game/getPhoneStatusForLogoff?phone={Account}";

        public override byte[] PostData() => null;

        public override WWWForm WWWFormData() => null;

        public static GetAccountStatusWhenLogoffRequest Create(string account)
        {
            var webRequest = ReferencePool.Acquire<GetAccountStatusWhenLogoffRequest>();
            webRequest.Account = account;
            return webRequest;
        }

        public override void Clear()
        {
            Account = null;
        }
    }
}

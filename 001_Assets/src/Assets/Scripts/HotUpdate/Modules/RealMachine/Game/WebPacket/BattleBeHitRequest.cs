/*
 * Pooled request packet with id 20023, sent as POST. Its DataFormat comes from
 * HTTP.GetHandleAttack, and its body is the Json string the base class encodes.
 */
using CommunicationMgr;
using GameFramework;
using GameMain;
using UnityEngine;
using UnityEngine.LowLevel;

namespace Modules.RealMachine.Game
{
    public class BattleBeHitRequest : LANRequestPacketBase
    {
        public static readonly int EventId = 20023;
        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        public override WebRequestType RequestType
        {
            get
            {
                return WebRequestType.Post;
            }
        }

        public override string DataFormat()
        {
            return HTTP.GetHandleAttack();
        }
    }
    

}

/*
 * Event carrying a battle-room message text and its WS_RoomMsgID. Instances come from the
 * reference pool via Create, and the event id is the type's hash code.
 */
using GameFramework.Event;
namespace Modules.RealMachine.Game
{
    public class OnBattleRoomWSMessageEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(OnBattleRoomWSMessageEventArgs).GetHashCode();
        public override int Id
        {
            get { return EventId; }
        }
        public string Data;
        public WS_RoomMsgID msgID;
        public static OnBattleRoomWSMessageEventArgs Create()
        {
            return GameFramework.ReferencePool.Acquire<OnBattleRoomWSMessageEventArgs>();
        }
        /// <summary>
        /// Clear resets nothing, so a pooled instance keeps its earlier Data and msgID until the
        /// caller assigns new ones.
        /// </summary>
        public override void Clear()
        {

        }
    }
}

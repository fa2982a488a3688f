/*
 * Pooled event args holding one NetDevice, with an EventId derived from this type's hash code.
 * Create draws an instance from ReferencePool, and Clear drops the device reference.
 */
using GameFramework;
using GameFramework.Event;

namespace GameMain
{
    public class OnDroneOfflineEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(OnDroneOfflineEventArgs).GetHashCode();

        public override int Id => EventId;

        public NetDevice NetDevice { get; private set; }

        public static OnDroneOfflineEventArgs Create(NetDevice netDevice)
        {
            var ret = ReferencePool.Acquire<OnDroneOfflineEventArgs>();
            ret.NetDevice = netDevice;
            return ret;
        }
        public override void Clear()
        {
            NetDevice = null;
        }
    }
}

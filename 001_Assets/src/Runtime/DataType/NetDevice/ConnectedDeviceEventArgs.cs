/*
 * Pooled event args that carry one NetDevice, with an EventId derived from this type's hash code.
 * Create fills an instance taken from ReferencePool, and Clear nulls the device before reuse.
 */
using GameFramework;
using GameFramework.Event;

namespace GameMain
{
    public class ConnectedDeviceEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(ConnectedDeviceEventArgs).GetHashCode();

        public override int Id => EventId;

        public NetDevice NetDevice { get; private set; }

        public static ConnectedDeviceEventArgs Create(NetDevice netDevice)
        {
            var ret = ReferencePool.Acquire<ConnectedDeviceEventArgs>();
            ret.NetDevice = netDevice;
            return ret;
        }
        public override void Clear()
        {
            NetDevice = null;
        }
    }
}

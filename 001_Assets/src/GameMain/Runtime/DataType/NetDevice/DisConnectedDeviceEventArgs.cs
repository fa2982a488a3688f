/*
 * Pooled event args that carry one NetDevice, with an EventId taken from this type's hash code.
 * Create takes an instance from ReferencePool and fills it; Clear drops the device so a reused
 * instance carries nothing over.
 */
using GameFramework;
using GameFramework.Event;

namespace GameMain
{
    public class DisConnectedDeviceEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(DisConnectedDeviceEventArgs).GetHashCode();

        public override int Id => EventId;

        public NetDevice NetDevice { get; private set; }

        public static DisConnectedDeviceEventArgs Create(NetDevice netDevice)
        {
            var ret = ReferencePool.Acquire<DisConnectedDeviceEventArgs>();
            ret.NetDevice = netDevice;
            return ret;
        }
        public override void Clear()
        {
            NetDevice = null;
        }
    }
}

/*
 * Pooled event args that carry a byte Code and a NetDevice, with an EventId taken from this type's
 * hash code. Create takes an instance from ReferencePool and sets both values; Clear resets Code
 * to 0 and the device to null before reuse.
 */
using GameFramework;
using GameFramework.Event;

namespace GameMain
{
    public class OnNetDeviceEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(OnNetDeviceEventArgs).GetHashCode();

        public override int Id => EventId;
        public byte Code { get; private set; }

        public NetDevice NetDevice { get; private set; }

        public static OnNetDeviceEventArgs Create(byte code, NetDevice netDevice)
        {
            var ret = ReferencePool.Acquire<OnNetDeviceEventArgs>();
            ret.Code = code;
            ret.NetDevice = netDevice;
            return ret;
        }
        public override void Clear()
        {
            Code = 0;
            NetDevice = null;
        }
    }
}

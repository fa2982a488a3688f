/*
 * Abstract root of the web packets: a GameFramework event args type with an abstract PacketType
 * and a settable UserData object.
 */
using GameFramework;
using GameFramework.Event;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public abstract class WebPacketBase : GameEventArgs
    {
        public abstract WebPacketType PacketType { get; }

        public object UserData { get; set; }
    }
}

// Stand-in for GameFramework's Variable / Variable<T> and UnityGameFramework's VarInt32/VarByte (FSM data values).
using System;
using GameFramework;

namespace GameFramework
{
    public abstract class Variable : IReference
    {
        public abstract Type Type { get; }
        public abstract object GetValue();
        public abstract void SetValue(object value);
        public abstract void Clear();
    }

    public abstract class Variable<T> : Variable
    {
        private T m_Value;
        public override Type Type => typeof(T);
        public T Value { get => m_Value; set => m_Value = value; }
        public override object GetValue() => m_Value;
        public override void SetValue(object value) => m_Value = (T)value;
        public override void Clear() => m_Value = default(T);
        public override string ToString() => m_Value != null ? m_Value.ToString() : "<Null>";
    }
}

namespace UnityGameFramework.Runtime
{
    public sealed class VarInt32 : Variable<int>
    {
        public static implicit operator VarInt32(int value) { VarInt32 v = ReferencePool.Acquire<VarInt32>(); v.Value = value; return v; }
        public static implicit operator int(VarInt32 value) => value.Value;
    }

    public sealed class VarByte : Variable<byte>
    {
        public static implicit operator VarByte(byte value) { VarByte v = ReferencePool.Acquire<VarByte>(); v.Value = value; return v; }
        public static implicit operator byte(VarByte value) => value.Value;
    }
}

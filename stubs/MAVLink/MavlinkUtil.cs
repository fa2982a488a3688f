// Stands in for MAVLink's C# library (MavlinkUtil): message struct <-> little-endian payload bytes.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MAVLink
{
    public static class MavlinkUtil
    {
        private sealed class FieldSlot
        {
            public FieldInfo Field;
            public int Offset;
            public Type ElementType;
            public int Count; // >0 for fixed-size arrays
        }

        private static readonly ConcurrentDictionary<Type, FieldSlot[]> s_Layouts = new ConcurrentDictionary<Type, FieldSlot[]>();

        private static FieldSlot[] Layout(Type type)
        {
            return s_Layouts.GetOrAdd(type, t =>
            {
                var fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
                var slots = new FieldSlot[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                {
                    var f = fields[i];
                    var slot = new FieldSlot { Field = f, Offset = (int)Marshal.OffsetOf(t, f.Name), ElementType = f.FieldType };
                    if (f.FieldType.IsArray)
                    {
                        slot.ElementType = f.FieldType.GetElementType();
                        slot.Count = f.GetCustomAttribute<MarshalAsAttribute>().SizeConst;
                    }
                    slots[i] = slot;
                }
                return slots;
            });
        }

        public static int SizeOf(Type type) => Marshal.SizeOf(type);

        public static byte[] StructureToByteArray(object obj)
        {
            var type = obj.GetType();
            var bytes = new byte[SizeOf(type)];
            foreach (var slot in Layout(type))
            {
                object value = slot.Field.GetValue(obj);
                if (slot.Count > 0)
                {
                    // shorter arrays are zero-padded, longer ones cut to the declared length
                    if (value is Array array)
                    {
                        int size = ElementSize(slot.ElementType);
                        // A null or short array field leaves zero bytes here, unlike MAVLink's own
                        // MavlinkUtil, which marshals with Marshal.StructureToPtr and throws
                        // ArgumentException for an array shorter than its SizeConst.
                        int n = Math.Min(array.Length, slot.Count);
                        for (int i = 0; i < n; i++)
                            Write(bytes, slot.Offset + i * size, slot.ElementType, array.GetValue(i));
                    }
                }
                else
                {
                    Write(bytes, slot.Offset, slot.ElementType, value);
                }
            }
            return bytes;
        }

        // payload shorter than the struct (MAVLink 2 truncation) reads as zeros
        public static object ByteArrayToStructure(byte[] bytes, int startoffset, int length, Type type)
        {
            int size = SizeOf(type);
            var buf = new byte[size];
            Buffer.BlockCopy(bytes, startoffset, buf, 0, Math.Min(length, size));
            object obj = Activator.CreateInstance(type);
            foreach (var slot in Layout(type))
            {
                if (slot.Count > 0)
                {
                    int elementSize = ElementSize(slot.ElementType);
                    var array = Array.CreateInstance(slot.ElementType, slot.Count);
                    for (int i = 0; i < slot.Count; i++)
                        array.SetValue(Read(buf, slot.Offset + i * elementSize, slot.ElementType), i);
                    slot.Field.SetValue(obj, array);
                }
                else
                {
                    slot.Field.SetValue(obj, Read(buf, slot.Offset, slot.ElementType));
                }
            }
            return obj;
        }

        private static int ElementSize(Type t) => Marshal.SizeOf(t);

        private static void Write(byte[] b, int at, Type t, object v)
        {
            var span = b.AsSpan(at);
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Byte: b[at] = (byte)v; break;
                case TypeCode.SByte: b[at] = unchecked((byte)(sbyte)v); break;
                case TypeCode.Int16: BinaryPrimitives.WriteInt16LittleEndian(span, (short)v); break;
                case TypeCode.UInt16: BinaryPrimitives.WriteUInt16LittleEndian(span, (ushort)v); break;
                case TypeCode.Int32: BinaryPrimitives.WriteInt32LittleEndian(span, (int)v); break;
                case TypeCode.UInt32: BinaryPrimitives.WriteUInt32LittleEndian(span, (uint)v); break;
                case TypeCode.Int64: BinaryPrimitives.WriteInt64LittleEndian(span, (long)v); break;
                case TypeCode.UInt64: BinaryPrimitives.WriteUInt64LittleEndian(span, (ulong)v); break;
                case TypeCode.Single: BinaryPrimitives.WriteSingleLittleEndian(span, (float)v); break;
                case TypeCode.Double: BinaryPrimitives.WriteDoubleLittleEndian(span, (double)v); break;
                default: throw new NotSupportedException("MAVLink field type " + t);
            }
        }

        private static object Read(byte[] b, int at, Type t)
        {
            var span = b.AsSpan(at);
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Byte: return b[at];
                case TypeCode.SByte: return unchecked((sbyte)b[at]);
                case TypeCode.Int16: return BinaryPrimitives.ReadInt16LittleEndian(span);
                case TypeCode.UInt16: return BinaryPrimitives.ReadUInt16LittleEndian(span);
                case TypeCode.Int32: return BinaryPrimitives.ReadInt32LittleEndian(span);
                case TypeCode.UInt32: return BinaryPrimitives.ReadUInt32LittleEndian(span);
                case TypeCode.Int64: return BinaryPrimitives.ReadInt64LittleEndian(span);
                case TypeCode.UInt64: return BinaryPrimitives.ReadUInt64LittleEndian(span);
                case TypeCode.Single: return BinaryPrimitives.ReadSingleLittleEndian(span);
                case TypeCode.Double: return BinaryPrimitives.ReadDoubleLittleEndian(span);
                default: throw new NotSupportedException("MAVLink field type " + t);
            }
        }
    }
}

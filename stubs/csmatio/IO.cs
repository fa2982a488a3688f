// Stand-in for csmatio's csmatio.io.MatFileReader: reads a MATLAB level 5 MAT-file (little-endian, plain or
// zlib-compressed elements) into named arrays. Single and uint8 matrices are kept (the classes the app reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using csmatio.types;

namespace csmatio.io
{
    public class MatFileReader
    {
        private const int miINT8 = 1, miUINT8 = 2, miINT16 = 3, miUINT16 = 4, miINT32 = 5, miUINT32 = 6,
            miSINGLE = 7, miDOUBLE = 9, miINT64 = 12, miUINT64 = 13, miMATRIX = 14, miCOMPRESSED = 15;
        private const int mxSINGLE_CLASS = 7, mxUINT8_CLASS = 9;

        public Dictionary<string, MLArray> Content { get; } = new Dictionary<string, MLArray>();

        public MatFileReader(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length < 128) throw new IOException("MAT-file too short: " + fileName);
            if (data[126] != (byte)'I' || data[127] != (byte)'M')
                throw new IOException("Only little-endian level 5 MAT-files are supported: " + fileName);
            ReadElements(data, 128, data.Length);
        }

        public MLArray GetMLArray(string name)
        {
            MLArray array;
            return Content.TryGetValue(name, out array) ? array : null;
        }

        private void ReadElements(byte[] data, int pos, int end)
        {
            while (pos + 8 <= end)
            {
                int type, size, start;
                pos = ReadTag(data, pos, out type, out size, out start);
                if (type == miCOMPRESSED)
                {
                    byte[] inflated;
                    using (var input = new ZLibStream(new MemoryStream(data, start, size), CompressionMode.Decompress))
                    using (var output = new MemoryStream())
                    {
                        input.CopyTo(output);
                        inflated = output.ToArray();
                    }
                    ReadElements(inflated, 0, inflated.Length);
                }
                else if (type == miMATRIX)
                {
                    MLArray array = ReadMatrix(data, start, start + size);
                    if (array != null) Content[array.Name] = array;
                }
            }
        }

        // Reads one tag; returns the position after the (8-byte aligned) element.
        private static int ReadTag(byte[] data, int pos, out int type, out int size, out int start)
        {
            uint first = BitConverter.ToUInt32(data, pos);
            if ((first >> 16) != 0)
            {
                type = (int)(first & 0xffff);
                size = (int)(first >> 16);
                start = pos + 4;
                return pos + 8;
            }
            type = (int)first;
            size = BitConverter.ToInt32(data, pos + 4);
            start = pos + 8;
            return start + ((size + 7) & ~7);
        }

        private static MLArray ReadMatrix(byte[] data, int pos, int end)
        {
            if (pos >= end) return null;
            int type, size, start;
            pos = ReadTag(data, pos, out type, out size, out start);
            int mxClass = data[start];
            pos = ReadTag(data, pos, out type, out size, out start);
            int m = BitConverter.ToInt32(data, start);
            pos = ReadTag(data, pos, out type, out size, out start);
            string name = Encoding.ASCII.GetString(data, start, size);
            pos = ReadTag(data, pos, out type, out size, out start);
            // This stub reads only the real part and ignores the complex flag and any
            // imaginary-part element, unlike csmatio, which also loads the imaginary values of
            // complex arrays.
            double[] values = ReadNumbers(data, type, start, size);
            if (mxClass == mxSINGLE_CLASS)
            {
                float[] vals = new float[values.Length];
                for (int i = 0; i < vals.Length; i++) vals[i] = (float)values[i];
                return new MLSingle(name, vals, m);
            }
            if (mxClass == mxUINT8_CLASS)
            {
                byte[] vals = new byte[values.Length];
                for (int i = 0; i < vals.Length; i++) vals[i] = (byte)values[i];
                return new MLUInt8(name, vals, m);
            }
            // Any class but single and uint8 throws here, unlike csmatio, which also reads double,
            // integer, char, cell, struct and sparse arrays.
            throw new NotSupportedException("MAT array class " + mxClass + " of '" + name + "' is not supported");
        }

        private static double[] ReadNumbers(byte[] data, int type, int start, int size)
        {
            int width;
            switch (type)
            {
                case miINT8: case miUINT8: width = 1; break;
                case miINT16: case miUINT16: width = 2; break;
                case miINT32: case miUINT32: case miSINGLE: width = 4; break;
                case miDOUBLE: case miINT64: case miUINT64: width = 8; break;
                default: throw new NotSupportedException("MAT data type " + type + " is not supported");
            }
            double[] values = new double[size / width];
            for (int i = 0; i < values.Length; i++)
            {
                int p = start + i * width;
                switch (type)
                {
                    case miINT8: values[i] = (sbyte)data[p]; break;
                    case miUINT8: values[i] = data[p]; break;
                    case miINT16: values[i] = BitConverter.ToInt16(data, p); break;
                    case miUINT16: values[i] = BitConverter.ToUInt16(data, p); break;
                    case miINT32: values[i] = BitConverter.ToInt32(data, p); break;
                    case miUINT32: values[i] = BitConverter.ToUInt32(data, p); break;
                    case miSINGLE: values[i] = BitConverter.ToSingle(data, p); break;
                    case miDOUBLE: values[i] = BitConverter.ToDouble(data, p); break;
                    case miINT64: values[i] = BitConverter.ToInt64(data, p); break;
                    default: values[i] = BitConverter.ToUInt64(data, p); break;
                }
            }
            return values;
        }
    }
}

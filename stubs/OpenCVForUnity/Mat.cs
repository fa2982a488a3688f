// Stand-in for OpenCV for Unity's core matrix types (OpenCVForUnity.CoreModule: Mat, MatOfDouble, CvType, Size,
// Point, Core.flip). A Mat is a rows x cols array of elements of one depth and 1-4 channels, kept as bytes.
using System;
using System.Globalization;
using System.Text;

namespace OpenCVForUnity.CoreModule
{
    public static class CvType
    {
        public const int CV_8U = 0, CV_8S = 1, CV_16U = 2, CV_16S = 3, CV_32S = 4, CV_32F = 5, CV_64F = 6;
        public const int CV_8UC4 = CV_8U + (3 << 3);
        public const int CV_64FC1 = CV_64F;
    }

    public class Size
    {
        public double width, height;
        public Size(double width, double height) { this.width = width; this.height = height; }
    }

    public class Point
    {
        public double x, y;
        public Point(double x, double y) { this.x = x; this.y = y; }
    }

    public class Mat
    {
        private int m_Rows, m_Cols, m_Type;
        internal byte[] Data;

        public Mat(int rows, int cols, int type) { Create(rows, cols, type); }

        internal void Create(int rows, int cols, int type)
        {
            if (rows < 0 || cols < 0) throw new ArgumentException("negative size");
            // A depth code of 7 or a type with more than four channels throws ArgumentException in
            // this stub, whereas OpenCV accepts matrices with up to 512 channels.
            if ((type & 7) == 7 || (type >> 3) > 3) throw new ArgumentException("unsupported type " + type);
            if (Data != null && rows == m_Rows && cols == m_Cols && type == m_Type) return;
            m_Rows = rows; m_Cols = cols; m_Type = type;
            Data = new byte[rows * cols * Channels * ElemSize1];
        }

        public int rows() => m_Rows;
        public int cols() => m_Cols;
        public int width() => m_Cols;
        public int height() => m_Rows;
        public int type() => m_Type;
        internal int Depth => m_Type & 7;
        internal int Channels => (m_Type >> 3) + 1;
        internal int ElemSize1 => Depth switch { CvType.CV_8U or CvType.CV_8S => 1, CvType.CV_16U or CvType.CV_16S => 2, CvType.CV_32S or CvType.CV_32F => 4, _ => 8 };
        internal int Step => m_Cols * Channels * ElemSize1;

        // Writes the values one after another from element (row, col), channel 0; returns the count written.
        public int put(int row, int col, params double[] data)
        {
            // OpenCV for Unity's put throws when the number of values is not a multiple of the
            // channel count; this stub takes any number of values and writes them in order from
            // the given element.
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (row < 0 || row >= m_Rows || col < 0 || col >= m_Cols) throw new ArgumentOutOfRangeException("row/col");
            int first = (row * m_Cols + col) * Channels;
            int count = Math.Min(data.Length, m_Rows * m_Cols * Channels - first);
            for (int i = 0; i < count; i++) SetValue(first + i, data[i]);
            return count;
        }

        internal double GetValue(int index)
        {
            int o = index * ElemSize1;
            switch (Depth)
            {
                case CvType.CV_8U: return Data[o];
                case CvType.CV_8S: return (sbyte)Data[o];
                case CvType.CV_16U: return BitConverter.ToUInt16(Data, o);
                case CvType.CV_16S: return BitConverter.ToInt16(Data, o);
                case CvType.CV_32S: return BitConverter.ToInt32(Data, o);
                case CvType.CV_32F: return BitConverter.ToSingle(Data, o);
                default: return BitConverter.ToDouble(Data, o);
            }
        }

        internal void SetValue(int index, double v)
        {
            int o = index * ElemSize1;
            byte[] bytes;
            switch (Depth)
            {
                case CvType.CV_8U: Data[o] = (byte)Saturate(v, 0, 255); return;
                case CvType.CV_8S: Data[o] = unchecked((byte)(sbyte)Saturate(v, -128, 127)); return;
                case CvType.CV_16U: bytes = BitConverter.GetBytes((ushort)Saturate(v, 0, ushort.MaxValue)); break;
                case CvType.CV_16S: bytes = BitConverter.GetBytes((short)Saturate(v, short.MinValue, short.MaxValue)); break;
                case CvType.CV_32S: bytes = BitConverter.GetBytes((int)Saturate(v, int.MinValue, int.MaxValue)); break;
                case CvType.CV_32F: bytes = BitConverter.GetBytes((float)v); break;
                default: bytes = BitConverter.GetBytes(v); break;
            }
            Buffer.BlockCopy(bytes, 0, Data, o, bytes.Length);
        }

        private static double Saturate(double v, double min, double max) => Math.Min(max, Math.Max(min, Math.Round(v, MidpointRounding.ToEven)));

        // OpenCV's default text form: "[a, b, c;\n d, e, f]".
        public string dump()
        {
            var sb = new StringBuilder("[");
            int perRow = m_Cols * Channels;
            for (int r = 0; r < m_Rows; r++)
            {
                if (r > 0) sb.Append(";\n ");
                for (int i = 0; i < perRow; i++)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append(GetValue(r * perRow + i).ToString(Depth >= CvType.CV_32F ? "G" : "0", CultureInfo.InvariantCulture));
                }
            }
            return sb.Append(']').ToString();
        }
    }

    public class MatOfDouble : Mat
    {
        public MatOfDouble(params double[] a) : base(a?.Length ?? 0, 1, CvType.CV_64FC1)
        {
            if (a != null && a.Length > 0) put(0, 0, a);
        }
    }

    public static class Core
    {
        // flipCode 0: around the x-axis; > 0: around the y-axis; < 0: both.
        public static void flip(Mat src, Mat dst, int flipCode)
        {
            int rows = src.rows(), cols = src.cols(), step = src.Step, elem = src.Channels * src.ElemSize1;
            byte[] from = src.Data;
            if (ReferenceEquals(src, dst)) from = (byte[])from.Clone();
            dst.Create(rows, cols, src.type());
            for (int r = 0; r < rows; r++)
            {
                int sr = flipCode == 0 || flipCode < 0 ? rows - 1 - r : r;
                if (flipCode == 0) { Buffer.BlockCopy(from, sr * step, dst.Data, r * step, step); continue; }
                for (int c = 0; c < cols; c++)
                    Buffer.BlockCopy(from, sr * step + (cols - 1 - c) * elem, dst.Data, r * step + c * elem, elem);
            }
        }
    }
}

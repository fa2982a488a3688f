// Stand-in for csmatio's csmatio.types MAT-file arrays (MLArray, MLSingle, MLUInt8): an M x N matrix of real
// values stored column-major, as MATLAB stores it.
using System;

namespace csmatio.types
{
    public abstract class MLArray
    {
        protected MLArray(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class MLNumericArray<T> : MLArray
    {
        private readonly T[] m_Real;

        protected MLNumericArray(string name, T[] vals, int m) : base(name)
        {
            if (vals == null) throw new ArgumentNullException(nameof(vals));
            if (m <= 0 || vals.Length % m != 0) throw new ArgumentException("Number of elements must be a multiple of m");
            M = m;
            N = vals.Length / m;
            m_Real = (T[])vals.Clone();
        }

        public int M { get; }
        public int N { get; }

        /// <summary>
        /// Only real values are held here; csmatio's numeric arrays also keep an imaginary part for
        /// complex data.
        /// </summary>
        public T GetReal(int m, int n)
        {
            if (m < 0 || m >= M || n < 0 || n >= N) throw new IndexOutOfRangeException();
            return m_Real[m + n * M];
        }
    }

    public class MLSingle : MLNumericArray<float>
    {
        public MLSingle(string name, float[] vals, int m) : base(name, vals, m) { }
    }

    public class MLUInt8 : MLNumericArray<byte>
    {
        public MLUInt8(string name, byte[] vals, int m) : base(name, vals, m) { }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace ILNumerics {
    /// <summary>
    /// An n-dimensional array of elements of type T, stored in column-major order.
    /// </summary>
    public class ILArray<T> {
        private T[] m_data;
        private int[] m_size;

        internal ILArray(T[] data, params int[] size) {
            if (size.Aggregate(1, (a, b) => a * b) != data.Length)
                throw new ArgumentException("the size does not match the number of elements");
            m_data = data;
            m_size = size;
        }

        /// <summary>The size of each dimension.</summary>
        public IReadOnlyList<int> S { get { return m_size; } }

        /// <summary>The number of elements.</summary>
        public int Length { get { return m_data.Length; } }

        /// <summary>The element at the given subscripts (row, column, ...).</summary>
        public T GetValue(params int[] subscripts) {
            return m_data[LinearIndex(subscripts)];
        }

        /// <summary>The element at the given position in column-major order.</summary>
        public T this[int index] {
            get { return m_data[index]; }
            set { m_data[index] = value; }
        }

        /// <summary>
        /// The part selected by a range such as ":;:;2": one entry per dimension, separated by
        /// ';', each ":" for the whole dimension or a single index.
        /// </summary>
        public ILArray<T> this[string range] {
            get {
                int[] size;
                int[] indices = Select(range, out size);
                return new ILArray<T>(indices.Select(i => m_data[i]).ToArray(), size);
            }
            set {
                int[] size;
                int[] indices = Select(range, out size);
                if (value.Length != indices.Length)
                    throw new ArgumentException("the value does not fit the range " + range);
                for (int i = 0; i < indices.Length; i++)
                    m_data[indices[i]] = value.m_data[i];
            }
        }

        /// <summary>Replaces the size and elements of this array by those of another.</summary>
        internal void Assign(ILArray<T> other) {
            m_data = other.m_data;
            m_size = other.m_size;
        }

        public static implicit operator ILArray<T>(T scalar) {
            return new ILArray<T>(new[] { scalar }, 1, 1);
        }

        /// <summary>
        /// Takes the elements of a [m,n] array in memory order, which makes an n by m column-major
        /// array: element (j, i) is array[i, j].
        /// </summary>
        public static implicit operator ILArray<T>(T[,] array) {
            return new ILArray<T>(array.Cast<T>().ToArray(), array.GetLength(1), array.GetLength(0));
        }

        private int LinearIndex(int[] subscripts) {
            int index = 0, stride = 1;
            for (int d = 0; d < subscripts.Length; d++) {
                int dim = d < m_size.Length ? m_size[d] : 1;
                if (subscripts[d] < 0 || subscripts[d] >= dim)
                    throw new IndexOutOfRangeException();
                index += subscripts[d] * stride;
                stride *= dim;
            }
            return index;
        }

        private int[] Select(string range, out int[] size) {
            string[] parts = range.Split(';');
            int dims = Math.Max(parts.Length, m_size.Length);
            var chosen = new int[dims][];
            for (int d = 0; d < dims; d++) {
                int dim = d < m_size.Length ? m_size[d] : 1;
                string part = d < parts.Length ? parts[d].Trim() : "0";
                chosen[d] = part == ":" ? Enumerable.Range(0, dim).ToArray() : new[] { int.Parse(part) };
            }
            size = chosen.Select(c => c.Length).ToArray();
            var result = new List<int>();
            var sub = new int[dims];
            var pos = new int[dims];
            int count = size.Aggregate(1, (a, b) => a * b);
            for (int n = 0; n < count; n++) {
                for (int d = 0; d < dims; d++) sub[d] = chosen[d][pos[d]];
                result.Add(LinearIndex(sub));
                for (int d = 0; d < dims && ++pos[d] == size[d]; d++) pos[d] = 0;
            }
            return result.ToArray();
        }
    }
}

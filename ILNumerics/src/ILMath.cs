using System;
using System.Linq;

namespace ILNumerics {
    /// <summary>
    /// Functions creating and converting arrays.
    /// </summary>
    public static class ILMath {
        private static readonly Random s_random = new Random();

        /// <summary>The row vector start, start + step, ... up to end.</summary>
        public static ILArray<T> vec<T>(double start, double step, double end) {
            int count = (int)Math.Floor((end - start) / step) + 1;
            return new ILArray<T>(Enumerable.Range(0, Math.Max(count, 0))
                .Select(i => (T)Convert.ChangeType(start + i * step, typeof(T))).ToArray(), 1, Math.Max(count, 0));
        }

        /// <summary>
        /// Grids of Y.Length rows and X.Length columns: returns the grid whose rows repeat X and
        /// writes into outY the grid whose columns repeat Y.
        /// </summary>
        public static ILArray<T> meshgrid<T>(ILArray<T> X, ILArray<T> Y, ILArray<T> outY) {
            int rows = Y.Length, cols = X.Length;
            var gx = new T[rows * cols];
            var gy = new T[rows * cols];
            for (int c = 0; c < cols; c++)
                for (int r = 0; r < rows; r++) {
                    gx[r + c * rows] = X[c];
                    gy[r + c * rows] = Y[r];
                }
            outY.Assign(new ILArray<T>(gy, rows, cols));
            return new ILArray<T>(gx, rows, cols);
        }

        public static ILArray<T> zeros<T>(params int[] size) {
            return new ILArray<T>(new T[size.Aggregate(1, (a, b) => a * b)], size);
        }

        /// <summary>Uniformly distributed random numbers in [0, 1).</summary>
        public static ILArray<double> rand(params int[] size) {
            var data = new double[size.Aggregate(1, (a, b) => a * b)];
            lock (s_random)
                for (int i = 0; i < data.Length; i++) data[i] = s_random.NextDouble();
            return new ILArray<double>(data, size);
        }

        public static ILArray<float> tosingle(ILArray<double> A) {
            var data = new float[A.Length];
            for (int i = 0; i < data.Length; i++) data[i] = (float)A[i];
            return new ILArray<float>(data, A.S.ToArray());
        }
    }
}

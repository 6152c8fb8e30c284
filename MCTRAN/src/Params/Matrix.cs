/*
 * Dense real linear algebra for the geometry code, such as the 4×4 homogeneous matrix that
 * Transform.TRFM builds. A Matrix copies its array when built, and each product, transpose or
 * inverse returns a new Matrix without touching its operands. Elements are read through a 1-based
 * indexer that returns a Complex holding the value in Re. CC200_Math works on plain 3-element
 * arrays instead.
 */
using System;

namespace Params
{
    /// <summary>
    /// An element of a Matrix. Only real matrices are built, so Im stays 0.
    /// </summary>
    public struct Complex
    {
        public double Re;
        public double Im;
    }

    /// <summary>
    /// A dense real matrix with 1-based indices, as the geometry code writes its formulas.
    /// </summary>
    public class Matrix
    {
        private readonly double[,] data;

        public Matrix(double[,] values)
        {
            // The clone means later writes to the caller's array do not reach this matrix.
            data = (double[,])values.Clone();
        }

        public int Rows { get { return data.GetLength(0); } }
        public int Columns { get { return data.GetLength(1); } }

        public Complex this[int i, int j]
        {
            // this[1,1] reads data[0,0]; an index of 0, or one past the size, throws
            // IndexOutOfRangeException.
            get { return new Complex { Re = data[i - 1, j - 1] }; }
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            // An m×n times n×p product gives m×p, so a 4×4 times a 4×1 column gives a 4×1 column.
            if (a.Columns != b.Rows)
                throw new ArgumentException("matrix sizes do not match");
            // A new double array starts at zero, which lets the k loop add up each sum directly.
            var r = new double[a.Rows, b.Columns];
            for (int i = 0; i < a.Rows; i++)
                for (int j = 0; j < b.Columns; j++)
                    for (int k = 0; k < a.Columns; k++)
                        r[i, j] += a.data[i, k] * b.data[k, j];
            return new Matrix(r);
        }

        public Matrix Transpose()
        {
            var r = new double[Columns, Rows];
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    r[j, i] = data[i, j];
            return new Matrix(r);
        }

        /// <summary>The inverse, by Gauss-Jordan elimination with partial pivoting.</summary>
        public Matrix Inverse()
        {
            int n = Rows;
            if (n != Columns)
                throw new InvalidOperationException("only a square matrix has an inverse");
            // Row operations run on a copy, and inv starts as the identity and takes every
            // operation done to a, so once a becomes the identity, inv holds the inverse.
            var a = (double[,])data.Clone();
            var inv = new double[n, n];
            for (int i = 0; i < n; i++) inv[i, i] = 1;
            for (int c = 0; c < n; c++)
            {
                // For example, for [[0,1],[2,0]], column 0 picks row 1 (|2| > |0|). The swap and
                // division give a = [[1,0],[0,1]] and inv = [[0,0.5],[1,0]].
                int p = c;
                for (int r = c + 1; r < n; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                // If even the largest entry left in column c is zero, no row can give a pivot.
                if (a[p, c] == 0)
                    throw new InvalidOperationException("the matrix is singular");
                for (int k = 0; k < n; k++)
                {
                    double t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t;
                    t = inv[c, k]; inv[c, k] = inv[p, k]; inv[p, k] = t;
                }
                double d = a[c, c];
                // Dividing the pivot row makes a[c,c] exactly the 1 that elimination needs.
                for (int k = 0; k < n; k++) { a[c, k] /= d; inv[c, k] /= d; }
                for (int r = 0; r < n; r++)
                {
                    // Rows above the pivot are cleared as well as those below, so no back
                    // substitution follows.
                    if (r == c || a[r, c] == 0) continue;
                    double f = a[r, c];
                    for (int k = 0; k < n; k++) { a[r, k] -= f * a[c, k]; inv[r, k] -= f * inv[c, k]; }
                }
            }
            return new Matrix(inv);
        }
    }

    /// <summary>
    /// Vector helpers of the geometry code.
    /// </summary>
    public static class CC200_Math
    {
        /// <summary>The cross product a × b of two 3-vectors.</summary>
        public static double[] ExMultipluy(double[] a, double[] b)
        {
            // (1,0,0) × (0,1,0) gives (0,0,1).
            return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }

        /// <summary>Scales v to unit length, in place.</summary>
        public static void Normal(double[] v)
        {
            // (3,4,0) has length 5 and becomes (0.6,0.8,0).
            double l = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            for (int i = 0; i < v.Length; i++) v[i] /= l;
        }
    }
}

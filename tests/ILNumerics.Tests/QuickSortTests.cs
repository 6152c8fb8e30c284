/*
 * Tests the ILQuickSort routines by sorting seeded random arrays in place and comparing the result
 * with a LINQ ordering of the same keys. Each routine takes the array, an inclusive low and high
 * index and a stride; the IDX forms also permute an index array alongside the values. The ST type
 * checks use 500 elements and the MT ones 200000 per element type, and separate cases pin down
 * strides, NaN placement, index tracking and the real-part ordering of complex values.
 */
using System;
using System.Linq;
using ILNumerics;
using ILNumerics.Misc;
using Xunit;

namespace ILNumerics.Tests {
    public class QuickSortTests {
        // Large enough that the MT sorts hand parts to pool threads.
        const int Large = 200000;

        /// <summary>
        /// Draws n whole numbers in [-30000, 30000) as doubles; the fixed seed makes each test
        /// repeatable, and the range fits short and, shifted by 30000, ushort, uint and ulong. With
        /// n = 200000 over 60000 values, duplicates are certain.
        /// </summary>
        static double[] Random(int n, int seed) {
            var rnd = new Random(seed);
            return Enumerable.Range(0, n).Select(_ => (double)rnd.Next(-30000, 30000)).ToArray();
        }

        /// <summary>
        /// The identity permutation 0..n-1, used both as the starting index and as the expected set
        /// of indices.
        /// </summary>
        static int[] Index(int n) { return Enumerable.Range(0, n).ToArray(); }

        // vec is ordered (by key) and holds the same keys as orig; with idx, vec[k] is orig[idx[k]].
        static void AssertSorted<T>(T[] orig, T[] vec, int[] idx, bool desc, Func<T, double> key) {
            // Only keys are compared, so the order among equal keys is not checked.
            var expected = orig.Select(key).OrderBy(x => x).ToArray();
            if (desc) Array.Reverse(expected);
            Assert.Equal(expected, vec.Select(key).ToArray());
            if (idx != null) {
                // Sorting idx must give 0..n-1, so each original position appears exactly once; a
                // duplicated or lost index fails here even if the values are right.
                Assert.Equal(Index(orig.Length), idx.OrderBy(i => i).ToArray());
                for (int k = 0; k < vec.Length; k++) Assert.Equal(key(orig[idx[k]]), key(vec[k]));
            }
        }

        static void Check<T>(double[] data, Func<double, T> make, Func<T, double> key, bool desc, Action<T[]> sort) {
            // The clone is sorted so that orig keeps the input order for the expected keys.
            T[] orig = data.Select(make).ToArray(), vec = (T[])orig.Clone();
            sort(vec);
            AssertSorted(orig, vec, null, desc, key);
        }

        static void CheckIdx<T>(double[] data, Func<double, T> make, Func<T, double> key, bool desc, Action<T[], int[]> sort) {
            T[] orig = data.Select(make).ToArray(), vec = (T[])orig.Clone();
            // idx starts as the identity, so after the sort idx[k] names the original position of
            // vec[k].
            int[] idx = Index(vec.Length);
            sort(vec, idx);
            AssertSorted(orig, vec, idx, desc, key);
        }

        /// <summary>
        /// Shared converters for int runs: the double draws are whole numbers, so the cast loses
        /// nothing.
        /// </summary>
        static readonly Func<double, int> I = x => (int)x;
        static readonly Func<int, double> KI = x => x;

        [Fact]
        public void AscST_sorts_ascending() {
            // hi is inclusive, hence v.Length - 1, and a stride of 1 sorts every element.
            Check(Random(500, 1), I, KI, false, v => ILQuickSort.QuickSortAscST(v, 0, v.Length - 1, 1));
            Check(Random(500, 2), x => (float)x, x => x, false, v => ILQuickSort.QuickSortAscST(v, 0, v.Length - 1, 1));
        }

        [Fact]
        public void DescST_sorts_descending() {
            Check(Random(500, 3), I, KI, true, v => ILQuickSort.QuickSortDescST(v, 0, v.Length - 1, 1));
            Check(Random(500, 4), x => (float)x, x => x, true, v => ILQuickSort.QuickSortDescST(v, 0, v.Length - 1, 1));
        }

        [Fact]
        public void AscIDXST_sorts_ascending_and_permutes_the_index() {
            CheckIdx(Random(500, 5), I, KI, false, (v, i) => ILQuickSort.QuickSortAscIDXST(v, i, 0, v.Length - 1, 1));
        }

        [Fact]
        public void DescIDXST_sorts_descending_and_permutes_the_index() {
            CheckIdx(Random(500, 6), I, KI, true, (v, i) => ILQuickSort.QuickSortDescIDXST(v, i, 0, v.Length - 1, 1));
        }

        // Each element type queues its parts through its own callbacks, so each is run once on a large array.
        [Fact]
        public void AscMT_sorts_a_large_array_across_pool_threads() {
            var d = Random(Large, 7);
            // All types sort the same draws d, so each run sees the same values and duplicates.
            Check(d, I, KI, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            Check(d, x => (short)x, x => x, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            // Adding 30000 maps the draws into 0..59999, so unsigned types get no negative values
            // and the key order matches that of d.
            Check(d, x => (ushort)(x + 30000), x => x, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            Check(d, x => (uint)(x + 30000), x => x, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            Check(d, x => (long)x, x => x, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            Check(d, x => (ulong)(x + 30000), x => x, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            Check(d, x => (float)x, x => x, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            Check(d, x => x, x => x, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            // Complex values are keyed by their real part; the imaginary part -x follows the real
            // one, so equal keys are equal values.
            Check(d, x => new complex(x, -x), x => x.real, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
            // With the imaginary part fixed at 1, the order depends on the real part alone.
            Check(d, x => new fcomplex((float)x, 1), x => x.real, false, v => ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1));
        }

        [Fact]
        public void DescMT_sorts_a_large_array_across_pool_threads() {
            var d = Random(Large, 8);
            Check(d, I, KI, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => (short)x, x => x, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => (ushort)(x + 30000), x => x, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => (uint)(x + 30000), x => x, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => (long)x, x => x, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => (ulong)(x + 30000), x => x, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => (float)x, x => x, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => x, x => x, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => new complex(x, -x), x => x.real, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
            Check(d, x => new fcomplex((float)x, 1), x => x.real, true, v => ILQuickSort.QuickSortDescMT(v, 0, v.Length - 1, 1));
        }

        [Fact]
        public void AscIDXMT_sorts_a_large_array_and_permutes_the_index() {
            var d = Random(Large, 9);
            CheckIdx(d, I, KI, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (short)x, x => x, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (ushort)(x + 30000), x => x, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (uint)(x + 30000), x => x, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (long)x, x => x, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (ulong)(x + 30000), x => x, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (float)x, x => x, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => x, x => x, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => new complex(x, -x), x => x.real, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => new fcomplex((float)x, 1), x => x.real, false, (v, i) => ILQuickSort.QuickSortAscIDXMT(v, i, 0, v.Length - 1, 1));
        }

        [Fact]
        public void DescIDXMT_sorts_a_large_array_and_permutes_the_index() {
            var d = Random(Large, 10);
            CheckIdx(d, I, KI, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (byte)(x + 30000), x => x, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (short)x, x => x, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (ushort)(x + 30000), x => x, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (uint)(x + 30000), x => x, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (long)x, x => x, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (ulong)(x + 30000), x => x, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => (float)x, x => x, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => x, x => x, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => new complex(x, -x), x => x.real, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
            CheckIdx(d, x => new fcomplex((float)x, 1), x => x.real, true, (v, i) => ILQuickSort.QuickSortDescIDXMT(v, i, 0, v.Length - 1, 1));
        }

        [Fact]
        public void MT_sorts_run_at_once_each_return_sorted() {
            for (int r = 0; r < 10; r++) {
                // Two arrays of different sizes are sorted at the same time on two threads, and
                // each must come out as if sorted alone; ten rounds with new seeds give the
                // concurrent runs more chances to overlap.
                var data = new[] { Random(Large, 20 + r), Random(Large / 4, 40 + r) };
                var done = new float[2][];
                System.Threading.Tasks.Parallel.For(0, 2, k => {
                    var v = data[k].Select(x => (float)x).ToArray();
                    ILQuickSort.QuickSortAscMT(v, 0, v.Length - 1, 1);
                    done[k] = (float[])v.Clone();
                });
                // The expected values are ordered as doubles and then cast, which matches the
                // float order since these whole numbers convert to float exactly.
                for (int k = 0; k < 2; k++) Assert.Equal(data[k].OrderBy(x => x).Select(x => (float)x).ToArray(), done[k]);
            }
        }

        [Fact]
        public void Stride_sorts_only_its_own_elements() {
            // Positions 0, 2, …, 12 hold 9 down to 3 and are sorted to 3 up to 9; the negative
            // numbers at odd positions lie between them and must not move.
            int[] st = { 9, -1, 8, -2, 7, -3, 6, -4, 5, -5, 4, -6, 3 };
            ILQuickSort.QuickSortAscST(st, 0, 12, 2);
            Assert.Equal(new[] { 3, -1, 4, -2, 5, -3, 6, -4, 7, -5, 8, -6, 9 }, st);
            var d = Random(3 * 30000, 11);
            var mt = (double[])d.Clone();
            // lo = 1, hi = 89998 and stride 3 pick the 30000 elements at positions 1, 4, …, 89998;
            // the other two thirds must stay as drawn, and the picked ones must read in descending
            // order.
            ILQuickSort.QuickSortDescMT(mt, 1, mt.Length - 2, 3);
            for (int k = 0; k < d.Length; k++)
                if (k % 3 != 1) Assert.Equal(d[k], mt[k]);
            var own = Enumerable.Range(0, d.Length / 3).Select(k => mt[3 * k + 1]).ToArray();
            Assert.Equal(own.OrderByDescending(x => x).ToArray(), own);
        }

        [Fact]
        public void NaNs_end_at_the_hi_end_in_both_directions() {
            // In both directions NaN goes after every number: {NaN, 1, 3} ascending gives {1, 3,
            // NaN}, and {1, NaN, 3, 2} descending gives {3, 2, 1, NaN} rather than putting NaN
            // first.
            var f = new[] { float.NaN, 1f, 3f };
            ILQuickSort.QuickSortAscST(f, 0, 2, 1);
            Assert.Equal(new[] { 1f, 3f, float.NaN }, f);
            f = new[] { 1f, float.NaN, 3f, 2f };
            ILQuickSort.QuickSortDescST(f, 0, 3, 1);
            Assert.Equal(new[] { 3f, 2f, 1f, float.NaN }, f);
            var d = new[] { 1.0, double.NaN, 2.0, 3.0 };
            ILQuickSort.QuickSortAscMT(d, 0, 3, 1);
            Assert.Equal(new[] { 1.0, 2.0, 3.0, double.NaN }, d);
            // Two NaNs both end at the hi end, after 3, 2, 1.
            d = new[] { double.NaN, 3.0, 1.0, double.NaN, 2.0 };
            ILQuickSort.QuickSortDescMT(d, 0, 4, 1);
            Assert.Equal(new[] { 3.0, 2.0, 1.0, double.NaN, double.NaN }, d);
            var c = new[] { new complex(2, 0), complex.NaN, new complex(1, 0), new complex(3, 0) };
            ILQuickSort.QuickSortAscST(c, 0, 3, 1);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, c.Take(3).Select(x => x.real).ToArray());
            // The complex NaN is checked with IsNaN at the last place, after the three real parts
            // in order.
            Assert.True(complex.IsNaN(c[3]));
        }

        [Fact]
        public void Index_follows_values_when_NaNs_are_moved() {
            var v = new[] { 2f, float.NaN, 3f, 1f };
            var idx = Index(4);
            ILQuickSort.QuickSortAscIDXST(v, idx, 0, 3, 1);
            Assert.Equal(new[] { 1f, 2f, 3f, float.NaN }, v);
            // Each value carries its index: 1 came from position 3, 2 from 0, 3 from 2 and NaN
            // from 1, giving {3, 0, 2, 1}.
            Assert.Equal(new[] { 3, 0, 2, 1 }, idx);
            var c = new[] { new fcomplex(1, 0), fcomplex.NaN, new fcomplex(3, 0), new fcomplex(2, 0) };
            idx = Index(4);
            ILQuickSort.QuickSortDescIDXMT(c, idx, 0, 3, 1);
            // Descending by real part, 3 from position 2 and 2 from position 3 lead, then 1 from
            // 0, and NaN from 1 goes last: {2, 3, 0, 1}.
            Assert.Equal(new[] { 2, 3, 0, 1 }, idx);
        }

        [Fact]
        public void Complex_values_order_by_real_part() {
            // Imaginary parts play no part in the order: (0, 100) sorts between -1 and 2 despite
            // its large modulus, and the descending fcomplex run gives real parts 2, 0, -1.
            var c = new[] { new complex(2, -9), new complex(-1, 5), new complex(0, 100) };
            ILQuickSort.QuickSortAscST(c, 0, 2, 1);
            Assert.Equal(new[] { -1.0, 0.0, 2.0 }, c.Select(x => x.real).ToArray());
            var f = new[] { new fcomplex(2, -9), new fcomplex(-1, 5), new fcomplex(0, 100) };
            ILQuickSort.QuickSortDescST(f, 0, 2, 1);
            Assert.Equal(new[] { 2f, 0f, -1f }, f.Select(x => x.real).ToArray());
        }
    }
}

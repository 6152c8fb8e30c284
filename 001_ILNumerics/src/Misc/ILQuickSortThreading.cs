using System;
using System.Threading;

namespace ILNumerics.Misc {
    /// <summary>
    /// A part {lo, hi} of the range being sorted, queued to a pool thread.
    /// </summary>
    internal struct ILQuickSortQueueItemData {
        public int lo;
        public int hi;
    }

    public unsafe partial class ILQuickSort {
        // One stack per thread: a part queued to a pool thread keeps its pending ranges to itself.
        [ThreadStatic] static int[] s_quickSortStackMT;
        [ThreadStatic] static int s_quickSortStackPos;
        // Parts queued and not yet finished, the calling thread included.
        static int s_threadCount;

        /// <summary>
        /// Sorts the queued part with <paramref name="sort"/>, then counts the part as finished.
        /// </summary>
        static void run(object data, Action<int, int> sort) {
            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)data;
            sort(part.lo, part.hi);
            Interlocked.Decrement(ref s_threadCount);
        }

        static WaitCallback worker(Action<int, int> sort) {
            return data => run(data, sort);
        }

        class ww {
            public short* vec; public int inc;
            public void bnm(object data) { run(data, (l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc)); }
            public void bnn(object data) { bnm(data); }
        }
        class wx {
            public short* vec; public int inc;
            public void bno(object data) { run(data, (l, h) => QuickSortDesc_ITMT_noNaN(vec, l, h, inc)); }
            public void bnp(object data) { bno(data); }
        }
        class wy {
            public short* vec; public int* vecIdx; public int inc;
            public void bnq(object data) { run(data, (l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void bnr(object data) { bnq(data); }
        }
        class wz {
            public short* vec; public int* vecIdx; public int inc;
            public void bns(object data) { run(data, (l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void bnt(object data) { bns(data); }
        }
        class xa {
            public float* vec; public int inc;
            public void bnu(object data) { run(data, (l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc)); }
            public void bnv(object data) { bnu(data); }
        }
        class wk {
            public ushort* vec; public int* vecIdx; public int inc;
            public void bms(object data) { run(data, (l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void bmt(object data) { bms(data); }
        }
        class wl {
            public ushort* vec; public int* vecIdx; public int inc;
            public void bmu(object data) { run(data, (l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void bmv(object data) { bmu(data); }
        }
        class wm {
            public long* vec; public int inc;
            public void bmw(object data) { run(data, (l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc)); }
            public void bmx(object data) { bmw(data); }
        }
        class wn {
            public long* vec; public int inc;
            public void bmy(object data) { run(data, (l, h) => QuickSortDesc_ITMT_noNaN(vec, l, h, inc)); }
            public void bmz(object data) { bmy(data); }
        }
        class wo {
            public long* vec; public int* vecIdx; public int inc;
            public void bna(object data) { run(data, (l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void bnb(object data) { bna(data); }
        }
    }
}

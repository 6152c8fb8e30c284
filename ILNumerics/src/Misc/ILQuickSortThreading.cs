/*
 * Runs parts of a quicksort on thread-pool threads. A queued part arrives as a boxed
 * ILQuickSortQueueItemData. run unboxes it, hands its lo and hi to a sort delegate, and then
 * atomically lowers the shared s_threadCount, so whoever watches that counter can tell when the
 * queued parts are done. The worker classes carry the element pointer, the index pointer where
 * there is one, and the increment, which a pool callback cannot receive because it gets only one
 * object argument. worker builds the same kind of callback from any sort delegate.
 */
using System;
using System.Threading;

namespace ILNumerics.Misc {
    /// <summary>
    /// A part {lo, hi} of the range being sorted, queued to a pool thread.
    /// </summary>
    internal struct ILQuickSortQueueItemData {
        /// <summary>
        /// Bounds handed unchanged to the sort delegate as its lo and hi arguments.
        /// </summary>
        public int lo;
        public int hi;
    }

    public unsafe partial class ILQuickSort {
        // One stack per thread: a part queued to a pool thread keeps its pending ranges to itself.
        [ThreadStatic] static int[] s_quickSortStackMT;
        /// <summary>
        /// Fill level of this thread's s_quickSortStackMT. Being thread-static, it starts at 0 on
        /// each thread and is never seen by another thread.
        /// </summary>
        [ThreadStatic] static int s_quickSortStackPos;
        // Parts queued and not yet finished, the calling thread included.
        static int s_threadCount;

        /// <summary>
        /// Sorts the queued part with <paramref name="sort"/>, then counts the part as finished.
        /// </summary>
        static void run(object data, Action<int, int> sort) {
            // Unboxes a copy of the part. A payload of any other type throws InvalidCastException
            // before sorting, and the counter is then not lowered.
            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)data;
            sort(part.lo, part.hi);
            // Interlocked because several pool threads may finish at the same moment, and a plain
            // decrement could lose a count. This runs only after sort returns, not when sort
            // throws.
            Interlocked.Decrement(ref s_threadCount);
        }

        /// <summary>
        /// Returns a closure over sort, so this one method can serve any element type without a
        /// worker class.
        /// </summary>
        static WaitCallback worker(Action<int, int> sort) {
            return data => run(data, sort);
        }

        /// <summary>
        /// The pointer fields are raw, so the memory they point into must stay pinned and alive
        /// until the queued part has run.
        /// </summary>
        class ShortAscWorker {
            public short* vec; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc)); }
            /// <summary>
            /// Both entry points do the same work; the half of the range that is sorted is set only
            /// by the lo and hi carried in data.
            /// </summary>
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        class ShortDescWorker {
            public short* vec; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortDesc_ITMT_noNaN(vec, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        /// <summary>
        /// The index variants also pass vecIdx to the sort call, together with vec and inc.
        /// </summary>
        class ShortAscIdxWorker {
            public short* vec; public int* vecIdx; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        class ShortDescIdxWorker {
            public short* vec; public int* vecIdx; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        class FloatAscWorker {
            public float* vec; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        class UShortAscIdxWorker {
            public ushort* vec; public int* vecIdx; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        class UShortDescIdxWorker {
            public ushort* vec; public int* vecIdx; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        class LongAscWorker {
            public long* vec; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        class LongDescWorker {
            public long* vec; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortDesc_ITMT_noNaN(vec, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
        class LongAscIdxWorker {
            public long* vec; public int* vecIdx; public int inc;
            public void SortUpperPart(object data) { run(data, (l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc)); }
            public void SortLowerPart(object data) { SortUpperPart(data); }
        }
    }
}

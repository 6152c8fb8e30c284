using System.Threading;

namespace ILNumerics.Misc { 
    /// <summary>
    /// Implements version of the QuickSort algorithm 
    /// used to sort the elements of a dense vector.
    /// </summary>
    public partial class ILQuickSort
    {
        /// <summary>
        /// Calls multithreaded version of the quicksort
        /// function. Assumes there are no NaNs in vec!
        /// </summary>
        /// <param name="vecP">Pintered to vector which containes the unsorted data</param>
        /// <param name="idxP">Pinter to index vector.</param>
        /// <param name="lo">index in vec of first element to include</param>
        /// <param name="hi">index in vec of last element to include</param>
        /// <param name="inc">index itteration increment</param>
        /// 
        public static unsafe void QuickSortDescIDXMT(short[] vecP, int[] idxP,
            int lo, int hi, int inc) {
            // Checked only in debug builds; release builds proceed with whatever is passed, so hi
            // must stay below vecP.Length and idxP.Length or the pointer code reads and writes
            // past the array.
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(idxP != null && idxP.Length > hi);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            
            // Tests the whole array length, not the hi - lo range: a one-element array returns
            // here, while a one-element range in a longer array goes on to the sort, which then
            // finishes in its insertion pass.
            if (vecP.Length < 2)
                return; // nothing to do

            //alloc our chunk first
            int[] chunk = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);

            // Both arrays stay pinned until the wait on s_threadCount ends, so queued pool items
            // only work through these pointers while the pin is held.
            fixed (int* idxP0 = idxP) {
                fixed (short* vecP0 = vecP) {
                    // Counts the calling thread as one running sorter, so the wait below cannot
                    // finish before this thread is done, even when no pool item was ever queued.
                    Interlocked.Increment(ref s_threadCount); // be ready to return
                    QuickSortDescIDX_ITMT_noNaN(vecP0, idxP0, lo, hi, inc);
                    // Balances the increment made before the sort; each queued work item increments the
                    // counter before it is queued, so the counter reaches zero only after the caller and
                    // every counted item have decremented it.
                    Interlocked.Decrement(ref s_threadCount);
                    // Spins until every queued part has finished, so the caller returns only after the
                    // whole range is sorted. Reads of s_threadCount here go through a lambda that captures
                    // nothing and recheck the static field on each spin.
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }

        /// <summary>
        /// Iterative ascending quicksort over the strided elements lo, lo+inc, ..., hi. lo and hi
        /// are element offsets from vec, and hi - lo must be a multiple of inc, since all steps
        /// move by inc. Large parts may be handed to pool threads; the rest go onto the shared
        /// static stack.
        /// </summary>
        static unsafe void QuickSortAsc_ITMT_noNaN(short* vec, int lo, int hi,
            int inc) {
            int i, l, r;
            short m, s, t, u, v;
            short* p, q;
            ILQuickSortQueueItemData w;
            WaitCallback pWC1 = null, pWC2 = null;
            #region ShortAscWorker wrapper
            // The wrapper holds vec and inc so that the pool callbacks created below can reach the
            // same data; the loop reads vec and inc through it as well.
            var sorter = new ShortAscWorker() { vec = vec, inc = inc };
            #endregion
            // Resets this thread's stack. This runs again at the start of every call, including
            // calls on pool threads, each of which has its own stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Parts with fewer than s_minimumQuicksortLength strided elements go to insertion
                // sort; e.g. with inc 3 and a minimum of 10, a part with hi - lo below 30 is
                // short.
                if (hi - lo < Settings.s_minimumQuicksortLength * sorter.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + sorter.inc; i <= hi; i += sorter.inc) {
                        // Insertion pass: v is the element to place; larger elements in front of
                        // it are shifted one stride up until the slot for v is found.
                        v = sorter.vec[i];
                        // When the inner loop runs past lo, l ends at lo - inc, so the write after
                        // the loop lands at lo, the first slot of the part.
                        for (l = i - sorter.inc; l >= lo; l -= sorter.inc) {
                            u = sorter.vec[l];
                            // Strict comparison: equal elements are not shifted, so v stops right
                            // after its equal neighbours.
                            if (u > v) { // test: NaN !
                                *(sorter.vec + l + sorter.inc) = u;
                            } else
                                break;
                        }
                        *(sorter.vec + l + sorter.inc) = v;
                    }
                    // stack empty
                    if (s_quickSortStackPos < 0)
                        return;
                    // The stack holds pairs pushed as hi first, then lo, so they pop as lo first,
                    // then hi.
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // more than minimum elements:
                    // Quicksort again
                    i = lo + (int)((hi - lo) / sorter.inc / 2) * sorter.inc;
                    // Median of three on lo, mid and hi. After the arrangement vec[lo] <= pivot <=
                    // vec[hi], and the pivot sits at lo + inc. The two end values then act as
                    // sentinels that stop both scan loops without bounds checks.
                    s = sorter.vec[lo];
                    // i is the middle element rounded down to a multiple of inc; e.g. lo 0, hi 20,
                    // inc 2 gives i = 0 + (20/2/2)*2 = 10.
                    t = sorter.vec[i];
                    // s, t and u keep the three original values, so the slots may be overwritten
                    // in any order below.
                    u = sorter.vec[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    sorter.vec[i] = *(sorter.vec + lo + sorter.inc);
                    // The old value at lo + inc first moves into the mid slot, freeing lo + inc
                    // for the median; if i equals lo + inc, that value is the same t.
                    if (s > t) { // test: NaN !
                        // s is the largest of the three here, so it goes to hi.
                        if (s > u) { // test: NaN !
                            // Decides which of u and t is the median placed at lo + inc.
                            if (u > t) { // test: NaN !
                                // s > u > t
                                sorter.vec[hi] = s;
                                // The smallest value goes to lo as the sentinel for the downward
                                // scan.
                                sorter.vec[lo] = t;
                                *(sorter.vec + lo + sorter.inc) = u;
                            } else {
                                // s > t > u
                                sorter.vec[hi] = s;
                                // u is smallest here and becomes the lo sentinel; t is the median.
                                sorter.vec[lo] = u;
                                *(sorter.vec + lo + sorter.inc) = t;
                            }
                        } else {
                            // u > s > t
                            sorter.vec[lo] = t;
                            *(sorter.vec + lo + sorter.inc) = s;
                        }
                    } else if (t > u) { // test: NaN !
                        // t is the largest here; whichever of u and s is larger becomes the
                        // median.
                        sorter.vec[hi] = t;
                        // If u is greater than s, s stays at lo unchanged and u is the median.
                        if (u > s) { // test: NaN !
                            *(sorter.vec + lo + sorter.inc) = u;
                        } else {
                            // u <= s
                            *(sorter.vec + lo + sorter.inc) = s;
                            // u is not greater than s, so s is the median and u is the lo
                            // sentinel.
                            sorter.vec[lo] = u;
                        }
                    } else { // u >= t
                        *(sorter.vec + lo + sorter.inc) = t;
                    } // v_o is ready

                    // The scans start at lo + inc and hi and each moves before its first
                    // comparison, so lo + inc (the pivot) and hi are not compared at the start.
                    p = sorter.vec + lo + sorter.inc; 
                    // vec[hi] is at least the pivot, so the upward scan stops there at the latest.
                    q = sorter.vec + hi; 
                    // The pivot value is kept in m because its slot is overwritten when the
                    // partition ends.
                    m = *p; // pivot
                    // Partition loop: elements below m gather below p and elements above m above
                    // q; elements equal to m stop both scans and get swapped, which keeps the
                    // split balanced on runs of equal values.
                    while (true) {
                        // Stops at the first element not below m; vec[hi] >= m bounds this scan.
                        do
                            p += sorter.inc;
                        while (*p < m); // test: NaN!
                        // Stops at the first element not above m; the pivot at lo + inc bounds
                        // this scan.
                        do
                            q -= sorter.inc;
                        while (*q > m); // test: NaN!
                        // Compares addresses as numbers; once the scans cross, q marks the last
                        // element of the lower part.
                        if ((long)q < (long)p)
                            break;
                        // Swaps the out-of-place pair so both scans can go on.
                        s = *p;
                        *p = *q;
                        *q = s;
                    }
                    *(sorter.vec + lo + sorter.inc) = *q;
                    *q = m;

                    // push the smaller part to stack
                    l = (int)(p - sorter.vec);
                    // After placing the pivot at q, the lower part is lo .. r - inc and the upper
                    // part is l .. hi, both as element offsets.
                    r = (int)(q - sorter.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + sorter.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counts the queued part before it is queued, so the caller's wait
                                // sees it even before a pool thread starts it. The s_threadCount <
                                // 100 test reads the counter without a lock, so the actual number
                                // may pass 100 when several threads test at once.
                                Interlocked.Increment(ref s_threadCount);
                            // w is a struct and is copied when it is boxed for the call, so
                            // reusing it for later items does not change items already queued.
                            w.lo = l; w.hi = hi;
                            // The delegate is built once per call and reused for every item queued
                            // from this call.
                            if (pWC1 == null) pWC1 = new WaitCallback(sorter.SortUpperPart);
                            // Queues the upper part l .. hi, the smaller one. This branch tests
                            // the size of the larger lower part, (r - lo) / inc, against
                            // s_minParallelElement2Count.
                            ThreadPool.QueueUserWorkItem(pWC1, w);
                        } else { // push it, big hammer style (stack may fail, sorry)
                            // The stack array is created on first use in each thread.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Pushes hi first so the pair pops as lo, then hi. The array has 100
                            // slots, so 50 pending parts at most; one more throws
                            // IndexOutOfRangeException.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            // Only the smaller part is pushed while the loop goes on with the
                            // larger one.
                            s_quickSortStackMT[++s_quickSortStackPos] = l;
                        }
                        // iterate with the lower part now
                        hi = r - sorter.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+sorter.inc)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Same as in the other branch: the count goes up before the item
                                // is queued.
                                Interlocked.Increment(ref s_threadCount);
                            // Hands the lower part lo .. r - inc to a pool thread; the loop keeps
                            // the upper part.
                            w.lo = lo; w.hi = r - sorter.inc;
                            // Second cached delegate, used for items from this branch.
                            if (pWC2 == null) pWC2 = new WaitCallback(sorter.SortLowerPart);
                            // The part size test here uses the upper part, (hi - l + inc) / inc
                            // elements; e.g. l 40, hi 58, inc 2 gives 10 elements.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Same lazy creation of the shared stack.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Pushes hi first, then lo, matching the order of the pops.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - sorter.inc;
                            // The lower part is pushed while the loop goes on with the upper one.
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // iterate with the upper part now
                        lo = l;
                    }
                }
            }
        }

        /// <summary>
        /// Descending twin of the short ascending sort: every comparison is reversed, so the
        /// largest median-of-three value goes to lo and the smallest to hi as sentinels. Stride
        /// rules and shared stack are the same.
        /// </summary>
        static unsafe void QuickSortDesc_ITMT_noNaN(short* vec, int lo, int hi,
            int inc) {
            int i, l, r;
            short m, s, t, u, v;
            short* p, q;
            ILQuickSortQueueItemData w;
            WaitCallback pWC1 = null, pWC2 = null;
            #region ShortDescWorker wrapper
            // The wrapper holds vec and inc for the pool callbacks.
            var sorter = new ShortDescWorker() { vec = vec, inc = inc };
            #endregion
            // Resets this thread's static stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Short parts are finished by insertion sort; the threshold scales with inc.
                if (hi - lo < Settings.s_minimumQuicksortLength * sorter.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + sorter.inc; i <= hi; i += sorter.inc) {
                        // Insertion pass: smaller elements in front of v shift up one stride.
                        v = sorter.vec[i];
                        // If the loop runs past lo, l ends at lo - inc and v is written to lo.
                        for (l = i - sorter.inc; l >= lo; l -= sorter.inc) {
                            // Strict less than: equal neighbours are not moved.
                            u = sorter.vec[l];
                            // Strict test keeps equal elements in place.
                            if (u < v) { // test: NaN !
                                *(sorter.vec + l + sorter.inc) = u;
                            } else
                                break;
                        }
                        *(sorter.vec + l + sorter.inc) = v;
                    }
                    // stack empty
                    if (s_quickSortStackPos < 0)
                        return;
                    // Pairs pop as lo first, then hi.
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    // hi of the part taken from the shared stack.
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // more than minimum elements:
                    // Quicksort again
                    i = lo + (int)((hi - lo) / sorter.inc / 2) * sorter.inc;
                    // Median of three in reverse order: vec[lo] >= pivot >= vec[hi] afterwards,
                    // pivot at lo + inc.
                    s = sorter.vec[lo];
                    // Middle element, rounded down to a multiple of inc.
                    t = sorter.vec[i];
                    // Originals are saved before the slots are rewritten.
                    u = sorter.vec[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    sorter.vec[i] = *(sorter.vec + lo + sorter.inc);
                    // The old value at lo + inc moves into the mid slot first.
                    if (s < t) { // test: NaN !
                        // s is the smallest here and goes to hi.
                        if (s < u) { // test: NaN !
                            // Picks the median out of u and t.
                            if (u < t) { // test: NaN !
                                // s < u < t
                                sorter.vec[hi] = s;
                                // The largest value goes to lo as the sentinel of the downward
                                // scan.
                                sorter.vec[lo] = t;
                                *(sorter.vec + lo + sorter.inc) = u;
                            } else {
                                // s < t < u
                                sorter.vec[hi] = s;
                                // u is the largest and goes to lo.
                                sorter.vec[lo] = u;
                                *(sorter.vec + lo + sorter.inc) = t;
                            }
                        } else {
                            // u < s < t
                            sorter.vec[lo] = t;
                            *(sorter.vec + lo + sorter.inc) = s;
                        }
                    } else if (t < u) { // test: NaN !
                        // t is the smallest here and becomes the hi sentinel.
                        sorter.vec[hi] = t;
                        // If u is below s, s stays at lo and u is the median.
                        if (u < s) { // test: NaN !
                            *(sorter.vec + lo + sorter.inc) = u;
                        } else {
                            // u >= s
                            *(sorter.vec + lo + sorter.inc) = s;
                            // u is not below s, so u becomes the lo sentinel and s the median.
                            sorter.vec[lo] = u;
                        }
                    } else { // u <= t
                        *(sorter.vec + lo + sorter.inc) = t;
                    } // v_o is ready

                    // Both scans move before their first comparison.
                    p = sorter.vec + lo + sorter.inc;
                    // vec[hi] is at most the pivot, so the upward scan stops there.
                    q = sorter.vec + hi;
                    // Pivot is kept in m; its slot is overwritten at the end.
                    m = *p; // pivot
                    // Partition: larger elements below p, smaller above q; equal values stop both
                    // scans.
                    while (true) {
                        // vec[hi] bounds this scan.
                        do
                            p += sorter.inc;
                        while (*p > m); // test: NaN!
                        // The pivot at lo + inc bounds this scan.
                        do
                            q -= sorter.inc;
                        while (*q < m); // test: NaN!
                        // The scans have crossed; q is the end of the lower part.
                        if ((long)q < (long)p)
                            break;
                        // Swap the out-of-place pair.
                        s = *p;
                        *p = *q;
                        *q = s;
                    }
                    *(sorter.vec + lo + sorter.inc) = *q;
                    *q = m;

                    // push the smaller part to stack
                    l = (int)(p - sorter.vec);
                    // Lower part lo .. r - inc, upper part l .. hi.
                    r = (int)(q - sorter.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + sorter.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing; the limit of 100 is read without a
                                // lock.
                                Interlocked.Increment(ref s_threadCount);
                            // The struct is copied when boxed, so reusing w is harmless.
                            w.lo = l; w.hi = hi;
                            // Delegate is cached for this call.
                            if (pWC1 == null) pWC1 = new WaitCallback(sorter.SortUpperPart);
                            // Queues the smaller upper part.
                            ThreadPool.QueueUserWorkItem(pWC1, w);
                        } else { // push it, big hammer style (stack may fail, sorry)
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // hi goes in first so the pair pops as lo, then hi; more than 50
                            // pending parts overflows the array.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            // lo of the smaller part.
                            s_quickSortStackMT[++s_quickSortStackPos] = l;
                        }
                        // iterate with the lower part now
                        hi = r - sorter.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+sorter.inc)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing.
                                Interlocked.Increment(ref s_threadCount);
                            // Lower part lo .. r - inc goes to a pool thread.
                            w.lo = lo; w.hi = r - sorter.inc;
                            // Second cached delegate.
                            if (pWC2 == null) pWC2 = new WaitCallback(sorter.SortLowerPart);
                            // Queued with a boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push order hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - sorter.inc;
                            // Lower part pushed; the loop keeps the upper part.
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // iterate with the upper part now
                        lo = l;
                    }
                }
            }
        }

        /// <summary>
        /// Ascending short sort that carries an int index vector along: every move of vec[k] is
        /// matched by the same move of vecIdx[k], so the index ends up permuted like the data. Both
        /// pointers use the same offsets and stride.
        /// </summary>
        static unsafe void QuickSortAscIDX_ITMT_noNaN(short* vec, int* vecIdx, 
            int lo, int hi, int inc) {
            int i, l, r, d, e, f;
            short m, s, t, u, v;
            short* p, q;
            ILQuickSortQueueItemData w;
            WaitCallback pWC1 = null, pWC2 = null;
            #region ShortAscIdxWorker wrapper
            // The wrapper carries the index pointer too, for the pool callbacks.
            var sorter = new ShortAscIdxWorker() { vec = vec, inc = inc, vecIdx = vecIdx };
            #endregion
            // Resets the shared static stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Short parts go to insertion sort.
                if (hi - lo < Settings.s_minimumQuicksortLength * sorter.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + sorter.inc; i <= hi; i += sorter.inc) {
                        // v and its index d are lifted out together.
                        v = sorter.vec[i];
                        // d is put back next to v after the shifting.
                        d = sorter.vecIdx[i];
                        // Shifting a value also shifts its index, so pairs stay matched.
                        for (l = i - sorter.inc; l >= lo; l -= sorter.inc) {
                            // If the loop runs past lo, the pair is written to lo.
                            u = sorter.vec[l];
                            // Strict comparison: equal elements keep their order in this pass.
                            if (u > v) { // test: NaN !
                                *(sorter.vec + l + sorter.inc) = u;
                                *(sorter.vecIdx + l + sorter.inc) = sorter.vecIdx[l];
                            } else
                                break;
                        }
                        *(sorter.vec + l + sorter.inc) = v;
                        *(sorter.vecIdx + l + sorter.inc) = d;
                    }
                    // stack empty
                    if (s_quickSortStackPos < 0)
                        return;
                    // Pairs pop as lo, then hi.
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    // hi of the popped part.
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // more than minimum elements:
                    // Quicksort again
                    i = lo + (int)((hi - lo) / sorter.inc / 2) * sorter.inc;
                    // Median of three on values; d, e, f hold the matching indices so each value's
                    // index moves to the same slot.
                    s = sorter.vec[lo];
                    // Middle element rounded down to a multiple of inc.
                    t = sorter.vec[i];
                    // Value at hi.
                    u = sorter.vec[hi];
                    // Index of s.
                    d = sorter.vecIdx[lo];
                    // Index of t.
                    e = sorter.vecIdx[i];
                    // Index of u.
                    f = sorter.vecIdx[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    sorter.vec[i] = *(sorter.vec + lo + sorter.inc);
                    // Index at lo + inc moves with its value into the mid slot.
                    sorter.vecIdx[i] = *(sorter.vecIdx + lo + sorter.inc);
                    // Same decision tree as the plain sort; each vec write has an index write of
                    // the matching letter.
                    if (s > t) { // test: NaN !
                        // s is largest and goes to hi with d.
                        if (s > u) { // test: NaN !
                            // Choose between u and t as median.
                            if (u > t) { // test: NaN !
                                // s > u > t
                                sorter.vec[hi] = s;
                                // t goes to lo as sentinel.
                                sorter.vec[lo] = t;
                                *(sorter.vec + lo + sorter.inc) = u;
                                // d belongs to s.
                                sorter.vecIdx[hi] = d;
                                // e belongs to t.
                                sorter.vecIdx[lo] = e;
                                *(sorter.vecIdx + lo + sorter.inc) = f;
                            } else {
                                // s > t > u
                                sorter.vec[hi] = s;
                                // u is smallest and goes to lo.
                                sorter.vec[lo] = u;
                                *(sorter.vec + lo + sorter.inc) = t;
                                // d belongs to s.
                                sorter.vecIdx[hi] = d;
                                // f belongs to u.
                                sorter.vecIdx[lo] = f;
                                *(sorter.vecIdx + lo + sorter.inc) = e;
                            }
                        } else {
                            // u > s > t
                            sorter.vec[lo] = t;
                            *(sorter.vec + lo + sorter.inc) = s;
                            // e for t at lo, d for s at lo + inc.
                            sorter.vecIdx[lo] = e;
                            *(sorter.vecIdx + lo + sorter.inc) = d;
                        }
                    } else if (t > u) { // test: NaN !
                        // t is largest and goes to hi.
                        sorter.vec[hi] = t;
                        // e goes with t.
                        sorter.vecIdx[hi] = e;
                        // If u is above s, s and d stay at lo.
                        if (u > s) { // test: NaN !
                            *(sorter.vec + lo + sorter.inc) = u;
                            *(sorter.vecIdx + lo + sorter.inc) = f;
                        } else {
                            // u <= s
                            *(sorter.vec + lo + sorter.inc) = s;
                            *(sorter.vecIdx + lo + sorter.inc) = d;
                            // u becomes the lo sentinel.
                            sorter.vec[lo] = u;
                            // f goes with u.
                            sorter.vecIdx[lo] = f;
                        }
                    } else { // u >= t
                        // s <= t <= u
                        *(sorter.vec + lo + sorter.inc) = t;
                        *(sorter.vecIdx + lo + sorter.inc) = e;
                    } // v_o is ready
                    // pivot is at Lo+Inc

                    p = sorter.vec + lo + sorter.inc;
                    // vec[hi] bounds the upward scan.
                    q = sorter.vec + hi;
                    // Pivot value.
                    m = *p; // pivot
                    // f is reused for the pivot's index, since the pivot slot is overwritten at
                    // the end.
                    f = *(sorter.vecIdx + lo + sorter.inc);
                    // Partition loop; equal values stop both scans.
                    while (true) {
                        // Bounded by vec[hi].
                        do
                            p += sorter.inc;
                        while (*p < m); // test: NaN!
                        // Bounded by the pivot at lo + inc.
                        do
                            q -= sorter.inc;
                        while (*q > m); // test: NaN!
                        // The scans have crossed.
                        if ((long)q < (long)p)
                            break;
                        // p - vec is the element offset, used on both arrays.
                        s = *p;
                        // Index saved before the swap.
                        e = *(sorter.vecIdx + (p - sorter.vec));
                        *p = *q;
                        *q = s;
                        *(sorter.vecIdx + (p - sorter.vec)) =
                            *(sorter.vecIdx + (q - sorter.vec));
                        *(sorter.vecIdx + (q - sorter.vec)) = e;
                    }
                    *(sorter.vec + lo + sorter.inc) = *q;
                    *(sorter.vecIdx + lo + sorter.inc) = *(sorter.vecIdx + (q - sorter.vec));
                    *q = m;
                    *(sorter.vecIdx + (q - sorter.vec)) = f;

                    // push the smaller part to stack
                    l = (int)(p - sorter.vec);
                    // Lower part lo .. r - inc, upper part l .. hi.
                    r = (int)(q - sorter.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + sorter.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing.
                                Interlocked.Increment(ref s_threadCount);
                            // Boxed copy of w goes to the pool.
                            w.lo = l; w.hi = hi;
                            // Cached delegate.
                            if (pWC1 == null) pWC1 = new WaitCallback(sorter.SortUpperPart);
                            // Smaller upper part queued.
                            ThreadPool.QueueUserWorkItem(pWC1, w);
                        } else { // push it, big hammer style (stack may fail, sorry)
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push hi, then lo; overflows past 50 pairs.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            // lo of the pushed part.
                            s_quickSortStackMT[++s_quickSortStackPos] = l;
                        }
                        // iterate with the lower part now
                        hi = r - sorter.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+sorter.inc)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                            // Counted before queueing.
                            Interlocked.Increment(ref s_threadCount);
                            // Lower part handed off.
                            w.lo = lo; w.hi = r - sorter.inc;
                            // Second cached delegate.
                            if (pWC2 == null) pWC2 = new WaitCallback(sorter.SortLowerPart);
                            // Queued with a boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push order hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - sorter.inc;
                            // lo of the pushed lower part.
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // iterate with the upper part now
                        lo = l;
                    }
                }
            }
        }

        /// <summary>
        /// Descending short sort with the index vector carried along; comparisons are reversed
        /// relative to the ascending index version, and index moves match value moves.
        /// </summary>
        static unsafe void QuickSortDescIDX_ITMT_noNaN(short* vec, int* vecIdx, 
            int lo, int hi, int inc) {
            int i, l, r, d, e, f;
            short m, s, t, u, v;
            short* p, q;
            ILQuickSortQueueItemData w;
            WaitCallback pWC1 = null, pWC2 = null;
            #region ShortDescIdxWorker wrapper
            // The wrapper holds vec, inc and the index pointer.
            var sorter = new ShortDescIdxWorker() { vec = vec, inc = inc, vecIdx = vecIdx };
            #endregion
            // Resets the shared static stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Short parts go to insertion sort.
                if (hi - lo < Settings.s_minimumQuicksortLength * sorter.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + sorter.inc; i <= hi; i += sorter.inc) {
                        // Value to place.
                        v = sorter.vec[i];
                        // Its index.
                        d = sorter.vecIdx[i];
                        // Smaller values shift up with their indices.
                        for (l = i - sorter.inc; l >= lo; l -= sorter.inc) {
                            // Value compared against v.
                            u = sorter.vec[l];
                            // Strict test keeps equal elements in place.
                            if (u < v) { // test: NaN !
                                *(sorter.vec + l + sorter.inc) = u;
                                *(sorter.vecIdx + l + sorter.inc) = sorter.vecIdx[l];
                            } else
                                break;
                        }
                        *(sorter.vec + l + sorter.inc) = v;
                        *(sorter.vecIdx + l + sorter.inc) = d;
                    }
                    // stack empty
                    if (s_quickSortStackPos < 0)
                        return;
                    // Pop lo.
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    // Pop hi.
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // more than minimum elements:
                    // Quicksort again
                    i = lo + (int)((hi - lo) / sorter.inc / 2) * sorter.inc;
                    // Median of three, reversed order.
                    s = sorter.vec[lo];
                    // Middle element.
                    t = sorter.vec[i];
                    // Value at hi.
                    u = sorter.vec[hi];
                    // Index for s.
                    d = sorter.vecIdx[lo];
                    // Index for t.
                    e = sorter.vecIdx[i];
                    // Index for u.
                    f = sorter.vecIdx[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    sorter.vec[i] = *(sorter.vec + lo + sorter.inc);
                    // Index at lo + inc moves with its value.
                    sorter.vecIdx[i] = *(sorter.vecIdx + lo + sorter.inc);
                    // s is smaller than t.
                    if (s < t) { // test: NaN !
                        // s is smallest and goes to hi.
                        if (s < u) { // test: NaN !
                            // Median choice.
                            if (u < t) { // test: NaN !
                                // s < u < t
                                sorter.vec[hi] = s;
                                // t is largest and goes to lo.
                                sorter.vec[lo] = t;
                                *(sorter.vec + lo + sorter.inc) = u;
                                // d with s.
                                sorter.vecIdx[hi] = d;
                                // e with t.
                                sorter.vecIdx[lo] = e;
                                *(sorter.vecIdx + lo + sorter.inc) = f;
                            } else {
                                // s < t < u
                                sorter.vec[hi] = s;
                                // u is largest and goes to lo.
                                sorter.vec[lo] = u;
                                *(sorter.vec + lo + sorter.inc) = t;
                                // d with s.
                                sorter.vecIdx[hi] = d;
                                // f with u.
                                sorter.vecIdx[lo] = f;
                                *(sorter.vecIdx + lo + sorter.inc) = e;
                            }
                        } else {
                            // u < s < t
                            sorter.vec[lo] = t;
                            *(sorter.vec + lo + sorter.inc) = s;
                            // e with t.
                            sorter.vecIdx[lo] = e;
                            *(sorter.vecIdx + lo + sorter.inc) = d;
                        }
                    } else if (t < u) { // test: NaN !
                        // t is smallest and goes to hi.
                        sorter.vec[hi] = t;
                        // e with t.
                        sorter.vecIdx[hi] = e;
                        // If u is below s, s stays at lo.
                        if (u < s) { // test: NaN !
                            *(sorter.vec + lo + sorter.inc) = u;
                            *(sorter.vecIdx + lo + sorter.inc) = f;
                        } else {
                            // u >= s
                            *(sorter.vec + lo + sorter.inc) = s;
                            *(sorter.vecIdx + lo + sorter.inc) = d;
                            // u becomes the lo sentinel.
                            sorter.vec[lo] = u;
                            // f with u.
                            sorter.vecIdx[lo] = f;
                        }
                    } else { // u <= t
                        // s >= t >= u
                        *(sorter.vec + lo + sorter.inc) = t;
                        *(sorter.vecIdx + lo + sorter.inc) = e;
                    } // v_o is ready
                    // pivot is at Lo+Inc

                    p = sorter.vec + lo + sorter.inc;
                    // vec[hi] bounds the upward scan.
                    q = sorter.vec + hi;
                    // Pivot value.
                    m = *p; // pivot
                    // Pivot index, kept in f.
                    f = *(sorter.vecIdx + lo + sorter.inc);
                    // Partition loop.
                    while (true) {
                        // Bounded by vec[hi].
                        do
                            p += sorter.inc;
                        while (*p > m); // test: NaN!
                        // Bounded by the pivot.
                        do
                            q -= sorter.inc;
                        while (*q < m); // test: NaN!
                        // The scans have crossed.
                        if ((long)q < (long)p)
                            break;
                        // Swap the values.
                        s = *p;
                        // Save the index before the swap.
                        e = *(sorter.vecIdx + (p - sorter.vec));
                        *p = *q;
                        *q = s;
                        *(sorter.vecIdx + (p - sorter.vec)) =
                            *(sorter.vecIdx + (q - sorter.vec));
                        *(sorter.vecIdx + (q - sorter.vec)) = e;
                    }
                    *(sorter.vec + lo + sorter.inc) = *q;
                    *(sorter.vecIdx + lo + sorter.inc) = *(sorter.vecIdx + (q - sorter.vec));
                    *q = m;
                    *(sorter.vecIdx + (q - sorter.vec)) = f;

                    // push the smaller part to stack
                    l = (int)(p - sorter.vec);
                    // Lower part lo .. r - inc, upper part l .. hi.
                    r = (int)(q - sorter.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + sorter.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                            // Counted before queueing.
                            Interlocked.Increment(ref s_threadCount);
                            // Upper part queued.
                            w.lo = l; w.hi = hi;
                            // Cached delegate.
                            if (pWC1 == null) pWC1 = new WaitCallback(sorter.SortUpperPart);
                            // Boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC1, w);
                        } else { // push it
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            // lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = l;
                        }
                        // iterate with the lower part now
                        hi = r - sorter.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+sorter.inc)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                            // Counted before queueing.
                            Interlocked.Increment(ref s_threadCount);
                            // Lower part queued.
                            w.lo = lo; w.hi = r - sorter.inc;
                            // Second cached delegate.
                            if (pWC2 == null) pWC2 = new WaitCallback(sorter.SortLowerPart);
                            // Boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - sorter.inc;
                            // lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // iterate with the upper part now
                        lo = l;
                    }
                }
            }
        }

        #region float
        #region QuickSortAscMT
        /// <summary>
        /// Call the ascending order multithreaded quicksort method. Do NaN checks and handling.
        /// </summary>
        /// <param name="vecP">Pinter to unsorted vector elements</param>
        /// <param name="lo">The index of the element to start </param>
        /// <param name="hi">The index of the element to </param>
        public unsafe static void QuickSortAscMT(float[] vecP, int lo, int hi,
            int inc) {
            // Debug-only checks; release builds do not guard the bounds.
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Tests the array length, not the range.
            if (vecP.Length < 2)
                return; // nothing to do
            // Pinned until the queued items have finished too.
            fixed (float* vecP0 = vecP) {
                // checkNaNAsc may shrink hi to exclude NaN elements; a true result ends the call
                // before any counter change.
                if (checkNaNAsc(lo, ref hi, inc, vecP0))
                    return;
                // Increments the counter for this thread, adding to any count other sorts hold.
                Interlocked.Increment(ref s_threadCount); // only one thread while full heuristics with NaN tests
                // The range no longer holds NaN, so the comparisons below order the values
                // consistently.
                QuickSortAsc_ITMT_noNaN(vecP0, lo, hi, inc);
                // Releases this thread's count.
                Interlocked.Decrement(ref s_threadCount); // decrement thread counter
                // Waits for all queued parts.
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }
        #endregion
        #region QuickSortDescMT
        /// <summary>
        /// Calls the descending order quicksort function assuming there
        /// are no NaNs in the data (optimized for speed for that case)
        /// </summary>
        /// <param name="vecP">Pinter to unsorted vector elements</param>
        public unsafe static void QuickSortDescMT(float[] vecP, int lo, int hi,
            int inc) {
            #region Checks
            // Debug-only checks.
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Array length test, not range.
            if (vecP.Length < 2)
                return; // nothing to do
            #endregion

            // Pinned while this thread sorts.
            fixed (float* vecP0 = vecP) {
                // NaN handling may shrink hi; true ends the call.
                if (checkNaNDesc(lo, ref hi, inc, vecP0))
                    return;
                // Counter incremented for this thread.
                Interlocked.Increment(ref s_threadCount); // only one thread while full heuristics with NaN tests
                // Sorts the range with NaNs excluded.
                QuickSortDesc_ITMT_noNaN(vecP0, lo, hi, inc);
                // Releases this thread's count.
                Interlocked.Decrement(ref s_threadCount); // decrement thread counter
                // Waits for queued parts.
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }
        #endregion
        #region QuickSortAscIDXMT
        /// <summary>
        /// Call ascending QuickSort MT methods checking and handling NaNs
        /// </summary>
        /// <param name="vecP">Pinter to the vector data to sort</param>
        /// <param name="idxP">Pinter to the index</param>
        public unsafe static void QuickSortAscIDXMT(float[] vecP, int[] idxP, 
            int lo, int hi, int inc) {
            #region Checks
            // Debug-only checks.
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            // The index array must cover hi as well.
            System.Diagnostics.Debug.Assert(idxP != null && idxP.Length > hi);
            // lo <= hi.
            System.Diagnostics.Debug.Assert(lo <= hi);
            // lo is not negative.
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Array length test.
            if (vecP.Length < 2)
                return; // nothing to do
            #endregion
            //alloc our chunk first
            int[] chunk = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);

            // Both arrays pinned while this thread sorts.
            fixed (int* idxP0 = idxP) {
                // Values pinned.
                fixed (float* vecP0 = vecP) {
                    // NaN handling moves indices too and may shrink hi.
                    if (checkNaNIDXAsc(lo, ref hi, inc, idxP0, vecP0))
                        return;
                    // Counter incremented for this thread.
                    Interlocked.Increment(ref s_threadCount); // only one thread while full heuristics with NaN tests
                    // Sort values and indices together.
                    QuickSortAscIDX_ITMT_noNaN(vecP0, idxP0, lo, hi, inc);
                    // Releases this thread's count.
                    Interlocked.Decrement(ref s_threadCount); // decrement thread counter
                    // Waits for queued parts.
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }
        #endregion
        #region QuickSortDescIDXMT
        /// <summary>
        /// Call MT method SQuicksort descending order and handle Nan.
        /// </summary>
        /// <param name="vecP">Pinter to the vector data</param>
        /// <param name="idxP">Pinter to the index</param>
        public unsafe static void QuickSortDescIDXMT(float[] vecP, int[] idxP, 
            int lo, int hi, int inc) {
            #region Checks
            // Debug-only checks.
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            // Index array must cover hi.
            System.Diagnostics.Debug.Assert(idxP != null && idxP.Length > hi);
            // lo <= hi.
            System.Diagnostics.Debug.Assert(lo <= hi);
            // lo is not negative.
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Array length test.
            if (vecP.Length < 2)
                return; // nothing to do
            #endregion

            //alloc our chunk first
            int[] chunk = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);

            // Both arrays pinned.
            fixed (int* idxP0 = idxP) {
                // Values pinned.
                fixed (float* vecP0 = vecP) {
                    // NaN handling may shrink hi; true ends the call.
                    if (checkNaNIDXDesc(lo, ref hi, inc, idxP0, vecP0))
                        return;
                    // Incremented here, as in the other float entries.
                    Interlocked.Increment(ref s_threadCount); // be ready to return
                    // Sort values and indices together.
                    QuickSortDescIDX_ITMT_noNaN(vecP0, idxP0, lo, hi, inc);
                    // Releases this thread's count.
                    Interlocked.Decrement(ref s_threadCount);
                    // Waits for queued parts.
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }
        #endregion
        #region QuickSortAsc_ITMT_noNaN
        /// <summary>
        /// <para>Implements multithreaded ascending QuickSort algorithm assuming no NaNs 
        /// in the data collection!</para>
        /// <para><b>No bounds checking performed!</b></para>
        /// </summary>
        /// <param name="vec">Pinter to unsorted vector elements</param>
        /// <param name="lo">First vector index to include into sort operation.</param>
        /// <param name="hi">Last vector index to include into sort operation.</param>
        /// <param name="inc">Vector index loop increment, &gt; 0</param>
        static unsafe void QuickSortAsc_ITMT_noNaN(float* vec, int lo, int hi,
            int inc) {
            // Float ascending sort, same steps as the short version; the range must hold no NaN,
            // because every comparison with NaN is false and the sentinel scans could then run
            // past the part.
            int i, l, r;
            float m, s, t, u, v;
            float* p, q;
            ILQuickSortQueueItemData w;
            WaitCallback pWC1 = null, pWC2 = null;
            #region FloatAscWorker wrapper
            // The wrapper holds vec and inc for the callbacks.
            var sorter = new FloatAscWorker() { vec = vec, inc = inc };
            #endregion
            // Resets the shared static stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Short parts go to insertion sort.
                if (hi - lo < Settings.s_minimumQuicksortLength * sorter.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + sorter.inc; i <= hi; i += sorter.inc) {
                        // Value to place.
                        v = sorter.vec[i];
                        // Larger elements shift up.
                        for (l = i - sorter.inc; l >= lo; l -= sorter.inc) {
                            // Compared value.
                            u = sorter.vec[l];
                            // Written as u <= v then break, the same order as the strict shift in
                            // the short version.
                            if (u <= v) // test: NaN !
                                break;
                            *(sorter.vec + l + sorter.inc) = u;
                        }
                        *(sorter.vec + l + sorter.inc) = v;
                    }
                    // stack empty
                    if (s_quickSortStackPos < 0)
                        return;
                    // Pop lo.
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    // Pop hi.
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // more than minimum elements:
                    // Quicksort again
                    i = lo + (int)((hi - lo) / sorter.inc / 2) * sorter.inc;
                    // Median of three.
                    s = sorter.vec[lo];
                    // Middle element.
                    t = sorter.vec[i];
                    // Value at hi.
                    u = sorter.vec[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    sorter.vec[i] = *(sorter.vec + lo + sorter.inc);
                    // s is larger than t.
                    if (s > t) { // test: NaN !
                        // s is largest and goes to hi.
                        if (s > u) { // test: NaN !
                            // Median choice.
                            if (u > t) { // test: NaN !
                                // s > u > t
                                sorter.vec[hi] = s;
                                // t to lo.
                                sorter.vec[lo] = t;
                                *(sorter.vec + lo + sorter.inc) = u;
                            } else {
                                // s > t > u
                                sorter.vec[hi] = s;
                                // u to lo.
                                sorter.vec[lo] = u;
                                *(sorter.vec + lo + sorter.inc) = t;
                            }
                        } else {
                            // u > s > t
                            sorter.vec[lo] = t;
                            *(sorter.vec + lo + sorter.inc) = s;
                        }
                    } else if (t > u) { // test: NaN !
                        // t is largest and goes to hi.
                        sorter.vec[hi] = t;
                        // If u is above s, s stays at lo.
                        if (u > s) { // test: NaN !
                            *(sorter.vec + lo + sorter.inc) = u;
                        } else {
                            // u <= s
                            *(sorter.vec + lo + sorter.inc) = s;
                            // u is the lo sentinel.
                            sorter.vec[lo] = u;
                        }
                    } else { // u >= t
                        *(sorter.vec + lo + sorter.inc) = t;
                    } // v_o is ready

                    // Scans start here.
                    p = sorter.vec + lo + sorter.inc; 
                    // vec[hi] is the bound.
                    q = sorter.vec + hi; 
                    // Pivot.
                    m = *p; // pivot
                    // Partition loop.
                    while (true) {
                        // Bounded by vec[hi].
                        do
                            p += sorter.inc;
                        while (*p < m); // test: NaN!
                        // Bounded by the pivot.
                        do
                            q -= sorter.inc;
                        while (*q > m); // test: NaN!
                        // The scans have crossed.
                        if ((long)q < (long)p)
                            break;
                        // Swap.
                        s = *p;
                        *p = *q;
                        *q = s;
                    }
                    *(sorter.vec + lo + sorter.inc) = *q;
                    *q = m;

                    // push the smaller part to stack
                    l = (int)(p - sorter.vec);
                    // Part bounds.
                    r = (int)(q - sorter.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + sorter.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing.
                                Interlocked.Increment(ref s_threadCount);
                            // Boxed copy of w.
                            w.lo = l; w.hi = hi;
                            // Cached delegate.
                            if (pWC1 == null) pWC1 = new WaitCallback(sorter.SortUpperPart);
                            // Smaller upper part queued.
                            ThreadPool.QueueUserWorkItem(pWC1, w);
                        } else { // push it, big hammer style (stack may fail, sorry)
                            // Shared stack.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            // lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = l;
                        }
                        // iterate with the lower part now
                        hi = r - sorter.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+sorter.inc)/sorter.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing.
                                Interlocked.Increment(ref s_threadCount);
                            // Lower part queued.
                            w.lo = lo; w.hi = r - sorter.inc;
                            // Second delegate.
                            if (pWC2 == null) pWC2 = new WaitCallback(sorter.SortLowerPart);
                            // Boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Shared stack.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - sorter.inc;
                            // lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // iterate with the upper part now
                        lo = l;
                    }
                }
            }
        }
        #endregion
        #endregion
    }

    
}

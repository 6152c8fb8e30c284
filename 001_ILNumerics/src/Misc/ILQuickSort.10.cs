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
            #region ww wrapper
            // The wrapper holds vec and inc so that the pool callbacks created below can reach the
            // same data; the loop reads vec and inc through it as well.
            var ___ww = new ww() { vec = vec, inc = inc };
            #endregion
            // Resets this thread's stack. This runs again at the start of every call, including
            // calls on pool threads, each of which has its own stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Parts with fewer than s_minimumQuicksortLength strided elements go to insertion
                // sort; e.g. with inc 3 and a minimum of 10, a part with hi - lo below 30 is
                // short.
                if (hi - lo < Settings.s_minimumQuicksortLength * ___ww.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + ___ww.inc; i <= hi; i += ___ww.inc) {
                        // Insertion pass: v is the element to place; larger elements in front of
                        // it are shifted one stride up until the slot for v is found.
                        v = ___ww.vec[i];
                        // When the inner loop runs past lo, l ends at lo - inc, so the write after
                        // the loop lands at lo, the first slot of the part.
                        for (l = i - ___ww.inc; l >= lo; l -= ___ww.inc) {
                            u = ___ww.vec[l];
                            // Strict comparison: equal elements are not shifted, so v stops right
                            // after its equal neighbours.
                            if (u > v) { // test: NaN !
                                *(___ww.vec + l + ___ww.inc) = u;
                            } else
                                break;
                        }
                        *(___ww.vec + l + ___ww.inc) = v;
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
                    i = lo + (int)((hi - lo) / ___ww.inc / 2) * ___ww.inc;
                    // Median of three on lo, mid and hi. After the arrangement vec[lo] <= pivot <=
                    // vec[hi], and the pivot sits at lo + inc. The two end values then act as
                    // sentinels that stop both scan loops without bounds checks.
                    s = ___ww.vec[lo];
                    // i is the middle element rounded down to a multiple of inc; e.g. lo 0, hi 20,
                    // inc 2 gives i = 0 + (20/2/2)*2 = 10.
                    t = ___ww.vec[i];
                    // s, t and u keep the three original values, so the slots may be overwritten
                    // in any order below.
                    u = ___ww.vec[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    ___ww.vec[i] = *(___ww.vec + lo + ___ww.inc);
                    // The old value at lo + inc first moves into the mid slot, freeing lo + inc
                    // for the median; if i equals lo + inc, that value is the same t.
                    if (s > t) { // test: NaN !
                        // s is the largest of the three here, so it goes to hi.
                        if (s > u) { // test: NaN !
                            // Decides which of u and t is the median placed at lo + inc.
                            if (u > t) { // test: NaN !
                                // s > u > t
                                ___ww.vec[hi] = s;
                                // The smallest value goes to lo as the sentinel for the downward
                                // scan.
                                ___ww.vec[lo] = t;
                                *(___ww.vec + lo + ___ww.inc) = u;
                            } else {
                                // s > t > u
                                ___ww.vec[hi] = s;
                                // u is smallest here and becomes the lo sentinel; t is the median.
                                ___ww.vec[lo] = u;
                                *(___ww.vec + lo + ___ww.inc) = t;
                            }
                        } else {
                            // u > s > t
                            ___ww.vec[lo] = t;
                            *(___ww.vec + lo + ___ww.inc) = s;
                        }
                    } else if (t > u) { // test: NaN !
                        // t is the largest here; whichever of u and s is larger becomes the
                        // median.
                        ___ww.vec[hi] = t;
                        // If u is greater than s, s stays at lo unchanged and u is the median.
                        if (u > s) { // test: NaN !
                            *(___ww.vec + lo + ___ww.inc) = u;
                        } else {
                            // u <= s
                            *(___ww.vec + lo + ___ww.inc) = s;
                            // u is not greater than s, so s is the median and u is the lo
                            // sentinel.
                            ___ww.vec[lo] = u;
                        }
                    } else { // u >= t
                        *(___ww.vec + lo + ___ww.inc) = t;
                    } // v_o is ready

                    // The scans start at lo + inc and hi and each moves before its first
                    // comparison, so lo + inc (the pivot) and hi are not compared at the start.
                    p = ___ww.vec + lo + ___ww.inc; 
                    // vec[hi] is at least the pivot, so the upward scan stops there at the latest.
                    q = ___ww.vec + hi; 
                    // The pivot value is kept in m because its slot is overwritten when the
                    // partition ends.
                    m = *p; // pivot
                    // Partition loop: elements below m gather below p and elements above m above
                    // q; elements equal to m stop both scans and get swapped, which keeps the
                    // split balanced on runs of equal values.
                    while (true) {
                        // Stops at the first element not below m; vec[hi] >= m bounds this scan.
                        do
                            p += ___ww.inc;
                        while (*p < m); // test: NaN!
                        // Stops at the first element not above m; the pivot at lo + inc bounds
                        // this scan.
                        do
                            q -= ___ww.inc;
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
                    *(___ww.vec + lo + ___ww.inc) = *q;
                    *q = m;

                    // push the smaller part to stack
                    l = (int)(p - ___ww.vec);
                    // After placing the pivot at q, the lower part is lo .. r - inc and the upper
                    // part is l .. hi, both as element offsets.
                    r = (int)(q - ___ww.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + ___ww.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/___ww.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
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
                            if (pWC1 == null) pWC1 = new WaitCallback(___ww.bnm);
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
                        hi = r - ___ww.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+___ww.inc)/___ww.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Same as in the other branch: the count goes up before the item
                                // is queued.
                                Interlocked.Increment(ref s_threadCount);
                            // Hands the lower part lo .. r - inc to a pool thread; the loop keeps
                            // the upper part.
                            w.lo = lo; w.hi = r - ___ww.inc;
                            // Second cached delegate, used for items from this branch.
                            if (pWC2 == null) pWC2 = new WaitCallback(___ww.bnn);
                            // The part size test here uses the upper part, (hi - l + inc) / inc
                            // elements; e.g. l 40, hi 58, inc 2 gives 10 elements.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Same lazy creation of the shared stack.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Pushes hi first, then lo, matching the order of the pops.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - ___ww.inc;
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
            #region wx wrapper
            // The wrapper holds vec and inc for the pool callbacks.
            var ___wx = new wx() { vec = vec, inc = inc };
            #endregion
            // Resets this thread's static stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Short parts are finished by insertion sort; the threshold scales with inc.
                if (hi - lo < Settings.s_minimumQuicksortLength * ___wx.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + ___wx.inc; i <= hi; i += ___wx.inc) {
                        // Insertion pass: smaller elements in front of v shift up one stride.
                        v = ___wx.vec[i];
                        // If the loop runs past lo, l ends at lo - inc and v is written to lo.
                        for (l = i - ___wx.inc; l >= lo; l -= ___wx.inc) {
                            // Strict less than: equal neighbours are not moved.
                            u = ___wx.vec[l];
                            // Strict test keeps equal elements in place.
                            if (u < v) { // test: NaN !
                                *(___wx.vec + l + ___wx.inc) = u;
                            } else
                                break;
                        }
                        *(___wx.vec + l + ___wx.inc) = v;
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
                    i = lo + (int)((hi - lo) / ___wx.inc / 2) * ___wx.inc;
                    // Median of three in reverse order: vec[lo] >= pivot >= vec[hi] afterwards,
                    // pivot at lo + inc.
                    s = ___wx.vec[lo];
                    // Middle element, rounded down to a multiple of inc.
                    t = ___wx.vec[i];
                    // Originals are saved before the slots are rewritten.
                    u = ___wx.vec[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    ___wx.vec[i] = *(___wx.vec + lo + ___wx.inc);
                    // The old value at lo + inc moves into the mid slot first.
                    if (s < t) { // test: NaN !
                        // s is the smallest here and goes to hi.
                        if (s < u) { // test: NaN !
                            // Picks the median out of u and t.
                            if (u < t) { // test: NaN !
                                // s < u < t
                                ___wx.vec[hi] = s;
                                // The largest value goes to lo as the sentinel of the downward
                                // scan.
                                ___wx.vec[lo] = t;
                                *(___wx.vec + lo + ___wx.inc) = u;
                            } else {
                                // s < t < u
                                ___wx.vec[hi] = s;
                                // u is the largest and goes to lo.
                                ___wx.vec[lo] = u;
                                *(___wx.vec + lo + ___wx.inc) = t;
                            }
                        } else {
                            // u < s < t
                            ___wx.vec[lo] = t;
                            *(___wx.vec + lo + ___wx.inc) = s;
                        }
                    } else if (t < u) { // test: NaN !
                        // t is the smallest here and becomes the hi sentinel.
                        ___wx.vec[hi] = t;
                        // If u is below s, s stays at lo and u is the median.
                        if (u < s) { // test: NaN !
                            *(___wx.vec + lo + ___wx.inc) = u;
                        } else {
                            // u >= s
                            *(___wx.vec + lo + ___wx.inc) = s;
                            // u is not below s, so u becomes the lo sentinel and s the median.
                            ___wx.vec[lo] = u;
                        }
                    } else { // u <= t
                        *(___wx.vec + lo + ___wx.inc) = t;
                    } // v_o is ready

                    // Both scans move before their first comparison.
                    p = ___wx.vec + lo + ___wx.inc;
                    // vec[hi] is at most the pivot, so the upward scan stops there.
                    q = ___wx.vec + hi;
                    // Pivot is kept in m; its slot is overwritten at the end.
                    m = *p; // pivot
                    // Partition: larger elements below p, smaller above q; equal values stop both
                    // scans.
                    while (true) {
                        // vec[hi] bounds this scan.
                        do
                            p += ___wx.inc;
                        while (*p > m); // test: NaN!
                        // The pivot at lo + inc bounds this scan.
                        do
                            q -= ___wx.inc;
                        while (*q < m); // test: NaN!
                        // The scans have crossed; q is the end of the lower part.
                        if ((long)q < (long)p)
                            break;
                        // Swap the out-of-place pair.
                        s = *p;
                        *p = *q;
                        *q = s;
                    }
                    *(___wx.vec + lo + ___wx.inc) = *q;
                    *q = m;

                    // push the smaller part to stack
                    l = (int)(p - ___wx.vec);
                    // Lower part lo .. r - inc, upper part l .. hi.
                    r = (int)(q - ___wx.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + ___wx.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/___wx.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing; the limit of 100 is read without a
                                // lock.
                                Interlocked.Increment(ref s_threadCount);
                            // The struct is copied when boxed, so reusing w is harmless.
                            w.lo = l; w.hi = hi;
                            // Delegate is cached for this call.
                            if (pWC1 == null) pWC1 = new WaitCallback(___wx.bno);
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
                        hi = r - ___wx.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+___wx.inc)/___wx.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing.
                                Interlocked.Increment(ref s_threadCount);
                            // Lower part lo .. r - inc goes to a pool thread.
                            w.lo = lo; w.hi = r - ___wx.inc;
                            // Second cached delegate.
                            if (pWC2 == null) pWC2 = new WaitCallback(___wx.bnp);
                            // Queued with a boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push order hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - ___wx.inc;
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
            #region wy wrapper
            // The wrapper carries the index pointer too, for the pool callbacks.
            var ___wy = new wy() { vec = vec, inc = inc, vecIdx = vecIdx };
            #endregion
            // Resets the shared static stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Short parts go to insertion sort.
                if (hi - lo < Settings.s_minimumQuicksortLength * ___wy.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + ___wy.inc; i <= hi; i += ___wy.inc) {
                        // v and its index d are lifted out together.
                        v = ___wy.vec[i];
                        // d is put back next to v after the shifting.
                        d = ___wy.vecIdx[i];
                        // Shifting a value also shifts its index, so pairs stay matched.
                        for (l = i - ___wy.inc; l >= lo; l -= ___wy.inc) {
                            // If the loop runs past lo, the pair is written to lo.
                            u = ___wy.vec[l];
                            // Strict comparison: equal elements keep their order in this pass.
                            if (u > v) { // test: NaN !
                                *(___wy.vec + l + ___wy.inc) = u;
                                *(___wy.vecIdx + l + ___wy.inc) = ___wy.vecIdx[l];
                            } else
                                break;
                        }
                        *(___wy.vec + l + ___wy.inc) = v;
                        *(___wy.vecIdx + l + ___wy.inc) = d;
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
                    i = lo + (int)((hi - lo) / ___wy.inc / 2) * ___wy.inc;
                    // Median of three on values; d, e, f hold the matching indices so each value's
                    // index moves to the same slot.
                    s = ___wy.vec[lo];
                    // Middle element rounded down to a multiple of inc.
                    t = ___wy.vec[i];
                    // Value at hi.
                    u = ___wy.vec[hi];
                    // Index of s.
                    d = ___wy.vecIdx[lo];
                    // Index of t.
                    e = ___wy.vecIdx[i];
                    // Index of u.
                    f = ___wy.vecIdx[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    ___wy.vec[i] = *(___wy.vec + lo + ___wy.inc);
                    // Index at lo + inc moves with its value into the mid slot.
                    ___wy.vecIdx[i] = *(___wy.vecIdx + lo + ___wy.inc);
                    // Same decision tree as the plain sort; each vec write has an index write of
                    // the matching letter.
                    if (s > t) { // test: NaN !
                        // s is largest and goes to hi with d.
                        if (s > u) { // test: NaN !
                            // Choose between u and t as median.
                            if (u > t) { // test: NaN !
                                // s > u > t
                                ___wy.vec[hi] = s;
                                // t goes to lo as sentinel.
                                ___wy.vec[lo] = t;
                                *(___wy.vec + lo + ___wy.inc) = u;
                                // d belongs to s.
                                ___wy.vecIdx[hi] = d;
                                // e belongs to t.
                                ___wy.vecIdx[lo] = e;
                                *(___wy.vecIdx + lo + ___wy.inc) = f;
                            } else {
                                // s > t > u
                                ___wy.vec[hi] = s;
                                // u is smallest and goes to lo.
                                ___wy.vec[lo] = u;
                                *(___wy.vec + lo + ___wy.inc) = t;
                                // d belongs to s.
                                ___wy.vecIdx[hi] = d;
                                // f belongs to u.
                                ___wy.vecIdx[lo] = f;
                                *(___wy.vecIdx + lo + ___wy.inc) = e;
                            }
                        } else {
                            // u > s > t
                            ___wy.vec[lo] = t;
                            *(___wy.vec + lo + ___wy.inc) = s;
                            // e for t at lo, d for s at lo + inc.
                            ___wy.vecIdx[lo] = e;
                            *(___wy.vecIdx + lo + ___wy.inc) = d;
                        }
                    } else if (t > u) { // test: NaN !
                        // t is largest and goes to hi.
                        ___wy.vec[hi] = t;
                        // e goes with t.
                        ___wy.vecIdx[hi] = e;
                        // If u is above s, s and d stay at lo.
                        if (u > s) { // test: NaN !
                            *(___wy.vec + lo + ___wy.inc) = u;
                            *(___wy.vecIdx + lo + ___wy.inc) = f;
                        } else {
                            // u <= s
                            *(___wy.vec + lo + ___wy.inc) = s;
                            *(___wy.vecIdx + lo + ___wy.inc) = d;
                            // u becomes the lo sentinel.
                            ___wy.vec[lo] = u;
                            // f goes with u.
                            ___wy.vecIdx[lo] = f;
                        }
                    } else { // u >= t
                        // s <= t <= u
                        *(___wy.vec + lo + ___wy.inc) = t;
                        *(___wy.vecIdx + lo + ___wy.inc) = e;
                    } // v_o is ready
                    // pivot is at Lo+Inc

                    p = ___wy.vec + lo + ___wy.inc;
                    // vec[hi] bounds the upward scan.
                    q = ___wy.vec + hi;
                    // Pivot value.
                    m = *p; // pivot
                    // f is reused for the pivot's index, since the pivot slot is overwritten at
                    // the end.
                    f = *(___wy.vecIdx + lo + ___wy.inc);
                    // Partition loop; equal values stop both scans.
                    while (true) {
                        // Bounded by vec[hi].
                        do
                            p += ___wy.inc;
                        while (*p < m); // test: NaN!
                        // Bounded by the pivot at lo + inc.
                        do
                            q -= ___wy.inc;
                        while (*q > m); // test: NaN!
                        // The scans have crossed.
                        if ((long)q < (long)p)
                            break;
                        // p - vec is the element offset, used on both arrays.
                        s = *p;
                        // Index saved before the swap.
                        e = *(___wy.vecIdx + (p - ___wy.vec));
                        *p = *q;
                        *q = s;
                        *(___wy.vecIdx + (p - ___wy.vec)) =
                            *(___wy.vecIdx + (q - ___wy.vec));
                        *(___wy.vecIdx + (q - ___wy.vec)) = e;
                    }
                    *(___wy.vec + lo + ___wy.inc) = *q;
                    *(___wy.vecIdx + lo + ___wy.inc) = *(___wy.vecIdx + (q - ___wy.vec));
                    *q = m;
                    *(___wy.vecIdx + (q - ___wy.vec)) = f;

                    // push the smaller part to stack
                    l = (int)(p - ___wy.vec);
                    // Lower part lo .. r - inc, upper part l .. hi.
                    r = (int)(q - ___wy.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + ___wy.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/___wy.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing.
                                Interlocked.Increment(ref s_threadCount);
                            // Boxed copy of w goes to the pool.
                            w.lo = l; w.hi = hi;
                            // Cached delegate.
                            if (pWC1 == null) pWC1 = new WaitCallback(___wy.bnq);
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
                        hi = r - ___wy.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+___wy.inc)/___wy.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                            // Counted before queueing.
                            Interlocked.Increment(ref s_threadCount);
                            // Lower part handed off.
                            w.lo = lo; w.hi = r - ___wy.inc;
                            // Second cached delegate.
                            if (pWC2 == null) pWC2 = new WaitCallback(___wy.bnr);
                            // Queued with a boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push order hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - ___wy.inc;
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
            #region wz wrapper
            // The wrapper holds vec, inc and the index pointer.
            var ___wz = new wz() { vec = vec, inc = inc, vecIdx = vecIdx };
            #endregion
            // Resets the shared static stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Short parts go to insertion sort.
                if (hi - lo < Settings.s_minimumQuicksortLength * ___wz.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + ___wz.inc; i <= hi; i += ___wz.inc) {
                        // Value to place.
                        v = ___wz.vec[i];
                        // Its index.
                        d = ___wz.vecIdx[i];
                        // Smaller values shift up with their indices.
                        for (l = i - ___wz.inc; l >= lo; l -= ___wz.inc) {
                            // Value compared against v.
                            u = ___wz.vec[l];
                            // Strict test keeps equal elements in place.
                            if (u < v) { // test: NaN !
                                *(___wz.vec + l + ___wz.inc) = u;
                                *(___wz.vecIdx + l + ___wz.inc) = ___wz.vecIdx[l];
                            } else
                                break;
                        }
                        *(___wz.vec + l + ___wz.inc) = v;
                        *(___wz.vecIdx + l + ___wz.inc) = d;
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
                    i = lo + (int)((hi - lo) / ___wz.inc / 2) * ___wz.inc;
                    // Median of three, reversed order.
                    s = ___wz.vec[lo];
                    // Middle element.
                    t = ___wz.vec[i];
                    // Value at hi.
                    u = ___wz.vec[hi];
                    // Index for s.
                    d = ___wz.vecIdx[lo];
                    // Index for t.
                    e = ___wz.vecIdx[i];
                    // Index for u.
                    f = ___wz.vecIdx[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    ___wz.vec[i] = *(___wz.vec + lo + ___wz.inc);
                    // Index at lo + inc moves with its value.
                    ___wz.vecIdx[i] = *(___wz.vecIdx + lo + ___wz.inc);
                    // s is smaller than t.
                    if (s < t) { // test: NaN !
                        // s is smallest and goes to hi.
                        if (s < u) { // test: NaN !
                            // Median choice.
                            if (u < t) { // test: NaN !
                                // s < u < t
                                ___wz.vec[hi] = s;
                                // t is largest and goes to lo.
                                ___wz.vec[lo] = t;
                                *(___wz.vec + lo + ___wz.inc) = u;
                                // d with s.
                                ___wz.vecIdx[hi] = d;
                                // e with t.
                                ___wz.vecIdx[lo] = e;
                                *(___wz.vecIdx + lo + ___wz.inc) = f;
                            } else {
                                // s < t < u
                                ___wz.vec[hi] = s;
                                // u is largest and goes to lo.
                                ___wz.vec[lo] = u;
                                *(___wz.vec + lo + ___wz.inc) = t;
                                // d with s.
                                ___wz.vecIdx[hi] = d;
                                // f with u.
                                ___wz.vecIdx[lo] = f;
                                *(___wz.vecIdx + lo + ___wz.inc) = e;
                            }
                        } else {
                            // u < s < t
                            ___wz.vec[lo] = t;
                            *(___wz.vec + lo + ___wz.inc) = s;
                            // e with t.
                            ___wz.vecIdx[lo] = e;
                            *(___wz.vecIdx + lo + ___wz.inc) = d;
                        }
                    } else if (t < u) { // test: NaN !
                        // t is smallest and goes to hi.
                        ___wz.vec[hi] = t;
                        // e with t.
                        ___wz.vecIdx[hi] = e;
                        // If u is below s, s stays at lo.
                        if (u < s) { // test: NaN !
                            *(___wz.vec + lo + ___wz.inc) = u;
                            *(___wz.vecIdx + lo + ___wz.inc) = f;
                        } else {
                            // u >= s
                            *(___wz.vec + lo + ___wz.inc) = s;
                            *(___wz.vecIdx + lo + ___wz.inc) = d;
                            // u becomes the lo sentinel.
                            ___wz.vec[lo] = u;
                            // f with u.
                            ___wz.vecIdx[lo] = f;
                        }
                    } else { // u <= t
                        // s >= t >= u
                        *(___wz.vec + lo + ___wz.inc) = t;
                        *(___wz.vecIdx + lo + ___wz.inc) = e;
                    } // v_o is ready
                    // pivot is at Lo+Inc

                    p = ___wz.vec + lo + ___wz.inc;
                    // vec[hi] bounds the upward scan.
                    q = ___wz.vec + hi;
                    // Pivot value.
                    m = *p; // pivot
                    // Pivot index, kept in f.
                    f = *(___wz.vecIdx + lo + ___wz.inc);
                    // Partition loop.
                    while (true) {
                        // Bounded by vec[hi].
                        do
                            p += ___wz.inc;
                        while (*p > m); // test: NaN!
                        // Bounded by the pivot.
                        do
                            q -= ___wz.inc;
                        while (*q < m); // test: NaN!
                        // The scans have crossed.
                        if ((long)q < (long)p)
                            break;
                        // Swap the values.
                        s = *p;
                        // Save the index before the swap.
                        e = *(___wz.vecIdx + (p - ___wz.vec));
                        *p = *q;
                        *q = s;
                        *(___wz.vecIdx + (p - ___wz.vec)) =
                            *(___wz.vecIdx + (q - ___wz.vec));
                        *(___wz.vecIdx + (q - ___wz.vec)) = e;
                    }
                    *(___wz.vec + lo + ___wz.inc) = *q;
                    *(___wz.vecIdx + lo + ___wz.inc) = *(___wz.vecIdx + (q - ___wz.vec));
                    *q = m;
                    *(___wz.vecIdx + (q - ___wz.vec)) = f;

                    // push the smaller part to stack
                    l = (int)(p - ___wz.vec);
                    // Lower part lo .. r - inc, upper part l .. hi.
                    r = (int)(q - ___wz.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + ___wz.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/___wz.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                            // Counted before queueing.
                            Interlocked.Increment(ref s_threadCount);
                            // Upper part queued.
                            w.lo = l; w.hi = hi;
                            // Cached delegate.
                            if (pWC1 == null) pWC1 = new WaitCallback(___wz.bns);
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
                        hi = r - ___wz.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+___wz.inc)/___wz.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                            // Counted before queueing.
                            Interlocked.Increment(ref s_threadCount);
                            // Lower part queued.
                            w.lo = lo; w.hi = r - ___wz.inc;
                            // Second cached delegate.
                            if (pWC2 == null) pWC2 = new WaitCallback(___wz.bnt);
                            // Boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Shared stack, created lazily.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - ___wz.inc;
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
            #region xa wrapper
            // The wrapper holds vec and inc for the callbacks.
            var ___xa = new xa() { vec = vec, inc = inc };
            #endregion
            // Resets the shared static stack.
            s_quickSortStackPos = -1;
            while (true) {
                // Short parts go to insertion sort.
                if (hi - lo < Settings.s_minimumQuicksortLength * ___xa.inc) {
                    // only few elements to sort
                    // use insertion sort and cycle
                    // if this was the last postponed sort: return
                    for (i = lo + ___xa.inc; i <= hi; i += ___xa.inc) {
                        // Value to place.
                        v = ___xa.vec[i];
                        // Larger elements shift up.
                        for (l = i - ___xa.inc; l >= lo; l -= ___xa.inc) {
                            // Compared value.
                            u = ___xa.vec[l];
                            // Written as u <= v then break, the same order as the strict shift in
                            // the short version.
                            if (u <= v) // test: NaN !
                                break;
                            *(___xa.vec + l + ___xa.inc) = u;
                        }
                        *(___xa.vec + l + ___xa.inc) = v;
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
                    i = lo + (int)((hi - lo) / ___xa.inc / 2) * ___xa.inc;
                    // Median of three.
                    s = ___xa.vec[lo];
                    // Middle element.
                    t = ___xa.vec[i];
                    // Value at hi.
                    u = ___xa.vec[hi];
                    // arrange the values at 'lo', 'mid' and 'high'
                    // by size. Ensuring good performance, especially 
                    // in the most frequent cases.
                    ___xa.vec[i] = *(___xa.vec + lo + ___xa.inc);
                    // s is larger than t.
                    if (s > t) { // test: NaN !
                        // s is largest and goes to hi.
                        if (s > u) { // test: NaN !
                            // Median choice.
                            if (u > t) { // test: NaN !
                                // s > u > t
                                ___xa.vec[hi] = s;
                                // t to lo.
                                ___xa.vec[lo] = t;
                                *(___xa.vec + lo + ___xa.inc) = u;
                            } else {
                                // s > t > u
                                ___xa.vec[hi] = s;
                                // u to lo.
                                ___xa.vec[lo] = u;
                                *(___xa.vec + lo + ___xa.inc) = t;
                            }
                        } else {
                            // u > s > t
                            ___xa.vec[lo] = t;
                            *(___xa.vec + lo + ___xa.inc) = s;
                        }
                    } else if (t > u) { // test: NaN !
                        // t is largest and goes to hi.
                        ___xa.vec[hi] = t;
                        // If u is above s, s stays at lo.
                        if (u > s) { // test: NaN !
                            *(___xa.vec + lo + ___xa.inc) = u;
                        } else {
                            // u <= s
                            *(___xa.vec + lo + ___xa.inc) = s;
                            // u is the lo sentinel.
                            ___xa.vec[lo] = u;
                        }
                    } else { // u >= t
                        *(___xa.vec + lo + ___xa.inc) = t;
                    } // v_o is ready

                    // Scans start here.
                    p = ___xa.vec + lo + ___xa.inc; 
                    // vec[hi] is the bound.
                    q = ___xa.vec + hi; 
                    // Pivot.
                    m = *p; // pivot
                    // Partition loop.
                    while (true) {
                        // Bounded by vec[hi].
                        do
                            p += ___xa.inc;
                        while (*p < m); // test: NaN!
                        // Bounded by the pivot.
                        do
                            q -= ___xa.inc;
                        while (*q > m); // test: NaN!
                        // The scans have crossed.
                        if ((long)q < (long)p)
                            break;
                        // Swap.
                        s = *p;
                        *p = *q;
                        *q = s;
                    }
                    *(___xa.vec + lo + ___xa.inc) = *q;
                    *q = m;

                    // push the smaller part to stack
                    l = (int)(p - ___xa.vec);
                    // Part bounds.
                    r = (int)(q - ___xa.vec);
                    // now check which part is smaller and which is larger
                    if (hi - l + ___xa.inc < r - lo) {
                        // lower part is bigger than upper part:
                        // may push upper part to stack
                        if (s_threadCount < 100 &&
                            (r-lo)/___xa.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing.
                                Interlocked.Increment(ref s_threadCount);
                            // Boxed copy of w.
                            w.lo = l; w.hi = hi;
                            // Cached delegate.
                            if (pWC1 == null) pWC1 = new WaitCallback(___xa.bnu);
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
                        hi = r - ___xa.inc;
                    } else {
                        // upper part is not smaller than lower part:
                        // may push lower part to stack
                        if (s_threadCount < 100 &&
                            (hi-l+___xa.inc)/___xa.inc > Settings.s_minParallelElement2Count) { // ok  to cycle
                                // Counted before queueing.
                                Interlocked.Increment(ref s_threadCount);
                            // Lower part queued.
                            w.lo = lo; w.hi = r - ___xa.inc;
                            // Second delegate.
                            if (pWC2 == null) pWC2 = new WaitCallback(___xa.bnv);
                            // Boxed copy of w.
                            ThreadPool.QueueUserWorkItem(pWC2, w);
                        } else {
                            // Shared stack.
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100]; 
                            // Push hi, then lo.
                            s_quickSortStackMT[++s_quickSortStackPos] = r - ___xa.inc;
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

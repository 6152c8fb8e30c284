/*
 * Sorts ulong and uint arrays in place, ascending or descending, optionally carrying an int index
 * array along so that each index stays with its value. The sort is an iterative quicksort that
 * hands some partitions to thread-pool workers. The public entry points check the range in debug
 * builds, pin the arrays, count the caller into the shared s_threadCount and run the matching
 * worker routine. They then spin until that counter falls to zero, so every queued partition is
 * done before the pins are released. Each worker routine loops: a short range gets insertion sort,
 * and a longer one gets a median-of-three pivot and a two-pointer partition, after which one part
 * is queued to the ThreadPool or pushed on s_quickSortStackMT while the loop goes on with the
 * other. All routines touch only positions lo, lo + inc, ..., hi, so inc selects a strided slice
 * of the array.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ILNumerics;

#pragma warning disable 1591
// disable XML-Doc warnings originating from not being exported



namespace ILNumerics.Misc
{
    /// <summary>
    /// This class provides a thread-aware, very fast Quick-Sort implementation. 
    /// </summary>
    public partial class ILQuickSort
    {
        /// <summary>
        /// Sorts the ulong elements at lo, lo + inc, ..., hi ascending and applies the same moves
        /// to idxP, so idxP[p] keeps naming the value now at vecP[p]. It returns only after every
        /// worker started for this sort has decremented the shared counter.
        /// </summary>
        public unsafe static void QuickSortAscIDXMT(ulong[] vecP, int[] idxP, int lo, int hi, int inc)
        {
            // These checks run only in debug builds; a release build passes a bad lo, hi or too
            // short array straight to pointer code, so callers must keep lo <= hi < length.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // The test is on the whole array length, not on hi - lo. A one-element array returns
            // at once, while a range with lo == hi falls through and is finished by the
            // insertion-sort branch without moving anything.
            if (vecP.Length < 2) return;
            int[] quicksortStackTemp = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // Pinning keeps both arrays at fixed addresses while raw pointers, including those
            // captured by worker delegates on pool threads, write into them; the pins last only
            // until the closing brace.
            fixed (int* idxPF = idxP)
                fixed (ulong* vecPF = vecP)
                {
                    // The count rises by 1 for the calling thread. Workers add to it before they
                    // are queued and subtract when they are done.
                    Interlocked.Increment(ref s_threadCount);
                    // The caller itself sorts the whole range; workers are only spawned from
                    // inside this call when a part is large enough.
                    ILQuickSort.QuickSortAscIDX_ITMT_noNaN(vecPF, idxPF, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    // Waits on this thread until the shared counter reaches zero, which needs the
                    // caller's own decrement and every worker's decrement. Staying inside the
                    // fixed blocks here keeps the arrays pinned for the workers still running.
                    SpinWait.SpinUntil(delegate() { return s_threadCount <= 0; });
                }
        }

        /// <summary>
        /// MT quicksort desc for ulong with indices - no IEEE754 logic (!!)
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="lo"></param>
        /// <param name="hi"></param>
        public unsafe static void QuickSortDescIDXMT(ulong[] vecP, int[] idxP, int lo, int hi, int inc)
        {
            // Same contract as the ascending index variant, but the values end in descending
            // order; the index array is permuted in the same way.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // A one-element array returns at once; other ranges, even lo == hi, go through the
            // worker routine.
            if (vecP.Length < 2) return;
            int[] quicksortStackTemp = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // Pins both arrays so that the pointers used here and in queued workers stay valid
            // until the wait below has seen all workers finish.
            fixed (int* idxPF = idxP)
                fixed (ulong* vecPF = vecP)
                {
                    Interlocked.Increment(ref s_threadCount);
                    // Runs the descending index sort for the full range on the calling thread,
                    // after counting this thread in s_threadCount.
                    ILQuickSort.QuickSortDescIDX_ITMT_noNaN(vecPF, idxPF, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    // Blocks until s_threadCount is zero or less; without this wait the method
                    // could return, and the arrays be unpinned, while pool threads still write
                    // through captured pointers.
                    SpinWait.SpinUntil(delegate() { return s_threadCount <= 0; });
                }
        }

        /// <summary>
        /// Sorts vec[lo], vec[lo + inc], ..., vec[hi] ascending without an index array. Instead of
        /// recursing, it keeps one range in lo and hi and loops: after partitioning it gives one
        /// part away, to a pool worker or to s_quickSortStackMT, and keeps the other. When a short
        /// range has been insertion-sorted it pops the next pushed range, and it returns once the
        /// stack is empty.
        /// </summary>
        unsafe static void QuickSortAsc_ITMT_noNaN(ulong* vec, int lo, int hi, int inc)
        {
            int i;
            // The pop code compares against zero and the push code pre-increments, so the first
            // pushed value lands at slot 0.
            s_quickSortStackPos = -1; // top of local stack for current thread
            ulong* cp, ep;
            ulong v;
            // One holder object is filled with lo and hi each time a part is queued and is passed
            // as the callback's state.
            ILQuickSortQueueItemData qsItem = new ILQuickSortQueueItemData();
            // The two delegates are built on first use and then reused for later queued parts of
            // this call; each captures vec and inc.
            WaitCallback threadCallback1 = null;
            WaitCallback threadCallback2 = null;

            while (true)
            {
                // Chooses insertion sort when the index span is below the threshold times inc. For
                // example, with inc = 2, lo = 0 and hi = 18 (ten elements) the span is 18, so this
                // branch is taken only if the threshold times 2 exceeds 18.
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    #region short length sortings
                    // Strided insertion sort: each element is lifted out and larger ones are
                    // shifted one stride up until its slot is found. For 3, 1, 2 with inc = 1, the
                    // 1 moves past 3 to give 1, 3, 2, then the 2 moves past 3 and stops at 1,
                    // giving 1, 2, 3.
                    for (i = lo + inc; i <= hi; i += inc)
                    {
                        v = vec[i];
                        int j = i - inc;
                        for (; j >= lo; j -= inc)
                        {
                            ulong tmp = vec[j];
                            // Stopping on equal values keeps equal elements in their current order
                            // within this pass and ends the shift early.
                            if (tmp <= v)
                                break;
                            vec[j + inc] = tmp;
                        }
                        // j stopped one stride below the free slot, either at an element <= v or
                        // at lo - inc, so j + inc is where v belongs.
                        vec[j + inc] = v;
                    }
                    // Once the local stack is empty the method returns; for a worker, the delegate
                    // then decrements the counter.
                    if (s_quickSortStackPos < 0) break;
                    // Ranges are pushed hi first, then lo, so the first pop yields lo and the
                    // second hi.
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                    #endregion
                }
                else
                {
                    #region quick sort
                    // compute pivot element
                    //   -> create medium element and sort
                    // const preparations
                    int m = lo + ((hi - lo) / inc / 2) * inc;
                    // m is the middle position rounded down to a multiple of inc from lo, so it
                    // lies on the stride; with lo = 0, hi = 20 and inc = 2 it is 0 + (20 / 2 / 2)
                    // * 2 = 10. The three samples are read before any slot is overwritten.
                    ulong fc = vec[lo],
                        md = vec[m],
                        fe = vec[hi];
                    // The value at lo + inc is parked in m's old slot, because lo + inc is about
                    // to receive the median as pivot and m's value is already saved in md.
                    vec[m] = vec[lo + inc];
                    // sorting  ((*lo) ? (*m) ? (*hi))
                    //          'fc' smallest element lo
                    //          'md' medium element m
                    //          'fe' largest element hi
                    if (fc > md)
                    {
                        if (fc > fe)
                        { // lo > hi -> lo is largest
                            // The branches write the three samples back so that vec[lo] holds the
                            // smallest, vec[lo + inc] the median and vec[hi] the largest; slots
                            // left unwritten already hold the right value. For fc = 7, md = 3 and
                            // fe = 5 this branch stores 3 at lo, 5 at lo + inc and 7 at hi.
                            if (fe > md) // sort ((*md) ? (*hi) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = md;
                                vec[lo + inc] = fe;
                            }
                            else // sort ((*hi) ? (*md) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = fe;
                                vec[lo + inc] = md;
                            }
                        }
                        else
                        { //sort ((*lo) ? (*hi))
                            vec[lo] = md;
                            vec[lo + inc] = fc;
                        }
                    }
                    else
                    { // sort ((*md) ? (*lo) ? (*hi))
                        // When md is not below fc, fc is already the smallest unless fe is
                        // smaller, so lo is rewritten only in the inner else.
                        if (md > fe)
                        { // sort lo ? (*hi) ? (*lo) ? (*md)
                            vec[hi] = md;
                            if (fe > fc) // sort ((*lo) ? (*hi) ? (*md))
                                vec[lo + inc] = fe;
                            else
                            {
                                // sort ((*hi) ? (*lo) ? (*md))
                                vec[lo + inc] = fc;
                                vec[lo] = fe;
                            }
                        }
                        else // sort ((*lo) ? (*md) ? (*hi))
                            vec[lo + inc] = md;
                    }
                    // Partitioning starts with cp at the pivot slot and ep at hi; both pointers
                    // step by inc, and v holds the median pivot.
                    cp = vec + lo + inc;
                    ep = vec + hi;
                    v = *cp;
                    // partitioning
                    while (true)
                    {
                        // No bounds check is needed: vec[hi] is >= v, so the forward scan stops
                        // there at the latest, and vec[lo] is <= v, so the backward scan stops at
                        // lo. Both scans also stop on values equal to the pivot, so equal values
                        // get swapped and spread over both sides.
                        do { cp += inc; } while (*cp < v);
                        do { ep -= inc; } while (*ep > v);
                        // Once the pointers have crossed, every position up to ep holds values <=
                        // v and every position from cp on holds values >= v.
                        if (ep < cp)
                            break;
                        fc = *cp;
                        *cp = *ep;
                        *ep = fc;
                    }
                    // Moves the element at ep into the pivot slot and drops the pivot into ep, its
                    // final sorted position, which no later step touches.
                    vec[lo + inc] = *ep;
                    *ep = v;
                    // j is the first position of the right part and k the pivot's position, both
                    // as element offsets from vec; the parts to sort next are lo..k - inc and
                    // j..hi.
                    int j = (int)(cp - vec);
                    int k = (int)(ep - vec);
                    // recursion
                    if (hi - j + inc < k - lo)
                    {
                        // The outer test compares the right part's span with the left part's; when
                        // the right one is smaller it is given away and this thread keeps the
                        // left. For lo = 0, hi = 20, inc = 1, k = 6 and j = 7, the value 20 - 7 +
                        // 1 = 14 is not below 6, so the else branch gives away 0..5 and keeps
                        // 7..20. A worker is used only while fewer than 100 threads are counted
                        // and (k - lo) / inc, the stride count of the part kept here, exceeds
                        // Settings.s_minParallelElement2Count.
                        if (s_threadCount < 100 && ((k - lo) / inc > Settings.s_minParallelElement2Count))
                        {
                            // The count goes up before queuing so that the caller's wait cannot
                            // see zero in the gap before the worker starts.
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = j;
                            qsItem.hi = hi;
                            // The worker sorts its range with this same routine, which resets the
                            // stack position and may queue more workers, and then decrements the
                            // counter.
                            if (threadCallback1 == null) threadCallback1 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortAsc_ITMT_noNaN(vec, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            // The holder is passed as the state object; the worker reads lo and hi
                            // from it when it runs.
                            ThreadPool.QueueUserWorkItem(threadCallback1, qsItem);
                        }
                        else
                        {
                            // The stack is allocated on first push with 100 slots, room for 50
                            // ranges. hi is pushed before the lower bound so the pop gets them
                            // back in lo, hi order.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                        }
                        // This thread continues on the left part, ending one stride below the
                        // pivot.
                        hi = k - inc;
                    }
                    else
                    {
                        // Here the left part is the smaller or equal one and is given away; the
                        // size test uses (hi - j + inc) / inc, the element count of the right part
                        // kept by this thread.
                        if (s_threadCount < 100 && ((hi - j + inc) / inc > Settings.s_minParallelElement2Count))
                        {
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = lo;
                            qsItem.hi = k - inc;
                            if (threadCallback2 == null) threadCallback2 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortAsc_ITMT_noNaN(vec, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback2, qsItem);
                        }
                        else
                        {
                            // Pushes the left range, upper bound first, for a later pop when a
                            // short range finishes.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // This thread continues with the right part, starting at the first
                        // position past the crossing point.
                        lo = j;
                    }
                    // next partition
                    #endregion
                }
            }

        }

        /// <summary>
        /// Descending twin of the ascending ulong routine: same loop, stack and worker hand-off,
        /// with every value comparison reversed so the largest values end at lo.
        /// </summary>
        unsafe static void QuickSortDesc_ITMT_noNaN(ulong* vec, int lo, int hi, int inc)
        {
            int i;
            // -1 marks the local stack empty, so the first short range ends the call unless a
            // range has been pushed.
            s_quickSortStackPos = -1;
            ulong* cp, ep;
            ulong v;
            ILQuickSortQueueItemData qsItem = new ILQuickSortQueueItemData();
            WaitCallback threadCallback1 = null;
            WaitCallback threadCallback2 = null;
            while (true)
            {
                // Same threshold as the ascending routine: a span below the setting times inc goes
                // to insertion sort.
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    #region short length sortings
                    for (i = lo + inc; i <= hi; i += inc)
                    {
                        v = vec[i];
                        int j = i - inc;
                        for (; j >= lo; j -= inc)
                        {
                            ulong tmp = vec[j];
                            // Shifting stops at the first element that is greater or equal, so
                            // larger values stay in front and equal values keep their order.
                            if (tmp >= v)
                                break;
                            vec[j + inc] = tmp;
                        }
                        vec[j + inc] = v;
                    }
                    // Returns when no pushed range is left.
                    if (s_quickSortStackPos < 0) break;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                    #endregion
                }
                else
                {
                    #region quick sort
                    // compute pivot element
                    //   -> create medium element and sort
                    // const preparations
                    int m = lo + ((hi - lo) / inc / 2) * inc;
                    // Same sampling at lo, the stride-aligned middle and hi as the ascending
                    // routine; here the branches leave the largest sample at lo, the median at lo
                    // + inc and the smallest at hi.
                    ulong fc = vec[lo],
                        md = vec[m],
                        fe = vec[hi];
                    // Frees lo + inc for the pivot by saving its value in m's slot.
                    vec[m] = vec[lo + inc];
                    // sorting  ((*lo) ? (*m) ? (*hi))
                    //          'fc' smallest element lo
                    //          'md' medium element m
                    //          'fe' largest element hi
                    if (fc < md)
                    {
                        if (fc < fe)
                        { // lo > hi -> lo is largest
                            // For fc = 3, md = 7 and fe = 5 this path stores 7 at lo, 5 at lo +
                            // inc and 3 at hi, the reverse of the ascending layout.
                            if (fe < md) // sort ((*md) ? (*hi) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = md;
                                vec[lo + inc] = fe;
                            }
                            else // sort ((*hi) ? (*md) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = fe;
                                vec[lo + inc] = md;
                            }
                        }
                        else
                        { //sort ((*lo) ? (*hi))
                            vec[lo] = md;
                            vec[lo + inc] = fc;
                        }
                    }
                    else
                    { // sort ((*md) ? (*lo) ? (*hi))
                        if (md < fe)
                        { // sort lo ? (*hi) ? (*lo) ? (*md)
                            vec[hi] = md;
                            if (fe < fc) // sort ((*lo) ? (*hi) ? (*md))
                                vec[lo + inc] = fe;
                            else
                            {
                                // sort ((*hi) ? (*lo) ? (*md))
                                vec[lo + inc] = fc;
                                vec[lo] = fe;
                            }
                        }
                        else // sort ((*lo) ? (*md) ? (*hi))
                            vec[lo + inc] = md;
                    }
                    // Scans start at the pivot slot and at hi and move toward each other in steps
                    // of inc.
                    cp = vec + lo + inc;
                    ep = vec + hi;
                    v = *cp;
                    // partitioning
                    while (true)
                    {
                        do
                        {
                            // The forward scan skips values greater than the pivot; vec[hi], the
                            // smallest sample, stops it at the latest.
                            cp += inc;
                        } while (*cp > v);
                        do
                        {
                            // The backward scan skips values below the pivot and stops at lo at
                            // the latest, since vec[lo] holds the largest sample.
                            ep -= inc;
                        } while (*ep < v);
                        // After crossing, positions up to ep hold values >= v and positions from
                        // cp on hold values <= v.
                        if (ep < cp)
                            break;
                        fc = *cp;
                        *cp = *ep;
                        *ep = fc;
                    }
                    // Places the pivot at ep, its final slot in descending order.
                    vec[lo + inc] = *ep;
                    *ep = v;
                    // j and k are element offsets of the right part's start and of the pivot.
                    int j = (int)((cp - vec));
                    int k = (int)((ep - vec));
                    // recursion
                    if (hi - j + inc < k - lo)
                    {
                        // Gives away the right part j..hi when its span is smaller than the left
                        // part's. A worker is used only below 100 counted threads and when (k -
                        // lo) / inc exceeds the parallel threshold; otherwise the range is pushed.
                        if (s_threadCount < 100 && ((k - lo) / inc > Settings.s_minParallelElement2Count))
                        {
                            // Counted before queuing so the entry point's wait cannot pass while
                            // the item is still pending.
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = j;
                            qsItem.hi = hi;
                            // Built once per call; the worker runs the descending routine on its
                            // range and then decrements the counter.
                            if (threadCallback1 == null) threadCallback1 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortDesc_ITMT_noNaN(vec, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback1, qsItem);
                        }
                        else
                        {
                            // Lazy 100-slot allocation, then hi and the lower bound are pushed in
                            // the order the pop expects.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                        }
                        // Continues here with lo..k - inc.
                        hi = k - inc;
                    }
                    else
                    {
                        // Gives away the left part lo..k - inc; the size test uses the right
                        // part's element count.
                        if (s_threadCount < 100 && ((hi - j + inc) / inc > Settings.s_minParallelElement2Count))
                        {
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = lo;
                            qsItem.hi = k - inc;
                            if (threadCallback2 == null) threadCallback2 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortDesc_ITMT_noNaN(vec, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback2, qsItem);
                        }
                        else
                        {
                            // Upper bound first, lower bound second.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // Continues here with j..hi.
                        lo = j;
                    }
                    // next partition
                    #endregion
                }
            }
        }

        /// <summary>
        /// QuickSort asc ulong with indices
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="vecIdx"></param>
        /// <param name="lo"></param>
        /// <param name="hi"></param>
        unsafe static void QuickSortAscIDX_ITMT_noNaN(ulong* vec, int* vecIdx, int lo, int hi, int inc)
        {
            // Moves each vecIdx entry together with its value throughout. It differs from the
            // plain routine in using integer positions instead of pointers for the partition scans
            // and in reusing i and j: j first holds the middle position, then the backward scan
            // position.
            int i;
            s_quickSortStackPos = -1; // top of local stack for current thread
            ulong f;
            int cI, j, k;
            ILQuickSortQueueItemData qsItem = new ILQuickSortQueueItemData();
            WaitCallback threadCallback1 = null;
            WaitCallback threadCallback2 = null;

            while (true)
            {
                // Short spans, below the threshold times inc, take the insertion sort below.
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    #region short length sortings
                    // Each step lifts a value and its index together and shifts larger entries,
                    // with their indices, one stride up.
                    for (i = lo + inc; i <= hi; i += inc)
                    {
                        f = vec[i];
                        cI = vecIdx[i];
                        j = i - inc;
                        for (; j >= lo; j -= inc)
                        {
                            ulong tmp = vec[j];
                            // An equal value stops the shift, so equal values, and the indices
                            // paired with them, keep their order within this pass.
                            if (tmp <= f)
                                break;
                            vec[j + inc] = tmp;
                            vecIdx[j + inc] = vecIdx[j];
                        }
                        vec[j + inc] = f;
                        // Writes the lifted value and its index into the same slot, restoring the
                        // pairing.
                        vecIdx[j + inc] = cI;
                    }
                    // When nothing is on the local stack the routine returns.
                    if (s_quickSortStackPos < 0) break;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                    #endregion
                }
                else
                {
                    #region quick sort
                    // compute pivot element
                    //   -> create medium element and sort
                    // const preparations
                    j = lo + ((hi - lo) / inc / 2) * inc;
                    // j here is the stride-aligned middle position; for example lo = 4, hi = 16
                    // and inc = 2 give 4 + (12 / 2 / 2) * 2 = 10. All three values and their
                    // indices are read before any slot is written.
                    ulong fc = vec[lo],
                        md = vec[j],
                        fe = vec[hi];
                    // The middle index is saved before the middle slot, value and index, is
                    // overwritten with the entry at lo + inc, which is freed to hold the pivot.
                    var iCd = vecIdx[j];
                    vec[j] = vec[lo + inc];
                    var iCc = vecIdx[lo];
                    var iCe = vecIdx[hi];
                    // Completes the move of the lo + inc entry into the middle slot, so no index
                    // is lost.
                    vecIdx[j] = vecIdx[lo + inc];
                    // sorting  ((*lo) ? (*m) ? (*hi))
                    //          'fc' smallest element lo
                    //          'md' medium element m
                    //          'fe' largest element hi
                    if (fc > md)
                    {
                        if (fc > fe)
                        { // lo > hi -> lo is largest
                            if (fe > md) // sort ((*md) ? (*hi) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = md;
                                vec[lo + inc] = fe;

                                // Each value write has a matching index write from iCc, iCd or
                                // iCe, the indices read from lo, the middle and hi, so the indices
                                // follow the same three-way reordering.
                                vecIdx[hi] = iCc;
                                vecIdx[lo] = iCd;
                                vecIdx[lo + inc] = iCe;
                            }
                            else // sort ((*hi) ? (*md) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = fe;
                                vec[lo + inc] = md;

                                vecIdx[hi] = iCc;
                                vecIdx[lo] = iCe;
                                vecIdx[lo + inc] = iCd;
                            }
                        }
                        else
                        { //sort ((*lo) ? (*hi))
                            vec[lo] = md;
                            vec[lo + inc] = fc;

                            vecIdx[lo] = iCd;
                            vecIdx[lo + inc] = iCc;
                        }
                    }
                    else
                    { // sort ((*md) ? (*lo) ? (*hi))
                        if (md > fe)
                        { // sort lo ? (*hi) ? (*lo) ? (*md)

                            // The largest sample md goes to hi together with its index iCd.
                            vec[hi] = md; vecIdx[hi] = iCd;
                            if (fe > fc) // sort ((*lo) ? (*hi) ? (*md))
                            {
                                vec[lo + inc] = fe;
                                vecIdx[lo + inc] = iCe;
                            }
                            else
                            {
                                // sort ((*hi) ? (*lo) ? (*md))
                                vec[lo + inc] = fc;
                                vec[lo] = fe;

                                vecIdx[lo + inc] = iCc;
                                vecIdx[lo] = iCe;

                            }
                        }
                        else // sort ((*lo) ? (*md) ? (*hi))
                        {
                            vec[lo + inc] = md;
                            vecIdx[lo + inc] = iCd;
                        }
                    }
                    // i and j are now reused as the forward and backward scan positions; fc and cI
                    // hold the pivot value and its index.
                    i = lo + inc;
                    j = hi;
                    fc = vec[lo + inc];
                    cI = vecIdx[lo + inc];

                    // partitioning
                    while (true)
                    {
                        // The median layout bounds both scans: vec[hi] >= pivot stops i and
                        // vec[lo] <= pivot stops j, so no range check is needed.
                        do { i += inc; } while (vec[i] < fc);
                        do { j -= inc; } while (vec[j] > fc);
                        // Crossing ends the scan, with values <= pivot up to j and values >= pivot
                        // from i on.
                        if (j < i)
                            break;
                        // Swaps the two out-of-place values and their indices together; k is only
                        // a temporary here.
                        f = vec[i];
                        k = vecIdx[i];
                        vec[i] = vec[j];
                        vec[j] = f;
                        vecIdx[i] = vecIdx[j];
                        vecIdx[j] = k;

                    }
                    // Puts the pivot and its index at j, their final slot.
                    vec[lo + inc] = vec[j];
                    vec[j] = fc;
                    vecIdx[lo + inc] = vecIdx[j];
                    vecIdx[j] = cI;

                    // recursion
                    if (hi - i + inc < j - lo)
                    {
                        // When the right part i..hi spans less than the left part, the right part
                        // is given away. It goes to a worker if fewer than 100 threads are counted
                        // and (j - lo) / inc exceeds the parallel threshold, and onto the local
                        // stack otherwise.
                        if (s_threadCount < 100 && ((j - lo) / inc > Settings.s_minParallelElement2Count))
                        {
                            // Incrementing before the item is queued keeps the entry point's wait
                            // from finishing early.
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = i;
                            qsItem.hi = hi;
                            // Worker delegates capture both pointers and inc; each runs this
                            // routine on its range and decrements the counter when done.
                            if (threadCallback1 == null) threadCallback1 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback1, qsItem);

                        }
                        else
                        {
                            // Pushes hi, then i, matching the pop order of lo then hi.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = i;
                        }
                        // Continues with the left part lo..j - inc.
                        hi = j - inc;
                    }
                    else
                    {
                        // Otherwise the left part is given away; the thread test uses (hi - i +
                        // inc) / inc, the size of the right part kept here.
                        if (s_threadCount < 100 && ((hi - i + inc) / inc > Settings.s_minParallelElement2Count))
                        {
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = lo;
                            qsItem.hi = j - inc;
                            if (threadCallback2 == null) threadCallback2 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback2, qsItem);

                        }
                        else
                        {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            // Pushes the left range, upper bound first.
                            s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // Continues with the right part.
                        lo = i;
                    }
                    // next partition
                    #endregion
                }
            }
        }

        /// <summary>
        /// QuickSort (DESC) ulong with indices
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="vecIdx"></param>
        /// <param name="lo"></param>
        /// <param name="hi"></param>
        unsafe static void QuickSortDescIDX_ITMT_noNaN(ulong* vec, int* vecIdx, int lo, int hi, int inc)
        {
            // Descending counterpart of the ascending index routine. Values and their indices move
            // together, but the median layout, the insertion shift and the partition scans use
            // reversed comparisons, so the largest value ends at lo.
            int i;
            s_quickSortStackPos = -1; // top of local stack for current thread
            ulong f;
            int cI, j, k;
            ILQuickSortQueueItemData qsItem = new ILQuickSortQueueItemData();
            WaitCallback threadCallback1 = null;
            WaitCallback threadCallback2 = null;
            while (true)
            {
                // A span below the threshold times inc gets insertion sort, then a pop or a
                // return.
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    #region short length sortings
                    for (i = lo + inc; i <= hi; i += inc)
                    {
                        f = vec[i];
                        cI = vecIdx[i];
                        j = i - inc;
                        for (; j >= lo; j -= inc)
                        {
                            ulong tmp = vec[j];
                            // The shift stops at the first entry that is >= the lifted value,
                            // placing larger values first while equal ones keep their order.
                            if (tmp >= f)
                                break;
                            vec[j + inc] = tmp;
                            vecIdx[j + inc] = vecIdx[j];
                        }
                        vec[j + inc] = f;
                        vecIdx[j + inc] = cI;
                    }
                    // Returns when the local stack is empty.
                    if (s_quickSortStackPos < 0) break;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue; // next partition;
                    #endregion
                }
                else
                {
                    #region quick sort
                    // compute pivot element
                    //   -> create medium element and sort
                    // const preparations
                    j = lo + ((hi - lo) / inc / 2) * inc;
                    // Samples at lo, the stride-aligned middle j and hi; after the branches the
                    // largest is at lo, the median at lo + inc and the smallest at hi, each with
                    // its own index.
                    ulong fc = vec[lo],
                        md = vec[j],
                        fe = vec[hi];
                    var iCd = vecIdx[j];
                    vec[j] = vec[lo + inc];
                    var iCc = vecIdx[lo];
                    var iCe = vecIdx[hi];
                    // Moves the lo + inc entry and its index into the middle slot, freeing lo +
                    // inc for the pivot.
                    vecIdx[j] = vecIdx[lo + inc];
                    // sorting  ((*lo) ? (*m) ? (*hi))
                    //          'fc' smallest element lo
                    //          'md' medium element m
                    //          'fe' largest element hi
                    if (fc < md)
                    {
                        if (fc < fe)
                        { // lo > hi -> lo is largest
                            // For fc = 2, md = 9 and fe = 4 with indices a, b and c, this path
                            // writes 9 with b at lo, 4 with c at lo + inc and 2 with a at hi.
                            if (fe < md) // sort ((*md) ? (*hi) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = md;
                                vec[lo + inc] = fe;
                                vecIdx[hi] = iCc;
                                vecIdx[lo] = iCd;
                                vecIdx[lo + inc] = iCe;
                            }
                            else // sort ((*hi) ? (*md) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = fe;
                                vec[lo + inc] = md;
                                vecIdx[hi] = iCc;
                                vecIdx[lo] = iCe;
                                vecIdx[lo + inc] = iCd;
                            }
                        }
                        else
                        { //sort ((*lo) ? (*hi))
                            vec[lo] = md;
                            vec[lo + inc] = fc;
                            vecIdx[lo] = iCd; vecIdx[lo + inc] = iCc;
                        }
                    }
                    else
                    { // sort ((*md) ? (*lo) ? (*hi))
                        if (md < fe)
                        { // sort lo ? (*hi) ? (*lo) ? (*md)
                            // The smallest sample md goes to hi with its index.
                            vec[hi] = md; vecIdx[hi] = iCd;

                            if (fe < fc) // sort ((*lo) ? (*hi) ? (*md))
                            {
                                vec[lo + inc] = fe;
                                vecIdx[lo + inc] = iCe;
                            }
                            else
                            {
                                // sort ((*hi) ? (*lo) ? (*md))
                                vec[lo + inc] = fc;
                                vec[lo] = fe;
                                vecIdx[lo + inc] = iCc; vecIdx[lo] = iCe;
                            }
                        }
                        else // sort ((*lo) ? (*md) ? (*hi))
                        {
                            vec[lo + inc] = md;
                            vecIdx[lo + inc] = iCd;
                        }
                    }
                    // The scan positions start at the pivot slot and at hi; fc and cI now hold the
                    // pivot value and index.
                    i = lo + inc;
                    j = hi;
                    fc = vec[lo + inc];
                    cI = vecIdx[lo + inc];

                    // partitioning
                    while (true)
                    {
                        // Skips values above the pivot; the smallest sample at hi ends the scan at
                        // the latest.
                        do { i += inc; } while (vec[i] > fc);
                        // Skips values below the pivot; the largest sample at lo ends the scan at
                        // the latest.
                        do { j -= inc; } while (vec[j] < fc);
                        if (j < i)
                            break;
                        f = vec[i];
                        k = vecIdx[i];
                        vec[i] = vec[j];
                        vec[j] = f;
                        vecIdx[i] = vecIdx[j];
                        vecIdx[j] = k;
                    }
                    // Moves the entry at j into the pivot slot and puts the pivot and its index at
                    // j.
                    vec[lo + inc] = vec[j];
                    vec[j] = fc;
                    vecIdx[lo + inc] = vecIdx[j];
                    vecIdx[j] = cI;

                    // recursion
                    if (hi - i + inc < j - lo)
                    {
                        // The right part i..hi is given away when it is smaller. It goes to a
                        // worker only below 100 counted threads and when (j - lo) / inc exceeds
                        // the parallel threshold; otherwise it is pushed.
                        if (s_threadCount < 100 && ((j - lo) / inc > Settings.s_minParallelElement2Count))
                        {
                            // Counted before queuing so the caller's spin wait stays blocked until
                            // this part is sorted.
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = i;
                            qsItem.hi = hi;
                            // Created once per call and reused; it runs the descending index
                            // routine on the item's range, then decrements the counter.
                            if (threadCallback1 == null) threadCallback1 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback1, qsItem);
                        }
                        else
                        {
                            // hi then i, so the pop yields i as lo and hi as hi.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = i;
                        }
                        // Keeps lo..j - inc here.
                        hi = j - inc;
                    }
                    else
                    {
                        // The left part lo..j - inc is given away instead; the worker test uses
                        // the stride count of the right part.
                        if (s_threadCount < 100 && ((hi - i + inc) / inc > Settings.s_minParallelElement2Count))
                        {
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = lo;
                            qsItem.hi = j - inc;
                            if (threadCallback2 == null) threadCallback2 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback2, qsItem);
                        }
                        else
                        {
                            // Lazy stack, upper bound pushed first.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // Keeps i..hi here.
                        lo = i;
                    }
                    // next partition
                    #endregion
                }
            }
        }
        #region unsigned integer
        /// <summary>
        /// Sorts the uint elements at lo, lo + inc, ..., hi ascending without indices and returns
        /// after every worker counted in s_threadCount has finished.
        /// </summary>
        public unsafe static void QuickSortAscMT(uint[] vecP, int lo, int hi, int inc)
        {
            // Debug-only checks; release builds rely on the caller for valid bounds.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Only an array shorter than two elements returns early.
            if (vecP.Length < 2) return;
            // Pins the array so the pointer given to the worker routine and captured by its
            // workers stays valid until the wait completes.
            fixed (uint* vecPF = vecP)
            {
                Interlocked.Increment(ref s_threadCount);
                // Counts the caller, sorts on this thread, then uncounts it, so the wait below
                // ends once all workers have decremented.
                ILQuickSort.QuickSortAsc_ITMT_noNaN(vecPF, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount);
                // Spins until the counter is zero or below, keeping the pin in place for workers
                // still writing.
                SpinWait.SpinUntil(delegate() { return s_threadCount <= 0; });
            }
        }

        /// <summary>
        /// MT quicksort desc for uint - no IEEE754 logic (!!)
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="lo"></param>
        /// <param name="hi"></param>
        public unsafe static void QuickSortDescMT(uint[] vecP, int lo, int hi, int inc)
        {
            // Descending uint sort over the strided range; the checks and early return match the
            // ascending version.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            // The pin must outlast every worker, so the wait stays inside this block.
            fixed (uint* vecPF = vecP)
            {
                Interlocked.Increment(ref s_threadCount);
                // Sorts on the calling thread between the increment and decrement of the shared
                // counter.
                ILQuickSort.QuickSortDesc_ITMT_noNaN(vecPF, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount);
                // Returns only after the counter has dropped to zero or below.
                SpinWait.SpinUntil(delegate() { return s_threadCount <= 0; });
            }
        }

        /// <summary>
        /// Ascending uint sort that permutes idxP along with the values, with the same pinning,
        /// counting and waiting as the ulong index version.
        /// </summary>
        public unsafe static void QuickSortAscIDXMT(uint[] vecP, int[] idxP, int lo, int hi, int inc)
        {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Early return only for arrays with fewer than two elements.
            if (vecP.Length < 2) return;
            int[] quicksortStackTemp = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // Both arrays are pinned for the whole sort, including the wait for workers.
            fixed (int* idxPF = idxP)
                fixed (uint* vecPF = vecP)
                {
                    Interlocked.Increment(ref s_threadCount);
                    // Sorts the range on this thread with the uint index routine; large parts may
                    // be queued to pool threads from there.
                    ILQuickSort.QuickSortAscIDX_ITMT_noNaN(vecPF, idxPF, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    // Waits for every counted thread to finish before the arrays are unpinned.
                    SpinWait.SpinUntil(delegate() { return s_threadCount <= 0; });
                }
        }

        /// <summary>
        /// MT quicksort desc for uint with indices - no IEEE754 logic (!!)
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="lo"></param>
        /// <param name="hi"></param>
        public unsafe static void QuickSortDescIDXMT(uint[] vecP, int[] idxP, int lo, int hi, int inc)
        {
            // Descending uint index sort; lo, hi and inc must satisfy the same bounds as in the
            // ascending version.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            int[] quicksortStackTemp = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // Pins both arrays until the wait below returns.
            fixed (int* idxPF = idxP)
                fixed (uint* vecPF = vecP)
                {
                    Interlocked.Increment(ref s_threadCount);
                    // The caller is counted for the duration of its own sort, so the counter
                    // cannot read zero while it still works.
                    ILQuickSort.QuickSortDescIDX_ITMT_noNaN(vecPF, idxPF, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    // Spins until all workers spawned for the sort have decremented the counter.
                    SpinWait.SpinUntil(delegate() { return s_threadCount <= 0; });
                }
        }

        /// <summary>
        /// Ascending sort of a strided uint range with the same algorithm as the ulong version.
        /// Short spans get insertion sort, and longer ones get a median-of-three pivot at lo + inc
        /// with sentinels at lo and hi and a two-pointer partition. One part then goes to a worker
        /// or the local stack while the loop keeps the other.
        /// </summary>
        unsafe static void QuickSortAsc_ITMT_noNaN(uint* vec, int lo, int hi, int inc)
        {
            int i;
            // Pushes pre-increment, so starting from -1 the first entry lands at slot 0.
            s_quickSortStackPos = -1; // top of local stack for current thread
            uint* cp, ep;
            uint v;
            ILQuickSortQueueItemData qsItem = new ILQuickSortQueueItemData();
            // Created on first use and reused; each captures vec and inc.
            WaitCallback threadCallback1 = null;
            WaitCallback threadCallback2 = null;

            while (true)
            {
                // A span below the threshold times inc gets insertion sort; otherwise the range is
                // partitioned.
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    #region short length sortings
                    // Each element is lifted and larger ones are shifted up one stride. For 5, 5,
                    // 2 with inc = 1, the second 5 stops at the first because equal values do not
                    // shift, then 2 moves past both, giving 2, 5, 5.
                    for (i = lo + inc; i <= hi; i += inc)
                    {
                        v = vec[i];
                        int j = i - inc;
                        for (; j >= lo; j -= inc)
                        {
                            uint tmp = vec[j];
                            if (tmp <= v)
                                break;
                            vec[j + inc] = tmp;
                        }
                        vec[j + inc] = v;
                    }
                    // Returns when no range is pushed; otherwise pops lo, then hi.
                    if (s_quickSortStackPos < 0) break;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                    #endregion
                }
                else
                {
                    #region quick sort
                    // compute pivot element
                    //   -> create medium element and sort
                    // const preparations
                    int m = lo + ((hi - lo) / inc / 2) * inc;
                    // m is lo plus half the stride count times inc; for example lo = 1, hi = 9 and
                    // inc = 2 give 1 + (8 / 2 / 2) * 2 = 5. The three samples are read before the
                    // slot at m is overwritten.
                    uint fc = vec[lo],
                        md = vec[m],
                        fe = vec[hi];
                    // lo + inc gets the pivot next, so its value is saved in m's slot.
                    vec[m] = vec[lo + inc];
                    // sorting  ((*lo) ? (*m) ? (*hi))
                    //          'fc' smallest element lo
                    //          'md' medium element m
                    //          'fe' largest element hi
                    if (fc > md)
                    {
                        if (fc > fe)
                        { // lo > hi -> lo is largest
                            // Leaves the smallest sample at lo, the median at lo + inc and the
                            // largest at hi; for fc = 9, md = 1 and fe = 4 this path writes 1, 4
                            // and 9 there.
                            if (fe > md) // sort ((*md) ? (*hi) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = md;
                                vec[lo + inc] = fe;
                            }
                            else // sort ((*hi) ? (*md) ? (*lo))
                            {
                                vec[hi] = fc;
                                vec[lo] = fe;
                                vec[lo + inc] = md;
                            }
                        }
                        else
                        { //sort ((*lo) ? (*hi))
                            vec[lo] = md;
                            vec[lo + inc] = fc;
                        }
                    }
                    else
                    { // sort ((*md) ? (*lo) ? (*hi))
                        if (md > fe)
                        { // sort lo ? (*hi) ? (*lo) ? (*md)
                            vec[hi] = md;
                            if (fe > fc) // sort ((*lo) ? (*hi) ? (*md))
                                vec[lo + inc] = fe;
                            else
                            {
                                // sort ((*hi) ? (*lo) ? (*md))
                                vec[lo + inc] = fc;
                                vec[lo] = fe;
                            }
                        }
                        else // sort ((*lo) ? (*md) ? (*hi))
                            vec[lo + inc] = md;
                    }
                    // The pivot v is the median now at lo + inc; cp and ep move toward each other
                    // in steps of inc.
                    cp = vec + lo + inc;
                    ep = vec + hi;
                    v = *cp;
                    // partitioning
                    while (true)
                    {
                        // vec[hi] >= v and vec[lo] <= v stop the two scans without range checks.
                        do { cp += inc; } while (*cp < v);
                        do { ep -= inc; } while (*ep > v);
                        // Crossing ends the loop: values up to ep are <= v and values from cp on
                        // are >= v.
                        if (ep < cp)
                            break;
                        fc = *cp;
                        *cp = *ep;
                        *ep = fc;
                    }
                    // The pivot takes ep, its final slot, and the element there moves to lo + inc.
                    vec[lo + inc] = *ep;
                    *ep = v;
                    // Pointer differences become element offsets: j starts the right part and k is
                    // the pivot.
                    int j = (int)(cp - vec);
                    int k = (int)(ep - vec);
                    // recursion
                    if (hi - j + inc < k - lo)
                    {
                        // The right part j..hi is given away when its span is below the left
                        // part's. A worker is used only while fewer than 100 threads are counted
                        // and (k - lo) / inc exceeds Settings.s_minParallelElement2Count.
                        if (s_threadCount < 100 && ((k - lo) / inc > Settings.s_minParallelElement2Count))
                        {
                            // Counted before queuing so the entry point cannot stop waiting before
                            // this worker ends.
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = j;
                            qsItem.hi = hi;
                            if (threadCallback1 == null) threadCallback1 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortAsc_ITMT_noNaN(vec, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback1, qsItem);
                        }
                        else
                        {
                            // The stack is created on first push with 100 slots; hi goes first so
                            // the pop returns lo first.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                        }
                        // Keeps lo..k - inc here.
                        hi = k - inc;
                    }
                    else
                    {
                        // The left part lo..k - inc is given away; the worker test uses the right
                        // part's element count.
                        if (s_threadCount < 100 && ((hi - j + inc) / inc > Settings.s_minParallelElement2Count))
                        {
                            Interlocked.Increment(ref s_threadCount);
                            qsItem.lo = lo;
                            qsItem.hi = k - inc;
                            if (threadCallback2 == null) threadCallback2 = new WaitCallback(delegate(object data)
                            {
                                ILQuickSortQueueItemData item = (ILQuickSortQueueItemData)data;
                                QuickSortAsc_ITMT_noNaN(vec, item.lo, item.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
                            ThreadPool.QueueUserWorkItem(threadCallback2, qsItem);
                        }
                        else
                        {
                            // Upper bound first, then lower bound.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // Keeps j..hi here, sorted in the next pass.
                        lo = j;
                    }
                    // next partition
                    #endregion
                }
            }
        }
        #endregion unsigned integer
    }
}

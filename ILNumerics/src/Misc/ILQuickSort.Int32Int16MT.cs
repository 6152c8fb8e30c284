using System.Diagnostics;

namespace ILNumerics.Misc {
    public unsafe partial class ILQuickSort
    {

        #region MT

        #region QuickSortAsc

        static void QuickSortDescIDX_ITMT_noNaN(long*  vec, int* vecIdx, int lo, int hi, int inc)
        {
            long t, pivot;
            int i, j;
            long vlo, vi, vhi;
            int ilo, ii, ihi;
            ILQuickSortQueueItemData qItem;
            System.Threading.WaitCallback wcLo = null;
            System.Threading.WaitCallback wcHi = null;
            // Resets the stack pointer at every entry, including entries from worker
            // callbacks; each thread has its own static stack and position.
            s_quickSortStackPos = -1;

            #region Subroutine

            while (true)
            {
                /// if the actual subinterval is not larger than minimum quick sort
                /// length, apply insertion sort and proceed with the next sub-interval
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    // Descending insertion sort over the strided elements lo, lo+inc, ..., hi. The
                    // shift stops at the first element >= the key, so equal keys keep their
                    // relative order within this small range.
                    for (i = lo + inc; i <= hi; i = i + inc)
                    {
                        pivot = vec[i];
                        ii = vecIdx[i];
                        for (j = i - inc; j >= lo; j -= inc)
                        {
                            t = vec[j];
                            if (t >= pivot)
                                break;
                            //swap
                            vec[j + inc] = t;
                            // The companion index moves together with its value so that the
                            // pairing is preserved.
                            vecIdx[j + inc] = vecIdx[j];
                        }
                        //swap
                        vec[j + inc] = pivot;
                        vecIdx[j + inc] = ii;
                    }
                    //there's actually no need to sort the last elements,
                    //since they've been brought into order by the insertion 
                    //sorting algorithm

                    // proceed working with next sub-interval on stack or
                    // return if stack is empty
                    if (s_quickSortStackPos < 0)
                        return; // outermost quicksort loop returned

                    // Pops the next pending interval. The order is the reverse of the push: lo was
                    // pushed last.
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                /// -----------------------------------------------------------------
                

                // choose the pivot element with median of three
                pivot = lo + ((hi - lo) / inc / 2 * inc);
                vlo = vec[lo];
                vi = vec[pivot];
                vhi = vec[hi];
                ilo = vecIdx[lo];
                ii = vecIdx[pivot];
                ihi = vecIdx[hi];
                // The slot that held the middle sample is refilled with the old lo + inc element
                // before the three samples are redistributed. The middle sample is then written to
                // lo, lo + inc or hi, so no value is lost.
                vec[pivot] = vec[lo + inc];
                vecIdx[pivot] = vecIdx[lo + inc];

                // Descending median of three: the largest sample goes to lo, the smallest to hi
                // and the median to lo + inc. These become sentinels for the partition scans and
                // the pivot. Example with vlo=3, vi=9, vhi=5: vec[lo]=9, vec[lo+inc]=5, vec[hi]=3.
                if (vlo < vi) {
                    if (vlo < vhi) {
                        if (vhi < vi) { // vlo < vhi < vi
                            vec[hi] = (long)vlo;
                            vec[lo] = (long)vi;
                            vec[lo + inc] = (long)vhi;
                            vecIdx[hi] = ilo;
                            vecIdx[lo] = ii;
                            vecIdx[lo + inc] = ihi;
                        } else { // vlo < vi <= vhi
                            vec[hi] = (long)vlo;
                            vec[lo] = (long)vhi;
                            vec[lo + inc] = (long)vi;
                            vecIdx[hi] = ilo;
                            vecIdx[lo] = ihi; 
                            vecIdx[lo + inc] = ii;
                        }
                    } else { // vlo < vi && vhi <= vlo
                        // Here vhi <= vlo < vi, so vhi is already the minimum and stays at hi.
                        // Only lo and lo + inc are rewritten.
                        vec[lo] = (long)vi;
                        vec[lo + inc] = (long)vlo;
                        vecIdx[lo] = ii;
                        vecIdx[lo + inc] = ilo;
                    }
                } else {
                    if (vi < vhi) { // vi < vhi && vi <= vlo
                        vec[hi] = (long)vi;
                        vecIdx[hi] = ii;
                        if (vhi < vlo) { // vi < vhi < vlo
                            vec[lo + inc] = (long)vhi;
                            vecIdx[lo + inc] = ihi; 
                        } else { // vi <= vlo <= vhi
                            vec[lo + inc] = (long)vlo;
                            vec[lo] = (long)vhi;
                            vecIdx[lo + inc] = ilo;
                            vecIdx[lo] = ihi; 
                        }
                    } else {
                        // Here vhi <= vi <= vlo, so lo and hi already hold the maximum and
                        // minimum, and only the median moves to lo + inc.
                        vec[lo + inc] = (long)vi;
                        vecIdx[lo + inc] = ii;
                    }
                }
                /// ------------------------------------------------

                // move i and j towards each other to find out values to swap
                i = lo + inc;  pivot = vec[lo + inc];
                ii = vecIdx[lo + inc];
                j = hi;
                while(true) {
                    // Descending scan: i moves right past values greater than the pivot and stops
                    // on any value not greater, so a run of equal keys does not drive i past hi.
                    // The element at hi was set to the smallest of the three samples, which bounds
                    // the scan.
                    do i += inc; while (vec[i] > pivot); // MIN values will stop i
                    // j moves left past values smaller than the pivot. The pivot itself sits at lo
                    // + inc, and vec[lo] holds the largest sample, so j stops at lo + inc at the
                    // latest and never reads below lo.
                    do j -= inc; while (vec[j] < pivot); // pivot element is at index lo + inc
                    // Once the pointers cross, everything left of i is >= pivot and everything
                    // right of j is <= pivot. j is the final slot for the pivot.
                    if (j < i) break;
                    //swap
                    t = vec[i];
                    ihi = vecIdx[i];
                    vec[i] = vec[j];
                    vec[j] = t;
                    vecIdx[i] = vecIdx[j];
                    vecIdx[j] = ihi;
                }
                // swap with pivot
                vec[lo + inc] = vec[j];
                vec[j] = pivot;
                vecIdx[lo + inc] = vecIdx[j];
                vecIdx[j] = ii;

                /// ------------------------------------------------

                // continue with the larger subinterval (keeping track with
                // the stack), and sort sub-partitions carefully.

                if (hi - i + inc < j - lo) {
                    // push part (from i to hi) onto the stack
                    if (s_threadCount < 100
                        && (j - lo) / inc > Settings.s_minParallelElement2Count)
                    {
                        // The counter is incremented before queueing, so the waiting caller cannot
                        // see zero while this work item is still pending. The worker is expected
                        // to decrement it when it finishes.
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        // qItem is a value copied into the boxed state object when it is queued,
                        // so reusing the local for the next hand-off does not change items already
                        // queued.
                        qItem.lo = i; qItem.hi = hi;
                        // One delegate is created lazily and reused for every later hand-off in
                        // this call.
                        if (wcLo == null)
                            wcLo = worker((l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcLo, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        
                        // The shared stack is allocated with 100 slots on first use, which is 50
                        // pending intervals. Each push writes hi first and then lo, so the pop at
                        // the insertion-sort exit reads lo first and then hi.
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    // continue with new sub-interval
                    hi = j - inc;
                    continue;
                } else {
                    if (s_threadCount < 100
                        && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        // The smaller left part [lo, j - inc] is handed off, and the loop
                        // continues with the right part starting at i.
                        qItem.lo = lo; qItem.hi = j - inc;
                        if (wcHi == null)
                            wcHi = worker((l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcHi, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        // Pushes j - inc as hi and then lo, in the same order the pop expects.
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    // continue with new sub-interval
                    lo = i;
                }
            }
            #endregion
        }
        #endregion
        #region QuickSortAsc
        public static void QuickSortAscMT(
            int[] vecP,
            int lo, // index 
            int hi, // index
            int inc)
        {
            // These checks run only in debug builds. In release builds, invalid lo or hi values
            // are not rejected here.
            System.Diagnostics.Debug.Assert(
                vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert((lo <= hi));
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Arrays of zero or one element are already sorted. An empty array also returns before
            // fixed pins it.
            if (vecP.Length < 2) return;
            fixed (int* a = vecP) {
                // Counts the calling thread itself. Every worker queued during the sort raises the
                // count, and the caller's own decrement after its loop returns lets the wait finish
                // once all workers are done.
                System.Threading.Interlocked.Increment(ref s_threadCount);
                // The array stays pinned inside this block, and the spin-wait below, the only
                // point where the method waits for the workers, is inside it too.
                QuickSortAsc_ITMT_noNaN(a, lo, hi, inc);
                // The caller drops its own count only after its part of the sort has returned. It then
                // spins until every worker has decremented, so the array is fully sorted when this
                // method returns.
                System.Threading.Interlocked.Decrement(ref s_threadCount);
                System.Threading.SpinWait.SpinUntil(
                    () => s_threadCount <= 0);
            }
        }
        #endregion

        #region QuickSortDesc

        public static void QuickSortDescMT(
            int[] vecP,
            int lo, // index 
            int hi, // index
            int inc)
        {
            System.Diagnostics.Debug.Assert(
                vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert((lo <= hi));
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            fixed (int* a = vecP) {
                // Same protocol as the ascending version: the caller counts as one worker until
                // its own loop ends.
                System.Threading.Interlocked.Increment(ref s_threadCount);
                QuickSortDesc_ITMT_noNaN(a, lo, hi, inc);
                System.Threading.Interlocked.Decrement(ref s_threadCount);
                System.Threading.SpinWait.SpinUntil(
                    () => s_threadCount <= 0);
            }
        }
        #endregion

        #region QuickSortAscIDX

        public static void QuickSortAscIDXMT(
            int[] vecP,
            int[] idxP,
            int lo /* index to lowest element */, 
            int hi /* index to highest element */,
            int inc /* increment */)
        {
            System.Diagnostics.Debug.Assert(
                vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(
                idxP != null && idxP.Length > hi);
            System.Diagnostics.Debug.Assert((lo <= hi));
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
                    // preallocate the QuickSort stack
                    int[] stack = ILMemoryPool.Pool.New<int>(
                        (long)(Settings.s_maxSafeQuicksortRecursionDepth * 2));

            fixed (int* idx = idxP) {
                fixed (int* a = vecP) {
                    // The count is raised by 1 for the caller before the sort starts.
                    System.Threading.Interlocked.Increment(ref s_threadCount);
                    QuickSortAscIDX_ITMT_noNaN(a, idx, lo, hi, inc);
                    System.Threading.Interlocked.Decrement(ref s_threadCount);
                    System.Threading.SpinWait.SpinUntil(
                        () => s_threadCount <= 0);
                }
            }
           
        }
        #endregion

        #region QuickSortDescIDX

        public static void QuickSortDescIDXMT(
            int[] vecP,
            int[] idxP,
            int lo /* index to lowest element */, 
            int hi /* index to highest element */,
            int inc /* increment */)
        {
            System.Diagnostics.Debug.Assert(
                vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(
                idxP != null && idxP.Length > hi);
            System.Diagnostics.Debug.Assert((lo <= hi));
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;

                    // preallocate the QuickSort stack
                    int[] stack = ILMemoryPool.Pool.New<int>(
                        (long)(Settings.s_maxSafeQuicksortRecursionDepth * 2));

           fixed (int* idx = idxP)
           fixed (int* a = vecP)
           {
               // The caller increments the counter, as the other overloads do.
               System.Threading.Interlocked.Increment(ref s_threadCount);
               QuickSortDescIDX_ITMT_noNaN(a, idx, lo, hi, inc);
               // Removes the caller's own increment and then waits for every queued worker to finish.
               System.Threading.Interlocked.Decrement(ref s_threadCount);
               System.Threading.SpinWait.SpinUntil(
                   () => s_threadCount <= 0);
           }

            
        }
        #endregion

        #region StraightQuickSort

        static void QuickSortAsc_ITMT_noNaN(
            int* vec, 
            int lo, int hi, int inc)
        {
            int t, pivot;
            int i, j;
            int vlo, vi, vhi;
            int* pv;
            ILQuickSortQueueItemData qItem;
            System.Threading.WaitCallback wcLo = null;
            System.Threading.WaitCallback wcHi = null;
            s_quickSortStackPos = -1;
        
            #region Subroutine

            while (true)
            {
                /// if the actual subinterval is not larger than minimum quick sort
                /// length, apply insertion sort and proceed with the next sub-interval
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    for (i = lo + inc; i <= hi; i = i + inc)
                    {
                        pivot = vec[i];
                        for (j = i - inc; j >= lo; j -= inc)
                        {
                            t = vec[j];

                            // Ascending insertion: the shift stops at the first element <= the
                            // key, so equal keys are not moved past each other.
                            if (t <= pivot)
                                break;
                            //swap
                            vec[j + inc] = t;                     
                        }
                        //swap
                        vec[j + inc] = pivot;                
                    }
                    
                    //there's actually no need to sort the last elements,
                    //since they've been brought into order by the insertion 
                    //sorting algorithm

                    // proceed working with next sub-interval on stack or
                    // return if stack is empty
                    if (s_quickSortStackPos < 0)
                        return; // outermost quicksort loop returned

                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                /// -----------------------------------------------------------------
                

                // choose the pivot element with median of three
                pivot = lo + ((hi - lo) / inc / 2 * inc);
                vlo = *(vec + lo);
                vi = *(vec + pivot);
                vhi = *(vec + hi);
                // The middle slot takes the old lo + inc value. The three sampled values are then
                // placed at lo, lo + inc and hi in ascending order.
                vec[pivot] = *(vec + lo + inc);

                // Ascending median of three: the smallest sample goes to lo, the largest to hi and
                // the median to lo + inc as the pivot. The values at lo and hi stop the scans
                // below. Example with vlo=7, vi=2, vhi=4: lo=2, lo+inc=4, hi=7.
                if (vlo > vi) {
                    if (vlo > vhi)
                    {
                        if (vhi > vi)
                        { // vi < vhi < vlo
                            *(vec + hi) = (int)vlo;
                            *(vec + lo) = (int)vi;
                            *(vec + lo + inc) = (int)vhi;
                        }
                        else
                        { // vhi <= vi < vlo
                            *(vec + hi) = (int)vlo;
                            *(vec + lo) = (int)vhi;
                            *(vec + lo + inc) = (int)vi;
                        }
                    } else {
                        // vi < vlo <= vhi
                        *(vec + lo) = (int)vi;
                        *(vec + lo + inc) = (int)vlo;
                    }
                } else {
                    // Here vlo <= vi. If vi > vhi, vi is the maximum and moves to hi. Otherwise
                    // all three are already ordered and only the median goes to lo + inc.
                    if (vi > vhi) {
                        // vhi < vi && vlo <= vi
                        *(vec + hi) = (int)vi;
           
                        if (vhi > vlo)
                        { // vlo < vhi < vi
                            *(vec + lo + inc) = (int)vhi;
                        }
                        else
                        { // vhi <= vlo <= vi
                            *(vec + lo + inc) = (int)vlo;
                            *(vec + lo) = (int)vhi;
                        }
                    }
                    else
                    {
                        *(vec + lo + inc) = (int)vi;
                    }
                }
                /// ------------------------------------------------

                // move i and j towards each other to find out values to swap
                pv = vec + lo + inc; j = hi;  pivot = *pv;

                while (true)
                {
                    do
                    {
                        pv += inc;
                    }
                    while (*pv < pivot); 
                    do
                    {
                        j -= inc;
                    } while (vec[j] > pivot); // pivot element is at index lo + inc

                    // Stop once the pointers have crossed. Equal positions fall through to a
                    // self-swap, which is harmless.
                    if (pv > vec + j)
                    {
                        break;
                    }
                    //swap
                    t = *pv;
                    *pv = vec[j];
                    vec[j] = t;
                }
                // swap with pivot
                *(vec + lo + inc) = vec[j];
                vec[j] = pivot;

                // Converts the scan pointer back to an index for the interval bookkeeping below.
                // The part from i to hi is the right partition.
                i = (int)(pv - vec); 

                /// ------------------------------------------------

                // continue with the larger subinterval (keeping track with
                // the stack), and sort sub-partitions carefully.

                if (hi - i + inc < j - lo) {
                    // push part (from i to hi) onto the stack
                    if (s_threadCount < 100
                        && (j - lo) / inc > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        qItem.lo = i; qItem.hi = hi;
                        if (wcLo == null)
                            wcLo = worker((l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcLo, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    // continue with new sub-interval
                    hi = j - inc;
                    continue;
                } else {
                    if (s_threadCount < 100
                        && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        qItem.lo = lo; qItem.hi = j - inc;
                        if (wcHi == null)
                            wcHi = worker((l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcHi, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    // continue with new sub-interval
                    lo = i;
                }
            }
            #endregion
        }
        #endregion

        #region QuickSortDesc

        static void QuickSortDesc_ITMT_noNaN(
            int* vec, 
            int lo, 
            int hi, 
            int inc)
        {
            int t, pivot;
            int i, j;
            int vlo, vi, vhi;
            int* pv;
            ILQuickSortQueueItemData qItem;
            System.Threading.WaitCallback wcLo = null;
            System.Threading.WaitCallback wcHi = null;
            // Each entry, whether from a public method or a worker, starts with an empty view of
            // the shared stack.
            s_quickSortStackPos = -1;

        #region Subroutine

            while (true)
            {
                /// if the actual subinterval is not larger than minimum quick sort
                /// length, apply insertion sort and proceed with the next sub-interval
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    for (i = lo + inc; i <= hi; i = i + inc)
                    {
                        pivot = vec[i];
                        for (j = i - inc; j >= lo; j -= inc)
                        {
                            t = vec[j];
                            if (t >= pivot)
                                break;
                            //swap
                            vec[j + inc] = t;                      
                        }
                        //swap
                        vec[j + inc] = pivot;
                    }
                    //there's actually no need to sort the last elements,
                    //since they've been brought into order by the insertion 
                    //sorting algorithm

                    // proceed working with next sub-interval on stack or
                    // return if stack is empty
                    if (s_quickSortStackPos < 0)
                        return; // outermost quicksort loop returned

                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                /// -----------------------------------------------------------------

                // choose the pivot element with median of three
                pivot = lo + ((hi - lo) / inc / 2 * inc);
                vlo = *(vec + lo);
                vi = *(vec + pivot);
                vhi = *(vec + hi);
                vec[pivot] = *(vec + lo + inc);

                // Descending median of three: the largest sample goes to lo, the smallest to hi
                // and the median to lo + inc.
                if (vlo < vi) {
                    if (vlo < vhi) {
                        if (vhi < vi) { // vlo < vhi < vi
                            *(vec + hi) = (int)vlo;
                            *(vec + lo) = (int)vi;
                            *(vec + lo + inc) = (int)vhi;
                        }
                        else {
                            // vlo < vi <= vhi
                            *(vec + hi) = (int)vlo;
                            *(vec + lo) = (int)vhi;
                            *(vec + lo + inc) = (int)vi;
                        }
                    }
                    else { // vlo < vi && vhi <= vlo
                        *(vec + lo) = (int)vi;
                        *(vec + lo + inc) = (int)vlo;
                    }
                } else {
                    if (vi < vhi) { // vi < vhi && vi <= vlo
                        *(vec + hi) = (int)vi;
                        if (vhi < vlo) { // vi < vhi < vlo
                            *(vec + lo + inc) = (int)vhi;
                        }
                        else { // vi <= vlo <= vhi
                            *(vec + lo + inc) = (int)vlo;
                            *(vec + lo) = (int)vhi;
                        }
                    } else {
                        *(vec + lo + inc) = (int)vi;
                    }
                }
                /// ------------------------------------------------

                // move i and j towards each other to find out values to swap
                pv = vec + lo + inc; j = hi; pivot = *pv;
                while(true) {
                    do
                    {
                        pv += inc;
                    }
                    while (*pv > pivot); // MIN values will stop i
                    do
                    {
                        j -= inc;
                    } while (vec[j] < pivot); // pivot element is at index lo + inc

                    // Pointer comparison against the address of element j. Once j is below pv, the
                    // partition is complete.
                    if (vec + j < pv)
                        break;
                    //swap
                    t = *pv;
                    *pv = vec[j];
                    vec[j] = t;
                }
                // swap with pivot
                *(vec + lo + inc) = vec[j];
                vec[j] = pivot;

                // Index of the first element of the right partition, derived from the scan
                // pointer.
                i = (int)(pv - vec); 
                /// ------------------------------------------------

                // continue with the larger subinterval (keeping track with
                // the stack), and sort sub-partitions carefully.
                if (hi - i + inc < j - lo) {
                    if (s_threadCount < 100
                        && (j - lo) / inc > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        qItem.lo = i; qItem.hi = hi;
                        if (wcLo == null)
                            wcLo = worker((l, h) => QuickSortDesc_ITMT_noNaN(vec, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcLo, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    // continue with new sub-interval
                    hi = j - inc;
                    continue;
                } else {
                    if (s_threadCount < 100
                        && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        qItem.lo = lo; qItem.hi = j - inc;
                        if (wcHi == null)
                            wcHi = worker((l, h) => QuickSortDesc_ITMT_noNaN(vec, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcHi, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    // continue with new sub-interval
                    lo = i;
                }
            }
        #endregion
        }
        #endregion

        #region QuickSortAscIDX

        static void QuickSortAscIDX_ITMT_noNaN(
            int* vec,
            int* vecIdx,
            int lo, 
            int hi, 
            int inc)
        {
            int t, pivot;
            int i, j, k;
            int vlo, vi, vhi;
            int ilo, ii, ihi;
            int* pv, pvi;
            ILQuickSortQueueItemData qItem;
            System.Threading.WaitCallback wcLo = null;
            System.Threading.WaitCallback wcHi = null;
            
        #region Subroutine
            // The shared stack is reset before the loop, as in the other variants.
            s_quickSortStackPos = -1;
            while (true)
            {
                /// if the actual subinterval is not larger than minimum quick sort
                /// length, apply insertion sort and proceed with the next sub-interval
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    for (i = lo + inc; i <= hi; i = i + inc)
                    {
                        pivot = *(vec + i);
                        // The companion index is lifted together with the key and written back to
                        // the same final slot.
                        ii = *(vecIdx + i);
                        for (j = i - inc; j >= lo; j -= inc)
                        {
                            t = *(vec + j);
                            if (t <= pivot)
                                break;
                            *(vec + j + inc) = t;
                            *(vecIdx + j + inc) = *(vecIdx + j);
                        }
                        //swap
                        *(vec + j + inc) = pivot;
                        *(vecIdx + j + inc) = ii;
                    }
                    //there's actually no need to sort the last elements,
                    //since they've been brought into order by the insertion 
                    //sorting algorithm

                    // proceed working with next sub-interval on stack or
                    // return if stack is empty
                    if (s_quickSortStackPos < 0)
                        return; // outermost quicksort loop returned

                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                /// -----------------------------------------------------------------
 
                // choose the pivot element with median of three
                pivot = lo + ((hi - lo) / inc / 2 * inc);
                vlo = *(vec + lo);
                vi = *(vec + pivot);
                vhi = *(vec + hi);
                ilo = *(vecIdx + lo);
                ii = *(vecIdx + pivot);
                ihi = *(vecIdx + hi);
                *(vec + pivot) = *(vec + lo + inc);
                *(vecIdx + pivot) = *(vecIdx + lo + inc);

                // Ascending median of three with companion indices: the smallest sample goes to
                // lo, the median to lo + inc and the largest to hi.
                if (vlo > vi) {
                    if (vlo > vhi) {
                        if (vhi > vi) { // vi < vhi < vlo
                            *(vec + hi) = (int)vlo;
                            *(vec + lo) = (int)vi;
                            *(vec + lo + inc) = (int)vhi;
                            *(vecIdx + hi) = ilo;
                            *(vecIdx + lo) = ii;
                            *(vecIdx + lo + inc) = ihi;
                        }
                        else { // vhi <= vi < vlo
                            *(vec + hi) = (int)vlo;
                            *(vec + lo) = (int)vhi;
                            *(vec + lo + inc) = (int)vi;
                            *(vecIdx + hi) = ilo;
                            *(vecIdx + lo) = ihi; 
                            *(vecIdx + lo + inc) = ii;
                        }
                    } else { // vi < vlo <= vhi
                        *(vec + lo) = (int)vi;
                        *(vec + lo + inc) = (int)vlo;
                        *(vecIdx + lo) = ii;
                        *(vecIdx + lo + inc) = ilo;
                    }
                } else {
                    if (vi > vhi) { // vhi < vi && vlo <= vi
                        *(vec + hi) = (int)vi;
                        *(vecIdx + hi) = ii;
                        if (vhi > vlo) { // vlo < vhi < vi
                            *(vec + lo + inc) = (int)vhi;
                            *(vecIdx + lo + inc) = ihi; 
                        }
                        else { // vhi <= vlo <= vi
                            *(vec + lo + inc) = (int)vlo;
                            *(vec + lo) = (int)vhi;
                            *(vecIdx + lo + inc) = ilo;
                            *(vecIdx + lo) = ihi; 
                        }
                    } else {
                        *(vec + lo + inc) = (int)vi;
                        *(vecIdx + lo + inc) = ii;
                    }
                }
                /// ------------------------------------------------

                // move i and j towards each other to find out values to swap
                pv = vec + lo + inc; j = hi; pivot = *pv;
                // pvi advances in lockstep with pv, so *pvi is always the index belonging to *pv.
                pvi = vecIdx + lo + inc; ii = *pvi;
                while(true) {
                    do
                    {
                        pv += inc;
                        // Both pointers must step together. If only pv moved, the index swap would
                        // pair indices with the wrong values.
                        pvi += inc;
                    }
                    while (*pv < pivot); 
                    do
                    {
                        j -= inc;
                    } while (vec[j] > pivot); // pivot element is at index lo + inc
                    // End of the partition scan once j has moved below pv.
                    if (vec + j < pv)
                        break;
                    //swap
                    t = *pv;
                    *pv = vec[j];
                    vec[j] = t;
                    // Mirrors the value swap in the index array.
                    k = *pvi;
                    *pvi = vecIdx[j];
                    vecIdx[j] = k;
                }
                // swap with pivot
                *(vec + lo + inc) = vec[j];
                vec[j] = pivot;
                *(vecIdx + lo + inc) = vecIdx[j];
                // The pivot's own index, saved in ii before the scan, goes to its final slot.
                vecIdx[j] = ii;
                /// ------------------------------------------------

                i = (int)(pv - vec); 

                // continue with the larger subinterval (keeping track with
                // the stack), and sort sub-partitions carefully.

                if (hi - i + inc < j - lo) {
                    // push part (from i to hi) onto the stack
                    if (s_threadCount < 100
                        && (j - lo) / inc > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        qItem.lo = i; qItem.hi = hi;
                        if (wcLo == null)
                            wcLo = worker((l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcLo, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    // continue with new sub-interval
                    hi = j - inc;
                    continue;
                } else {
                    if (s_threadCount < 100
                        && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        qItem.lo = lo; qItem.hi = j - inc;
                        if (wcHi == null)
                            wcHi = worker((l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcHi, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    // continue with new sub-interval
                    lo = i;
                }
            }
        #endregion
        }
        #endregion

        #region QuickSortDescIDX

        static void QuickSortDescIDX_ITMT_noNaN(
            int* vec,
            int* vecIdx,
            int lo, 
            int hi, 
            int inc)
        {
            int t, pivot;
            int i, j, k;
            int vlo, vi, vhi;
            int ilo, ii, ihi;
            int* pv, pvi;
            ILQuickSortQueueItemData qItem;
            System.Threading.WaitCallback wcLo = null;
            System.Threading.WaitCallback wcHi = null;

            #region Subroutine
            s_quickSortStackPos = -1;
            while (true)
            {
                /// if the actual subinterval is not larger than minimum quick sort
                /// length, apply insertion sort and proceed with the next sub-interval
                if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                {
                    for (i = lo + inc; i <= hi; i = i + inc)
                    {
                        pivot = *(vec + i);
                        ii = *(vecIdx + i);
                        for (j = i - inc; j >= lo; j -= inc)
                        {
                            t = *(vec + j);
                            if (t >= pivot)
                                break;
                            *(vec + j + inc) = t;
                            *(vecIdx + j + inc) = *(vecIdx + j);
                        }
                        //swap
                        *(vec + j + inc) = pivot;
                        *(vecIdx + j + inc) = ii;
                    }
                    //there's actually no need to sort the last elements,
                    //since they've been brought into order by the insertion 
                    //sorting algorithm

                    // proceed working with next sub-interval on stack or
                    // return if stack is empty
                    if (s_quickSortStackPos < 0)
                        return; // outermost quicksort loop returned

                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                /// -----------------------------------------------------------------
                // choose the pivot element with median of three
                pivot = lo + ((hi - lo) / inc / 2 * inc);
                vlo = *(vec + lo);
                vi = *(vec + pivot);
                vhi = *(vec + hi);
                ilo = *(vecIdx + lo);
                ii = *(vecIdx + pivot);
                ihi = *(vecIdx + hi);
                *(vec + pivot) = *(vec + lo + inc);
                *(vecIdx + pivot) = *(vecIdx + lo + inc);

                // Descending median of three with indices. The resulting layout is the largest
                // sample at lo, the median at lo + inc and the smallest at hi.
                if (vlo < vi) {
                    if (vlo < vhi) {
                        if (vhi < vi) { // vlo < vhi < vi
                            *(vec + hi) = (int)vlo;
                            *(vec + lo) = (int)vi;
                            *(vec + lo + inc) = (int)vhi;
                            *(vecIdx + hi) = ilo;
                            *(vecIdx + lo) = ii;
                            *(vecIdx + lo + inc) = ihi;
                        }
                        else { // vlo < vi <= vhi
                            *(vec + hi) = (int)vlo;
                            *(vec + lo) = (int)vhi;
                            *(vec + lo + inc) = (int)vi;
                            *(vecIdx + hi) = ilo;
                            *(vecIdx + lo) = ihi; 
                            *(vecIdx + lo + inc) = ii;
                        }
                    } else { // vlo < vi && vhi <= vlo
                        *(vec + lo) = (int)vi;
                        *(vec + lo + inc) = (int)vlo;
                        *(vecIdx + lo) = ii;
                        *(vecIdx + lo + inc) = ilo;
                    }
                } else {
                    if (vi < vhi) { // vi < vhi && vi <= vlo
                        *(vec + hi) = (int)vi;
                        *(vecIdx + hi) = ii;
                        if (vhi < vlo) { // vi < vhi < vlo
                            *(vec + lo + inc) = (int)vhi;
                            *(vecIdx + lo + inc) = ihi; 
                        }
                        else { // vi <= vlo <= vhi
                            *(vec + lo + inc) = (int)vlo;
                            *(vec + lo) = (int)vhi;
                            *(vecIdx + lo + inc) = ilo;
                            *(vecIdx + lo) = ihi; 
                        }
                    } else {
                        *(vec + lo + inc) = (int)vi;
                        *(vecIdx + lo + inc) = ii;
                    }
                }
                /// ------------------------------------------------

                // move i and j towards each other to find out values to swap
                pv = vec + lo + inc; j = hi;  pivot = *pv;
                // ii keeps the pivot's companion index until the pivot reaches its final slot.
                pvi = vecIdx + lo + inc; ii = *pvi;
                while(true) {
                    do
                    {
                        pv += inc;
                        pvi += inc;
                    }
                    while (*pv > pivot);  // MIN values will stop i
                    do
                    {
                        j -= inc;
                    } while (vec[j] < pivot); // pivot element is at index lo + inc
                    if (vec + j < pv)
                        break;
                    //swap
                    t = *pv;
                    *pv = vec[j];
                    vec[j] = t;
                    // The index swap mirrors the value swap at pv and j.
                    k = *pvi;
                    *pvi = vecIdx[j];
                    vecIdx[j] = k;
                }
                // swap with pivot
                *(vec + lo + inc) = vec[j];
                vec[j] = pivot;
                *(vecIdx + lo + inc) = vecIdx[j];
                // The pivot's saved index is placed where the pivot now rests.
                vecIdx[j] = ii;
                /// ------------------------------------------------

                i = (int)(pv - vec); 

                // continue with the larger subinterval (keeping track with
                // the stack), and sort sub-partitions carefully.
                if (hi - i + inc < j - lo) {
                    if (s_threadCount < 100
                        && (j - lo) / inc > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        qItem.lo = i; qItem.hi = hi;
                        if (wcLo == null)
                            wcLo = worker((l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcLo, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    // continue with new sub-interval
                    hi = j - inc;
                    continue;
                } else {
                    if (s_threadCount < 100
                        && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count)
                    {
                        System.Threading.Interlocked.Increment(ref s_threadCount);
                        qItem.lo = lo; qItem.hi = j - inc;
                        if (wcHi == null)
                            wcHi = worker((l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        System.Threading.ThreadPool.QueueUserWorkItem(wcHi, qItem); // start new worker thread
                    }
                    else // single threaded, manage stack
                    {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    // continue with new sub-interval
                    lo = i;
                }
            }
            #endregion
        }
        #endregion

        #region QuickSortAscMT

        public static void QuickSortAscMT(
            short[] vecP,
            int lo, // index 
            int hi, // index
            int inc)
        {
            System.Diagnostics.Debug.Assert(
                vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert((lo <= hi));
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Inputs with fewer than two elements return at once, with no pinning and no change to
            // the thread count.
            if (vecP.Length < 2) return;
            fixed (short* a = vecP) {
                // The caller counts as one participant until its own loop returns.
                System.Threading.Interlocked.Increment(ref s_threadCount);
                QuickSortAsc_ITMT_noNaN(a, lo, hi, inc);
                // Waits for queued workers after the caller's part is done, so the array is not
                // unpinned while they are still sorting.
                System.Threading.Interlocked.Decrement(ref s_threadCount);
                System.Threading.SpinWait.SpinUntil(
                    () => s_threadCount <= 0);
            }
        }
        #endregion

        #region QuickSortDescMT

        public static void QuickSortDescMT(
            short[] vecP,
            int lo, // index 
            int hi, // index
            int inc)
        {
            System.Diagnostics.Debug.Assert(
                vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert((lo <= hi));
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            fixed (short* a = vecP) {
                System.Threading.Interlocked.Increment(ref s_threadCount);
                QuickSortDesc_ITMT_noNaN(a, lo, hi, inc);
                System.Threading.Interlocked.Decrement(ref s_threadCount);
                System.Threading.SpinWait.SpinUntil(
                    () => s_threadCount <= 0);
            }
        }
        #endregion

        #region QuickSortAscIDXMT

        public static void QuickSortAscIDXMT(
            short[] vecP,
            int[] idxP,
            int lo /* index to lowest element */, 
            int hi /* index to highest element */,
            int inc /* increment */)
        {
            System.Diagnostics.Debug.Assert(
                vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(
                idxP != null && idxP.Length > hi);
            System.Diagnostics.Debug.Assert((lo <= hi));
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
                    // preallocate the QuickSort stack
                    int[] stack = ILMemoryPool.Pool.New<int>(
                        (long)(Settings.s_maxSafeQuicksortRecursionDepth * 2));

            fixed (int* idx = idxP) {
                fixed (short* a = vecP) {
                    // The counter is raised by 1 for the caller, and the wait below ends when all
                    // workers have decremented.
                    System.Threading.Interlocked.Increment(ref s_threadCount);
                    QuickSortAscIDX_ITMT_noNaN(a, idx, lo, hi, inc);
                    // The caller's own count is released only after its sort loop has finished. It then
                    // spins until the count reaches zero.
                    System.Threading.Interlocked.Decrement(ref s_threadCount);
                    System.Threading.SpinWait.SpinUntil(
                        () => s_threadCount <= 0);
                }
            }
           
        }
        #endregion

        #endregion
    }
}

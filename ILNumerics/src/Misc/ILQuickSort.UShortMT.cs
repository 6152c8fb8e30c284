/*
 * Sorts strided ranges of unsigned integers in place, ascending or descending, optionally moving a
 * parallel int array along with each value, and spreads the work over thread-pool workers. The
 * public entry points take ushort arrays, pin them, count themselves in s_threadCount, run a core
 * routine, then spin until s_threadCount falls to zero, so no worker is still using the pinned
 * pointers. Each core routine is a loop: small ranges go to insertion sort, and larger ones get a
 * median-of-three pivot and a partition. After the partition, one part is either queued to the
 * thread pool as a new call of the same routine or pushed on s_quickSortStackMT, and the loop goes
 * on with the other part. A range popped from that stack resumes the loop once the current range
 * is finished, and only elements lo, lo+inc, ..., hi are ever read or written.
 */
using System.Linq;
using System.Security;
using System.Threading;
namespace ILNumerics.Misc {
    public partial class ILQuickSort {

        #region quicksort IMTNAN
        /// <summary>
        /// Sorts the elements lo, lo+inc, ..., hi of vec in descending order; hi must lie on that
        /// grid, since the pivot, the scans and the stack all step by inc. The same loop runs
        /// whether an entry point or a thread-pool worker calls it. It returns once its own range
        /// and every range it pushed on s_quickSortStackMT are sorted; ranges it queued to the pool
        /// finish on their own and are tracked only through s_threadCount.
        /// </summary>
        unsafe static void QuickSortDesc_ITMT_noNaN(uint* vec, int lo, int hi, int inc) {
            int i, j, pkInd;
            uint pkVal, low, midd, high, val;
            uint* vec_lo, vec_me;
            // Created lazily, at most once per call, and reused for each later queue; the lambdas
            // capture vec and inc, while the range itself travels in the state object.
            WaitCallback wc1 = null, wc2 = null;
            // A struct filled anew before each queue; boxing it as the WaitCallback state gives
            // the worker its own lo and hi, so later writes to itp do not reach it.
            ILQuickSortQueueItemData itp;
            // Starts with an empty pending-range stack; -1 means nothing is pushed.
            s_quickSortStackPos = -1;
            while (true) {
                // A range holds (hi - lo) / inc + 1 elements, so this takes insertion sort when it
                // has at most s_minimumQuicksortLength elements. It also catches empty ranges with
                // hi < lo, for which the loop below does nothing.
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // sort with Insertion Sort
                    for (i = lo + inc; i <= hi; i+=inc) {
                        val = vec[i];
                        for (j = i - inc; j >= lo; j-=inc) {
                            // Stops at the first predecessor not smaller than val, so smaller ones
                            // move up one slot and equal values keep their relative order.
                            if (*(vec + j) >= val) break;
                            *(vec + j + inc) = *(vec + j);
                        }
                        *(vec + j + inc)= val;
                    }
                    // With nothing pushed, this call is done; queued workers are not waited for
                    // here.
                    if (s_quickSortStackPos < 0)
                        return; //// !!! premature return
                    // Pairs are pushed as (hi, lo), so lo comes off first; e.g. pushing hi = 30
                    // then lo = 18 leaves 18 on top.
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    // Restarts the loop with the popped range, which may itself be split again.
                    continue;
                }
                // Stays on the inc grid: lo = 0, hi = 12, inc = 3 gives 12 / 3 / 2 * 3 = 6, the
                // middle of 0, 3, 6, 9, 12.
                pkInd = lo + (hi - lo) / inc / 2 * inc; // Pick pivot element from the middle of the current subarray.
                low = vec[lo];
                midd = vec[pkInd];
                high = vec[hi];
                // The middle value is already saved in midd; the value at lo+inc moves into the
                // middle slot, so the median can be stored at lo+inc without losing anything.
                vec[pkInd] = *(vec + lo + inc);
                // Median of three for descending order: afterwards vec[lo] holds the largest,
                // vec[lo+inc] the median and vec[hi] the smallest of low, midd and high. E.g. low
                // = 2, midd = 9, high = 5 takes the first branch: vec[hi] = 2, vec[lo] = 9,
                // vec[lo+inc] = 5.
                if (low < midd) {
                    if (low < high) {
                        if (high < midd) {
                            vec[hi] = low; vec[lo] = midd; *(vec + lo + inc) = high;
                        } else {
                            vec[hi] = low; vec[lo] = high; *(vec + lo + inc) = midd;
                        }
                    } else {
                        vec[lo] = midd; *(vec + lo + inc) = low;
                    }
                } else if (midd < high) {
                    vec[hi] = midd;
                    if (high < low) {
                        *(vec + lo + inc) = high;
                    } else {
                        *(vec + lo + inc) = low; vec[lo] = high;
                    }
                } else {
                    *(vec + lo + inc) = midd;
                }
                
                // vec[lo] >= pivot >= vec[hi] now act as sentinels: the upward scan cannot pass hi
                // and the downward scan cannot pass lo+inc, where the pivot sits, so neither loop
                // needs a bounds check.
                vec_lo = vec + lo + inc; vec_me = vec + hi; 
                pkVal = *vec_lo;
                while (true) {
                    // Both scans stop on values equal to the pivot, so a run of equal values is
                    // swapped and split across both parts instead of all landing on one side.
                    do vec_lo += inc; while (*vec_lo > pkVal); 
                    do vec_me -= inc; while (*vec_me < pkVal);
                    // Pointers crossed: every scanned value before vec_lo is >= pivot and every
                    // value after vec_me is <= pivot.
                    if (vec_me < vec_lo) break;
                    val = *vec_lo; *vec_lo = *vec_me; *vec_me = val;
                }
                *(vec + lo + inc) = *vec_me;  *vec_me = pkVal; 
                // The pivot now sits at j, its final place; the left part is lo..j-inc and the
                // right part is i..hi, with i at j+inc or beyond.
                i = (int)(vec_lo - vec);
                j = (int)(vec_me - vec);
                // Compares the right part's span with the left part's: the shorter part is handed
                // off, either to a worker or to the stack, and this loop keeps the other one.
                if (hi - i + inc < j - lo) {
                    // A worker is queued only while fewer than 100 are counted and the part kept
                    // here has more than s_minParallelElement2Count elements; otherwise the
                    // handed-off range goes on the stack.
                    if (s_threadCount < 100 && (j - lo) / inc > Settings.s_minParallelElement2Count) {
                        // Counted before queueing, so the entry point's spin cannot see zero while
                        // this worker is still waiting to start.
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = i; itp.hi = hi;
                        if (wc1 == null) wc1 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortDesc_ITMT_noNaN(vec, data.lo, data.hi, inc);
                            // Runs once the nested call returns, releasing this worker's share of
                            // the count; workers it queued in turn hold their own shares.
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc1, itp); 
                    } else {
                        // Allocated on first use with 100 slots, room for 50 pushed (hi, lo)
                        // pairs.
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi; s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    // Continues with the left part lo..j-inc.
                    hi = j - inc;
                } else {
                    // Mirror case: the left part is not longer, so it is handed off and the right
                    // part is kept.
                    if (s_threadCount < 100 && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = lo; itp.hi = j - inc;
                        if (wc2 == null) wc2 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortDesc_ITMT_noNaN(vec, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc2, itp);  
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        // Pushed as (hi, lo) = (j - inc, lo), matching the pop order above.
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc; s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    // Continues with the right part i..hi.
                    lo = i;
                }
            } //while (true)
        }

        #endregion quicksort IMTNAN

        #region Quicksort IDXIMTNAN
        /// <summary>
        /// Sorts lo, lo+inc, ..., hi of vec ascending and applies every move to vecIdx at the same
        /// offsets, so each int stays paired with the value it started beside. The loop, the
        /// hand-off to workers or the stack and the return rules follow the descending routine
        /// above, with every comparison reversed.
        /// </summary>
        unsafe static void QuickSortAscIDX_ITMT_noNaN(uint* vec, int* vecIdx, int lo, int hi, int inc) {
            int i, j, k, pkInd, pkIdx, lowIdx, middIdx, highIdx;
            uint pkVal, low, midd, high, val;
            WaitCallback wc1 = null, wc2 = null;
            ILQuickSortQueueItemData itp;
            s_quickSortStackPos = -1;
            while (true) {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // sort with Insertion Sort
                    for (j = lo + inc; j <= hi; j+=inc) {
                        val = vec[j];
                        // The int paired with val is carried alongside and written to the same
                        // final slot.
                        k = vecIdx[j];
                        for (i = j - inc; i >= lo; i-=inc) {
                            // Stops at the first predecessor not greater than val; equal values
                            // are not passed, so their pairs keep their order.
                            if (*(vec + i) <= val) break;
                            *(vec + i + inc) = *(vec + i);
                            *(vecIdx + i + inc) = *(vecIdx + i);
                        }
                        *(vec + i + inc) = val;
                        *(vecIdx + i + inc) = k;
                    }
                    if (s_quickSortStackPos < 0)
                        return; //// !!! fast return
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                pkInd = lo + (hi - lo) / inc / 2 * inc; // Pick pivot element from the middle of the current subarray.
                low = vec[lo]; midd = vec[pkInd]; high = vec[hi];
                // Values and their paired ints are both read before any slot is overwritten.
                lowIdx = vecIdx[lo]; middIdx = vecIdx[pkInd]; highIdx = vecIdx[hi];
                vec[pkInd] = *(vec + lo + inc);
                vecIdx[pkInd] = *(vecIdx + lo + inc);
                // Median of three for ascending order: vec[lo] gets the smallest, vec[lo+inc] the
                // median and vec[hi] the largest, each with its paired int. E.g. low = 7, midd =
                // 3, high = 5 takes the first branch: vec[hi] = 7, vec[lo] = 3, vec[lo+inc] = 5.
                if (low > midd) {
                    if (low > high) {
                        if (high > midd) {
                            vec[hi] = low; vec[lo] = midd; *(vec + lo + inc) = high;
                            vecIdx[hi] = lowIdx; vecIdx[lo] = middIdx; *(vecIdx + lo + inc) = highIdx;
                        } else {
                            vec[hi] = low; vec[lo] = high; *(vec + lo + inc) = midd;
                            vecIdx[hi] = lowIdx; vecIdx[lo] = highIdx; *(vecIdx + lo + inc) = middIdx;
                        }
                    } else {
                        vec[lo] = midd; *(vec + lo + inc) = low;
                        vecIdx[lo] = middIdx; *(vecIdx + lo + inc) = lowIdx;
                    }
                } else if (midd > high) {
                    vec[hi] = midd; vecIdx[hi] = middIdx;
                    if (high > low) {
                        *(vec + lo + inc) = high;
                        *(vecIdx + lo + inc) = highIdx;
                    } else {
                        *(vec + lo + inc) = low; vec[lo] = high;
                        *(vecIdx + lo + inc) = lowIdx; vecIdx[lo] = highIdx;
                    }
                } else {
                    *(vec + lo + inc) = midd; *(vecIdx + lo + inc) = middIdx;
                }
                // Pivot and its int are saved so slot lo+inc can be refilled after the partition;
                // vec[lo] <= pivot <= vec[hi] bound both scans.
                i = lo + inc; j = hi; pkVal = *(vec + lo + inc); pkIdx = *(vecIdx + lo + inc);
                while (true) {
                    // Index-based scans; as in the pointer version, both stop on values equal to
                    // the pivot.
                    do i += inc; while (vec[i] < pkVal); 
                    do j -= inc; while (vec[j] > pkVal);
                    if (j < i) break;
#region swap
                    // Swaps the out-of-place values and their ints together.
                    val = vec[i]; k = vecIdx[i]; vec[i] = vec[j]; vec[j] = val; vecIdx[i] = vecIdx[j]; vecIdx[j] = k;
#endregion swap
                }
#region swap
                *(vec + lo + inc) = vec[j]; vec[j] = pkVal; *(vecIdx + lo + inc) = vecIdx[j]; vecIdx[j] = pkIdx;
#endregion swap
                if (hi - i + inc < j - lo) {
                    if (s_threadCount < 100 && (j - lo) / inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = i; itp.hi = hi;
                        if (wc1 == null) wc1 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            // The worker sorts on the same pinned vec and vecIdx, which stay valid
                            // only until the entry point leaves its fixed blocks.
                            QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc1, itp);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi; s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    hi = j - inc;
                } else {
                    if (s_threadCount < 100 && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = lo; itp.hi = j - inc;
                        if (wc2 == null) wc2 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc2, itp);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc; s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = i;
                }
            } //while (true)
        }
        /// <summary>
        /// Descending counterpart of the ascending index routine: identical steps with the
        /// comparisons reversed, so larger values and their paired ints move toward lo.
        /// </summary>
        unsafe static void QuickSortDescIDX_ITMT_noNaN(uint* vec, int* vecIdx, int lo, int hi, int inc) {
            int i, j, k, pkInd, pkIdx, lowIdx, middIdx, highIdx;
            uint pkVal, low, midd, high, val;
            WaitCallback wc1 = null, wc2 = null;
            ILQuickSortQueueItemData itp;
            s_quickSortStackPos = -1;
            while (true) {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // sort with Insertion Sort
                    for (j = lo + inc; j <= hi; j+=inc) {
                        val = vec[j];
                        k = vecIdx[j];
                        for (i = j - inc; i >= lo; i-=inc) {
                            // Breaks on a predecessor greater than or equal to val, leaving equal
                            // values and their ints in their original order.
                            if (*(vec + i) >= val) break;
                            *(vec + i + inc) = *(vec + i);
                            *(vecIdx + i + inc) = *(vecIdx + i);
                        }
                        *(vec + i + inc) = val;
                        *(vecIdx + i + inc) = k;
                    }
                    if (s_quickSortStackPos < 0)
                        return; //// !!! fast return
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                pkInd = lo + (hi - lo) / inc / 2 * inc; // Pick pivot element from the middle of the current subarray.
                low = vec[lo]; midd = vec[pkInd]; high = vec[hi];
                lowIdx = vecIdx[lo]; middIdx = vecIdx[pkInd]; highIdx = vecIdx[hi];
                vec[pkInd] = *(vec + lo + inc);
                vecIdx[pkInd] = *(vecIdx + lo + inc);
                // Leaves the largest of the three at lo, the median at lo+inc and the smallest at
                // hi. E.g. low = 4, midd = 4, high = 8 fails the first test and takes the midd <
                // high branch: vec[hi] = 4, then, since high is not below low, vec[lo+inc] = 4 and
                // vec[lo] = 8.
                if (low < midd) {
                    if (low < high) {
                        if (high < midd) {
                            vec[hi] = low; vec[lo] = midd; *(vec + lo + inc) = high;
                            vecIdx[hi] = lowIdx; vecIdx[lo] = middIdx; *(vecIdx + lo + inc) = highIdx;
                        } else {
                            vec[hi] = low; vec[lo] = high; *(vec + lo + inc) = midd;
                            vecIdx[hi] = lowIdx; vecIdx[lo] = highIdx; *(vecIdx + lo + inc) = middIdx;
                        }
                    } else {
                        vec[lo] = midd; *(vec + lo + inc) = low;
                        vecIdx[lo] = middIdx; *(vecIdx + lo + inc) = lowIdx;
                    }
                } else if (midd < high) {
                    vec[hi] = midd; vecIdx[hi] = middIdx;
                    if (high < low) {
                        *(vec + lo + inc) = high;
                        *(vecIdx + lo + inc) = highIdx;
                    } else {
                        *(vec + lo + inc) = low; vec[lo] = high;
                        *(vecIdx + lo + inc) = lowIdx; vecIdx[lo] = highIdx;
                    }
                } else {
                    *(vec + lo + inc) = midd; *(vecIdx + lo + inc) = middIdx;
                }
                i = lo + inc; j = hi; pkVal = *(vec + lo + inc); pkIdx = *(vecIdx + lo + inc);
                while (true) {
                    // In descending order the upward scan skips values above the pivot and the
                    // downward scan skips values below it.
                    do i += inc; while (vec[i] > pkVal); 
                    do j -= inc; while (vec[j] < pkVal);
                    if (j < i) break;
#region swap
                    val = vec[i]; k = vecIdx[i]; vec[i] = vec[j]; vec[j] = val; vecIdx[i] = vecIdx[j]; vecIdx[j] = k;
#endregion swap
                }
#region swap
                *(vec + lo + inc) = vec[j]; vec[j] = pkVal; *(vecIdx + lo + inc) = vecIdx[j]; vecIdx[j] = pkIdx;
#endregion swap
                if (hi - i + inc < j - lo) {
                    if (s_threadCount < 100 && (j - lo) / inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = i; itp.hi = hi;
                        if (wc1 == null) wc1 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc1, itp);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi; s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    hi = j - inc;
                } else {
                    if (s_threadCount < 100 && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = lo; itp.hi = j - inc;
                        if (wc2 == null) wc2 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc2, itp);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc; s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = i;
                }
            } //while (true)
        }
        #endregion

        #region special IDX quicksort cases MT
        /// <summary>
        /// Sorts vecP[lo], vecP[lo+inc], ..., vecP[hi] ascending. Arrays shorter than two elements
        /// return at once; the range checks are Debug.Assert only, so release builds rely on the
        /// caller.
        /// </summary>
        unsafe static public void QuickSortAscMT(ushort[] vecP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2)
                return;
            // Pinning keeps the raw pointer valid for the workers; the spin stays inside the fixed
            // block so the array is not unpinned while any worker may still touch it.
            fixed (ushort* pvec = vecP) {
                // Counts this caller's own run, so the count cannot reach zero while the first
                // partitions are still queueing workers.
                Interlocked.Increment(ref s_threadCount);
                QuickSortAsc_ITMT_noNaN(pvec, lo, hi, inc);
                // From here on the count falls only as queued workers finish.
                Interlocked.Decrement(ref s_threadCount);
                //spin till all worker threads have completed
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }
        /// <summary>
        /// Descending counterpart of QuickSortAscMT, with the same pinning and waiting steps.
        /// </summary>
        unsafe static public void QuickSortDescMT(ushort[] vecP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2)
                return;
            fixed (ushort* pvec = vecP) {
                Interlocked.Increment(ref s_threadCount);
                QuickSortDesc_ITMT_noNaN(pvec, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount);
                //spin till all worker threads have completed
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }
        /// <summary>
        /// Sorts vecP ascending over lo..hi in steps of inc and moves idxP's entries with their
        /// values; idxP must also reach index hi.
        /// </summary>
        unsafe static public void QuickSortAscIDXMT(ushort[] vecP, int[] idxP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(idxP != null && idxP.Length > hi);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2)
                return;
            int[] arr = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // Both arrays stay pinned until every worker has finished, since the workers write
            // through both pointers.
            fixed (int* idxPtr = idxP) {
                fixed (ushort* vecPtr = vecP) {
                    Interlocked.Increment(ref s_threadCount);
                    QuickSortAscIDX_ITMT_noNaN( vecPtr, idxPtr, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    //spin till all worker threads have completed
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }
        /// <summary>
        /// Descending counterpart of QuickSortAscIDXMT.
        /// </summary>
        unsafe static public void QuickSortDescIDXMT(ushort[] vecP, int[] idxP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null && vecP.Length > hi);
            System.Diagnostics.Debug.Assert(idxP != null && idxP.Length > hi);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2)
                return;
            int[] arr = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            fixed (int* idxPtr = idxP) {
                fixed (ushort* vecPtr = vecP) {
                    // The caller's share is counted here by incrementing, so any count already
                    // present is added to.
                    Interlocked.Increment(ref s_threadCount);
                    QuickSortDescIDX_ITMT_noNaN(vecPtr, idxPtr, lo, hi, inc);
                    // Drops only this caller's share; workers still running keep the count above
                    // zero.
                    Interlocked.Decrement(ref s_threadCount);
                    //spin till all worker threads have completed
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }
        #endregion

        #region quicksort IMTNAN
        /// <summary>
        /// Ascending ushort routine: same insertion-sort cutoff, median of three, sentinel-bounded
        /// partition and hand-off as the descending uint routine, with comparisons reversed so
        /// smaller values end at lo.
        /// </summary>
        unsafe static void QuickSortAsc_ITMT_noNaN(ushort* vec, int lo, int hi, int inc) {
            int i, j, pkInd;
            ushort pkVal, low, midd, high, val;
            ushort* vec_lo, vec_me;
            WaitCallback wc1 = null, wc2 = null;
            ILQuickSortQueueItemData itp;
            s_quickSortStackPos = -1;
            while (true) {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // sort with Insertion Sort
                    for (i = lo + inc; i <= hi; i+=inc) {
                        val = vec[i];
                        for (j = i - inc; j >= lo; j-=inc) {
                            // Stops at a predecessor not greater than val; equal values keep their
                            // relative order.
                            if (*(vec + j) <= val) break;
                            *(vec + j + inc) = *(vec + j);
                        }
                        *(vec + j + inc) = val;
                    }
                    if (s_quickSortStackPos < 0)
                        return; //// !!! premature return
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                pkInd = lo + (hi - lo) / inc / 2 * inc; // Pick pivot element from the middle of the current subarray.
                low = vec[lo];
                midd = vec[pkInd];
                high = vec[hi];
                vec[pkInd] = *(vec + lo + inc);
                // Orders the three samples so vec[lo] <= vec[lo+inc] <= vec[hi]; e.g. low = 1,
                // midd = 6, high = 3 fails the first test, takes midd > high, puts 6 at hi, and
                // since 3 > 1 puts 3 at lo+inc, leaving 1 at lo.
                if (low > midd) {
                    if (low > high) {
                        if (high > midd) {
                            vec[hi] = low; vec[lo] = midd; *(vec + lo + inc) = high;
                        } else {
                            vec[hi] = low; vec[lo] = high; *(vec + lo + inc) = midd;
                        }
                    } else {
                        vec[lo] = midd; *(vec + lo + inc) = low;
                    }
                } else if (midd > high) {
                    vec[hi] = midd;
                    if (high > low) {
                        *(vec + lo + inc) = high;
                    } else {
                        *(vec + lo + inc) = low; vec[lo] = high;
                    }
                } else {
                    *(vec + lo + inc) = midd;
                }
                // The upward scan stops at hi at the latest since vec[hi] >= pivot; the downward
                // scan stops at lo+inc at the latest, where the pivot itself is.
                vec_lo = vec + lo + inc; vec_me = vec + hi; 
                pkVal = *vec_lo;
                while (true) {
                    // Two scans on one line: vec_lo skips values below the pivot, vec_me skips
                    // values above it.
                    do vec_lo += inc; while (*vec_lo < pkVal); do vec_me -= inc; while (*vec_me > pkVal);
                    if (vec_me < vec_lo) break;
                    val = *vec_lo; *vec_lo = *vec_me; *vec_me = val;
                }
                *(vec + lo + inc) = *vec_me;  *vec_me = pkVal; 
                i = (int)(vec_lo - vec);
                j = (int)(vec_me - vec);
                // If the right part i..hi spans less than lo..j-inc it is handed off; e.g. lo = 0,
                // hi = 20, inc = 1, j = 14, i = 15 give 6 < 14, so 15..20 leaves and this loop
                // keeps 0..13.
                if (hi - i + inc < j - lo) {
                    if (s_threadCount < 100 && (j - lo) / inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = i; itp.hi = hi;
                        if (wc1 == null) wc1 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortAsc_ITMT_noNaN(vec, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc1, itp);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi; s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    hi = j - inc;
                } else {
                    if (s_threadCount < 100 && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = lo; itp.hi = j - inc;
                        if (wc2 == null) wc2 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortAsc_ITMT_noNaN(vec, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc2, itp);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc; s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = i;
                }
            } //while (true)
        }
        /// <summary>
        /// Descending ushort routine; same steps as the ascending one above it, with the
        /// comparisons reversed so larger values end at lo.
        /// </summary>
        unsafe static void QuickSortDesc_ITMT_noNaN(ushort* vec, int lo, int hi, int inc) {
            int i, j, pkInd;
            ushort pkVal, low, midd, high, val;
            ushort* vec_lo, vec_me;
            WaitCallback wc1 = null, wc2 = null;
            ILQuickSortQueueItemData itp;
            s_quickSortStackPos = -1;
            while (true) {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // sort with Insertion Sort
                    for (i = lo + inc; i <= hi; i+=inc) {
                        val = vec[i];
                        for (j = i - inc; j >= lo; j-=inc) {
                            // Stops at a predecessor that is not smaller; equal values are not
                            // passed.
                            if (*(vec + j) >= val) break;
                            *(vec + j + inc) = *(vec + j);
                        }
                        *(vec + j + inc) = val;
                    }
                    if (s_quickSortStackPos < 0)
                        return; //// !!! premature return
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                pkInd = lo + (hi - lo) / inc / 2 * inc; // Pick pivot element from the middle of the current subarray.
                low = vec[lo];
                midd = vec[pkInd];
                high = vec[hi];
                vec[pkInd] = *(vec + lo + inc);
                // Median of three for descending order: largest to lo, median to lo+inc, smallest
                // to hi, so both scans below stay inside the range.
                if (low < midd) {
                    if (low < high) {
                        if (high < midd) {
                            vec[hi] = low; vec[lo] = midd; *(vec + lo + inc) = high;
                        } else {
                            vec[hi] = low; vec[lo] = high; *(vec + lo + inc) = midd;
                        }
                    } else {
                        vec[lo] = midd; *(vec + lo + inc) = low;
                    }
                } else if (midd < high) {
                    vec[hi] = midd;
                    if (high < low) {
                        *(vec + lo + inc) = high;
                    } else {
                        *(vec + lo + inc) = low; vec[lo] = high;
                    }
                } else {
                    *(vec + lo + inc) = midd;
                }
                vec_lo = vec + lo + inc; vec_me = vec + hi; 
                pkVal = *vec_lo;
                while (true) {
                    // vec_lo skips values above the pivot, vec_me values below it; equal values
                    // stop both.
                    do vec_lo += inc; while (*vec_lo > pkVal); do vec_me -= inc; while (*vec_me < pkVal);
                    if (vec_me < vec_lo) break;
                    val = *vec_lo; *vec_lo = *vec_me; *vec_me = val;
                }
                *(vec + lo + inc) = *vec_me;  *vec_me = pkVal; 
                i = (int)(vec_lo - vec);
                j = (int)(vec_me - vec);
                // Same hand-off rule: the shorter part goes to a worker or to the stack.
                if (hi - i + inc < j - lo) {
                    if (s_threadCount < 100 && (j - lo) / inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = i; itp.hi = hi;
                        if (wc1 == null) wc1 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortDesc_ITMT_noNaN(vec, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc1, itp); 
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi; s_quickSortStackMT[++s_quickSortStackPos] = i;
                    }
                    // Keeps the left part lo..j-inc.
                    hi = j - inc;
                } else {
                    if (s_threadCount < 100 && ((hi - i + inc) / inc) > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itp.lo = lo; itp.hi = j - inc;
                        if (wc2 == null) wc2 = new WaitCallback(state => {
                            ILQuickSortQueueItemData data = (ILQuickSortQueueItemData)state;
                            QuickSortDesc_ITMT_noNaN(vec, data.lo, data.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
                        ThreadPool.QueueUserWorkItem(wc2, itp);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = j - inc; s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    // Keeps the right part i..hi; the next pass re-checks it against the
                    // insertion-sort cutoff.
                    lo = i;
                }
            } //while (true)
        }
        #endregion quicksort IMTNAN
    }
}

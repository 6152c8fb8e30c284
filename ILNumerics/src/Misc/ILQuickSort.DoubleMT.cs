/*
 * Sorts a strided range of an array in place (elements lo, lo+inc, … up to hi) with an iterative
 * quicksort, ascending or descending, and can permute a parallel int index array in step with the
 * values. The public double entry points pin the arrays and run a NaN pre-pass that may shrink hi.
 * They then pass raw pointers to the *_ITMT_noNaN workers. A worker picks a median-of-three pivot,
 * partitions, then either queues one part to the thread pool or pushes its bounds onto the static
 * stack s_quickSortStackMT (top index s_quickSortStackPos); short ranges are finished by insertion
 * sort. s_threadCount counts the calling unit plus each queued part, and the entry points spin
 * until it reaches zero; QuickSortDescIDXST works the same way on bytes without queuing.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ILNumerics.Misc {

    /// <summary>
    /// Simple, high performance QuickSort implementation to be used with ILNumerics.
    /// <remarks>
    /// E.g. for sorting the values in NDArrays. 
    /// Best performance when working on managed arrays directly.
    /// </remarks>
    /// </summary>
    public partial class ILQuickSort {

        private static bool Check4A<T>(T[] vec,  int lo, int hi, int pivIndex, int inc) {
            double pivotItem = Convert.ToDouble(vec[pivIndex].ToString());
            int j ;
            // Walks lo, lo+inc, … and includes pivIndex only when pivIndex − lo is a multiple of
            // inc; the pivot compared with itself never fails.
            for (j = lo; j <=pivIndex ; j += inc) {
                if (Convert.ToDouble(vec[j].ToString()) > pivotItem)
                    return false;
            }
            // Walks down from hi in the same stride; the first element below the pivot gives
            // false.
            for (j = hi; j >= pivIndex; j -= inc) {
                if (Convert.ToDouble(vec[j].ToString()) < pivotItem)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Mirror of Check4A for descending order: elements left of the pivot must be no smaller
        /// than it, elements right of it no greater.
        /// </summary>
        private static bool Check4D<T>(T[] vec, int lo, int hi, int pivIndex, int inc) {
            #region header
            double pivotItem = Convert.ToDouble(vec[pivIndex].ToString());
            int j;
            #endregion
            #region ast
            for (j = lo; j <= pivIndex; j += inc) {
                if (Convert.ToDouble(vec[j].ToString()) < pivotItem)
                    return false;
            }
            for (j = hi; j >= pivIndex; j -= inc) {
                if (Convert.ToDouble(vec[j].ToString()) > pivotItem)
                    return false;
            }
            #endregion
            return true;
        }

        /// <summary>
        /// Tests a finished partition step on a contiguous range (stride 1). Elements
        /// loBound..loSwap-2 must be &lt;= pivotItem and elements hiSwap+1..hiBound-1 must be &gt;
        /// pivotItem. Each test is written as !(x &lt;= p) or !(x &gt; p), so a NaN element makes
        /// the check return false instead of passing.
        /// </summary>
        private static bool Check3(double[] vec, int hiBound, int loBound, int loSwap, int hiSwap, double pivotItem) {
            for (int i=loBound; i<loSwap-1; i++)
                if (!(vec[i] <= pivotItem))
                    return false;
            for (int i = hiSwap+1; i < hiBound; i++)
                if (!(vec[i] > pivotItem))
                    return false;
            // When the scan indices have not crossed, the two elements under them must already sit
            // on their correct sides.
            if (loSwap < hiSwap) {
                if (!(vec[loSwap] <= pivotItem) || !(pivotItem < vec[ hiSwap]) )
                    return false;
            } else {
                // After crossing, vec[hiSwap] must belong to the low side and the indices must
                // stay ordered: loBound <= loSwap <= hiSwap+1 <= hiBound+1.
                if (!(vec[hiSwap] <= pivotItem) || loBound > loSwap || loSwap > hiSwap+1 || hiSwap+1 > hiBound+1)
                    return false;
                
            }
            return true;
        }

        /// <summary>
        /// Checks only the low side of a partition: elements loBound+1..loSwap-2 must be &lt;=
        /// pivotItem. The loSwap &gt; hiSwap+1 test sits inside the loop, so it is evaluated only
        /// when that range holds at least one element.
        /// </summary>
        private static bool Check1(double[] vec, int loBound, int loSwap, int hiSwap, double pivotItem) {
            for (int i = loBound+1; i < loSwap-1; i++)
                if (!(vec[i] <= pivotItem) || loSwap > hiSwap+1)
                    return false;
            return true;
            

        }

        /// <summary>
        /// Checks only the high side: elements hiSwap+1..hiBound-1 must be &gt; pivotItem, with the
        /// same in-loop index test as Check1.
        /// </summary>
        private static bool Check2(double[] vec, int hiBound, int loSwap, int hiSwap, double pivotItem) {
            for (int i = hiSwap+1; i < hiBound; i++)
                if (!(vec[i] > pivotItem) || loSwap > hiSwap+1)
                    return false;
            return true;

        }

        /// <summary>
        /// Sorts bytes in descending order within the strided range and applies each move to idxP
        /// at the same position, so idxP ends up holding the original indices in sorted order. The
        /// work runs on the calling thread only, using the shared static stack. The bounds of a
        /// deferred part are pushed as a pair, hi first, then lo, so the pop order is lo then hi.
        /// </summary>
        public static unsafe void QuickSortDescIDXST(byte[] vecP, int[] idxP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // The early exit tests the whole array length, not the length of lo..hi.
            if (vecP.Length < 2) return;
            // Emptying the stack here is what lets the loop end: the method returns once a short
            // range is finished and no bounds are pending.
            s_quickSortStackPos = -1;
            int j, l,r;
            byte vj, pivot, vr;
            int innerRjIdx, pivotIdx, l1;
            // short circuit small sizes by insertion sort
            fixed (int* vecPIdx = idxP)
            fixed (byte* vecP2 = vecP) {
                do {
                    // Ranges spanning fewer than s_minimumQuicksortLength strides are finished by
                    // insertion sort. For example, with a threshold of 10 and inc = 2, a range
                    // with hi − lo = 18 (10 elements) is insertion sorted.
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                        for (j = lo + inc; j <= hi; j+=inc) {
                            vj = vecP2[j]; pivotIdx = vecPIdx[j];
                            for (r = j - inc; r >= lo; r-=inc) {
                                // Shifting stops at the first element >= vj, so equal bytes keep
                                // their order and the sort is descending; the index travels with
                                // each shifted byte.
                                if ((vr = vecP2[r]) >= vj) break;
                                vecP2[r + inc] = vr;
                                vecPIdx[r + inc] = vecPIdx[r];
                            }
                            // r is one stride below the insertion slot, either the element that
                            // stopped the shift or lo − inc.
                            vecP2[r + inc] = vj; vecPIdx[r + inc] = pivotIdx;
                        }
                        // Continues with the next deferred range; the pair was pushed hi first, so
                        // lo is popped first.
                        if (s_quickSortStackPos < 0) return;
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                        continue;
                    }
                    // Example: lo = 0, hi = 10, inc = 2 gives (10/2/2)*2 = 4, so l1 = 4, which
                    // lies on the lo grid. Dividing by inc before halving keeps the middle on the
                    // grid even when hi − lo is an odd number of strides.
                    l1 = lo + ((hi - lo) / inc / 2)*inc; // N.B. must be a multiple of inc!
                    byte vLo = vecP2[lo], vLoPlusL1 = vecP2[l1], vHi = vecP2[hi];
                    int idxLo = vecPIdx[lo], idxLoPlusL1 = vecPIdx[l1], idxHi = vecPIdx[hi];
                    // The element at lo+inc is moved into the middle slot before lo+inc receives
                    // the median, so no value or index is lost. The three sampled values are held
                    // in locals, so writing the slot at l1 does not affect the comparison below.
                    vecP2[l1] = vecP2[lo + inc]; vecPIdx[l1] = vecPIdx[lo + inc];
                    // The branches put the largest of the three samples at lo, the median at
                    // lo+inc, and the smallest at hi. For example, samples 2, 5, 9 at lo, l1, hi
                    // become 9 at lo, 5 at lo+inc and 2 at hi; the pivot is 5.
                    if (vLo < vLoPlusL1) {
                        if (vLoPlusL1 < vHi) {
                            // sort 
                            vecP2[hi] = (byte)vLo;
                            vecP2[lo] = (byte)vHi;
                            vecP2[lo + inc] = (byte)vLoPlusL1;
                            vecPIdx[hi] = idxLo;
                            vecPIdx[lo] = idxHi;
                            vecPIdx[lo+inc] = idxLoPlusL1;
                        } else {
                            if (vLo < vHi) {
                                vecP2[lo] = vLoPlusL1;
                                vecP2[lo + inc] = vHi;
                                vecP2[hi] = (byte)vLo;
                                vecPIdx[lo] = idxLoPlusL1;
                                vecPIdx[lo + inc] = idxHi;
                                vecPIdx[hi] = idxLo;
                            } else {
                                vecP2[lo] = vLoPlusL1;
                                vecP2[lo + inc] = vLo;
                                vecPIdx[lo] = idxLoPlusL1;
                                vecPIdx[lo + inc] = idxLo;
                            }
                        }
                    } else {
                        if (vLoPlusL1 < vHi) {
                            if (vLo < vHi) {
                                vecP2[lo] = vHi;
                                vecP2[hi] = vLoPlusL1;
                                vecP2[lo + inc] = vLo;
                                vecPIdx[lo] = idxHi;
                                vecPIdx[hi] = idxLoPlusL1;
                                vecPIdx[lo + inc] = idxLo;
                            } else {
                                vecP2[hi] = vLoPlusL1;
                                vecP2[lo + inc] = vHi;
                                vecPIdx[hi] = idxLoPlusL1;
                                vecPIdx[lo + inc] = idxHi;
                            }
                        } else {
                            // keep sorted 
                            vecP2[lo + inc] = vLoPlusL1;
                            vecPIdx[lo + inc] = idxLoPlusL1;
                        }
                    }
                    // The pivot stays parked at lo+inc during the scan. vec[hi] <= pivot stops the
                    // upward scan, and the pivot itself stops the downward scan, so neither scan
                    // leaves the range without a bounds test.
                    l = lo + inc; r = hi;
                    pivot = vecP2[lo + inc];
                    pivotIdx = vecPIdx[lo + inc];
                    // l skips elements greater than the pivot (they belong to the left), and r
                    // skips elements smaller than it. Equal elements stop both scans and get
                    // swapped, which spreads runs of equal values across both sides.
                    do {
                            do {
                                l += inc;
                            } while (vecP2[l] > pivot );
                            do {
                                r -= inc;
                            } while (vecP2[r] < pivot);
                            // Once r has passed l, positions up to r belong to the left and
                            // positions from l on belong to the right.
                            if ( r < l) break;
                            byte tmp = vecP2[l];
                            innerRjIdx = vecPIdx[l];
                            vecP2[l] = vecP2[r];
                            vecP2[r] = tmp;
                            vecPIdx[l] = vecPIdx[r];
                            vecPIdx[r] = innerRjIdx;
                    }while (true);
                    // The pivot moves to its final slot r. The element from r takes the slot at
                    // lo+inc; it is >= pivot, so the left side stays valid.
                    vecP2[lo + inc] = vecP2[r];
                    vecPIdx[lo + inc] = vecPIdx[r];
                    vecP2[r] = pivot;
                    vecPIdx[r] = pivotIdx;
                    // Compares the sizes of the two parts, right = hi − l + inc and left = r − lo
                    // (in raw index units). The larger part is pushed and the loop continues with
                    // the smaller one. Example, inc = 1, lo = 0, hi = 99, r = 30, l = 31: right =
                    // 69 is not smaller than left = 30, so 31..99 is pushed and 0..29 is sorted
                    // next.
                    if (!(hi - l+inc < r - lo)) {
                        // The stack is allocated on first use, with room for 50 pairs of bounds. A
                        // pair is added only when the working range drops to at most half its
                        // size, so the number of pending pairs grows roughly with log2 of the
                        // range length.
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = l;
                        hi = r-inc;
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = r-inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        lo = l;
                    }
                } while (true);
            }
        }

        

        /// <summary>
        /// Sorts the strided range of doubles in ascending order using all threads needed. It
        /// returns only after every part queued by the worker has finished, because each part holds
        /// a count on s_threadCount until it is done.
        /// </summary>
        public static unsafe void QuickSortAscMT(double[] vecP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            fixed (double* vecP2 = vecP) {
                // NaN check will adjust hi if NaN stuff at the end of the array
                if (checkNaNAsc(lo, ref hi, inc, vecP2)) return;
                // The caller's own work unit is counted first, so the count is above zero while
                // this thread partitions.
                Interlocked.Increment(ref s_threadCount);
                QuickSortAsc_ITMT_noNaN(vecP2, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount);
                // The wait runs inside the fixed block, so the array stays pinned until every pool
                // thread still writing through the pointer has finished.
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }

        /// <summary>
        /// Descending counterpart of the double QuickSortAscMT. When checkNaNDesc returns true, the
        /// call ends without sorting; otherwise it sorts lo..hi with the value of hi that the check
        /// may have adjusted.
        /// </summary>
        public static unsafe void QuickSortDescMT(double[] vecP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            fixed (double* vecP2 = vecP) {
                if (checkNaNDesc(lo, ref hi, inc, vecP2)) return;
                Interlocked.Increment(ref s_threadCount);
                QuickSortDesc_ITMT_noNaN(vecP2, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount);
                SpinWait.SpinUntil(()=> s_threadCount <= 0);
            }
        }

        /// <summary>
        /// Sorts doubles in ascending order and reorders idxP in the same way, so idxP[k] keeps
        /// following the value it started with. Both arrays are pinned for the whole sort and wait.
        /// </summary>
        public static unsafe void QuickSortAscIDXMT(double[] vecP, int[] idxP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            var pre = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            fixed (int* idxP2 = idxP) {
                fixed (double* vecP2 = vecP) {
                    // NaN check will adjust hi if NaN stuff at the end of the array
                    if (checkNaNIDXAsc(lo, ref hi, inc, idxP2, vecP2)) return;
                    // Same count, sort and wait protocol as the non-index entry points, applied to
                    // the value pointer and index pointer together.
                    Interlocked.Increment(ref s_threadCount);
                    QuickSortAscIDX_ITMT_noNaN(vecP2, idxP2, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }

        /// <summary>
        /// Descending counterpart of QuickSortAscIDXMT. It pins idxP and vecP, screens NaN values
        /// with checkNaNIDXDesc, and then sorts both arrays in step.
        /// </summary>
        public static unsafe void QuickSortDescIDXMT(double[] vecP, int[] idxP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            var pre = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            fixed (int* idxP2 = idxP) {
                fixed (double* vecP2 = vecP) {
                    // NaN check will adjust hi if NaN stuff at the end of the array
                    if (checkNaNIDXDesc(lo, ref hi, inc, idxP2, vecP2)) return;
                    // The count, decrement and wait follow the same pattern as the other entry points.
                    Interlocked.Increment(ref s_threadCount);
                    QuickSortDescIDX_ITMT_noNaN(vecP2, idxP2, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }

        /// <summary>
        /// Ascending worker on a pinned double pointer; it assumes NaN values have already been
        /// moved out of lo..hi. Each call, on the caller thread or a pool thread, loops until its
        /// own work is finished. It narrows lo/hi in place, hands off one part of each partition,
        /// and pops deferred parts from the static stack. Pool callbacks call this same method on a
        /// subrange.
        /// </summary>
        private static unsafe void QuickSortAsc_ITMT_noNaN(double* vec, int lo, int hi, int inc) {
            int j, r, l1;
            double pivot, tmp, vLo, vLoPlusL1, vHi;
            double* innerL, innerR;
            ILQuickSortQueueItemData itmData;
            int tLo, tHi;
            WaitCallback cb2 = null;
            WaitCallback cb1 = null;
            #region ast
            // Resetting the stack top here means this call starts with no deferred ranges of its
            // own.
            s_quickSortStackPos = -1;
            do {
                // Short-range insertion sort on the stride; the break on tmp <= pivot makes it
                // stable and ascending.
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    for (j = lo + inc; j <= hi; j += inc) {
                        pivot = vec[j];
                        for (r = j - inc; r >= lo; r -= inc) {
                            tmp = vec[r];
                            // Elements equal to the value being inserted are not passed, so ties
                            // keep their original order.
                            if (tmp <= pivot) break;
                            (vec + r)[inc] = tmp;
                        }
                        (vec + r)[inc] = pivot;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                // Example: lo = 3, hi = 12, inc = 3 gives (9/3/2)*3 = 3, so l1 = 6, a position on
                // the stride grid.
                l1 = lo + ((hi - lo)/inc/2)*inc; // N.B. must be a multiple of inc!
                vLo = vec[lo]; vLoPlusL1 = vec[l1]; vHi = vec[hi];
                // Frees lo+inc for the median by moving its element to the middle slot, which was
                // already read into vLoPlusL1.
                vec[l1] = (vec + lo)[inc];
                // Sorts the three samples so that the smallest is at lo, the median at lo+inc and
                // the largest at hi. Example: vec[lo] = 5, vec[l1] = 1, vec[hi] = 3 take the vLo >
                // vLoPlusL1, vLo > vHi, vHi > vLoPlusL1 path, giving 1, 3, 5 and pivot 3.
                if (vLo > vLoPlusL1) {
                    if (vLo > vHi) {
                        if (vHi > vLoPlusL1) {
                            vec[hi] = vLo;
                            vec[lo] = vLoPlusL1;
                            (vec + lo)[inc] = vHi;
                        } else {
                            vec[hi] = vLo;
                            vec[lo] = vHi;
                            (vec + lo)[inc] = vLoPlusL1;
                        }
                    } else {
                        vec[lo] = vLoPlusL1;
                        (vec + lo)[inc] = vLo;
                    }
                } else {
                    if (vLoPlusL1 > vHi) {
                        vec[hi] = vLoPlusL1;
                        if (vHi > vLo) {
                            (vec + lo)[inc] = vHi;
                        } else {
                            (vec + lo)[inc] = vLo;
                            vec[lo] = vHi;
                        } 
                    } else {
                        (vec + lo)[inc] = vLoPlusL1;
                    }
                }
                // Scans with pointers stepped by inc. vec[hi] >= pivot and the pivot itself act as
                // sentinels, so the inner while loops have no bounds tests.
                innerL = (vec + lo) + inc;
                innerR = vec + hi;
                pivot = *innerL;
                do {
                    // Each round first steps past the element just swapped (or past the pivot on
                    // the first round) before scanning for the next out-of-place element.
                    innerL += inc;
                    while (*innerL < pivot) innerL += inc;
                    innerR -= inc;
                    while (*innerR > pivot) innerR -= inc;
                    // The pointers have crossed, so the exchange phase is over.
                    if (innerR < innerL) break;
                    tmp = *innerL;
                    *innerL = *innerR;
                    *innerR = tmp;
                    
                } while (true);
                (vec + lo)[inc] = *innerR;
                *innerR = pivot;
                // Turns the crossing pointers back into indices. The left part is lo..tHi−inc and
                // the right part is tLo..hi; anything between them equals the pivot and is already
                // in place.
                tLo = (int)(innerL - vec); tHi = (int)(innerR - vec);
                // When the right part is smaller, it is handed off (queued or pushed) and this
                // loop keeps the larger left part by lowering hi. Otherwise the left part is
                // handed off and lo moves up. Example, inc = 1, lo = 0, hi = 99, tHi = 30, tLo =
                // 31: 69 < 30 is false, so 0..29 is handed off and lo becomes 31.
                if (hi - tLo + inc < tHi - lo) {
                    // A part goes to the pool only while fewer than 100 units are counted and the
                    // larger, retained part spans more than s_minParallelElement2Count strides;
                    // the part actually queued is the smaller right part.
                    if (s_threadCount < 100 && (tHi-lo)/inc > Settings.s_minParallelElement2Count) {
                        // The count is raised before queuing, so the entry point's spin cannot see
                        // zero between the handoff and the start of the callback.
                        Interlocked.Increment(ref s_threadCount);
                        // itmData is filled field by field without being constructed, so it is a
                        // struct. Passing it as the object state boxes a copy, which keeps this
                        // queued range unchanged when itmData is reused for later partitions.
                        itmData.lo = tLo; itmData.hi = hi;
                        // The callback captures vec and inc and is created once per worker call;
                        // the range travels in the state object, so one delegate serves every
                        // handoff from this call.
                        if (cb2 == null) cb2 = (state) => {
                            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)state;
                            QuickSortAsc_ITMT_noNaN(vec, part.lo, part.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        // The queued part is sorted on a pool thread, and the callback's decrement
                        // releases the count taken just above.
                        ThreadPool.QueueUserWorkItem(cb2, itmData);
                    }
                    else {
                        // Without a pool handoff the right part is deferred on the stack, pushed
                        // hi first so lo pops first.
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = tLo;
                    }
                    // The loop continues with the left part.
                    hi = tHi-inc;
                } else {
                    // Same handoff rule for the other case: the left part lo..tHi−inc is handed
                    // off, and the retained right part's size decides whether it may be queued.
                    if (s_threadCount < 100 && (hi-tLo+inc)/inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itmData.lo = lo; itmData.hi = tHi-inc;
                        if (cb1 == null) cb1 = (state) => {
                            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)state;
                            QuickSortAsc_ITMT_noNaN(vec, part.lo, part.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(cb1, itmData);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = tHi-inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    // The loop continues with the right part, tLo..hi.
                    lo = tLo;
                } 
            } while (true);
            #endregion
        }

        /// <summary>
        /// Descending twin of QuickSortAsc_ITMT_noNaN. Every value comparison in the insertion
        /// sort, the pivot choice and the scans is reversed, while the handoff, stack and counting
        /// logic is identical.
        /// </summary>
        private static unsafe void QuickSortDesc_ITMT_noNaN(double* vec, int lo, int hi, int inc) {
            int j, r, l1;
            double pivot, tmp, vLo, vLoPlusL1, vHi;
            double* innerL, innerR;
            ILQuickSortQueueItemData itmData;
            int tLo, tHi;
            WaitCallback cb2 = null;
            WaitCallback cb1 = null;
            #region ast
            s_quickSortStackPos = -1;
            do {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    for (j = lo + inc; j <= hi; j += inc) {
                        pivot = vec[j];
                        for (r = j - inc; r >= lo; r -= inc) {
                            tmp = vec[r];
                            // Stops at the first element >= the inserted value, giving a stable
                            // descending insertion.
                            if (tmp >= pivot) break;
                            (vec + r)[inc] = tmp;
                        }
                        (vec + r)[inc] = pivot;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                l1 = lo + ((hi - lo)/inc/2)*inc; // N.B. must be a multiple of inc!
                vLo = vec[lo]; vLoPlusL1 = vec[l1]; vHi = vec[hi];
                vec[l1] = (vec + lo)[inc];
                // Places the largest sample at lo, the median at lo+inc and the smallest at hi.
                // Example: 1, 5, 3 at lo, l1, hi take the vLo < vLoPlusL1, vLo < vHi, vHi <
                // vLoPlusL1 path and become 5, 3, 1.
                if (vLo < vLoPlusL1) {
                    if (vLo < vHi) {
                        if (vHi < vLoPlusL1) {
                            vec[hi] = vLo;
                            vec[lo] = vLoPlusL1;
                            (vec + lo)[inc] = vHi;
                        } else {
                            vec[hi] = vLo;
                            vec[lo] = vHi;
                            (vec + lo)[inc] = vLoPlusL1;
                        }
                    } else {
                        vec[lo] = vLoPlusL1;
                        (vec + lo)[inc] = vLo;
                    }
                } else {
                    if (vLoPlusL1 < vHi) {
                        vec[hi] = vLoPlusL1;
                        if (vHi < vLo) {
                            (vec + lo)[inc] = vHi;
                        } else {
                            (vec + lo)[inc] = vLo;
                            vec[lo] = vHi;
                        }
                    } else {
                        (vec + lo)[inc] = vLoPlusL1;
                    }
                }
                innerL = (vec + lo) + inc;
                innerR = vec + hi;
                pivot = *innerL;
                // Left scan skips values above the pivot and right scan skips values below it, so
                // larger values collect on the left.
                do {
                    innerL += inc;
                    while (*innerL > pivot) innerL += inc;
                    innerR -= inc;
                    while (*innerR < pivot) innerR -= inc;
                    if (innerR < innerL) break;
                    tmp = *innerL;
                    *innerL = *innerR;
                    *innerR = tmp;

                } while (true);
                (vec + lo)[inc] = *innerR;
                *innerR = pivot;
                tLo = (int)(innerL - vec); tHi = (int)(innerR - vec);
                // The right part is handed off when it is the smaller one, exactly as in the
                // ascending worker.
                if (hi - tLo + inc < tHi - lo) {
                    if (s_threadCount < 100 && (tHi-lo)/inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itmData.lo = tLo; itmData.hi = hi;
                        if (cb2 == null) cb2 = (state) => {
                            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)state;
                            QuickSortDesc_ITMT_noNaN(vec, part.lo, part.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(cb2, itmData);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = tLo;
                    }
                    hi = tHi-inc;
                } else {
                    if (s_threadCount < 100 && (hi-tLo+inc)/inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itmData.lo = lo; itmData.hi = tHi-inc;
                        if (cb1 == null) cb1 = (state) => {
                            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)state;
                            QuickSortDesc_ITMT_noNaN(vec, part.lo, part.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(cb1, itmData);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = tHi-inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = tLo;
                }
            } while (true);
            #endregion
        }

        /// <summary>
        /// Ascending worker that moves values and indices together; vecIdx[k] always stays paired
        /// with vec[k]. It uses integer positions l and r rather than pointers, but its pivot
        /// choice, sentinels and handoff rules match QuickSortAsc_ITMT_noNaN.
        /// </summary>
        private static unsafe void QuickSortAscIDX_ITMT_noNaN(double* vec, int* vecIdx, int lo, int hi, int inc) {
            int j, l, r, l1, innerRjIdx, pivotIdx;
            double pivot, tmp, vLo, vLoPlusL1, vHi;

            ILQuickSortQueueItemData itmData;
            int tLo, tHi;
            WaitCallback cb2 = null;
            WaitCallback cb1 = null;
            #region ast
            s_quickSortStackPos = -1;
            do {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    for (j = lo + inc; j <= hi; j += inc) {
                        pivot = vec[j]; pivotIdx = vecIdx[j];
                        for (r = j - inc; r >= lo; r -= inc) {
                            tmp = vec[r];
                            if (tmp <= pivot) break;
                            (vec + r)[inc] = tmp; (vecIdx + r)[inc] = vecIdx[r];
                        }
                        (vec + r)[inc] = pivot; (vecIdx + r)[inc] = pivotIdx;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                l1 = lo + ((hi - lo)/inc/2)*inc; // N.B. must be a multiple of inc!
                vLo = vec[lo]; vLoPlusL1 = vec[l1]; vHi = vec[hi];
                // The indices of the three samples are saved along with their values, because the
                // branch writes below overwrite slots at lo, l1 and hi.
                int idxLo = vecIdx[lo], idxLoPlusL1 = vecIdx[l1], idxHi = vecIdx[hi];
                vec[l1] = (vec + lo)[inc];
                // The index at lo+inc follows its value into the middle slot.
                vecIdx[l1] = (vecIdx + lo)[inc];
                if (vLo > vLoPlusL1) {
                    if (vLo > vHi) {
                        if (vHi > vLoPlusL1) {
                            vec[hi] = vLo;
                            vec[lo] = vLoPlusL1;
                            (vec + lo)[inc] = vHi;
                            vecIdx[hi] = idxLo;
                            vecIdx[lo] = idxLoPlusL1;
                            (vecIdx + lo)[inc] = idxHi;
                        } else {
                            vec[hi] = vLo;
                            vec[lo] = vHi;
                            (vec + lo)[inc] = vLoPlusL1;
                            vecIdx[hi] = idxLo;
                            vecIdx[lo] = idxHi;
                            (vecIdx + lo)[inc] = idxLoPlusL1;
                        }
                    } else {
                        vec[lo] = vLoPlusL1;
                        (vec + lo)[inc] = vLo;
                        vecIdx[lo] = idxLoPlusL1;
                        (vecIdx + lo)[inc] = idxLo;
                    }
                } else {
                    if (vLoPlusL1 > vHi) {
                        vec[hi] = vLoPlusL1;
                        vecIdx[hi] = idxLoPlusL1;
                        if (vHi > vLo) {
                            (vec + lo)[inc] = vHi;
                            (vecIdx + lo)[inc] = idxHi;
                        } else {
                            (vec + lo)[inc] = vLo;
                            vec[lo] = vHi;
                            (vecIdx + lo)[inc] = idxLo;
                            vecIdx[lo] = idxHi;
                        }
                    } else {
                        (vec + lo)[inc] = vLoPlusL1;
                        (vecIdx + lo)[inc] = idxLoPlusL1;
                    }
                }
                // l starts at the parked pivot and r at the sentinel hi, as in the pointer
                // version.
                l = lo + inc; r = hi;
                pivot = (vec + lo)[inc];
                pivotIdx = (vecIdx + lo)[inc];
                do {
                    l += inc;
                    while (vec[l] < pivot) l += inc;
                    r -= inc;
                    while (vec[r] > pivot) r -= inc;
                    if (r < l) break;
                    tmp = vec[l];
                    innerRjIdx = vecIdx[l];
                    vec[l] = vec[r];
                    vec[r] = tmp;
                    vecIdx[l] = vecIdx[r];
                    vecIdx[r] = innerRjIdx;
                } while (true);
                (vec + lo)[inc] = vec[r];
                // The pivot value and its saved index go to r together, and the displaced pair
                // moves to lo+inc.
                vec[r] = pivot;
                (vecIdx + lo)[inc] = vecIdx[r];
                vecIdx[r] = pivotIdx;
                // l and r are already indices, so no pointer conversion is needed before splitting
                // into lo..tHi−inc and tLo..hi.
                tLo = l; tHi = r;
                if (hi - tLo + inc < tHi - lo) {
                    // The handoff passes both pointers to the callback; the range comes from the
                    // boxed itmData copy.
                    if (s_threadCount < 100 && (tHi-lo)/inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itmData.lo = tLo; itmData.hi = hi;
                        if(cb2 == null) cb2 = (state) => {
                            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)state;
                            QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, part.lo, part.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(cb2, itmData);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = tLo;
                    }
                    hi = tHi-inc;
                } else {
                    if (s_threadCount < 100 && (hi-tLo+inc)/inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itmData.lo = lo; itmData.hi = tHi-inc;
                        if (cb1==null) cb1 = (state) => {
                            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)state;
                            QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, part.lo, part.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(cb1, itmData);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = tHi-inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = tLo;
                }
            } while (true);
            #endregion
        }

        /// <summary>
        /// Descending index-carrying worker: mirror of QuickSortAscIDX_ITMT_noNaN with every value
        /// comparison reversed and each value move copied to vecIdx.
        /// </summary>
        private static unsafe void QuickSortDescIDX_ITMT_noNaN(double* vec, int* vecIdx, int lo, int hi, int inc) {
            int j, l, r, l1, innerRjIdx, pivotIdx;
            double pivot, tmp, vLo, vLoPlusL1, vHi;
            ILQuickSortQueueItemData itmData;
            int tLo, tHi;
            #region ast
            // The stack top is reset before the delegates are declared; only the order of these
            // statements differs from the other workers.
            s_quickSortStackPos = -1;
            WaitCallback cb2 = null;
            WaitCallback cb1 = null;
            do {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    for (j = lo + inc; j <= hi; j += inc) {
                        pivot = vec[j]; pivotIdx = vecIdx[j];
                        for (r = j - inc; r >= lo; r -= inc) {
                            tmp = vec[r];
                            if (tmp >= pivot) break;
                            (vec + r)[inc] = tmp; (vecIdx + r)[inc] = vecIdx[r];
                        }
                        (vec + r)[inc] = pivot; (vecIdx + r)[inc] = pivotIdx;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                l1 = lo + ((hi - lo)/inc/2)*inc; // N.B. must be a multiple of inc!
                vLo = vec[lo]; vLoPlusL1 = vec[l1]; vHi = vec[hi];
                // Sampled indices are saved before any write, so the median-of-three shuffle can
                // place them next to their values.
                int idxLo = vecIdx[lo], idxLoPlusL1 = vecIdx[l1], idxHi = vecIdx[hi];
                vec[l1] = (vec + lo)[inc];
                vecIdx[l1] = (vecIdx + lo)[inc];
                if (vLo < vLoPlusL1) {
                    if (vLo < vHi) {
                        if (vHi < vLoPlusL1) {
                            vec[hi] = vLo;
                            vec[lo] = vLoPlusL1;
                            (vec + lo)[inc] = vHi;
                            vecIdx[hi] = idxLo;
                            vecIdx[lo] = idxLoPlusL1;
                            (vecIdx + lo)[inc] = idxHi;
                        } else {
                            vec[hi] = vLo;
                            vec[lo] = vHi;
                            (vec + lo)[inc] = vLoPlusL1;
                            vecIdx[hi] = idxLo;
                            vecIdx[lo] = idxHi;
                            (vecIdx + lo)[inc] = idxLoPlusL1;
                        }
                    } else {
                        vec[lo] = vLoPlusL1;
                        (vec + lo)[inc] = vLo;
                        vecIdx[lo] = idxLoPlusL1;
                        (vecIdx + lo)[inc] = idxLo;
                    }
                } else {
                    if (vLoPlusL1 < vHi) {
                        vec[hi] = vLoPlusL1;
                        vecIdx[hi] = idxLoPlusL1;
                        if (vHi < vLo) {
                            (vec + lo)[inc] = vHi;
                            (vecIdx + lo)[inc] = idxHi;
                        } else {
                            (vec + lo)[inc] = vLo;
                            vec[lo] = vHi;
                            (vecIdx + lo)[inc] = idxLo;
                            vecIdx[lo] = idxHi;
                        }
                    } else {
                        (vec + lo)[inc] = vLoPlusL1;
                        (vecIdx + lo)[inc] = idxLoPlusL1;
                    }
                }
                l = lo + inc; r = hi;
                pivot = (vec + lo)[inc];
                pivotIdx = (vecIdx + lo)[inc];
                do {
                    l += inc;
                    while (vec[l] > pivot) l += inc;
                    r -= inc;
                    while (vec[r] < pivot) r -= inc;
                    if (r < l) break;
                    tmp = vec[l];
                    innerRjIdx = vecIdx[l];
                    vec[l] = vec[r];
                    vec[r] = tmp;
                    vecIdx[l] = vecIdx[r];
                    vecIdx[r] = innerRjIdx;
                } while (true);
                (vec + lo)[inc] = vec[r];
                vec[r] = pivot;
                (vecIdx + lo)[inc] = vecIdx[r];
                vecIdx[r] = pivotIdx;
                // The boundaries after the pivot move give the left part lo..tHi−inc (values >=
                // pivot) and the right part tLo..hi (values <= pivot).
                tLo = l; tHi = r;
                if (hi - tLo + inc < tHi - lo) {
                    if (s_threadCount < 100 && (tHi-lo)/inc> Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itmData.lo = tLo; itmData.hi = hi;
                        if (cb2 == null) cb2 = (state) => {
                            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)state;
                            QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, part.lo, part.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(cb2, itmData);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = tLo;
                    }
                    hi = tHi-inc;
                } else {
                    if (s_threadCount < 100 && (hi-tLo+inc)/inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itmData.lo = lo; itmData.hi = tHi-inc;
                        if (cb1 == null) cb1 = (state) => {
                            ILQuickSortQueueItemData part = (ILQuickSortQueueItemData)state;
                            QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, part.lo, part.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(cb1, itmData);
                    } else {
                        if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = tHi-inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = tLo;
                }
            } while (true);
            #endregion
        }

        /// <summary>
        /// Ascending sort of a strided ulong range. There is no NaN screening because ulong has no
        /// NaN, so the full lo..hi range is sorted. The count and spin-wait keep the array pinned
        /// until every queued part has finished.
        /// </summary>
        public static unsafe void QuickSortAscMT(ulong[] vecP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            fixed (ulong* vecP2 = vecP) {
                Interlocked.Increment(ref s_threadCount);
                QuickSortAsc_ITMT_noNaN(vecP2, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount);
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }

        /// <summary>
        /// Descending sort of a strided ulong range, with the same pinning, counting and waiting as
        /// the ascending ulong entry point.
        /// </summary>
        public static unsafe void QuickSortDescMT(ulong[] vecP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            fixed (ulong* vecP2 = vecP) {
                Interlocked.Increment(ref s_threadCount);
                QuickSortDesc_ITMT_noNaN(vecP2, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount);
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }

    }
}

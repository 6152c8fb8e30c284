/*
 * Sorts a strided run of Int64 or ushort values in place, ascending or descending, with an
 * optional Int32 index array kept in step, using a quicksort that spreads work over pool threads.
 * Each kernel loops rather than recursing: a large range gets a median-of-three pivot and is
 * partitioned, then one side is either queued to the ThreadPool or pushed on s_quickSortStackMT,
 * and the loop carries on with the other side. Ranges below Settings.s_minimumQuicksortLength
 * elements are finished by insertion sort, after which the next range is popped from the stack.
 * The public Int64 entry points pin the arrays, count the calling thread in s_threadCount, run a
 * kernel, then spin until s_threadCount drops to zero or below.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace ILNumerics.Misc {

    /// <summary>
    /// Quick sort implementation (hybrid MT version). 
    /// </summary>
    public partial class ILQuickSort {

        #region USHORT, ASC inline

        /// <summary>
        /// Sorts the ushort values at lo, lo+inc, …, hi in ascending order and makes the same moves
        /// in vecIdx, so each index stays paired with its value. Every position is reached by
        /// stepping from lo in multiples of inc, so hi is expected to lie on that grid. There is no
        /// recursion. The method either returns from the small-range branch when its stack is
        /// empty, or keeps looping on one side of each partition while the other side goes to a
        /// pool thread or to the stack.
        /// </summary>
        unsafe static void QuickSortAscIDX_ITMT_noNaN(ushort* vec, int* vecIdx, int lo, int hi, int inc) {
            ushort vP;
            int vIL;
            int j, k;
            ushort a, vL, vM, vH;
            int vD, vF;
            ILQuickSortQueueItemData itData;
            // Both delegates start out null and are bound once, the first time they are needed, so
            // every range this call queues shares the same two delegate instances.
            WaitCallback quickSortACallbackWrapper = null;
            WaitCallback quickSortBCallbackWrapper = null;
            // Pointers and stride are held in this instance so its callback members (SortUpperPart, SortLowerPart) can
            // hand the same buffers to pool threads.
            UShortAscIdxWorker sorter = new UShortAscIdxWorker { vec = vec, vecIdx = vecIdx, inc = inc };
            // Clears the pending-range stack. Entries are always pushed and popped in pairs (hi
            // first, then lo), so a position of -1 means no range is waiting.
            s_quickSortStackPos = -1;
            while (true) {
                // hi - lo counts raw positions, not elements, so the threshold is scaled by inc.
                // With a minimum length of 10 and inc 3, any range with hi - lo below 30 (at most
                // 10 elements) is insertion-sorted here.
                if ((hi - lo) < Settings.s_minimumQuicksortLength * sorter.inc) {
                    // Strided insertion sort: each value moves down past larger neighbours, and
                    // its index moves with it. Equal values stop the shift, so this pass does not
                    // reorder equal keys.
                    for (k = lo + sorter.inc; k <= hi; k += sorter.inc) {
                        vP = sorter.vec[k];
                        vIL = sorter.vecIdx[k];
                        j = k - sorter.inc;
                        // If every earlier value is larger, j ends at lo - inc and the held value
                        // lands at lo. The j >= lo test stops any write below the range.
                        while (j >= lo) {
                            a = sorter.vec[j];
                            if (a <= vP) {
                                break;
                            }
                            (sorter.vec + j)[sorter.inc] = a;
                            (sorter.vecIdx + j)[sorter.inc] = sorter.vecIdx[j];
                            j -= sorter.inc;
                        }
                        (sorter.vec + j)[sorter.inc] = vP;
                        (sorter.vecIdx + j)[sorter.inc] = vIL;
                    }
                    // When a small range is done, the next pending range is taken from the stack,
                    // and the method ends once the stack is empty. lo is popped first because it
                    // was pushed last.
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // Midpoint snapped to the stride grid. For lo=0, hi=10, inc=2: 10/2 = 5
                    // elements of spacing, /2 = 2, *2 = 4, so k = 4, the middle of the six
                    // positions 0, 2, 4, 6, 8, 10.
                    k = (lo + ((hi - lo) / sorter.inc / 2 * sorter.inc));
                    vL = sorter.vec[lo];
                    vM = sorter.vec[k];
                    vH = sorter.vec[hi];
                    vD = sorter.vecIdx[lo];
                    vF = sorter.vecIdx[k];
                    vIL = sorter.vecIdx[hi];
                    // The three samples are now held in locals. The value at lo+inc moves into the
                    // middle slot so that lo+inc is free to receive the median and no element is
                    // lost.
                    sorter.vec[k] = (sorter.vec + lo)[sorter.inc];
                    sorter.vecIdx[k] = (sorter.vecIdx + lo)[sorter.inc];
                    // This decision tree writes the smallest sample to lo, the median to lo+inc
                    // and the largest to hi, moving the matching index entries too. Example: vL=5,
                    // vM=1, vH=3 goes down the first branch and gives lo=1, lo+inc=3, hi=5.
                    if (vL > vM) {
                        if (vL > vH) {
                            if (vH > vM) {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vM;
                                (sorter.vec + lo)[sorter.inc] = vH;
                                sorter.vecIdx[hi] = vD;
                                sorter.vecIdx[lo] = vF;
                                (sorter.vecIdx + lo)[sorter.inc] = vIL;
                            } else {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vH;
                                (sorter.vec + lo)[sorter.inc] = vM;
                                sorter.vecIdx[hi] = vD;
                                sorter.vecIdx[lo] = vIL;
                                (sorter.vecIdx + lo)[sorter.inc] = vF;
                            }
                        } else {
                            // This branch covers vM < vL <= vH. The largest sample is already at
                            // hi, so only lo and lo+inc are written.
                            sorter.vec[lo] = vM;
                            (sorter.vec + lo)[sorter.inc] = vL;
                            sorter.vecIdx[lo] = vF;
                            (sorter.vecIdx + lo)[sorter.inc] = vD;
                        }
                    } else {
                        // This branch covers vL <= vM. vL stays at lo unless vH turns out to be
                        // the smallest of the three.
                        if (vM > vH) {
                            sorter.vec[hi] = vM;
                            sorter.vecIdx[hi] = vF;
                            if (vH > vL) {
                                (sorter.vec + lo)[sorter.inc] = vH;
                                (sorter.vecIdx + lo)[sorter.inc] = vIL;
                            } else {
                                (sorter.vec + lo)[sorter.inc] = vL;
                                sorter.vec[lo] = vH;
                                (sorter.vecIdx + lo)[sorter.inc] = vD;
                                sorter.vecIdx[lo] = vIL;
                            }
                        } else {
                            (sorter.vec + lo)[sorter.inc] = vM;
                            (sorter.vecIdx + lo)[sorter.inc] = vF;

                        }
                    }

                    // The pivot sits at lo+inc. The median step left vec[lo] <= pivot and vec[hi]
                    // >= pivot, and these act as sentinels, so neither scan can run past the range
                    // even though it has no bound test.
                    j = lo + sorter.inc;
                    k = hi;
                    vP = (sorter.vec + lo)[sorter.inc];
                    vIL = (sorter.vecIdx + lo)[sorter.inc];
                    while (true) {
                        // Both scans stop on values equal to the pivot, so runs of equal keys get
                        // swapped and split between the two sides rather than all landing on one.
                        do j += sorter.inc; while (sorter.vec[j] < vP);
                        do k -= sorter.inc; while (sorter.vec[k] > vP);
                        // Once the scans cross, k is the last position holding a value <= pivot
                        // and j the first holding a value >= pivot.
                        if (k < j)
                            break;
                        // Each swap of values is paired with the same swap in vecIdx, which keeps
                        // the element-to-index pairing intact.
                        a = sorter.vec[j];
                        vF = sorter.vecIdx[j];
                        sorter.vec[j] = sorter.vec[k];
                        sorter.vec[k] = a;
                        sorter.vecIdx[j] = sorter.vecIdx[k];
                        sorter.vecIdx[k] = vF;
                    }
                    (sorter.vec + lo)[sorter.inc] = sorter.vec[k];
                    // The pivot moves into its final slot k. Positions lo..k-inc now hold values
                    // <= pivot and j..hi hold values >= pivot, and neither range includes k.
                    sorter.vec[k] = vP;
                    (sorter.vecIdx + lo)[sorter.inc] = sorter.vecIdx[k];
                    sorter.vecIdx[k] = vIL;


                    // sort the smaller partition in another thread (if its big enough). 
                    // continue with other part.
                    if ((hi - j + sorter.inc) < (k - lo)) {
                        // The upper part j..hi holds (hi-j+inc)/inc elements and the lower part
                        // lo..k-inc holds (k-lo)/inc. The upper part was found to be smaller, so
                        // it is set aside and the loop keeps the lower one. A pool item is used
                        // only while fewer than 100 workers are counted and the count (k-lo)/inc
                        // exceeds Settings.s_minParallelElement2Count.
                        if (s_threadCount < 100 &&
                            (k - lo) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            // itData is a struct, so QueueUserWorkItem receives a boxed copy, and
                            // reusing the local for the next item does not change ranges already
                            // queued.
                            itData.lo = j; itData.hi = hi;
                            if (quickSortACallbackWrapper == null) quickSortACallbackWrapper = sorter.SortUpperPart;
                            // The counter goes up before the item is queued, so the wait in the
                            // public entry point cannot see zero while this item has not yet been
                            // counted.
                            ThreadPool.QueueUserWorkItem(quickSortACallbackWrapper, itData);
                        } else {
                            // The stack is allocated on first use with 100 slots, which is room
                            // for 50 pending lo/hi pairs.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            // hi is pushed before j so that the pop sequence yields lo = j first
                            // and hi second.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                        }
                        // Sets both k and hi to the last element of the lower part, and the loop
                        // continues on lo..k-inc.
                        hi = k -= sorter.inc;
                    } else {
                        // The lower part is not larger than the upper part, so the lower part is
                        // handed off and the loop keeps the upper one. Here the element-count test
                        // uses the size of the upper part.
                        if (s_threadCount < 100 &&
                            (hi - j + sorter.inc) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            // The lower part runs from lo through k-inc. The pivot at k is already
                            // in its final place and is left out.
                            itData.lo = lo; itData.hi = k - sorter.inc;
                            if (quickSortBCallbackWrapper == null) quickSortBCallbackWrapper = sorter.SortLowerPart;
                            ThreadPool.QueueUserWorkItem(quickSortBCallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            // The end is pushed before the start, matching the pop order in the
                            // small-range branch.
                            s_quickSortStackMT[++s_quickSortStackPos] = k - sorter.inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // The loop continues on the upper part j..hi, and hi is unchanged.
                        lo = j;
                    }
                }
            }
        }
        #endregion
        #region USHORT, DESC inline

        /// <summary>
        /// Descending counterpart of the ascending ushort kernel, also carrying vecIdx along. Every
        /// value comparison is reversed, while the stride handling, stack use and thread hand-off
        /// are the same.
        /// </summary>
        unsafe static void QuickSortDescIDX_ITMT_noNaN(ushort* vec, int* vecIdx, int lo, int hi, int inc) {
            ushort vP;
            int vIL;
            int j, k;
            ushort a, vL, vM, vH;
            int vD, vF;
            ILQuickSortQueueItemData itData;
            WaitCallback quickSortACallbackWrapper = null;
            WaitCallback quickSortBCallbackWrapper = null;
            // Descending worker; its SortUpperPart and SortLowerPart are the callbacks bound
            // further down.
            UShortDescIdxWorker sorter = new UShortDescIdxWorker { vec = vec, vecIdx = vecIdx, inc = inc };
            s_quickSortStackPos = -1;
            while (true) {
                // The same scaled cut-off: below Settings.s_minimumQuicksortLength elements the
                // range is insertion-sorted.
                if ((hi - lo) < Settings.s_minimumQuicksortLength * sorter.inc) {
                    for (k = lo + sorter.inc; k <= hi; k += sorter.inc) {
                        vP = sorter.vec[k];
                        vIL = sorter.vecIdx[k];
                        j = k - sorter.inc;
                        while (j >= lo) {
                            a = sorter.vec[j];
                            // The shift stops at the first earlier value that is not smaller, so
                            // larger values collect towards lo.
                            if (a >= vP) {
                                break;
                            }
                            (sorter.vec + j)[sorter.inc] = a;
                            (sorter.vecIdx + j)[sorter.inc] = sorter.vecIdx[j];
                            j -= sorter.inc;
                        }
                        (sorter.vec + j)[sorter.inc] = vP;
                        (sorter.vecIdx + j)[sorter.inc] = vIL;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // Same stride-aligned midpoint as the ascending kernel; with lo=4, hi=16,
                    // inc=4 it gives k = 4 + (12/4/2)*4 = 8.
                    k = (lo + ((hi - lo) / sorter.inc / 2 * sorter.inc));
                    vL = sorter.vec[lo];
                    vM = sorter.vec[k];
                    vH = sorter.vec[hi];
                    vD = sorter.vecIdx[lo];
                    vF = sorter.vecIdx[k];
                    vIL = sorter.vecIdx[hi];
                    sorter.vec[k] = (sorter.vec + lo)[sorter.inc];
                    sorter.vecIdx[k] = (sorter.vecIdx + lo)[sorter.inc];
                    // The reversed tree writes the largest sample to lo, the median to lo+inc and
                    // the smallest to hi. Example: vL=1, vM=5, vH=3 gives lo=5, lo+inc=3, hi=1.
                    if (vL < vM) {
                        if (vL < vH) {
                            if (vH < vM) {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vM;
                                (sorter.vec + lo)[sorter.inc] = vH;
                                sorter.vecIdx[hi] = vD;
                                sorter.vecIdx[lo] = vF;
                                (sorter.vecIdx + lo)[sorter.inc] = vIL;
                            } else {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vH;
                                (sorter.vec + lo)[sorter.inc] = vM;
                                sorter.vecIdx[hi] = vD;
                                sorter.vecIdx[lo] = vIL;
                                (sorter.vecIdx + lo)[sorter.inc] = vF;
                            }
                        } else {
                            sorter.vec[lo] = vM;
                            (sorter.vec + lo)[sorter.inc] = vL;
                            sorter.vecIdx[lo] = vF;
                            (sorter.vecIdx + lo)[sorter.inc] = vD;
                        }
                    } else {
                        if (vM < vH) {
                            sorter.vec[hi] = vM;
                            sorter.vecIdx[hi] = vF;
                            if (vH < vL) {
                                (sorter.vec + lo)[sorter.inc] = vH;
                                (sorter.vecIdx + lo)[sorter.inc] = vIL;
                            } else {
                                (sorter.vec + lo)[sorter.inc] = vL;
                                sorter.vec[lo] = vH;
                                (sorter.vecIdx + lo)[sorter.inc] = vD;
                                sorter.vecIdx[lo] = vIL;
                            }
                        } else {
                            (sorter.vec + lo)[sorter.inc] = vM;
                            (sorter.vecIdx + lo)[sorter.inc] = vF;

                        }
                    }

                    // This time vec[lo] >= pivot and vec[hi] <= pivot serve as the sentinels for
                    // the two unbounded scans.
                    j = lo + sorter.inc;
                    k = hi;
                    vP = (sorter.vec + lo)[sorter.inc];
                    vIL = (sorter.vecIdx + lo)[sorter.inc];
                    while (true) {
                        // j skips values greater than the pivot and k skips values smaller than
                        // it. Values equal to the pivot stop both scans.
                        do j += sorter.inc; while (sorter.vec[j] > vP);
                        do k -= sorter.inc; while (sorter.vec[k] < vP);
                        if (k < j)
                            break;
                        a = sorter.vec[j];
                        vF = sorter.vecIdx[j];
                        sorter.vec[j] = sorter.vec[k];
                        sorter.vec[k] = a;
                        sorter.vecIdx[j] = sorter.vecIdx[k];
                        sorter.vecIdx[k] = vF;
                    }
                    (sorter.vec + lo)[sorter.inc] = sorter.vec[k];
                    // After this, lo..k-inc holds values >= pivot and j..hi holds values <= pivot,
                    // which is the descending layout.
                    sorter.vec[k] = vP;
                    (sorter.vecIdx + lo)[sorter.inc] = sorter.vecIdx[k];
                    sorter.vecIdx[k] = vIL;


                    // sort the smaller partition in another thread (if its big enough). 
                    // continue with other part.
                    if ((hi - j + sorter.inc) < (k - lo)) {
                        // The queue-or-push rule and its thresholds match the ascending kernel
                        // exactly.
                        if (s_threadCount < 100 &&
                            (k - lo) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            itData.lo = j; itData.hi = hi;
                            if (quickSortACallbackWrapper == null) quickSortACallbackWrapper = sorter.SortUpperPart;
                            ThreadPool.QueueUserWorkItem(quickSortACallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                        }
                        // The loop continues on the lower part, with hi and k both set to k-inc.
                        hi = k -= sorter.inc;
                    } else {
                        if (s_threadCount < 100 &&
                            (hi - j + sorter.inc) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            itData.lo = lo; itData.hi = k - sorter.inc;
                            if (quickSortBCallbackWrapper == null) quickSortBCallbackWrapper = sorter.SortLowerPart;
                            ThreadPool.QueueUserWorkItem(quickSortBCallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - sorter.inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // The loop continues on the upper part after the lower part was queued or
                        // pushed.
                        lo = j;
                    }
                }
            }
        }
        #endregion

        #region INT64, ASC non tagged inline
        /// <summary>Sorts the provided vector inplace in ascending order.</summary>
        /// <param name="vecP">Vector to sort</param>
        /// <param name="lo">Index of the first element to sort</param>
        /// <param name="hi">Index of the last element to sort</param>
        /// <param name="inc">Index increment between successive elements</param>
        public unsafe static void QuickSortAscMT(Int64[] vecP, int lo, int hi, int inc) {
            // These checks run only in debug builds. In release builds the caller must keep lo and
            // hi inside the array, with hi < vecP.Length and lo <= hi.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert((lo <= hi));
            Debug.Assert((lo >= 0));
            // This tests the length of the whole array, not the size of the lo..hi range, so a
            // short range inside a longer array still goes on to the kernel.
            if (vecP.Length < 2)
                return;
            // The array stays pinned until every queued range has finished.
            fixed (Int64* d = vecP) {
                // The counter rises by 1 for this thread. Every queued range adds one.
                Interlocked.Increment(ref s_threadCount);
                // The calling thread does kernel work itself, taking whichever side of each split
                // it keeps.
                QuickSortAsc_ITMT_noNaN(d, lo, hi, inc);
                // Removes the count this thread added before the kernel, so only queued work can
                // keep the counter above zero.
                Interlocked.Decrement(ref s_threadCount); // main is worker
                // Blocks this thread, spinning and yielding, until s_threadCount is zero or below.
                // The vecP pin must stay in place while any queued range may still write through
                // the pointer.
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }

        /// <summary>
        /// Int64 ascending kernel without an index array. It has the same structure as the ushort
        /// kernel, and b is its swap temporary.
        /// </summary>
        unsafe static void QuickSortAsc_ITMT_noNaN(Int64* vec, int lo, int hi, int inc) {
            int j, k;
            long b, vL, vM, vP;
            ILQuickSortQueueItemData itData;
            WaitCallback quickSortACallbackWrapper = null;
            WaitCallback quickSortBCallbackWrapper = null;
            // Holds the pointer and stride for the callback members SortUpperPart and SortLowerPart, which receive the
            // pool items.
            LongAscWorker sorter = new LongAscWorker { vec = vec, inc = inc };
            // Starts from an empty pending-range stack; only pairs are ever pushed.
            s_quickSortStackPos = -1;
            while (true) {
                // Below the scaled threshold the range is insertion-sorted; for example, inc 1
                // with a minimum of 16 sends ranges with hi - lo < 16 here.
                if ((hi - lo) < Settings.s_minimumQuicksortLength * sorter.inc) {
                    for (k = lo + sorter.inc; k <= hi; k += sorter.inc) {
                        vP = sorter.vec[k];
                        j = k - sorter.inc;
                        while (j >= lo) {
                            b = sorter.vec[j];
                            // Stopping at b <= vP means equal values are not moved past each other
                            // within this pass.
                            if (b <= vP) {
                                break;
                            }
                            (sorter.vec + j)[sorter.inc] = b;
                            j -= sorter.inc;
                        }
                        (sorter.vec + j)[sorter.inc] = vP;
                    }
                    // Either ends the call or resumes the most recently pushed range, which is
                    // always the range pushed last.
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // Stride-aligned middle position. lo=2, hi=14, inc=3 gives (12/3/2)*3 = 6, so
                    // k = 8, the third of the five positions 2, 5, 8, 11, 14.
                    k = (lo + ((hi - lo) / sorter.inc / 2 * sorter.inc));
                    vL = sorter.vec[lo];
                    vM = sorter.vec[k];
                    // vP first holds the high sample and is reused as the pivot once the median
                    // has been placed.
                    vP = sorter.vec[hi];
                    // The value at lo+inc is moved into the middle slot so that lo+inc can take
                    // the median.
                    sorter.vec[k] = (sorter.vec + lo)[sorter.inc];
                    // Sorts the three samples into lo, lo+inc and hi. Example: vL=2, vM=9, vP=4
                    // takes the else branch, since vM > vP and vP > vL, giving hi=9 and lo+inc=4
                    // while lo keeps 2.
                    if (vL > vM) {
                        if (vL > vP) {
                            if (vP > vM) {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vM;
                                (sorter.vec + lo)[sorter.inc] = vP;
                            } else {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vP;
                                (sorter.vec + lo)[sorter.inc] = vM;
                            }
                        } else {
                            sorter.vec[lo] = vM;
                            (sorter.vec + lo)[sorter.inc] = vL;
                        }
                    } else {
                        if (vM > vP) {
                            sorter.vec[hi] = vM;
                            if (vP > vL) {
                                (sorter.vec + lo)[sorter.inc] = vP;
                            } else {
                                (sorter.vec + lo)[sorter.inc] = vL;
                                sorter.vec[lo] = vP;
                            }
                        } else {
                            (sorter.vec + lo)[sorter.inc] = vM;
                        }
                    }

                    // j and k start one step inside the sample slots because the scans increment
                    // and decrement before they test.
                    j = lo + sorter.inc;
                    k = hi;
                    vP = (sorter.vec + lo)[sorter.inc];
                    while (true) {
                        // The min sample at lo and the max sample at hi stop these scans, so no
                        // bound check is needed.
                        do j += sorter.inc; while (sorter.vec[j] < vP);
                        do k -= sorter.inc; while (sorter.vec[k] > vP);
                        if (k < j)
                            break;
                        b = sorter.vec[j];
                        sorter.vec[j] = sorter.vec[k];
                        sorter.vec[k] = b;
                    }
                    (sorter.vec + lo)[sorter.inc] = sorter.vec[k];
                    // The pivot goes to k, its final position. Neither the lower part nor the
                    // upper part includes it.
                    sorter.vec[k] = vP;


                    // sort the smaller partition in another thread (if its big enough). 
                    // continue with other part.
                    if ((hi - j + sorter.inc) < (k - lo)) {
                        // The smaller upper part is queued or pushed. A pool item is used only
                        // while the worker count is under 100 and the element-count test passes;
                        // otherwise the range goes on the stack.
                        if (s_threadCount < 100 &&
                            (k - lo) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            // Boxing copies the struct, so these two fields can be rewritten for
                            // the next queued range without changing this one.
                            itData.lo = j; itData.hi = hi;
                            if (quickSortACallbackWrapper == null) quickSortACallbackWrapper = sorter.SortUpperPart;
                            ThreadPool.QueueUserWorkItem(quickSortACallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                        }
                        // The loop continues with the lower part lo..k-inc.
                        hi = k -= sorter.inc;
                    } else {
                        // The mirrored case: the lower part lo..k-inc is handed off and the loop
                        // keeps j..hi.
                        if (s_threadCount < 100 &&
                            (hi - j + sorter.inc) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            itData.lo = lo; itData.hi = k - sorter.inc;
                            if (quickSortBCallbackWrapper == null) quickSortBCallbackWrapper = sorter.SortLowerPart;
                            ThreadPool.QueueUserWorkItem(quickSortBCallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - sorter.inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // lo moves to the first element of the upper part.
                        lo = j;
                    }
                }
            }
        }
        #endregion
        #region INT64, DESC non tagged inline
        /// <summary>Sorts the provided vector inplace in descending order.</summary>
        /// <param name="vecP">Vector to sort</param>
        /// <param name="lo">Index of the first element to sort</param>
        /// <param name="hi">Index of the last element to sort</param>
        /// <param name="inc">Index increment between successive elements</param>
        public unsafe static void QuickSortDescMT(Int64[] vecP, int lo, int hi, int inc) {
            // Debug-only checks of the same preconditions as the ascending entry point.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert((lo <= hi));
            Debug.Assert((lo >= 0));
            if (vecP.Length < 2)
                return;
            // Pinning keeps the Int64 array at a fixed address while raw pointers into it are
            // passed to pool threads.
            fixed (Int64* d = vecP) {
                Interlocked.Increment(ref s_threadCount);
                // Runs the descending kernel on this thread, with this thread counted as one
                // worker.
                QuickSortDesc_ITMT_noNaN(d, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount); // main works too
                // The pin is released only after this wait returns, once the counter has reached
                // zero or below.
                SpinWait.SpinUntil(() => s_threadCount <= 0);
            }
        }

        /// <summary>
        /// Int64 descending kernel without an index array, the mirror of the ascending one. Larger
        /// values end up towards lo.
        /// </summary>
        unsafe static void QuickSortDesc_ITMT_noNaN(Int64* vec, int lo, int hi, int inc) {
            int j, k;
            long b, vL, vM, vP;
            ILQuickSortQueueItemData itData;
            WaitCallback quickSortACallbackWrapper = null;
            WaitCallback quickSortBCallbackWrapper = null;
            // Holds the pointer and stride for the callbacks SortUpperPart and SortLowerPart,
            // which receive the pool items.
            LongDescWorker sorter = new LongDescWorker { vec = vec, inc = inc };
            s_quickSortStackPos = -1;
            while (true) {
                if ((hi - lo) < Settings.s_minimumQuicksortLength * sorter.inc) {
                    for (k = lo + sorter.inc; k <= hi; k += sorter.inc) {
                        vP = sorter.vec[k];
                        j = k - sorter.inc;
                        while (j >= lo) {
                            b = sorter.vec[j];
                            // Stopping at the first value that is not smaller keeps equal keys in
                            // place during the insertion pass.
                            if (b >= vP) {
                                break;
                            }
                            (sorter.vec + j)[sorter.inc] = b;
                            j -= sorter.inc;
                        }
                        (sorter.vec + j)[sorter.inc] = vP;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // Stride-aligned midpoint, computed exactly as in the ascending kernel.
                    k = (lo + ((hi - lo) / sorter.inc / 2 * sorter.inc));
                    vL = sorter.vec[lo];
                    vM = sorter.vec[k];
                    vP = sorter.vec[hi];
                    sorter.vec[k] = (sorter.vec + lo)[sorter.inc];
                    // The reversed median-of-three writes the largest sample to lo, the median to
                    // lo+inc and the smallest to hi. Example: vL=3, vM=7, vP=5 gives lo=7,
                    // lo+inc=5, hi=3.
                    if (vL < vM) {
                        if (vL < vP) {
                            if (vP < vM) {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vM;
                                (sorter.vec + lo)[sorter.inc] = vP;
                            } else {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vP;
                                (sorter.vec + lo)[sorter.inc] = vM;
                            }
                        } else {
                            sorter.vec[lo] = vM;
                            (sorter.vec + lo)[sorter.inc] = vL;
                        }
                    } else {
                        if (vM < vP) {
                            sorter.vec[hi] = vM;
                            if (vP < vL) {
                                (sorter.vec + lo)[sorter.inc] = vP;
                            } else {
                                (sorter.vec + lo)[sorter.inc] = vL;
                                sorter.vec[lo] = vP;
                            }
                        } else {
                            (sorter.vec + lo)[sorter.inc] = vM;
                        }
                    }

                    j = lo + sorter.inc;
                    k = hi;
                    vP = (sorter.vec + lo)[sorter.inc];
                    while (true) {
                        // The largest sample at lo and the smallest at hi bound these reversed
                        // scans.
                        do j += sorter.inc; while (sorter.vec[j] > vP);
                        do k -= sorter.inc; while (sorter.vec[k] < vP);
                        if (k < j)
                            break;
                        b = sorter.vec[j];
                        sorter.vec[j] = sorter.vec[k];
                        sorter.vec[k] = b;
                    }
                    (sorter.vec + lo)[sorter.inc] = sorter.vec[k];
                    // After the pivot is placed at k, values >= pivot lie in lo..k-inc and values
                    // <= pivot lie in j..hi.
                    sorter.vec[k] = vP;


                    // sort the smaller partition in another thread (if its big enough). 
                    // continue with other part.
                    if ((hi - j + sorter.inc) < (k - lo)) {
                        // Same hand-off rule as the other kernels: under 100 counted workers and
                        // more than Settings.s_minParallelElement2Count elements by this test,
                        // otherwise the range is pushed.
                        if (s_threadCount < 100 &&
                            (k - lo) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            itData.lo = j; itData.hi = hi;
                            if (quickSortACallbackWrapper == null) quickSortACallbackWrapper = sorter.SortUpperPart;
                            ThreadPool.QueueUserWorkItem(quickSortACallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                        }
                        // The loop continues on the lower part; hi and k become k-inc.
                        hi = k -= sorter.inc;
                    } else {
                        if (s_threadCount < 100 &&
                            (hi - j + sorter.inc) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            itData.lo = lo; itData.hi = k - sorter.inc;
                            if (quickSortBCallbackWrapper == null) quickSortBCallbackWrapper = sorter.SortLowerPart;
                            ThreadPool.QueueUserWorkItem(quickSortBCallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - sorter.inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // The loop continues on the upper part starting at j.
                        lo = j;
                    }
                }
            }
        }
        #endregion

        #region INT64IDX, ASC non tagged inline
        /// <summary>Sorts the provided vector inplace in ascending order. Each change is applied to 
        /// the corresponding element of the provided index vector also. </summary>
        /// <param name="vecP">Vector to sort</param>
        /// <param name="idxP">Index vector to keep in sync</param>
        /// <param name="lo">Index of the first element to sort</param>
        /// <param name="hi">Index of the last element to sort</param>
        /// <param name="inc">Index increment between successive elements</param>
        public unsafe static void QuickSortAscIDXMT(Int64[] vecP, Int32[] idxP, int lo, int hi, int inc) {
            // Debug-only checks; vecP and idxP must both reach index hi.
            Debug.Assert(vecP != null && vecP.Length > hi);
            // idxP is expected to be at least as long as needed to hold index hi, since every move
            // in vecP is repeated at the same position in idxP.
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert((lo <= hi));
            Debug.Assert((lo >= 0));
            if (vecP.Length < 2)
                return;
            int[] vb = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // Both arrays are pinned in nested fixed blocks. They stay pinned until the wait below
            // returns, because queued ranges write through these pointers.
            fixed (Int32* d = idxP) {
                fixed (Int64* e = vecP) {
                    // Counts this thread before the kernel starts, so the counter cannot reach
                    // zero while this thread is still sorting.
                    Interlocked.Increment(ref s_threadCount);
                    // Starts with this thread counted as a worker.
                    QuickSortAscIDX_ITMT_noNaN(e, d, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount); // main works too
                    // Waits until s_threadCount is zero or below. The counter is shared static
                    // state, so the wait also covers any other count present at the time.
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }

        /// <summary>
        /// Int64 ascending kernel that moves the Int32 entries of vecIdx in step with the values,
        /// in the same way as the ushort index kernel.
        /// </summary>
        unsafe static void QuickSortAscIDX_ITMT_noNaN(Int64* vec, int* vecIdx, int lo, int hi, int inc) {
            Int64 vP;
            int vIL;
            int j, k;
            Int64 a, vL, vM, vH;
            int vD, vF;
            ILQuickSortQueueItemData itData;
            WaitCallback quickSortACallbackWrapper = null;
            WaitCallback quickSortBCallbackWrapper = null;
            // Holds both pointers and the stride for the callbacks that sort queued ranges.
            LongAscIdxWorker sorter = new LongAscIdxWorker { vec = vec, vecIdx = vecIdx, inc = inc };
            s_quickSortStackPos = -1;
            while (true) {
                // Small ranges are insertion-sorted, with the index entry carried through each
                // shift.
                if ((hi - lo) < Settings.s_minimumQuicksortLength * sorter.inc) {
                    for (k = lo + sorter.inc; k <= hi; k += sorter.inc) {
                        vP = sorter.vec[k];
                        vIL = sorter.vecIdx[k];
                        j = k - sorter.inc;
                        while (j >= lo) {
                            a = sorter.vec[j];
                            // The shift stops at the first value not greater than vP. vIL is then
                            // written to the same slot as vP so the pair stays together.
                            if (a <= vP) {
                                break;
                            }
                            (sorter.vec + j)[sorter.inc] = a;
                            (sorter.vecIdx + j)[sorter.inc] = sorter.vecIdx[j];
                            j -= sorter.inc;
                        }
                        (sorter.vec + j)[sorter.inc] = vP;
                        (sorter.vecIdx + j)[sorter.inc] = vIL;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // The midpoint stays on the stride grid because the offset is divided by inc
                    // before halving and multiplied back afterwards.
                    k = (lo + ((hi - lo) / sorter.inc / 2 * sorter.inc));
                    vL = sorter.vec[lo];
                    vM = sorter.vec[k];
                    vH = sorter.vec[hi];
                    vD = sorter.vecIdx[lo];
                    vF = sorter.vecIdx[k];
                    vIL = sorter.vecIdx[hi];
                    // Moves the lo+inc value and its index into the middle slot before the median
                    // is written to lo+inc.
                    sorter.vec[k] = (sorter.vec + lo)[sorter.inc];
                    sorter.vecIdx[k] = (sorter.vecIdx + lo)[sorter.inc];
                    // Places the smallest sample at lo, the median at lo+inc and the largest at
                    // hi, moving vD, vF and vIL with their values. Example: vL=8, vM=6, vH=2 gives
                    // lo=2, lo+inc=6, hi=8.
                    if (vL > vM) {
                        if (vL > vH) {
                            if (vH > vM) {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vM;
                                (sorter.vec + lo)[sorter.inc] = vH;
                                sorter.vecIdx[hi] = vD;
                                sorter.vecIdx[lo] = vF;
                                (sorter.vecIdx + lo)[sorter.inc] = vIL;
                            } else {
                                sorter.vec[hi] = vL;
                                sorter.vec[lo] = vH;
                                (sorter.vec + lo)[sorter.inc] = vM;
                                sorter.vecIdx[hi] = vD;
                                sorter.vecIdx[lo] = vIL;
                                (sorter.vecIdx + lo)[sorter.inc] = vF;
                            }
                        } else {
                            sorter.vec[lo] = vM;
                            (sorter.vec + lo)[sorter.inc] = vL;
                            sorter.vecIdx[lo] = vF;
                            (sorter.vecIdx + lo)[sorter.inc] = vD;
                        }
                    } else {
                        if (vM > vH) {
                            sorter.vec[hi] = vM;
                            sorter.vecIdx[hi] = vF;
                            if (vH > vL) {
                                (sorter.vec + lo)[sorter.inc] = vH;
                                (sorter.vecIdx + lo)[sorter.inc] = vIL;
                            } else {
                                (sorter.vec + lo)[sorter.inc] = vL;
                                sorter.vec[lo] = vH;
                                (sorter.vecIdx + lo)[sorter.inc] = vD;
                                sorter.vecIdx[lo] = vIL;
                            }
                        } else {
                            (sorter.vec + lo)[sorter.inc] = vM;
                            (sorter.vecIdx + lo)[sorter.inc] = vF;

                        }
                    }

                    // Partitioning starts around the median now at lo+inc; vIL keeps its index
                    // until the pivot is placed.
                    j = lo + sorter.inc;
                    k = hi;
                    vP = (sorter.vec + lo)[sorter.inc];
                    vIL = (sorter.vecIdx + lo)[sorter.inc];
                    while (true) {
                        // The sentinels at lo and hi keep both strided scans within the range.
                        do j += sorter.inc; while (sorter.vec[j] < vP);
                        do k -= sorter.inc; while (sorter.vec[k] > vP);
                        if (k < j)
                            break;
                        // vF is reused here as the temporary for the index swap.
                        a = sorter.vec[j];
                        vF = sorter.vecIdx[j];
                        sorter.vec[j] = sorter.vec[k];
                        sorter.vec[k] = a;
                        sorter.vecIdx[j] = sorter.vecIdx[k];
                        sorter.vecIdx[k] = vF;
                    }
                    (sorter.vec + lo)[sorter.inc] = sorter.vec[k];
                    sorter.vec[k] = vP;
                    (sorter.vecIdx + lo)[sorter.inc] = sorter.vecIdx[k];
                    // The pivot and its index go to k together. The pairing stays intact only
                    // because every value write has a matching index write.
                    sorter.vecIdx[k] = vIL;


                    // sort the smaller partition in another thread (if its big enough). 
                    // continue with other part.
                    if ((hi - j + sorter.inc) < (k - lo)) {
                        // The upper part is smaller, so it is queued when there is room for
                        // another worker and the element-count test passes, or pushed on the stack
                        // otherwise.
                        if (s_threadCount < 100 &&
                            (k - lo) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            // The queued range is j..hi. The struct copy made by boxing keeps it
                            // separate from later items.
                            itData.lo = j; itData.hi = hi;
                            if (quickSortACallbackWrapper == null) quickSortACallbackWrapper = sorter.SortUpperPart;
                            ThreadPool.QueueUserWorkItem(quickSortACallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                        }
                        // The loop continues on lo..k-inc, with hi and k both set to k-inc.
                        hi = k -= sorter.inc;
                    } else {
                        if (s_threadCount < 100 &&
                            (hi - j + sorter.inc) / sorter.inc > Settings.s_minParallelElement2Count) {
                            // new thread needed (copy) 
                            Interlocked.Increment(ref s_threadCount);
                            // The queued range is lo..k-inc, which leaves out the pivot at k.
                            itData.lo = lo; itData.hi = k - sorter.inc;
                            if (quickSortBCallbackWrapper == null) quickSortBCallbackWrapper = sorter.SortLowerPart;
                            ThreadPool.QueueUserWorkItem(quickSortBCallbackWrapper, itData);
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - sorter.inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        // The loop continues on the upper part.
                        lo = j;
                    }
                }
            }
        }
        #endregion
        #region INT64IDX, DESC non tagged inline
        /// <summary>Sorts the provided vector inplace in descending order. Each change is applied to 
        /// the corresponding element of the provided index vector also. </summary>
        /// <param name="vecP">Vector to sort</param>
        /// <param name="idxP">Index vector to keep in sync</param>
        /// <param name="lo">Index of the first element to sort</param>
        /// <param name="hi">Index of the last element to sort</param>
        /// <param name="inc">Index increment between successive elements</param>
        public unsafe static void QuickSortDescIDXMT(Int64[] vecP, Int32[] idxP, int lo, int hi, int inc) {
            // Debug-only checks; in release builds out-of-range lo or hi values reach the pointer
            // code unchecked.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert((lo <= hi));
            Debug.Assert((lo >= 0));
            if (vecP.Length < 2)
                return;
            int[] vb = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // Pins the index array and then the value array, so that both stay fixed while queued
            // ranges use raw pointers into them.
            fixed (Int32* d = idxP) {
                fixed (Int64* e = vecP) {
                    // The counter is raised here. The wait below therefore also waits on any count
                    // already present.
                    Interlocked.Increment(ref s_threadCount);
                    // Runs the descending kernel on this thread over both arrays.
                    QuickSortDescIDX_ITMT_noNaN(e, d, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount); // main works too
                    // The nested fixed blocks, and with them the pins, are left only after this
                    // wait ends.
                    SpinWait.SpinUntil(() => s_threadCount <= 0);
                }
            }
        }
        #endregion

    } 
}

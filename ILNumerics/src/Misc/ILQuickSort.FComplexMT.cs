using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using ILNumerics;

namespace ILNumerics.Misc {

    /// <summary>
    /// Quicksort algorithm(s) to sort ILArray data.
    /// </summary>
    /// <remarks>
    /// When used directly on a pinned pointer, this class provides 
    /// the fastest sort known. This is especially true in-the-place sort (no 
    /// indices involved). The implementation also performs very well when used
    /// with indices or with objects other than floats.
    /// 
    /// Quicksort in ILNUMERIC includes the following features:
    /// 
    /// - in-place sorting (no memory overhead)
    /// 
    /// - no recursion (use custom stack)
    /// 
    /// - vectorization to speed up comparison operation (InsertSortMinimumVector mainly)
    /// 
    /// - inlining (all internal algorithms)
    /// 
    /// - fast fallback to insertsort implementation
    /// 
    /// - sorting of packed data (index sort when Index == 2)
    /// 
    /// - threaded for high performance
    /// 
    /// </remarks>
    public partial class ILQuickSort {

        #region static threaded sort functions

        /// <summary>
        /// Creates a non-recursive descending quicksort algorithm on a [float][] pointer.
        /// </summary>
        /// <param name="vec">ptr to the start of the vector to sort.</param>
        /// <param name="inc">how many float values to add to get to the next value on the vector.</param>
        /// <param name="hi">hi index into the vector</param>
        /// <param name="lo">lo index into the vector </param>
        /// <remarks>
        /// no NaN or vectorisation support</remarks>
        static unsafe void QuickSortDesc_ITMT_noNaN(float *vec, int lo, int hi, int inc) {
            // Iterative quicksort, descending, over every inc-th float between the offsets lo and
            // hi (both inclusive and on the stride grid). Pending ranges go to the shared stack
            // s_quickSortStackMT, and large ones go to pool threads. Each worker holds one count
            // in s_threadCount, which the public entry points spin on until it reaches zero. NaN
            // must already be excluded, because every comparison with NaN is false and the scans
            // below would give a wrong order.
            int lo0, hi0; 
            int j;
            double pivot;
            float t;
            float* j_ptr, i_ptr;
            ILQuickSortQueueItemData item;
            // The stack pointer is reset on entry. Once the shared stack is empty, this call has
            // nothing left to sort and returns.
            s_quickSortStackPos = -1;
            // The two callbacks are built at most once per call and reused for every range queued
            // from it. The range travels in the state object, not in the closure, so a single
            // delegate can serve many ranges.
            WaitCallback wcb_lo = null;
            WaitCallback wcb_hi = null;
            while (true) {// ***** QuickSort main loop ******
                // Ranges shorter than s_minimumQuicksortLength elements are insertion sorted. The
                // limit is scaled by inc because lo and hi are raw offsets: with inc = 2 and a
                // limit of 10, any span hi - lo below 20 qualifies.
                QuickSort:
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // Insertion step: each element shifts smaller ones one stride up until it
                    // meets one that is greater or equal. Breaking on equality leaves equal keys
                    // in their order.
                    for (hi0 = lo + inc; hi0 <= hi; hi0 += inc) {
                        // The pivot is held as a double here. Every float converts to double
                        // exactly, so the cast back when storing loses nothing.
                        pivot = vec[hi0];
                        for (lo0 = hi0 - inc; lo0 >= lo; lo0 -= inc) {
                            t = vec[lo0];
                            if (t >= pivot) break;
                            *(vec + lo0 + inc) = t;
                        }
                        *(vec + lo0 + inc) = (float)pivot;
                    }
                    // After a small range is finished, the next pending range is popped. Pushes
                    // store hi first and then lo, so the pops read lo first and then hi.
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    goto QuickSort;
                }
                // find a median element
                j = lo + ((hi - lo) / inc / 2) * inc;
                t = vec[lo];
                float loValue, hiValue, jvalue;
                jvalue = vec[j]; loValue = t; hiValue = vec[hi];
                // Median of three. The element at lo + inc is first moved into the slot at j,
                // because lo + inc is about to receive the median. After the branches below,
                // vec[lo] holds the largest of the three, lo + inc the median and vec[hi] the
                // smallest. The outer two then stop the scans without any bounds check.
                vec[j] = *(vec + lo + inc);
                // Each branch writes only the slots that change. When a value is already in its
                // final place, that slot is left untouched.
                if (loValue < jvalue) {
                    if (loValue < hiValue) { // low is lowest                      
                        if (hiValue < jvalue) {
                            vec[hi] = loValue; vec[lo] = jvalue; *(vec + lo + inc) = hiValue;
                        } else {
                            vec[hi] = loValue; vec[lo] = hiValue; *(vec + lo + inc) = jvalue;
                        }
                    } else {
                        vec[lo] = jvalue; *(vec + lo + inc) = loValue;
                    }
                } else {
                    if (jvalue < hiValue) {
                        vec[hi] = jvalue;
                        if (hiValue < loValue) {
                            *(vec + lo + inc) = hiValue;
                        } else {
                            *(vec + lo + inc) = loValue; vec[lo] = hiValue;
                        }
                    } else {
                        *(vec + lo + inc) = jvalue;
                    }
                }
                // get an initial pivot (the medinan) from the start of the sequence                
                i_ptr = vec + lo + inc;
                j_ptr = vec + hi;
                // Both scans stop on values equal to the pivot. Runs of equal keys are therefore
                // swapped and split near the middle instead of all falling to one side.
                pivot = *i_ptr;
            partition:
                // move up to the upper limit of values greater than the partition value
                fpGrthan:
                i_ptr += inc;
                // Left scan for descending order: it skips values greater than the pivot. vec[hi]
                // is not greater than the pivot, so the scan cannot run past hi.
                if (*i_ptr > pivot) goto fpGrthan;

                // move down .... disallow j from moving up past the starting point
                fpSmalls:
                j_ptr -= inc;
                // Right scan: it skips values smaller than the pivot. vec[lo] is not smaller, so
                // it cannot pass below lo. The scans are done once the pointers cross.
                if (*j_ptr < pivot) goto fpSmalls;
                if (j_ptr < i_ptr) goto end;

                // we've found an inverted pair - swap them and move ptrs 
                float ftemp = *i_ptr; *i_ptr = *j_ptr; *j_ptr = ftemp;
                goto partition;

            // After the pointers cross, j_ptr is the last slot belonging to the left part. The
            // pivot moves there, and the element from that slot goes to the pivot's former place
            // at lo + inc.
            end: // we've escaped - swap lowest element with partition value
                *(vec + lo + inc) = *j_ptr; *j_ptr = (float)pivot;
                
                // These are converted back to offsets. The right part is j..hi, and the left part
                // is lo..hi0 - inc, which excludes the pivot now sitting at hi0.
                j = (int)(i_ptr - vec);
                hi0 = (int)(j_ptr - vec);

                // recursion: we can choose which part to be processed recursively
                // the smaller or the larger half. We try to use this opportunity in 
                // order to reduce strack usage
                if (hi - j + inc < hi0 - lo) {
                    // A part goes to the pool only if it holds more than
                    // s_minParallelElement2Count elements and fewer than 100 workers are counted.
                    // Otherwise it goes to the local stack.
                    if ((hi0 - lo) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        // The count is raised before queuing. A waiter spinning on s_threadCount
                        // therefore cannot see zero while this work item is still pending.
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = j, hi = hi };
                        if (wcb_lo == null) wcb_lo = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortDesc_ITMT_noNaN(vec, range.lo, range.hi, inc);
                            // The decrement comes only after the whole sub range is sorted,
                            // including any parts it pushed onto the stack.
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_lo, item);
                    } else {
                        // The stack is allocated lazily, with room for 50 pending ranges of two
                        // ints each.
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        // The stack is pushed hi first and then lo, the reverse of the pop order
                        // above.
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;                        
                        s_quickSortStackMT[++s_quickSortStackPos] = j;
                    }
                    hi = hi0 - inc;                    
                } else {
                    if ((hi - j + inc) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = lo, hi = hi0 - inc };
                        if (wcb_hi == null) wcb_hi = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortDesc_ITMT_noNaN(vec, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_hi, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi0 - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = j;
                }
                goto QuickSort;
            }
        }

        #region packed sort functions
        /// <summary>
        /// sort ascending, returning the corresponding index as [Float][]
        /// </summary>
        /// <remarks>
        ///  no NaN or vectorisation support.</remarks>
        static unsafe void QuickSortAscIDX_ITMT_noNaN(float* vec, int* vecIdx, int lo, int hi, int inc) {            
            int lo0, hi0; 
            int j;
            float pivot;
            float t;
            ILQuickSortQueueItemData item;
            s_quickSortStackPos = -1;
            WaitCallback wcb_lo = null;
            WaitCallback wcb_hi = null;
            while (true) {// ***** QuickSort main loop ******
                QuickSort:
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    for (hi0 = lo + inc; hi0 <= hi; hi0 += inc) {
                        // In this method j temporarily carries the index of the element being
                        // inserted. It is reassigned to the midpoint before the partition.
                        pivot = vec[hi0]; j = vecIdx[hi0];
                        for (lo0 = hi0 - inc; lo0 >= lo; lo0 -= inc) {
                            t = vec[lo0];
                            if (t <= pivot) break;
                            *(vec + lo0 + inc) = t;
                            *(vecIdx + lo0 + inc) = vecIdx[lo0];
                        }
                        *(vec + lo0 + inc) = (float)pivot;
                        *(vecIdx + lo0 + inc) = j;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    goto QuickSort;
                }
                // find a median element
                j = lo + ((hi - lo) / inc / 2) * inc;
                    float loValue, hiValue, jvalue;
                    jvalue = vec[j]; loValue = vec[lo]; hiValue = vec[hi];
                    // j
                    int loValueIdx, hiValueIdx, jvalueIdx;
                    jvalueIdx = vecIdx[j]; loValueIdx = vecIdx[lo]; hiValueIdx = vecIdx[hi];
                    
                    // The value and the index at lo + inc are both moved into slot j before the
                    // median of three writes over them.
                    vec[j] = *(vec + lo + inc);
                    vecIdx[j] = *(vecIdx + lo + inc);
                    // The ascending variant uses mirrored comparisons. Afterwards vec[lo] holds
                    // the smallest of the three, lo + inc the median and vec[hi] the largest, with
                    // the indices moved in step.
                    if (loValue > jvalue) {
                        if (loValue > hiValue) { // low is lowest                      
                            if (hiValue > jvalue) {
                                vec[hi] = loValue; vec[lo] = jvalue; *(vec + lo + inc) = hiValue;
                                vecIdx[hi] = loValueIdx; vecIdx[lo] = jvalueIdx; *(vecIdx + lo + inc) = hiValueIdx;
                            } else {
                                vec[hi] = loValue; vec[lo] = hiValue; *(vec + lo + inc) = jvalue;
                                vecIdx[hi] = loValueIdx; vecIdx[lo] = hiValueIdx; *(vecIdx + lo + inc) = jvalueIdx;
                            }
                        } else {
                            vec[lo] = jvalue; *(vec + lo + inc) = loValue;
                            vecIdx[lo] = jvalueIdx; *(vecIdx + lo + inc) = loValueIdx;
                        }
                    } else {
                        if (jvalue > hiValue) {
                            vec[hi] = jvalue; vecIdx[hi] = jvalueIdx;
                            if (hiValue > loValue) {
                                *(vec + lo + inc) = hiValue; *(vecIdx + lo + inc) = hiValueIdx;
                            } else {
                                *(vec + lo + inc) = loValue; vec[lo] = hiValue;
                                *(vecIdx + lo + inc) = loValueIdx; vecIdx[lo] = hiValueIdx;
                            }
                        } else {
                            *(vec + lo + inc) = jvalue; *(vecIdx + lo + inc) = jvalueIdx;
                        }
                    }
                
                // get an initial pivot (the medinan) from the start of the sequence                
                lo0 = lo + inc;
                hi0 = hi;
                pivot = *(vec + lo + inc);
                // The pivot's index is saved separately, because slot lo + inc is overwritten at
                // the end before the pivot goes to its final slot.
                int pivotIdx = *(vecIdx + lo + inc);
                float tmp;
            partition:
            // move up to ...
            fpGrthan:
                lo0 += inc;
                // Ascending left scan: it skips values smaller than the pivot and stops at the
                // largest sentinel in vec[hi] at the latest.
                if (vec[lo0] < pivot) goto fpGrthan;

                // move down ...
            fpSmalls:
                hi0 -= inc;
                // Right scan: it skips values greater than the pivot and stops at vec[lo] at the
                // latest.
                if (vec[hi0] > pivot) goto fpSmalls;
                if (hi0 < lo0) goto end;

                // we've found an inverted pair - swap them and move ptrs 
                tmp = vec[lo0]; hiValueIdx = vecIdx[lo0];
                vec[lo0] = vec[hi0]; vec[hi0] = tmp;
                vecIdx[lo0] = vecIdx[hi0]; vecIdx[hi0] = hiValueIdx;
                goto partition;

            end: // we've escaped - swap lowest element with partition value                
                *(vec + lo + inc) = vec[hi0]; vec[hi0] = pivot;
                *(vecIdx + lo + inc) = vecIdx[hi0]; vecIdx[hi0] = pivotIdx;
                
                // As the left part ends at hi0 - inc, the right part starts at lo0.
                j = lo0;

                // recursion: we can choose which part to be processed recursively
                // the smaller or the larger half. We try to use this opportunity in 
                // order to reduce strack usage
                if (hi - j + inc < hi0 - lo) {                    
                    if ((hi0 - lo) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = j, hi = hi };
                        if (wcb_lo == null) wcb_lo = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_lo, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = j;
                    }
                    hi = hi0 - inc;
                } else {
                    if ((hi - j + inc) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = lo, hi = hi0 - inc };
                        if (wcb_hi == null) wcb_hi = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_hi, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi0 - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = j;
                }
                goto QuickSort;
            }

        }


        /// <summary>
        /// sort descending, returning the corresponding index as [Float][]
        /// </summary>
        /// <remarks>
        ///  no NaN or vectorisation support.</remarks>
        static unsafe void QuickSortDescIDX_ITMT_noNaN(float* vec, int* vecIdx, int lo, int hi, int inc) {
            int lo0, hi0;
            int j;
            float pivot;
            float t;
            ILQuickSortQueueItemData item;
            s_quickSortStackPos = -1;
            WaitCallback wcb_lo = null;
            WaitCallback wcb_hi = null;
            while (true) {// ***** QuickSort main loop ******
                QuickSort:
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    for (hi0 = lo + inc; hi0 <= hi; hi0 += inc) {
                        pivot = vec[hi0]; j = vecIdx[hi0];
                        for (lo0 = hi0 - inc; lo0 >= lo; lo0 -= inc) {
                            t = vec[lo0];
                            // Breaking on equal values keeps equal keys in their order while
                            // inserting, and their indices with them.
                            if (t >= pivot) break;
                            *(vec + lo0 + inc) = t;
                            *(vecIdx + lo0 + inc) = vecIdx[lo0];
                        }
                        *(vec + lo0 + inc) = (float)pivot;
                        *(vecIdx + lo0 + inc) = j;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    goto QuickSort;
                }
                // find a median element
                j = lo + ((hi - lo) / inc / 2) * inc;
                float loValue, hiValue, jvalue;
                jvalue = vec[j]; loValue = vec[lo]; hiValue = vec[hi];
                // j
                int loValueIdx, hiValueIdx, jvalueIdx;
                jvalueIdx = vecIdx[j]; loValueIdx = vecIdx[lo]; hiValueIdx = vecIdx[hi];

                vec[j] = *(vec + lo + inc);
                vecIdx[j] = *(vecIdx + lo + inc);
                // After these branches vec[lo] holds the largest of the three and vec[hi] the
                // smallest, which are the sentinels for the descending scans.
                if (loValue < jvalue) {
                    if (loValue < hiValue) { // low is lowest                      
                        if (hiValue < jvalue) {
                            vec[hi] = loValue; vec[lo] = jvalue; *(vec + lo + inc) = hiValue;
                            vecIdx[hi] = loValueIdx; vecIdx[lo] = jvalueIdx; *(vecIdx + lo + inc) = hiValueIdx;
                        } else {
                            vec[hi] = loValue; vec[lo] = hiValue; *(vec + lo + inc) = jvalue;
                            vecIdx[hi] = loValueIdx; vecIdx[lo] = hiValueIdx; *(vecIdx + lo + inc) = jvalueIdx;
                        }
                    } else {
                        vec[lo] = jvalue; *(vec + lo + inc) = loValue;
                        vecIdx[lo] = jvalueIdx; *(vecIdx + lo + inc) = loValueIdx;
                    }
                } else {
                    if (jvalue < hiValue) {
                        vec[hi] = jvalue; vecIdx[hi] = jvalueIdx;
                        if (hiValue < loValue) {
                            *(vec + lo + inc) = hiValue; *(vecIdx + lo + inc) = hiValueIdx;
                        } else {
                            *(vec + lo + inc) = loValue; vec[lo] = hiValue;
                            *(vecIdx + lo + inc) = loValueIdx; vecIdx[lo] = hiValueIdx;
                        }
                    } else {
                        *(vec + lo + inc) = jvalue; *(vecIdx + lo + inc) = jvalueIdx;
                    }
                }

                // get an initial pivot (the medinan) from the start of the sequence                
                lo0 = lo + inc;
                hi0 = hi;
                pivot = *(vec + lo + inc);
                int pivotIdx = *(vecIdx + lo + inc);
                float tmp;
            partition:
            // move up to ...
            fpGrthan:
                lo0 += inc;
                // Descending scans: the left scan skips values greater than the pivot, and the
                // right scan skips values smaller than it.
                if (vec[lo0] > pivot) goto fpGrthan;

                // move down ...
            fpSmalls:
                hi0 -= inc;
                if (vec[hi0] < pivot) goto fpSmalls;
                if (hi0 < lo0) goto end;

                // we've found an inverted pair - swap them and move ptrs 
                tmp = vec[lo0]; hiValueIdx = vecIdx[lo0];
                vec[lo0] = vec[hi0]; vec[hi0] = tmp;
                vecIdx[lo0] = vecIdx[hi0]; vecIdx[hi0] = hiValueIdx;
                goto partition;

            end: // we've escaped - swap lowest element with partition value                
                *(vec + lo + inc) = vec[hi0]; vec[hi0] = pivot;
                *(vecIdx + lo + inc) = vecIdx[hi0]; vecIdx[hi0] = pivotIdx;

                j = lo0;

                // recursion: we can choose which part to be processed recursively
                // the smaller or the larger half. We try to use this opportunity in 
                // order to reduce strack usage
                if (hi - j + inc < hi0 - lo) {
                    if ((hi0 - lo) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = j, hi = hi };
                        if (wcb_lo == null) wcb_lo = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_lo, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = j;
                    }
                    hi = hi0 - inc;
                } else {
                    if ((hi - j + inc) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = lo, hi = hi0 - inc };
                        if (wcb_hi == null) wcb_hi = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_hi, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi0 - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = j;
                }
                goto QuickSort;
            }
        }

        #endregion

        #region complex_functions
        /// <summary>
        /// fast ascending quicksort algorithm for alogithm functions (multi threaded)
        /// </summary>
        /// <param name="vecP">vector to be sorted</param>
        /// <param name="lo">index of the hi end to sort to <see cref="hi"/></param>
        /// <param name="hi">index of the lo end to sort, down to <see cref="lo"/></param>
        /// <param name="inc">which of the vector elements to be sorted (increment)</param>
        /// <remarks>
        /// When the vector contains [NaN][], all values after the first 
        /// occurrence of [NaN][] will not be touched.
        /// </remarks>
        public unsafe static void QuickSortAscMT(fcomplex[] vecP, int lo, int hi, int inc) {
            // These are debug-only checks. Release builds rely on the caller passing 0 <= lo <= hi
            // < vecP.Length.
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // Arrays with fewer than two elements are already sorted. Nothing gets pinned, and the
            // thread counter is left untouched.
            if (vecP.Length < 2) return;

            // The array stays pinned until the caller has waited for the worker threads, which use
            // the raw pointer too.
            fixed (fcomplex *vec = vecP) {                
                // hi is passed by ref, so the NaN check may shrink the range. A true result ends
                // the call before any sorting is done.
                if (checkNaNAsc(lo, ref hi, inc, vec)) return;
                // The calling thread counts as one worker.
                Interlocked.Increment(ref s_threadCount);
                QuickSortAsc_ITMT_noNaN(vec, lo, hi,  inc);                
                // The caller drops its own count and spins until every queued worker has decremented.
                // Only then is the range fully sorted.
                Interlocked.Decrement(ref s_threadCount);
                SpinWait.SpinUntil(() => { return s_threadCount <= 0; } );
            }
        }

        /// <summary>
        /// Fast descending quicksort algorithm for complex arrays. The algorithm is
        /// multithreaded.
        /// </summary>
        /// <param name="vecP">vector to be sorted</param>
        /// <param name="lo">index of the hi end to sort to <see cref="hi"/></param>
        /// <param name="hi">index of the lo end to sort, down to <see cref="lo"/></param>
        /// <param name="inc">which of the vector elements to be sorted (increment)</param>
        /// <remarks>
        /// When the array contains [NaN][]s all values after the first 
        /// occurrence of [NaN][] will not be touched.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe static void QuickSortDescMT(fcomplex[] vecP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // As in the ascending variant, lengths 0 and 1 return at once.
            if (vecP.Length < 2) return;

            fixed (fcomplex *vec = vecP) {                
                // A true result from the descending NaN check ends the call unsorted. hi may have
                // been lowered by ref.
                if (checkNaNDesc(lo, ref hi, inc, vec)) return;
                Interlocked.Increment(ref s_threadCount);
                QuickSortDesc_ITMT_noNaN(vec, lo, hi, inc);
                Interlocked.Decrement(ref s_threadCount);
                // This wait is the only point where the caller learns that all pool work for this sort
                // has finished.
                SpinWait.SpinUntil(() => { return s_threadCount <= 0; } );
            }
        }

        #endregion

        #region complex index functions

        /// <summary>
        /// fast ascending quicksort algorithm for complex arrays. Index vector sorting.
        /// </summary>
        /// <param name="vecP">vector to be sorted</param>
        /// <param name="idxP">index vector, index corresponding to the input vector to be sorted, has 
        /// to be compatible, has to be initialized</param>
        /// <param name="lo">index of the hi end to sort to <see cref="hi"/></param>
        /// <param name="hi">index of the lo end to sort, down to <see cref="lo"/></param>
        /// <param name="inc">which of the vector elements to be sorted (increment)</param>
        /// <remarks>
        /// When the vector contains [NaN], all values after the first occurrence 
        /// of [NaN] will not be touched.</remarks>
        public unsafe static void QuickSortAscIDXMT(fcomplex[] vecP, int[] idxP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // Arrays shorter than two elements return before any pooled memory is requested.
            if (vecP.Length < 2) return;

            // A buffer of twice the maximum recursion depth is taken from the memory pool. The
            // sort itself runs on s_quickSortStackMT.
            int[] qstack = ILMemoryPool.Pool.New<int>(
                Settings.s_maxSafeQuicksortRecursionDepth * 2);
            fixed (int *vecIdx = idxP) {
                fixed (fcomplex *vec = vecP) {                    
                    // hi is passed by ref and may be lowered. Returning here skips the counter
                    // and the wait.
                    if (checkNaNIDXAsc(lo, ref hi, inc, vecIdx, vec)) return;
                    // The caller counts as the first worker. It is decremented after its own part
                    // of the sort is done.
                    Interlocked.Increment(ref s_threadCount);
                    QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    SpinWait.SpinUntil(() => { return s_threadCount <= 0; } );
                }
            }
        }

        /// <summary>
        /// fast descending quicksort algorithm for complex arrays. Index vector sorting.
        /// </summary>
        /// <param name="vecP">vector to be sorted</param>
        /// <param name="idxP">index vector, index corresponding to the input vector to be sorted, has 
        /// to be compatible, has to be initialized</param>
        /// <param name="lo">index of the hi end to sort to <see cref="hi"/></param>
        /// <param name="hi">index of the lo end to sort, down to <see cref="lo"/></param>
        /// <param name="inc">which of the vector elements to be sorted (increment)</param>
        /// <remarks>
        /// When the vector contains [NaN]s all values after the first occurrence 
        /// of [NaN] will not be touched.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe static void QuickSortDescIDXMT(fcomplex[] vecP, int[] idxP, int lo, int hi, int inc) {
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            if (vecP.Length < 2) return;

            int[] qstack = ILMemoryPool.Pool.New<int>(
                Settings.s_maxSafeQuicksortRecursionDepth * 2);
            fixed (int *vecIdx = idxP) {
                fixed (fcomplex *vec = vecP) {                    
                    // hi may be lowered by ref. A true result returns before the counter is
                    // touched.
                    if (checkNaNIDXDesc(lo, ref hi, inc, vecIdx, vec)) return;
                    // As in the other entry points, the caller adds one to the counter.
                    Interlocked.Increment(ref s_threadCount);
                    QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount);
                    SpinWait.SpinUntil(() => { return s_threadCount <= 0; } );
                }                
            }
        }
        #endregion


        /// <summary>
        /// Non-recursive multithreaded quicksort implementation for complex 
        /// data. Ascending sort. No nans supported, no vectors, no indices.
        /// </summary>
        /// <param name="vec">start pointer to the values to sort</param>
        /// <param name="lo">lower index of the range where to sort</param>
        /// <param name="hi">upper index of the range where to sort</param>
        /// <param name="inc">which of the vector elements to be sorted (increment)</param>
        /// <remarks>
        /// Reduced recursion in order to allow stack based continuation of execution.
        /// </remarks>
        static unsafe void QuickSortAsc_ITMT_noNaN(fcomplex* vec, int lo, int hi, int inc) {
            int lo0, hi0;
            int j;
            fcomplex pivot;
            fcomplex t;
            ILQuickSortQueueItemData item;
            s_quickSortStackPos = -1;
            WaitCallback wcb_lo = null;
            WaitCallback wcb_hi = null;

            while (true) {// ***** QuickSort main loop ******
                QuickSort:
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    for (hi0 = lo + inc; hi0 <= hi; hi0 += inc) {
                        pivot = vec[hi0];
                        for (lo0 = hi0 - inc; lo0 >= lo; lo0 -= inc) {
                            t = vec[lo0];
                            if (t <= pivot) break;
                            *(vec + lo0 + inc) = t;
                        }
                        *(vec + lo0 + inc) = pivot;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    goto QuickSort;
                }
                // find a median element
                j = lo + ((hi - lo) / inc / 2) * inc;
                {
                    fcomplex loValue, hiValue, jvalue;
                    jvalue = vec[j]; loValue = vec[lo]; hiValue = vec[hi];
                    // The median of three on fcomplex values uses the same slot scheme. The
                    // smallest value goes to lo, the median to lo + inc and the largest to hi.
                    vec[j] = *(vec + lo + inc);
                    if (loValue > jvalue) {
                        if (loValue > hiValue) { // low is lowest                      
                            if (hiValue > jvalue) {
                                vec[hi] = loValue; vec[lo] = jvalue; *(vec + lo + inc) = hiValue;
                            } else {
                                vec[hi] = loValue; vec[lo] = hiValue; *(vec + lo + inc) = jvalue;
                            }
                        } else {
                            vec[lo] = jvalue; *(vec + lo + inc) = loValue;
                        }
                    } else {
                        if (jvalue > hiValue) {
                            vec[hi] = jvalue;
                            if (hiValue > loValue) {
                                *(vec + lo + inc) = hiValue;
                            } else {
                                *(vec + lo + inc) = loValue; vec[lo] = hiValue;
                            }
                        } else {
                            *(vec + lo + inc) = jvalue;
                        }
                    }
                }
                // get an initial pivot (the medinan) from the start of the sequence                
                fcomplex *i_ptr = vec + lo + inc;
                fcomplex *j_ptr = vec + hi;
                pivot = *i_ptr;
                fcomplex ftemp;
        partition:
            // move up to the upper limit of values greater than the partition value
            fpGrthan:
                i_ptr += inc;
                // The scans stop on fcomplex values equal to the pivot under the same operators,
                // and the sentinels at lo and hi bound both of them.
                if (*i_ptr < pivot) goto fpGrthan;

                // move down .... disallow j from moving up past the starting point
                fpSmalls:
                j_ptr -= inc;
                if (*j_ptr > pivot) goto fpSmalls;
                if (j_ptr < i_ptr) goto end;

                // we've found an inverted pair - swap them and move ptrs 
                ftemp = *i_ptr; *i_ptr = *j_ptr; *j_ptr = ftemp;
                goto partition;

            end: // we've escaped - swap lowest element with partition value
                *(vec + lo + inc) = *j_ptr; *j_ptr = pivot;

                // i_ptr and j_ptr count in fcomplex elements, so their difference from vec is an
                // element offset and matches lo and hi directly.
                j = (int)(i_ptr - vec);
                hi0 = (int)(j_ptr - vec);

                // recursion: we can choose which part to be processed recursively
                // the smaller or the larger half. We try to use this opportunity in 
                // order to reduce strack usage
                if (hi - j + inc < hi0 - lo) {
                    // The split size is measured in elements, (hi0 - lo) / inc, so the parallel
                    // threshold does not depend on the stride.
                    if ((hi0 - lo) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = j, hi = hi };
                        if (wcb_lo == null) wcb_lo = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortAsc_ITMT_noNaN(vec, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_lo, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = j;
                    }
                    hi = hi0 - inc;
                } else {
                    if ((hi - j + inc) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = lo, hi = hi0 - inc };
                        if (wcb_hi == null) wcb_hi = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortAsc_ITMT_noNaN(vec, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_hi, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi0 - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = j;
                }
                goto QuickSort;
            }

        }


        /// <summary>
        /// multithreaded quicksort implementation complex
        /// </summary>
        /// <param name="vec">pointer to the vector to sort</param>
        /// <param name="lo">left index into the vector to sort</param>
        /// <param name="hi">right index into the vector to sort</param>
        /// <param name="inc">which of the vector elements to be sorted (increment)</param>
        /// <remarks>
        /// descending sort, reduced recursion, no NaN support, no vector speedup
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static unsafe void QuickSortDesc_ITMT_noNaN(fcomplex* vec, int lo, int hi, int inc) {
            int lo0, hi0;
            int j;
            fcomplex pivot;
            fcomplex t;
            ILQuickSortQueueItemData item;
            s_quickSortStackPos = -1;
            WaitCallback wcb_lo = null;
            WaitCallback wcb_hi = null;

            while (true) {// ***** QuickSort main loop ******
                QuickSort:
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    for (hi0 = lo + inc; hi0 <= hi; hi0 += inc) {
                        pivot = vec[hi0];
                        for (lo0 = hi0 - inc; lo0 >= lo; lo0 -= inc) {
                            t = vec[lo0];
                            // Insertion stops on values greater than or equal to the one being
                            // inserted, so equal complex values keep their order.
                            if (t >= pivot) break;
                            *(vec + lo0 + inc) = t;
                        }
                        *(vec + lo0 + inc) = pivot;
                    }
                    if (s_quickSortStackPos < 0) return;
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    goto QuickSort;
                }
                // find a median element
                j = lo + ((hi - lo) / inc / 2) * inc;
                {
                    fcomplex loValue, hiValue, jvalue;
                    jvalue = vec[j]; loValue = vec[lo]; hiValue = vec[hi];
                    vec[j] = *(vec + lo + inc);
                    // Branches for descending order. Afterwards vec[lo] holds the largest of the
                    // three and vec[hi] the smallest.
                    if (loValue < jvalue) {
                        if (loValue < hiValue) { // low is lowest                      
                            if (hiValue < jvalue) {
                                vec[hi] = loValue; vec[lo] = jvalue; *(vec + lo + inc) = hiValue;
                            } else {
                                vec[hi] = loValue; vec[lo] = hiValue; *(vec + lo + inc) = jvalue;
                            }
                        } else {
                            vec[lo] = jvalue; *(vec + lo + inc) = loValue;
                        }
                    } else {
                        if (jvalue < hiValue) {
                            vec[hi] = jvalue;
                            if (hiValue < loValue) {
                                *(vec + lo + inc) = hiValue;
                            } else {
                                *(vec + lo + inc) = loValue; vec[lo] = hiValue;
                            }
                        } else {
                            *(vec + lo + inc) = jvalue;
                        }
                    }
                }
                // get an initial pivot (the medinan) from the start of the sequence                
                fcomplex *i_ptr = vec + lo + inc;
                fcomplex *j_ptr = vec + hi;
                pivot = *i_ptr;
                fcomplex ftemp;
        partition:
            // move up to the upper limit of values greater than the partition value
            fpGrthan:
                i_ptr += inc;
                if (*i_ptr > pivot) goto fpGrthan;

                // move down .... disallow j from moving up past the starting point
                fpSmalls:
                j_ptr -= inc;
                if (*j_ptr < pivot) goto fpSmalls;
                if (j_ptr < i_ptr) goto end;

                // we've found an inverted pair - swap them and move ptrs 
                ftemp = *i_ptr; *i_ptr = *j_ptr; *j_ptr = ftemp;
                goto partition;

            end: // we've escaped - swap lowest element with partition value
                *(vec + lo + inc) = *j_ptr; *j_ptr = pivot;

                j = (int)(i_ptr - vec);
                hi0 = (int)(j_ptr - vec);

                // recursion: we can choose which part to be processed recursively
                // the smaller or the larger half. We try to use this opportunity in 
                // order to reduce strack usage
                if (hi - j + inc < hi0 - lo) {
                    if ((hi0 - lo) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = j, hi = hi };
                        if (wcb_lo == null) wcb_lo = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortDesc_ITMT_noNaN(vec, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_lo, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = j;
                    }
                    hi = hi0 - inc;
                } else {
                    if ((hi - j + inc) / inc > Settings.s_minParallelElement2Count && 
                        s_threadCount < 100) {
                        Interlocked.Increment(ref s_threadCount);
                        item = new ILQuickSortQueueItemData() { lo = lo, hi = hi0 - inc };
                        if (wcb_hi == null) wcb_hi = (data) => {
                            ILQuickSortQueueItemData range = (ILQuickSortQueueItemData)data;
                            QuickSortDesc_ITMT_noNaN(vec, range.lo, range.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        };
                        ThreadPool.QueueUserWorkItem(wcb_hi, item);
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi0 - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = j;
                }
                goto QuickSort;
            }

        }

        #endregion

    }
}

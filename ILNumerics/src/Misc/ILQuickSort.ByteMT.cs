using System.Diagnostics;
using System.Numerics;
using System.Threading;
using System.Security;
using System.Runtime.CompilerServices;
using ILNumerics;

namespace ILNumerics.Misc {
    public unsafe partial class ILQuickSort {

        /// <summary>
        /// quick sort implementation for byte arrays with index vec. multi-threaded version.
        /// </summary>
        /// <param name="vecP">data to sort. Sorted vector after call.</param>
        /// <param name="idxP">index vector. Permuted according to sorting of vecP.</param>
        /// <param name="lo">Start for sorting</param>
        /// <param name="hi">End for soring</param>
        /// <param name="inc">Increment</param>
        public static void QuickSortDescIDXMT(byte[] vecP, int[] idxP, int lo, int hi, int inc) {
            #if DEBUG
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            #endif
            if (vecP.Length < 2) return;  // nothing to sort
            // claim memory for "stack"
            int[] stack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth*2);

            fixed (int* idx = idxP) {
                fixed (byte* vec = vecP) {
                    Interlocked.Increment(ref s_threadCount); 
                    QuickSortDescIDX_ITMT_noNaN(vec, idx, lo, hi, inc);
                    Interlocked.Decrement(ref s_threadCount); 
                    SpinWait.SpinUntil(() => s_threadCount <= 0); 
                }
            }
        }


        private static void QuickSortAsc_ITMT_noNaN(byte* vec, int lo, int hi, int inc) { 
            // array contains no NaNs. Columns always sorted independently.
            byte key;
            byte lo_val, mid_val, hi_val;
            byte swap;
            int mid, iter, iiter;
            byte* iiterp;
            #region outer sort loop
            ILQuickSortQueueItemData itemData;
            WaitCallback ppsort_callback = null;
            WaitCallback msort_callback = null;
            #endregion
            #region outer sort loop
            // this sort is a "pure" quick sort. However, instead of going a recursion, lo and hi are set instead
            // to process the next sub part of the vector.
            // mid0and hi are exchanged *in crements of inc* !! 
            // algorithm adopted from Numerical Recipes
            s_quickSortStackPos = -1; // initialize a stack on each thread
            while (true) {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // short list. switch to insertion sort
                    for (iter = lo + inc; iter <= hi; iter += inc) {
                        key = vec[iter];
                        for (iiter = iter - inc; iiter >= lo; iiter -= inc) {
                            iiterp = vec + iiter;
                            swap = *iiterp;
                            if (swap <= key) break;
                            *(iiterp + inc) = swap;
                        }
                        *(vec + iiter + inc) = key;
                    }
                    if (s_quickSortStackPos < 0) return; // no more list items to process
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // find pivot
                    mid = lo + (hi - lo) / inc / 2 * inc;
                    lo_val = vec[lo];
                    mid_val = vec[mid];
                    hi_val = vec[hi];

                    vec[mid] = vec[lo + inc];
                    if (lo_val > mid_val) {
                        if (lo_val > hi_val) {
                            if (hi_val > mid_val) {
                                vec[hi] = lo_val;
                                vec[lo] = mid_val;
                                vec[lo + inc] = hi_val;
                            } else {
                                vec[hi] = lo_val;
                                vec[lo] = hi_val;
                                vec[lo + inc] = mid_val;
                            }
                        } else {
                            vec[lo] = mid_val;
                            vec[lo + inc] = lo_val;
                        }
                    } else {
                        if (mid_val > hi_val) {
                            vec[hi] = mid_val;
                            if (hi_val > lo_val) {
                                vec[lo + inc] = hi_val;
                            } else {
                                vec[lo + inc] = lo_val;
                                vec[lo] = hi_val;
                            }
                        } else {
                            vec[lo + inc] = mid_val;
                        }
                    }
                    byte* upper = vec + lo + inc;
                    byte* lower = vec + hi;
                    key = *upper;
                    while (true) {
                        do upper += inc; while ((*(upper)) < key);
                        do lower -= inc; while ((*(lower)) > key);
                        if (lower < upper) break;
                        swap = *upper;
                        *upper = *lower;
                        *lower = swap;
                    }
                    *(vec + lo + inc) = *lower;
                    *lower = key;

                    iter = (int)(upper - vec);
                    iiter = (int)(lower - vec);
                    if (hi - iter + inc < iiter - lo) {
                        // larger partition to the right of pivot position
                        if (s_threadCount < 100 && (iiter - lo) / inc > Settings.s_minParallelElement2Count) {
                            #region queue
                            Interlocked.Increment(ref s_threadCount);
                            itemData.lo = iter;
                            itemData.hi = hi;
                            if (ppsort_callback == null)
                                ppsort_callback = worker((l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc));
                            ThreadPool.QueueUserWorkItem(ppsort_callback, itemData);
                            #endregion
                        } else {
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = iter;
                        }
                        hi = iiter - inc;
                    } else {
                        #region queue            
                        if (s_threadCount < 100 && (hi - iter + inc) / inc > Settings.s_minParallelElement2Count) {
                            Interlocked.Increment(ref s_threadCount);
                            itemData.lo = lo;
                            itemData.hi = iiter - inc;
                            if (msort_callback == null)
                                msort_callback = worker((l, h) => QuickSortAsc_ITMT_noNaN(vec, l, h, inc));
                            ThreadPool.QueueUserWorkItem(msort_callback, itemData);
                            #endregion
                        } else {
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = iiter - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        lo = iter;
                    }
                }
            }
            #endregion outer sort loop
        }

        private static void QuickSortDesc_ITMT_noNaN(byte* vec, int lo, int hi, int inc) { 
            // array contains no NaNs. Columns always sorted independently.
            byte key;
            byte lo_val, mid_val, hi_val;
            byte swap;
            int mid, iter, iiter;
            byte* iiterp;
            #region outer sort loop
            ILQuickSortQueueItemData itemData;
            WaitCallback ppsort_callback = null;
            WaitCallback msort_callback = null;
            #endregion
            #region outer sort loop
            // this sort is a "pure" quick sort. However, instead of going a recursion, lo and hi are set instead
            // to process the next sub part of the vector.
            // mid0and hi are exchanged *in crements of inc* !! 
            // algorithm adopted from Numerical Recipes
            s_quickSortStackPos = -1; // initialize a stack on each thread
            while (true) {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // short list. switch to insertion sort
                    for (iter = lo + inc; iter <= hi; iter += inc) {
                        key = vec[iter];
                        for (iiter = iter - inc; iiter >= lo; iiter -= inc) {
                            iiterp = vec + iiter;
                            swap = *iiterp;
                            if (swap >= key) break;
                            *(iiterp + inc) = swap;
                        }
                        *(vec + iiter + inc) = key;
                    }
                    if (s_quickSortStackPos < 0) return; // no more list items to process
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                } else {
                    // find pivot
                    mid = lo + (hi - lo) / inc / 2 * inc;
                    lo_val = vec[lo];
                    mid_val = vec[mid];
                    hi_val = vec[hi];

                    vec[mid] = vec[lo + inc];
                    if (lo_val < mid_val) {
                        if (lo_val < hi_val) {
                            if (hi_val < mid_val) {
                                vec[hi] = lo_val;
                                vec[lo] = mid_val;
                                vec[lo + inc] = hi_val;
                            } else {
                                vec[hi] = lo_val;
                                vec[lo] = hi_val;
                                vec[lo + inc] = mid_val;
                            }
                        } else {
                            vec[lo] = mid_val;
                            vec[lo + inc] = lo_val;
                        }
                    } else {
                        if (mid_val < hi_val) {
                            vec[hi] = mid_val;
                            if (hi_val < lo_val) {
                                vec[lo + inc] = hi_val;
                            } else {
                                vec[lo + inc] = lo_val;
                                vec[lo] = hi_val;
                            }
                        } else {
                            vec[lo + inc] = mid_val;
                        }
                    }
                    byte* upper = vec + lo + inc;
                    byte* lower = vec + hi;
                    key = *upper;
                    while (true) {
                        do upper += inc; while ((*(upper)) > key);
                        do lower -= inc; while ((*(lower)) < key);
                        if (lower < upper) break;
                        swap = *upper;
                        *upper = *lower;
                        *lower = swap;
                    }
                    *(vec + lo + inc) = *lower;
                    *lower = key;

                    iter = (int)(upper - vec);
                    iiter = (int)(lower - vec);
                    if (hi - iter + inc < iiter - lo) {
                        // larger partition to the right of pivot position
                        if (s_threadCount < 100 && (iiter - lo) / inc > Settings.s_minParallelElement2Count) {
                            #region queue
                            Interlocked.Increment(ref s_threadCount);
                            itemData.lo = iter;
                            itemData.hi = hi;
                            if (ppsort_callback == null)
                                ppsort_callback = worker((l, h) => QuickSortDesc_ITMT_noNaN(vec, l, h, inc));
                            ThreadPool.QueueUserWorkItem(ppsort_callback, itemData);
                            #endregion
                        } else {
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = iter;
                        }
                        hi = iiter - inc;
                    } else {
                        #region queue            
                        if (s_threadCount < 100 && (hi - iter + inc) / inc > Settings.s_minParallelElement2Count) {
                            Interlocked.Increment(ref s_threadCount);
                            itemData.lo = lo;
                            itemData.hi = iiter - inc;
                            if (msort_callback == null)
                                msort_callback = worker((l, h) => QuickSortDesc_ITMT_noNaN(vec, l, h, inc));
                            ThreadPool.QueueUserWorkItem(msort_callback, itemData);
                            #endregion
                        } else {
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = iiter - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                        }
                        lo = iter;
                    }
                }
            }
            #endregion outer sort loop
        }

        private static void QuickSortAscIDX_ITMT_noNaN(byte* vec, int* vecIdx, int lo, int hi, int inc) { 
            // array contains no NaNs. Columns always sorted independently.
            byte key;
            byte lo_val, mid_val, hi_val;
            byte swap;
            int key_idx, lo_idx, mid_idx, hi_idx, swapIdx;
            int mid, iter, iiter;
            #region outer sort loop
            ILQuickSortQueueItemData itemData;
            WaitCallback ppsort_callback = null;
            WaitCallback msort_callback = null;
            #endregion
            #region outer sort loop
            // this sort is a "pure" quick sort. However, instead of going a recursion, lo and hi are set instead
            // to process the next sub part of the vector.
            // mid0and hi are exchanged *in crements of inc* !! 
            // algorithm adopted from Numerical Recipes
            s_quickSortStackPos = -1; // initialize a stack on each thread
            while (true) {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // short list. switch to insertion sort
                    for (iter = lo + inc; iter <= hi; iter += inc) {
                        key = vec[iter];
                        key_idx = vecIdx[iter];
                        for (iiter = iter - inc; iiter >= lo; iiter -= inc) {
                            swap = vec[iiter];
                            if (swap <= key) break;
                            *(vec + iiter + inc) = swap;
                            *(vecIdx + iiter + inc) = vecIdx[iiter];
                        }
                        *(vec + iiter + inc) = key;
                        *(vecIdx + iiter + inc) = key_idx;
                    }
                    if (s_quickSortStackPos < 0) {
                        return; // no more list items to process
                    }
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                // find pivot
                mid = (lo + ((hi - lo) / inc / 2 * inc));
                lo_val = vec[lo];
                mid_val = vec[mid];
                hi_val = vec[hi];

                lo_idx = vecIdx[lo];
                mid_idx = vecIdx[mid];
                hi_idx = vecIdx[hi];

                vec[mid] = vec[lo + inc];
                vecIdx[mid] = vecIdx[lo + inc];
                if (lo_val > mid_val) {
                    if (lo_val > hi_val) {
                        if (hi_val > mid_val) {
                            vec[hi] = lo_val;
                            vec[lo] = mid_val;
                            vec[lo + inc] = hi_val;

                            vecIdx[hi] = lo_idx;
                            vecIdx[lo] = mid_idx;
                            vecIdx[lo + inc] = hi_idx;
                        } else {
                            vec[hi] = lo_val;
                            vec[lo] = hi_val;
                            vec[lo + inc] = mid_val;

                            vecIdx[hi] = lo_idx;
                            vecIdx[lo] = hi_idx;
                            vecIdx[lo + inc] = mid_idx;
                        }
                    } else {
                        vec[lo] = mid_val;
                        vec[lo + inc] = lo_val;
                        vecIdx[lo] = mid_idx;
                        vecIdx[lo + inc] = lo_idx;
                    }
                } else {
                    if (mid_val > hi_val) {
                        vec[hi] = mid_val;
                        vecIdx[hi] = mid_idx;
                        if (hi_val > lo_val) {
                            vec[lo + inc] = hi_val;
                            vecIdx[lo + inc] = hi_idx;
                        } else {
                            vec[lo + inc] = lo_val;
                            vec[lo] = hi_val;
                            vecIdx[lo + inc] = lo_idx;
                            vecIdx[lo] = hi_idx;
                        }
                    } else {
                        vec[lo + inc] = mid_val;
                        vecIdx[lo + inc] = mid_idx;
                    }
                }
                // simpler inner sorting scheme adopted from internet
                iter = lo + inc;
                iiter = hi;
                key = vec[lo + inc];
                key_idx = vecIdx[lo + inc];
                while (true) {
                    do
                        iter += inc;
                    while (vec[iter] < key);
                    do
                        iiter -= inc;
                    while (vec[iiter] > key);
                    if (iiter < iter) {
                        break;
                    }
                    swap = vec[iter];
                    swapIdx = vecIdx[iter];
                    vec[iter] = vec[iiter];
                    vec[iiter] = swap;
                    vecIdx[iter] = vecIdx[iiter];
                    vecIdx[iiter] = swapIdx;
                }
                vec[lo + inc] = vec[iiter];
                vec[iiter] = key;
                vecIdx[lo + inc] = vecIdx[iiter];
                vecIdx[iiter] = key_idx;

                #region weird effects with multi-threading                        
                if (hi - iter + inc < iiter - lo) {
                    // larger partition to the right of pivot position
                    if (s_threadCount < 100 && (iiter - lo) / inc > Settings.s_minParallelElement2Count) {
                        #region queue
                        Interlocked.Increment(ref s_threadCount);
                        itemData.lo = iter;
                        itemData.hi = hi;
                        if (ppsort_callback == null)
                            ppsort_callback = worker((l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        ThreadPool.QueueUserWorkItem(ppsort_callback, itemData);
                        #endregion
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = iter;
                    }
                    hi = iiter - inc;
                } else {
                    #region queue            
                    if (s_threadCount < 100 && (hi - iter + inc) / inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itemData.lo = lo;
                        itemData.hi = iiter - inc;
                        if (msort_callback == null)
                            msort_callback = worker((l, h) => QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        ThreadPool.QueueUserWorkItem(msort_callback, itemData);
                        #endregion
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = iiter - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = iter;
                }
                #endregion
            }
            #endregion outer sort loop
        }

        private static void QuickSortDescIDX_ITMT_noNaN(byte* vec, int* vecIdx, int lo, int hi, int inc) { 
            // array contains no NaNs. Columns always sorted independently.
            byte key;
            byte lo_val, mid_val, hi_val;
            byte swap;
            int key_idx, lo_idx, mid_idx, hi_idx, swapIdx;
            int mid, iter, iiter;
            #region outer sort loop
            ILQuickSortQueueItemData itemData;
            WaitCallback ppsort_callback = null;
            WaitCallback msort_callback = null;
            #endregion
            #region outer sort loop
            // this sort is a "pure" quick sort. However, instead of going a recursion, lo and hi are set instead
            // to process the next sub part of the vector.
            // mid0and hi are exchanged *in crements of inc* !! 
            // algorithm adopted from Numerical Recipes
            s_quickSortStackPos = -1; // initialize a stack on each thread
            while (true) {
                if (hi - lo < Settings.s_minimumQuicksortLength * inc) {
                    // short list. switch to insertion sort
                    for (iter = lo + inc; iter <= hi; iter += inc) {
                        key = vec[iter];
                        key_idx = vecIdx[iter];
                        for (iiter = iter - inc; iiter >= lo; iiter -= inc) {
                            swap = vec[iiter];
                            if (swap >= key) break;
                            *(vec + iiter + inc) = swap;
                            *(vecIdx + iiter + inc) = vecIdx[iiter];
                        }
                        *(vec + iiter + inc) = key;
                        *(vecIdx + iiter + inc) = key_idx;
                    }
                    if (s_quickSortStackPos < 0) return; // no more list items to process
                    lo = s_quickSortStackMT[s_quickSortStackPos--];
                    hi = s_quickSortStackMT[s_quickSortStackPos--];
                    continue;
                }
                // find pivot
                mid = (lo + ((hi - lo) / inc / 2 * inc));
                lo_val = vec[lo];
                mid_val = vec[mid];
                hi_val = vec[hi];

                lo_idx = vecIdx[lo];
                mid_idx = vecIdx[mid];
                hi_idx = vecIdx[hi];

                vec[mid] = vec[lo + inc];
                vecIdx[mid] = vecIdx[lo + inc];
                if (lo_val < mid_val) {
                    if (lo_val < hi_val) {
                        if (hi_val < mid_val) {
                            vec[hi] = lo_val;
                            vec[lo] = mid_val;
                            vec[lo + inc] = hi_val;

                            vecIdx[hi] = lo_idx;
                            vecIdx[lo] = mid_idx;
                            vecIdx[lo + inc] = hi_idx;
                        } else {
                            vec[hi] = lo_val;
                            vec[lo] = hi_val;
                            vec[lo + inc] = mid_val;

                            vecIdx[hi] = lo_idx;
                            vecIdx[lo] = hi_idx;
                            vecIdx[lo + inc] = mid_idx;
                        }
                    } else {
                        vec[lo] = mid_val;
                        vec[lo + inc] = lo_val;
                        vecIdx[lo] = mid_idx;
                        vecIdx[lo + inc] = lo_idx;
                    }
                } else {
                    if (mid_val < hi_val) {
                        vec[hi] = mid_val;
                        vecIdx[hi] = mid_idx;
                        if (hi_val < lo_val) {
                            vec[lo + inc] = hi_val;
                            vecIdx[lo + inc] = hi_idx;
                        } else {
                            vec[lo + inc] = lo_val;
                            vec[lo] = hi_val;
                            vecIdx[lo + inc] = lo_idx;
                            vecIdx[lo] = hi_idx;
                        }
                    } else {
                        vec[lo + inc] = mid_val;
                        vecIdx[lo + inc] = mid_idx;
                    }
                }
                // simpler inner sorting scheme adopted from internet
                iter = lo + inc;
                iiter = hi;
                key = vec[lo + inc];
                key_idx = vecIdx[lo + inc];
                while (true) {
                    do
                        iter += inc;
                    while (vec[iter] > key);
                    do
                        iiter -= inc;
                    while (vec[iiter] < key);
                    if (iiter < iter) {
                        break;
                    }
                    swap = vec[iter];
                    swapIdx = vecIdx[iter];
                    vec[iter] = vec[iiter];
                    vec[iiter] = swap;
                    vecIdx[iter] = vecIdx[iiter];
                    vecIdx[iiter] = swapIdx;
                }
                vec[lo + inc] = vec[iiter];
                vec[iiter] = key;
                vecIdx[lo + inc] = vecIdx[iiter];
                vecIdx[iiter] = key_idx;

                #region weird effects with multi-threading                        
                if (hi - iter + inc < iiter - lo) {
                    // larger partition to the right of pivot position
                    if (s_threadCount < 100 && (iiter - lo) / inc > Settings.s_minParallelElement2Count) {
                        #region queue
                        Interlocked.Increment(ref s_threadCount);
                        itemData.lo = iter;
                        itemData.hi = hi;
                        if (ppsort_callback == null)
                            ppsort_callback = worker((l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        ThreadPool.QueueUserWorkItem(ppsort_callback, itemData);
                        #endregion
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = hi;
                        s_quickSortStackMT[++s_quickSortStackPos] = iter;
                    }
                    hi = iiter - inc;
                } else {
                    #region queue            
                    if (s_threadCount < 100 && (hi - iter + inc) / inc > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        itemData.lo = lo;
                        itemData.hi = iiter - inc;
                        if (msort_callback == null)
                            msort_callback = worker((l, h) => QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, l, h, inc));
                        ThreadPool.QueueUserWorkItem(msort_callback, itemData);
                        #endregion
                    } else {
                        if (s_quickSortStackMT == null)
                            s_quickSortStackMT = new int[100];
                        s_quickSortStackMT[++s_quickSortStackPos] = iiter - inc;
                        s_quickSortStackMT[++s_quickSortStackPos] = lo;
                    }
                    lo = iter;
                }
                #endregion
            }
            #endregion outer sort loop
        }

        private static bool checkNaNIDXAsc(int lo, ref int hi, int inc, int* vecIdx, double* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && double.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            double prevVal = vec[hi];
            double curVal;
            for (int j = hi - inc; j >= lo; j -= inc) {
                curVal = vec[j];
                if (double.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = double.NaN; 
                    // this value is sorted now!
                    int tmpIdx = vecIdx[hi];
                    vecIdx[hi] = vecIdx[j];
                    vecIdx[j] = tmpIdx;
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal > prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }   
        private static bool checkNaNIDXDesc(int lo, ref int hi, int inc, int* vecIdx, double* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && double.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            double prevVal = vec[hi];
            double curVal;
            int tmpIdx;
            for (int j = hi - inc; j >= lo; j -= inc) {
                curVal = vec[j];
                if (double.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = double.NaN; 
                    // this value is sorted now!
                    tmpIdx = vecIdx[hi];
                    vecIdx[hi] = vecIdx[j];
                    vecIdx[j] = tmpIdx;
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal < prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }    
        private static bool checkNaNAsc(int lo, ref int hi, int inc, double* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && double.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            double prevVal = vec[hi];
            double curVal;
            for (int j = hi ; j >= lo; j -= inc) {
                curVal = vec[j];
                if (double.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = double.NaN; 
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal > prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }    
        private static bool checkNaNDesc(int lo, ref int hi, int inc, double* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && double.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            double prevVal = vec[hi];
            double curVal;
            for (int j = hi ; j >= lo; j -= inc) {
                curVal = vec[j];
                if (double.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = double.NaN; 
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal < prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }    

        private static bool checkNaNIDXAsc(int lo, ref int hi, int inc, int* vecIdx, float* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && float.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            float prevVal = vec[hi];
            float curVal;
            for (int j = hi - inc; j >= lo; j -= inc) {
                curVal = vec[j];
                if (float.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = float.NaN; 
                    // this value is sorted now!
                    int tmpIdx = vecIdx[hi];
                    vecIdx[hi] = vecIdx[j];
                    vecIdx[j] = tmpIdx;
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal > prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }   
        private static bool checkNaNIDXDesc(int lo, ref int hi, int inc, int* vecIdx, float* vec)  { 
            int tmpIdx;
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && float.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            float prevVal = vec[hi];
            float curVal;
            for (int j = hi - inc; j >= lo; j -= inc) {
                curVal = vec[j];
                if (float.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = float.NaN; 
                    // this value is sorted now!
                    tmpIdx = vecIdx[hi];
                    vecIdx[hi] = vecIdx[j];
                    vecIdx[j] = tmpIdx;
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal < prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }    
        private static bool checkNaNAsc(int lo, ref int hi, int inc, float* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && float.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            float prevVal = vec[hi];
            float curVal;
            for (int j = hi ; j >= lo; j -= inc) {
                curVal = vec[j];
                if(float.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = float.NaN; 
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal > prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }
        private static bool checkNaNDesc(int lo, ref int hi, int inc, float* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && float.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            float prevVal = vec[hi];
            float curVal;
            for (int j = hi ; j >= lo; j -= inc) {
                curVal = vec[j];
                if(float.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = float.NaN; 
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal < prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }

        private static bool checkNaNIDXAsc(int lo, ref int hi, int inc, int* vecIdx, fcomplex* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && fcomplex.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            fcomplex prevVal = vec[hi];
            fcomplex curVal;
            for (int j = hi - inc; j >= lo; j -= inc) {
                curVal = vec[j];
                if (fcomplex.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = fcomplex.NaN; 
                    // this value is sorted now!
                    int tmpIdx = vecIdx[hi];
                    vecIdx[hi] = vecIdx[j];
                    vecIdx[j] = tmpIdx;
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        // "larger" for a complex number means sorting after the real part..
                        // to be safe, we sort complex nos from here after real(), NOT by magnitude
                        if (curVal > prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }   
        private static bool checkNaNIDXDesc(int lo, ref int hi, int inc, int* vecIdx, fcomplex* vec)  { 
            int tmpIdx;
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && fcomplex.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            fcomplex prevVal = vec[hi];
            fcomplex curVal;
            for (int j = hi - inc; j >= lo; j -= inc) {
                curVal = vec[j];
                if (fcomplex.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = fcomplex.NaN; 
                    // this value is sorted now!
                    tmpIdx = vecIdx[hi];
                    vecIdx[hi] = vecIdx[j];
                    vecIdx[j] = tmpIdx;
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        // "larger" for a complex number means sorting after the real part..
                        // to be safe, we sort complex nos from here after real(), NOT by magnitude
                        if (curVal < prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }    
        private static bool checkNaNAsc(int lo, ref int hi, int inc, fcomplex* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && fcomplex.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            fcomplex prevVal = vec[hi];
            fcomplex curVal;
            for (int j = hi ; j >= lo; j -= inc) {
                curVal = vec[j];
                if (fcomplex.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = fcomplex.NaN; 
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal > prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }
        private static bool checkNaNDesc(int lo, ref int hi, int inc, fcomplex* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && fcomplex.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            fcomplex prevVal = vec[hi];
            fcomplex curVal;
            for (int j = hi ; j >= lo; j -= inc) {
                curVal = vec[j];
                if (fcomplex.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = fcomplex.NaN; 
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        if (curVal < prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }


        private static bool checkNaNIDXAsc(int lo, ref int hi, int inc, int* vecIdx, complex* vec)  { 
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && complex.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            complex prevVal = vec[hi];
            complex curVal;
            for (int j = hi - inc; j >= lo; j -= inc) {
                curVal = vec[j];
                if (complex.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = complex.NaN; 
                    // this value is sorted now!
                    int tmpIdx = vecIdx[hi];
                    vecIdx[hi] = vecIdx[j];
                    vecIdx[j] = tmpIdx;
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        // "larger" for a complex number means sorting after the real part..
                        // to be safe, we sort complex nos from here after real(), NOT by magnitude
                        if (curVal > prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }   
        private static bool checkNaNIDXDesc(int lo, ref int hi, int inc, int* vecIdx, complex* vec)  { 
            int tmpIdx;
            bool isSorted = true;
            // eliminate NaNs at the end of the list
            while (hi >= lo && complex.IsNaN(vec[hi])) hi -= inc;
            // early stop if:
            //    (1) column contains only NaNs, 
            //    (2) column was already processed during NaN - check in the loop below
            if (hi < lo) return isSorted;

            // eliminate NaNs within the sorting part
            complex prevVal = vec[hi];
            complex curVal;
            for (int j = hi - inc; j >= lo; j -= inc) {
                curVal = vec[j];
                if (complex.IsNaN(curVal)) {                            
                    vec[j] = vec[hi];
                    vec[hi] = complex.NaN; 
                    // this value is sorted now!
                    tmpIdx = vecIdx[hi];
                    vecIdx[hi] = vecIdx[j];
                    vecIdx[j] = tmpIdx;
                    hi -= inc;
                    isSorted = false;
                } else {
                    // no swap performed above - check if we should still do the sorting
                    // for this element
                    if (isSorted) {
                        // update after NaN elements have been removed at the start:
                        // "larger" for a complex number means sorting after the real part..
                        // to be safe, we sort complex nos from here after real(), NOT by magnitude
                        if (curVal < prevVal) {
                            isSorted = false;
                        } else {
                            prevVal = curVal;
                        }
                    }
                }
            }
            return isSorted;
        }    
    }
}

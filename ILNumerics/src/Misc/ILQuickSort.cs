using System;
using System.Diagnostics;
using System.Security;
using System.Runtime.Remoting.Metadata;
using ILNumerics.Misc;

namespace ILNumerics.Misc {
    public partial class ILQuickSort {

        /// <summary>
        /// Sorts vecP[lo..hi] in descending order with a quicksort that keeps its pending ranges on
        /// an explicit stack instead of recursing. Every value move is mirrored in idxP, so each
        /// index stays paired with its value. idxP must be at least as long as the highest position
        /// touched.
        /// </summary>
        public unsafe static void QuickSortDescIDXST (ulong[] vecP, int[] idxP, int lo, int hi, int inc)
        {
            Debug.Assert (vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return here untouched, whatever lo and hi say.
            if (vecP.Length < 2) return;

            // use of a recursion stack reduces the maximum stack size significantly
            s_quickSortStackPos = -1;
            // pointers to array's head
            int iLo, iMa, iHi, i, j, k;
            ulong vv, vLo, vMa, vHi;
            int ii, iLo_ii, iMa_ii, iHi_ii; 
            // pointers to the first element
            fixed (int* pIdxP = idxP)
            fixed (ulong* pVecP = vecP) {
                // Each pass either partitions the current range or insertion-sorts it and pops the
                // next pending range. The loop ends only when a small range finishes with the
                // pending stack empty.
                while (true)
                {
                    // insertion sort for small partitions
                    if (hi - lo < Settings.s_minimumQuicksortLength*inc)
                    {
                        // innser: j<-(i - inc) determines first element position inside sub array
                        for (i = lo + inc; i <= hi; i += inc)
                        {
                            // The value and its index are lifted out together, so the slots behind
                            // them can be shifted without losing either one.
                            vv = (*(pVecP + i));
                            ii = *(pIdxP + i);
                            for (j = i - inc; j >= lo; j -= inc)
                            {
                                // The loop breaks on equal values, so equal elements keep their
                                // relative order inside a small range and their indices are not
                                // reshuffled.
                                if (vv <= *(pVecP + j))  // Descending
                                    break;
                                (*(pVecP + j + inc)) = (*(pVecP + j));
                                (*(pIdxP + j + inc)) = *(pIdxP + j);
                            }
                            (*(pVecP + j + inc)) = vv;
                            (*(pIdxP + j + inc)) = ii;
                        }
                        // if pending stack empty
                        if (s_quickSortStackPos < 0) {
                            // An empty stack means every range pushed so far has been sorted, so
                            // the whole interval is done.
                            break;
                        }
                        // pop pending intervals
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        // The lower bound was pushed last, so it comes off first; hi follows from
                        // the next slot down.
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    }
                    else
                    {
                        // median selection: 
                        // in some special cases std quicksort performs bad.
                        // for these cases, we apply a median selection 
                        //   to always find the middle part of the array
                        iMa = lo + ((hi - lo) / inc/2) * inc;
                        
                        // order head elements
                        vLo = (*(pVecP + lo));
                        // The middle position is rounded down to a multiple of inc from lo. For
                        // example, lo=0, hi=9, inc=1 gives iMa=4. The value at iMa is then
                        // overwritten by the one at lo+inc, which frees lo+inc to receive the
                        // median.
                        vMa = *(pVecP + iMa);
                        vHi = (*(pVecP + hi));
                        // The indices are saved before any slot is overwritten, so each can be
                        // written back next to its value in whichever permutation the branches
                        // below choose.
                        iLo_ii = *(pIdxP + lo);
                        iMa_ii = *(pIdxP + iMa);
                        iHi_ii = *(pIdxP + hi);
                        *(pVecP + iMa) = *(pVecP + (lo + inc));
                        *(pIdxP + iMa) = *(pIdxP + lo+inc);
                        // Descending 
                        if (vLo < vMa)
                        {
                            // In every branch, the largest of the three values ends at lo, the
                            // smallest at hi and the median at lo+inc. These outer two act as
                            // sentinels that stop the scans below without bounds checks.
                            if (vMa < vHi)
                            {
                                *(pVecP + hi) = vLo;
                                *(pVecP + lo) = vHi;
                                *(pVecP + (lo + inc)) = vMa;
                                *(pIdxP + hi) = iLo_ii;
                                *(pIdxP + lo) = iHi_ii;
                                *(pIdxP + (lo + inc)) = iMa_ii;
                                
                            }
                            else if (vLo < vHi)
                            {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vHi;
                                *(pVecP + hi) = vLo;
                                *(pIdxP + lo) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iHi_ii;
                                *(pIdxP + hi) = iLo_ii;
                            }
                            else
                            {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                                *(pIdxP + lo) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iLo_ii;
                            }
                        }
                        else
                        {
                            // Here vLo >= vMa. Ties fall to the later branches, which still leave
                            // lo >= lo+inc >= hi.
                            if (vLo < vHi)
                            {
                                *(pVecP + lo) = vHi;
                                *(pVecP + hi) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                                *(pIdxP + lo) = iHi_ii;
                                *(pIdxP + hi) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iLo_ii;
                            }
                            else if (vMa < vHi) {
                                *(pVecP + hi) = vMa;
                                *(pVecP + (lo + inc)) = vHi;
                                *(pIdxP + hi) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iHi_ii;
                            }
                            else {
                                *(pVecP + (lo + inc)) = vMa;
                                *(pIdxP + (lo + inc)) = iMa_ii;
                            }
                        }
                        // sort into two partitions
                        j = lo + inc;
                        // j starts at the pivot slot and k at hi. Both loops step before
                        // comparing, so the first elements compared are lo+2*inc and hi-inc.
                        k = hi;
                        vv = *(pVecP + (lo + inc));
                        // i is reused here to hold the pivot's index, which is written back at k
                        // once partitioning ends.
                        i = *(pIdxP + (lo + inc));
                        while (true)
                        {
                            // The scan stops at hi at the latest, because the sentinel there is
                            // not larger than the pivot.
                            do
                            {
                                j = j + inc;
                            } while (vv < *(pVecP + (j)));
                            // The scan stops at lo+inc at the latest, because the pivot itself
                            // sits there and is not smaller than vv.
                            do
                            {
                                k = k - inc;
                            } while (*(pVecP + (k)) < vv);
                            // check bounds
                            if (k < j)
                            {
                                // Once the scans have crossed, every slot from lo+2*inc up to k
                                // holds values >= pivot, and every slot from j on holds values <=
                                // pivot.
                                break;
                            }
                            // need swap
                            vLo = *(pVecP + j);
                            // Values equal to the pivot are swapped too. This keeps both scans
                            // moving on runs of duplicates, so the partitions stay balanced.
                            ii = *(pIdxP + j);
                            *(pVecP + j) = *(pVecP + k);
                            *(pVecP + k) = vLo;
                            *(pIdxP + j) = *(pIdxP + k);
                            *(pIdxP + k) = ii;
                        }
                        *(pVecP + (lo + inc)) = *(pVecP + k);
                        *(pVecP + k) = vv;
                        *(pIdxP + (lo + inc)) = *(pIdxP + k);
                        *(pIdxP + k) = i;

                        // Compares the element counts of the upper part j..hi and the lower part
                        // lo..k-inc. The larger part is pushed and the smaller part is processed
                        // next, so the pending stack grows by at most one pair per halving of the
                        // range.
                        if (hi - j + inc >= k - lo)
                        {
                            // lower part: lo..(k-1)
                            // push upper part: (j)..hi
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // Two ints are pushed per range: hi first, then the lower bound, in
                            // the order the pop expects.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                            // The pivot at k is already in its final position and belongs to
                            // neither part.
                            hi = k - inc;
                        }
                        else
                        {
                            // upper part: (j)..hi
                            // push lower part: lo..(k-1)
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                            lo = j;
                        }
                    } // ... else !isInsertSort
                } // ... while (true)
            } // ... fixed
        }


        /// <summary>
        /// Sorts a given array in ascending order using a non recursive version of quick sort (single thread only ST)
        /// </summary>
        /// <param name="vecP">Array to be sorted</param>
        /// <param name="lo">The lower offset</param>
        /// <param name="hi">The upper offset</param>
        /// <param name="inc">The item step (-1 or 1)</param>
        public unsafe static void QuickSortAscST (uint[] vecP, int lo, int hi, int inc)
        {
            // Sorts vecP[lo..hi] ascending with a non-recursive quicksort. Small ranges are
            // finished by insertion sort.
            Debug.Assert (vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return here untouched, whatever lo and hi say.
            if (vecP.Length < 2) return;

            int iLo, iMa, iHi, i, j;// pointers to array's head
            // This stack takes two slots per pending range. Because the larger part is always
            // pushed, the depth stays near log2 of the range length.
            int[] stack = ILMemoryPool.Pool.New < int>(Settings.s_maxSafeQuicksortRecursionDepth*2);
            // The position is reset on every call, so any entries left from an earlier sort are
            // ignored.
            s_quickSortStackPos = -1; // thread level member!
            uint vv, vLo, vMa, vHi;
            // ptrs: to be used instead of array counters wherever possible. 
            //       we use pointers to move forward
            fixed (uint* pVecP = vecP)
            {
                // Each pass either partitions the current range or insertion-sorts it and pops the
                // next pending range.
                while (true)
                {
                    // insertion sort for small partitions
                    if (hi - lo < Settings.s_minimumQuicksortLength* inc)
                    {

                        // j<-(i - inc) determines first element position inside sub array
                        for (i = lo + inc; i <= hi; i += inc)
                        {
                            // The value is held while larger predecessors shift up one step.
                            vv = (*(pVecP + i));
                            for (j = i - inc; j >= lo; j -= inc)
                            {
                                // Breaking on equal values stops the shift early and keeps equal
                                // elements in their original order.
                                if (vv >= *(pVecP+j))
                                    break;
                                (*(pVecP + j + inc)) = (*(pVecP + j));
                            }
                            (*(pVecP + j + inc)) = vv;


                        }
                        // if pending stack empty
                        if (s_quickSortStackPos < 0)
                        {
                            // An empty stack means all pending ranges are finished.
                            break;
                        }
                        // pop pending intervals
                        lo = stack[s_quickSortStackPos--];
                        // The lower bound was pushed last and is popped first.
                        hi = stack[s_quickSortStackPos--];
                    }
                    else
                    {
                        // median selection: 
                        // in some special cases std quicksort performs bad.
                        // for these cases, we apply a median selection 
                        //   to always find the middle part of the array
                        iMa = lo + ((hi - lo) / inc/2) * inc;
                        // order head elements
                        vLo = (*(pVecP + lo));
                        // iMa lies halfway between lo and hi on the inc grid. For example, lo=2,
                        // hi=12, inc=1 gives iMa=7. Its slot is overwritten by the value at
                        // lo+inc, so lo+inc can receive the median.
                        vMa = *(pVecP + iMa);
                        vHi = (*(pVecP + hi));
                        *(pVecP + iMa) = *(pVecP + (lo + inc));
                        // Afterwards the minimum is at lo, the maximum at hi and the median at
                        // lo+inc. The two outer values bound the scans below.
                        if (vLo > vMa)
                        {
                            if (vLo > vHi)
                            {
                                // Here vLo is the largest value, so it goes to hi, and the smaller
                                // of vMa and vHi goes to lo.
                                if (vHi > vMa)
                                {
                                    *(pVecP + hi) = vLo;
                                    *(pVecP + lo) = vMa;
                                    *(pVecP + (lo + inc)) = vHi;
                                }
                                else
                                {
                                    *(pVecP + hi) = vLo;
                                    *(pVecP + lo) = vHi;
                                    *(pVecP + (lo + inc)) = vMa;
                                }
                            }
                            else
                            {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                            }
                        }
                        else if (vMa > vHi)
                        {
                            *(pVecP + hi) = vMa;
                            // Here vMa is the largest value. lo keeps the smaller of vLo and vHi,
                            // and the other becomes the pivot.
                            if (vHi > vLo)
                            {
                                *(pVecP + (lo + inc)) = vHi;
                            }
                            else
                            {
                                *(pVecP + (lo + inc)) = vLo;
                                *(pVecP + lo) = vHi;
                            }
                        }
                        else
                        {
                            *(pVecP + (lo + inc)) = vMa;
                        }
                        // sort into two partitions
                        j = lo + inc;
                        // Both scans step before comparing, so the pivot at lo+inc and the
                        // sentinel at hi are not examined first.
                        i = hi;
                        vv = *(pVecP + (lo + inc));
                        // Swaps happen on values equal to the pivot as well, so long runs of
                        // duplicates still split near the middle.
                        while (true)
                        {
                            do {
                                // Stops at hi at the latest, because the value there is >= pivot.
                                j = j + inc;
                            } while (*(pVecP + j)<vv);
                            do
                            {
                                // Stops at lo+inc at the latest, where the pivot itself sits.
                                i = i - inc;
                            } while (*(pVecP + i) > vv);
                            // check bounds
                            if (i < j)
                                break;
                            // need swap
                            vLo = *(pVecP + j);
                            *(pVecP + j) = *(pVecP + i);
                            *(pVecP + i) = vLo;
                        }
                        *(pVecP + (lo + inc)) = *(pVecP + i);
                        *(pVecP + i) = vv;

                        // Pushes the larger part and continues with the smaller, which keeps the
                        // stack shallow. The pivot now at i is excluded from both parts.
                        if (hi - j + inc >= i - lo)
                        {
                            // lower part: lo..(i-1)
                            // push upper part: (j)..hi
                            if (stack == null)
                                stack = new int[100];
                            // hi is pushed before the lower bound so that the pop reads lo first.
                            stack[++s_quickSortStackPos] = hi;
                            stack[++s_quickSortStackPos] = j;
                            // Continue with the lower part, which ends just before the pivot.
                            hi = i - inc;
                        }
                        else
                        {
                            // upper part: (j)..hi
                            // push lower part: lo..(i-1)
                            if (stack == null)
                                stack = new int[100];
                            stack[++s_quickSortStackPos] = i-inc;
                            stack[++s_quickSortStackPos] = lo;
                            // Continue with the upper part, which starts at j.
                            lo = j;
                            
                        }

                    } // ... else !isInsertSort
                } // ... while (true)
            } // ... fixed
        }


        /// <summary>
        /// Sorts a given array in descending order using a non recursive version of quick sort (single thread only ST)
        /// </summary>
        /// <param name="vecP">Array to be sorted</param>
        /// <param name="lo">The lower offset</param>
        /// <param name="hi">The upper offset</param>
        /// <param name="inc">The item step (-1 or 1)</param>
        public unsafe static void QuickSortDescST (uint[] vecP, int lo, int hi, int inc)
        {
            // Sorts vecP[lo..hi] in descending order without recursion, finishing small ranges
            // with insertion sort.
            Debug.Assert (vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return here untouched, whatever lo and hi say.
            if (vecP.Length < 2) return;

            // The stack position is reset so that entries left from any earlier call are ignored.
            s_quickSortStackPos = -1;
            // pointers to array's head
            int iLo, iMa, iHi, i, j;
            uint vv, vLo, vMa, vHi;
            // ptrs: to be used instead of array counters wherever possible. 
            //       we use pointers to move forward
            fixed (uint* pVecP = vecP)
            {
                // The loop ends only after a small range is sorted while the stack is empty.
                while (true)
                {
                    // insertion sort for small partitions
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                    {
                        // j<-(i - inc) determines first element position inside sub array
                        for (i = lo + inc; i <= hi; i += inc)
                        {
                            // The value is held while smaller predecessors shift up.
                            vv = (*(pVecP + i));
                            for (j = i - inc; j >= lo; j -= inc)
                            {
                                // Equal values stop the shift, so ties keep their order.
                                if (vv <= *(pVecP + j))  // Descending
                                    break;
                                (*(pVecP + j + inc)) = (*(pVecP + j));
                            }
                            (*(pVecP + j + inc)) = vv;


                        }
                        // if pending stack empty
                        if (s_quickSortStackPos < 0)
                        {
                            // An empty stack means all pending ranges are finished.
                            break;
                        }
                        // pop pending intervals
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        // The lower bound was pushed last and is popped first.
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    }
                    else
                    {
                        // median selection: 
                        // in some special cases std quicksort performs bad.
                        // for these cases, we apply a median selection 
                        //   to always find the middle part of the array
                        iMa = lo + ((hi - lo) / inc / 2) * inc;
                        // order head elements
                        vLo = (*(pVecP + lo));
                        // Median position example: lo=0, hi=20, inc=1 gives iMa=10. The slot at
                        // iMa receives the old lo+inc value so that lo+inc is free for the median.
                        vMa = *(pVecP + iMa);
                        vHi = (*(pVecP + hi));
                        *(pVecP + iMa) = *(pVecP + (lo + inc));
                        // Descending 
                        if (vLo < vMa)
                        {
                            // After these branches the largest value sits at lo, the smallest at
                            // hi and the median at lo+inc, which bounds the scans without index
                            // checks.
                            if (vMa < vHi)
                            {
                                *(pVecP + hi) = vLo;
                                *(pVecP + lo) = vHi;
                                *(pVecP + (lo + inc)) = vMa;
                            }
                            else if (vLo < vHi)
                            {
                                *(pVecP + hi) = vLo;
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vHi;
                            }
                            else
                            {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                            }
                        }
                        else if (vMa < vHi)
                        {
                            *(pVecP + hi) = vMa;
                            // Here vMa is the smallest and goes to hi. The larger of vLo and vHi
                            // goes to lo.
                            if (vLo < vHi)
                            {
                                *(pVecP + (lo + inc)) = vLo;
                                *(pVecP + lo) = vHi;
                            }
                            else
                            {
                                *(pVecP + (lo + inc)) = vHi;
                            }
                        }
                        else
                        {
                            *(pVecP + (lo + inc)) = vMa;
                        }
                        // sort into two partitions
                        j = lo + inc;
                        // The scans step before comparing, so the first elements compared are
                        // lo+2*inc and hi-inc.
                        i = hi;
                        vv = *(pVecP + (lo + inc));
                        // Elements equal to the pivot are swapped as well, keeping the partitions
                        // balanced on duplicates.
                        while (true)
                        {
                            do
                            {
                                // Stops at hi at the latest, since the value there is <= pivot.
                                j = j + inc;
                            } while (*(pVecP + j) > vv);
                            do
                            {
                                // Stops at lo+inc at the latest, where the pivot sits.
                                i = i - inc;
                            } while (*(pVecP + i) < vv);
                            // check bounds
                            if (i < j)
                            {
                                // The scans have crossed, and i is the final slot for the pivot.
                                break;
                            }
                            // need swap
                            vLo = *(pVecP + j);
                            *(pVecP + j) = *(pVecP + i);
                            *(pVecP + i) = vLo;
                        }
                        *(pVecP + (lo + inc)) = *(pVecP + i);
                        *(pVecP + i) = vv;

                        // Push the larger part, then loop on the smaller one, so the pending stack
                        // stays about log2(n) pairs deep.
                        if (hi - j + inc >= i - lo)
                        {
                            // lower part: lo..(i-1)
                            // push upper part: (j)..hi
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // hi is pushed first and the lower bound second, matching the pop
                            // order.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                            // The pivot at i is final and is left out of both parts.
                            hi = i - inc;
                        }
                        else
                        {
                            // upper part: (j)..hi
                            // push lower part: lo..(i-1)
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // Lower part lo..i-inc, with the pivot left out.
                            s_quickSortStackMT[++s_quickSortStackPos] = i - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                            lo = j;
                        }

                    } // ... else !isInsertSort
                } // ... while (true)
            } // ... fixed
        }


        /// <summary>
        /// Sorts given array and index array (second array) 
        ///   in ascending order using a non-recursive version of quick sort (single thread - ST)
        /// </summary>
        /// <param name="vecP">The primary array to be sorted</param>
        /// <param name="idxP">The secondary array (same size as the primary)</param>
        /// <param name="lo">The lower offset</param>
        /// <param name="hi">The upper offset</param>
        /// <param name="inc">The item step (-1 or 1)</param>
        public unsafe static void QuickSortAscIDXST (uint[] vecP, int[] idxP, int lo, int hi, int inc)
        {
            // Sorts vecP[lo..hi] ascending and applies every move to idxP as well, so idxP ends up
            // giving the original position or tag of each sorted value.
            Debug.Assert (vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return here untouched, whatever lo and hi say.
            if (vecP.Length < 2) return;

            // use of a recursion stack reduces the maximum stack size significantly
            s_quickSortStackPos = -1;
            // pointers to array's head
            int iLo, iMa, iHi, i, j, k;
            uint vv, vLo, vMa, vHi;
            int ii, iLo_ii, iMa_ii, iHi_ii; 
            // pointers to the first element
            fixed (int* pIdxP = idxP)
            fixed (uint* pVecP = vecP) {
                // Each pass partitions the current range or insertion-sorts it and then pops the
                // next range.
                while (true)
                {
                    // insertion sort for small partitions
                    if (hi - lo < Settings.s_minimumQuicksortLength*inc)
                    {
                        // innser: j<-(i - inc) determines first element position inside sub array
                        for (i = lo + inc; i <= hi; i += inc)
                        {
                            // The value and its index leave their slot together and are reinserted
                            // together.
                            vv = (*(pVecP + i));
                            ii = *(pIdxP + i);
                            for (j = i - inc; j >= lo; j -= inc)
                            {
                                // Equal values stop the shift, so ties keep both their order and
                                // their indices.
                                if (vv >= *(pVecP+j))
                                    break;
                                (*(pVecP + j + inc)) = (*(pVecP + j));
                                (*(pIdxP + j + inc)) = *(pIdxP + j);
                            }
                            (*(pVecP + j + inc)) = vv;
                            (*(pIdxP + j + inc)) = ii;
                        }
                        // if pending stack empty
                        if (s_quickSortStackPos < 0) {
                            // An empty stack means every range is sorted.
                            break;
                        }
                        // pop pending intervals
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        // The lower bound comes off first because it was pushed last.
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    }
                    else
                    {
                        // median selection: 
                        // in some special cases std quicksort performs bad.
                        // for these cases, we apply a median selection 
                        //   to always find the middle part of the array
                        iMa = lo + ((hi - lo) / inc/2) * inc;
                        
                        // order head elements
                        vLo = (*(pVecP + lo));
                        // iMa example: lo=0, hi=7, inc=1 gives iMa=3.
                        vMa = *(pVecP + iMa);
                        vHi = (*(pVecP + hi));
                        // The three indices are saved before their slots are overwritten, so each
                        // can be written back beside its value.
                        iLo_ii = *(pIdxP + lo);
                        iMa_ii = *(pIdxP + iMa);
                        iHi_ii = *(pIdxP + hi);
                        *(pVecP + iMa) = *(pVecP + (lo + inc));
                        *(pIdxP + iMa) = *(pIdxP + lo + inc);
                        // Ascending sort
                        if (vLo > vMa)
                        {
                            // The outcome is the minimum at lo, the maximum at hi and the median
                            // pivot at lo+inc, with indices following the same placement.
                            if (vLo > vHi)
                            {
                                if (vHi > vMa)
                                {
                                    *(pVecP + hi) = vLo;
                                    *(pVecP + lo) = vMa;
                                    *(pVecP + (lo + inc)) = vHi;
                                    *(pIdxP + hi) = iLo_ii;
                                    *(pIdxP + lo) = iMa_ii;
                                    *(pIdxP + (lo + inc)) = iHi_ii;
                                }
                                else {
                                    *(pVecP + hi) = vLo;
                                    *(pVecP + lo) = vHi;
                                    *(pVecP + (lo + inc)) = vMa;
                                    *(pIdxP + hi) = iLo_ii;
                                    *(pIdxP + lo) = iHi_ii;
                                    *(pIdxP + (lo + inc)) = iMa_ii;
                                }
                            }
                            else {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                                *(pIdxP + lo) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iLo_ii;
                            }
                        }
                        else
                        {
                            // Here vLo <= vMa, and ties take the else branch, so lo <= lo+inc <=
                            // hi still holds.
                            if (vMa > vHi)
                            {
                                *(pVecP + hi) = vMa;
                                *(pIdxP + hi) = iMa_ii;
                                if (vHi > vLo)
                                {
                                    *(pVecP + (lo + inc)) = vHi;
                                    *(pIdxP + (lo + inc)) = iHi_ii;
                                }
                                else {
                                    *(pVecP + (lo + inc)) = vLo;
                                    *(pVecP + lo) = vHi;
                                    *(pIdxP + (lo + inc)) = iLo_ii;
                                    *(pIdxP + lo) = iHi_ii;
                                }
                            }
                            else {
                                *(pVecP + (lo + inc)) = vMa;
                                *(pIdxP + (lo + inc)) = iMa_ii;
                            }
                        }
                        // sort into two partitions
                        j = lo + inc;
                        // k starts at hi, and the pre-decrement skips the sentinel there.
                        k = hi;
                        vv = *(pVecP + (lo + inc));
                        // i holds the pivot's index for the final placement at k.
                        i = *(pIdxP + (lo + inc));
                        while (true) 
                        {
                            do
                            {
                                // Stops at hi at the latest, since the value there is >= pivot.
                                j = j + inc;
                            } while (*(pVecP + (j)) < vv);
                            do
                            {
                                // Stops at lo+inc at the latest, where the pivot sits.
                                k = k - inc;
                            } while (*(pVecP + (k)) > vv);
                            // check bounds
                            if (k < j)
                            {
                                // Once k < j, everything after the pivot up to k is <= pivot and
                                // everything from j on is >= pivot.
                                break;
                            }
                            // need swap
                            vHi = *(pVecP + j);
                            // vHi is reused as swap scratch. Its median-of-three value is no
                            // longer needed.
                            ii = *(pIdxP + j);
                            *(pVecP + j) = *(pVecP + k);
                            *(pVecP + k) = vHi;
                            *(pIdxP + j) = *(pIdxP + k);
                            *(pIdxP + k) = ii;
                        }
                        *(pVecP + (lo + inc)) = *(pVecP + k);
                        *(pVecP + k) = vv;
                        *(pIdxP + (lo + inc)) = *(pIdxP + k);
                        *(pIdxP + k) = i;

                        // Push the larger part and keep the smaller, so the depth stays
                        // logarithmic. The pivot at k is final.
                        if (hi - j + inc >= k - lo)
                        {
                            // lower part: lo..(k-1)
                            // push upper part: (j)..hi
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // Push order is hi, then the lower bound, to match the pop.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                            // Continue with the lower part, which ends just before the pivot.
                            hi = k - inc;
                        }
                        else
                        {
                            // upper part: (j)..hi
                            // push lower part: lo..(k-1)
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // Lower part lo..k-inc, with the pivot left out.
                            s_quickSortStackMT[++s_quickSortStackPos] = k - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                            lo = j;
                        }
                    } // ... else !isInsertSort
                } // ... while (true)
            } // ... fixed
        }

        /// <summary>
        /// Sorts given array and index array (second array) 
        ///   in descending order using a non-recursive version of quick sort (single thread - ST)
        /// </summary>
        /// <param name="vecP">The primary array to be sorted</param>
        /// <param name="idxP">The secondary array (same size as the primary)</param>
        /// <param name="lo">The lower offset</param>
        /// <param name="hi">The upper offset</param>
        /// <param name="inc">The item step (-1 or 1)</param>
        public unsafe static void QuickSortDescIDXST (uint[] vecP, int[] idxP, int lo, int hi, int inc)
        {
            // Sorts vecP[lo..hi] in descending order and carries idxP along, so each index stays
            // with its value.
            Debug.Assert (vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return here untouched, whatever lo and hi say.
            if (vecP.Length < 2) return;

            // use of a recursion stack reduces the maximum stack size significantly
            s_quickSortStackPos = -1;
            // pointers to array's head
            int iLo, iMa, iHi, i, j, k;
            uint vv, vLo, vMa, vHi;
            int ii, iLo_ii, iMa_ii, iHi_ii; 
            // pointers to the first element
            fixed (int* pIdxP = idxP)
            fixed (uint* pVecP = vecP) {
                // The loop ends only after a small range is sorted with the stack empty.
                while (true)
                {
                    // insertion sort for small partitions
                    if (hi - lo < Settings.s_minimumQuicksortLength*inc)
                    {
                        // innser: j<-(i - inc) determines first element position inside sub array
                        for (i = lo + inc; i <= hi; i += inc)
                        {
                            // The value and its index are moved as a pair.
                            vv = (*(pVecP + i));
                            ii = *(pIdxP + i);
                            for (j = i - inc; j >= lo; j -= inc)
                            {
                                // Equal values stop the shift, so ties keep their order and their
                                // indices.
                                if (vv <= *(pVecP + j))  // Descending
                                    break;
                                (*(pVecP + j + inc)) = (*(pVecP + j));
                                (*(pIdxP + j + inc)) = *(pIdxP + j);
                            }
                            (*(pVecP + j + inc)) = vv;
                            (*(pIdxP + j + inc)) = ii;
                        }
                        // if pending stack empty
                        if (s_quickSortStackPos < 0) {
                            // An empty stack means all ranges are finished.
                            break;
                        }
                        // pop pending intervals
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        // The lower bound comes off first.
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    }
                    else
                    {
                        // median selection: 
                        // in some special cases std quicksort performs bad.
                        // for these cases, we apply a median selection 
                        //   to always find the middle part of the array
                        iMa = lo + ((hi - lo) / inc/2) * inc;
                        
                        // order head elements
                        vLo = (*(pVecP + lo));
                        // iMa example: lo=4, hi=14, inc=1 gives iMa=9. Its slot then takes the
                        // lo+inc pair so the median can go to lo+inc.
                        vMa = *(pVecP + iMa);
                        vHi = (*(pVecP + hi));
                        // The indices are saved before any slot is overwritten.
                        iLo_ii = *(pIdxP + lo);
                        iMa_ii = *(pIdxP + iMa);
                        iHi_ii = *(pIdxP + hi);
                        *(pVecP + iMa) = *(pVecP + (lo + inc));
                        *(pIdxP + iMa) = *(pIdxP + lo + inc);
                        // Descending 
                        if (vLo < vMa)
                        {
                            // Every branch leaves the maximum at lo, the minimum at hi and the
                            // median at lo+inc, with the indices placed identically.
                            if (vMa < vHi)
                            {
                                *(pVecP + hi) = vLo;
                                *(pVecP + lo) = vHi;
                                *(pVecP + (lo + inc)) = vMa;
                                *(pIdxP + hi) = iLo_ii;
                                *(pIdxP + lo) = iHi_ii;
                                *(pIdxP + (lo + inc)) = iMa_ii;
                            }
                            else if (vLo < vHi)
                            {
                                *(pVecP + hi) = vLo;
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vHi;
                                *(pIdxP + hi) = iLo_ii;
                                *(pIdxP + lo) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iHi_ii;
                            }
                            else {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                                *(pIdxP + lo) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iLo_ii;
                            }
                        }
                        else
                        {
                            // Here vLo >= vMa. Ties go to later branches and still leave lo >=
                            // lo+inc >= hi.
                            if (vLo < vHi)
                            {
                                *(pVecP + lo) = vHi;
                                *(pVecP + hi) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                                *(pIdxP + lo) = iHi_ii;
                                *(pIdxP + hi) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iLo_ii;
                            }
                            else if (vMa < vHi) {
                                *(pVecP + hi) = vMa;
                                *(pVecP + (lo + inc)) = vHi;
                                *(pIdxP + hi) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iHi_ii;
                            }
                            else {
                                *(pVecP + (lo + inc)) = vMa;
                                *(pIdxP + (lo + inc)) = iMa_ii;
                            }
                        }
                        // sort into two partitions
                        j = lo + inc;
                        // Both scans step before comparing, so the pivot and the hi sentinel are
                        // skipped at the start.
                        k = hi;
                        vv = *(pVecP + (lo + inc));
                        // i keeps the pivot's index until it is written at k.
                        i = *(pIdxP + (lo + inc));
                        while (true) 
                        {
                            do
                            {
                                // Stops at hi at the latest, where the value is <= pivot.
                                j = j + inc;
                            } while (*(pVecP + (j)) > vv);
                            do
                            {
                                // Stops at lo+inc at the latest, where the pivot sits.
                                k = k - inc;
                            } while (*(pVecP + (k)) < vv);
                            // check bounds
                            if (k < j)
                            {
                                // The scans have crossed, and k is the pivot's final slot.
                                break;
                            }
                            // need swap
                            vLo = *(pVecP + j);
                            // The index moves with its value in every swap.
                            ii = *(pIdxP + j);
                            *(pVecP + j) = *(pVecP + k);
                            *(pVecP + k) = vLo;
                            *(pIdxP + j) = *(pIdxP + k);
                            *(pIdxP + k) = ii;
                        }
                        *(pVecP + (lo + inc)) = *(pVecP + k);
                        *(pVecP + k) = vv;
                        *(pIdxP + (lo + inc)) = *(pIdxP + k);
                        *(pIdxP + k) = i;

                        // The larger side is pushed and the smaller side is handled next, bounding
                        // the stack depth.
                        if (hi - j + inc >= k - lo)
                        {
                            // lower part: lo..(k-1)
                            // push upper part: (j)..hi
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // hi first, then the lower bound, as the pop expects.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                            // The pivot at k is final and is excluded.
                            hi = k - inc;
                        }
                        else
                        {
                            // upper part: (j)..hi
                            // push lower part: lo..(k-1)
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // Lower part lo..k-inc, with the pivot left out.
                            s_quickSortStackMT[++s_quickSortStackPos] = k - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                            lo = j;
                        }
                    } // ... else !isInsertSort
                } // ... while (true)
            } // ... fixed
        }

        /// <summary>
        /// Sorts a given array in ascending order using a non recursive version of quick sort (single thread only ST)
        /// </summary>
        /// <param name="vecP">Array to be sorted</param>
        /// <param name="lo">The lower offset</param>
        /// <param name="hi">The upper offset</param>
        /// <param name="inc">The item step (-1 or 1)</param>
        public unsafe static void QuickSortAscST (ushort[] vecP, int lo, int hi, int inc)
        {
            // Sorts vecP[lo..hi] ascending with a non-recursive quicksort, finishing small ranges
            // with insertion sort.
            Debug.Assert (vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return here untouched, whatever lo and hi say.
            if (vecP.Length < 2) return;

            int iLo, iMa, iHi, i, j;// pointers to array's head
            // Two slots are used per pending range. Pushing the larger part keeps the depth near
            // log2 of the range length.
            int[] stack = ILMemoryPool.Pool.New<int> (Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // Reset so that entries from any earlier call are ignored.
            s_quickSortStackPos = -1; // thread level member!
            ushort vv, vLo, vMa, vHi;
            // ptrs: to be used instead of array counters wherever possible. 
            //       we use pointers to move forward
            fixed (ushort* pVecP = vecP)
            {
                // Each pass partitions the current range or insertion-sorts it and pops the next
                // one.
                while (true)
                {
                    // insertion sort for small partitions
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                    {

                        // j<-(i - inc) determines first element position inside sub array
                        for (i = lo + inc; i <= hi; i += inc)
                        {
                            vv = (*(pVecP + i));
                            for (j = i - inc; j >= lo; j -= inc)
                            {
                                // Equal values stop the shift, so ties keep their order.
                                if (vv >= *(pVecP+j))
                                    break;
                                (*(pVecP + j + inc)) = (*(pVecP + j));
                            }
                            (*(pVecP + j + inc)) = vv;


                        }
                        // if pending stack empty
                        if (s_quickSortStackPos < 0)
                        {
                            // An empty stack means every range is sorted.
                            break;
                        }
                        // pop pending intervals
                        lo = stack[s_quickSortStackPos--];
                        // The lower bound was pushed last and is popped first.
                        hi = stack[s_quickSortStackPos--];
                    }
                    else
                    {
                        // median selection: 
                        // in some special cases std quicksort performs bad.
                        // for these cases, we apply a median selection 
                        //   to always find the middle part of the array
                        iMa = lo + ((hi - lo) / inc/2) * inc;
                        vLo = (*(pVecP + lo));
                        // iMa example: lo=0, hi=5, inc=1 gives iMa=2. The lo+inc value moves into
                        // that slot, freeing lo+inc for the median.
                        vMa = *(pVecP + iMa);
                        vHi = (*(pVecP + hi));
                        *(pVecP + iMa) = *(pVecP + (lo + inc));
                        // Afterwards the minimum is at lo, the maximum at hi and the median at
                        // lo+inc. The outer two bound the scans.
                        if (vLo > vMa)
                        {
                            if (vLo > vHi)
                            {
                                if (vHi > vMa)
                                {
                                    *(pVecP + hi) = vLo;
                                    *(pVecP + lo) = vMa;
                                    *(pVecP + (lo + inc)) = vHi;
                                }
                                else
                                {
                                    *(pVecP + hi) = vLo;
                                    *(pVecP + lo) = vHi;
                                    *(pVecP + (lo + inc)) = vMa;
                                }
                            }
                            else
                            {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                            }
                        }
                        else if (vMa > vHi)
                        {
                            *(pVecP + hi) = vMa;
                            // Here vMa is the largest value. The smaller of vLo and vHi stays at
                            // lo.
                            if (vHi > vLo)
                            {
                                *(pVecP + (lo + inc)) = vHi;
                            }
                            else
                            {
                                *(pVecP + (lo + inc)) = vLo;
                                *(pVecP + lo) = vHi;
                            }
                        }
                        else
                        {
                            *(pVecP + (lo + inc)) = vMa;
                        }
                        // sort into two partitions
                        j = lo + inc;
                        // The scans step before comparing, skipping the pivot and the hi sentinel.
                        i = hi;
                        vv = *(pVecP + (lo + inc));
                        while (true)
                        {
                            do {
                                // Stops at hi at the latest, since that value is >= pivot.
                                j = j + inc;
                            } while (*(pVecP + j)<vv);
                            do
                            {
                                // Stops at lo+inc at the latest, where the pivot sits.
                                i = i - inc;
                            } while (*(pVecP + i) > vv);
                            // check bounds
                            if (i < j)
                                break;
                            // need swap
                            vLo = *(pVecP + j);
                            *(pVecP + j) = *(pVecP + i);
                            *(pVecP + i) = vLo;
                        }
                        *(pVecP + (lo + inc)) = *(pVecP + i);
                        *(pVecP + i) = vv;

                        // Push the larger part and continue with the smaller. The pivot now at i
                        // is final.
                        if (hi - j + inc >= i - lo)
                        {
                            // lower part: lo..(i-1)
                            // push upper part: (j)..hi
                            if (stack == null)
                                stack = new int[100];
                            // hi is pushed first so that the lower bound pops first.
                            stack[++s_quickSortStackPos] = hi;
                            stack[++s_quickSortStackPos] = j;
                            hi = i - inc;
                        }
                        else
                        {
                            // upper part: (j)..hi
                            // push lower part: lo..(i-1)
                            if (stack == null)
                                stack = new int[100];
                            stack[++s_quickSortStackPos] = i-inc;
                            stack[++s_quickSortStackPos] = lo;
                            lo = j;
                            
                        }

                    } // ... else !isInsertSort
                } // ... while (true)
            } // ... fixed
        }


        /// <summary>
        /// Sorts a given array in descending order using a non recursive version of quick sort (single thread only ST)
        /// </summary>
        /// <param name="vecP">Array to be sorted</param>
        /// <param name="lo">The lower offset</param>
        /// <param name="hi">The upper offset</param>
        /// <param name="inc">The item step (-1 or 1)</param>
        public unsafe static void QuickSortDescST (ushort[] vecP, int lo, int hi, int inc)
        {
            // Sorts vecP[lo..hi] in descending order without recursion.
            Debug.Assert (vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return here untouched, whatever lo and hi say.
            if (vecP.Length < 2) return;

            // Reset so that stale stack entries are ignored.
            s_quickSortStackPos = -1;
            // pointers to array's head
            int iLo, iMa, iHi, i, j;
            ushort vv, vLo, vMa, vHi;
            // ptrs: to be used instead of array counters wherever possible. 
            //       we use pointers to move forward
            fixed (ushort* pVecP = vecP)
            {
                while (true)
                {
                    // insertion sort for small partitions
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc)
                    {
                        // j<-(i - inc) determines first element position inside sub array
                        for (i = lo + inc; i <= hi; i += inc)
                        {
                            vv = (*(pVecP + i));
                            for (j = i - inc; j >= lo; j -= inc)
                            {
                                // Equal values stop the shift, so ties keep their order.
                                if (vv <= *(pVecP + j))  // Descending
                                    break;
                                (*(pVecP + j + inc)) = (*(pVecP + j));
                            }
                            (*(pVecP + j + inc)) = vv;


                        }
                        // if pending stack empty
                        if (s_quickSortStackPos < 0)
                        {
                            // An empty stack means all ranges are finished.
                            break;
                        }
                        // pop pending intervals
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        // The lower bound comes off first.
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    }
                    else
                    {
                        // median selection: 
                        // in some special cases std quicksort performs bad.
                        // for these cases, we apply a median selection 
                        //   to always find the middle part of the array
                        iMa = lo + ((hi - lo) / inc/2) * inc;
                        // order head elements
                        vLo = (*(pVecP + lo));
                        // iMa example: lo=0, hi=11, inc=1 gives iMa=5.
                        vMa = *(pVecP + iMa);
                        vHi = (*(pVecP + hi));
                        *(pVecP + iMa) = *(pVecP + (lo + inc));
                        // Descending 
                        if (vLo < vMa)
                        {
                            // The branches leave the maximum at lo, the minimum at hi and the
                            // median at lo+inc, which bounds both scans.
                            if (vMa < vHi)
                            {
                                *(pVecP + hi) = vLo;
                                *(pVecP + lo) = vHi;
                                *(pVecP + (lo + inc)) = vMa;
                            }
                            else if (vLo < vHi)
                            {
                                *(pVecP + hi) = vLo;
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vHi;
                            }
                            else
                            {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                            }
                        }
                        else if (vMa < vHi)
                        {
                            *(pVecP + hi) = vMa;
                            // Here vMa is the smallest and goes to hi. The larger of vLo and vHi
                            // goes to lo.
                            if (vLo < vHi)
                            {
                                *(pVecP + (lo + inc)) = vLo;
                                *(pVecP + lo) = vHi;
                            }
                            else
                            {
                                *(pVecP + (lo + inc)) = vHi;
                            }
                        }
                        else
                        {
                            *(pVecP + (lo + inc)) = vMa;
                        }
                        // sort into two partitions
                        j = lo + inc;
                        // Both scans step before comparing.
                        i = hi;
                        vv = *(pVecP + (lo + inc));
                        while (true)
                        {
                            do
                            {
                                // Stops at hi at the latest, since that value is <= pivot.
                                j = j + inc;
                            } while (*(pVecP + j) > vv);
                            do
                            {
                                // Stops at lo+inc at the latest, where the pivot sits.
                                i = i - inc;
                            } while (*(pVecP + i) < vv);
                            // check bounds
                            if (i < j)
                            {
                                break;
                            }
                            // need swap
                            vLo = *(pVecP + j);
                            *(pVecP + j) = *(pVecP + i);
                            *(pVecP + i) = vLo;
                        }
                        *(pVecP + (lo + inc)) = *(pVecP + i);
                        *(pVecP + i) = vv;

                        // The larger side is pushed and the smaller side is kept, keeping the
                        // stack depth logarithmic.
                        if (hi - j + inc >= i - lo)
                        {
                            // lower part: lo..(i-1)
                            // push upper part: (j)..hi
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // hi first, then the lower bound, matching the pop.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                            hi = i - inc;
                        }
                        else
                        {
                            // upper part: (j)..hi
                            // push lower part: lo..(i-1)
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = i - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                            lo = j;
                        }

                    } // ... else !isInsertSort
                } // ... while (true)
            } // ... fixed
        }


        /// <summary>
        /// Sorts given array and index array (second array) 
        ///   in ascending order using a non-recursive version of quick sort (single thread - ST)
        /// </summary>
        /// <param name="vecP">The primary array to be sorted</param>
        /// <param name="idxP">The secondary array (same size as the primary)</param>
        /// <param name="lo">The lower offset</param>
        /// <param name="hi">The upper offset</param>
        /// <param name="inc">The item step (-1 or 1)</param>
        public unsafe static void QuickSortAscIDXST (ushort[] vecP, int[] idxP, int lo, int hi, int inc)
        {
            // Sorts vecP[lo..hi] ascending and mirrors every move in idxP.
            Debug.Assert (vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return here untouched, whatever lo and hi say.
            if (vecP.Length < 2) return;

            // use of a recursion stack reduces the maximum stack size significantly
            s_quickSortStackPos = -1;
            // pointers to array's head
            int iLo, iMa, iHi, i, j, k;
            ushort vv, vLo, vMa, vHi;
            int ii, iLo_ii, iMa_ii, iHi_ii; 
            // pointers to the first element
            fixed (int* pIdxP = idxP)
            fixed (ushort* pVecP = vecP) {
                while (true)
                {
                    // insertion sort for small partitions
                    if (hi - lo < Settings.s_minimumQuicksortLength*inc)
                    {
                        // innser: j<-(i - inc) determines first element position inside sub array
                        for (i = lo + inc; i <= hi; i += inc)
                        {
                            // The value and its index move as a pair.
                            vv = (*(pVecP + i));
                            ii = *(pIdxP + i);
                            for (j = i - inc; j >= lo; j -= inc)
                            {
                                // Equal values stop the shift, so ties keep their order and their
                                // indices.
                                if (vv >= *(pVecP+j))
                                    break;
                                (*(pVecP + j + inc)) = (*(pVecP + j));
                                (*(pIdxP + j + inc)) = *(pIdxP + j);
                            }
                            (*(pVecP + j + inc)) = vv;
                            (*(pIdxP + j + inc)) = ii;
                        }
                        // if pending stack empty
                        if (s_quickSortStackPos < 0) {
                            // An empty stack means every range is sorted.
                            break;
                        }
                        // pop pending intervals
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        // The lower bound was pushed last and comes off first.
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    }
                    else
                    {
                        // median selection: 
                        // in some special cases std quicksort performs bad.
                        // for these cases, we apply a median selection 
                        //   to always find the middle part of the array
                        iMa = lo + ((hi - lo) / inc/2) * inc;
                        
                        // order head elements
                        vLo = (*(pVecP + lo));
                        // iMa example: lo=0, hi=9, inc=1 gives iMa=4.
                        vMa = *(pVecP + iMa);
                        vHi = (*(pVecP + hi));
                        // The indices are saved before their slots are overwritten.
                        iLo_ii = *(pIdxP + lo);
                        iMa_ii = *(pIdxP + iMa);
                        iHi_ii = *(pIdxP + hi);
                        *(pVecP + iMa) = *(pVecP + (lo + inc));
                        *(pIdxP + iMa) = *(pIdxP + lo + inc);
                        // Ascending sort
                        if (vLo > vMa)
                        {
                            // The outcome is the minimum at lo, the maximum at hi and the median
                            // at lo+inc, with indices alongside.
                            if (vLo > vHi)
                            {
                                if (vHi > vMa)
                                {
                                    *(pVecP + hi) = vLo;
                                    *(pVecP + lo) = vMa;
                                    *(pVecP + (lo + inc)) = vHi;
                                    *(pIdxP + hi) = iLo_ii;
                                    *(pIdxP + lo) = iMa_ii;
                                    *(pIdxP + (lo + inc)) = iHi_ii;
                                }
                                else {
                                    *(pVecP + hi) = vLo;
                                    *(pVecP + lo) = vHi;
                                    *(pVecP + (lo + inc)) = vMa;
                                    *(pIdxP + hi) = iLo_ii;
                                    *(pIdxP + lo) = iHi_ii;
                                    *(pIdxP + (lo + inc)) = iMa_ii;
                                }
                            }
                            else {
                                *(pVecP + lo) = vMa;
                                *(pVecP + (lo + inc)) = vLo;
                                *(pIdxP + lo) = iMa_ii;
                                *(pIdxP + (lo + inc)) = iLo_ii;
                            }
                        }
                        else
                        {
                            // Here vLo <= vMa. Ties take the else branch and keep lo <= lo+inc <=
                            // hi.
                            if (vMa > vHi)
                            {
                                *(pVecP + hi) = vMa;
                                *(pIdxP + hi) = iMa_ii;
                                if (vHi > vLo)
                                {
                                    *(pVecP + (lo + inc)) = vHi;
                                    *(pIdxP + (lo + inc)) = iHi_ii;
                                }
                                else {
                                    *(pVecP + (lo + inc)) = vLo;
                                    *(pVecP + lo) = vHi;
                                    *(pIdxP + (lo + inc)) = iLo_ii;
                                    *(pIdxP + lo) = iHi_ii;
                                }
                            }
                            else {
                                *(pVecP + (lo + inc)) = vMa;
                                *(pIdxP + (lo + inc)) = iMa_ii;
                            }
                        }
                        // sort into two partitions
                        j = lo + inc;
                        k = hi;
                        vv = *(pVecP + (lo + inc));
                        // i holds the pivot's index until it is placed at k.
                        i = *(pIdxP + (lo + inc));
                        while (true) 
                        {
                            do
                            {
                                // Stops at hi at the latest, since that value is >= pivot.
                                j = j + inc;
                            } while (*(pVecP + (j)) < vv);
                            do
                            {
                                // Stops at lo+inc at the latest, where the pivot sits.
                                k = k - inc;
                            } while (*(pVecP + (k)) > vv);
                            // check bounds
                            if (k < j)
                            {
                                break;
                            }
                            // need swap
                            vHi = *(pVecP + j);
                            // vHi serves as swap scratch here, and the index moves with its value.
                            ii = *(pIdxP + j);
                            *(pVecP + j) = *(pVecP + k);
                            *(pVecP + k) = vHi;
                            *(pIdxP + j) = *(pIdxP + k);
                            *(pIdxP + k) = ii;
                        }
                        *(pVecP + (lo + inc)) = *(pVecP + k);
                        *(pVecP + k) = vv;
                        *(pIdxP + (lo + inc)) = *(pIdxP + k);
                        *(pIdxP + k) = i;

                        // Push the larger part and continue with the smaller one. The pivot at k
                        // is final.
                        if (hi - j + inc >= k - lo)
                        {
                            // lower part: lo..(k-1)
                            // push upper part: (j)..hi
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // hi is pushed first so that the lower bound pops first.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = j;
                            hi = k - inc;
                        }
                        else
                        {
                            // upper part: (j)..hi
                            // push lower part: lo..(k-1)
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = k - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                            lo = j;
                        }
                    } // ... else !isInsertSort
                } // ... while (true)
            } // ... fixed
        }
    }

}

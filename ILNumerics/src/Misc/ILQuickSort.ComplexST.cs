/*
 * Sorts a strided slice of a float, fcomplex or complex array in place, ascending or descending,
 * using an iterative quicksort that switches to insertion sort on short ranges. The IDX overloads
 * move an int array in lockstep, so each index entry stays beside its value. Each method pins its
 * arrays and lets a checkNaN helper adjust or end the range, then loops. A range of at most
 * Settings.s_minimumQuicksortLength positions is insertion-sorted and the next pending range is
 * popped; a longer one gets a median-of-three pivot, is partitioned, and its larger part is
 * pushed. Pending ranges sit in an int stack indexed by the static s_quickSortStackPos, which
 * every call resets to -1, and most overloads push into the static s_quickSortStackMT, so calls
 * sharing these fields must not overlap.
 */
using System;
using System.Diagnostics;
using System.Security;

namespace ILNumerics.Misc {
    /// <summary>
    /// <para>Quicksort routines for strided vectors, optionally reordering an index vector along with the values</para>
    /// </summary>
    /// <remarks><para>ILQuicksort is optimized for synchronous sorting of indexes lists and values (IDX).</para></remarks> 
    public partial class ILQuickSort {

        /// <summary>
        /// Sort in *descending* order as *fast as possible* along the vector
        /// </summary>
        /// <param name="vecP">Vector to be sorted</param>
        /// <param name="idxP">Index vector, reordered along with the values</param>
        /// <param name="lo">First element_index to consider</param>
        /// <param name="hi">Last element_index to consider</param>
        /// <param name="inc">Step width</param>
        unsafe public static void QuickSortDescIDXST(float[] vecP, int[] idxP, int lo, int hi, int inc) {
            // These checks exist only in debug builds. The caller must keep lo >= 0, lo <= hi and
            // hi inside the array, because every access below uses raw pointers with no bounds
            // checks. lo and hi should lie on the same inc grid, since the loops step from lo by
            // inc and compare against hi.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // nothing to do
            if (vecP.Length < 2)
                return;
            // -1 marks an empty stack. Resetting it here drops whatever position an earlier call
            // left, so this call starts with no pending ranges.
            s_quickSortStackPos = -1;

            int i, j, medium;
            float a, b, c;
            // idxLo, idxA and idxB carry the index entries of the lo, middle and hi samples while
            // the pivot is chosen. idxA and idxB are reused later as scratch for insertion and
            // swaps.
            int idxA, idxLo, idxB;
            // Both arrays are pinned so raw pointers can address them. Positions are element
            // offsets from the array start, and idxP is read at the same offsets as vecP, so it
            // must cover every position from lo to hi.
            fixed (int* idxP0 = idxP) {
                fixed (float* vecP0 = vecP) {
                    // hi is passed by reference, so the helper can change the upper end of the
                    // range sorted below. A true result ends the call with no sorting done here.
                    if (checkNaNIDXDesc(lo, ref hi, inc, idxP0, vecP0))
                        return;

                    // Each pass handles the current range lo..hi, with hi inclusive. The loop ends
                    // only when a short range has been insertion-sorted and no pending ranges
                    // remain.
                    while (true) {

                        // hi - lo is a multiple of inc, so this holds for ranges of at most
                        // s_minimumQuicksortLength positions. For example, with that setting at 10
                        // and inc 2, hi - lo is at most 18, which is 10 positions.
                        if (hi - lo < Settings.s_minimumQuicksortLength * inc) {

                            // insertion sort
                            for (j = lo + inc; j <= hi; j += inc) {
                                // The value and index being inserted are saved first, because
                                // shifting predecessors up overwrites slot j.
                                b = *(vecP0 + j);
                                idxB = *(idxP0 + j);
                                // Walks down one stride at a time, moving each smaller predecessor
                                // and its index up by one stride. When the loop ends, i is one
                                // stride below the free slot, or lo - inc if b belongs at the
                                // front.
                                for (i = j - inc; i >= lo; i -= inc) {
                                    // Stopping on >= keeps equal values in their existing order.
                                    // Example: with values 3, 5 and b = 5, a = 3 is smaller, so 3
                                    // moves up and 5 lands at lo.
                                    if ((a = *(vecP0 + i)) >= b)
                                        break;

                                    *(vecP0 + i+inc) = a;
                                    *(idxP0 + i+inc) = *(idxP0 + i);
                                }

                                *(vecP0 + i+inc) = b;
                                *(idxP0 + i+inc) = idxB;
                            }

                            // quicksort pop
                            if (s_quickSortStackPos < 0)
                                break;

                            // Pops the range pushed last. The lower bound comes off first because
                            // each push writes the upper bound before the lower one.
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];

                        } else {

                            // determine median
                            medium = lo + ((hi - lo) / inc / 2) * inc;
                                // medium stays on the stride grid: with lo = 0, hi = 18 and inc =
                                // 3, (18 / 3 / 2) * 3 = 9. The three index entries are read before
                                // any slot is written, because the branches below overwrite lo,
                                // medium and hi.
                                idxLo = *(idxP0 + lo);
                                idxA = *(idxP0 + medium);
                                idxB = *(idxP0 + hi);
                                a = vecP0[lo];
                                b = vecP0[medium];
                                c = vecP0[hi];
                                // The value and index at lo + inc move into the middle slot, which
                                // frees lo + inc to receive the median. The middle's own value is
                                // already held in b, so nothing is lost.
                                vecP0[medium] = *(vecP0 + lo + inc);
                                *(idxP0 + medium) = *(idxP0 + lo + inc);

                                // Orders the three samples so that lo gets the largest, lo + inc
                                // gets the median (the pivot) and hi gets the smallest, with each
                                // index going to the same slot as its value. Example: a = 2, b =
                                // 7, c = 4 gives a < b, then b < c fails and a < c holds, so lo =
                                // 7, lo + inc = 4 and hi = 2.
                                if (a < b) {
                                    if (b < c) {
                                        vecP0[hi] = a;
                                        vecP0[lo] = c;
                                        *(vecP0 + lo + inc) = b;
                                        *(idxP0 + hi) = idxLo;
                                        *(idxP0 + lo) = idxB;
                                        *(idxP0 + lo + inc) = idxA;
                                    } else if (a < c) {
                                        vecP0[lo] = b;
                                        *(vecP0 + lo + inc) = c;
                                        vecP0[hi] = a;
                                        *(idxP0 + lo) = idxA;
                                        *(idxP0 + lo + inc) = idxB;
                                        *(idxP0 + hi) = idxLo;
                                    } else {
                                        vecP0[lo] = b;
                                        *(vecP0 + lo + inc) = a;
                                        *(idxP0 + lo) = idxA;
                                        *(idxP0 + lo + inc) = idxLo;
                                    }
                                } else {
                                    if (b < c) {
                                        if (a < c) {
                                            vecP0[lo] = c;
                                            vecP0[hi] = b;
                                            *(vecP0 + lo + inc) = a;
                                            *(idxP0 + lo) = idxB;
                                            *(idxP0 + hi) = idxA;
                                            *(idxP0 + lo + inc) = idxLo;
                                        } else {
                                            vecP0[hi] = b;
                                            *(vecP0 + lo + inc) = c;
                                            *(idxP0 + hi) = idxA;
                                            *(idxP0 + lo + inc) = idxB;
                                        }

                                    } else {
                                        *(vecP0 + lo + inc) = b;
                                        *(idxP0 + lo + inc) = idxA;
                                    }
                                }

                            // Partitioning covers lo + 2*inc through hi - inc. lo already holds a
                            // value >= pivot and hi a value <= pivot, so these act as sentinels
                            // that stop the scans without bounds tests.
                            i = lo + inc;
                            j = hi;
                            float pivot = *(vecP0 + lo + inc);
                            int idxPivot = *(idxP0 + lo + inc);
                            while (true) {

                                // i skips values above the pivot and stops at hi at the latest. j
                                // skips values below it and stops at lo + inc at the latest, where
                                // the pivot sits. Values equal to the pivot stop both scans and
                                // are swapped, which keeps the two parts balanced when many values
                                // are equal.
                                do { i += inc; } while (vecP0[i] > pivot);
                                do { j -= inc; } while (vecP0[j] < pivot);

                                // Once the scans cross, every value before i is >= pivot and every
                                // value after j is <= pivot.
                                if (j < i) break;

                                a = vecP0[i];
                                idxA = *(idxP0 + i);
                                vecP0[i] = vecP0[j];
                                vecP0[j] = a;
                                *(idxP0 + i) = *(idxP0 + j);
                                *(idxP0 + j) = idxA;
                            }

                            *(vecP0 + lo + inc) = vecP0[j];
                            // The pivot goes to j, its final position. The value from j, which
                            // belongs to the front part, takes the pivot's old slot at lo + inc,
                            // and the pivot's index goes to j along with it.
                            vecP0[j] = pivot;
                            *(idxP0 + lo + inc) = *(idxP0 + j);
                            *(idxP0 + j) = idxPivot;

                            // The front part is lo..j - inc and the back part is i..hi. The larger
                            // part is pushed and the smaller one is sorted next, which keeps the
                            // number of pending ranges near log2 of the length. Example: lo = 0,
                            // hi = 40, inc = 1, j = 10, i = 11 gives 30 >= 10, so 40 and 11 are
                            // pushed and the loop continues with hi = 9.
                            if (hi - i + inc >= j - lo) {
                                // The shared stack is allocated on first need with room for 100
                                // ints, which is 50 pending ranges, and is kept for later calls.
                                if (s_quickSortStackMT == null)
                                    s_quickSortStackMT = new int[100];
                                // The upper bound is written first and the lower bound second,
                                // matching the pop order.
                                s_quickSortStackMT[++s_quickSortStackPos] = hi;
                                s_quickSortStackMT[++s_quickSortStackPos] = i;
                                // The front part, the smaller or equal one, becomes the current
                                // range.
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null)
                                    s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                                s_quickSortStackMT[++s_quickSortStackPos] = lo;
                                // Here the front part was larger and has been pushed, so the loop
                                // continues with the back part.
                                lo = i;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort in ascending order as *fast as possible* along the vector
        /// </summary>
        /// <param name="vecP">Vector to be sorted</param>
        /// <param name="lo">First element_index to consider</param>
        /// <param name="hi">Last element_index to consider</param>
        /// <param name="inc">Step width</param>
        unsafe public static void QuickSortAscST(fcomplex[] vecP, int lo, int hi, int inc) {
            // As in the other overloads, these asserts disappear in release builds. The pointer
            // loops below still need a valid range on the inc grid.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // nothing to do
            if (vecP.Length < 2)
                return;

            // This overload keeps pending ranges in a local array from ILMemoryPool, sized at
            // twice s_maxSafeQuicksortRecursionDepth (two ints per range), rather than in
            // s_quickSortStackMT. Only the position counter is shared.
            int[] stack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            s_quickSortStackPos = -1;

            int i, j, medium;
            fcomplex a, b, c;
            // The ordering of fcomplex values comes from that type's comparison operators.
            fixed (fcomplex* vecP0 = vecP) {
                // A true result from the helper ends the call. hi may come back changed, which
                // narrows the range sorted below.
                if (checkNaNAsc(lo, ref hi, inc, vecP0))
                    return;

                while (true) {

                    // Short ranges, of at most s_minimumQuicksortLength positions, are finished by
                    // insertion sort, and then the next pending range is popped.
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // insertion sort
                        for (j = lo + inc; j <= hi; j += inc) {
                            // Ascending insertion: b is held aside while larger predecessors move
                            // one stride up.
                            b = *(vecP0 + j);
                            for (i = j - inc; i >= lo; i -= inc) {
                                // Example: values 1, 4, 2 with b = 2. Since 4 > 2, 4 moves up one
                                // stride; then 1 <= 2 stops the walk and 2 lands between them,
                                // giving 1, 2, 4. Equal values are never moved past each other.
                                if ((a = *(vecP0 + i)) <= b)
                                    break;
                                *(vecP0 + i+inc) = a;
                            }

                            *(vecP0 + i+inc) = b;
                        }

                        // quicksort pop
                        if (s_quickSortStackPos < 0)
                            break;

                        // Pops from the local stack, lower bound first and then upper, the reverse
                        // of the push order.
                        lo = stack[s_quickSortStackPos--];
                        hi = stack[s_quickSortStackPos--];

                    } else {

                        // determine median
                        medium = lo + ((hi - lo) / inc / 2) * inc;
                        // The three samples are read before any write. The value at lo + inc then
                        // moves into the middle slot so that lo + inc can take the median.
                        a = vecP0[lo];
                        b = vecP0[medium];
                        c = vecP0[hi];
                        vecP0[medium] = *(vecP0 + lo + inc);

                        // Ascending median-of-three: lo gets the smallest sample, lo + inc the
                        // median (the pivot) and hi the largest. Example: a = 5, b = 1, c = 3
                        // gives a > b, a > c and c > b, so hi = 5, lo = 1 and lo + inc = 3.
                        if (a > b) {
                            if (a > c) {
                                if (c > b) {
                                    vecP0[hi] = a;
                                    vecP0[lo] = b;
                                    *(vecP0 + lo + inc) = c;
                                } else {
                                    vecP0[hi] = a;
                                    vecP0[lo] = c;
                                    *(vecP0 + lo + inc) = b;
                                }
                            } else {
                                vecP0[lo] = b;
                                *(vecP0 + lo + inc) = a;
                            }
                        } else {
                            // Here a <= b. If b is also above c, b is the largest and goes to hi,
                            // and the median is the larger of a and c.
                            if (b > c) {
                                vecP0[hi] = b;
                                if (c > a) {
                                    *(vecP0 + lo + inc) = c;

                                } else {
                                    *(vecP0 + lo + inc) = a;
                                    vecP0[lo] = c;
                                }
                            } else {
                                *(vecP0 + lo + inc) = b;
                            }
                        }

                        // lo now holds a value <= pivot and hi a value >= pivot. These bound the
                        // scans below, so neither index leaves lo..hi.
                        i = lo + inc;
                        j = hi;
                        fcomplex pivot = *(vecP0 + lo + inc);
                        while (true) {

                            // i stops on the first value not below the pivot and j on the first
                            // value not above it. j halts at lo + inc at the latest, because the
                            // pivot itself sits there.
                            do { i += inc; } while (vecP0[i] < pivot);
                            do { j -= inc; } while (vecP0[j] > pivot);

                            // Crossed scans mean the range is split: values before i are <= pivot
                            // and values after j are >= pivot.
                            if (j < i) break;

                            a = vecP0[i];
                            vecP0[i] = vecP0[j];
                            vecP0[j] = a;
                        }

                        *(vecP0 + lo + inc) = vecP0[j];
                        // The pivot lands at j and stays there for the rest of the sort. The value
                        // it displaces fills lo + inc, inside the front part.
                        vecP0[j] = pivot;

                        // Compares the back part i..hi with the front part lo..j - inc. The larger
                        // one is deferred on the stack and the loop continues on the smaller.
                        if (hi - i + inc >= j - lo) {
                            if (stack == null)
                                stack = new int[100];
                            // hi is written below i, so the pop, which reads the top first, gets i
                            // as lo.
                            stack[++s_quickSortStackPos] = hi;
                            stack[++s_quickSortStackPos] = i;
                            hi = j - inc;
                        } else {
                            if (stack == null)
                                stack = new int[100];
                            stack[++s_quickSortStackPos] = j - inc;
                            stack[++s_quickSortStackPos] = lo;
                            // The back part is the smaller one here, so it becomes the current
                            // range while lo and j - inc wait on the stack.
                            lo = i;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sort in *descending* order as *fast as possible* along the vector
        /// </summary>
        /// <param name="vecP">Vector to be sorted</param>
        /// <param name="lo">First element_index to consider</param>
        /// <param name="hi">Last element_index to consider</param>
        /// <param name="inc">Step width</param>
        unsafe public static void QuickSortDescST(fcomplex[] vecP, int lo, int hi, int inc) {
            // Debug-only range checks, as in the other overloads.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // nothing to do
            if (vecP.Length < 2)
                return;
            // This overload pushes into the shared s_quickSortStackMT. A call that overlapped
            // another one using these fields would mix their pending ranges.
            s_quickSortStackPos = -1;

            int i, j, medium;
            fcomplex a, b, c;
            fixed (fcomplex* vecP0 = vecP) {
                // hi may be changed by the helper. A true result returns without sorting.
                if (checkNaNDesc(lo, ref hi, inc, vecP0))
                    return;

                while (true) {

                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // insertion sort
                        for (j = lo + inc; j <= hi; j += inc) {
                            b = *(vecP0 + j);
                            for (i = j - inc; i >= lo; i -= inc) {
                                // Descending insertion stops at the first predecessor >= b, and
                                // smaller predecessors move up one stride. Example: values 2, 9
                                // with b = 9: 2 moves up and 9 takes the front slot.
                                if ((a = *(vecP0 + i)) >= b)
                                    break;

                                *(vecP0 + i+inc) = a;
                            }

                            *(vecP0 + i+inc) = b;
                        }

                        // quicksort pop
                        if (s_quickSortStackPos < 0)
                            break;

                        // Reads the lower bound from the top of the stack and then the upper bound
                        // beneath it.
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        hi = s_quickSortStackMT[s_quickSortStackPos--];

                    } else {

                        // determine median
                        medium = lo + ((hi - lo) / inc / 2) * inc;
                        // Samples come from lo, the stride-aligned middle and hi. The value at lo
                        // + inc then moves into the middle slot to free lo + inc.
                        a = vecP0[lo];
                        b = vecP0[medium];
                        c = vecP0[hi];
                        vecP0[medium] = *(vecP0 + lo + inc);

                        // Descending median-of-three: lo receives the largest sample, lo + inc the
                        // median and hi the smallest. Example: a = 6, b = 3, c = 8 gives a < b
                        // false, b < c true and a < c true, so lo = 8, hi = 3 and lo + inc = 6.
                        if (a < b) {
                            if (b < c) {
                                vecP0[hi] = a;
                                vecP0[lo] = c;
                                *(vecP0 + lo + inc) = b;
                            } else if (a < c) {
                                vecP0[lo] = b;
                                *(vecP0 + lo + inc) = c;
                                vecP0[hi] = a;
                            } else {
                                vecP0[lo] = b;
                                *(vecP0 + lo + inc) = a;
                            }
                        } else {
                            if (b < c) {
                                if (a < c) {
                                    vecP0[lo] = c;
                                    vecP0[hi] = b;
                                    *(vecP0 + lo + inc) = a;
                                } else {
                                    vecP0[hi] = b;
                                    *(vecP0 + lo + inc) = c;
                                }

                            } else {
                                *(vecP0 + lo + inc) = b;
                            }
                        }

                        // With the largest sample at lo and the smallest at hi, the scans below
                        // cannot run past the range.
                        i = lo + inc;
                        j = hi;
                        fcomplex pivot = *(vecP0 + lo + inc);
                        while (true) {

                            // Descending scans: i passes values above the pivot and j passes
                            // values below it, and both stop on equal values.
                            do { i += inc; } while (vecP0[i] > pivot);
                            do { j -= inc; } while (vecP0[j] < pivot);

                            // After crossing, the front holds values >= pivot and the back holds
                            // values <= pivot.
                            if (j < i) break;

                            a = vecP0[i];
                            vecP0[i] = vecP0[j];
                            vecP0[j] = a;
                        }

                        *(vecP0 + lo + inc) = vecP0[j];
                        // Puts the pivot in its final slot at j. The value from j moves to lo +
                        // inc, which is in the front part.
                        vecP0[j] = pivot;

                        // Defers the larger of lo..j - inc and i..hi and keeps working on the
                        // smaller.
                        if (hi - i + inc >= j - lo) {
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            // Pushing hi before i lets the pop read i as the lower bound.
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = i;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                            lo = i;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sort in ascending order as *fast as possible* along the vector (sync-version)
        /// </summary>
        /// <param name="vecP">Vector to be sorted</param>
        /// <param name="idxP">Index vector, reordered along with the values</param>
        /// <param name="lo">First element_index to consider</param>
        /// <param name="hi">Last element_index to consider</param>
        /// <param name="inc">Step width</param>
        unsafe public static void QuickSortAscIDXST(fcomplex[] vecP, int[] idxP, int lo, int hi, int inc) {
            // Debug-only checks. idxP is not checked at all, yet it must be as long as vecP's
            // range.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // nothing to do
            if (vecP.Length < 2)
                return;
            // The shared position starts empty, and this overload's pending ranges go to
            // s_quickSortStackMT.
            s_quickSortStackPos = -1;

            int i, j, medium;
            fcomplex a, b, c;
            // Scratch for index entries that must travel with the values they belong to.
            int idxA, idxLo, idxB;
            // Both arrays are pinned, and idxP is addressed with the same offsets and stride as
            // vecP, so each index entry moves exactly where its value moves.
            fixed (int* idxP0 = idxP) {
                fixed (fcomplex* vecP0 = vecP) {
                    // The index-aware helper receives both pointers and may shorten hi. A true
                    // result ends the call.
                    if (checkNaNIDXAsc(lo, ref hi, inc, idxP0, vecP0))
                        return;

                    while (true) {

                        // Ranges of at most s_minimumQuicksortLength positions are
                        // insertion-sorted with their indexes.
                        if (hi - lo < Settings.s_minimumQuicksortLength * inc) {

                            // insertion sort
                            for (j = lo + inc; j <= hi; j += inc) {
                                // The value and its index are saved together before shifting can
                                // overwrite slot j.
                                b = *(vecP0 + j);
                                idxB = *(idxP0 + j);
                                for (i = j - inc; i >= lo; i -= inc) {
                                    // Ascending stop rule. Each shifted value carries its index
                                    // with it, so idxP keeps pairing with vecP.
                                    if ((a = *(vecP0 + i)) <= b)
                                        break;

                                    *(vecP0 + i+inc) = a;
                                    *(idxP0 + i+inc) = *(idxP0 + i);
                                }

                                *(vecP0 + i+inc) = b;
                                *(idxP0 + i+inc) = idxB;
                            }

                            // quicksort pop
                            if (s_quickSortStackPos < 0)
                                break;

                            // Resumes the most recently deferred range.
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];

                        } else {

                            // determine median
                            medium = lo + ((hi - lo) / inc / 2) * inc;
                            // The index entries of the three samples are read before the middle
                            // slot is refilled from lo + inc.
                            idxLo = *(idxP0 + lo);
                            idxA = *(idxP0 + medium);
                            idxB = *(idxP0 + hi);
                            a = vecP0[lo];
                            b = vecP0[medium];
                            c = vecP0[hi];
                            vecP0[medium] = *(vecP0 + lo + inc);
                            *(idxP0 + medium) = *(idxP0 + lo + inc);

                            // Ascending median-of-three with each index written to the same slot
                            // as its value. Example: a = 5, b = 1, c = 3 with index entries 0, 1,
                            // 2: lo gets 1 with index 1, lo + inc gets 3 with index 2, and hi gets
                            // 5 with index 0.
                            if (a > b) {
                                if (a > c) {
                                    if (c > b) {
                                        vecP0[hi] = a;
                                        vecP0[lo] = b;
                                        *(vecP0 + lo + inc) = c;
                                        *(idxP0 + hi) = idxLo;
                                        *(idxP0 + lo) = idxA;
                                        *(idxP0 + lo + inc) = idxB;
                                    } else {
                                        vecP0[hi] = a;
                                        vecP0[lo] = c;
                                        *(vecP0 + lo + inc) = b;
                                        *(idxP0 + hi) = idxLo;
                                        *(idxP0 + lo) = idxB;
                                        *(idxP0 + lo + inc) = idxA;
                                    }
                                } else {
                                    vecP0[lo] = b;
                                    *(vecP0 + lo + inc) = a;
                                    *(idxP0 + lo) = idxA;
                                    *(idxP0 + lo + inc) = idxLo;
                                }
                            } else {
                                // Here a <= b. If b > c, b is the largest and goes to hi with
                                // idxA, and the larger of a and c becomes the pivot.
                                if (b > c) {
                                    vecP0[hi] = b;
                                    *(idxP0 + hi) = idxA;
                                    if (c > a) {
                                        *(vecP0 + lo + inc) = c;
                                        *(idxP0 + lo + inc) = idxB;

                                    } else {
                                        *(vecP0 + lo + inc) = a;
                                        vecP0[lo] = c;
                                        *(idxP0 + lo + inc) = idxLo;
                                        *(idxP0 + lo) = idxB;
                                    }
                                } else {
                                    *(vecP0 + lo + inc) = b;
                                    *(idxP0 + lo + inc) = idxA;
                                }
                            }

                            // The smallest sample at lo and the largest at hi keep both scans
                            // inside the range.
                            i = lo + inc;
                            j = hi;
                            fcomplex pivot = *(vecP0 + lo + inc);
                            // The pivot's index is held with its value so both can be placed
                            // together at j after partitioning.
                            int idxPivot = *(idxP0 + lo + inc);
                            while (true) {

                                // i stops on values >= pivot and j on values <= pivot, so runs of
                                // equal values are split between the two parts.
                                do { i += inc; } while (vecP0[i] < pivot);
                                do { j -= inc; } while (vecP0[j] > pivot);

                                // The scans have crossed, so partitioning of this range is
                                // complete.
                                if (j < i) break;

                                // Swaps two values that are on the wrong sides, and swaps their
                                // index entries the same way.
                                a = vecP0[i];
                                idxA = *(idxP0 + i);
                                vecP0[i] = vecP0[j];
                                vecP0[j] = a;
                                *(idxP0 + i) = *(idxP0 + j);
                                *(idxP0 + j) = idxA;
                            }

                            *(vecP0 + lo + inc) = vecP0[j];
                            // The pivot and its index land at j, and the value and index from j
                            // take slot lo + inc.
                            vecP0[j] = pivot;
                            *(idxP0 + lo + inc) = *(idxP0 + j);
                            *(idxP0 + j) = idxPivot;

                            // The larger of the back part i..hi and the front part lo..j - inc is
                            // pushed, so the number of pending ranges stays small.
                            if (hi - i + inc >= j - lo) {
                                if (s_quickSortStackMT == null)
                                    s_quickSortStackMT = new int[100];
                                // The upper bound goes below the lower one, matching the pop
                                // order.
                                s_quickSortStackMT[++s_quickSortStackPos] = hi;
                                s_quickSortStackMT[++s_quickSortStackPos] = i;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null)
                                    s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                                s_quickSortStackMT[++s_quickSortStackPos] = lo;
                                // The back part becomes the current range, and the larger front
                                // part waits on the stack.
                                lo = i;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort in *descending* order as *fast as possible* along the vector (sync-version)
        /// </summary>
        /// <param name="vecP">Vector to be sorted</param>
        /// <param name="idxP">Index vector, reordered along with the values</param>
        /// <param name="lo">First element_index to consider</param>
        /// <param name="hi">Last element_index to consider</param>
        /// <param name="inc">Step width</param>
        unsafe public static void QuickSortDescIDXST(fcomplex[] vecP, int[] idxP, int lo, int hi, int inc) {
            // Debug-only checks. The caller must also size idxP to cover the range.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // nothing to do
            if (vecP.Length < 2)
                return;
            // Resets the shared position, so earlier pending ranges are ignored.
            s_quickSortStackPos = -1;

            int i, j, medium;
            fcomplex a, b, c;
            int idxA, idxLo, idxB;
            fixed (int* idxP0 = idxP) {
                fixed (fcomplex* vecP0 = vecP) {
                    // Descending index-aware helper. It may adjust hi, and a true result ends the
                    // call.
                    if (checkNaNIDXDesc(lo, ref hi, inc, idxP0, vecP0))
                        return;

                    while (true) {

                        // Short ranges go to insertion sort that also moves the indexes.
                        if (hi - lo < Settings.s_minimumQuicksortLength * inc) {

                            // insertion sort
                            for (j = lo + inc; j <= hi; j += inc) {
                                b = *(vecP0 + j);
                                idxB = *(idxP0 + j);
                                for (i = j - inc; i >= lo; i -= inc) {
                                    // Predecessors smaller than b move up with their index
                                    // entries, and the first one >= b stops the walk, so equal
                                    // values keep their relative order.
                                    if ((a = *(vecP0 + i)) >= b)
                                        break;

                                    *(vecP0 + i+inc) = a;
                                    *(idxP0 + i+inc) = *(idxP0 + i);
                                }

                                *(vecP0 + i+inc) = b;
                                *(idxP0 + i+inc) = idxB;
                            }

                            // quicksort pop
                            if (s_quickSortStackPos < 0)
                                break;

                            // Pops the next deferred range, lower bound first.
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];

                        } else {

                            // determine median
                            medium = lo + ((hi - lo) / inc / 2) * inc;
                            // The three index entries are saved before slots lo, medium and hi are
                            // rewritten.
                            idxLo = *(idxP0 + lo);
                            idxA = *(idxP0 + medium);
                            idxB = *(idxP0 + hi);
                            a = vecP0[lo];
                            b = vecP0[medium];
                            c = vecP0[hi];
                            vecP0[medium] = *(vecP0 + lo + inc);
                            *(idxP0 + medium) = *(idxP0 + lo + inc);

                            // Descending median-of-three with indexes: the largest sample and its
                            // index go to lo, the median to lo + inc and the smallest to hi.
                            // Example: a = 1, b = 5, c = 9 gives a < b and b < c, so lo = 9, lo +
                            // inc = 5 and hi = 1.
                            if (a < b) {
                                if (b < c) {
                                    vecP0[hi] = a;
                                    vecP0[lo] = c;
                                    *(vecP0 + lo + inc) = b;
                                    *(idxP0 + hi) = idxLo;
                                    *(idxP0 + lo) = idxB;
                                    *(idxP0 + lo + inc) = idxA;
                                } else if (a < c) {
                                    vecP0[lo] = b;
                                    *(vecP0 + lo + inc) = c;
                                    vecP0[hi] = a;
                                    *(idxP0 + lo) = idxA;
                                    *(idxP0 + lo + inc) = idxB;
                                    *(idxP0 + hi) = idxLo;
                                } else {
                                    vecP0[lo] = b;
                                    *(vecP0 + lo + inc) = a;
                                    *(idxP0 + lo) = idxA;
                                    *(idxP0 + lo + inc) = idxLo;
                                }
                            } else {
                                if (b < c) {
                                    if (a < c) {
                                        vecP0[lo] = c;
                                        vecP0[hi] = b;
                                        *(vecP0 + lo + inc) = a;
                                        *(idxP0 + lo) = idxB;
                                        *(idxP0 + hi) = idxA;
                                        *(idxP0 + lo + inc) = idxLo;
                                    } else {
                                        vecP0[hi] = b;
                                        *(vecP0 + lo + inc) = c;
                                        *(idxP0 + hi) = idxA;
                                        *(idxP0 + lo + inc) = idxB;
                                    }

                                } else {
                                    *(vecP0 + lo + inc) = b;
                                    *(idxP0 + lo + inc) = idxA;
                                }
                            }

                            // The largest value at lo and the smallest at hi bound the scans
                            // below.
                            i = lo + inc;
                            j = hi;
                            fcomplex pivot = *(vecP0 + lo + inc);
                            int idxPivot = *(idxP0 + lo + inc);
                            while (true) {

                                // i advances past values above the pivot and j retreats past
                                // values below it.
                                do { i += inc; } while (vecP0[i] > pivot);
                                do { j -= inc; } while (vecP0[j] < pivot);

                                // The scans have crossed, so every value before i is >= pivot and
                                // every value after j is <= pivot.
                                if (j < i) break;

                                a = vecP0[i];
                                idxA = *(idxP0 + i);
                                vecP0[i] = vecP0[j];
                                vecP0[j] = a;
                                *(idxP0 + i) = *(idxP0 + j);
                                *(idxP0 + j) = idxA;
                            }

                            *(vecP0 + lo + inc) = vecP0[j];
                            // Final placement of the pivot at j, with the displaced value moving
                            // to lo + inc and the indexes following.
                            vecP0[j] = pivot;
                            *(idxP0 + lo + inc) = *(idxP0 + j);
                            *(idxP0 + j) = idxPivot;

                            // Pushes the larger part and sorts the smaller part next.
                            if (hi - i + inc >= j - lo) {
                                if (s_quickSortStackMT == null)
                                    s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[++s_quickSortStackPos] = hi;
                                s_quickSortStackMT[++s_quickSortStackPos] = i;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null)
                                    s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                                s_quickSortStackMT[++s_quickSortStackPos] = lo;
                                // The back part is the current range, and the front part waits on
                                // the stack.
                                lo = i;
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Sort in ascending order along the vector
        /// </summary>
        /// <param name="vecP">Vector to be sorted</param>
        /// <param name="lo">First element_index to consider</param>
        /// <param name="hi">Last element_index to consider</param>
        /// <param name="inc">Step width</param>
        unsafe public static void QuickSortAscST(complex[] vecP, int lo, int hi, int inc) {
            // Debug-only checks, as in the other overloads.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // nothing to do
            if (vecP.Length < 2)
                return;

            // Uses a local pooled stack of 2 * s_maxSafeQuicksortRecursionDepth ints instead of
            // the shared s_quickSortStackMT, and shares only the position counter.
            int[] stack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            s_quickSortStackPos = -1;

            int i, j, medium;
            complex a, b, c;
            // The ordering of complex values comes from that type's comparison operators.
            fixed (complex* vecP0 = vecP) {
                if (checkNaNAsc(lo, ref hi, inc, vecP0))
                    return;

                while (true) {

                    // At most s_minimumQuicksortLength positions: insertion sort, then pop.
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // insertion sort
                        for (j = lo + inc; j <= hi; j += inc) {
                            b = *(vecP0 + j);
                            for (i = j - inc; i >= lo; i -= inc) {
                                // Predecessors above b move up, and the first one <= b stops the
                                // walk. Example: values 3, 8, 5 with b = 5 give 3, 5, 8.
                                if ((a = *(vecP0 + i)) <= b)
                                    break;
                                *(vecP0 + i+inc) = a;
                            }

                            *(vecP0 + i+inc) = b;
                        }

                        // quicksort pop
                        if (s_quickSortStackPos < 0)
                            break;

                        // Reads the lower bound from the top of the local stack and then the upper
                        // bound.
                        lo = stack[s_quickSortStackPos--];
                        hi = stack[s_quickSortStackPos--];

                    } else {

                        // determine median
                        medium = lo + ((hi - lo) / inc / 2) * inc;
                        // The middle slot is refilled from lo + inc after all three samples are
                        // read, so lo + inc is free for the median.
                        a = vecP0[lo];
                        b = vecP0[medium];
                        c = vecP0[hi];
                        vecP0[medium] = *(vecP0 + lo + inc);

                        // Ascending median-of-three. Example: a = 4, b = 6, c = 2 gives a > b
                        // false, b > c true and c > a false, so hi = 6, lo + inc = 4 and lo = 2.
                        if (a > b) {
                            if (a > c) {
                                if (c > b) {
                                    vecP0[hi] = a;
                                    vecP0[lo] = b;
                                    *(vecP0 + lo + inc) = c;
                                } else {
                                    vecP0[hi] = a;
                                    vecP0[lo] = c;
                                    *(vecP0 + lo + inc) = b;
                                }
                            } else {
                                vecP0[lo] = b;
                                *(vecP0 + lo + inc) = a;
                            }
                        } else {
                            if (b > c) {
                                vecP0[hi] = b;
                                if (c > a) {
                                    *(vecP0 + lo + inc) = c;

                                } else {
                                    *(vecP0 + lo + inc) = a;
                                    vecP0[lo] = c;
                                }
                            } else {
                                *(vecP0 + lo + inc) = b;
                            }
                        }

                        // The smallest sample at lo and the largest at hi keep the scans inside
                        // lo..hi.
                        i = lo + inc;
                        j = hi;
                        complex pivot = *(vecP0 + lo + inc);
                        while (true) {

                            // Both scans stop on values equal to the pivot, so duplicates are
                            // swapped rather than all piling into one part.
                            do { i += inc; } while (vecP0[i] < pivot);
                            do { j -= inc; } while (vecP0[j] > pivot);

                            if (j < i) break;

                            a = vecP0[i];
                            vecP0[i] = vecP0[j];
                            vecP0[j] = a;
                        }

                        *(vecP0 + lo + inc) = vecP0[j];
                        // The pivot is placed at j for good, and lo + inc takes the value that was
                        // at j.
                        vecP0[j] = pivot;

                        // The front part lo..j - inc and the back part i..hi are compared, and the
                        // larger is deferred.
                        if (hi - i + inc >= j - lo) {
                            if (stack == null)
                                stack = new int[100];
                            stack[++s_quickSortStackPos] = hi;
                            stack[++s_quickSortStackPos] = i;
                            hi = j - inc;
                        } else {
                            if (stack == null)
                                stack = new int[100];
                            stack[++s_quickSortStackPos] = j - inc;
                            stack[++s_quickSortStackPos] = lo;
                            // The smaller back part becomes the current range.
                            lo = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort in *descending* order as *fast as possible* along the vector
        /// </summary>
        /// <param name="vecP">Vector to be sorted</param>
        /// <param name="lo">First element_index to consider</param>
        /// <param name="hi">Last element_index to consider</param>
        /// <param name="inc">Step width</param>
        unsafe public static void QuickSortDescST(complex[] vecP, int lo, int hi, int inc) {
            // Debug-only checks, as in the other overloads.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // nothing to do
            if (vecP.Length < 2)
                return;
            // This overload pushes into the shared s_quickSortStackMT after resetting the shared
            // position.
            s_quickSortStackPos = -1;

            int i, j, medium;
            complex a, b, c;
            fixed (complex* vecP0 = vecP) {
                // The helper may shorten hi, and a true result ends the call.
                if (checkNaNDesc(lo, ref hi, inc, vecP0))
                    return;

                while (true) {

                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // insertion sort
                        for (j = lo + inc; j <= hi; j += inc) {
                            b = *(vecP0 + j);
                            for (i = j - inc; i >= lo; i -= inc) {
                                // Descending insertion: predecessors smaller than b move up, and
                                // the first one >= b stops the walk. Example: values 1, 7 with b =
                                // 7 give 7, 1.
                                if ((a = *(vecP0 + i)) >= b)
                                    break;

                                *(vecP0 + i+inc) = a;
                            }

                            *(vecP0 + i+inc) = b;
                        }

                        // quicksort pop
                        if (s_quickSortStackPos < 0)
                            break;

                        // Resumes the latest deferred range.
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        hi = s_quickSortStackMT[s_quickSortStackPos--];

                    } else {

                        // determine median
                        medium = lo + ((hi - lo) / inc / 2) * inc;
                        a = vecP0[lo];
                        b = vecP0[medium];
                        c = vecP0[hi];
                        vecP0[medium] = *(vecP0 + lo + inc);

                        // Descending median-of-three: the largest sample goes to lo, the median to
                        // lo + inc and the smallest to hi. Example: a = 3, b = 9, c = 5 gives a <
                        // b, b < c false and a < c true, so lo = 9, lo + inc = 5 and hi = 3.
                        if (a < b) {
                            if (b < c) {
                                vecP0[hi] = a;
                                vecP0[lo] = c;
                                *(vecP0 + lo + inc) = b;
                            } else if (a < c) {
                                vecP0[lo] = b;
                                *(vecP0 + lo + inc) = c;
                                vecP0[hi] = a;
                            } else {
                                vecP0[lo] = b;
                                *(vecP0 + lo + inc) = a;
                            }
                        } else {
                            if (b < c) {
                                if (a < c) {
                                    vecP0[lo] = c;
                                    vecP0[hi] = b;
                                    *(vecP0 + lo + inc) = a;
                                } else {
                                    vecP0[hi] = b;
                                    *(vecP0 + lo + inc) = c;
                                }

                            } else {
                                *(vecP0 + lo + inc) = b;
                            }
                        }

                        i = lo + inc;
                        j = hi;
                        // The pivot is the median now at lo + inc, which also stops the j scan at
                        // the latest.
                        complex pivot = *(vecP0 + lo + inc);
                        while (true) {

                            // Descending partition: values above the pivot stay in front and
                            // values below it go to the back.
                            do { i += inc; } while (vecP0[i] > pivot);
                            do { j -= inc; } while (vecP0[j] < pivot);

                            if (j < i) break;

                            a = vecP0[i];
                            vecP0[i] = vecP0[j];
                            vecP0[j] = a;
                        }

                        *(vecP0 + lo + inc) = vecP0[j];
                        // The pivot lands in its final position at j.
                        vecP0[j] = pivot;

                        // Defers the larger part, keeping the pending ranges few.
                        if (hi - i + inc >= j - lo) {
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = hi;
                            s_quickSortStackMT[++s_quickSortStackPos] = i;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null)
                                s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                            s_quickSortStackMT[++s_quickSortStackPos] = lo;
                            // The back part is sorted next and the front part waits.
                            lo = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort in ascending order as *fast as possible* along the vector (sync-version)
        /// </summary>
        /// <param name="vecP">Vector to be sorted</param>
        /// <param name="idxP">Index vector, reordered along with the values</param>
        /// <param name="lo">First element_index to consider</param>
        /// <param name="hi">Last element_index to consider</param>
        /// <param name="inc">Step width</param>
        unsafe public static void QuickSortAscIDXST(complex[] vecP, int[] idxP, int lo, int hi, int inc) {
            // Debug-only checks. idxP must cover the same positions as vecP.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);

            // nothing to do
            if (vecP.Length < 2)
                return;
            // Resets the shared position. Pending ranges of this overload go to
            // s_quickSortStackMT.
            s_quickSortStackPos = -1;

            int i, j, medium;
            complex a, b, c;
            int idxA, idxLo, idxB;
            fixed (int* idxP0 = idxP) {
                // vecP is pinned inside idxP's fixed block, and both are addressed with the same
                // offsets and stride.
                fixed (complex* vecP0 = vecP) {
                    if (checkNaNIDXAsc(lo, ref hi, inc, idxP0, vecP0))
                        return;

                    while (true) {

                        if (hi - lo < Settings.s_minimumQuicksortLength * inc) {

                            // insertion sort
                            for (j = lo + inc; j <= hi; j += inc) {
                                // The value and index to insert are saved before shifting can
                                // overwrite slot j.
                                b = *(vecP0 + j);
                                idxB = *(idxP0 + j);
                                for (i = j - inc; i >= lo; i -= inc) {
                                    // Ascending stop rule. Each predecessor that moves up takes
                                    // its index along, and equal values keep their order.
                                    if ((a = *(vecP0 + i)) <= b)
                                        break;

                                    *(vecP0 + i+inc) = a;
                                    *(idxP0 + i+inc) = *(idxP0 + i);
                                }

                                *(vecP0 + i+inc) = b;
                                *(idxP0 + i+inc) = idxB;
                            }

                            // quicksort pop
                            if (s_quickSortStackPos < 0)
                                break;

                            // Pops the next deferred range, lower bound first.
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];

                        } else {

                            // determine median
                            medium = lo + ((hi - lo) / inc / 2) * inc;
                            // Index entries of lo, the middle and hi are captured before those
                            // slots are rewritten.
                            idxLo = *(idxP0 + lo);
                            idxA = *(idxP0 + medium);
                            idxB = *(idxP0 + hi);
                            a = vecP0[lo];
                            b = vecP0[medium];
                            c = vecP0[hi];
                            vecP0[medium] = *(vecP0 + lo + inc);
                            *(idxP0 + medium) = *(idxP0 + lo + inc);

                            // Ascending median-of-three with indexes, matching the fcomplex
                            // version. Example: a = 7, b = 2, c = 4 gives hi = 7 with idxLo, lo =
                            // 2 with idxA and lo + inc = 4 with idxB.
                            if (a > b) {
                                if (a > c) {
                                    if (c > b) {
                                        vecP0[hi] = a;
                                        vecP0[lo] = b;
                                        *(vecP0 + lo + inc) = c;
                                        *(idxP0 + hi) = idxLo;
                                        *(idxP0 + lo) = idxA;
                                        *(idxP0 + lo + inc) = idxB;
                                    } else {
                                        vecP0[hi] = a;
                                        vecP0[lo] = c;
                                        *(vecP0 + lo + inc) = b;
                                        *(idxP0 + hi) = idxLo;
                                        *(idxP0 + lo) = idxB;
                                        *(idxP0 + lo + inc) = idxA;
                                    }
                                } else {
                                    vecP0[lo] = b;
                                    *(vecP0 + lo + inc) = a;
                                    *(idxP0 + lo) = idxA;
                                    *(idxP0 + lo + inc) = idxLo;
                                }
                            } else {
                                // With a <= b and b > c, b and its index go to hi, and the larger
                                // of a and c becomes the pivot.
                                if (b > c) {
                                    vecP0[hi] = b;
                                    *(idxP0 + hi) = idxA;
                                    if (c > a) {
                                        *(vecP0 + lo + inc) = c;
                                        *(idxP0 + lo + inc) = idxB;

                                    } else {
                                        *(vecP0 + lo + inc) = a;
                                        vecP0[lo] = c;
                                        *(idxP0 + lo + inc) = idxLo;
                                        *(idxP0 + lo) = idxB;
                                    }
                                } else {
                                    *(vecP0 + lo + inc) = b;
                                    *(idxP0 + lo + inc) = idxA;
                                }
                            }

                            i = lo + inc;
                            j = hi;
                            complex pivot = *(vecP0 + lo + inc);
                            // The pivot's index is held aside so it can return with the pivot at
                            // j.
                            int idxPivot = *(idxP0 + lo + inc);
                            while (true) {

                                // i stops on values >= pivot and j on values <= pivot, with lo and
                                // hi as sentinels.
                                do { i += inc; } while (vecP0[i] < pivot);
                                do { j -= inc; } while (vecP0[j] > pivot);

                                if (j < i) break;

                                // Swaps the misplaced pair together with their index entries.
                                a = vecP0[i];
                                idxA = *(idxP0 + i);
                                vecP0[i] = vecP0[j];
                                vecP0[j] = a;
                                *(idxP0 + i) = *(idxP0 + j);
                                *(idxP0 + j) = idxA;
                            }

                            *(vecP0 + lo + inc) = vecP0[j];
                            // The pivot and its index go to j, and j's value and index go to lo +
                            // inc.
                            vecP0[j] = pivot;
                            *(idxP0 + lo + inc) = *(idxP0 + j);
                            *(idxP0 + j) = idxPivot;

                            // Compares the two parts and pushes the larger, sorting the smaller
                            // one next.
                            if (hi - i + inc >= j - lo) {
                                if (s_quickSortStackMT == null)
                                    s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[++s_quickSortStackPos] = hi;
                                s_quickSortStackMT[++s_quickSortStackPos] = i;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null)
                                    s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
                                s_quickSortStackMT[++s_quickSortStackPos] = lo;
                                // The back part becomes the current range.
                                lo = i;
                            }
                        }
                    }
                }
            }
        }
    }

}

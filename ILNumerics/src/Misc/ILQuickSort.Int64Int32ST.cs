/*
 * Sorts strided sections of UInt16, Int64 and Int32 arrays in place, ascending or descending, with
 * a non-recursive quicksort. The IDX variants move a parallel Int32 index array in step with the
 * values. Every method picks a median-of-three pivot from the first, middle and last positions and
 * partitions without bounds checks. It pushes the larger part onto an explicit stack, keeps
 * looping on the smaller one, and finishes each short range with insertion sort before popping the
 * next. All methods reset and share the static counter s_quickSortStackPos; most keep pending
 * ranges in the shared array s_quickSortStackMT, while both QuickSortAscST overloads use a pooled
 * local array.
 */
using System;
using System.Diagnostics;


namespace ILNumerics.Misc {

    /// <summary>
    /// Provides optimized unsafe implementations of the quicksort algorithm.
    /// </summary>
    public partial class ILQuickSort {

        // ***************** ushort *********************


        public static unsafe void QuickSortDescIDXST(UInt16[] vecP, Int32[] idxP, Int32 lo, Int32 hi, Int32 inc)
        {
            // Sorts vecP descending over positions lo, lo+inc, ..., hi, and makes every move in
            // idxP at the same position, so an index array that starts as 0, 1, 2, ... ends up
            // naming the original slot of each sorted value. Both arrays are pinned and read
            // through raw pointers, so lo and hi must lie inside both arrays, and hi-lo is
            // expected to be a multiple of inc.
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Only the whole array length is checked here. A range with lo == hi skips the
            // partition loop, and its insertion pass has nothing to do, so it also leaves the data
            // unchanged.
            if (vecP.Length < 2) return;

            // Resets the shared counter; -1 means the stack is empty, and the outer loop ends when
            // a finished range finds it still at -1.
            s_quickSortStackPos = -1;


            Int32 o, i, j, h;
            // a, b and e first hold the values at lo, middle and hi, and n, l and m hold their
            // index entries; the same variables are reused below as the pivot and as swap
            // temporaries.
            UInt16 a, b, e;
            Int32 f, n, l, m;

            // Pinning keeps both pointers valid for the whole sort, since every access below goes
            // through them rather than the arrays.
            fixed (Int32* idxPTmp = idxP) {
                fixed (UInt16* vecTmp = vecP) {
                    while (true) {


                        // Only ranges spanning at least s_minimumQuicksortLength strides are
                        // partitioned; shorter ones fall through to insertion sort. The threshold
                        // is multiplied by inc because hi-lo counts array positions, not elements.
                        while ((hi - lo) >= Settings.s_minimumQuicksortLength * inc) {

                            o = hi;

                            // Dividing by inc before halving keeps the middle on the stride grid:
                            // lo=0, hi=27, inc=3 gives 27/3=9, 9/2=4, 4*3=12, whereas (hi-lo)/2
                            // would give the off-grid 13.
                            h = lo + (hi - lo) / inc / 2 * inc;
                            a = vecTmp[lo];
                            b = vecTmp[h];
                            e = vecTmp[o];
                            n = idxPTmp[lo];
                            l = idxPTmp[h];
                            m = idxPTmp[o];

                            // The element at lo+inc is parked in the middle slot, whose value is
                            // already saved in b, so lo+inc is free to take the median as pivot.
                            vecTmp[h] = (vecTmp + lo)[inc];
                            idxPTmp[h] = (idxPTmp + lo)[inc];

                            // Descending median-of-three: the largest of a, b and e goes to lo,
                            // the median to lo+inc and the smallest to hi, with n, l and m
                            // following their values. Example a=2, b=5, e=9: this first branch
                            // puts 9 at lo, 5 at lo+inc and 2 at hi.
                            if (a < b) {
                                if (b < e) {
                                    vecTmp[o] = a;
                                    vecTmp[lo] = e;
                                    (vecTmp + lo)[inc] = b;

                                    idxPTmp[o] = n;
                                    idxPTmp[lo] = m;
                                    (idxPTmp + lo)[inc] = l;
                                } else if (a < e) {
                                    vecTmp[lo] = b;
                                    (vecTmp + lo)[inc] = e;
                                    vecTmp[o] = a;

                                    idxPTmp[lo] = l;
                                    (idxPTmp + lo)[inc] = m;
                                    idxPTmp[o] = n;
                                } else {
                                    vecTmp[lo] = b;
                                    (vecTmp + lo)[inc] = a;

                                    idxPTmp[lo] = l;
                                    (idxPTmp + lo)[inc] = n;
                                }
                            } else if (b < e) {
                                if (a < e) {
                                    vecTmp[lo] = e;
                                    vecTmp[o] = b;
                                    (vecTmp + lo)[inc] = a;

                                    idxPTmp[lo] = m;
                                    idxPTmp[o] = l;
                                    (idxPTmp + lo)[inc] = n;
                                } else {
                                    vecTmp[o] = b;
                                    (vecTmp + lo)[inc] = e;

                                    idxPTmp[o] = l;
                                    (idxPTmp + lo)[inc] = m;
                                }
                            } else {
                                (vecTmp + lo)[inc] = b;
                                (idxPTmp + lo)[inc] = l;
                            }

                            // After the median step vec[lo] >= pivot and vec[hi] <= pivot. These
                            // act as sentinels, so the upward scan stops at hi at the latest and
                            // the downward scan stops at lo+inc at the latest.
                            Int32 j1 = lo + inc;
                            j = hi;

                            {
                                // The pivot and its index are read once. The swaps below only
                                // touch positions from lo+2*inc upward, so lo+inc keeps the pivot
                                // until the final exchange.
                                a = (vecTmp + lo)[inc];
                                n = (idxPTmp + lo)[inc];


                                while (true) {
                                    // Values equal to the pivot stop both scans, so runs of equal
                                    // values get swapped across and split between both sides
                                    // instead of piling onto one.
                                    do {
                                        j1 = j1 + inc;
                                    } while (vecTmp[j1] > a);


                                    do {
                                        j = j - inc;
                                    } while (vecTmp[j] < a);

                                    // Crossed scans finish the partition: positions up to j hold
                                    // values >= pivot, and positions from j1 on hold values <=
                                    // pivot.
                                    if (j < j1) {
                                        break;
                                    }

                                    // Value and index are swapped together so that each index
                                    // entry stays attached to its value.
                                    b = vecTmp[j1];
                                    vecTmp[j1] = vecTmp[j];
                                    vecTmp[j] = b;

                                    l = idxPTmp[j1];
                                    idxPTmp[j1] = idxPTmp[j];
                                    idxPTmp[j] = l;
                                }
                            }
                            (vecTmp + lo)[inc] = vecTmp[j];
                            // The pivot goes from lo+inc to its final slot j; the value from j
                            // goes to lo+inc, which is inside the left part, so no ordering rule
                            // is broken.
                            vecTmp[j] = a;

                            (idxPTmp + lo)[inc] = idxPTmp[j];
                            idxPTmp[j] = n;

                            // The larger side is pushed and the loop continues on the smaller one,
                            // so each range worked on is at most half its parent. Sides are
                            // compared as counts times inc. Example lo=0, hi=9, inc=1, j=3, j1=4:
                            // the right side 9-4+1=6 is at least the left side 3-0=3, so (9,4) is
                            // pushed and the loop continues on 0..2.
                            if ((hi - j1 + inc) >= (j - lo)) {
                                // The shared stack array is created on first use with 0x64 slots,
                                // which is 50 hi/lo pairs, and stays in the static field for later
                                // calls.
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                                // hi is pushed before lo because the pop reads lo first.
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = hi;
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j1;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j - inc;
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = lo;
                                lo = j1;
                            }
                        }

                        // then continue in a while loop instead of recursive call {

                        for (i = lo + inc; i <= hi; i += inc) {
                            // Insertion sort for the short range left over: each element is lifted
                            // out, and smaller values ahead of it shift one stride to the right.
                            // Stopping at a >= b leaves equal values in their current order, and
                            // their indices with them.
                            b = vecTmp[i];
                            f = idxPTmp[i];

                            // When j steps past lo, the write after this loop lands at position
                            // lo.
                            for (j = i - inc; j >= lo; j -= inc) {
                                a = vecTmp[j];
                                if (a >= b) {
                                    break;
                                }
                                (vecTmp + j)[inc] = a;
                                (idxPTmp + j)[inc] = idxPTmp[j];
                            }
                            (vecTmp + j)[inc] = b;
                            (idxPTmp + j)[inc] = f;
                        }

                        // Pops the next pending range; a popped range may still be long, in which
                        // case the partition loop splits it again. An empty stack means every
                        // range is done.
                        if (s_quickSortStackPos >= 0) {
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else {
                            break;
                        }
                        // } return to while loop instead of recursive call
                    }
                }
            }
        }



        /// <summary>
        /// Sorts vecP ascending over positions lo, lo+inc, ..., hi in place with the same
        /// partition-and-stack scheme but without an index array. Pending ranges go into an array
        /// taken from ILMemoryPool, sized at twice s_maxSafeQuicksortRecursionDepth, instead of
        /// into s_quickSortStackMT.
        /// </summary>
        public static unsafe void QuickSortAscST(Int64[] vecP, Int32 lo, Int32 hi, Int32 inc)
        {
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Only the whole array length is checked; lo and hi are checked only by the debug
            // assertions above.
            if (vecP.Length < 2) return;
            Int32 o, i, j;
            Int64 a, b, c;

            // allocate memory here. the stack should never become deeper then 
            // (ld N) * 2 where N equals the number of elements in the vector. 
            Int32[] quickSortStackST = (Int32[])ILMemoryPool.Pool.New<Int32>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // The counter is still the shared static field, even though the stack array itself is
            // local.
            s_quickSortStackPos = -1;

            fixed (Int64* vecTmp = vecP) {
                while (true) {
                    // Ranges spanning at least s_minimumQuicksortLength strides are split, and
                    // shorter ones go straight to insertion sort.
                    while ((hi - lo) >= Settings.s_minimumQuicksortLength * inc) {
                        o = hi;

                        // Here b, c and a hold the values at lo, middle and hi; the letters differ
                        // from the IDX overloads.
                        b = vecTmp[lo];
                        j = lo + (hi - lo) / inc / 2 * inc;
                        c = vecTmp[j];
                        a = vecTmp[o];

                        // The old lo+inc value is parked in the middle slot, whose value is saved
                        // in c, so lo+inc can take the median.
                        vecTmp[j] = (vecTmp + lo)[inc];

                        // Ascending median-of-three: the smallest goes to lo, the median to lo+inc
                        // and the largest to hi. Example b=7, c=3, a=5: b>c, b>a and a>c, so 7
                        // goes to hi, 3 to lo and 5 to lo+inc.
                        if (b > c) {
                            if (b > a) {
                                if (a > c) {
                                    vecTmp[o] = b;
                                    vecTmp[lo] = c;
                                    (vecTmp + lo)[inc] = a;
                                } else {
                                    vecTmp[o] = b;
                                    vecTmp[lo] = a;
                                    (vecTmp + lo)[inc] = c;
                                }
                            } else {
                                vecTmp[lo] = c;
                                (vecTmp + lo)[inc] = b;
                            }
                        } else {
                            if (c > a) {
                                vecTmp[o] = c;
                                if (a > b) {
                                    (vecTmp + lo)[inc] = a;
                                } else {
                                    (vecTmp + lo)[inc] = b;
                                    vecTmp[lo] = a;
                                }
                            } else {
                                (vecTmp + lo)[inc] = c;
                            }
                        }

                        // vec[lo] <= pivot and vec[hi] >= pivot now act as sentinels. The upward
                        // scan must stop by hi, and the downward scan must stop by lo+inc, where
                        // the pivot itself sits.
                        Int32 j1 = lo + inc;
                        j = hi;

                        {
                            c = (vecTmp + lo)[inc];
                            Int64 temp;

                            while (true) {
                                // Scans stop on values equal to the pivot, so duplicates are
                                // spread over both sides.
                                do {
                                    j1 = j1 + inc;
                                } while (vecTmp[j1] < c);


                                do {
                                    j = j - inc;
                                } while (vecTmp[j] > c);

                                // Once the scans cross, positions up to j are <= pivot and
                                // positions from j1 on are >= pivot.
                                if (j < j1) {
                                    break;
                                }

                                temp = vecTmp[j1];
                                vecTmp[j1] = vecTmp[j];
                                vecTmp[j] = temp;

                            }
                        }
                        (vecTmp + lo)[inc] = vecTmp[j];
                        // The pivot lands in its final slot j, and the value from j moves to
                        // lo+inc inside the left part.
                        vecTmp[j] = c;

                        // The right part holds (hi-j1+inc)/inc elements and the left part
                        // (j-lo)/inc. The larger one is pushed and the smaller one is processed
                        // next, which keeps the stack depth logarithmic.
                        if ((hi - j1 + inc) >= (j - lo)) {
                            // The pooled array is used as returned; a fixed 0x64-slot array is
                            // made only when it is null.
                            if (quickSortStackST == null) quickSortStackST = new Int32[0x00000064];
                            quickSortStackST[s_quickSortStackPos = s_quickSortStackPos + 1] = hi;
                            quickSortStackST[s_quickSortStackPos = s_quickSortStackPos + 1] = j1;
                            hi = j - inc;
                        } else {
                            if (quickSortStackST == null) quickSortStackST = new Int32[0x00000064];
                            quickSortStackST[s_quickSortStackPos = s_quickSortStackPos + 1] = j - inc;
                            quickSortStackST[s_quickSortStackPos = s_quickSortStackPos + 1] = lo;
                            lo = j1;
                        }
                    }

                    // Insertion sort finishes the short range; breaking at a <= c stops on equal
                    // values, so their order is kept.
                    for (i = lo + inc; i <= hi; i += inc) {
                        c = vecTmp[i];
                        for (j = i - inc; j >= lo; j -= inc) {
                            a = vecTmp[j];
                            if (a <= c) {
                                break;
                            }
                            (vecTmp + j)[inc] = a;
                        }
                        (vecTmp + j)[inc] = c;
                    }
                    // Pops lo, then hi, mirroring the push order; when nothing is left the sort is
                    // complete.
                    if (s_quickSortStackPos >= 0) {
                        lo = quickSortStackST[s_quickSortStackPos--];
                        hi = quickSortStackST[s_quickSortStackPos--];
                    } else {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Descending counterpart of QuickSortAscST for Int64. It uses the shared
        /// s_quickSortStackMT for pending ranges and the same sentinel partition with every
        /// comparison reversed.
        /// </summary>
        public static unsafe void QuickSortDescST(Int64[] vecP, Int32 lo, Int32 hi, Int32 inc)
        {
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;

            // Resets the shared stack counter to empty before any range is pushed.
            s_quickSortStackPos = -1;

            Int32 o, i, j;
            Int64 a, b, c;

            fixed (Int64* vecTmp = vecP) {
                while (true) {

                    // The partition loop runs while the range spans at least
                    // s_minimumQuicksortLength strides.
                    while ((hi - lo) >= Settings.s_minimumQuicksortLength * inc) {
                        o = hi;

                        b = vecTmp[lo];
                        // Midpoint on the stride grid: lo=10, hi=20, inc=2 gives 10/2=5, 5/2=2,
                        // 2*2=4, so j=14.
                        j = lo + (hi - lo) / inc / 2 * inc;
                        c = vecTmp[j];
                        a = vecTmp[o];

                        vecTmp[j] = (vecTmp + lo)[inc];

                        // Descending median-of-three with b, c and a taken from lo, middle and hi.
                        // Example b=1, c=8, a=4: b<c, b<a and a<c, so 8 goes to lo, 4 to lo+inc
                        // and 1 to hi.
                        if (b < c) {
                            if (b < a) {
                                if (a < c) {
                                    vecTmp[o] = b;
                                    vecTmp[lo] = c;
                                    (vecTmp + lo)[inc] = a;
                                } else {
                                    vecTmp[lo] = a;
                                    (vecTmp + lo)[inc] = c;
                                    vecTmp[o] = b;
                                }
                            } else {
                                vecTmp[lo] = c;
                                (vecTmp + lo)[inc] = b;
                            }
                        } else {
                            if (c < a) {
                                vecTmp[o] = c;
                                if (a < b) {
                                    (vecTmp + lo)[inc] = a;
                                } else {
                                    (vecTmp + lo)[inc] = b;
                                    vecTmp[lo] = a;
                                }
                            } else {
                                (vecTmp + lo)[inc] = c;
                            }
                        }



                        Int32 j1 = j1 = lo + inc;
                        j = hi;


                        {
                            // With vec[lo] >= pivot and vec[hi] <= pivot, both scans are bounded
                            // without index checks.
                            c = (vecTmp + lo)[inc];

                            while (true) {
                                // The upward scan skips values greater than the pivot, and the
                                // downward scan skips smaller ones; equal values stop both.
                                do {
                                    j1 = j1 + inc;
                                } while (vecTmp[j1] > c);


                                do {
                                    j = j - inc;
                                } while (vecTmp[j] < c);

                                // Crossed scans leave values >= pivot up to j and values <= pivot
                                // from j1 on.
                                if (j < j1) {
                                    break;
                                }

                                a = vecTmp[j1];
                                vecTmp[j1] = vecTmp[j];
                                vecTmp[j] = a;

                            }
                        }
                        (vecTmp + lo)[inc] = vecTmp[j];
                        // The pivot is placed at j, its final descending position.
                        vecTmp[j] = c;

                        // The larger side is pushed and the loop continues on the smaller side, to
                        // bound the stack depth.
                        if ((hi - j1 + inc) >= (j - lo)) {
                            // The shared stack array is created lazily with 0x64 slots.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                            s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j1;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                            s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j - inc;
                            s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = lo;
                            lo = j1;
                        }
                    }

                    // Insertion sort for descending order: smaller values shift right, and the
                    // scan stops at the first value >= c.
                    for (i = lo + inc; i <= hi; i += inc) {
                        c = vecTmp[i];
                        for (j = i - inc; j >= lo; j -= inc) {
                            a = vecTmp[j];
                            if (a >= c) {
                                break;
                            }
                            (vecTmp + j)[inc] = a;
                        }
                        (vecTmp + j)[inc] = c;
                    }
                    // Resumes with the most recently pushed range, or leaves the loop when the
                    // stack is empty.
                    if (s_quickSortStackPos >= 0) {
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    } else {
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Sorts vecP ascending and permutes idxP identically, so each index stays paired with its
        /// value. Both arrays are pinned; lo and hi must be valid positions in both, and only
        /// vecP's length is checked.
        /// </summary>
        public static unsafe void QuickSortAscIDXST(Int64[] vecP, Int32[] idxP, Int32 lo, Int32 hi, Int32 inc)
        {
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;

            // Shared counter reset; this method keeps its ranges in s_quickSortStackMT.
            s_quickSortStackPos = -1;

            Int32 o, i, j, h;
            Int64 a, b, e;
            Int32 f, n, l, m;

            fixed (Int32* idxPTmp = idxP) {
                fixed (Int64* vecTmp = vecP) {
                    while (true) {
                        // Ranges shorter than s_minimumQuicksortLength strides skip partitioning
                        // and are handled by insertion sort below.
                        while ((hi - lo) >= Settings.s_minimumQuicksortLength * inc) {
                            o = hi;

                            // The middle position is rounded down to a multiple of inc from lo, so
                            // it addresses an element of the strided sequence.
                            h = lo + (hi - lo) / inc / 2 * inc;
                            a = vecTmp[lo];
                            b = vecTmp[h];
                            e = vecTmp[o];
                            n = idxPTmp[lo];
                            l = idxPTmp[h];
                            m = idxPTmp[o];

                            // The value and index at lo+inc are parked in the middle slot, whose
                            // contents are saved in b and l.
                            vecTmp[h] = (vecTmp + lo)[inc];
                            idxPTmp[h] = (idxPTmp + lo)[inc];

                            // Ascending median-of-three on values a, b, e from lo, middle and hi,
                            // with n, l, m carried along. Example a=9, b=1, e=4: a>b, a>e and e>b,
                            // so 9 goes to hi, 1 to lo and 4 to lo+inc.
                            if (a > b) {
                                if (a > e) {
                                    if (e > b) {
                                        vecTmp[o] = a;
                                        vecTmp[lo] = b;
                                        (vecTmp + lo)[inc] = e;

                                        idxPTmp[o] = n;
                                        idxPTmp[lo] = l;
                                        (idxPTmp + lo)[inc] = m;
                                    } else {
                                        vecTmp[o] = a;
                                        vecTmp[lo] = e;
                                        (vecTmp + lo)[inc] = b;

                                        idxPTmp[o] = n;
                                        idxPTmp[lo] = m;
                                        (idxPTmp + lo)[inc] = l;
                                    }
                                } else {
                                    vecTmp[lo] = b;
                                    (vecTmp + lo)[inc] = a;

                                    idxPTmp[lo] = l;
                                    (idxPTmp + lo)[inc] = n;
                                }
                            } else if (b > e) {
                                vecTmp[o] = b;
                                idxPTmp[o] = l;
                                if (e > a) {
                                    (vecTmp + lo)[inc] = e;
                                    (idxPTmp + lo)[inc] = m;
                                } else {
                                    (vecTmp + lo)[inc] = a;
                                    vecTmp[lo] = e;

                                    (idxPTmp + lo)[inc] = n;
                                    idxPTmp[lo] = m;
                                }
                            } else {
                                (vecTmp + lo)[inc] = b;
                                (idxPTmp + lo)[inc] = l;
                            }

                            // The sentinels vec[lo] <= pivot and vec[hi] >= pivot bound both
                            // scans.
                            Int32 j1 = lo + inc;
                            j = hi;

                            {
                                // The pivot value and its index are saved; lo+inc is not swapped
                                // until the final exchange.
                                a = (vecTmp + lo)[inc];
                                n = (idxPTmp + lo)[inc];

                                while (true) {

                                    // Elements equal to the pivot stop the scans, so duplicates
                                    // are swapped and divided between both sides.
                                    do {
                                        j1 = j1 + inc;
                                    } while (vecTmp[j1] < a);


                                    do {
                                        j = j - inc;
                                    } while (vecTmp[j] > a);

                                    // Crossed scans end the partition: positions up to j are <=
                                    // pivot, and from j1 on they are >= pivot.
                                    if (j < j1) {
                                        break;
                                    }

                                    // Values and indices are swapped as a pair.
                                    b = vecTmp[j1];
                                    vecTmp[j1] = vecTmp[j];
                                    vecTmp[j] = b;

                                    l = idxPTmp[j1];
                                    idxPTmp[j1] = idxPTmp[j];
                                    idxPTmp[j] = l;
                                }
                            }
                            (vecTmp + lo)[inc] = vecTmp[j];
                            // The pivot and its saved index n go to slot j, their final position.
                            vecTmp[j] = a;

                            (idxPTmp + lo)[inc] = idxPTmp[j];
                            idxPTmp[j] = n;

                            // Push the larger part and continue with the smaller, e.g. left count
                            // (j-lo)/inc=5 against right (hi-j1+inc)/inc=2 pushes the left part
                            // (j-inc, lo) and sets lo=j1.
                            if ((hi - j1 + inc) >= (j - lo)) {
                                // The shared stack array is allocated on first use with 0x64
                                // slots.
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = hi;
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j1;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j - inc;
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = lo;
                                lo = j1;
                            }
                            // then continue in while loop instead of recursive call
                        }

                        // Insertion sort moves each value together with its index; breaking on a
                        // <= b keeps equal values, and their indices, in the order the
                        // partitioning left them.
                        for (i = lo + inc; i <= hi; i += inc) {
                            b = vecTmp[i];
                            f = idxPTmp[i];
                            for (j = i - inc; j >= lo; j -= inc) {
                                a = vecTmp[j];
                                if (a <= b) {
                                    break;
                                }
                                (vecTmp + j)[inc] = a;
                                (idxPTmp + j)[inc] = idxPTmp[j];


                            }
                            (vecTmp + j)[inc] = b;
                            (idxPTmp + j)[inc] = f;
                        }

                        // Pops lo then hi, matching the push order hi then lo.
                        if (s_quickSortStackPos >= 0) {
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else {
                            break;  // from inner while (true)
                        }
                        // } return to while loop instead of recursive call
                    }
                }
            }

        }

        /// <summary>
        /// Int64 version of the descending index sort: the same median-of-three, sentinel partition
        /// and explicit stack as the UInt16 overload, applied to Int64 values with idxP permuted in
        /// step.
        /// </summary>
        public static unsafe void QuickSortDescIDXST(Int64[] vecP, Int32[] idxP, Int32 lo, Int32 hi, Int32 inc)
        {
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;

            // The shared counter is reset; pending ranges go into s_quickSortStackMT.
            s_quickSortStackPos = -1;

            Int32 o, i, j, h;
            Int64 a, b, e;
            Int32 f, n, l, m;


            fixed (Int32* idxPTmp = idxP) {
                fixed (Int64* vecTmp = vecP) {
                    while (true) {


                        // Partitions while the range spans at least s_minimumQuicksortLength
                        // strides.
                        while ((hi - lo) >= Settings.s_minimumQuicksortLength * inc) {
                            o = hi;

                            // The middle index lies on the stride grid, for example lo=0, hi=9,
                            // inc=1 gives h=4.
                            h = lo + (hi - lo) / inc / 2 * inc;
                            a = vecTmp[lo];
                            b = vecTmp[h];
                            e = vecTmp[o];
                            n = idxPTmp[lo];
                            l = idxPTmp[h];
                            m = idxPTmp[o];

                            // Frees lo+inc for the median; the middle's value and index are
                            // already saved in b and l.
                            vecTmp[h] = (vecTmp + lo)[inc];
                            idxPTmp[h] = (idxPTmp + lo)[inc];

                            // Descending median-of-three: the largest goes to lo, the median to
                            // lo+inc and the smallest to hi. Example a=6, b=2, e=4: a>=b, b<e and
                            // a>=e, so 2 and its index go to hi, 4 to lo+inc and 6 stays at lo.
                            if (a < b) {
                                if (b < e) {
                                    vecTmp[o] = a;
                                    vecTmp[lo] = e;
                                    (vecTmp + lo)[inc] = b;

                                    idxPTmp[o] = n;
                                    idxPTmp[lo] = m;
                                    (idxPTmp + lo)[inc] = l;
                                } else if (a < e) {
                                    vecTmp[lo] = b;
                                    (vecTmp + lo)[inc] = e;
                                    vecTmp[o] = a;

                                    idxPTmp[lo] = l;
                                    (idxPTmp + lo)[inc] = m;
                                    idxPTmp[o] = n;
                                } else {
                                    vecTmp[lo] = b;
                                    (vecTmp + lo)[inc] = a;

                                    idxPTmp[lo] = l;
                                    (idxPTmp + lo)[inc] = n;
                                }
                            } else if (b < e) {
                                if (a < e) {
                                    vecTmp[lo] = e;
                                    vecTmp[o] = b;
                                    (vecTmp + lo)[inc] = a;

                                    idxPTmp[lo] = m;
                                    idxPTmp[o] = l;
                                    (idxPTmp + lo)[inc] = n;
                                } else {
                                    vecTmp[o] = b;
                                    (vecTmp + lo)[inc] = e;

                                    idxPTmp[o] = l;
                                    (idxPTmp + lo)[inc] = m;
                                }
                            } else {
                                (vecTmp + lo)[inc] = b;
                                (idxPTmp + lo)[inc] = l;
                            }

                            // vec[lo] >= pivot and vec[hi] <= pivot bound both scans without index
                            // checks.
                            Int32 j1 = lo + inc;
                            j = hi;

                            {
                                // Pivot value and index are kept aside for the final placement.
                                a = (vecTmp + lo)[inc];
                                n = (idxPTmp + lo)[inc];


                                while (true) {
                                    do {
                                        j1 = j1 + inc;
                                    } while (vecTmp[j1] > a);


                                    do {
                                        j = j - inc;
                                    } while (vecTmp[j] < a);

                                    // After crossing, left positions hold values >= pivot and
                                    // right positions hold values <= pivot.
                                    if (j < j1) {
                                        break;
                                    }

                                    // Value and index are swapped together to keep them paired.
                                    b = vecTmp[j1];
                                    vecTmp[j1] = vecTmp[j];
                                    vecTmp[j] = b;

                                    l = idxPTmp[j1];
                                    idxPTmp[j1] = idxPTmp[j];
                                    idxPTmp[j] = l;
                                }
                            }
                            (vecTmp + lo)[inc] = vecTmp[j];
                            // Pivot and index n are placed at j, their final position.
                            vecTmp[j] = a;

                            (idxPTmp + lo)[inc] = idxPTmp[j];
                            idxPTmp[j] = n;

                            // The larger side is pushed so that the working range at least halves
                            // each round.
                            if ((hi - j1 + inc) >= (j - lo)) {
                                // Lazy creation of the shared 0x64-slot stack.
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = hi;
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j1;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j - inc;
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = lo;
                                lo = j1;
                            }
                            // then continue in a while loop instead of recursive call {
                        }

                        // Insertion sort for the short remainder, moving values and indices
                        // together and stopping at the first value >= b.
                        for (i = lo + inc; i <= hi; i += inc) {
                            b = vecTmp[i];
                            f = idxPTmp[i];

                            for (j = i - inc; j >= lo; j -= inc) {
                                a = vecTmp[j];
                                if (a >= b) {
                                    break;
                                }
                                (vecTmp + j)[inc] = a;
                                (idxPTmp + j)[inc] = idxPTmp[j];
                            }
                            (vecTmp + j)[inc] = b;
                            (idxPTmp + j)[inc] = f;
                        }

                        // Continues with the last pushed range until the stack is empty.
                        if (s_quickSortStackPos >= 0) {
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else {
                            break;  // from inner while (true)
                        }
                        // } return to while loop instead of recursive call
                    }
                }
            }
        }

        /// <summary>
        /// Int32 counterpart of the Int64 QuickSortAscST: ascending, no index array, with a pooled
        /// local stack array and the shared static counter.
        /// </summary>
        public static unsafe void QuickSortAscST(Int32[] vecP, Int32 lo, Int32 hi, Int32 inc)
        {
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            // Arrays with fewer than two elements are returned unchanged.
            if (vecP.Length < 2) return;
            Int32 o, i, j, a, b, c;

            // allocate memory here. the stack should never become deeper then 
            // (ld N) * 2 where N equals the number of elements in the vector. 
            Int32[] quickSortStackST = (Int32[])ILMemoryPool.Pool.New<Int32>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            // The counter is reset even though this overload stores its ranges in a local array.
            s_quickSortStackPos = -1;

            fixed (Int32* vecTmp = vecP) {
                while (true) {
                    // Each pass splits the current range until it spans fewer than
                    // s_minimumQuicksortLength strides.
                    while ((hi - lo) >= Settings.s_minimumQuicksortLength * inc) {

                        o = hi;

                        b = vecTmp[lo];
                        // Middle on the stride grid: lo=4, hi=16, inc=4 gives 12/4=3, 3/2=1,
                        // 1*4=4, so j=8.
                        j = lo + (hi - lo) / inc / 2 * inc;
                        c = vecTmp[j];
                        a = vecTmp[o];

                        // lo+inc is vacated into the middle slot, whose value is saved in c.
                        vecTmp[j] = (vecTmp + lo)[inc];

                        // Ascending median-of-three over b (lo), c (middle) and a (hi). Example
                        // b=2, c=9, a=5: b<=c and c>a, so 9 goes to hi; a>b, so 5 goes to lo+inc
                        // and 2 stays at lo.
                        if (b > c) {
                            if (b > a) {
                                if (a > c) {
                                    vecTmp[o] = b;
                                    vecTmp[lo] = c;
                                    (vecTmp + lo)[inc] = a;
                                } else {
                                    vecTmp[o] = b;
                                    vecTmp[lo] = a;
                                    (vecTmp + lo)[inc] = c;
                                }
                            } else {
                                vecTmp[lo] = c;
                                (vecTmp + lo)[inc] = b;
                            }
                        } else {
                            if (c > a) {
                                vecTmp[o] = c;
                                if (a > b) {
                                    (vecTmp + lo)[inc] = a;
                                } else {
                                    (vecTmp + lo)[inc] = b;
                                    vecTmp[lo] = a;
                                }
                            } else {
                                (vecTmp + lo)[inc] = c;
                            }
                        }

                        Int32 j1 = lo + inc;
                        j = hi;

                        {
                            // The scans rely on vec[lo] <= pivot and vec[hi] >= pivot as end
                            // markers.
                            c = (vecTmp + lo)[inc];
                            Int32 temp;

                            while (true) {
                                do {
                                    j1 = j1 + inc;
                                } while (vecTmp[j1] < c);


                                do {
                                    j = j - inc;
                                } while (vecTmp[j] > c);

                                // Crossed scans close the partition, with the pivot slot found at
                                // j.
                                if (j < j1) {
                                    break;
                                }

                                temp = vecTmp[j1];
                                vecTmp[j1] = vecTmp[j];
                                vecTmp[j] = temp;

                            }
                        }
                        (vecTmp + lo)[inc] = vecTmp[j];
                        // The pivot is stored at j, its final sorted position.
                        vecTmp[j] = c;

                        // The smaller side is worked on next and the larger is pushed, to keep the
                        // stack shallow.
                        if ((hi - j1 + inc) >= (j - lo)) {
                            // Falls back to a fixed 0x64-slot array only if the pooled one is
                            // null.
                            if (quickSortStackST == null) quickSortStackST = new Int32[0x00000064];
                            quickSortStackST[s_quickSortStackPos = s_quickSortStackPos + 1] = hi;
                            quickSortStackST[s_quickSortStackPos = s_quickSortStackPos + 1] = j1;
                            hi = j - inc;
                        } else {
                            if (quickSortStackST == null) quickSortStackST = new Int32[0x00000064];
                            quickSortStackST[s_quickSortStackPos = s_quickSortStackPos + 1] = j - inc;
                            quickSortStackST[s_quickSortStackPos = s_quickSortStackPos + 1] = lo;
                            lo = j1;
                        }
                    }

                    // Ascending insertion sort; values equal to c stop the shift, preserving their
                    // order.
                    for (i = lo + inc; i <= hi; i += inc) {
                        c = vecTmp[i];
                        for (j = i - inc; j >= lo; j -= inc) {
                            a = vecTmp[j];
                            if (a <= c) {
                                break;
                            }
                            (vecTmp + j)[inc] = a;
                        }
                        (vecTmp + j)[inc] = c;
                    }
                    // Pops the next range or finishes when none is pending.
                    if (s_quickSortStackPos >= 0) {
                        lo = quickSortStackST[s_quickSortStackPos--];
                        hi = quickSortStackST[s_quickSortStackPos--];
                    } else {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Descending Int32 sort without an index array, using the shared s_quickSortStackMT and
        /// the same scheme as the Int64 QuickSortDescST.
        /// </summary>
        public static unsafe void QuickSortDescST(Int32[] vecP, Int32 lo, Int32 hi, Int32 inc)
        {
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            // Resets the shared stack counter.
            s_quickSortStackPos = -1;

            Int32 o, i, j, a, b, c;

            fixed (Int32* vecTmp = vecP) {
                while (true) {

                    // Long ranges are partitioned, and short ones go to insertion sort.
                    while ((hi - lo) >= Settings.s_minimumQuicksortLength * inc) {
                        o = hi;

                        b = vecTmp[lo];
                        j = lo + (hi - lo) / inc / 2 * inc;
                        c = vecTmp[j];
                        a = vecTmp[o];

                        vecTmp[j] = (vecTmp + lo)[inc];

                        // Descending median-of-three over b (lo), c (middle) and a (hi): the
                        // largest goes to lo, the median to lo+inc and the smallest to hi. Example
                        // b=3, c=3, a=7: b>=c and c<a, so 3 goes to hi; a>=b, so 7 goes to lo and
                        // 3 to lo+inc.
                        if (b < c) {
                            if (b < a) {
                                if (a < c) {
                                    vecTmp[o] = b;
                                    vecTmp[lo] = c;
                                    (vecTmp + lo)[inc] = a;
                                } else {
                                    vecTmp[lo] = a;
                                    (vecTmp + lo)[inc] = c;
                                    vecTmp[o] = b;
                                }
                            } else {
                                vecTmp[lo] = c;
                                (vecTmp + lo)[inc] = b;
                            }
                        } else {
                            if (c < a) {
                                vecTmp[o] = c;
                                if (a < b) {
                                    (vecTmp + lo)[inc] = a;
                                } else {
                                    (vecTmp + lo)[inc] = b;
                                    vecTmp[lo] = a;
                                }
                            } else {
                                (vecTmp + lo)[inc] = c;
                            }
                        }



                        Int32 j1 = 0;
                        j = hi;

                        j1 = lo + inc;

                        {
                            // Pivot taken from lo+inc; vec[lo] >= pivot and vec[hi] <= pivot keep
                            // the scans inside the range.
                            c = (vecTmp + lo)[inc];

                            while (true) {
                                do {
                                    j1 = j1 + inc;
                                } while (vecTmp[j1] > c);


                                do {
                                    j = j - inc;
                                } while (vecTmp[j] < c);

                                // The scans have crossed: values >= pivot end at j and values <=
                                // pivot start at j1.
                                if (j < j1) {
                                    break;
                                }

                                a = vecTmp[j1];
                                vecTmp[j1] = vecTmp[j];
                                vecTmp[j] = a;

                            }
                        }
                        (vecTmp + lo)[inc] = vecTmp[j];
                        // The pivot moves into its final slot j.
                        vecTmp[j] = c;

                        // Push the larger side and loop on the smaller one.
                        if ((hi - j1 + inc) >= (j - lo)) {
                            // First use creates the shared 0x64-slot stack.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                            s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j1;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                            s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j - inc;
                            s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = lo;
                            lo = j1;
                        }
                    }

                    // Descending insertion sort: the shift stops at the first value >= c.
                    for (i = lo + inc; i <= hi; i += inc) {
                        c = vecTmp[i];
                        for (j = i - inc; j >= lo; j -= inc) {
                            a = vecTmp[j];
                            if (a >= c) {
                                break;
                            }
                            (vecTmp + j)[inc] = a;
                        }
                        (vecTmp + j)[inc] = c;
                    }
                    // Takes the next pending range, or ends when the stack is empty.
                    if (s_quickSortStackPos >= 0) {
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    } else {
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Int32 version of the ascending index sort: sorts vecP ascending while applying each move
        /// to idxP, with pending ranges kept in s_quickSortStackMT.
        /// </summary>
        public static unsafe void QuickSortAscIDXST(Int32[] vecP, Int32[] idxP, Int32 lo, Int32 hi, Int32 inc)
        {
            Debug.Assert(vecP != null);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
            // The shared counter is reset before partitioning starts.
            s_quickSortStackPos = -1;
            Int32 o, i, j, h, a, b, e;


            Int32 f, n, l, m;


            fixed (Int32* idxPTmp = idxP) {
                fixed (Int32* vecTmp = vecP) {
                    while (true) {
                        // The partition loop runs while the range is at least
                        // s_minimumQuicksortLength strides long.
                        while ((hi - lo) >= Settings.s_minimumQuicksortLength * inc) {
                            o = hi;

                            // The middle position is aligned to the stride so that it lies in the
                            // sequence lo, lo+inc, ..., hi.
                            h = lo + (hi - lo) / inc / 2 * inc;
                            a = vecTmp[lo];
                            b = vecTmp[h];
                            e = vecTmp[o];
                            n = idxPTmp[lo];
                            l = idxPTmp[h];
                            m = idxPTmp[o];

                            // Value and index from lo+inc move into the middle slot, whose
                            // contents are saved in b and l.
                            vecTmp[h] = (vecTmp + lo)[inc];
                            idxPTmp[h] = (idxPTmp + lo)[inc];

                            // Ascending median-of-three with indices carried along. Example a=3,
                            // b=8, e=1: a<=b and b>e, so 8 goes to hi; e<=a, so 1 goes to lo and 3
                            // to lo+inc.
                            if (a > b) {
                                if (a > e) {
                                    if (e > b) {
                                        vecTmp[o] = a;
                                        vecTmp[lo] = b;
                                        (vecTmp + lo)[inc] = e;

                                        idxPTmp[o] = n;
                                        idxPTmp[lo] = l;
                                        (idxPTmp + lo)[inc] = m;
                                    } else {
                                        vecTmp[o] = a;
                                        vecTmp[lo] = e;
                                        (vecTmp + lo)[inc] = b;

                                        idxPTmp[o] = n;
                                        idxPTmp[lo] = m;
                                        (idxPTmp + lo)[inc] = l;
                                    }
                                } else {
                                    vecTmp[lo] = b;
                                    (vecTmp + lo)[inc] = a;

                                    idxPTmp[lo] = l;
                                    (idxPTmp + lo)[inc] = n;
                                }
                            } else if (b > e) {
                                vecTmp[o] = b;
                                idxPTmp[o] = l;
                                if (e > a) {
                                    (vecTmp + lo)[inc] = e;
                                    (idxPTmp + lo)[inc] = m;
                                } else {
                                    (vecTmp + lo)[inc] = a;
                                    vecTmp[lo] = e;

                                    (idxPTmp + lo)[inc] = n;
                                    idxPTmp[lo] = m;
                                }
                            } else {
                                (vecTmp + lo)[inc] = b;
                                (idxPTmp + lo)[inc] = l;
                            }

                            Int32 j1 = lo + inc;
                            j = hi;

                            {
                                // The pivot and its index are saved; the sentinels at lo and hi
                                // bound both scans.
                                a = (vecTmp + lo)[inc];
                                n = (idxPTmp + lo)[inc];

                                while (true) {
                                    do {
                                        j1 = j1 + inc;
                                    } while (vecTmp[j1] < a);


                                    do {
                                        j = j - inc;
                                    } while (vecTmp[j] > a);

                                    // Crossed scans leave values <= pivot up to j and >= pivot
                                    // from j1 on.
                                    if (j < j1) {
                                        break;
                                    }
                                    // Values and their indices are swapped together.
                                    b = vecTmp[j1];
                                    vecTmp[j1] = vecTmp[j];
                                    vecTmp[j] = b;

                                    l = idxPTmp[j1];
                                    idxPTmp[j1] = idxPTmp[j];
                                    idxPTmp[j] = l;
                                }
                            }
                            (vecTmp + lo)[inc] = vecTmp[j];
                            // Pivot value and saved index n go to j, their final place.
                            vecTmp[j] = a;

                            (idxPTmp + lo)[inc] = idxPTmp[j];
                            idxPTmp[j] = n;

                            // The larger side is pushed, and the loop continues on the smaller
                            // one.
                            if ((hi - j1 + inc) >= (j - lo)) {
                                // The shared 0x64-slot stack is created on first use.
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = hi;
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j1;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new Int32[0x00000064];
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = j - inc;
                                s_quickSortStackMT[s_quickSortStackPos = s_quickSortStackPos + 1] = lo;
                                lo = j1;
                            }
                            // then continue in while loop instead of recursive call
                        }

                        // Insertion sort for short ranges, moving each value and its index
                        // together and stopping at the first value <= b.
                        for (i = lo + inc; i <= hi; i += inc) {
                            b = vecTmp[i];
                            f = idxPTmp[i];

                            for (j = i - inc; j >= lo; j -= inc) {
                                a = vecTmp[j];
                                if (a <= b) {
                                    break;
                                }
                                (vecTmp + j)[inc] = a;
                                (idxPTmp + j)[inc] = idxPTmp[j];
                            }
                            (vecTmp + j)[inc] = b;
                            (idxPTmp + j)[inc] = f;
                        }

                        // Pops lo then hi; an empty stack ends the sort.
                        if (s_quickSortStackPos >= 0) {
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else {
                            break;  // from inner while (true)
                        }
                        // } return to while loop instead of recursive call
                    }
                }
            }
        }
    }
}

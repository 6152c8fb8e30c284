namespace ILNumerics.Misc {
    /// <summary>
    /// Quicksort implementation for ILNumerics(!) only. Can deal with NaN elements.
    /// </summary>
    public partial class ILQuickSort {

        #region IDXS

        #region index sorting
        #region int
        /// <summary>
        /// Optimized Quicksort implementation for int values in descending order (incl. idxs), intended for ILNumerics only (handle NAN)
        /// NOTE: this Quicksort version does not deal with NaN values.
        /// </summary>
        /// <remarks>Per MSm TechReports "Engineering a Sort Function","patterns (of size 2) can be sorted only with insertion sort or with quicksort. 
        /// Quicksort is the actual winner. The merge sort can only improve if we reduce calls to insertion sorts. 
        /// We just see, how well the quicksort goes.</remarks>
        /// <param name="vecP">the vector containing the data (all elements will be reordered)</param>
        /// <param name="idxP">the vector containing the idxs (all elements will be reordered)</param>
        /// <param name="lo">lower sorting limit</param>
        /// <param name="hi">upper sorting limit</param>
        /// <param name="inc">increment for accessing array elements (for slicing)</param>
        /// <remarks>
        /// This function is called by various functions: 
        ///  - Y:idx = sort (Y, "desc");
        ///  - Y:[y, idx] = sort (Y)
        /// </remarks>
        public unsafe static void QuickSortDescIDXST(int[] vecP, int[] idxP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null);
            // The range is inclusive at both ends. Elements are visited at lo, lo + inc, lo +
            // 2*inc and so on up to hi, so hi should lie on that grid.
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // This test uses the whole array's length, not the size of the lo..hi range. A
            // one-element array is left unchanged.
            if (vecP.Length < 2)
                return;
            // The stack position is a shared static field. It is reset on every entry so that an
            // empty stack (-1) marks the end of the sort.
            s_quickSortStackPos = -1;
            int i, j, k;
            int pivot, swap;
            int pivot_idx;
            int swap_idx;
            // Both arrays are pinned for the whole sort. Every move of a value in vecP is repeated
            // at the same offset in idxP, so the index entries always stay paired with their
            // values.
            fixed (int* arrb = idxP) {
                fixed (int* arrd = vecP) {
                    while (true) {
                        // Short ranges are finished with insertion sort. For example, with a
                        // threshold of 8 and inc = 1, a range with hi - lo < 8 (up to 8 elements)
                        // is sorted directly. The median-of-three step below also needs at least
                        // three grid points (lo, lo + inc and hi) to be distinct, and this guard
                        // gives that.
                        if (hi - lo < Settings.s_minimumQuicksortLength * inc) { // -> singleton explicite sorting step
                            for (i = lo + inc; i <= hi; i += inc) {
                                pivot = arrd[i];
                                pivot_idx = arrb[i];
                                // Descending order: larger values are shifted to the front. The
                                // test stops at ">=", so equal values keep their relative order
                                // inside this small range.
                                for (j = i - inc; j >= lo; j -= inc) {
                                    if (arrd[j] >= pivot)
                                        break;
                                    arrd[j + inc] = arrd[j];
                                    arrb[j + inc] = arrb[j];
                                }
                                // If the scan ran off the front of the range, j ends at lo - inc,
                                // and this writes the held value into slot lo.
                                arrd[j + inc] = pivot;
                                arrb[j + inc] = pivot_idx;
                            }
                            // Once a range is finished, the next pending range is popped. The sort
                            // ends only when the stack is empty.
                            if (s_quickSortStackPos < 0)
                                break;
                            // Pushes store hi first and then lo, so the pops read lo first and
                            // then hi.
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else {
                            // Dividing by inc before halving keeps the middle on the stride grid.
                            // Example: lo = 0, hi = 9, inc = 3 gives 9/3 = 3, 3/2 = 1, 1*3 = 3, so
                            // j = 3.
                            j = lo + (hi - lo) / inc / 2 * inc; // Calculate middle element
                            // The three candidates are copied out first because the branches below
                            // overwrite lo, j, hi and lo + inc in different orders.
                            int vec_LO = arrd[lo];
                            int vec_J = arrd[j];
                            int vec_HI = arrd[hi];
                            int vec_LO_idx = arrb[lo];
                            int vec_J_idx = arrb[j];
                            int vec_HI_idx = arrb[hi];
                            // The value at lo + inc is parked in the middle slot. This frees lo +
                            // inc to take the median, and the parked value stays inside the range
                            // to be partitioned.
                            arrd[j] = arrd[lo + inc];
                            arrb[j] = arrb[lo + inc];
                            // Descending median of three. Afterwards arrd[lo] holds the largest of
                            // the three, arrd[lo + inc] the median, and arrd[hi] the smallest. The
                            // outer two act as sentinels that stop the scans below without bounds
                            // checks.
                            if (vec_LO < vec_J) {
                                if (vec_J < vec_HI) { // L < J < H
                                    arrd[hi] = vec_LO;
                                    arrd[lo] = vec_HI;
                                    arrd[lo + inc] = vec_J;
                                    arrb[hi] = vec_LO_idx;
                                    arrb[lo] = vec_HI_idx;
                                    arrb[lo + inc] = vec_J_idx;

                                } else if (vec_LO < vec_HI) { // L < H < J
                                    arrd[lo] = vec_J;
                                    arrd[lo + inc] = vec_HI;
                                    arrd[hi] = vec_LO;
                                    arrb[lo] = vec_J_idx;
                                    arrb[lo + inc] = vec_HI_idx;
                                    arrb[hi] = vec_LO_idx;

                                } else { // H < L < J
                                    arrd[lo] = vec_J;
                                    arrd[lo + inc] = vec_LO;
                                    arrb[lo] = vec_J_idx;
                                    arrb[lo + inc] = vec_LO_idx;
                                }
                            } else { // L >= J
                                if (vec_J < vec_HI) {
                                    if (vec_LO < vec_HI) { // H > L >= J
                                        arrd[lo] = vec_HI;
                                        arrd[hi] = vec_J;
                                        arrd[lo + inc] = vec_LO;
                                        arrb[lo] = vec_HI_idx;
                                        arrb[hi] = vec_J_idx;
                                        arrb[lo + inc] = vec_LO_idx;
                                    } else { // L >= H > J
                                        arrd[hi] = vec_J;
                                        arrd[lo + inc] = vec_HI;
                                        arrb[hi] = vec_J_idx;
                                        arrb[lo + inc] = vec_HI_idx;
                                    }
                                } else { // L >= J >= H
                                    arrd[lo + inc] = vec_J;
                                    arrb[lo + inc] = vec_J_idx;
                                }
                            }

                            // SHIFT
                            i = lo + inc;
                            j = hi;
                            pivot = arrd[lo + inc];
                            pivot_idx = arrb[lo + inc];
                            while (true) {
                                do {
                                    i = i + inc;
                                } while (arrd[i] > pivot);
                                do {
                                    j = j - inc;
                                } while (arrd[j] < pivot);
                                // When the indices have crossed, every slot before i is >= pivot
                                // and every slot after j is <= pivot.
                                if (j < i)
                                    break;

                                swap = arrd[i];
                                swap_idx = arrb[i];
                                arrd[i] = arrd[j];
                                arrd[j] = swap;
                                arrb[i] = arrb[j];
                                arrb[j] = swap_idx;
                            }
                            // The pivot moves from lo + inc to j, which is its final position.
                            // Neither partition includes it afterwards.
                            int arrd_swap = arrd[lo + inc];
                            arrd[lo + inc] = arrd[j];
                            arrd[j] = arrd_swap;
                            int arrb_swap = arrb[lo + inc];
                            arrb[lo + inc] = arrb[j];
                            arrb[j] = arrb_swap;

                            // (+) FIND LARGER SECTION
                            if (hi - i + inc >= j - lo) {
                                // The stack is created lazily on first use with 100 slots, which
                                // is room for 50 pending ranges.
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[s_quickSortStackPos += 1] = hi;
                                s_quickSortStackMT[s_quickSortStackPos += 1] = i;
                                // The loop continues with the left part, lo .. j - inc.
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[s_quickSortStackPos += 1] = j - inc;
                                s_quickSortStackMT[s_quickSortStackPos += 1] = lo;
                                // The loop continues with the right part, i .. hi. The left part
                                // is on the stack.
                                lo = i;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region short
        /// <summary>
        /// Optimized Quicksort implementation for short values in ascending order (incl. idxs), intended for ILNumerics only (handle NAN)
        /// NOTE: this Quicksort version does not deal with NaN values.
        /// </summary>
        /// <remarks>Per MSm TechReports "Engineering a Sort Function","patterns (of size 2) can be sorted only with insertion sort or with quicksort. 
        /// Quicksort is the actual winner. The merge sort can only improve if we reduce calls to insertion sorts. 
        /// We just see, how well the quicksort goes.</remarks>
        /// <param name="vecP">the vector to sort by index</param>
        /// <param name="idxP">the vector to receive the index</param>
        /// <param name="lo">lower sorting limit</param>
        /// <param name="hi">upper sorting limit</param>
        /// <param name="inc">increment for accessing array elements (for slicing)</param>
        /// <remarks>
        ///This function is called by various functions: 
        ///  - Y:idx = sort (Y, "asc");
        ///  - Y:[y, idx] = sort (Y)
        /// </remarks>
        public unsafe static void QuickSortAscIDXST(short[] vecP, int[] idxP, int lo, int hi, int inc) {

            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // The early return looks only at the array length. The bounds lo and hi are not
            // checked here.
            if (vecP.Length < 2)
                return;
            // The stack position is a shared static field and must start at -1 for every call.
            s_quickSortStackPos = -1;
            int i, j, k;
            short pivot, swap;
            int pivot_idx;
            int swap_idx;
            // The index array is permuted in lockstep with the values, so the element paired with
            // a value moves with it.
            fixed (int* arrb = idxP) {
                fixed (short* arrd = vecP) {
 #region NaN check
// no Nan checks for short                         
#endregion // NaN check
                    while (true) {
                        // Ranges below the threshold are finished by insertion sort. Larger ranges
                        // go through the median-of-three partition, which needs lo, lo + inc and
                        // hi to be distinct slots.
                        if (hi - lo < Settings.s_minimumQuicksortLength * inc) { // -> singleton explicite sorting step
                            for (i = lo + inc; i <= hi; i += inc) {
                                pivot = arrd[i];
                                pivot_idx = arrb[i];
                                for (j = i - inc; j >= lo; j -= inc) {
                                    // Ascending order: the scan stops at the first value that is
                                    // not greater, so equal values are not moved past each other.
                                    if (arrd[j] <= pivot)
                                        break;
                                    arrd[j + inc] = arrd[j];
                                    arrb[j + inc] = arrb[j];
                                }
                                // If the held value belongs at the front, j is lo - inc here and
                                // the write lands on lo.
                                arrd[j + inc] = pivot;
                                arrb[j + inc] = pivot_idx;
                            }
                            // The sort ends only when no pending ranges remain.
                            if (s_quickSortStackPos < 0)
                                break;
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else {
                            // The middle is computed in stride units so it lands on an element of
                            // the slice. Example: lo = 2, hi = 14, inc = 4 gives 12/4 = 3, 3/2 =
                            // 1, so j = 2 + 4 = 6.
                            j = lo + (hi - lo) / inc / 2 * inc; // Calculate middle element
                            short vec_LO = arrd[lo];
                            short vec_J = arrd[j];
                            short vec_HI = arrd[hi];
                            int vec_LO_idx = arrb[lo];
                            int vec_J_idx = arrb[j];
                            int vec_HI_idx = arrb[hi];
                            // The value at lo + inc is moved into the middle slot before that
                            // slot's old value is replaced. This keeps it inside the range while
                            // lo + inc receives the median.
                            arrd[j] = arrd[lo + inc];
                            arrb[j] = arrb[lo + inc];
                            // Ascending median of three. It leaves the smallest at lo, the median
                            // at lo + inc as the pivot, and the largest at hi. The ends serve as
                            // sentinels for the unchecked scans.
                            if (vec_LO > vec_J) {
                                if (vec_LO > vec_HI) {
                                    if (vec_HI > vec_J) { // L > H > J
                                        arrd[hi] = vec_LO;
                                        arrd[lo] = vec_J;
                                        arrd[lo + inc] = vec_HI;
                                        arrb[hi] = vec_LO_idx;
                                        arrb[lo] = vec_J_idx;
                                        arrb[lo + inc] = vec_HI_idx;
                                    } else { // L > J > H
                                        arrd[hi] = vec_LO;
                                        arrd[lo] = vec_HI;
                                        arrd[lo + inc] = vec_J;
                                        arrb[hi] = vec_LO_idx;
                                        arrb[lo] = vec_HI_idx;
                                        arrb[lo + inc] = vec_J_idx;
                                    }
                                } else { // H > L > J
                                    arrd[lo] = vec_J;
                                    arrd[lo + inc] = vec_LO;
                                    arrb[lo] = vec_J_idx;
                                    arrb[lo + inc] = vec_LO_idx;
                                }
                            } else { // L <= J
                                if (vec_J > vec_HI) {
                                    // Both sub-branches need J at hi, so the value is written once
                                    // here. The paired index is written separately in each
                                    // sub-branch.
                                    arrd[hi] = vec_J;
                                    if (vec_HI > vec_LO) {
                                        arrd[lo + inc] = vec_HI;
                                        arrb[hi] = vec_J_idx;
                                        arrb[lo + inc] = vec_HI_idx;
                                    } else { // H <= L
                                        arrd[lo + inc] = vec_LO;
                                        arrd[lo] = vec_HI;
                                        arrb[hi] = vec_J_idx;
                                        arrb[lo] = vec_HI_idx;
                                        arrb[lo + inc] = vec_LO_idx;
                                    }
                                } else { // L <= J <= H
                                    arrd[lo + inc] = vec_J;
                                    arrb[lo + inc] = vec_J_idx;
                                }
                            }
                            // SHIFT
                            i = lo + inc;
                            j = hi;
                            pivot = arrd[lo + inc];
                            pivot_idx = arrb[lo + inc];
                            while (true) {
                                do {
                                    i = i + inc;
                                } while (arrd[i] < pivot);
                                do {
                                    j = j - inc;
                                } while (arrd[j] > pivot);
                                if (j < i)
                                    break;

                                swap = arrd[i];
                                swap_idx = arrb[i];
                                arrd[i] = arrd[j];
                                arrd[j] = swap;
                                arrb[i] = arrb[j];
                                arrb[j] = swap_idx;
                            }
                            // The pivot swaps into slot j, its final sorted position, and is
                            // excluded from both parts.
                            short arrd_swap = arrd[lo + inc];
                            arrd[lo + inc] = arrd[j];
                            arrd[j] = arrd_swap;
                            int arrb_swap = arrb[lo + inc];
                            arrb[lo + inc] = arrb[j];
                            arrb[j] = arrb_swap;

                            // (+) FIND LARGER SECTION
                            if (hi - i + inc >= j - lo) {
                                // The stack is allocated with 100 slots on first use and then kept
                                // for later calls.
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[s_quickSortStackPos += 1] = hi;
                                s_quickSortStackMT[s_quickSortStackPos += 1] = i;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[s_quickSortStackPos += 1] = j - inc;
                                s_quickSortStackMT[s_quickSortStackPos += 1] = lo;
                                lo = i;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Optimized Quicksort implementation for short values in descending order (incl. idxs), intended for ILNumerics only (handle NAN)
        /// NOTE: this Quicksort version does not deal with NaN values.
        /// </summary>
        /// <remarks>Per MSm TechReports "Engineering a Sort Function","patterns (of size 2) can be sorted only with insertion sort or with quicksort. 
        /// Quicksort is the actual winner. The merge sort can only improve if we reduce calls to insertion sorts. 
        /// We just see, how well the quicksort goes.</remarks>
        /// <param name="vecP">the vector containing the data (all elements will be reordered)</param>
        /// <param name="idxP">the vector containing the idxs (all elements will be reordered)</param>
        /// <param name="lo">lower sorting limit</param>
        /// <param name="hi">upper sorting limit</param>
        /// <param name="inc">increment for accessing array elements (for slicing)</param>
        /// <remarks>
        /// This function is called by various functions: 
        ///  - Y:idx = sort (Y, "desc");
        ///  - Y:[y, idx] = sort (Y)
        /// </remarks>
        public unsafe static void QuickSortDescIDXST(short[] vecP, int[] idxP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Only the array length is checked. A range of a single element still reaches the loop
            // and is handled by the insertion step.
            if (vecP.Length < 2)
                return;
            s_quickSortStackPos = -1;
            int i, j, k;
            short pivot, swap;
            int pivot_idx;
            int swap_idx;
            // The value array and the index array are pinned together. Every move in one is
            // repeated in the other at the same offset.
            fixed (int* arrb = idxP) {
                fixed (short* arrd = vecP) {
 #region NaN check
// no Nan checks for short                         
#endregion // NaN check
                    while (true) {
                        // Short ranges use insertion sort. This also guarantees at least three
                        // distinct slots for the median-of-three step.
                        if (hi - lo < Settings.s_minimumQuicksortLength * inc) { // -> singleton explicite sorting step
                            for (i = lo + inc; i <= hi; i += inc) {
                                pivot = arrd[i];
                                pivot_idx = arrb[i];
                                for (j = i - inc; j >= lo; j -= inc) {
                                    // For descending order, smaller values are shifted toward hi.
                                    // The scan stops on equal values to keep their order.
                                    if (arrd[j] >= pivot)
                                        break;
                                    arrd[j + inc] = arrd[j];
                                    arrb[j + inc] = arrb[j];
                                }
                                arrd[j + inc] = pivot;
                                arrb[j + inc] = pivot_idx;
                            }
                            if (s_quickSortStackPos < 0)
                                break;
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else {
                            // The middle is computed on the stride grid. With inc = 1 this is
                            // simply lo + (hi - lo)/2.
                            j = lo + (hi - lo) / inc / 2 * inc; // Calculate middle element
                            short vec_LO = arrd[lo];
                            short vec_J = arrd[j];
                            short vec_HI = arrd[hi];
                            int vec_LO_idx = arrb[lo];
                            int vec_J_idx = arrb[j];
                            int vec_HI_idx = arrb[hi];
                            // This parks the old lo + inc value in the middle slot, so no element
                            // is lost when lo + inc takes the median.
                            arrd[j] = arrd[lo + inc];
                            arrb[j] = arrb[lo + inc];
                            // The largest of the three goes to lo and the smallest to hi. These
                            // sentinels bound both scans, since no index checks are made.
                            if (vec_LO < vec_J) {
                                if (vec_J < vec_HI) { // L < J < H
                                    arrd[hi] = vec_LO;
                                    arrd[lo] = vec_HI;
                                    arrd[lo + inc] = vec_J;
                                    arrb[hi] = vec_LO_idx;
                                    arrb[lo] = vec_HI_idx;
                                    arrb[lo + inc] = vec_J_idx;

                                } else if (vec_LO < vec_HI) { // L < H < J
                                    arrd[lo] = vec_J;
                                    arrd[lo + inc] = vec_HI;
                                    arrd[hi] = vec_LO;
                                    arrb[lo] = vec_J_idx;
                                    arrb[lo + inc] = vec_HI_idx;
                                    arrb[hi] = vec_LO_idx;

                                } else { // H < L < J
                                    arrd[lo] = vec_J;
                                    arrd[lo + inc] = vec_LO;
                                    arrb[lo] = vec_J_idx;
                                    arrb[lo + inc] = vec_LO_idx;
                                }
                            } else { // L >= J
                                if (vec_J < vec_HI) {
                                    if (vec_LO < vec_HI) { // H > L >= J
                                        arrd[lo] = vec_HI;
                                        arrd[hi] = vec_J;
                                        arrd[lo + inc] = vec_LO;
                                        arrb[lo] = vec_HI_idx;
                                        arrb[hi] = vec_J_idx;
                                        arrb[lo + inc] = vec_LO_idx;
                                    } else { // L >= H > J
                                        arrd[hi] = vec_J;
                                        arrd[lo + inc] = vec_HI;
                                        arrb[hi] = vec_J_idx;
                                        arrb[lo + inc] = vec_HI_idx;
                                    }
                                } else { // L >= J >= H
                                    arrd[lo + inc] = vec_J;
                                    arrb[lo + inc] = vec_J_idx;
                                }
                            }
                            // SHIFT
                            i = lo + inc;
                            // The scan from the right starts before hi, because hi already holds a
                            // value not greater than the pivot.
                            j = hi;
                            pivot = arrd[lo + inc];
                            pivot_idx = arrb[lo + inc];
                            while (true) {
                                do {
                                    i = i + inc;
                                } while (arrd[i] > pivot);
                                do {
                                    j = j - inc;
                                } while (arrd[j] < pivot);
                                if (j < i)
                                    break;

                                swap = arrd[i];
                                swap_idx = arrb[i];
                                arrd[i] = arrd[j];
                                arrd[j] = swap;
                                arrb[i] = arrb[j];
                                arrb[j] = swap_idx;
                            }
                            // The pivot is placed at j, its final position.
                            short arrd_swap = arrd[lo + inc];
                            arrd[lo + inc] = arrd[j];
                            arrd[j] = arrd_swap;
                            int arrb_swap = arrb[lo + inc];
                            arrb[lo + inc] = arrb[j];
                            arrb[j] = arrb_swap;

                            // (+) FIND LARGER SECTION
                            if (hi - i + inc >= j - lo) {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[s_quickSortStackPos += 1] = hi;
                                s_quickSortStackMT[s_quickSortStackPos += 1] = i;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[s_quickSortStackPos += 1] = j - inc;
                                s_quickSortStackMT[s_quickSortStackPos += 1] = lo;
                                lo = i;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region float
        /// <summary>
        /// Optimized Quicksort implementation for float values in ascending order (incl. idxs), intended for ILNumerics only (handle NAN)
        /// </summary>
        /// <remarks>Per MSm TechReports "Engineering a Sort Function","patterns (of size 2) can be sorted only with insertion sort or with quicksort. 
        /// Quicksort is the actual winner. The merge sort can only improve if we reduce calls to insertion sorts. 
        /// We just see, how well the quicksort goes.</remarks>
        /// <param name="vecP">the vector to sort by index</param>
        /// <param name="idxP">the vector to receive the index</param>
        /// <param name="lo">lower sorting limit</param>
        /// <param name="hi">upper sorting limit</param>
        /// <param name="inc">increment for accessing array elements (for slicing)</param>
        /// <remarks>
        ///This function is called by various functions: 
        ///  - Y:idx = sort (Y, "asc");
        ///  - Y:[y, idx] = sort (Y)
        /// </remarks>
        public unsafe static void QuickSortAscIDXST(float[] vecP, int[] idxP, int lo, int hi, int inc) {

            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Arrays of fewer than two elements return before the NaN handling is reached.
            if (vecP.Length < 2)
                return;
            s_quickSortStackPos = -1;
            int i, j, k;
            float pivot, swap;
            int pivot_idx;
            int swap_idx;
            // Both arrays are pinned. The NaN step and the sort reorder the indices together with
            // the values.
            fixed (int* arrb = idxP) {
                fixed (float* arrd = vecP) {
 #region NaN check
                    // The NaN step runs first because every comparison with NaN is false. A NaN in
                    // the range would break the median-of-three choice and could let the
                    // sentinel-bounded scans run past the range. hi is passed by reference, so the
                    // loop sorts whatever range the call leaves. A true result ends the sort
                    // without sorting.
                    if (checkNaNIDXAsc(lo, ref hi, inc, arrb, arrd)) return;
#endregion // NaN check
                    while (true) {
                        // Ranges below the threshold are finished by insertion sort, which also
                        // keeps the partition step from seeing fewer than three slots.
                        if (hi - lo < Settings.s_minimumQuicksortLength * inc) { // -> singleton explicite sorting step
                            for (i = lo + inc; i <= hi; i += inc) {
                                pivot = arrd[i];
                                pivot_idx = arrb[i];
                                for (j = i - inc; j >= lo; j -= inc) {
                                    // The scan stops at the first value that is not greater. This
                                    // keeps equal values in order and requires values that compare
                                    // normally.
                                    if (arrd[j] <= pivot)
                                        break;
                                    arrd[j + inc] = arrd[j];
                                    arrb[j + inc] = arrb[j];
                                }
                                arrd[j + inc] = pivot;
                                arrb[j + inc] = pivot_idx;
                            }
                            if (s_quickSortStackPos < 0)
                                break;
                            // The next pending range is popped, with lo first as it was pushed
                            // last.
                            lo = s_quickSortStackMT[s_quickSortStackPos--];
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else {
                            // The middle is computed in stride units so it always addresses an
                            // element of the slice.
                            j = lo + (hi - lo) / inc / 2 * inc; // Calculate middle element
                            float vec_LO = arrd[lo];
                            float vec_J = arrd[j];
                            float vec_HI = arrd[hi];
                            int vec_LO_idx = arrb[lo];
                            int vec_J_idx = arrb[j];
                            int vec_HI_idx = arrb[hi];
                            // This preserves the value at lo + inc by moving it to the middle slot
                            // before lo + inc is overwritten with the median.
                            arrd[j] = arrd[lo + inc];
                            arrb[j] = arrb[lo + inc];
                            // The smallest candidate goes to lo and the largest to hi. These bound
                            // the scans below. This only holds if all three compare normally.
                            if (vec_LO > vec_J) {
                                if (vec_LO > vec_HI) {
                                    if (vec_HI > vec_J) { // L > H > J
                                        arrd[hi] = vec_LO;
                                        arrd[lo] = vec_J;
                                        arrd[lo + inc] = vec_HI;
                                        arrb[hi] = vec_LO_idx;
                                        arrb[lo] = vec_J_idx;
                                        arrb[lo + inc] = vec_HI_idx;
                                    } else { // L > J > H
                                        arrd[hi] = vec_LO;
                                        arrd[lo] = vec_HI;
                                        arrd[lo + inc] = vec_J;
                                        arrb[hi] = vec_LO_idx;
                                        arrb[lo] = vec_HI_idx;
                                        arrb[lo + inc] = vec_J_idx;
                                    }
                                } else { // H > L > J
                                    arrd[lo] = vec_J;
                                    arrd[lo + inc] = vec_LO;
                                    arrb[lo] = vec_J_idx;
                                    arrb[lo + inc] = vec_LO_idx;
                                }
                            } else { // L <= J
                                if (vec_J > vec_HI) {
                                    // J is the largest of the three here, so it goes to hi in both
                                    // sub-branches. Its index is written in each sub-branch.
                                    arrd[hi] = vec_J;
                                    if (vec_HI > vec_LO) {
                                        arrd[lo + inc] = vec_HI;
                                        arrb[hi] = vec_J_idx;
                                        arrb[lo + inc] = vec_HI_idx;
                                    } else { // H <= L
                                        arrd[lo + inc] = vec_LO;
                                        arrd[lo] = vec_HI;
                                        arrb[hi] = vec_J_idx;
                                        arrb[lo] = vec_HI_idx;
                                        arrb[lo + inc] = vec_LO_idx;
                                    }
                                } else { // L <= J <= H
                                    arrd[lo + inc] = vec_J;
                                    arrb[lo + inc] = vec_J_idx;
                                }
                            }
                            // SHIFT
                            i = lo + inc;
                            j = hi;
                            pivot = arrd[lo + inc];
                            pivot_idx = arrb[lo + inc];
                            while (true) {
                                do {
                                    i = i + inc;
                                } while (arrd[i] < pivot);
                                do {
                                    j = j - inc;
                                } while (arrd[j] > pivot);
                                if (j < i)
                                    break;

                                swap = arrd[i];
                                swap_idx = arrb[i];
                                arrd[i] = arrd[j];
                                arrd[j] = swap;
                                arrb[i] = arrb[j];
                                arrb[j] = swap_idx;
                            }
                            // The pivot moves from lo + inc to slot j, its final position.
                            float arrd_swap = arrd[lo + inc];
                            arrd[lo + inc] = arrd[j];
                            arrd[j] = arrd_swap;
                            int arrb_swap = arrb[lo + inc];
                            arrb[lo + inc] = arrb[j];
                            arrb[j] = arrb_swap;

                            // (+) FIND LARGER SECTION
                            if (hi - i + inc >= j - lo) {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[s_quickSortStackPos += 1] = hi;
                                s_quickSortStackMT[s_quickSortStackPos += 1] = i;
                                hi = j - inc;
                            } else {
                                if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                                s_quickSortStackMT[s_quickSortStackPos += 1] = j - inc;
                                s_quickSortStackMT[s_quickSortStackPos += 1] = lo;
                                lo = i;
                            }
                        }
                    }
                }
            }
        }
        #endregion // float

        #endregion // index sorting

        #region values only

        #region short
        /// <summary>
        /// Optimized Quicksort implementation for short values in ascending order (just values), intended for ILNumerics only
        /// NOTE: this Quicksort version does not deal with NaN values.
        /// </summary>
        /// <param name="vecP">the vector containing the data (all elements will be reordered)</param>
        /// <param name="lo">lower sorting limit</param>
        /// <param name="hi">upper sorting limit</param>
        /// <param name="inc">increment for accessing array elements (for slicing)</param>
        /// <remarks>
        /// This function is called by various functions: 
        ///  - Y = sort (Y, "asc");
        ///  - Y = sort (Y)
        /// </remarks>
        public unsafe static void QuickSortAscST(short[] vecP, int lo, int hi, int inc) {

            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // The length check covers the whole array, not the requested range.
            if (vecP.Length < 2)
                return;
            // This overload keeps its pending ranges in a local array taken from the memory pool
            // and sized for twice the safe recursion depth. The position counter is still the
            // shared static field.
            int i, j;
            int[] s_stack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2);
            s_quickSortStackPos = -1;
            short pivot, swap;
            fixed (short* arrd = vecP) {
                while (true) {
                    // Short ranges are sorted by insertion, which also keeps the partition from
                    // seeing fewer than three slots.
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) { // -> singleton explicite sorting step
                        for (i = lo + inc; i <= hi; i += inc) {
                            pivot = arrd[i];
                            for (j = i - inc; j >= lo; j -= inc) {
                                // The scan stops at "<=", so equal values keep their order in the
                                // ascending output.
                                if (arrd[j] <= pivot)
                                    break;
                                arrd[j + inc] = arrd[j];
                            }
                            // When the value belongs at the front, j equals lo - inc here and the
                            // write fills lo.
                            arrd[j + inc] = pivot;
                        }
                        if (s_quickSortStackPos < 0)
                            break;
                        // The next range comes from the local stack, in the reverse order of the
                        // pushes.
                        lo = s_stack[s_quickSortStackPos--];
                        hi = s_stack[s_quickSortStackPos--];
                    } else {
                        // The middle is computed on the stride grid. Example: lo = 0, hi = 20, inc
                        // = 5 gives j = 10.
                        j = lo + (hi - lo) / inc / 2 * inc; // Calculate middle element
                        short vec_LO = arrd[lo];
                        short vec_J = arrd[j];
                        short vec_HI = arrd[hi];
                        // The lo + inc value moves to the middle slot so it is kept while lo + inc
                        // receives the median.
                        arrd[j] = arrd[lo + inc];
                        // The minimum of the three goes to lo, the median to lo + inc, and the
                        // maximum to hi. The outer two bound the unchecked scans.
                        if (vec_LO > vec_J) {
                            if (vec_LO > vec_HI) {
                                if (vec_HI > vec_J) { // L > H > J
                                    arrd[hi] = vec_LO;
                                    arrd[lo] = vec_J;
                                    arrd[lo + inc] = vec_HI;
                                } else { // L > J > H
                                    arrd[hi] = vec_LO;
                                    arrd[lo] = vec_HI;
                                    arrd[lo + inc] = vec_J;
                                }
                            } else { // H > L > J
                                arrd[lo] = vec_J;
                                arrd[lo + inc] = vec_LO;
                            }
                        } else { // L <= J
                            if (vec_J > vec_HI) {
                                // J is the largest here, so it is placed at hi before the
                                // remaining two are ordered.
                                arrd[hi] = vec_J;
                                if (vec_HI > vec_LO) {
                                    arrd[lo + inc] = vec_HI;
                                } else { // H <= L
                                    arrd[lo + inc] = vec_LO;
                                    arrd[lo] = vec_HI;
                                }
                            } else { // L <= J <= H
                                arrd[lo + inc] = vec_J;
                            }
                        }
                        // SHIFT
                        i = lo + inc;
                        j = hi;
                        pivot = arrd[lo + inc];
                        while (true) {
                            do {
                                i = i + inc;
                            } while (arrd[i] < pivot);
                            do {
                                j = j - inc;
                            } while (arrd[j] > pivot);
                            if (j < i)
                                break;

                            swap = arrd[i];
                            arrd[i] = arrd[j];
                            arrd[j] = swap;
                        }
                        // The pivot is swapped into j, its final position.
                        short arrd_swap = arrd[lo + inc];
                        arrd[lo + inc] = arrd[j];
                        arrd[j] = arrd_swap;

                        // (+) FIND LARGER SECTION
                        if (hi - i + inc >= j - lo) {
                            if (s_stack == null) s_stack = new int[100];
                            s_stack[s_quickSortStackPos += 1] = hi;
                            s_stack[s_quickSortStackPos += 1] = i;
                            hi = j - inc;
                        } else {
                            if (s_stack == null) s_stack = new int[100];
                            s_stack[s_quickSortStackPos += 1] = j - inc;
                            s_stack[s_quickSortStackPos += 1] = lo;
                            lo = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Optimized Quicksort implementation for short values in descending order (just values), intended for ILNumerics only
        /// NOTE: this Quicksort version does not deal with NaN values.
        /// </summary>
        /// <param name="vecP">the vector containing the data (all elements will be reordered)</param>
        /// <param name="lo">lower sorting limit</param>
        /// <param name="hi">upper sorting limit</param>
        /// <param name="inc">increment for accessing array elements (for slicing)</param>
        /// <remarks>
        /// This function is called by various functions: 
        ///  - Y = sort (Y, "desc");
        /// </remarks>
        public unsafe static void QuickSortDescST(short[] vecP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Arrays shorter than two elements return at once, whatever lo and hi are.
            if (vecP.Length < 2)
                return;
            // This overload uses the shared static stack, and its position must restart at -1 on
            // every call.
            s_quickSortStackPos = -1;
            int i, j;
            short pivot, swap;
            fixed (short* arrd = vecP) {
                while (true) {
                    // Short ranges are finished by insertion sort. Longer ranges need at least
                    // three distinct slots for the median of three.
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) { // -> singleton explicite sorting step
                        for (i = lo + inc; i <= hi; i += inc) {
                            pivot = arrd[i];
                            for (j = i - inc; j >= lo; j -= inc) {
                                // Descending order: the scan stops on a value that is not smaller,
                                // so equal values keep their order.
                                if (arrd[j] >= pivot)
                                    break;
                                arrd[j + inc] = arrd[j];
                            }
                            arrd[j + inc] = pivot;
                        }
                        if (s_quickSortStackPos < 0)
                            break;
                        // Pops read lo first because lo was pushed last.
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    } else {
                        // The middle index stays on the stride grid by dividing by inc before
                        // halving.
                        j = lo + (hi - lo) / inc / 2 * inc; // Calculate middle element
                        short vec_LO = arrd[lo];
                        short vec_J = arrd[j];
                        short vec_HI = arrd[hi];
                        // The value at lo + inc is parked in the middle slot, which frees lo + inc
                        // for the median.
                        arrd[j] = arrd[lo + inc];
                        // The largest candidate goes to lo and the smallest to hi. Both serve as
                        // sentinels for the scans.
                        if (vec_LO < vec_J) {
                            if (vec_J < vec_HI) { // L < J < H
                                arrd[hi] = vec_LO;
                                arrd[lo] = vec_HI;
                                arrd[lo + inc] = vec_J;
                            } else if (vec_LO < vec_HI) { // L < H < J
                                arrd[lo] = vec_J;
                                arrd[lo + inc] = vec_HI;
                                arrd[hi] = vec_LO;
                            } else { // H < L < J
                                arrd[lo] = vec_J;
                                arrd[lo + inc] = vec_LO;
                            }
                        } else { // L >= J
                            if (vec_J < vec_HI) {
                                if (vec_LO < vec_HI) { // H > L >= J
                                    arrd[lo] = vec_HI;
                                    arrd[hi] = vec_J;
                                    arrd[lo + inc] = vec_LO;
                                } else { // L >= H > J
                                    arrd[hi] = vec_J;
                                    arrd[lo + inc] = vec_HI;
                                }
                            } else { // L >= J >= H
                                arrd[lo + inc] = vec_J;
                            }
                        }
                        // SHIFT
                        i = lo + inc;
                        j = hi;
                        pivot = arrd[lo + inc];
                        while (true) {
                            do {
                                i = i + inc;
                            } while (arrd[i] > pivot);
                            do {
                                j = j - inc;
                            } while (arrd[j] < pivot);
                            if (j < i)
                                break;

                            swap = arrd[i];
                            arrd[i] = arrd[j];
                            arrd[j] = swap;
                        }
                        // The pivot lands at j, its final sorted position.
                        short arrd_swap = arrd[lo + inc];
                        arrd[lo + inc] = arrd[j];
                        arrd[j] = arrd_swap;

                        // (+) FIND LARGER SECTION
                        if (hi - i + inc >= j - lo) {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos += 1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos += 1] = i;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos += 1] = j - inc;
                            s_quickSortStackMT[s_quickSortStackPos += 1] = lo;
                            lo = i;
                        }
                    }
                }
            }
        }
        #endregion // short

        #region float
        /// <summary>
        /// Optimized Quicksort implementation for float values in ascending order (just values), intended for ILNumerics only (handle NAN)
        /// </summary>
        /// <remarks>Per MSm TechReports "Engineering a Sort Function","patterns (of size 2) can be sorted only with insertion sort or with quicksort. 
        /// Quicksort is the actual winner. The merge sort can only improve if we reduce calls to insertion sorts. 
        /// We just see, how well the quicksort goes.</remarks>
        /// <param name="vecP">the vector containing the data (all elements will be reordered)</param>
        /// <param name="lo">lower sorting limit</param>
        /// <param name="hi">upper sorting limit</param>
        /// <param name="inc">increment for accessing array elements (for slicing)</param>
        /// <remarks>
        ///This function is called by various functions: 
        ///  - Y = sort (Y, "asc");
        ///  - Y = sort (Y)
        /// </remarks>
        public unsafe static void QuickSortAscST(float[] vecP, int lo, int hi, int inc) {

            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // The length check covers the whole array, and it runs before the NaN step.
            if (vecP.Length < 2)
                return;
            int i, j, k;
            // The pending ranges go into a pooled local array sized for twice the safe recursion
            // depth. The position counter is the shared static field.
            int[] s_stack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth * 2 );
            s_quickSortStackPos = -1;
            float pivot, swap;
            fixed (float* optimal_arr = vecP) {
 #region NaN check
                // Comparisons with NaN are always false, so NaN values must be handled before the
                // partition. Otherwise the sentinel-bounded scans could overrun. hi is passed by
                // reference, and the loop sorts only the range it leaves. A true result ends the
                // sort.
                if (checkNaNAsc(lo, ref hi, inc, optimal_arr)) return;
#endregion // NaN check
                while (true) {
                    // Short ranges use insertion sort. This keeps three distinct slots available
                    // for the median of three.
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) { // -> singleton explicite sorting step
                        for (i = lo + inc; i <= hi; i += inc) {
                            pivot = optimal_arr[i];
                            for (j = i - inc; j >= lo; j -= inc) {
                                // The scan stops at "<=", which keeps equal values in their
                                // relative order.
                                if (optimal_arr[j] <= pivot)
                                    break;
                                optimal_arr[j + inc] = optimal_arr[j];
                            }
                            optimal_arr[j + inc] = pivot;
                        }
                        if (s_quickSortStackPos < 0)
                            break;
                        // The next range is popped from the local stack, lo first.
                        lo = s_stack[s_quickSortStackPos--];
                        hi = s_stack[s_quickSortStackPos--];
                    } else {
                        // The middle is computed in stride units. Example: lo = 1, hi = 13, inc =
                        // 2 gives 12/2 = 6, 6/2 = 3, so j = 1 + 6 = 7.
                        j = lo + (hi - lo) / inc / 2 * inc; // Calculate middle element
                        float vec_LO = optimal_arr[lo];
                        float vec_J = optimal_arr[j];
                        float vec_HI = optimal_arr[hi];
                        // The lo + inc value is moved to the middle slot so it is kept when the
                        // median is written to lo + inc.
                        optimal_arr[j] = optimal_arr[lo + inc];
                        // The smallest candidate goes to lo and the largest to hi. These bound the
                        // scans, which needs NaN-free values.
                        if (vec_LO > vec_J) {
                            if (vec_LO > vec_HI) {
                                if (vec_HI > vec_J) { // L > H > J
                                    optimal_arr[hi] = vec_LO;
                                    optimal_arr[lo] = vec_J;
                                    optimal_arr[lo + inc] = vec_HI;
                                } else { // L > J > H
                                    optimal_arr[hi] = vec_LO;
                                    optimal_arr[lo] = vec_HI;
                                    optimal_arr[lo + inc] = vec_J;
                                }
                            } else { // H > L > J
                                optimal_arr[lo] = vec_J;
                                optimal_arr[lo + inc] = vec_LO;
                            }
                        } else { // L <= J
                            if (vec_J > vec_HI) {
                                optimal_arr[hi] = vec_J;
                                if (vec_HI > vec_LO) {
                                    optimal_arr[lo + inc] = vec_HI;
                                } else { // H <= L
                                    optimal_arr[lo + inc] = vec_LO;
                                    optimal_arr[lo] = vec_HI;
                                }
                            } else { // L <= J <= H
                                optimal_arr[lo + inc] = vec_J;
                            }
                        }
                        // SHIFT
                        i = lo + inc;
                        j = hi;
                        pivot = optimal_arr[lo + inc];
                        while (true) {
                            do {
                                i = i + inc;
                            } while (optimal_arr[i] < pivot);
                            do {
                                j = j - inc;
                            } while (optimal_arr[j] > pivot);
                            if (j < i)
                                break;

                            swap = optimal_arr[i];
                            optimal_arr[i] = optimal_arr[j];
                            optimal_arr[j] = swap;
                        }
                        // The pivot is placed at j, its final position.
                        float optimal_arr_swap = optimal_arr[lo + inc];
                        optimal_arr[lo + inc] = optimal_arr[j];
                        optimal_arr[j] = optimal_arr_swap;

                        // (+) FIND LARGER SECTION
                        if (hi - i + inc >= j - lo) {
                            if (s_stack == null) s_stack = new int[100];
                            s_stack[s_quickSortStackPos += 1] = hi;
                            s_stack[s_quickSortStackPos += 1] = i;
                            hi = j - inc;
                        } else {
                            if (s_stack == null) s_stack = new int[100];
                            s_stack[s_quickSortStackPos += 1] = j - inc;
                            s_stack[s_quickSortStackPos += 1] = lo;
                            lo = i;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Optimized Quicksort implementation for float values in descending order (just values), intended for ILNumerics only (handle NAN)
        /// </summary>
        /// <remarks>Per MSm TechReports "Engineering a Sort Function","patterns (of size 2) can be sorted only with insertion sort or with quicksort. 
        /// Quicksort is the actual winner. The merge sort can only improve if we reduce calls to insertion sorts. 
        /// We just see, how well the quicksort goes.</remarks>
        /// <param name="vecP">the vector containing the data (all elements will be reordered)</param>
        /// <param name="lo">lower sorting limit</param>
        /// <param name="hi">upper sorting limit</param>
        /// <param name="inc">increment for accessing array elements (for slicing)</param>
        /// <remarks>
        /// This function is called by various functions: 
        ///  - Y = sort (Y, "desc");
        ///  - Y = sort (Y)
        /// </remarks>
        public unsafe static void QuickSortDescST(float[] vecP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // Only the array length is checked before the NaN step.
            if (vecP.Length < 2)
                return;
            // The shared static stack position is reset, because this overload pushes onto the
            // shared static stack.
            s_quickSortStackPos = -1;
            int i, j, k;
            float pivot, swap;
            fixed (float* arrd = vecP) {
 #region NaN check
                // NaN values are handled before any comparison, since a NaN compares false both
                // ways and would break the sentinels. hi is passed by reference, and the loop
                // sorts only the range left by the call. A true result ends the sort.
                if (checkNaNDesc(lo, ref hi, inc, arrd)) return;
#endregion // NaN check
                while (true) {
                    // Short ranges are finished by insertion sort.
                    if (hi - lo < Settings.s_minimumQuicksortLength * inc) { // -> singleton explicite sorting step
                        for (i = lo + inc; i <= hi; i += inc) {
                            pivot = arrd[i];
                            for (j = i - inc; j >= lo; j -= inc) {
                                // Descending order: the scan stops on a value that is not smaller,
                                // which keeps equal values in order.
                                if (arrd[j] >= pivot)
                                    break;
                                arrd[j + inc] = arrd[j];
                            }
                            arrd[j + inc] = pivot;
                        }
                        if (s_quickSortStackPos < 0)
                            break;
                        lo = s_quickSortStackMT[s_quickSortStackPos--];
                        hi = s_quickSortStackMT[s_quickSortStackPos--];
                    } else {
                        // The middle is computed in stride units so it addresses an element of the
                        // slice.
                        j = lo + (hi - lo) / inc / 2 * inc; // Calculate middle element
                        float vec_LO = arrd[lo];
                        float vec_J = arrd[j];
                        float vec_HI = arrd[hi];
                        // The value at lo + inc is parked in the middle slot before lo + inc takes
                        // the median.
                        arrd[j] = arrd[lo + inc];
                        // The largest candidate goes to lo and the smallest to hi. These bound the
                        // two scans below.
                        if (vec_LO < vec_J) {
                            if (vec_J < vec_HI) { // L < J < H
                                arrd[hi] = vec_LO;
                                arrd[lo] = vec_HI;
                                arrd[lo + inc] = vec_J;
                            } else if (vec_LO < vec_HI) { // L < H < J
                                arrd[lo] = vec_J;
                                arrd[lo + inc] = vec_HI;
                                arrd[hi] = vec_LO;
                            } else { // H < L < J
                                arrd[lo] = vec_J;
                                arrd[lo + inc] = vec_LO;
                            }
                        } else { // L >= J
                            if (vec_J < vec_HI) {
                                if (vec_LO < vec_HI) { // H > L >= J
                                    arrd[lo] = vec_HI;
                                    arrd[hi] = vec_J;
                                    arrd[lo + inc] = vec_LO;
                                } else { // L >= H > J
                                    arrd[hi] = vec_J;
                                    arrd[lo + inc] = vec_HI;
                                }
                            } else { // L >= J >= H
                                arrd[lo + inc] = vec_J;
                            }
                        }
                        // SHIFT
                        i = lo + inc;
                        j = hi;
                        pivot = arrd[lo + inc];
                        while (true) {
                            do {
                                i = i + inc;
                            } while (arrd[i] > pivot);
                            do {
                                j = j - inc;
                            } while (arrd[j] < pivot);
                            if (j < i)
                                break;

                            swap = arrd[i];
                            arrd[i] = arrd[j];
                            arrd[j] = swap;
                        }
                        // The pivot is placed at j, its final position.
                        float arrd_swap = arrd[lo + inc];
                        arrd[lo + inc] = arrd[j];
                        arrd[j] = arrd_swap;

                        // (+) FIND LARGER SECTION
                        if (hi - i + inc >= j - lo) {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos += 1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos += 1] = i;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos += 1] = j - inc;
                            s_quickSortStackMT[s_quickSortStackPos += 1] = lo;
                            lo = i;
                        }
                    }
                }
            }
        }
        #endregion
        #endregion // values only

        #endregion // IDXS

    }
}

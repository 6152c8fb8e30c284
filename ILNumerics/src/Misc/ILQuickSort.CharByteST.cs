using static System.Diagnostics.Debug;

namespace ILNumerics.Misc {
    /// <summary>
    /// Internal performance riddled collection of sorting routines adapted for ILNumerics usage.
    /// </summary>
    /// <remarks>
    /// <para>All important routines of this class are unsafe. They all are intended for internal usage only. </para>
    /// <para>Several functions of this class are templates for corresponding&#32;
    /// <see cref="O:iLNumerics.ILMath.sort">sort</see> and <see cref="O:ILNumerics.ILMath.sort_desc(``0[])">order by </see> functions.
    /// </para>
    /// <para>The QuickSortDesc() functions are variants of the standard quick sort algorithms, incorporating no recursion. They are optimized for being run in parallel mode. 
    /// <note type="caution">
    /// Each thread will need an own, thread exclusive array of shared &lt;int> values: 'shared var s_quickSortStack'
    /// </note>
    /// The IDXST* variants of the functions will sort the array provided (<paramref name="vecP"/>) and will also keep track about the relocation of the elements.
    /// This is done by providing an array (<paramref name="idxP"/>). It will be swapped equivalently during the sort process. After the sorting is finished, 
    /// <paramref name="vecP"/> will be sorted in descending order and <paramref name="idxP"/> will
    /// contain the according indices of the array before the sort process. 
    /// </para>
    /// </remarks>
    public partial class ILQuickSort {

        #region Code Template QuickSortDesc

        /// <summary>
        /// in place sorting of <see cref="complex"/> array (descending order)
        /// and simultaneusly rearanging the indices provided.
        /// </summary>
        /// <param name="vecP">array to sort in place (complex).</param>
        /// <param name="idxP">array of indices which are swapped simutaneously to <paramref name="vecP"/>. 
        /// Used to track the manipulations done to <paramref name="vecP"/> and simutanously 
        /// apply the manipulation to another array of indices.</param>
        /// <param name="lo">minimum, zero based index to sort.</param>
        /// <param name="hi">maximum, zero based index to sort.</param>
        /// <param name="inc">optional stride to apply.</param>
        /// <remarks><paramref name="idxP"/> must be at least as long as <paramref name="vecP"/>.</remarks>
        unsafe public static void QuickSortDescIDXST(complex[] vecP, int[] idxP, int lo, int hi, int inc) {
            // These checks run only in debug builds. Release builds rely on the caller to supply
            // lo >= 0, lo <= hi and a hi inside the array.
            Assert(vecP != null);
            Assert(lo <= hi);
            Assert(lo >= 0);
            // Arrays with fewer than two elements are returned unchanged even when lo and hi are
            // given.
            if (vecP.Length < 2) return;
        
            // The stack position is a shared member and is reset at the start of every call. Two
            // sorts running at the same time on the same field would corrupt each other's pending
            // ranges.
            s_quickSortStackPos = -1;
            int i, j, k, l, m, ii, jj, kk;
            // The comparisons rely on the ordering operators defined for complex. Equal keys under
            // that ordering are split between both partitions.
            complex vi, vj, vk, vtemp, vmed; // complex
            int temp;                        // index array base

                                             // allow for fast access to arrays
            fixed(int* idxPpf = idxP)
            fixed(complex* vecPpf = vecP) {

                // are the limit values correct?
                if(checkNaNIDXDesc(lo, ref hi, inc, idxPpf, vecPpf)) return;
                while(true) { // forever; in place of GOTO statement        
                    // only quicksort if number of elements exceeds the minimum
                    if(hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // ALTERNATIVE: optimal for MANY ELEMENTS
                        // less vulnerable for unsorted equal elements, but takes more time for sorted inputs
                        for(jj = lo+inc; jj <= hi; jj += inc) {
                            vj          = vecPpf[jj];
                            // The index is saved together with the value because the shifting loop
                            // overwrites its slot.
                            temp        = idxPpf[jj];
                            ii = jj - inc;
                            // ii can fall one stride below lo. The final write at ii+inc then
                            // stores the element at lo itself.
                            while (ii >= lo) { 
                                vi      = vecPpf[ii];
                                if(vi >= vj) {break;}
                                *(vecPpf + ii + inc) = vi;
                                *(idxPpf + ii + inc) = *(idxPpf + ii);
                                ii -= inc;
                            }
                            *(vecPpf + ii + inc) = vj;
                            *(idxPpf + ii + inc) = temp;
                        }

                        // value saved on stack, OR terminate if stack empty
                        if (s_quickSortStackPos >= 0) { 
                            // Popping the stored pair takes the place of a recursive call. When no
                            // pair remains, every sub range has been finished and the loop ends.
                            lo = s_quickSortStackMT[s_quickSortStackPos--]; // try to pop value of stack for further sorting.
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        }else break;
                    
                    } else { // partition using Quicksort

                        // find median value
                        j = lo + ((hi - lo) / inc / 2) * inc;
                        vi = vecPpf[lo]; // vecPpf[lo]: get startvectors (first, last, middle) and sort them before applying the real sort.
                        vj = vecPpf[j];
                        vk = vecPpf[hi];
                        // The three original indices are captured before any slot is overwritten.
                        // Each index must travel with the value it belonged to when the samples
                        // are reordered.
                        ii = idxPpf[lo];
                        jj = idxPpf[j];
                        kk = idxPpf[hi];
                        // replace startvector middle and high element with data element pointed to 
                        vecPpf[j] = vecPpf[lo + inc];
                        // The old value at lo+inc is moved into the middle slot before anything
                        // else is written. Its original slot receives the median, so no element is
                        // lost or duplicated. The index array gets the same move so each position
                        // keeps its original index.
                        idxPpf[j] = idxPpf[lo + inc];
                        // sort the initial array of elements for finding the median value
                        if(vi < vj) {  // sort them into each other
                            // The three samples are placed so that lo holds the largest, hi the
                            // smallest and lo+inc the median. The larger value at lo later stops
                            // the j scan, and the smaller value at hi stops the i scan, so the
                            // partition loop needs no bounds check.
                            if(vj < vk) { // vk > vj > vi
                                vecPpf[hi] = vi; vecPpf[lo] = vk; vecPpf[lo+inc] = vj;
                                idxPpf[hi] = ii; idxPpf[lo] = kk; idxPpf[lo+inc] = jj;
                            }else {
                                if(vi < vk) { // vj >= vk > vi
                                    vecPpf[lo] = vj; vecPpf[lo+inc] = vk; vecPpf[hi] = vi;
                                    // The smallest sample moves to hi and the largest to lo, and
                                    // the middle value vk takes the median slot.
                                    idxPpf[lo] = jj; idxPpf[lo+inc] = kk; idxPpf[hi] = ii;
                                } else { // vj > vi >= vk
                                    vecPpf[lo] = vj; vecPpf[lo+inc] = vi;
                                    idxPpf[lo] = jj; idxPpf[lo+inc] = ii;
                                }
                            }
                        }else { // vj <= vi
                            if(vj < vk) {
                                if(vi < vk) { // vk > vi >= vj
                                    vecPpf[lo] = vk; vecPpf[hi] = vj; vecPpf[lo+inc] = vi;
                                    // In this case all three samples change place, and each index
                                    // is written to the same slot as its value.
                                    idxPpf[lo] = kk; idxPpf[hi] = jj; idxPpf[lo+inc] = ii;
                                } else { // vi >= vk > vj
                                    // vi is already the largest sample and stays at lo. Only hi
                                    // and the median slot change.
                                    vecPpf[hi] = vj; vecPpf[lo+inc] = vk;
                                    idxPpf[hi] = jj; idxPpf[lo+inc] = kk;
                                }
                            } else { // vi >= vj >= vk
                                vecPpf[lo+inc] = vj;
                                idxPpf[lo+inc] = jj;
                            }
                        } 
                    
                        // Both hands start one stride outside the region they scan because every
                        // step increments or decrements before reading. The first element compared
                        // is therefore lo+2*inc on the left and hi-inc on the right.
                        i = lo+inc;
                        j = hi;       
                        // The median and its index are kept in locals. The slot at lo+inc is
                        // overwritten at the end of partitioning, and these copies are written
                        // back to position j.
                        vmed = vecPpf[lo+inc];
                        temp = idxPpf[lo+inc]; 
                        /* i and j are the left and right "hands" respectively.  
                           They start from either end of the array         */
                        while(true){ 
                            // This scan stops at any element that is not strictly greater than the
                            // median, so it also stops on equal values. Equal keys are then
                            // swapped across and split between the two sides, which keeps the
                            // partitions balanced when many values are equal.
                            do { // move up (right) the i "hand" while the elements are larger 
                                // than the median: Stop when you encounter one that is smaller 
                                // or equal to the median
                                i += inc;
                                vi = vecPpf[i];
                            }while( vi > vmed); 
                            // This scan stops at any element that is not strictly smaller than the
                            // median. The value at lo is at least the median, so j can never move
                            // below lo.
                            do { // move down ("left")  the j "hand" while the elements are 
                                // smaller than the median: Stop when you finnd one that is larger 
                                // or equal to the median
                                j -= inc;
                                vj = vecPpf[j];
                            }while(vj < vmed); 

                            // Once the hands cross, every slot left of i is on the larger side and
                            // every slot right of j is on the smaller side. The pair found in the
                            // last step is not swapped.
                            if( j < i) {
                                break; //algorithm complete
                            } else {   //they have NOT crossed yet: swap elements    
                                // The value and index from slot i are saved first because the
                                // first assignment of each pair overwrites them.
                                vtemp = vi; //complex temporarily stores swapped value 
                                jj = idxPpf[i]; //temporarily save current index
                                // swap elements
                                vecPpf[i] = vecPpf[j]; 
                                vecPpf[j] = vtemp; // apply complex swap of values

                                // apply same swap to index array
                                idxPpf[i] = idxPpf[j];
                                idxPpf[j] = jj;
                            }
                        }

                        /* the algorithm halts when the "hands" cross.  So, as SWAP(element[lo+1],element[j]) 
                           only the leftover parts are not yet in the right order: */
                        vecPpf[lo+inc] = vecPpf[j]; // reorder the position 
                        idxPpf[lo+inc] = idxPpf[j]; // reorder the index array
                        // After this write, the element at j is in its final sorted position, and
                        // the remaining work covers lo to j-inc and i to hi.
                        vecPpf[j] = vmed; //insert the original median value at the final sorting spot, making it sorted now
                        idxPpf[j] = temp; //same for the index array
                    
                        // recursive call should be done the smaller one... to avoid stack overflow...
                        if (hi-i+inc >= j-lo) {
                            // The array is created lazily with 100 slots, which holds 50 pending
                            // ranges. Each pending range uses two slots.
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            // The pair is pushed hi first and lo second, so the pop at the top of
                            // the loop reads lo first and hi second. Both sites must keep this
                            // order.
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = i;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = j-inc;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = lo;
                            lo = i;
                        }
                    }// partition
                }        
            }
        }
        #endregion Code Template QuickSortDesc

        /// <summary>
        /// This sorts the char elements from lo to hi, at stride inc, into ascending order in
        /// place. Short ranges use insertion sort, and longer ones use a median-of-three partition
        /// with an explicit stack instead of recursion.
        /// </summary>
        public static unsafe void QuickSortAscST(char[] vecP, int lo, int hi, int inc) {
            // These assertions vanish in release builds. Out-of-range limits then lead to pointer
            // access outside the pinned array.
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // An empty or single-element array is already sorted.
            if (vecP.Length < 2) return;
        
            int i, j, k; 
            // The pool array holds twice the configured safe depth because each pending range
            // occupies two entries.
            var sortstack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth << 1);
            // no locking! Every call must come from the same thread. Every thread has to do sort on its own (see SortST(), MT() & util.CallSort())

            s_quickSortStackPos = -1;
            char  vi,vj, vk, vtemp, vmed;

            fixed(char* vecPpf = vecP) {

                // The loop never exits through its condition. It stops only at the break taken
                // when the stack is empty after a short range has been finished.
                while(true) { // forever; in place of GOTO statement        
                    // only quicksort if number of elements exceeds the minimum
                    if(hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // This is an ascending insertion sort. The break on vi <= vj leaves equal
                        // elements in their original relative order within the short range.
                        for(j = lo+inc; j <= hi; j += inc) {
                            vj          = vecPpf[j];
                            i = j - inc;
                            while (i >= lo) { 
                                vi      = vecPpf[i];
                                if(vi <= vj) {break;}
                                *(vecPpf + i + inc) = vi;
                                i -= inc;
                            }
                            *(vecPpf + i + inc) = vj;
                        }

                        // value saved on stack, OR terminate if stack empty
                        if (s_quickSortStackPos >= 0) { 
                            // The pair is popped in the reverse of the push order, so lo comes out
                            // first and then hi.
                            lo = sortstack[s_quickSortStackPos--]; // try to pop value of stack for further sorting.
                            hi = sortstack[s_quickSortStackPos--];
                        } else break;
                    
                    } else { // partition using Quicksort
                    
                        // find median value
                        j = lo + ((hi - lo) / inc / 2) * inc;
                        vi = vecPpf[lo]; // vecPpf[lo]: get startvectors (first, last, middle) and sort them before applying the real sort.
                        vj = vecPpf[j];
                        vk = vecPpf[hi];
                        // replace startvector middle and high element with data element pointed to 
                        vecPpf[j] = vecPpf[lo + inc];
                        // sort the initial array of elements for finding the median value
                        if(vi > vj) {  // sort them into each other
                            // The three samples are placed in ascending order: the smallest at lo,
                            // the median at lo+inc and the largest at hi. The outer two values
                            // serve as sentinels for the partition scans below.
                            if(vi > vk) {
                                if(vk > vj) { // vi > vk > vj
                                    vecPpf[hi] = vi; vecPpf[lo] = vj; vecPpf[lo + inc] = vk;
                                }else {     // vi > vj >= vk
                                    vecPpf[hi] = vi; vecPpf[lo] = vk; vecPpf[lo + inc] = vj;
                                }
                            }else { // vk >= vi > vj
                                vecPpf[lo]     = vj; vecPpf[lo + inc] = vi;
                            }
                        }else { // vj >= vi
                            if(vj > vk) {
                                vecPpf[hi]     = vj;
                                if(vk > vi) { // vj > vk > vi
                                    vecPpf[lo + inc] = vk;
                                } else { // vj > vi >= vk
                                    vecPpf[lo + inc] = vi; vecPpf[lo] = vk;
                                }
                            } else { // vk >= vj >= vi
                                vecPpf[lo + inc] = vj;
                            }
                        } 
                    
                        i = lo + inc;
                        j = hi;       
                        vmed = vecPpf[lo + inc];
                        /* i and j are the left and right "hands" respectively.  
                           They start from either end of the array         */
                        while(true){ 
                            // The i hand stops on values at least as large as the median. The
                            // value at hi is at least that large, so the scan ends at or before
                            // hi.
                            do { // move up (right) the i "hand" while the elements are less 
                                // than the median: Stop when you encounter one that is larger 
                                // or equal to the median
                                i += inc;
                                vi = vecPpf[i];
                            } while( vi < vmed); 
                            // The j hand stops on values no larger than the median. The smallest
                            // sample sits at lo, so the scan ends at or after lo.
                            do { // move down ("left")  the j "hand" while the elements are 
                                // greater than the median: Stop when you finnd one that is smaller 
                                // or equal to the median
                                j -= inc;
                                vj = vecPpf[j];
                            }while(vj > vmed); 

                            if( j < i) {
                                break; //algorithm complete
                            } else {   //they have NOT crossed yet: swap elements    
                                vtemp = vi; //temporarily stores swapped value 
                                // swap elements
                                vecPpf[i] = vecPpf[j]; 
                                vecPpf[j] = vtemp;
                            }
                        }

                        /* the algorithm halts when the "hands" cross.  So, as SWAP(element[lo+1],element[j]) 
                           only the leftover parts are not yet in the right order: */
                        vecPpf[lo + inc] = vecPpf[j]; // reorder the position 
                        // The median fills the slot at j that was emptied by the previous line.
                        vecPpf[j] = vmed; //insert the original median value at the final sorting spot, making it sorted now
                    
                        // recursive call should be done the smaller one... to avoid stack overflow...
                        if (hi-i+inc >= j-lo) {
                            // k holds the last position of the left part, one stride below the
                            // median's final slot.
                            k = j-inc;
                            if (sortstack == null) sortstack = new int[100];
                            if((sortstack[s_quickSortStackPos=s_quickSortStackPos+1]=hi) == -2)  ; // impossible
                            if((sortstack[s_quickSortStackPos=s_quickSortStackPos+1]=i) == -2)   ; // impossible
                            hi = k;
                        } else {
                            k = j-inc;
                            if (sortstack == null) sortstack = new int[100];
                            if((sortstack[s_quickSortStackPos=s_quickSortStackPos+1]=k) == -2) ; // impossible
                            if((sortstack[s_quickSortStackPos=s_quickSortStackPos+1]=lo) == -2) ; // impossible
                            lo = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This sorts the char elements from lo to hi, at stride inc, into descending order in
        /// place. It uses the same partition and explicit stack as the ascending variant with every
        /// comparison reversed.
        /// </summary>
        public static unsafe void QuickSortDescST(char[] vecP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
        
            int i, j, k; 

            s_quickSortStackPos = -1;
            char  vi,vj, vk, vtemp, vmed;

            fixed(char* vecPpf = vecP) {

                while(true) { // forever; in place of GOTO statement        
                    // only quicksort if number of elements exceeds the minimum
                    if(hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        for(j = lo+inc; j <= hi; j += inc) {
                            vj          = vecPpf[j];
                            i = j - inc;
                            while (i >= lo) { 
                                vi      = vecPpf[i];
                                // The loop stops at the first value at least as large as vj, which
                                // gives descending order and keeps equal elements in their
                                // original order.
                                if(vi >= vj) {break;}
                                *(vecPpf + i + inc) = vi;
                                i -= inc;
                            }
                            *(vecPpf + i + inc) = vj;
                        }

                        // value saved on stack, OR terminate if stack empty
                        if (s_quickSortStackPos >= 0) { 
                            lo = s_quickSortStackMT[s_quickSortStackPos--]; // try to pop value of stack for further sorting.
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else break;
                    
                    } else { // partition using Quicksort
                    
                        // find median value
                        j = lo + ((hi - lo) / inc / 2) * inc;
                        vi = vecPpf[lo]; // vecPpf[lo]: get startvectors (first, last, middle) and sort them before applying the real sort.
                        vj = vecPpf[j];
                        vk = vecPpf[hi];
                        // replace startvector middle and high element with data element pointed to 
                        vecPpf[j] = vecPpf[lo + inc];
                        // sort the initial array of elements for finding the median value
                        if(vi < vj) {  // sort them into each other
                            // For descending order, the largest sample goes to lo, the smallest to
                            // hi and the median to lo+inc. The outer two then bound the inner
                            // scans.
                            if(vj < vk) { // vk > vj > vi
                                vecPpf[hi] = vi; vecPpf[lo] = vk; vecPpf[lo + inc] = vj;
                            }else {
                                if(vi < vk) { // vj >= vk > vi
                                    vecPpf[lo]     = vj; vecPpf[lo + inc] = vk; vecPpf[hi] = vi;
                                } else { // vj > vi >= vk
                                    vecPpf[lo]     = vj; vecPpf[lo + inc] = vi;
                                }
                            }
                        }else { // vj <= vi
                            if(vj < vk) {
                                if(vi < vk) { // vk > vi >= vj
                                    vecPpf[lo]     = vk; vecPpf[hi] = vj; vecPpf[lo + inc] = vi;
                                } else { // vi >= vk > vj
                                    vecPpf[hi]     = vj; vecPpf[lo + inc] = vk;
                                }
                            } else { // vi >= vj >= vk
                                vecPpf[lo + inc] = vj;
                            }
                        } 
                    
                        // The scan starts from the median slot on the left and from the smallest
                        // sample on the right. Neither of these two slots is read before the hands
                        // move.
                        i = lo+inc;
                        j = hi;       
                        vmed = vecPpf[lo + inc];
                        /* i and j are the left and right "hands" respectively.  
                           They start from either end of the array         */
                        while(true){ 
                            do { // move up (right) the i "hand" while the elements are larger 
                                // than the median: Stop when you encounter one that is smaller 
                                // or equal to the median
                                i += inc;
                                vi = vecPpf[i];
                            }while( vi > vmed); 
                            do { // move down ("left")  the j "hand" while the elements are 
                                // smaller than the median: Stop when you finnd one that is larger 
                                // or equal to the median
                                j -= inc;
                                vj = vecPpf[j];
                            }while(vj < vmed); 

                            if( j < i) {
                                break; //algorithm complete
                            } else {   //they have NOT crossed yet: swap elements    
                                vtemp = vi; //temporarily stores swapped value 
                                // swap elements
                                vecPpf[i] = vecPpf[j]; 
                                vecPpf[j] = vtemp;
                            }
                        }

                        /* the algorithm halts when the "hands" cross.  So, as SWAP(element[lo+1],element[j]) 
                           only the leftover parts are not yet in the right order: */
                        vecPpf[lo + inc] = vecPpf[j]; // reorder the position 
                        vecPpf[j] = vmed; //insert the original median value at the final sorting spot, making it sorted now
                    
                        // recursive call should be done the smaller one... to avoid stack overflow...
                        if (hi-i+inc >= j-lo) {
                            k = j-inc;
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = i;
                            hi = k;
                        } else {
                            k = j-inc;
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = k;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = lo;
                            lo = i;
                        }
                    }
                }
            }
        }

        #region Code Template QuickSortAscIDX

        /// <summary>
        /// This sorts chars ascending and applies every move to idxP as well. Afterwards idxP[p]
        /// holds the value that was at idxP's position of the element now at p.
        /// </summary>
        public static unsafe void QuickSortAscIDXST(char[] vecP, int[] idxP, int lo, int hi, int inc) {
            // The index array is pinned and accessed through a pointer without checks, so it must
            // reach at least as far as hi.
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            // This early return also skips the index array, which keeps whatever contents the
            // caller supplied.
            if (vecP.Length < 2) return;
        
            s_quickSortStackPos = -1;
            int i, j, k, l, m, ii, jj, kk;
            char vi, vj, vk, vtemp, vmed;
            int temp;                        // index array base

                                             // allow for fast access to arrays
            fixed(int* idxPpf = idxP)
            fixed(char* vecPpf = vecP) {

                while(true) { // forever; in place of GOTO statement        
                    // only quicksort if number of elements exceeds the minimum
                    if(hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // ALTERNATIVE: optimal for MANY ELEMENTS
                        // less vulnerable for unsorted equal elements, but takes more time for sorted inputs
                        for(jj = lo+inc; jj <= hi; jj += inc) {
                            vj          = vecPpf[jj];
                            temp        = idxPpf[jj];
                            ii = jj - inc;
                            while (ii >= lo) { 
                                vi      = vecPpf[ii];
                                // In ascending order the shift stops at a value no larger than vj.
                                // The saved index is written to the same slot as its value.
                                if(vi <= vj) {break;}
                                *(vecPpf + ii + inc) = vi;
                                *(idxPpf + ii + inc) = *(idxPpf + ii);
                                ii -= inc;
                            }
                            *(vecPpf + ii + inc) = vj;
                            *(idxPpf + ii + inc) = temp;
                        }

                        // value saved on stack, OR terminate if stack empty
                        if (s_quickSortStackPos >= 0) { 
                            // A popped pair is always a range that has not yet been sorted.
                            // Neither part ever includes the median's final slot.
                            lo = s_quickSortStackMT[s_quickSortStackPos--]; // try to pop value of stack for further sorting.
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        }else break;
                    
                    } else { // partition using Quicksort

                        // find median value
                        j = lo + ((hi - lo) / inc / 2) * inc;
                        vi = vecPpf[lo]; // vecPpf[lo]: get startvectors (first, last, middle) and sort them before applying the real sort.
                        vj = vecPpf[j];
                        vk = vecPpf[hi];
                        ii = idxPpf[lo];
                        jj = idxPpf[j];
                        kk = idxPpf[hi];
                        // replace startvector middle and high element with data element pointed to 
                        vecPpf[j] = vecPpf[lo + inc];
                        idxPpf[j] = idxPpf[lo + inc];
                        // sort the initial array of elements for finding the median value
                        if(vi > vj) {  // sort them into each other
                            // The three samples are placed so that lo holds the smallest, hi the
                            // largest and lo+inc the median. In this ascending order, the value at
                            // hi stops the i scan and the value at lo stops the j scan.
                            if(vi > vk) {
                                if(vk > vj) { // vi > vk > vj
                                    vecPpf[hi] = vi; vecPpf[lo] = vj; vecPpf[lo+inc] = vk;
                                    idxPpf[hi] = ii; idxPpf[lo] = jj; idxPpf[lo+inc] = kk;
                                }else {     // vi > vj >= vk
                                    vecPpf[hi] = vi; vecPpf[lo] = vk; vecPpf[lo+inc] = vj;
                                    idxPpf[hi] = ii; idxPpf[lo] = kk; idxPpf[lo+inc] = jj;
                                }
                            }else { // vk >= vi > vj
                                vecPpf[lo] = vj; vecPpf[lo+inc] = vi;
                                idxPpf[lo] = jj; idxPpf[lo+inc] = ii;
                            }
                        }else { // vj >= vi
                            if(vj > vk) {
                                vecPpf[hi] = vj;
                                idxPpf[hi] = jj;
                                if(vk > vi) { // vj > vk > vi
                                    vecPpf[lo+inc] = vk;
                                    idxPpf[lo+inc] = kk;
                                } else { // vj > vi >= vk
                                    vecPpf[lo+inc] = vi; vecPpf[lo] = vk;
                                    idxPpf[lo+inc] = ii; idxPpf[lo] = kk;
                                }
                            } else { // vk >= vj >= vi
                                vecPpf[lo+inc] = vj;
                                idxPpf[lo+inc] = jj;
                            }
                        } 
                    
                        // After partitioning, the slots from lo+2*inc up to j hold values no
                        // larger than the median and the slots from i to hi hold values no
                        // smaller.
                        i = lo+inc;
                        j = hi;       
                        // The median is read after the three-way sort, so it is the middle of the
                        // three samples.
                        vmed = vecPpf[lo+inc];
                        temp = idxPpf[lo+inc]; 
                        /* i and j are the left and right "hands" respectively.  
                           They start from either end of the array         */
                        while(true){ 
                            do { // move up (right) the i "hand" while the elements are less 
                                // than the median: Stop when you encounter one that is larger 
                                // or equal to the median
                                i += inc;
                                vi = vecPpf[i];
                            }while( vi < vmed); 
                            do { // move down ("left")  the j "hand" while the elements are 
                                // greater than the median: Stop when you finnd one that is smaller 
                                // or equal to the median
                                j -= inc;
                                vj = vecPpf[j];
                            }while(vj > vmed); 

                            if( j < i) {
                                break; //algorithm complete
                            } else {   //they have NOT crossed yet: swap elements    
                                vtemp = vi; //temporarily stores swapped value 
                                // Only the index needs an extra temporary here because the value
                                // at i was already captured in vi during the scan.
                                jj = idxPpf[i]; //temporarily save current index
                                // swap elements
                                vecPpf[i] = vecPpf[j]; 
                                vecPpf[j] = vtemp;

                                // apply same swap to index array
                                idxPpf[i] = idxPpf[j];
                                idxPpf[j] = jj;
                            }
                        }

                        /* the algorithm halts when the "hands" cross.  So, as SWAP(element[lo+1],element[j]) 
                           only the leftover parts are not yet in the right order: */
                        vecPpf[lo+inc] = vecPpf[j]; // reorder the position 
                        idxPpf[lo+inc] = idxPpf[j]; // reorder the index array
                        vecPpf[j] = vmed; //insert the original median value at the final sorting spot, making it sorted now
                        // The index stored with the median follows it to j, so the index array
                        // stays aligned with the values.
                        idxPpf[j] = temp; //same for the index array
                    
                        // recursive call should be done the smaller one... to avoid stack overflow...
                        if (hi-i+inc >= j-lo) {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = i;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = j-inc;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = lo;
                            lo = i;
                        }
                    }// partition
                }        
            }
        }
        #endregion Code Template QuickSortAscIDX

        #region Code Template QuickSortDesc

        /// <summary>
        /// in place sorting of <see cref="char"/> array (descending order)
        /// and simultaneusly rearanging the indices provided.
        /// </summary>
        /// <param name="vecP">array to sort in place (char).</param>
        /// <param name="idxP">array of indices which are swapped simutaneously to <paramref name="vecP"/>. 
        /// Used to track the manipulations done to <paramref name="vecP"/> and simutanously 
        /// apply the manipulation to another array of indices.</param>
        /// <param name="lo">minimum, zero based index to sort.</param>
        /// <param name="hi">maximum, zero based index to sort.</param>
        /// <param name="inc">optional stride to apply.</param>
        /// <remarks><paramref name="idxP"/> must be at least as long as <paramref name="vecP"/>.</remarks>
        unsafe public static void QuickSortDescIDXST(char[] vecP, int[] idxP, int lo, int hi, int inc) {
            // The index array must be at least as long as the value array because both are indexed
            // by the same positions.
            Assert(vecP != null);
            Assert(lo <= hi);
            Assert(lo >= 0);
            if (vecP.Length < 2) return;
        
            s_quickSortStackPos = -1;
            int i, j, k, l, m, ii, jj, kk;
            char vi, vj, vk, vtemp, vmed; // char
            int temp;                        // index array base

                                             // allow for fast access to arrays
            fixed(int* idxPpf = idxP)
            fixed(char* vecPpf = vecP) {

                while(true) { // forever; in place of GOTO statement        
                    // only quicksort if number of elements exceeds the minimum
                    if(hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // ALTERNATIVE: optimal for MANY ELEMENTS
                        // less vulnerable for unsorted equal elements, but takes more time for sorted inputs
                        for(jj = lo+inc; jj <= hi; jj += inc) {
                            vj          = vecPpf[jj];
                            temp        = idxPpf[jj];
                            ii = jj - inc;
                            while (ii >= lo) { 
                                vi      = vecPpf[ii];
                                // In descending order the shift stops at a value at least as large
                                // as vj. The index moves alongside the value at each shift.
                                if(vi >= vj) {break;}
                                *(vecPpf + ii + inc) = vi;
                                *(idxPpf + ii + inc) = *(idxPpf + ii);
                                ii -= inc;
                            }
                            *(vecPpf + ii + inc) = vj;
                            *(idxPpf + ii + inc) = temp;
                        }

                        // value saved on stack, OR terminate if stack empty
                        if (s_quickSortStackPos >= 0) { 
                            lo = s_quickSortStackMT[s_quickSortStackPos--]; // try to pop value of stack for further sorting.
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        }else break;
                    
                    } else { // partition using Quicksort

                        // find median value
                        j = lo + ((hi - lo) / inc / 2) * inc;
                        vi = vecPpf[lo]; // vecPpf[lo]: get startvectors (first, last, middle) and sort them before applying the real sort.
                        vj = vecPpf[j];
                        vk = vecPpf[hi];
                        ii = idxPpf[lo];
                        jj = idxPpf[j];
                        kk = idxPpf[hi];
                        // replace startvector middle and high element with data element pointed to 
                        vecPpf[j] = vecPpf[lo + inc];
                        idxPpf[j] = idxPpf[lo + inc];
                        // sort the initial array of elements for finding the median value
                        if(vi < vj) {  // sort them into each other
                            // The descending layout is the largest at lo, the smallest at hi and
                            // the median at lo+inc, with indices moved alongside their values.
                            if(vj < vk) { // vk > vj > vi
                                vecPpf[hi] = vi; vecPpf[lo] = vk; vecPpf[lo+inc] = vj;
                                idxPpf[hi] = ii; idxPpf[lo] = kk; idxPpf[lo+inc] = jj;
                            }else {
                                if(vi < vk) { // vj >= vk > vi
                                    vecPpf[lo] = vj; vecPpf[lo+inc] = vk; vecPpf[hi] = vi;
                                    idxPpf[lo] = jj; idxPpf[lo+inc] = kk; idxPpf[hi] = ii;
                                } else { // vj > vi >= vk
                                    vecPpf[lo] = vj; vecPpf[lo+inc] = vi;
                                    idxPpf[lo] = jj; idxPpf[lo+inc] = ii;
                                }
                            }
                        }else { // vj <= vi
                            if(vj < vk) {
                                if(vi < vk) { // vk > vi >= vj
                                    vecPpf[lo] = vk; vecPpf[hi] = vj; vecPpf[lo+inc] = vi;
                                    idxPpf[lo] = kk; idxPpf[hi] = jj; idxPpf[lo+inc] = ii;
                                } else { // vi >= vk > vj
                                    vecPpf[hi] = vj; vecPpf[lo+inc] = vk;
                                    idxPpf[hi] = jj; idxPpf[lo+inc] = kk;
                                }
                            } else { // vi >= vj >= vk
                                vecPpf[lo+inc] = vj;
                                idxPpf[lo+inc] = jj;
                            }
                        } 
                    
                        // The descending partition puts larger values on the left and smaller
                        // values on the right of the median's final slot.
                        i = lo+inc;
                        j = hi;       
                        vmed = vecPpf[lo+inc];
                        temp = idxPpf[lo+inc]; 
                        /* i and j are the left and right "hands" respectively.  
                           They start from either end of the array         */
                        while(true){ 
                            do { // move up (right) the i "hand" while the elements are larger 
                                // than the median: Stop when you encounter one that is smaller 
                                // or equal to the median
                                i += inc;
                                vi = vecPpf[i];
                            }while( vi > vmed); 
                            do { // move down ("left")  the j "hand" while the elements are 
                                // smaller than the median: Stop when you finnd one that is larger 
                                // or equal to the median
                                j -= inc;
                                vj = vecPpf[j];
                            }while(vj < vmed); 

                            if( j < i) {
                                break; //algorithm complete
                            } else {   //they have NOT crossed yet: swap elements    
                                vtemp = vi; //char temporarily stores swapped value 
                                jj = idxPpf[i]; //temporarily save current index
                                // swap elements
                                vecPpf[i] = vecPpf[j]; 
                                vecPpf[j] = vtemp; // apply char swap of values

                                // apply same swap to index array
                                idxPpf[i] = idxPpf[j];
                                idxPpf[j] = jj;
                            }
                        }

                        /* the algorithm halts when the "hands" cross.  So, as SWAP(element[lo+1],element[j]) 
                           only the leftover parts are not yet in the right order: */
                        vecPpf[lo+inc] = vecPpf[j]; // reorder the position 
                        idxPpf[lo+inc] = idxPpf[j]; // reorder the index array
                        vecPpf[j] = vmed; //insert the original median value at the final sorting spot, making it sorted now
                        idxPpf[j] = temp; //same for the index array
                    
                        // recursive call should be done the smaller one... to avoid stack overflow...
                        if (hi-i+inc >= j-lo) {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = i;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = j-inc;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = lo;
                            lo = i;
                        }
                    }// partition
                }        
            }
        }
        #endregion Code Template QuickSortDesc

        /// <summary>
        /// This sorts the byte elements from lo to hi, at stride inc, into ascending order in place
        /// without recursion.
        /// </summary>
        public static unsafe void QuickSortAscST(byte[] vecP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
        
            int i, j, k; 
            var sortstack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth << 1);
            // no locking! Every call must come from the same thread. Every thread has to do sort on its own (see SortST(), MT() & util.CallSort())

            s_quickSortStackPos = -1;
            byte  vi,vj, vk, vtemp, vmed;

            fixed(byte* vecPpf = vecP) {

                while(true) { // forever; in place of GOTO statement        
                    // only quicksort if number of elements exceeds the minimum
                    if(hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        for(j = lo+inc; j <= hi; j += inc) {
                            vj          = vecPpf[j];
                            i = j - inc;
                            while (i >= lo) { 
                                vi      = vecPpf[i];
                                if(vi <= vj) {break;}
                                *(vecPpf + i + inc) = vi;
                                i -= inc;
                            }
                            *(vecPpf + i + inc) = vj;
                        }

                        // value saved on stack, OR terminate if stack empty
                        if (s_quickSortStackPos >= 0) { 
                            lo = sortstack[s_quickSortStackPos--]; // try to pop value of stack for further sorting.
                            hi = sortstack[s_quickSortStackPos--];
                        } else break;
                    
                    } else { // partition using Quicksort
                    
                        // find median value
                        j = lo + ((hi - lo) / inc / 2) * inc;
                        vi = vecPpf[lo]; // vecPpf[lo]: get startvectors (first, last, middle) and sort them before applying the real sort.
                        vj = vecPpf[j];
                        vk = vecPpf[hi];
                        // replace startvector middle and high element with data element pointed to 
                        vecPpf[j] = vecPpf[lo + inc];
                        // sort the initial array of elements for finding the median value
                        if(vi > vj) {  // sort them into each other
                            // The layout matches the char variant: smallest at lo, median at
                            // lo+inc, largest at hi. The outer two act as scan sentinels.
                            if(vi > vk) {
                                if(vk > vj) { // vi > vk > vj
                                    vecPpf[hi] = vi; vecPpf[lo] = vj; vecPpf[lo + inc] = vk;
                                }else {     // vi > vj >= vk
                                    vecPpf[hi] = vi; vecPpf[lo] = vk; vecPpf[lo + inc] = vj;
                                }
                            }else { // vk >= vi > vj
                                vecPpf[lo]     = vj; vecPpf[lo + inc] = vi;
                            }
                        }else { // vj >= vi
                            if(vj > vk) {
                                vecPpf[hi]     = vj;
                                if(vk > vi) { // vj > vk > vi
                                    vecPpf[lo + inc] = vk;
                                } else { // vj > vi >= vk
                                    vecPpf[lo + inc] = vi; vecPpf[lo] = vk;
                                }
                            } else { // vk >= vj >= vi
                                vecPpf[lo + inc] = vj;
                            }
                        } 
                    
                        // The j hand starts at hi and reads hi-inc first. The largest sample at hi
                        // already lies on the correct side.
                        i = lo + inc;
                        j = hi;       
                        vmed = vecPpf[lo + inc];
                        /* i and j are the left and right "hands" respectively.  
                           They start from either end of the array         */
                        while(true){ 
                            do { // move up (right) the i "hand" while the elements are less 
                                // than the median: Stop when you encounter one that is larger 
                                // or equal to the median
                                i += inc;
                                vi = vecPpf[i];
                            } while( vi < vmed); 
                            do { // move down ("left")  the j "hand" while the elements are 
                                // greater than the median: Stop when you finnd one that is smaller 
                                // or equal to the median
                                j -= inc;
                                vj = vecPpf[j];
                            }while(vj > vmed); 

                            if( j < i) {
                                break; //algorithm complete
                            } else {   //they have NOT crossed yet: swap elements    
                                vtemp = vi; //byte temporarily stores swapped value 
                                // swap elements
                                vecPpf[i] = vecPpf[j]; 
                                vecPpf[j] = vtemp; // apply byte swap of values
                            }
                        }

                        /* the algorithm halts when the "hands" cross.  So, as SWAP(element[lo+1],element[j]) 
                           only the leftover parts are not yet in the right order: */
                        vecPpf[lo + inc] = vecPpf[j]; // reorder the position 
                        // Both slots are rewritten so that lo+inc holds the element from j and j
                        // holds the median.
                        vecPpf[j] = vmed; //insert the original median value at the final sorting spot, making it sorted now
                    
                        // recursive call should be done the smaller one... to avoid stack overflow...
                        if (hi-i+inc >= j-lo) {
                            k = j-inc;
                            if (sortstack == null) sortstack = new int[100];
                            if((sortstack[s_quickSortStackPos=s_quickSortStackPos+1]=hi) == -2)  ; // impossible
                            if((sortstack[s_quickSortStackPos=s_quickSortStackPos+1]=i) == -2)   ; // impossible
                            hi = k;
                        } else {
                            k = j-inc;
                            if (sortstack == null) sortstack = new int[100];
                            if((sortstack[s_quickSortStackPos=s_quickSortStackPos+1]=k) == -2) ; // impossible
                            if((sortstack[s_quickSortStackPos=s_quickSortStackPos+1]=lo) == -2) ; // impossible
                            lo = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This sorts the byte elements from lo to hi, at stride inc, into descending order in
        /// place.
        /// </summary>
        public static unsafe void QuickSortDescST(byte[] vecP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
        
            int i, j, k; 

            s_quickSortStackPos = -1;
            byte  vi,vj, vk, vtemp, vmed;

            fixed(byte* vecPpf = vecP) {

                while(true) { // forever; in place of GOTO statement        
                    // only quicksort if number of elements exceeds the minimum
                    if(hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        for(j = lo+inc; j <= hi; j += inc) {
                            vj          = vecPpf[j];
                            i = j - inc;
                            while (i >= lo) { 
                                vi      = vecPpf[i];
                                // The loop breaks on values at least as large as vj, so equal
                                // elements keep their original relative order in the descending
                                // result.
                                if(vi >= vj) {break;}
                                *(vecPpf + i + inc) = vi;
                                i -= inc;
                            }
                            *(vecPpf + i + inc) = vj;
                        }

                        // value saved on stack, OR terminate if stack empty
                        if (s_quickSortStackPos >= 0) { 
                            lo = s_quickSortStackMT[s_quickSortStackPos--]; // try to pop value of stack for further sorting.
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        } else break;
                    
                    } else { // partition using Quicksort
                    
                        // find median value
                        j = lo + ((hi - lo) / inc / 2) * inc;
                        vi = vecPpf[lo]; // vecPpf[lo]: get startvectors (first, last, middle) and sort them before applying the real sort.
                        vj = vecPpf[j];
                        vk = vecPpf[hi];
                        // replace startvector middle and high element with data element pointed to 
                        vecPpf[j] = vecPpf[lo + inc];
                        // sort the initial array of elements for finding the median value
                        if(vi < vj) {  // sort them into each other
                            // For descending order, the largest sample goes to lo, the smallest to
                            // hi and the median to lo+inc. These end values keep the inner scans
                            // inside the range.
                            if(vj < vk) { // vk > vj > vi
                                vecPpf[hi] = vi; vecPpf[lo] = vk; vecPpf[lo + inc] = vj;
                            }else {
                                if(vi < vk) { // vj >= vk > vi
                                    vecPpf[lo]     = vj; vecPpf[lo + inc] = vk; vecPpf[hi] = vi;
                                } else { // vj > vi >= vk
                                    vecPpf[lo]     = vj; vecPpf[lo + inc] = vi;
                                }
                            }
                        }else { // vj <= vi
                            if(vj < vk) {
                                if(vi < vk) { // vk > vi >= vj
                                    vecPpf[lo]     = vk; vecPpf[hi] = vj; vecPpf[lo + inc] = vi;
                                } else { // vi >= vk > vj
                                    vecPpf[hi]     = vj; vecPpf[lo + inc] = vk;
                                }
                            } else { // vi >= vj >= vk
                                vecPpf[lo + inc] = vj;
                            }
                        } 
                    
                        // i and j begin at the median slot and at the smallest sample, and each
                        // moves one stride before its first comparison.
                        i = lo+inc;
                        j = hi;       
                        vmed = vecPpf[lo + inc];
                        /* i and j are the left and right "hands" respectively.  
                           They start from either end of the array         */
                        while(true){ 
                            do { // move up (right) the i "hand" while the elements are larger 
                                // than the median: Stop when you encounter one that is smaller 
                                // or equal to the median
                                i += inc;
                                vi = vecPpf[i];
                            }while( vi > vmed); 
                            do { // move down ("left")  the j "hand" while the elements are 
                                // smaller than the median: Stop when you finnd one that is larger 
                                // or equal to the median
                                j -= inc;
                                vj = vecPpf[j];
                            }while(vj < vmed); 

                            if( j < i) {
                                break; //algorithm complete
                            } else {   //they have NOT crossed yet: swap elements    
                                vtemp = vi; //byte temporarily stores swapped value 
                                // swap elements
                                vecPpf[i] = vecPpf[j]; 
                                vecPpf[j] = vtemp; // apply byte swap of values
                            }
                        }

                        /* the algorithm halts when the "hands" cross.  So, as SWAP(element[lo+1],element[j]) 
                           only the leftover parts are not yet in the right order: */
                        vecPpf[lo + inc] = vecPpf[j]; // reorder the position 
                        vecPpf[j] = vmed; //insert the original median value at the final sorting spot, making it sorted now
                    
                        // recursive call should be done the smaller one... to avoid stack overflow...
                        if (hi-i+inc >= j-lo) {
                            k = j-inc;
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = i;
                            hi = k;
                        } else {
                            k = j-inc;
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = k;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = lo;
                            lo = i;
                        }
                    }
                }
            }
        }

        #region Code Template QuickSortAscIDX

        /// <summary>
        /// This sorts bytes ascending and moves the entries of idxP alongside, so the caller can
        /// tell where each sorted byte came from.
        /// </summary>
        public static unsafe void QuickSortAscIDXST(byte[] vecP, int[] idxP, int lo, int hi, int inc) {
            System.Diagnostics.Debug.Assert(vecP != null);
            System.Diagnostics.Debug.Assert(lo <= hi);
            System.Diagnostics.Debug.Assert(lo >= 0);
            if (vecP.Length < 2) return;
        
            s_quickSortStackPos = -1;
            int i, j, k, l, m, ii, jj, kk;
            byte vi, vj, vk, vtemp, vmed;
            int temp;                        // index array base

                                             // allow for fast access to arrays
            fixed(int* idxPpf = idxP)
            fixed(byte* vecPpf = vecP) {

                while(true) { // forever; in place of GOTO statement        
                    // only quicksort if number of elements exceeds the minimum
                    if(hi - lo < Settings.s_minimumQuicksortLength * inc) {

                        // ALTERNATIVE: optimal for MANY ELEMENTS
                        // less vulnerable for unsorted equal elements, but takes more time for sorted inputs
                        for(jj = lo+inc; jj <= hi; jj += inc) {
                            // The value and index at jj are lifted out before the loop shifts
                            // larger elements into their slots.
                            vj          = vecPpf[jj];
                            temp        = idxPpf[jj];
                            ii = jj - inc;
                            while (ii >= lo) { 
                                vi      = vecPpf[ii];
                                // The loop stops at the first value not greater than vj, which
                                // keeps equal values in their original relative order within the
                                // short range.
                                if(vi <= vj) {break;}
                                *(vecPpf + ii + inc) = vi;
                                *(idxPpf + ii + inc) = *(idxPpf + ii);
                                ii -= inc;
                            }
                            *(vecPpf + ii + inc) = vj;
                            *(idxPpf + ii + inc) = temp;
                        }

                        // value saved on stack, OR terminate if stack empty
                        if (s_quickSortStackPos >= 0) { 
                            // When the stack position is below zero, no pending range remains and
                            // the outer loop ends.
                            lo = s_quickSortStackMT[s_quickSortStackPos--]; // try to pop value of stack for further sorting.
                            hi = s_quickSortStackMT[s_quickSortStackPos--];
                        }else break;
                    
                    } else { // partition using Quicksort

                        // find median value
                        j = lo + ((hi - lo) / inc / 2) * inc;
                        vi = vecPpf[lo]; // vecPpf[lo]: get startvectors (first, last, middle) and sort them before applying the real sort.
                        vj = vecPpf[j];
                        vk = vecPpf[hi];
                        ii = idxPpf[lo];
                        jj = idxPpf[j];
                        kk = idxPpf[hi];
                        // replace startvector middle and high element with data element pointed to 
                        vecPpf[j] = vecPpf[lo + inc];
                        idxPpf[j] = idxPpf[lo + inc];
                        // sort the initial array of elements for finding the median value
                        if(vi > vj) {  // sort them into each other
                            // The ascending layout is the smallest at lo, the largest at hi and
                            // the median at lo+inc, with indices moved alongside their values.
                            if(vi > vk) {
                                if(vk > vj) { // vi > vk > vj
                                    vecPpf[hi] = vi; vecPpf[lo] = vj; vecPpf[lo+inc] = vk;
                                    idxPpf[hi] = ii; idxPpf[lo] = jj; idxPpf[lo+inc] = kk;
                                }else {     // vi > vj >= vk
                                    vecPpf[hi] = vi; vecPpf[lo] = vk; vecPpf[lo+inc] = vj;
                                    idxPpf[hi] = ii; idxPpf[lo] = kk; idxPpf[lo+inc] = jj;
                                }
                            }else { // vk >= vi > vj
                                vecPpf[lo] = vj; vecPpf[lo+inc] = vi;
                                idxPpf[lo] = jj; idxPpf[lo+inc] = ii;
                            }
                        }else { // vj >= vi
                            if(vj > vk) {
                                vecPpf[hi] = vj;
                                idxPpf[hi] = jj;
                                if(vk > vi) { // vj > vk > vi
                                    vecPpf[lo+inc] = vk;
                                    idxPpf[lo+inc] = kk;
                                } else { // vj > vi >= vk
                                    vecPpf[lo+inc] = vi; vecPpf[lo] = vk;
                                    idxPpf[lo+inc] = ii; idxPpf[lo] = kk;
                                }
                            } else { // vk >= vj >= vi
                                vecPpf[lo+inc] = vj;
                                idxPpf[lo+inc] = jj;
                            }
                        } 
                    
                        // The i hand starts at lo+inc, which holds the median, and its first read
                        // is at lo+2*inc. The smallest sample at lo is never revisited.
                        i = lo+inc;
                        j = hi;       
                        vmed = vecPpf[lo+inc];
                        temp = idxPpf[lo+inc]; 
                        /* i and j are the left and right "hands" respectively.  
                           They start from either end of the array         */
                        while(true){ 
                            do { // move up (right) the i "hand" while the elements are less 
                                // than the median: Stop when you encounter one that is larger 
                                // or equal to the median
                                i += inc;
                                vi = vecPpf[i];
                            }while( vi < vmed); 
                            do { // move down ("left")  the j "hand" while the elements are 
                                // greater than the median: Stop when you finnd one that is smaller 
                                // or equal to the median
                                j -= inc;
                                vj = vecPpf[j];
                            }while(vj > vmed); 

                            if( j < i) {
                                break; //algorithm complete
                            } else {   //they have NOT crossed yet: swap elements    
                                vtemp = vi; //byte temporarily stores swapped value 
                                jj = idxPpf[i]; //temporarily save current index
                                // swap elements
                                vecPpf[i] = vecPpf[j]; 
                                vecPpf[j] = vtemp; // apply byte swap of values

                                // apply same swap to index array
                                idxPpf[i] = idxPpf[j];
                                idxPpf[j] = jj;
                            }
                        }

                        /* the algorithm halts when the "hands" cross.  So, as SWAP(element[lo+1],element[j]) 
                           only the leftover parts are not yet in the right order: */
                        vecPpf[lo+inc] = vecPpf[j]; // reorder the position 
                        idxPpf[lo+inc] = idxPpf[j]; // reorder the index array
                        // The median and its index are written back together, so the index array
                        // mirrors the value order.
                        vecPpf[j] = vmed; //insert the original median value at the final sorting spot, making it sorted now
                        idxPpf[j] = temp; //same for the index array
                    
                        // recursive call should be done the smaller one... to avoid stack overflow...
                        if (hi-i+inc >= j-lo) {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = hi;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = i;
                            hi = j - inc;
                        } else {
                            if (s_quickSortStackMT == null) s_quickSortStackMT = new int[100];
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = j-inc;
                            s_quickSortStackMT[s_quickSortStackPos=s_quickSortStackPos+1] = lo;
                            lo = i;
                        }
                    }// partition
                }        
            }
        }
        #endregion Code Template QuickSortAscIDX
    }
}



namespace ILNumerics.Misc
{
    using System.Diagnostics;
    using System.Security;
    using System.Threading;

    using fcomplex = ILNumerics.fcomplex;

    

#pragma warning disable 162

    /// <summary>
    /// Threadsafe Quicksort functions, capable of recursive multi threading.
    /// </summary>
    public partial class ILQuickSort{

#region Recursive parameterless quicksort delegate target

        unsafe static void QuickSortAscIDX_ITMT_noNaN(fcomplex* vec, int* vecIdx, int lo, int hi, int inc) {
	        fcomplex v, tmp;
            int i, j, _tmpiI;
            int vtmpi, tmpi;
            fcomplex vi_, vj_, vk_;
            int ri_, rj_, rk_;
            ILQuickSortQueueItemData new_segment;
            WaitCallback qs_callback = null, qs_callback2=null;
	        s_quickSortStackPos = -1;
	        while (true) {
                if (unchecked((int)(hi - lo) ) < unchecked( Settings.s_minimumQuicksortLength * inc) ){
		            for (int pos = lo + inc; pos <= hi; pos += inc) {
				        tmp = vec[pos];
                        vtmpi = *(vecIdx + pos);
				        int beg = pos - inc;
				        for (; beg >= lo; beg -= inc) {
					        v = vec[beg];
					        if (v <= tmp) break;
					        (vec + beg)[inc] = v;
                            (vecIdx + beg)[inc] = *(vecIdx + beg);
				        }
				        (vec + beg)[inc] = tmp;
                        (vecIdx + beg)[inc] = vtmpi;
			        }
			        if (s_quickSortStackPos < 0) break;
			        lo = s_quickSortStackMT[s_quickSortStackPos--];
			        hi = s_quickSortStackMT[s_quickSortStackPos--];
                }
		        else { 
			        _tmpiI = lo + unchecked( unchecked((int)(hi - lo) / inc / 2) * inc);
            
            // Median of three
                    vi_ = vec[lo];
                    vj_ = vec[_tmpiI];
                    vk_ =   vec[hi];
                    ri_ = *(vecIdx + lo);
                    rj_ = *(vecIdx + _tmpiI);
                    rk_ = *(vecIdx + hi);

                    vec[_tmpiI] = (vec + lo)[inc];
                    *(vecIdx + _tmpiI) = (vecIdx + lo)[inc];

			        if (vi_ > vj_) {

				        if (vi_ > vk_) {
					        if (vk_ > vj_) {
						        vec[hi] = vi_;
						        vec[lo] = vj_;
						        (vec + lo)[inc] = vk_;
                                *(vecIdx + hi) = ri_;
                                *(vecIdx + lo) = rj_;
                                *(vecIdx + lo + inc) = rk_;
					        }
					        else {
						        vec[hi] = vi_;
						        vec[lo] = vk_;
						        (vec + lo)[inc] = vj_;
                                *(vecIdx + hi) = ri_;
                                *(vecIdx + lo) = rk_;
                                *(vecIdx + lo + inc) = rj_;
					        }
				        }
				        else {
					        vec[lo] = vj_;
					        (vec + lo)[inc] = vi_;
                            *(vecIdx + lo) = rj_;
                            *(vecIdx + lo+ inc) = ri_;
				        }
			        }
			        else {
				        if (vj_ > vk_) {
					        vec[hi] = vj_;
                            *(vecIdx + hi) = rj_;
					        if (vk_ > vi_) {
						        (vec + lo)[inc] = vk_;
                                *(vecIdx + lo+ inc) = rk_;
					        }
					        else {
						        (vec + lo)[inc] = vi_;
						        vec[lo] = vk_;
                                *(vecIdx + lo + inc) = ri_;
                                *(vecIdx + lo) = rk_;
					        }
				        }
				        else {
					        (vec + lo)[inc] = vj_;
                            *(vecIdx + lo + inc) = rj_;
				        }
			        }

                    /////
                    // Standard pivoted quick sort implementation
                    i = lo + inc;
                    j = hi;
                    v = (vec + lo)[inc];
                    vtmpi = (vecIdx + lo)[inc];
					for(;;) { 
                        do { i += inc; } while(vec[i] < v); 
                        do { j -= inc; } while(vec[j] > v);
                        if (j < i) break; 
                        tmp = vec[i]; tmpi = vecIdx[i];
                        vec[i] = vec[j]; vec[j] = tmp;
                        vecIdx[i] = vecIdx[j]; vecIdx[j] = tmpi;
					}
					(vec + lo)[inc] = vec[j];
					vec[j] = v;
                    (vecIdx + lo)[inc] = vecIdx[j];
                    vecIdx[j] = vtmpi;

                    if (unchecked((int) (hi - i + inc) ) < unchecked((int)(j - lo))){

                        if ((s_threadCount < 100) && unchecked((int)((j - lo) / inc)) > Settings.s_minParallelElement2Count) {
                            Interlocked.Increment(ref s_threadCount);

                            new_segment.lo=i;
                            new_segment.hi=hi;
				            if (qs_callback == null) qs_callback = new WaitCallback(data => {
                                ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                                QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, segment.lo, segment.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
					        ThreadPool.QueueUserWorkItem(qs_callback, new_segment);			
				        } else
				        {
					        if (s_quickSortStackMT == null) 
						        s_quickSortStackMT = new int[100];
					        s_quickSortStackMT[++s_quickSortStackPos] = hi;
					        s_quickSortStackMT[++s_quickSortStackPos] = i;                                  
				        }
				        hi = j - inc;
                    }
                    else {
                        if ((s_threadCount < 100) && unchecked((int)((hi - i + inc) / inc)) > Settings.s_minParallelElement2Count) {
				            
                            Interlocked.Increment(ref s_threadCount);
                            new_segment.lo=lo;
                            new_segment.hi=j-inc;
				            if (qs_callback2 == null) qs_callback2 = new WaitCallback(data => {
                                ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                                QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, segment.lo, segment.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
					        ThreadPool.QueueUserWorkItem(qs_callback2, new_segment);
                            
				        } else
				        {
					        if (s_quickSortStackMT == null) 
						        s_quickSortStackMT = new int[100];
					        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
					        s_quickSortStackMT[++s_quickSortStackPos] = lo;                                
				        }
				        lo = i;
                    }
		        }
	        }
        }

        unsafe static void QuickSortDescIDX_ITMT_noNaN(fcomplex* vec, int* vecIdx, int lo, int hi, int inc) {
	        fcomplex v, tmp;
            int i, j, _tmpiI;
            int vtmpi, tmpi;
            fcomplex vi_, vj_, vk_;
            int ri_, rj_, rk_;
            ILQuickSortQueueItemData new_segment;
            WaitCallback qs_callback = null, qs_callback2 = null;
	        s_quickSortStackPos = -1;
	        while (true) {
                if (unchecked((int)(hi - lo)) < unchecked(Settings.s_minimumQuicksortLength * inc) ){
		            for (int pos = lo + inc; pos <= hi; pos += inc) {
				        tmp = vec[pos];
                        vtmpi = *(vecIdx + pos);
				        int beg = pos - inc;
				        for (; beg >= lo; beg -= inc) {
					        v = vec[beg];
					        if (v >= tmp) break;
					        (vec + beg)[inc] = v;
                            (vecIdx + beg)[inc] = *(vecIdx + beg);
				        }
				        (vec + beg)[inc] = tmp;
                        (vecIdx + beg)[inc] = vtmpi;
			        }
			        if (s_quickSortStackPos < 0) break;
			        lo = s_quickSortStackMT[s_quickSortStackPos--];
			        hi = s_quickSortStackMT[s_quickSortStackPos--];
		        }
		        else { 
			        _tmpiI = lo + unchecked( unchecked((int)(hi - lo) / inc / 2) * inc);
            
                    // Median of three
                    vi_ = vec[lo];
                    vj_ = vec[_tmpiI];
                    vk_ = vec[hi];
                    ri_ = *(vecIdx + lo);
                    rj_ = *(vecIdx + _tmpiI);
                    rk_ = *(vecIdx + hi);
                    vec[_tmpiI] = (vec + lo)[inc];
                    *(vecIdx + _tmpiI) = (vecIdx + lo)[inc];

			        if(vi_ < vj_) {

				        if (vi_ < vk_) {
					        if (vk_ < vj_) {
						        vec[hi] = vi_;
						        vec[lo] = vj_;
						        (vec + lo)[inc] = vk_;
						        *(vecIdx + hi) = ri_;
                                *(vecIdx + lo) = rj_;
                                *(vecIdx + lo + inc) = rk_;
					        }
					        else {
						        vec[hi] = vi_;
						        vec[lo] = vk_;
						        (vec + lo)[inc] = vj_;
						        *(vecIdx + hi) = ri_;
                                *(vecIdx + lo) = rk_;
                                *(vecIdx + lo + inc) = rj_;
					        }
				        }
				        else {
					        vec[lo] = vj_;
					        (vec + lo)[inc] = vi_;
					        *(vecIdx + lo) = rj_;
                            *(vecIdx + lo + inc) = ri_;
				        }
			        }
			        else {
				        if (vj_ < vk_) {
					        vec[hi] = vj_;
					        *(vecIdx + hi) = rj_;
					        if (vk_ < vi_) {
						        (vec + lo)[inc] = vk_;
                                *(vecIdx + lo + inc) = rk_;
					        }
					        else {
						        (vec + lo)[inc] = vi_;
						        vec[lo] = vk_;
                                *(vecIdx + lo + inc) = ri_;
                                *(vecIdx + lo) = rk_;
					        }
				        }
				        else {
					        (vec + lo)[inc] = vj_;
                            *(vecIdx + lo + inc) = rj_;
				        }
			        }

                    /////
                    // Standard pivoted quick sort implementation
                    i = lo + inc;
                    j = hi;
                    v = (vec + lo)[inc];
                    vtmpi = (vecIdx + lo)[inc];
					for(;;) { 
                        do { i += inc; } while(vec[i] > v); 
                        do { j -= inc; } while(vec[j] < v);
                        if (j < i) break; 
                        tmp = vec[i]; tmpi = vecIdx[i];
                        vec[i] = vec[j]; vec[j] = tmp;
                        vecIdx[i] = vecIdx[j]; vecIdx[j] = tmpi;
					}
					(vec + lo)[inc] = vec[j];
					vec[j] = v;
                    (vecIdx + lo)[inc] = vecIdx[j];
                    vecIdx[j] = vtmpi;

                    if (unchecked((int) (hi - i + inc) ) < unchecked((int)(j - lo))){

                        if ((s_threadCount < 100) && unchecked((int)((j - lo) / inc)) > Settings.s_minParallelElement2Count) {
                            Interlocked.Increment(ref s_threadCount);

                            new_segment.lo=i;
                            new_segment.hi=hi;
				            if (qs_callback == null) qs_callback = new WaitCallback(data => {
                                ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                                QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, segment.lo, segment.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
					        ThreadPool.QueueUserWorkItem(qs_callback, new_segment);			
				        } else
				        {
					        if (s_quickSortStackMT == null) 
						        s_quickSortStackMT = new int[100];
					        s_quickSortStackMT[++s_quickSortStackPos] = hi;
					        s_quickSortStackMT[++s_quickSortStackPos] = i;                                  
				        }
				        hi = j - inc;
                    }
                    else {
                        if ((s_threadCount < 100) && unchecked((int)((hi - i + inc) / inc)) > Settings.s_minParallelElement2Count) {
				            
                            Interlocked.Increment(ref s_threadCount);
                            new_segment.lo=lo;
                            new_segment.hi=j-inc;
				            if (qs_callback2 == null) qs_callback2 = new WaitCallback(data => {
                                ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                                QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, segment.lo, segment.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
					        ThreadPool.QueueUserWorkItem(qs_callback2, new_segment);
                            
				        } else
				        {
					        if (s_quickSortStackMT == null) 
						        s_quickSortStackMT = new int[100];
					        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
					        s_quickSortStackMT[++s_quickSortStackPos] = lo;                                
				        }
				        lo = i;
                    }
		        }
	        }
        }

	    public unsafe static void QuickSortAscMT(complex[] vecP, int lo, int hi, int inc) {
#if DEBUG
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
#endif 
            if (vecP.Length < 2) return;
            fixed (complex* vec = vecP) {

            if (checkNaNAsc(lo, ref hi, inc, vec)) return;
                
            Interlocked.Increment(ref s_threadCount);
            QuickSortAsc_ITMT_noNaN(vec, lo, hi, inc);
            Interlocked.Decrement(ref s_threadCount);
            // control the progress of the MT processes      
            SpinWait.SpinUntil(() => s_threadCount <= 0);

            } // fixed
        }

        public unsafe static void QuickSortDescMT(complex[] vecP, int lo, int hi, int inc) {
#if DEBUG
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
#endif 
            if (vecP.Length < 2) return;

            fixed (complex* vec = vecP) {
            if (checkNaNDesc(lo, ref hi, inc, vec)) return;
            Interlocked.Increment(ref s_threadCount);
            QuickSortDesc_ITMT_noNaN(vec, lo, hi, inc);
            Interlocked.Decrement(ref s_threadCount);
            // control the progress of the MT processes      
            SpinWait.SpinUntil(() => s_threadCount <= 0);

            } // fixed
        }

        public unsafe static void QuickSortAscIDXMT(complex[] vecP, int[] idxP, int lo, int hi, int inc) {
#if DEBUG
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
#endif 
            if (vecP.Length < 2) return;

            int[] stack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth << 1);

            fixed (int *vecIdx = idxP) {
            fixed (complex *vec = vecP) {
            if (checkNaNIDXAsc(lo, ref hi, inc, vecIdx, vec)) return;
                
            Interlocked.Increment(ref s_threadCount);
            QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, lo, hi, inc);
            Interlocked.Decrement(ref s_threadCount);
            // control the progress of the MT processes      
            SpinWait.SpinUntil(() => s_threadCount <= 0);

            } // fixed
            } // fixed
        }

        public unsafe static void QuickSortDescIDXMT(complex[] vecP, int[] idxP, int lo, int hi, int inc) {
#if DEBUG
            Debug.Assert(vecP != null && vecP.Length > hi);
            Debug.Assert(idxP != null && idxP.Length > hi);
            Debug.Assert(lo <= hi);
            Debug.Assert(lo >= 0);
#endif 

            if (vecP.Length < 2) return;

            int[] stack = ILMemoryPool.Pool.New<int>(Settings.s_maxSafeQuicksortRecursionDepth << 1);

            fixed (int *vecIdx = idxP) {
            fixed (complex *vec = vecP) {
            if (checkNaNIDXDesc(lo, ref hi, inc, vecIdx, vec)) return;
            Interlocked.Increment(ref s_threadCount);
            QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, lo, hi, inc);
            Interlocked.Decrement(ref s_threadCount);
            // control the progress of the MT processes      
            SpinWait.SpinUntil(() => s_threadCount <= 0);
                
            } // fixed
            } // fixed
        }


#endregion Recursive quicksort delegate target

#region complex

        unsafe static void QuickSortAsc_ITMT_noNaN(complex* vec, int lo, int hi, int inc) { 
	        complex v, tmp;
            int i, j, _tmpiI;
            ILQuickSortQueueItemData new_segment;
            WaitCallback qs_callback = null, qs_callback2 = null;
	        s_quickSortStackPos = -1; 
	        while (true) {
                if (unchecked((int)(hi - lo) ) < unchecked( Settings.s_minimumQuicksortLength * inc) ){
		            for (int pos = lo + inc; pos <= hi; pos += inc) {
				        tmp = vec[pos];
				        int beg = pos - inc;
				        for (; beg >= lo; beg -= inc) {
					        v = vec[beg];
					        if (v <= tmp) break;
					        (vec + beg)[inc] = v;
				        }
				        (vec + beg)[inc] = tmp;
			        }
			        if (s_quickSortStackPos < 0) break;
			        lo = s_quickSortStackMT[s_quickSortStackPos--];
			        hi = s_quickSortStackMT[s_quickSortStackPos--];
                }
		        else { 
			        _tmpiI = lo + unchecked( unchecked((int)(hi - lo) / inc / 2) * inc);
            
                    // Median of three
                    complex vi = vec[lo];
                    complex vj = vec[_tmpiI];
                    complex vk = vec[hi];
			        vec[_tmpiI] = (vec + lo)[inc];
			        if (vi > vj) {

				        if (vi > vk) {
					        if (vk > vj) {
						        vec[hi] = vi;
						        vec[lo] = vj;
						        (vec + lo)[inc] = vk;
					        }
					        else {
						        vec[hi] = vi;
						        vec[lo] = vk;
						        (vec + lo)[inc] = vj;
					        }
				        }
				        else {
					        vec[lo] = vj;
					        (vec + lo)[inc] = vi;
				        }
			        }
			        else {
				        if (vj > vk) {
					        vec[hi] = vj;
					        if (vk > vi) {
						        (vec + lo)[inc] = vk;
					        }
					        else {
						        (vec + lo)[inc] = vi;
						        vec[lo] = vk;
					        }
				        }
				        else {
					        (vec + lo)[inc] = vj;
				        }
			        }

                    /////
                    // Standard pivoted quick sort implementation
                complex* _i = vec + lo + inc, _j = vec + hi;
                v = *_i;
				for(;;) { do _i += inc; while(*_i < v); 
                         do _j -= inc; while(*_j > v);
                         if (_j < _i) break; 
                        tmp = *_i; *_i = *_j; *_j = tmp;
					}
					(vec + lo)[inc] = *_j;
					*_j = v;

                i = (int)(_i - vec);
                j = (int)(_j - vec);
                if (unchecked((int) (hi - i + inc) ) < unchecked((int)(j - lo))){

                    if ((s_threadCount < 100) && unchecked((int)((j - lo) / inc)) > Settings.s_minParallelElement2Count) {
				        Interlocked.Increment(ref s_threadCount);
                        new_segment.lo = i;
                        new_segment.hi = hi;
                        if (qs_callback == null) qs_callback = new WaitCallback(data => {
                            ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                            QuickSortAsc_ITMT_noNaN(vec, segment.lo, segment.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
					    ThreadPool.QueueUserWorkItem(qs_callback, new_segment);			
				    } else
				    {
					    if (s_quickSortStackMT == null) 
						    s_quickSortStackMT = new int[100];
					    s_quickSortStackMT[++s_quickSortStackPos] = hi;
					    s_quickSortStackMT[++s_quickSortStackPos] = i;                                  
				    }
				    hi = j - inc;
                }
                else {
                    if ((s_threadCount < 100) && unchecked((int)((hi - i + inc) / inc)) > Settings.s_minParallelElement2Count) {
				        Interlocked.Increment(ref s_threadCount);
                        new_segment.lo = lo;
                        new_segment.hi = j - inc;
                        if (qs_callback2 == null) qs_callback2 = new WaitCallback(data => {
                            ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                            QuickSortAsc_ITMT_noNaN(vec, segment.lo, segment.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
					    ThreadPool.QueueUserWorkItem(qs_callback2, new_segment);
                    } else
				    {
					    if (s_quickSortStackMT == null) 
						    s_quickSortStackMT = new int[100];
					    s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
					    s_quickSortStackMT[++s_quickSortStackPos] = lo;                                
				    }
				    lo = i;
                }
		        }
	        }
        }

        unsafe static void QuickSortDesc_ITMT_noNaN(complex* vec, int lo, int hi, int inc) {
	        complex v, tmp;
            int i, j, _tmpiI;
            ILQuickSortQueueItemData new_segment;
            WaitCallback qs_callback = null, qs_callback2 = null;
	        s_quickSortStackPos = -1; 
	        while (true) {
                if (unchecked((int)(hi - lo)) < unchecked(Settings.s_minimumQuicksortLength * inc) ){
		            for (int pos = lo + inc; pos <= hi; pos += inc) {
				        tmp = vec[pos];
				        int beg = pos - inc;
				        for (; beg >= lo; beg -= inc) {
					        v = vec[beg];
					        if (v >= tmp) break;
					        (vec + beg)[inc] = v;
				        }
				        (vec + beg)[inc] = tmp;
			        }
			        if (s_quickSortStackPos < 0) break;
			        lo = s_quickSortStackMT[s_quickSortStackPos--];
			        hi = s_quickSortStackMT[s_quickSortStackPos--];
		        }
		        else { 
			        _tmpiI = lo + unchecked( unchecked((int)(hi - lo) / inc / 2) * inc);
            
                    // Median of three
			        complex vi = vec[lo];
			        complex vj = vec[_tmpiI];
			        complex vk = vec[hi];
			        vec[_tmpiI] = (vec + lo)[inc];
			        if(vi < vj) {
				        if (vi < vk) {
					        if (vk < vj) {
						        vec[hi] = vi;
						        vec[lo] = vj;
						        (vec + lo)[inc] = vk;
					        }
					        else {
						        vec[hi] = vi;
						        vec[lo] = vk;
						        (vec + lo)[inc] = vj;
					        }
				        }
				        else {
					        vec[lo] = vj;
					        (vec + lo)[inc] = vi;
				        }
			        }
			        else {
				        if (vj < vk) {
					        vec[hi] = vj;
					        if (vk < vi) {
						        (vec + lo)[inc] = vk;
					        }
					        else {
						        (vec + lo)[inc] = vi;
						        vec[lo] = vk;
					        }
				        }
				        else {
					        (vec + lo)[inc] = vj;
				        }
			        }

                    //
                    // Standard pivoted quick sort implementation
                complex* _i = vec + lo + inc, _j = vec + hi;
                v = *_i;
				for(;;) { do _i += inc; while(*_i > v); 
                        do _j -= inc; while(*_j < v);
                        if (_j < _i) break; 
                        tmp = *_i; *_i = *_j; *_j = tmp;
					}
					(vec + lo)[inc] = *_j;
					*_j = v;

                i = (int)(_i - vec);
                j = (int)(_j - vec);
                if (unchecked((int) (hi - i + inc) ) < unchecked((int)(j - lo))){

                    if ((s_threadCount < 100) && unchecked((int)((j - lo) / inc)) > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        new_segment.lo = i;
                        new_segment.hi = hi;
                        if (qs_callback == null) qs_callback = new WaitCallback(data => {
                            ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                            QuickSortDesc_ITMT_noNaN(vec, segment.lo, segment.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
					    ThreadPool.QueueUserWorkItem(qs_callback, new_segment);			
				    } else
				    {
					    if (s_quickSortStackMT == null) 
						    s_quickSortStackMT = new int[100];
					    s_quickSortStackMT[++s_quickSortStackPos] = hi;
					    s_quickSortStackMT[++s_quickSortStackPos] = i;                                  
				    }
				    hi = j - inc;
                }
                else {
				    if ((s_threadCount < 100) && unchecked((int)((hi - i + inc) / inc)) > Settings.s_minParallelElement2Count) {
                        Interlocked.Increment(ref s_threadCount);
                        new_segment.lo = lo;
                        new_segment.hi = j - inc;
                        if (qs_callback2 == null) qs_callback2 = new WaitCallback(data => {
                            ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                            QuickSortDesc_ITMT_noNaN(vec, segment.lo, segment.hi, inc);
                            Interlocked.Decrement(ref s_threadCount);
                        });
					    ThreadPool.QueueUserWorkItem(qs_callback2, new_segment);
                    } else
				    {
					    if (s_quickSortStackMT == null) 
						    s_quickSortStackMT = new int[100];
					    s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
					    s_quickSortStackMT[++s_quickSortStackPos] = lo;                                
				    }
				    lo = i;
                }
		        }
	        }
        }

        unsafe static void QuickSortAscIDX_ITMT_noNaN(complex* vec, int* vecIdx, int lo, int hi, int inc) {
	        complex v, tmp;
            int i, j, _tmpiI;
            int vtmpi, tmpi;
            complex vi_, vj_, vk_;
            int ri_, rj_, rk_;
            ILQuickSortQueueItemData new_segment;
            WaitCallback qs_callback = null, qs_callback2 = null;

	        s_quickSortStackPos = -1;
	        while (true) {
                if (unchecked((int)(hi - lo) ) < unchecked( Settings.s_minimumQuicksortLength * inc) ){
		            for (int pos = lo + inc; pos <= hi; pos += inc) {
				        tmp = vec[pos];
                        vtmpi = *(vecIdx + pos);
				        int beg = pos - inc;
				        for (; beg >= lo; beg -= inc) {
					        v = vec[beg];
					        if (v <= tmp) break;
					        (vec + beg)[inc] = v;
                            (vecIdx + beg)[inc] = *(vecIdx + beg);
				        }
				        (vec + beg)[inc] = tmp;
                        (vecIdx + beg)[inc] = vtmpi;
			        }
			        if (s_quickSortStackPos < 0) break;
			        lo = s_quickSortStackMT[s_quickSortStackPos--];
			        hi = s_quickSortStackMT[s_quickSortStackPos--];
                }
		        else { 
			        _tmpiI = lo + unchecked( unchecked((int)(hi - lo) / inc / 2) * inc);
            
            // Median of three
                    vi_ = vec[lo];
                    vj_ = vec[_tmpiI];
                    vk_ =   vec[hi];
                    ri_ = *(vecIdx + lo);
                    rj_ = *(vecIdx + _tmpiI);
                    rk_ = *(vecIdx + hi);

                    vec[_tmpiI] = (vec + lo)[inc];
                    *(vecIdx + _tmpiI) = (vecIdx + lo)[inc];

			        if (vi_ > vj_) {

				        if (vi_ > vk_) {
					        if (vk_ > vj_) {
						        vec[hi] = vi_;
						        vec[lo] = vj_;
						        (vec + lo)[inc] = vk_;
                                *(vecIdx + hi) = ri_;
                                *(vecIdx + lo) = rj_;
                                *(vecIdx + lo + inc) = rk_;
					        }
					        else {
						        vec[hi] = vi_;
						        vec[lo] = vk_;
						        (vec + lo)[inc] = vj_;
                                *(vecIdx + hi) = ri_;
                                *(vecIdx + lo) = rk_;
                                *(vecIdx + lo + inc) = rj_;
					        }
				        }
				        else {
					        vec[lo] = vj_;
                            *(vecIdx + lo) = rj_;
					        (vec + lo)[inc] = vi_;
                            *(vecIdx + lo + inc) = ri_;
				        }
			        }
			        else {
				        if (vj_ > vk_) {
					        vec[hi] = vj_;
                            *(vecIdx + hi) = rj_;
					        if (vk_ > vi_) {
						        (vec + lo)[inc] = vk_;
                                *(vecIdx + lo + inc) = rk_;
					        }
					        else {
						        (vec + lo)[inc] = vi_;
						        vec[lo] = vk_;
                                *(vecIdx + lo + inc) = ri_;
                                *(vecIdx + lo) = rk_;
					        }
				        }
				        else {
					        (vec + lo)[inc] = vj_;
                            *(vecIdx + lo + inc) = rj_;
				        }
			        }

                    /////
                    // Standard pivoted quick sort implementation
                    i = lo + inc;
                    j = hi;
                    v = (vec + lo)[inc];
                    vtmpi = (vecIdx + lo)[inc];
					for(;;) { 
                        do { i += inc; } while(vec[i] < v); 
                        do { j -= inc; } while(vec[j] > v);
                        if (j < i) break; 
                        tmp = vec[i]; tmpi = vecIdx[i];
                        vec[i] = vec[j]; vec[j] = tmp;
                        vecIdx[i] = vecIdx[j]; vecIdx[j] = tmpi;
					}
					(vec + lo)[inc] = vec[j];
					vec[j] = v;
                    (vecIdx + lo)[inc] = vecIdx[j];
                    vecIdx[j] = vtmpi;

                    if (unchecked((int) (hi - i + inc) ) < unchecked((int)(j - lo))){

                        if ((s_threadCount < 100) && unchecked((int)((j - lo) / inc)) > Settings.s_minParallelElement2Count) {
                            Interlocked.Increment(ref s_threadCount);
                            new_segment.lo = i;
                            new_segment.hi = hi;
				            if (qs_callback == null) qs_callback = new WaitCallback(data => {
                                ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                                QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, segment.lo, segment.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
					        ThreadPool.QueueUserWorkItem(qs_callback, new_segment);			
				        } else
				        {
					        if (s_quickSortStackMT == null) 
						        s_quickSortStackMT = new int[100];
					        s_quickSortStackMT[++s_quickSortStackPos] = hi;
					        s_quickSortStackMT[++s_quickSortStackPos] = i;                                  
				        }
				        hi = j - inc;
                    }
                    else {
                        if ((s_threadCount < 100) && unchecked((int)((hi - i + inc) / inc)) > Settings.s_minParallelElement2Count) {
                            Interlocked.Increment(ref s_threadCount);
                            new_segment.lo = lo;
                            new_segment.hi = j - inc;
				            if (qs_callback2 == null) qs_callback2 = new WaitCallback(data => {
                                ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                                QuickSortAscIDX_ITMT_noNaN(vec, vecIdx, segment.lo, segment.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
					        ThreadPool.QueueUserWorkItem(qs_callback2, new_segment);
                        } else
				        {
					        if (s_quickSortStackMT == null) 
						        s_quickSortStackMT = new int[100];
					        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
					        s_quickSortStackMT[++s_quickSortStackPos] = lo;                                
				        }
				        lo = i;
                    }
		        }
	        }
        }

        unsafe static void QuickSortDescIDX_ITMT_noNaN(complex* vec, int* vecIdx, int lo, int hi, int inc) {
	        complex v, tmp;
            int i, j, _tmpiI;
            int vtmpi, tmpi;
            complex vi_, vj_, vk_;
            int ri_, rj_, rk_;
            ILQuickSortQueueItemData new_segment;
            WaitCallback qs_callback = null, qs_callback2 = null;
	        s_quickSortStackPos = -1;
	        while (true) {
                if (unchecked((int)(hi - lo)) < unchecked(Settings.s_minimumQuicksortLength * inc) ){
		            for (int pos = lo + inc; pos <= hi; pos += inc) {
				        tmp = vec[pos];
                        vtmpi = *(vecIdx + pos);
				        int beg = pos - inc;
				        for (; beg >= lo; beg -= inc) {
					        v = vec[beg];
					        if (v >= tmp) break;
					        (vec + beg)[inc] = v;
                            (vecIdx + beg)[inc] = *(vecIdx + beg);
				        }
				        (vec + beg)[inc] = tmp;
                        (vecIdx + beg)[inc] = vtmpi;
			        }
			        if (s_quickSortStackPos < 0) break;
			        lo = s_quickSortStackMT[s_quickSortStackPos--];
			        hi = s_quickSortStackMT[s_quickSortStackPos--];
		        }
		        else { 
			        _tmpiI = lo + unchecked( unchecked((int)(hi - lo) / inc / 2) * inc);
            
                    // Median of three
                    vi_ = vec[lo];
                    vj_ = vec[_tmpiI];
                    vk_ = vec[hi];
                    ri_ = *(vecIdx + lo);
                    rj_ = *(vecIdx + _tmpiI);
                    rk_ = *(vecIdx + hi);
                    vec[_tmpiI] = (vec + lo)[inc];
                    *(vecIdx + _tmpiI) = (vecIdx + lo)[inc];

			        if(vi_ < vj_) {

				        if (vi_ < vk_) {
					        if (vk_ < vj_) {
						        vec[hi] = vi_;
						        vec[lo] = vj_;
						        (vec + lo)[inc] = vk_;
						        *(vecIdx + hi) = ri_;
                                *(vecIdx + lo) = rj_;
                                *(vecIdx + lo + inc) = rk_;
					        }
					        else {
						        vec[hi] = vi_;
						        vec[lo] = vk_;
						        (vec + lo)[inc] = vj_;
						        *(vecIdx + hi) = ri_;
                                *(vecIdx + lo) = rk_;
                                *(vecIdx + lo + inc) = rj_;
					        }
				        }
				        else {
					        vec[lo] = vj_;
					        (vec + lo)[inc] = vi_;
					        *(vecIdx + lo) = rj_;
                            *(vecIdx + lo + inc) = ri_;
				        }
			        }
			        else {
				        if (vj_ < vk_) {
					        vec[hi] = vj_;
					        *(vecIdx + hi) = rj_;
					        if (vk_ < vi_) {
						        (vec + lo)[inc] = vk_;
                                *(vecIdx + lo + inc) = rk_;
					        }
					        else {
						        (vec + lo)[inc] = vi_;
						        vec[lo] = vk_;
                                *(vecIdx + lo + inc) = ri_;
                                *(vecIdx + lo) = rk_;
					        }
				        }
				        else {
					        (vec + lo)[inc] = vj_;
                            *(vecIdx + lo + inc) = rj_;
				        }
			        }

                    /////
                    // Standard pivoted quick sort implementation
                    i = lo + inc;
                    j = hi;
                    v = (vec + lo)[inc];
                    vtmpi = (vecIdx + lo)[inc];
					for(;;) { 
                        do { i += inc; } while(vec[i] > v); 
                        do { j -= inc; } while(vec[j] < v);
                        if (j < i) break; 
                        tmp = vec[i]; tmpi = vecIdx[i];
                        vec[i] = vec[j]; vec[j] = tmp;
                        vecIdx[i] = vecIdx[j]; vecIdx[j] = tmpi;
					}
					(vec + lo)[inc] = vec[j];
					vec[j] = v;
                    (vecIdx + lo)[inc] = vecIdx[j];
                    vecIdx[j] = vtmpi;

                    if (unchecked((int) (hi - i + inc) ) < unchecked((int)(j - lo))){

                        if ((s_threadCount < 100) && unchecked((int)((j - lo) / inc)) > Settings.s_minParallelElement2Count) {
                            Interlocked.Increment(ref s_threadCount);

                            new_segment.lo=i;
                            new_segment.hi=hi;
				            if (qs_callback == null) qs_callback = new WaitCallback(data => {
                                ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                                QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, segment.lo, segment.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
					        ThreadPool.QueueUserWorkItem(qs_callback, new_segment);			
				        } else
				        {
					        if (s_quickSortStackMT == null) 
						        s_quickSortStackMT = new int[100];
					        s_quickSortStackMT[++s_quickSortStackPos] = hi;
					        s_quickSortStackMT[++s_quickSortStackPos] = i;                                  
				        }
				        hi = j - inc;
                    }
                    else {
                        if ((s_threadCount < 100) && unchecked((int)((hi - i + inc) / inc)) > Settings.s_minParallelElement2Count) {
				            
                            Interlocked.Increment(ref s_threadCount);
                            new_segment.lo=lo;
                            new_segment.hi=j-inc;
				            if (qs_callback2 == null) qs_callback2 = new WaitCallback(data => {
                                ILQuickSortQueueItemData segment = (ILQuickSortQueueItemData)data;
                                QuickSortDescIDX_ITMT_noNaN(vec, vecIdx, segment.lo, segment.hi, inc);
                                Interlocked.Decrement(ref s_threadCount);
                            });
					        ThreadPool.QueueUserWorkItem(qs_callback2, new_segment);
                            
				        } else
				        {
					        if (s_quickSortStackMT == null) 
						        s_quickSortStackMT = new int[100];
					        s_quickSortStackMT[++s_quickSortStackPos] = j - inc;
					        s_quickSortStackMT[++s_quickSortStackPos] = lo;                                
				        }
				        lo = i;
                    }
		        }
	        }
        }
#endregion recursive delegate targets




    }
#pragma warning restore 162
}

// ILQuickSort.cs: a multithreaded sorting routine for ILNumerics. 

using System.Security;

#pragma warning disable 109

namespace ILNumerics.Misc {
    public partial class ILQuickSort
    {
        #region helpers
        /// <summary>
        /// Moves NaN entries of the strided range to its end and lowers hi to the last non-NaN
        /// index. Returns whether the remaining values are already ascending (false once a NaN was
        /// moved, since the swapped-in value is not checked). If every entry is
        /// NaN, hi ends below lo and the result is true.
        /// </summary>
        static unsafe bool checkNaNAsc(int lo, ref int hi, int inc, complex* vec)
        {
            bool preAscending = true;
            // Trailing NaNs are trimmed first so the scan starts from a valid value.
            while (hi >= lo && complex.IsNaN(vec[hi]))
                hi -= inc;
            if (hi >= lo)
            {
                complex tmp;
                complex prevVal = vec[hi];
                // The scan runs backwards, so for ascending order each earlier value must not
                // exceed the one after it.
                for (int i = hi; i >= lo; i -= inc)
                {
                    tmp = vec[i];
                    if (complex.IsNaN(tmp))
                    {
                        // The slot at hi holds a non-NaN value, so this swap keeps valid values
                        // below hi.
                        vec[i] = vec[hi];
                        vec[hi] = complex.NaN;
                        hi -= inc;
                        preAscending = false;
                    }
                    else if (preAscending)
                    {
                        if (tmp > prevVal)
                            preAscending = false;
                        else
                            prevVal = tmp;
                    }
                }
            }
            return preAscending;
        }

        /// <summary>
        /// This mirrors checkNaNAsc but tests for descending order: each earlier value must not be
        /// below the one after it.
        /// </summary>
        static unsafe bool checkNaNDesc(int lo, ref int hi, int inc, complex* vec)
        {
            bool preDescending = true;
            while (hi >= lo && complex.IsNaN(vec[hi]))
                hi -= inc;
            if (hi >= lo)
            {
                complex tmp;
                complex prevVal = vec[hi];
                for (int i = hi; i >= lo; i -= inc)
                {
                    tmp = vec[i];
                    if (complex.IsNaN(tmp))
                    {
                        vec[i] = vec[hi];
                        vec[hi] = complex.NaN;
                        hi -= inc;
                        preDescending = false;
                    }
                    else if (preDescending)
                    {
                        if (tmp < prevVal)
                            preDescending = false;
                        else
                            prevVal = tmp;
                    }
                }
            }
            return preDescending;
        }
        #endregion
    }
}

using System.Collections.Generic;

using ILNumerics.Drawing.Plotting;

namespace ILNumerics.Drawing {
    /// <summary>
    /// The DebugHelper class provides some (public) helper objects.
    /// </summary>
    /// <remarks>
    /// This class is meant to be used at development stage only.
    /// </remarks>
    public static class DebugHelper {
        private static int breakCount2;
        /// <summary>
        /// Checks whether all major grid lines below the given group contain at least one position.
        /// </summary>
        public static bool CheckGridMajorNotEmpty (ILGroup root) {
            // Only lines carrying ILAxis.GridMajorLinesTag are examined; other lines below root
            // are ignored.
            IEnumerable<ILLines> enModes = root.Find<ILLines>(ILAxis.GridMajorLinesTag);
            bool bRet = true;
            foreach ( ILLines line in enModes ) {
                // A zero in S[0] of the positions storage counts as an empty grid line; the first
                // one found ends the search with false.
                if (line.Positions.Storage.S[0] == 0) {
                    bRet = false;
                    break;
                }
            }
            // Stays true when no tagged grid lines exist below root, so an empty scene passes the
            // check.
            return bRet;
        }
        /// <summary>
        /// The flags and counters are plain static fields and are shared by every caller in the
        /// process.
        /// </summary>
        private static bool breakbreak;
        private static int breakCount1;
        private static int breakCountVisitInternal;
        /// <summary>
        /// Another counter to break debug runs. 
        /// </summary>
        public static int BreakCount2 {
            get { return breakCount2; }
            set { breakCount2 = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether break debug run condition is fulfilled.
        /// </summary>
        public static bool Break {
            get { return breakbreak; }
            set { breakbreak = value; }
        }
        /// <summary>
        /// Yet another counter to break debug runs. 
        /// </summary>
        public static int BreakCount1 {
            get { return breakCount1; }
            set { breakCount1 = value; }
        }


        /// <summary>
        /// Gets or sets the counter for visits of the root plot cube within Plot node's 
        /// lifetime.
        /// </summary>
        public static int BreakCountVisitInternal {
            get { return breakCountVisitInternal; }
            set { breakCountVisitInternal = value; }
        }
    }
}

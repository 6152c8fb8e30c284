namespace ILNumerics {
    /// <summary>
    /// Tuning values of the library's algorithms.
    /// </summary>
    internal static class Settings {
        /// <summary>Parts with fewer elements than this are finished by insertion sort.</summary>
        internal static int s_minimumQuicksortLength = 10;
        /// <summary>Parts with more elements than this may be handed to a pool thread.</summary>
        internal static int s_minParallelElement2Count = 5000;
        /// <summary>Recursion depth a quicksort stack is sized for (2 entries per level).</summary>
        internal static int s_maxSafeQuicksortRecursionDepth = 64;
    }
}

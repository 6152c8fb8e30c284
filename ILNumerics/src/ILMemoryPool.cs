namespace ILNumerics {
    /// <summary>
    /// Hands out arrays for temporary storage.
    /// </summary>
    internal class ILMemoryPool {
        internal static readonly ILMemoryPool Pool = new ILMemoryPool();

        internal T[] New<T>(long length) {
            return new T[length];
        }
    }
}

namespace ILNumerics {
    /// <summary>
    /// Single precision complex number. Comparisons order by the real part, as the sort
    /// routines expect; a value with a NaN part is NaN.
    /// </summary>
    public struct fcomplex {
        public float real;
        public float imag;

        public fcomplex(float real, float imag) {
            this.real = real;
            this.imag = imag;
        }

        public static readonly fcomplex NaN = new fcomplex(float.NaN, float.NaN);

        public static bool IsNaN(fcomplex value) {
            return float.IsNaN(value.real) || float.IsNaN(value.imag);
        }

        public static bool operator <(fcomplex a, fcomplex b) { return a.real < b.real; }
        public static bool operator >(fcomplex a, fcomplex b) { return a.real > b.real; }
        public static bool operator <=(fcomplex a, fcomplex b) { return a.real <= b.real; }
        public static bool operator >=(fcomplex a, fcomplex b) { return a.real >= b.real; }
    }
}

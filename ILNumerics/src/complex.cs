namespace ILNumerics {
    /// <summary>
    /// Double precision complex number. Comparisons order by the real part, as the sort
    /// routines expect; a value with a NaN part is NaN.
    /// </summary>
    public struct complex {
        public double real;
        public double imag;

        public complex(double real, double imag) {
            this.real = real;
            this.imag = imag;
        }

        public static readonly complex NaN = new complex(double.NaN, double.NaN);

        public static bool IsNaN(complex value) {
            return double.IsNaN(value.real) || double.IsNaN(value.imag);
        }

        public static bool operator <(complex a, complex b) { return a.real < b.real; }
        public static bool operator >(complex a, complex b) { return a.real > b.real; }
        public static bool operator <=(complex a, complex b) { return a.real <= b.real; }
        public static bool operator >=(complex a, complex b) { return a.real >= b.real; }
    }
}

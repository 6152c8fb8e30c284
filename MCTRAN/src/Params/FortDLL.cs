/*
 * Declares the entry points of the native FORTMCTRAN.dll so managed code can call them through
 * P/Invoke, each using the cdecl convention. String arguments are marshaled as ANSI text and are
 * paired with an int length passed by reference. Every other scalar also goes by reference, so the
 * native side receives addresses and can write values back.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
namespace Params
{
    public class FortDLL
    {
        /// <summary>
        /// The string argument is marshaled as an ANSI BSTR, which the native caller builds when it
        /// calls back into managed code.
        /// </summary>
        public delegate void MyDelegate([MarshalAs(UnmanagedType.AnsiBStr)] string val);

        /// <summary>
        /// The delegate is handed over as a raw function pointer, so the caller must keep the
        /// delegate instance referenced for as long as native code may call it, or the garbage
        /// collector can reclaim it.
        /// </summary>
        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetupFunction([MarshalAs(UnmanagedType.FunctionPtr)] MyDelegate del);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void INTERRUPT(ref int State);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GETINPUT();

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GETOUTPUT();

        /// <summary>
        /// A bool return is marshaled by default as a 4-byte Win32 BOOL, where any nonzero value
        /// reads as true.
        /// </summary>
        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool READBINARY(string BinFile, ref int len3);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool LOADSTRINPUT(string InpFile, ref int len1);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RE_RUN(ref int ICYCLE, ref int NCYCLE, string BinFile, ref int len1);

        /// <summary>
        /// All ten arguments are by reference, so the native routine can fill the int and float
        /// values in place for the caller.
        /// </summary>
        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GETMSHTAL(ref int I_MTAL, ref int AXS1,  ref int AXS2, ref int FIX1, ref int FIXVAL1, ref int FIX2, ref int FIXVAL2, ref float x, ref float y, ref float PHI);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MCRUN();

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GETSTA();

        /// <summary>
        /// Double maps to an 8-byte real and int to a 4-byte integer, so the native routine must
        /// use matching sizes.
        /// </summary>
        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GETSECTION(ref  Double XORG, ref Double YORG, ref  int XWIN, ref  int YWIN, ref int XSTP, ref int YSTP, ref Double SCALE, ref int SType, ref Double SPar, ref int BITMAP);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PRINTCYCLE(string FILE, ref int LEN);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PRINTBINARY(string FILE, ref int LEN);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PRINTMTAL(string FILE, ref int LEN);

        [DllImport("FORTMCTRAN.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PRINTSRC(string FILE, ref int LEN, ref int mode);

        struct POINTAPI
        {
            long X;
            long Y;
        }
    }
}

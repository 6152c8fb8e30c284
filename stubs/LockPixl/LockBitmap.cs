// Stand-in for LockPixl: writes the pixels of a bitmap through one locked buffer.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace LockPixl {
    public class LockBitmap {
        private readonly Bitmap m_source;
        private BitmapData m_data;
        private byte[] m_pixels;

        public LockBitmap(Bitmap source) {
            m_source = source;
        }

        /// <summary>Locks the bitmap and copies its pixels (32 bits each, BGRA) into a buffer.</summary>
        public void LockBits() {
            m_data = m_source.LockBits(new Rectangle(0, 0, m_source.Width, m_source.Height),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            m_pixels = new byte[m_data.Stride * m_source.Height];
            Marshal.Copy(m_data.Scan0, m_pixels, 0, m_pixels.Length);
        }

        public void SetPixel32(int x, int y, Color color) {
            int i = y * m_data.Stride + x * 4;
            m_pixels[i] = color.B;
            m_pixels[i + 1] = color.G;
            m_pixels[i + 2] = color.R;
            m_pixels[i + 3] = color.A;
        }

        /// <summary>Copies the buffer back into the bitmap and unlocks it.</summary>
        public void UnlockBits() {
            Marshal.Copy(m_pixels, 0, m_data.Scan0, m_pixels.Length);
            m_source.UnlockBits(m_data);
        }
    }
}

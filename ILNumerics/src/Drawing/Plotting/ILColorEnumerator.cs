/*
 * Turns a colormap's rows into a list of colors and returns one per call in row order, wrapping to
 * the first after the last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ILNumerics;

namespace ILNumerics.Drawing.Plotting {
    public class ILColorEnumerator {
        private List<Color> m_colors;
        private int m_curPos;
        public ILColorEnumerator(Colormaps basemap) {
            ILColormap cmap = new ILColormap(basemap);
            m_colors = new List<Color>();
            for (int i = 0; i < cmap.Length; i++) {
                // Column 4 becomes alpha and columns 1 to 3 red, green and blue, each scaled by
                // 255 and truncated, so 0.5 gives 127.
                m_colors.Add(
                    Color.FromArgb((int)(cmap.Data.GetValue(i, 4) * 255.0f),
                        (int)(cmap.Data.GetValue(i, 1) * 255.0f),
                        (int)(cmap.Data.GetValue(i, 2) * 255.0f),
                        (int)(cmap.Data.GetValue(i, 3) * 255.0f)));
            }
            m_curPos = 0;
        }
        public ILColorEnumerator() : this(Colormaps.Lines) { }
        public System.Drawing.Color NextColor() {
            Color ret = m_colors[m_curPos++];
            // With three colors, the fourth call returns the first again.
            if (m_curPos == m_colors.Count)
                m_curPos = 0;
            return ret;
        }
    }
}

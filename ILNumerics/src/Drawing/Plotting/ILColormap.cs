namespace ILNumerics.Drawing.Plotting {
    /// <summary>
    /// The predefined colormaps.
    /// </summary>
    public enum Colormaps {
        /// <summary>A short table of distinct colours for lines.</summary>
        Lines
    }

    /// <summary>
    /// A colormap: one row per colour, columns position, red, green, blue and alpha, each 0..1.
    /// </summary>
    public class ILColormap {
        private static readonly float[,] s_lines = {
            { 0f, 0f, 0.75f },
            { 0f, 0.5f, 0f },
            { 0.75f, 0f, 0f },
            { 0f, 0.75f, 0.75f },
            { 0.75f, 0f, 0.75f },
            { 0.75f, 0.75f, 0f },
            { 0.25f, 0.25f, 0.25f },
        };

        public ILColormap(Colormaps colormap) {
            float[,] rgb = s_lines;
            int rows = rgb.GetLength(0);
            Data = ILMath.zeros<float>(rows, 5);
            for (int i = 0; i < rows; i++) {
                Data[i] = rows > 1 ? (float)i / (rows - 1) : 0f;
                for (int c = 0; c < 3; c++)
                    Data[i + (c + 1) * rows] = rgb[i, c];
                Data[i + 4 * rows] = 1f;
            }
        }

        /// <summary>The number of colours (rows).</summary>
        public int Length { get { return Data.S[0]; } }

        /// <summary>The map: rows × 5 (position, R, G, B, alpha).</summary>
        public ILArray<float> Data { get; private set; }
    }
}

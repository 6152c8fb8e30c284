// Stand-in for the Office Excel interop assembly: a range of worksheet cells and their text.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel {
    public class Range {
        private readonly Dictionary<long, Range> m_cells;
        private readonly object m_text;

        public Range() : this(new Dictionary<long, Range>(), "") { }

        private Range(Dictionary<long, Range> cells, object text) {
            m_cells = cells;
            m_text = text;
        }

        /// <summary>The cells of this range.</summary>
        public Range Cells { get { return this; } }

        /// <summary>The shown text of a single cell.</summary>
        public object Text { get { return m_text; } }

        /// <summary>The cell at (row, column), 1-based; setting it stores the cell's text.</summary>
        public object this[object row, object column] {
            get {
                Range cell;
                return m_cells.TryGetValue(Key(row, column), out cell) ? cell : new Range(m_cells, "");
            }
            set { m_cells[Key(row, column)] = new Range(m_cells, value == null ? "" : value.ToString()); }
        }

        private static long Key(object row, object column) {
            return ((long)System.Convert.ToInt32(row) << 32) | (uint)System.Convert.ToInt32(column);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Params
{
    /// <summary>
    /// A lattice filling a cell (CellFill), framed by another cell (CellFrame). A pattern fill
    /// holds one universe table per Z index: a row per X index and a column per Y index (named by
    /// the index), each entry a universe number. An infinite fill repeats UniverseInfinit.
    /// The card is "LATT fill frame frameType fillType xS xE yS yE zS zE universe", then one line
    /// of Y values per X row, Z layer after Z layer.
    /// </summary>
    public class Lattice
    {
        public Cell CellFrame { get; set; }
        public Cell CellFill { get; set; }
        public int CellFrameIndex { get; set; }
        public int CellFillIndex { get; set; }
        public FrameTypes FrameType { get; set; }
        public FillTypes FillType { get; set; }
        public int X_Start { get; set; }
        public int X_End { get; set; }
        public int Y_Start { get; set; }
        public int Y_End { get; set; }
        public int Z_Start { get; set; }
        public int Z_End { get; set; }
        public List<DataTable> Universes { get; set; }
        public string UniverseInfinit { get; set; }
        public bool IsValid { get; set; }
        public string ErrorCode { get; set; }

        /// <summary>The 7 × 7 table (Y from -3 to 3) the editor shows for an infinite fill.</summary>
        public static DataTable InFiniteTBL { get; set; } = NewTable(0, 6, -3, 3);

        public Lattice()
        {
            FrameType = FrameTypes.Rectangular;
            FillType = FillTypes.Pattern;
            UniverseInfinit = "";
            ErrorCode = "";
            IsValid = true;
            Universes = new List<DataTable> { NewTable(0, 0, 0, 0) };
        }

        private static DataTable NewTable(int xStart, int xEnd, int yStart, int yEnd)
        {
            var table = new DataTable("Universes");
            for (int y = yStart; y <= yEnd; y++)
                table.Columns.Add(y.ToString(), typeof(string));
            for (int x = xStart; x <= xEnd; x++)
            {
                DataRow row = table.NewRow();
                for (int j = 0; j < table.Columns.Count; j++) row[j] = "0";
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Takes new index ranges, keeping the universe of every (x, y, z) that is still inside.
        /// False, with ErrorCode and error set, when a range is reversed.
        /// </summary>
        public bool UpdateCordinate(FillTypes fillType, int xStart, int xEnd, int yStart, int yEnd, int zStart, int zEnd, ref string error)
        {
            if (xStart > xEnd || yStart > yEnd || zStart > zEnd)
            {
                ErrorCode = error = "lattice_range";
                return false;
            }
            var tables = new List<DataTable>();
            for (int z = zStart; z <= zEnd; z++)
            {
                DataTable table = NewTable(xStart, xEnd, yStart, yEnd);
                if (z >= Z_Start && z <= Z_End && z - Z_Start < Universes.Count)
                {
                    DataTable old = Universes[z - Z_Start];
                    for (int x = Math.Max(xStart, X_Start); x <= Math.Min(xEnd, X_End); x++)
                        for (int y = Math.Max(yStart, Y_Start); y <= Math.Min(yEnd, Y_End); y++)
                            table.Rows[x - xStart][y.ToString()] = old.Rows[x - X_Start][y.ToString()];
                }
                tables.Add(table);
            }
            Universes = tables;
            FillType = fillType;
            X_Start = xStart; X_End = xEnd;
            Y_Start = yStart; Y_End = yEnd;
            Z_Start = zStart; Z_End = zEnd;
            ErrorCode = error = "";
            return true;
        }

        /// <summary>Makes the edited universe tables the lattice's saved state.</summary>
        public void SaveUniverseChange()
        {
            foreach (DataTable table in Universes)
                table.AcceptChanges();
        }

        /// <summary>Goes back to the state written in text (a ToString of this lattice).</summary>
        public void Reload(string text)
        {
            Lattice saved = FromString(text);
            CellFrameIndex = saved.CellFrameIndex;
            CellFillIndex = saved.CellFillIndex;
            FrameType = saved.FrameType;
            FillType = saved.FillType;
            X_Start = saved.X_Start; X_End = saved.X_End;
            Y_Start = saved.Y_Start; Y_End = saved.Y_End;
            Z_Start = saved.Z_Start; Z_End = saved.Z_End;
            UniverseInfinit = saved.UniverseInfinit;
            Universes = saved.Universes;
        }

        public string Text
        {
            get { return "LATT " + ToString(); }
        }

        public string INP
        {
            get { return Text; }
        }

        public override string ToString()
        {
            string text = (CellFill != null ? CellFill.Index : CellFillIndex) + " " + (CellFrame != null ? CellFrame.Index : CellFrameIndex)
                + " " + (int)FrameType + " " + (int)FillType + " " + X_Start + " " + X_End + " " + Y_Start + " " + Y_End
                + " " + Z_Start + " " + Z_End + " " + (string.IsNullOrWhiteSpace(UniverseInfinit) ? "-" : UniverseInfinit.Trim());
            if (FillType == FillTypes.Pattern)
                foreach (DataTable table in Universes)
                    foreach (DataRow row in table.Rows)
                        text += "\n" + string.Join(" ", row.ItemArray.Select(v => (v + "").Trim() == "" ? "0" : (v + "").Trim()));
            return text;
        }

        /// <summary>How many lines follow the first line of a LATT card.</summary>
        public static int OutLines(string text)
        {
            var t = FirstLine(text);
            if ((FillTypes)int.Parse(t[3]) != FillTypes.Pattern) return 0;
            return (int.Parse(t[9]) - int.Parse(t[8]) + 1) * (int.Parse(t[5]) - int.Parse(t[4]) + 1);
        }

        private static string[] FirstLine(string text)
        {
            string first = text.Split('\n')[0].Trim();
            if (first.StartsWith("LATT", StringComparison.OrdinalIgnoreCase)) first = first.Substring(4);
            return first.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Reads a card written by ToString (without the LATT keyword).</summary>
        public static Lattice FromString(string text)
        {
            var t = FirstLine(text);
            var lat = new Lattice
            {
                CellFillIndex = int.Parse(t[0]),
                CellFrameIndex = int.Parse(t[1]),
                FrameType = (FrameTypes)int.Parse(t[2]),
                UniverseInfinit = t.Length > 10 && t[10] != "-" ? t[10] : "",
            };
            string error = "";
            lat.UpdateCordinate((FillTypes)int.Parse(t[3]), int.Parse(t[4]), int.Parse(t[5]), int.Parse(t[6]), int.Parse(t[7]), int.Parse(t[8]), int.Parse(t[9]), ref error);
            if (lat.FillType == FillTypes.Pattern)
            {
                var lines = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToList();
                int k = 0;
                foreach (DataTable table in lat.Universes)
                    foreach (DataRow row in table.Rows)
                    {
                        var values = lines[k++].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < table.Columns.Count; j++) row[j] = values[j];
                    }
            }
            lat.SaveUniverseChange();
            return lat;
        }
    }
}

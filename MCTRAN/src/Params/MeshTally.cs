/*
 * Describes one mesh tally and converts it to and from a TMSH text statement. The data are an
 * index, a mesh type, an estimator type, a title, and up to four dimensions of bin boundaries. The
 * constructor builds a four-row Tally table, one row per dimension, and the Dim flags decide which
 * rows are written and which are read as bins. ToString and FromString are inverse forms without
 * the TMSH keyword, and INP and Text add that keyword. The indexer and Get1 turn a row's cells
 * into interval labels or plain numbers.
 */
using System.Data;
using System.Collections.Generic;
using System;

namespace Params
{
    public class MeshTally
    {
        /// <summary>
        /// index of mesh tally
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// name of mesh tally 
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// description of mesh tally
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// transform of mesh tally
        /// </summary>
        public Transform Transform { get; set; }
        /// <summary>
        /// table for edits
        /// </summary>
        public DataTable Tally { get; set; }
        /// <summary>
        /// cartesian, spheric or cylinderic
        /// </summary>
        public MeshType MeshType { get; set; }
        /// <summary>
        /// type of estimation for mesh tally
        /// </summary>
        public MeshTallyType MeshTallyType { get; set; }
        /// <summary>
        /// flags for the dimensions that are used
        /// </summary>
        public bool[] Dim = new bool[4];

        /// <summary>
        /// The columns are Initial followed by 25 pairs, n0/UB1 through n24/UB25, for 51 in all.
        /// Rows 0 to 3 hold dimensions 1 to 4 and start empty. The defaults are a Cartesian mesh
        /// and Flux estimation.
        /// </summary>
        public MeshTally()
        {
            Tally = new DataTable();
            Tally.Columns.Add(new DataColumn("Initial", typeof(double)));
            for (int i = 0; i < 25; i++)
            {
                Tally.Columns.Add(new DataColumn("n" + i, typeof(double)));
                Tally.Columns.Add(new DataColumn("UB" + (i + 1), typeof(double)));
            }
            Tally.Rows.Add(Tally.NewRow());
            Tally.Rows.Add(Tally.NewRow());
            Tally.Rows.Add(Tally.NewRow());
            Tally.Rows.Add(Tally.NewRow());
            this.MeshType = Params.MeshType.Cartesian;
            this.MeshTallyType = Params.MeshTallyType.Flux;
        }
        /// <summary>
        /// INP file text that contains information of the mesh tally.
        /// </summary>
        public string INP
        {
            get
            {
                // Produces the same text as Text: TMSH and the header numbers, the quoted title,
                // then one &DIM line per flagged dimension. Each &DIM line lists every cell, with
                // empty cells written as blanks.
                string ret = "TMSH " + Index + " " + (int)MeshType + " " + (int)MeshTallyType;
                ret += "\n&TITLE \"" + Name + "\"";
                if (Dim[0])
                {
                    ret += "\n&DIM 1 ";
                    for (int i = 0; i < Tally.Columns.Count; i++)
                        ret += Tally.Rows[0][i] + " ";
                }
                if (Dim[1])
                {
                    ret += "\n&DIM 2 ";
                    for (int i = 0; i < Tally.Columns.Count; i++)
                        ret += Tally.Rows[1][i] + " ";
                }
                if (Dim[2])
                {
                    ret += "\n&DIM 3 ";
                    for (int i = 0; i < Tally.Columns.Count; i++)
                        ret += Tally.Rows[2][i] + " ";
                }
                if (Dim[3])
                {
                    ret += "\n&DIM 4 ";
                    for (int i = 0; i < Tally.Columns.Count; i++)
                        ret += Tally.Rows[3][i] + " ";
                }

                return ret;
            }
        }
        /// <summary>
        /// I.N.P text that contains information of the mesh tally (using: TMSH keyword).
        /// </summary>
        public string Text
        {
            get
            {
                return "TMSH " + this.ToString();
            }
        }

        public override string ToString()
        {
            // Enum values are written as their integer values, and FromString casts them back.
            string ret = Index + " " + (int)MeshType + " " + (int)MeshTallyType;
            ret += "\n&TITLE \"" + Name + "\"";
            if (Dim[0])
            {
                ret += "\n&DIM 1 ";
                for (int i = 0; i < Tally.Columns.Count; i++)
                    ret += Tally.Rows[0][i] + " ";
            }
            if (Dim[1])
            {
                ret += "\n&DIM 2 ";
                for (int i = 0; i < Tally.Columns.Count; i++)
                    ret += Tally.Rows[1][i] + " ";
            }
            if (Dim[2])
            {
                ret += "\n&DIM 3 ";
                for (int i = 0; i < Tally.Columns.Count; i++)
                    ret += Tally.Rows[2][i] + " ";
            }
            if (Dim[3])
            {
                ret += "\n&DIM 4 ";
                for (int i = 0; i < Tally.Columns.Count; i++)
                    ret += Tally.Rows[3][i] + " ";
            }

            return ret;
        }
        /// <summary>
        /// Sets object parameters from I.N.P text that contains information on the mesh tally.
        /// </summary>
        public static MeshTally FromString(string value)
        {
            MeshTally ret = new MeshTally();

            // Expects the ToString form without TMSH, because the first token must be the index.
            // Splitting on Dim or DIM leaves the header in str[0] and one chunk per dimension
            // after it.
            string[] str = value.Split(new string[] { "Dim", "DIM" }, StringSplitOptions.RemoveEmptyEntries);

            string[] lines = str[0].Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            ret.Index = int.Parse(lines[0]);
            ret.MeshType = (MeshType)int.Parse(lines[1]);
            ret.MeshTallyType = (MeshTallyType)int.Parse(lines[2]);
            try
            {
                // The title is whatever follows TITLE, trimmed of whitespace and &, with its first
                // and last characters (the quotes) removed. Description takes the fifth header
                // token. Any failure here is ignored, and fields not yet set stay unset.
                ret.Name = str[0].Split(new string[] { "TITLE" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim(' ', '\t', '\r', '\n', '&');
                ret.Name = ret.Name.Substring(1, ret.Name.Length - 2);
                ret.Description = lines[4];

            }
            catch { }


            for (int i = 1; i < str.Length; i++)
            {
                lines = str[i].Split(new char[] { ' ', '\t', '\r', '\n', '&' }, StringSplitOptions.RemoveEmptyEntries);
                // The first token of a chunk is the dimension number, 1 to 4, which selects row 0
                // to 3. The remaining tokens fill that row's cells from Initial onward, and the
                // double columns convert the strings.
                ret.Dim[int.Parse(lines[0]) - 1] = true;
                for (int j = 1; j < lines.Length; j++)
                {
                    ret.Tally.Rows[int.Parse(lines[0]) - 1][j - 1] = lines[j];
                }
            }
            return ret;
        }
        /// <summary>
        /// index by each the edit values.
        /// </summary>
        /// <param name="index">0-based ordinal for dimention row</param>
        /// <returns>List of intervals as "start:end" strings</returns>
        public List<string> this[int index]
        {
            get
            {
                List<string> ret = new List<string>();
                // An unused fourth dimension reports 0 to +∞, and any other unused dimension
                // reports -∞ to +∞.
                if (!Dim[index])
                {
                    if (index == 3)
                        ret.Add("0 : +∞");
                    else
                        ret.Add("-∞ : +∞");
                    return ret;
                }

                // Reads each start, count and end, then steps by two so each end becomes the next
                // start. For example, Initial 0, n0 2, UB1 10, n1 1, UB2 12 gives 0:5, 5:10 and
                // 10:12. The first empty cell fails to parse and ends the list.
                for (int i = 0; i < Tally.Columns.Count - 1; i += 2)
                {
                    double a, b, c, d;
                    try
                    {
                        a = double.Parse(Tally.Rows[index][i] + " ");
                        c = double.Parse(Tally.Rows[index][i + 1] + " ");
                        b = double.Parse(Tally.Rows[index][i + 2] + " ");
                        d = (b - a) / c;
                        for (int j = 0; j < c; j++)
                        {
                            ret.Add(a + ":" + (a + d));
                            a += d;
                        }
                    }
                    catch
                    {
                        return ret;
                    }
                }
                return ret;
            }
        }
        internal List<double> Get1(int index)
        {
            // Returns the row's values from Initial up to the first empty or unparsable cell, for
            // example [0, 2, 10].
            List<double> ret = new List<double>();
            for (int i = 0; i < Tally.Columns.Count; i++)
            {
                try
                {
                    ret.Add(double.Parse(Tally.Rows[index][i] + " "));
                }
                catch
                {
                    return ret;
                }
            }
            return ret;
        }
    }
}

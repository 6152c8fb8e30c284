/*
 * Stores a source either as rows of X, Y, Z points in a DataTable or, when the text cannot be read
 * as points, as the raw text kept in Location. FromString fills one of the two forms. Text and INP
 * write the points back as a line starting with "sour", and only Text writes the raw-text form.
 */
using System;
using System.Data;

namespace Params
{
    public class Source
    {
        /// <summary>
        /// Set only on FromString's failure path; when true, Text and INP ignore the table.
        /// </summary>
        public bool IsSrcFile = false;
        public DataTable Table { get; set; }
        public string Location = "";
        public Source()
        {
            Table = new DataTable();
            Table.Columns.Add(new DataColumn("X", typeof(Double)));
            Table.Columns.Add(new DataColumn("Y", typeof(Double)));
            Table.Columns.Add(new DataColumn("Z",typeof(Double)));
        }

        internal static Source FromString(string text)
        {
            Source source = new Source();
            try
            {
                // Tokens are taken three at a time, so "1 2 3 4 5 6" gives rows (1,2,3) and
                // (4,5,6); empty text gives no rows, and Text then returns an empty string.
                var arr=text.Split(new char[]{ ' '}, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < arr.Length; i += 3)
                {
                    var row = source.Table.NewRow();
                    row["X"] =double.Parse( arr[i].ToString());
                    row["Y"] = double.Parse(arr[i + 1].ToString());
                    row["Z"] = double.Parse(arr[i + 2].ToString());
                    source.Table.Rows.Add(row);
                }
                return source;
            }
            catch 
            {
                // Any token that is not a number, or a count not divisible by three such as "1 2",
                // turns the whole text into a location; rows added before the failure stay in
                // Table but are no longer written.
                source.IsSrcFile = true;
                source.Location = text;
                return source;
            }
        }

        internal string Text
        {
            get
            {
                if (IsSrcFile)
                    return "sour " + Location;
                if (Table.Rows.Count == 0)
                {
                    return "";
                }               
                var txt = "sour ";
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    // Each row adds "X Y Z " with a trailing space, so two rows give "sour 1 2 3 4
                    // 5 6 ".
                    txt += (double.Parse(Table.Rows[i]["X"].ToString())) + " " +
                        (Table.Rows[i]["Y"]) + " " +
                        (Table.Rows[i]["Z"]) + " ";
                }                
                return txt;
            }
        }

        internal string INP
        {
            get
            {
                // Unlike Text, a source in location form writes nothing here.
                if (IsSrcFile)
                    return "";
                if (Table.Rows.Count == 0)
                {
                    return "";
                }
                var txt = "sour ";
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    txt += (double.Parse(Table.Rows[i]["X"].ToString())) + " " +
                        (Table.Rows[i]["Y"]) + " " +
                        (Table.Rows[i]["Z"]) + " ";
                }              
                return txt;
            }
        }
    }
}

/*
 * Models a universe with an index, description, display colour and cell list, parsed from input
 * text and written back as text. Text, Parameter and ToString1 gather cell numbers from the shared
 * General.Cells collection by matching each cell's Universe string to this index, rather than
 * reading Cells. PickRandomColor picks colours unlike those of existing universes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace Params
{
    public class Universe
    {
        public int Index { get; set; }
        public string Description { get; set; }
        public Color Color { get; set; }
        /// <summary>
        /// Builds a new brush on every read, so a binding sees the current Color.
        /// </summary>
        public SolidColorBrush UColor { get { return new SolidColorBrush() { Color = Color }; } }

        public List<int> Cells { get; set; }

        public static Universe FromString(string value)
        {
            Universe univ = new Universe();
            string[] v = null;
            // Text before GUI holds the index and cell numbers; the part after it holds the colour
            // and description.
            if (value.Contains("GUI"))
            {
                v = value.Trim().Split(new string[] { "GUI" }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting on single spaces keeps the empty token before the leading space, so
                // n[0] is empty and the colour sits at n[1].
                string[] n = v[1].Split(new char[] { ' ' });
                try
                {
                    // Example: " 10.200.30 fuel pin" gives colour (10,200,30) and description
                    // "fuel pin", as Text wrote it.
                    string[] m = n[1].Split(new char[] { '.' });
                    univ.Color = Color.FromRgb(byte.Parse(m[0]), byte.Parse(m[1]), byte.Parse(m[2]));
                    univ.Description = string.Join(" ", n.Skip(2));
                }
                catch
                {
                    // If the colour is missing or is not three byte values, every token becomes
                    // the description, each followed by a space, and Color stays the white set by
                    // the constructor.
                    univ.Description = "";
                    for (int cr = 0; cr < n.Length; cr++)
                    {
                        univ.Description += n[cr];
                        univ.Description += " ";
                    }
                }
            }
            else
            {
                univ.Color = Colors.Black;
            }

            // The first token is the index and the rest are cell numbers; a non-numeric token
            // makes int.Parse throw to the caller.
            v = (v == null) ? value.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : v[0].Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            univ.Index = int.Parse(v[0]);
            for (int cr = 1; cr < v.Length; cr++)
            {
                univ.Cells.Add(int.Parse(v[cr]));
            }

            return univ;
        }
        
        /// <summary>
        /// Returns a colour whose channel distance sum to every universe with a positive index is
        /// at least 100. The bound drops by one after each rejected colour, so the loop always ends.
        /// </summary>
        public static Color PickRandomColor(List<Universe> list)
        {
                Random rnd = new Random();
                // Random.Next excludes its upper bound, so red and green lie in 50..254 and blue
                // in 80..254.
                Color clr = Color.FromRgb((byte)rnd.Next(50, 255), (byte)rnd.Next(50, 255), (byte)rnd.Next(80, 255));
                if (list == null) return clr;
                int limit = 100;
                // Universes with index 0 or below are ignored. Example: against (100,100,100), the
                // candidate (120,90,130) differs by 20+10+30 = 60 < 100, so it is rejected and the
                // bound becomes 99.
                while (list.Any(mat => {
                       if (mat.Index > 0)
                       {
                           Color c = mat.Color;
                           return Math.Abs(c.R - clr.R) + Math.Abs(mat.Color.G - clr.G) + Math.Abs(mat.Color.B - clr.B) < limit;
                       }
                       else
                           return false;
               }))
                        {
                            clr = Color.FromRgb((byte)rnd.Next(50, 255), (byte)rnd.Next(50, 255), (byte)rnd.Next(80, 255));
                            limit--;
                        }
                return clr;
        }

        public string Text
        {
            get
            {
                // Cell numbers here come from General.Cells, not from Cells; a null Description
                // prints as nothing.
                return "GUI " + Color.R + "." + Color.G + "." + Color.B + " " + Description + "\nUNIV " + ToString1();
            }
        }
        public string Parameter
        {
            get
            {
                string str = "";
                for (int cr = 0; cr < Params.General.Cells.Count; cr++)
                {
                    // Matches by exact text, so a cell whose Universe is "01" does not count for
                    // index 1.
                    if (General.Cells.ElementAt(cr).Universe == this.Index.ToString())
                    {
                        str = str + General.Cells.ElementAt(cr).Index + " ";
                    }
                }
                return str.Trim();
            }
        }
        public override string ToString()
        {
            return this.Index.ToString();
        }
        public string ToString1()
        {
            // Gives the index followed by the matching cell indices, e.g. "3 12 14"; with no match
            // it is just "3".
            string str = this.Index + " ";
            for (int cr = 0; cr < Params.General.Cells.Count; cr++)
            {
                if (General.Cells.ElementAt(cr).Universe == this.Index.ToString())
                {
                    str = str + General.Cells.ElementAt(cr).Index + " ";
                }
            }
            return str.Trim();
        }
        /// <summary>
        /// Description stays null here, unlike the parameterless constructor.
        /// </summary>
        public Universe(int Index, Color Color)
        {
            Cells = new List<int>();
            this.Index = Index;
            this.Color = Color;
        }

        public Universe()
        {
            Cells = new List<int>();
            this.Index = 1;
            this.Description = "";
            this.Color = Colors.White;
        }
    }
}

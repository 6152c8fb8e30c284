/*
 * Holds criticality-run settings with defaults and converts them to and from a single line of
 * whitespace-separated numbers.
 */
using System;

namespace Params
{
    public class KCODE
    {
        public double N_HISTORY { get; set; }
        public double MAX_HISTORY { get; set; }
        public double INITIAL_KEFF { get; set; }
        public double INACTIVE_CYCLE { get; set; }
        public double TOTAL_CYCLE { get; set; }

        public KCODE()
        {
            N_HISTORY = 5000;
            MAX_HISTORY = 300000;
            INITIAL_KEFF = 1.0;
            INACTIVE_CYCLE = 30.0;
            TOTAL_CYCLE = 100.0;
        }

        /// <summary>
        /// properties separated by space
        /// </summary>
        public override string ToString()
        {
            // Field order is N_HISTORY, INITIAL_KEFF, INACTIVE_CYCLE, TOTAL_CYCLE, MAX_HISTORY,
            // the same positions FromString reads back.
            return N_HISTORY + " " + INITIAL_KEFF + " " + INACTIVE_CYCLE + " " + TOTAL_CYCLE+ " " + MAX_HISTORY;
        }

        public string Text
        {
            get
            {
                // FromString must get the line without this "KCODE " prefix, since it parses the
                // first field as a number.
                return "KCODE " + this.ToString();
            }
        }

        public static KCODE FromString(string value)
        {
            KCODE kcode = new KCODE();
            // Tabs and runs of spaces both act as one separator; fewer than four fields throws on
            // indexing.
            string[] split = value.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            kcode.N_HISTORY = double.Parse(split[0]);
            kcode.INITIAL_KEFF = double.Parse(split[1]);
            kcode.INACTIVE_CYCLE = double.Parse(split[2]);
            kcode.TOTAL_CYCLE = double.Parse(split[3]);
            // The fifth field is optional; if it is missing or unparsable, the constructor default
            // of 300000 stays.
            try { kcode.MAX_HISTORY = double.Parse(split[4]); }
            catch { }
            return kcode;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;

namespace Params
{
    /// <summary>
    /// One higher Legendre order of a material's scattering: a group × group table.
    /// </summary>
    public class Legendre
    {
        public DataTable LegenreTable { get; set; }

        public Legendre(int group, int order)
        {
            LegenreTable = LegendreOrder.NewTable("P" + order, group, group);
        }
    }

    /// <summary>
    /// A material's cross-section tables. SigmaLeg ("XS") has one column per group and the rows
    /// Σt, χ, Σf, ν, then the scattering rows 1→g … G→g; Legendres holds one table per higher
    /// Legendre order.
    /// </summary>
    public class LegendreOrder
    {
        private const int FissionRows = 3;

        public DataTable SigmaLeg { get; set; }
        public List<Legendre> Legendres { get; set; }
        private bool fissionable;

        public LegendreOrder(int group, int legendre, bool fissionable)
        {
            this.fissionable = fissionable;
            SigmaLeg = NewTable("XS", group + 1 + FissionRows, group);
            Legendres = new List<Legendre>();
            for (int l = 0; l < legendre; l++)
                Legendres.Add(new Legendre(group, l + 1));
        }

        /// <summary>
        /// The message key of the fission check: "X_fission" when χ (row 1) does not add up to 1
        /// after rounding to 4 decimals, empty otherwise.
        /// </summary>
        public string FissError
        {
            get
            {
                if (!fissionable) return "";
                double sum = 0;
                for (int j = 0; j < SigmaLeg.Columns.Count; j++)
                    sum += Convert.ToDouble(SigmaLeg.Rows[1][j]);
                return Math.Round(sum, 4) == 1 ? "" : "X_fission";
            }
        }

        /// <summary>Reshapes every table to the new group count, keeping the values that still fit.</summary>
        public void Group_Changed(int newGroup)
        {
            SigmaLeg = Resize(SigmaLeg, newGroup + 1 + FissionRows, newGroup);
            foreach (Legendre l in Legendres)
                l.LegenreTable = Resize(l.LegenreTable, newGroup, newGroup);
        }

        /// <summary>Adds or drops the tables of the higher orders.</summary>
        public void Legendre_Changed(int newLegendre)
        {
            int group = SigmaLeg.Columns.Count;
            while (Legendres.Count > newLegendre)
                Legendres.RemoveAt(Legendres.Count - 1);
            while (Legendres.Count < newLegendre)
                Legendres.Add(new Legendre(group, Legendres.Count + 1));
        }

        /// <summary>A material that is not fissionable has zeros in the χ, Σf and ν rows.</summary>
        public void Change_Fissionable(bool value)
        {
            fissionable = value;
            if (!value)
                for (int i = 1; i <= FissionRows; i++)
                    for (int j = 0; j < SigmaLeg.Columns.Count; j++)
                        SigmaLeg.Rows[i][j] = 0.0;
        }

        internal static DataTable NewTable(string name, int rows, int columns)
        {
            var table = new DataTable(name);
            for (int j = 0; j < columns; j++)
                table.Columns.Add("Σs→G" + (j + 1), typeof(double));
            for (int i = 0; i < rows; i++)
            {
                DataRow row = table.NewRow();
                for (int j = 0; j < columns; j++) row[j] = 0.0;
                table.Rows.Add(row);
            }
            return table;
        }

        private static DataTable Resize(DataTable old, int rows, int columns)
        {
            DataTable table = NewTable(old.TableName, rows, columns);
            for (int i = 0; i < Math.Min(rows, old.Rows.Count); i++)
                for (int j = 0; j < Math.Min(columns, old.Columns.Count); j++)
                    table.Rows[i][j] = old.Rows[i][j];
            return table;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Params
{
    /// <summary>
    /// A coordinate transform: a point given in the transform's frame lies at R·x + D in the
    /// global frame, with the 3×3 rotation R (row by row) and the displacement D.
    /// </summary>
    public class Transform
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public double[] Rotation { get; set; }
        public double[] Displacement { get; set; }

        /// <summary>The identity transform that new surfaces take (index 0).</summary>
        public static Transform Global { get; } = new Transform(0, "Global", "global transform", 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0);

        public Transform()
        {
            Name = "";
            Description = "";
            Rotation = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            Displacement = new double[3];
        }

        public Transform(int index, string name, string description,
            double r11, double r12, double r13, double r21, double r22, double r23,
            double r31, double r32, double r33, double d1, double d2, double d3)
        {
            Index = index;
            Name = name;
            Description = description;
            Rotation = new[] { r11, r12, r13, r21, r22, r23, r31, r32, r33 };
            Displacement = new[] { d1, d2, d3 };
        }

        /// <summary>
        /// The 4×4 homogeneous matrix that takes global coordinates into the transform's frame:
        /// x = Rᵀ·(g − D).
        /// </summary>
        public Matrix TRFM
        {
            get
            {
                var m = new double[4, 4];
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        m[i, j] = Rotation[j * 3 + i];
                        m[i, 3] -= Rotation[j * 3 + i] * Displacement[j];
                    }
                }
                m[3, 3] = 1;
                return new Matrix(m);
            }
        }

        /// <summary>The rotation is valid when its rows are orthonormal.</summary>
        public bool IsValid
        {
            get
            {
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                    {
                        double dot = 0;
                        for (int k = 0; k < 3; k++) dot += Rotation[i * 3 + k] * Rotation[j * 3 + k];
                        if (Math.Abs(dot - (i == j ? 1 : 0)) > 1e-4) return false;
                    }
                return true;
            }
        }

        /// <summary>The numbers of the card: index, rotation, displacement.</summary>
        private string Numbers
        {
            get { return Index + "  " + string.Join("  ", Rotation.Concat(Displacement)); }
        }

        /// <summary>The engine-input card.</summary>
        public string INP
        {
            get { return "TRAN " + Numbers; }
        }

        /// <summary>The project-file card: the GUI line with name and description, then TRAN.</summary>
        public string Text
        {
            get { return "GUI " + Name + " $ " + Description + "\nTRAN " + Numbers; }
        }

        /// <summary>The form FromString reads: the numbers, then name $ description.</summary>
        public override string ToString()
        {
            return Numbers + "  " + Name + " $ " + Description;
        }

        /// <summary>
        /// Reads "index r11 … r33 d1 d2 d3 [name $ description]"; null when it can't be read.
        /// </summary>
        public static Transform FromString(string value)
        {
            try
            {
                var txt = value.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var v = txt.Skip(1).Take(12).Select(double.Parse).ToArray();
                string rest = string.Join(" ", txt.Skip(13));
                int dollar = rest.IndexOf('$');
                string name = (dollar >= 0 ? rest.Substring(0, dollar) : rest).Trim();
                string description = dollar >= 0 ? rest.Substring(dollar + 1).Trim() : "";
                int index = int.Parse(txt[0]);
                return new Transform(index, name == "" ? "Transform" + index : name, description,
                    v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11]);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Writes the Text of every transform but Global, which every project has.</summary>
        public static void ExportToFile(List<Transform> list, string path)
        {
            using (var wr = new StreamWriter(path, false))
                foreach (var t in list.Where(m => m.Index != 0))
                    wr.WriteLine(t.Text);
        }

        /// <summary>Writes the same cards as ExportToFile to one sheet: a row per line, a cell per word.</summary>
        public static void ExportToExcel(List<Transform> list, string path)
        {
            using (var document = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var sheetData = new SheetData();
                document.AddWorkbookPart().Workbook = new Workbook(new Sheets());
                var worksheetPart = document.WorkbookPart.AddNewPart<WorksheetPart>();
                worksheetPart.Worksheet = new Worksheet(sheetData);
                document.WorkbookPart.Workbook.Sheets.Append(new Sheet() { Id = document.WorkbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "transformList" });
                foreach (var line in list.Where(m => m.Index != 0).SelectMany(m => m.Text.Split('\n')))
                    sheetData.Append(new Row(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(word => new DocumentFormat.OpenXml.Spreadsheet.Cell() { DataType = CellValues.String, CellValue = new CellValue(word) })));
            }
        }
    }
}

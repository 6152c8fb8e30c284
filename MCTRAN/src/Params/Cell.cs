/*
 * Models a geometry cell and converts it to and from a text card format. A cell has an index, a
 * material, a density, a logic expression over surface indices and an optional lattice. Text and
 * INP write a "GUI description" line followed by a "CELL index material density expression" line,
 * and FromString and Reload parse that layout back. ImportFromFile passes a file through
 * ListFromText, which joins continuation lines, strips comments, links lattices to their frame and
 * fill cells and merges the result into the shared General.Cells after asking the user. NewIndex,
 * GetSurfaces and the material lookups all read the shared General collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;

namespace Params
{
    /// <summary>
    /// Pairs a surface with the side of it that a cell uses; GetSurfaces produces these.
    /// </summary>
    public class CellSurface
    {
        public SurfaceDirection Direction { get; set; }
        public Surface Surface { get; set; }
    }

    /// <summary>
    /// Material must be set before ToString, Text or INP is read, because each of them dereferences
    /// it. FromString leaves Material null, and the caller resolves it from MatIndex.
    /// </summary>
    public class Cell : AsTextCC200
    {


        public string Universe { get; set; }
        public string Description { get; set; }
        public int Index { get; set; }

        public Material Material { get; set; }

        public double Density { get; set; }
        /// <summary>
        /// Starts empty, so GetSurfaces returns an empty list for a cell with no expression.
        /// </summary>
        private string logicExpr = "";


        public string LogicExpr
        {
            get { return logicExpr; }
            set { logicExpr = value; }
        }

        public Lattice Lattice { get; set; }

        private bool isl;

        /// <summary>
        /// The getter depends only on Lattice: it is true exactly when Lattice is set, and
        /// assigning through the setter does not change what it returns.
        /// </summary>
        public bool IsLattice
        {
            get
            {
                return (Lattice == null ? false : true);
            }
            set
            {
                this.isl = value;

            }
        }

        /// <summary>
        /// Splits away operators, parentheses, spaces and minus signs so that only index tokens
        /// remain; for example, "-1 (2:3)" gives "1", "2" and "3". A surface that has sub-surfaces
        /// contributes each of them instead of itself. Every entry is marked Negative whatever its
        /// sign was, and a surface named twice appears twice.
        /// </summary>
        public List<CellSurface> GetSurfaces()
        {
            string[] temp = this.logicExpr.Split(new char[] { 'U', '#', ')', '(', '∩', ' ', '-', ':' }, StringSplitOptions.RemoveEmptyEntries);

            List<CellSurface> lst = new List<CellSurface>();
            Surface s;
            for (int i = 0; i < temp.Length; i++)
            {
                // An index with no matching surface yields null and is skipped.
                s = General.Surfaces.FirstOrDefault(m => m.Index == temp[i]);
                if (s == null) continue;
                if (s.SubSurf.Count == 0)
                {
                    lst.Add(new CellSurface() { Surface = s, Direction = SurfaceDirection.Negative });

                }
                else
                {
                    for (int j = 0; j < s.SubSurf.Count; j++)
                    {
                        lst.Add(new CellSurface() { Surface = s.SubSurf.ElementAt(j), Direction = SurfaceDirection.Negative });
                    }
                }
            }
            return lst;

        }
        /// <summary>
        /// Produces the two-line form that ListFromText reads back. Each '∩' becomes a space, so
        /// intersected terms come out as separate words.
        /// </summary>
        public string Text
        {
            get { return "GUI " + this.Description + "\nCELL " + ToString().Replace('∩', ' '); }
        }

        public override string ToString()
        {
            return Index.ToString() + " " + this.Material.Index + " " + Density + " " + LogicExpr;
        }
        /// <summary>
        /// Parses "index material density expression [GUI description]". Example: "5 2 1.2 -1 2 GUI
        /// fuel" gives index 5, MatIndex 2, density 1.2, expression " -1 2" and description "
        /// fuel". Material is left null, and any parse failure returns null.
        /// </summary>
        public static Cell FromString(string value)
        {
            try
            {
                // The parameterless constructor also calls NewIndex and sets the vacuum material;
                // Update below overwrites both.
                Cell temp = new Cell();
                string[] s = value.Trim().Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                temp.MatIndex = int.Parse(s[1]);

                string logic = "";
                int i = 3;
                for (i = 3; i < s.Length && s[i] != "GUI"; i++)
                {
                    logic += " " + s[i];
                }
                // Steps over the "GUI" token itself. When there is no such token, i passes the end
                // and no description is read.
                i++;
                for (; i < s.Length; i++)
                {
                    temp.Description += " " + s[i];
                }
                temp.Update(int.Parse(s[0]), null, double.Parse(s[2]), logic);
                return temp;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Re-parses this cell from text laid out as index, material, density, expression. The
        /// expression is the raw text after the density, so its spacing is kept and any GUI text
        /// stays inside it. Returns false on a parse failure, though MatIndex and Material may
        /// already have changed by then.
        /// </summary>
        public bool Reload(string value)
        {
            try
            {
                string[] str = value.Trim().Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                this.MatIndex = int.Parse(str[1]);
                this.Material = General.Materials.FirstOrDefault(m => m.Index == MatIndex);


                // Offset of the logic expression: the position just after the third field. For
                // "10 2 1.5 -1 2" this is 8, and Substring(8) is " -1 2".
                string tv = value.Trim();
                // Each IndexOf starts after the previous field, so in "2 2 2 -1" the density is
                // still found at its own position, giving offset 5 and " -1".
                int inter = tv.IndexOf(str[2], tv.IndexOf(str[1], str[0].Length) + str[1].Length) + str[2].Length;
                this.Index = int.Parse(str[0]);
                this.Density = double.Parse(str[2]);
                this.LogicExpr = value.Trim().Substring(inter).Trim();

                this.IsValid = true;

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A new cell gets the index after the largest in General.Cells, the vacuum material, zero
        /// density and an empty expression.
        /// </summary>
        public Cell()
        {
            Description = "";
            IsLattice = false;
            this.Update(NewIndex(), Params.Material.Vaccum, 0, "");
        }
        public Cell(int Index, Material Material, double Density, string LogicExpr)
        {
            this.IsLattice = false;
            this.Update(Index, Material, Density, LogicExpr);
        }

        /// <summary>
        /// Sets the four core fields together and marks the cell valid; both constructors and
        /// FromString go through here.
        /// </summary>
        public void Update(int Index, Material Material, double Density, string LogicExpr)
        {
            this.Index = Index;
            this.Material = Material;
            this.Density = Density;
            this.LogicExpr = LogicExpr;
            this.IsValid = true;
        }


        public bool IsValidLogicExpr(string LogicExpr, int index, string prev, int Paranthiz)
        {
            if (LogicExpr.Substring(index, LogicExpr.Length - index).Trim() == "")
            {
                return true;
            }
            else
            {
                string ch = "";
                while (true)
                {
                    ch = LogicExpr.Substring(index, 1);
                    if (ch == "(")
                    {
                        return IsValidLogicExpr(LogicExpr, index + 1, "(", Paranthiz + 1);
                    }
                    if (ch == ")")
                    {
                        return IsValidLogicExpr(LogicExpr, index + 1, ")", Paranthiz - 1);
                    }
                    if (index + 1 >= LogicExpr.Length)
                    {
                        break;
                    }
                    index++;
                }
            }
            return true;
        }



        /// <summary>
        /// Null is returned both when reading or parsing throws and when the user cancels an index
        /// clash. Otherwise the list holds only cells whose indices are new.
        /// </summary>
        public static List<Cell> ImportFromFile(string path)
        {
            try
            {
                StreamReader sr = new StreamReader(path);
                string temp = sr.ReadToEnd();
                return ListFromText(temp);
            }
            catch { }
            return null;
        }



        /// <summary>
        /// Writes one sheet named "materialList". Each line of every cell's Text becomes a row, and
        /// each word becomes a string cell, so "GUI core\nCELL 3 1 2.5 -1 2" gives the rows GUI,
        /// core and CELL, 3, 1, 2.5, -1, 2. Exceptions are swallowed, and the inner handler still
        /// closes the document.
        /// </summary>
        public static void ExportToExcel(List<Cell> Cells, string path)
        {
            try
            {
                SpreadsheetDocument spreadSheet = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
                try
                {
                    spreadSheet.AddWorkbookPart();
                    spreadSheet.WorkbookPart.Workbook = new Workbook();
                    spreadSheet.WorkbookPart.Workbook.Sheets = new Sheets();
                    WorksheetPart workSheetPart = spreadSheet.WorkbookPart.AddNewPart<WorksheetPart>();
                    SheetData sheetData = new SheetData();
                    workSheetPart.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet(sheetData);

                    Sheets sheets = spreadSheet.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                    string relationShipId = spreadSheet.WorkbookPart.GetIdOfPart(workSheetPart);
                    uint sheetId = 1;
                    if (sheets.Elements<Sheet>().Count() > 0)
                    {
                        sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                    }
                    Sheet newSheet = new Sheet() { Id = relationShipId, SheetId = sheetId, Name = "materialList" };
                    sheets.Append(newSheet);
                    Row rows = new Row();
                    DocumentFormat.OpenXml.Spreadsheet.Cell cell;
                    string[] lines;
                    string[] words;
                    Cell m;
                    for (int i = 0; i < Cells.Count; i++)
                    {
                        m = Cells.ElementAt(i);
                        lines = m.Text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int l = 0; l < lines.Length; l++)
                        {
                            rows = new Row();
                            words = lines[l].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int j = 0; j < words.Length; j++)
                            {
                                cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
                                cell.DataType = CellValues.String;
                                cell.CellValue = new CellValue(words[j]);
                                rows.AppendChild(cell);
                            }
                            sheetData.Append(rows);
                        }

                    }


                    spreadSheet.Close();
                }
                catch { spreadSheet.Close(); }

            }
            catch { }
        }




        /// <summary>
        /// Works in two stages. First it builds logical lines and dispatches each on its first
        /// word: GUI is held for the next card, CELL and LATT are parsed, and any other word is
        /// ignored. Then it links lattices to cells and merges the result with General.Cells.
        /// </summary>
        private static List<Cell> ListFromText(string text)
        {
            List<Cell> lst = new List<Cell>();
            List<Lattice> laties = new List<Lattice>();
            string[] lines;
            string line = "";

            string pre = "";
            string nline = "";
            int temp;
            int k = 0;
            string cG = "";
            string[] ls = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < ls.Length; i++)
            {
                nline = ls[i];
                k = nline.IndexOf("!");
                if (k >= 0)
                {
                    // Keeps the text before "!"; a "!" in the first column empties the line.
                    nline = nline.Substring(0, k);
                }
                if (nline.Trim().EndsWith("&") && nline.Trim().StartsWith("&"))
                {
                    // A line both starting and ending with "&" drops both marks.
                    line += " " + nline.Trim().Substring(1, nline.Trim().Length - 2).Trim();
                    continue;
                }

                // A trailing "&" continues the card on the next line, so nothing is parsed yet.
                // Example: "CELL 1 2 1.0 -1 &" followed by "2" becomes "CELL 1 2 1.0 -1 2".
                if (nline.Trim().EndsWith("&"))
                {
                    line += " " + nline.Trim().Substring(0, nline.Trim().Length - 1).Trim();
                    continue;
                }
                if (nline.Trim().StartsWith("&"))
                {
                    line += " " + nline.Trim().Substring(1, nline.Trim().Length - 1).Trim();
                }
                else
                {
                    line += " " + nline;
                }

                // A following line that starts with "&" also belongs to this card, so parsing
                // waits for it.
                if (i + 1 < ls.Length)
                {
                    if (ls[i + 1].Trim().StartsWith("&"))
                    {
                        continue;
                    }
                }
                line = line.Trim();
                lines = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 0)
                {
                    line = "";
                    continue;
                }
                switch (lines[0].ToUpper())
                {
                    // The whole GUI line, keyword included, waits in cG until the next CELL or
                    // LATT card consumes it.
                    case "GUI":
                        {
                            cG = line;
                            break;
                        }
                    case "CELL":
                        {
                            // Appending the GUI line puts its "GUI" marker after the expression,
                            // where FromString looks for it; Substring(4) removes the CELL
                            // keyword.
                            line += " " + cG;
                            cG = "";
                            Cell cell = FromString(line.Substring(4));

                            Cell vc = cell;
                            // An unknown material index falls back to the first material. A card
                            // that FromString cannot parse yields null, which throws here and
                            // makes ImportFromFile return null.
                            vc.Material = General.Materials.FirstOrDefault(m => m.Index == cell.MatIndex) ?? General.Materials.ElementAt(0);
                            lst.Add(cell);
                            // Lattices already read are relinked each time a cell is added, so a
                            // lattice may come before the cells it names.
                            foreach (Lattice lat in laties)
                            {
                                lat.CellFrame = lst.FirstOrDefault(m => m.Index == lat.CellFrameIndex);
                                lat.CellFill = lst.FirstOrDefault(m => m.Index == lat.CellFillIndex);
                            }
                            break;
                        }
                    case "LATT":
                        {
                            // Lattice.OutLines gives the number of data lines that follow. They
                            // are read here directly, which advances the outer index i; running
                            // past the last line throws.
                            temp = Lattice.OutLines(line);
                            if (cG.Length > 0)
                            {
                                line = line + " " + cG.Substring(4, cG.Length - 4);
                            }
                            cG = "";
                            // Only non-blank data lines are counted. A line ending in "&" is
                            // joined to the next one, and each finished line is added after a
                            // newline.
                            for (int j = 0; j < temp; )
                            {
                                nline = ls[++i];
                                if (nline.Trim().EndsWith("&"))
                                {
                                    pre += " " + nline.Trim().Substring(0, nline.Trim().Length - 1).Trim();
                                    continue;
                                }

                                pre += " " + nline;
                                if (pre.Trim().Length > 0)
                                {
                                    line += "\n" + pre.Trim();
                                    j++;
                                }
                                pre = "";
                            }
                            Lattice temp2 = Params.Lattice.FromString(line.Substring(4).Trim());

                            temp2.CellFrame = lst.FirstOrDefault(m => m.Index == temp2.CellFrameIndex);
                            temp2.CellFill = lst.FirstOrDefault(m => m.Index == temp2.CellFillIndex);
                            // The fill cell may not be read yet; the final pass links it then.
                            if (temp2.CellFill != null)
                            {
                                temp2.CellFill.Lattice = temp2;
                            }
                            laties.Add(temp2);
                            break;
                        }
                }



                line = "";
                continue;

            }

            // Runs once every cell is known: each fill cell receives its lattice, and frame and
            // fill are linked again.
            foreach (Lattice lat in laties)
            {
                Cell v;
                v = lst.FirstOrDefault(m => m.Index == lat.CellFillIndex);
                if (v != null)
                {
                    v.Lattice = lat;
                }

                lat.CellFrame = lst.FirstOrDefault(m => m.Index == lat.CellFrameIndex);
                lat.CellFill = lst.FirstOrDefault(m => m.Index == lat.CellFillIndex);
            }

            // Each parsed index already present in General.Cells prompts Yes, No or Cancel. Yes
            // copies the parsed values into the existing cell in place, and No keeps that cell.
            // Cancel returns null at once, but replacements already made with Yes stay applied.
            var added = new List<Cell>();
            foreach (Cell cc in lst)
            {
                Cell v = General.Cells.FirstOrDefault(m => m.Index == cc.Index);
                if (v != null)
                {
                    MessageBoxResult rep = Xceed.Wpf.Toolkit.MessageBox.Show("Cell index " + cc.Index + " " + General.GetMessage("cell_replace"), General.Project,
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (rep == MessageBoxResult.Yes)
                    {
                        v.Index = cc.Index;
                        try
                        {
                            // FirstOrDefault returns null instead of throwing, so an unknown
                            // material falls back to the first material.
                            v.Material = General.Materials.FirstOrDefault(m => m.Index == cc.MatIndex) ?? General.Materials.ElementAt(0);
                        }
                        catch
                        {
                            v.Material = General.Materials.ElementAt(0);
                        }
                        v.Density = cc.Density;
                        v.Description = cc.Description;
                        v.LogicExpr = cc.LogicExpr;
                        v.Universe = cc.Universe;
                        if (cc.Lattice != null) { v.Lattice = cc.Lattice; }
                    }
                    else
                    {
                        if (rep == MessageBoxResult.Cancel)
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    // New indices are returned; the caller adds them.
                    added.Add(cc);
                }
            }


            return added;
        }

        /// <summary>
        /// Writes every cell in General.Cells as its Text, followed by its lattice's Text when it
        /// has one. The file is overwritten, and a null General.Cells gives an empty file.
        /// </summary>
        internal static void ExportToFile(List<Cell> list, string path)
        {
            StreamWriter sw = new StreamWriter(path);
            for (int i = 0; General.Cells != null && i < General.Cells.Count; i++)
            {
                sw.WriteLine(General.Cells.ElementAt(i).Text);
                if (General.Cells.ElementAt(i).Lattice != null)
                {
                    sw.WriteLine(General.Cells.ElementAt(i).Lattice.Text);
                }
            }
            sw.Close();
        }

        public bool IsFrame
        {
            get
            {

                return true;
            }
        }

        /// <summary>
        /// With indices 3 and 7 this returns 8; gaps are not reused.
        /// </summary>
        internal static int NewIndex()
        {
            if (General.Cells == null || General.Cells.Count == 0)
            {
                return 1;
            }
            return General.Cells.Max(m => m.Index) + 1;
        }

        /// <summary>
        /// Requires 6 or 8 surfaces ordered as consecutive parallel pairs: (0,1), (2,3) and so on.
        /// With 6 surfaces, faces 0, 2 and 4 must be mutually perpendicular. With 8, face 6 must be
        /// perpendicular to faces 0, 2 and 4.
        /// </summary>
        internal static bool IsFrameCell(List<Surface> surf)
        {
            if (surf.Count != 6 && surf.Count != 8)
            {
                return false;
            }
            for (int i = 0; i < surf.Count; i += 2)
            {
                if (!surf.ElementAt(i).IsParallel(surf.ElementAt(i + 1)))
                {
                    return false;
                }
            }
            if (surf.Count == 6)
            {
                if (!surf.ElementAt(0).IsPerpendicular(surf.ElementAt(2)) ||
                    !surf.ElementAt(0).IsPerpendicular(surf.ElementAt(4)) ||
                     !surf.ElementAt(2).IsPerpendicular(surf.ElementAt(4)))
                {
                    return false;
                }
            }
            if (surf.Count == 8)
            {
                if (!surf.ElementAt(0).IsPerpendicular(surf.ElementAt(6)) ||
                      !surf.ElementAt(2).IsPerpendicular(surf.ElementAt(6)) ||
                       !surf.ElementAt(4).IsPerpendicular(surf.ElementAt(6)))
                {
                    return false;
                }
            }
            return true;
        }

        public string ErrorCode { get; set; }

        public bool IsValid { get; set; }

        public int MatIndex { get; set; }

        /// <summary>
        /// Gives the same two lines as Text, but leaves '∩' in the expression.
        /// </summary>
        public string INP
        {

            get
            {
                return "GUI " + Description + "\nCELL " + Index + " " + this.Material.Index + " " + Density + " " + LogicExpr;
            }
        }
    }
}

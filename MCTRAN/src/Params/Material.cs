/*
 * Holds one material's name, description, display color and cross-section tables, and converts it
 * to and from a line-based text form. FromString and Reload read a header line of index, fission
 * flag and Legendre count, which may carry NAME:, DES: and COLOR: tags, and then fill
 * LegOrder.SigmaLeg and one square table per Legendre order. ToString, Text and INP write the same
 * layout back out. ImportFromFile and ListFromText read a whole file of GUI and MATERIALE
 * statements into a list, and ExportToFile and ExportToExcel write a list out, skipping its first
 * element. Group must be known before parsing, because it fixes how many data lines are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Data;
using System.IO;

namespace Params
{
    public class Material : IDisposable
    {
        /// <summary>
        /// Backing field of Fissionable. The parsers set the property and then read this field
        /// directly.
        /// </summary>
        bool fissionable;
        public SolidColorBrush MaterialColor { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Holds the SigmaLeg table and the Legendre tables. The parsers and constructors rebuild
        /// it, and Dispose sets it to null.
        /// </summary>
        public LegendreOrder LegOrder { get; set; }
        public int Group { get; set; }
        public int Legendre { get; set; }

        /// <summary>
        /// Always an empty string in this class.
        /// </summary>
        public string Warning
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Reload material data from text.
        /// </summary>
        public bool Reload(string text)
        {
            // Keeps the current Group, so the text must hold data sized for that group count. Any
            // exception makes the result false, and fields assigned before the failure keep their
            // new values.
            try
            {
                Material mat = this;
                string[] lines = text.Split('\n');

                string[] words = lines[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                mat.Index = int.Parse(words[0]);
                // Only the token "1" marks the material as fissionable.
                mat.Fissionable = words[1] == "1" ? true : false;
                mat.Legendre = int.Parse(words[2]);
                // The Fissionable setter just above acts on the previous LegOrder. This new one is
                // then built with the parsed sizes and replaces all of the old table data.
                mat.LegOrder = new LegendreOrder(mat.Group, mat.Legendre, mat.fissionable);
               
                try
                {

                    int groupString = lines[0].IndexOf("NAME:");
                    int descString = lines[0].IndexOf("DES:");
                    int ColorString = lines[0].IndexOf("COLOR:");
                   
                    // The +5 skips "NAME:" and the -6 drops the space before "DES:". For "0 1 2
                    // NAME:Fuel DES:core COLOR:10.20.30", NAME: is at 6 and DES: at 16, so the
                    // length is 16-6-6 = 4 and the name is "Fuel". In the same way, COLOR: at 25
                    // gives the description 25-16-5 = 4 characters, "core".
                    mat.Name = lines[0].Substring(groupString + 5, descString - groupString - 6);
                    mat.Description = lines[0].Substring(descString + 4, ColorString - descString - 5);
                    // The color tag must come last on the line and hold three dot-separated values
                    // from 0 to 255. A value above 255 makes byte.Parse throw, which sends control
                    // to the fallback below.
                    string[] color = lines[0].Substring(ColorString + 6).Split('.');
                    mat.MaterialColor = new SolidColorBrush(Color.FromRgb(byte.Parse((color[0])), byte.Parse(color[1]), byte.Parse(color[2])));
                }
                catch (Exception)
                {
                    // If a tag is missing or malformed, the name falls back to "MAT_" plus the
                    // index and the color is left null. Callers such as ListFromText then choose a
                    // color. Text with no tags at all (the ToString form) keeps the name,
                    // description and color the material has.
                    if (lines[0].Contains(":"))
                    {
                        mat.Name = "MAT_" + words[0];
                        mat.Description = "";
                        mat.MaterialColor = null;
                    }
                }


                // c is the next text line to read and i counts SigmaLeg data lines. A fissionable
                // material reads Group+4 lines into rows 0 to Group+3. A non-fissionable one reads
                // Group+1 lines: the first goes to row 0 and the rest go to row 4 onward, so rows
                // 1 to 3 are left untouched. With Group 3 that is 7 lines or 4 lines.
                int c = 1;
                int i = 0;
                while (i < mat.Group + (mat.fissionable ? 4 : 1))
                {
                    words = lines[c].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    c++;

                    // Each token fills the next column in order. A line with more tokens than the
                    // table has columns throws, and the whole reload then fails.
                    for (int j = 0; j < words.Length; j++)
                    {
                        if (mat.fissionable || (!mat.fissionable && i == 0))
                            mat.LegOrder.SigmaLeg.Rows[i][j] = double.Parse(words[j], CultureInfo.InvariantCulture);
                        else if (!mat.fissionable && i > 0)
                            mat.LegOrder.SigmaLeg.Rows[i + 3][j] = double.Parse(words[j], CultureInfo.InvariantCulture);
                    }

                    i += 1;
                }
                // Next come Legendre blocks of Group lines each, and each line fills one row of
                // that order's Group-by-Group table. Extra tokens on a line are ignored, but too
                // few tokens throw.
                for (int l = 0; l < mat.Legendre; l++)
                {
                    for (int i1 = 0; i1 < mat.Group; i1++)
                    {
                        words = lines[c].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        c++;
                        for (int j1 = 0; j1 < mat.Group; j1++)
                        {
                            mat.LegOrder.Legendres[l].LegenreTable.Rows[i1][j1] = double.Parse(words[j1], CultureInfo.InvariantCulture);

                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Get material value from string.
        /// </summary>
        public static Material FromString(int group, string text)
        {
            // Reads the same layout as Reload, but builds a new material for the given group. Any
            // failure makes it return null rather than throw.
            try
            {
                Material ret = new Material();
                string[] lines = text.Split('\n');

                string[] words = lines[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ret.Index = int.Parse(words[0]);
                ret.Fissionable = words[1] == "1" ? true : false;
                ret.Legendre = int.Parse(words[2]);
                ret.Group = group;
                ret.LegOrder = new LegendreOrder(ret.Group, ret.Legendre, ret.fissionable);
                try
                {
                    
                    int groupString = lines[0].IndexOf("NAME:");
                    int descString = lines[0].IndexOf("DES:");
                    int ColorString = lines[0].IndexOf("COLOR:");

                    ret.Name = lines[0].Substring(groupString + 5, descString - groupString - 6);
                    ret.Description = lines[0].Substring(descString + 4, ColorString - descString - 5);
                    string[] color = lines[0].Substring(ColorString + 6).Split('.');
                    ret.MaterialColor = new SolidColorBrush(Color.FromRgb(byte.Parse((color[0])), byte.Parse(color[1]), byte.Parse(color[2])));
                }
                catch (Exception)
                {
                    // Unlike Reload, this fallback runs for any tag failure. Untagged text
                    // therefore gets the name MAT_ plus its index and a null color.
                    ret.Name = "MAT_" + words[0];
                    ret.Description = "";
                    ret.MaterialColor = null;
                }

                int c = 1;
                int i = 0;
                // Rows are mapped as in Reload: for a non-fissionable material, every line after
                // the first lands three rows further down, past rows 1 to 3.
                while (i < ret.Group + (ret.fissionable ? 4 : 1))
                {
                    words = lines[c].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    c++;

                    for (int j = 0; j < words.Length; j++)
                    {
                        if (ret.fissionable || (!ret.fissionable && i == 0))
                            ret.LegOrder.SigmaLeg.Rows[i][j] = double.Parse(words[j], CultureInfo.InvariantCulture);
                        else if (!ret.fissionable && i > 0)
                            ret.LegOrder.SigmaLeg.Rows[i + 3][j] = double.Parse(words[j], CultureInfo.InvariantCulture);
                    }
                    i += 1;
                }
                for (int l = 0; l < ret.Legendre; l++)
                {
                    for (int i1 = 0; i1 < ret.Group; i1++)
                    {
                        words = lines[c].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        c++;
                        for (int j1 = 0; j1 < ret.Group; j1++)
                        {
                            ret.LegOrder.Legendres[l].LegenreTable.Rows[i1][j1] = double.Parse(words[j1], CultureInfo.InvariantCulture);

                        }
                    }
                }
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static string GetMaterialName(List<Material> list)
        {
            // Counts every list entry, so a list of three materials gives MAT_4. It does not check
            // whether that name is already in use.
            return "MAT_" + (list.Count + 1);
        }
        /// <summary>
        /// Picks a new random color that is not to similar to existing ones when materials are generated automatically by random pick (from range)
        /// </summary>
        public static Color PickRandomColor(List<Material> list)
        {
            System.Random r = new Random();
            // Random.Next excludes its upper bound, so red and green fall in 50–254 and blue in
            // 80–254.
            Color co = Color.FromRgb((byte)(r.Next(50, 255)), (byte)(r.Next(50, 255)), (byte)(r.Next(80, 255)));
            int limit = 100;
            // Draws again while any material with Index above 0 has a color whose summed absolute
            // RGB difference from the candidate is below limit. For example, (100,100,100) against
            // (120,90,100) gives 20+10+0 = 30, which is rejected while limit is above 30. limit
            // drops by one on each retry, so after 100 retries no difference can be below it and
            // the loop stops. Materials with Index above 0 need a non-null MaterialColor.
            while (list == null ? false : list.Any(mat => { if (mat.Index > 0) return Math.Abs(mat.MaterialColor.Color.R - co.R) + Math.Abs(mat.MaterialColor.Color.G - co.G) + Math.Abs(mat.MaterialColor.Color.B - co.B) < limit; else return false; }))
            {
                co = Color.FromRgb((byte)(r.Next(50, 255)), (byte)(r.Next(50, 255)), (byte)(r.Next(80, 255)));
                limit--;
            }
            return co;
        }
        /// <summary>
        /// Get material values as formatted text.
        /// </summary>
        public string Text
        {
            get
            {
                // Throws if MaterialColor is null. ListFromText reads back exactly this GUI line
                // followed by a MATERIALE line.
                string text = "GUI NAME:" + Name + " DES:" + Description + " COLOR:" + MaterialColor.Color.R + "." + MaterialColor.Color.G + "." + MaterialColor.Color.B + "\n";
                return text + "MATERIALE " + ToString();
            }
        }
        public override string ToString()
        {
            // The header line holds the index, the fission flag as 1 or 0, and the Legendre count.
            // The name tags are left out.
            string text = Index + " " + (this.Fissionable ? 1 : 0) + " " + Legendre + " \n";

            // Writes the same rows that Reload fills: all Group+4 rows when fissionable, otherwise
            // row 0 and rows 4 onward.
            for (int i = 0; i < this.Group + 4; i++)
            {

                if (i == 1 || i == 2 || i == 3)
                {
                    if (!this.fissionable)
                        continue;
                }

                for (int j = 0; j < this.LegOrder.SigmaLeg.Columns.Count; j++)
                {
                    // The cell is turned to text, parsed back, and written in invariant exponent
                    // format, so 0.25 becomes 2.500000E-001. An empty cell makes double.Parse
                    // throw.
                    text += "  " + double.Parse(LegOrder.SigmaLeg.Rows[i][j] + "").ToString("E", CultureInfo.InvariantCulture);
                }
                text += '\n';
            }

            for (int l = 0; l < Legendre; l++)
            {
                for (int row = 0; row < this.Group; row++)
                {
                    for (int j = 0; j < this.Group; j++)
                    {
                        text += "  " + double.Parse(LegOrder.Legendres[l].LegenreTable.Rows[row][j] + "").ToString("E", CultureInfo.InvariantCulture);
                    }
                    text += '\n';
                }
            }


            return text;
        }

        /// <summary>
        /// Setting the flag also asks LegOrder to change its tables to match, but only when
        /// LegOrder already exists.
        /// </summary>
        public bool Fissionable
        {
            get
            {
                return fissionable;
            }
            set
            {
                this.fissionable = value;
                Change_Fissionable(value);
            }
        }

        private void Change_Fissionable(bool value)
        {
            if (LegOrder == null)
                return;
            LegOrder.Change_Fissionable(value);
        }
        /// <summary>
        /// Written first on every header line. PickRandomColor ignores materials whose Index is 0.
        /// </summary>
        public int Index { get; set; }
        public Material() { }

        public Material(int group)
        {
            Group = group;
        }

        /// <summary>
        /// Name becomes "Mat" plus the index, and each color channel is random in 0–254.
        /// Fissionable is set before LegOrder exists, so here its setter does not touch any table.
        /// </summary>
        public Material(int group, int legendre, bool fissionable, int index)
        {
            Index = index;
            Group = group;
            this.Legendre = legendre;
            this.Fissionable = fissionable;
            Name = "Mat" + index;
            Description = "";

            LegOrder = new LegendreOrder(group, legendre, fissionable);

            Random r = new Random();
            Color col = Color.FromRgb((byte)(r.Next(0, 255)), (byte)(r.Next(0, 255)), (byte)(r.Next(0, 255)));
            MaterialColor = new SolidColorBrush(col);
        }

        /// <summary>
        /// Index is always 0 here, whatever value the index argument has.
        /// </summary>
        public Material(string name, string description, Color MatColor, int group, int legendre, bool fissionable, int index)
        {
            Group = group;
            this.Legendre = legendre;
            this.Fissionable = fissionable;
            MaterialColor = new SolidColorBrush();
            Name = name;
            Description = description;
            MaterialColor.Color = MatColor;
            Description = description;

            LegOrder = new LegendreOrder(group, legendre, fissionable);

            Index = 0;
        }

        /// <summary>
        /// LegOrder is resized while Group still holds the old value, and Group is updated after.
        /// </summary>
        public void Group_Changed(int newGroup)
        {
            LegOrder.Group_Changed(newGroup);
            Group = newGroup;
        }

        public void Legendre_Changed(int newLegendre)
        {
            LegOrder.Legendre_Changed(newLegendre);
            Legendre = newLegendre;
        }

        /// <summary>
        /// Checks only when Fission is true. Row 1 of SigmaLeg is summed over the first
        /// General.Group columns (the shared value, not this material's Group), rounded to four
        /// decimals, and must equal 1. Otherwise messageCode becomes X_fission and the result is
        /// false. For example, 0.6 + 0.39999 gives 0.99999, which rounds to 1 and passes.
        /// </summary>
        public bool IsValidCrossection(bool Fission, out string messageCode)
        {
            messageCode = "";
            if (Fission)
            {
                double fis = 0;
                for (int i = 0; i < General.Group; i++)
                {
                    fis += double.Parse(LegOrder.SigmaLeg.Rows[1][i].ToString());
                }
                fis = Math.Round(fis, 4);
                if (fis != 1)
                {
                    messageCode = "X_fission";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Export list of materials to text format file.
        /// </summary>
        public static string ExportToFile(List<Material> MaterialList, string path)
        {
            // The list's first element is never written, so a list holding only that element
            // produces no file.
            if (MaterialList.Count == 1)
                return "";
            StreamWriter wr = new StreamWriter(path, false);
            Material mat = MaterialList.ElementAt(1);
            // The group count of element 1 becomes the file's first line, and ListFromText applies
            // it to every material it reads.
            wr.WriteLine(mat.Group);
            for (int i = 1; i < MaterialList.Count; i++)
                wr.WriteLine(MaterialList.ElementAt(i).Text);

            wr.Close();
            // Always returns an empty string. A failure to open or write the file shows up as an
            // exception from StreamWriter.
            return "";
        }

        /// <summary>
        /// Export list of materials to an Excel file. Returns false when the file could not be
        /// written.
        /// </summary>
        public static bool ExportToExcel(List<Material> MaterialList, string path)
        {

            try
            {
                // Create a spreadsheet document by supplying the filepath.
                // By default, AutoSave = true, Editable = true, and Type = xlsx.
                DocumentFormat.OpenXml.Packaging.SpreadsheetDocument spreadsheetDocument =
                    DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Create(path,
                    DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
                try
                {
                    // A list holding only its first element returns true once the file exists,
                    // without any workbook part being added.
                    if (MaterialList.Count == 1)
                    {
                        return true;
                    }

                    // Add a WorkbookPart to the document.
                    spreadsheetDocument.AddWorkbookPart();
                    spreadsheetDocument.WorkbookPart.Workbook =
                        new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                    spreadsheetDocument.WorkbookPart.Workbook.Sheets =
                        new DocumentFormat.OpenXml.Spreadsheet.Sheets();

                    // Add a WorksheetPart to the WorkbookPart.
                    DocumentFormat.OpenXml.Packaging.WorksheetPart worksheetPart = spreadsheetDocument.WorkbookPart.AddNewPart<DocumentFormat.OpenXml.Packaging.WorksheetPart>();
                    DocumentFormat.OpenXml.Spreadsheet.SheetData sheetData = new DocumentFormat.OpenXml.Spreadsheet.SheetData();
                    worksheetPart.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet(sheetData);

                    // Add Sheets to the Workbook.
                    DocumentFormat.OpenXml.Spreadsheet.Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.
                        GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Sheets>();

                    // Get the sheetId = 1 + max value.
                    string relationshipId = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart);

                    // The Sheets collection was created empty a few lines above, so sheetId stays
                    // 1 here.
                    uint sheetId = 1;
                    if (sheets.Elements<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Count() > 0)
                    {
                        sheetId =
                            sheets.Elements<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                    }

                    DocumentFormat.OpenXml.Spreadsheet.Sheet sheet = new DocumentFormat.OpenXml.Spreadsheet.Sheet() { Id = relationshipId, SheetId = sheetId, Name = "materialList" };
                    sheets.Append(sheet);


                    // Constructing header
                    DocumentFormat.OpenXml.Spreadsheet.Row row;
                    row = new DocumentFormat.OpenXml.Spreadsheet.Row();

                    // The header row is "Group" followed by General.Group. Every cell in the
                    // sheet, numbers included, is stored as a string.
                    DocumentFormat.OpenXml.Spreadsheet.Cell c1 = new DocumentFormat.OpenXml.Spreadsheet.Cell()
                    { DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String, CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue("Group") };

                    row.AppendChild(c1);
                    c1 = new DocumentFormat.OpenXml.Spreadsheet.Cell()
                    { DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String, CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue("" + General.Group) };
                    row.AppendChild(c1);

                    sheetData.Append(row);




                    // Each material's Text is split into lines and each line into space-separated
                    // words, with one word per cell. The GUI line therefore yields cells such as
                    // GUI, NAME:Fuel and DES:core, and a description that contains spaces spreads
                    // over several cells.
                    for (int m = 1; m < MaterialList.Count; m++)
                    {
                        Material mat = MaterialList.ElementAt(m);

                        string[] lines = mat.Text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < lines.Length; i++)
                        {
                            row = new DocumentFormat.OpenXml.Spreadsheet.Row();
                            string[] words = lines[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int j = 0; j < words.Length; j++)
                            {
                                c1 = new DocumentFormat.OpenXml.Spreadsheet.Cell()
                                { DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String, CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(words[j]) };

                                row.AppendChild(c1);
                            }
                            sheetData.Append(row);
                        }
                    }


                    // Close the document.
                    spreadsheetDocument.Close();
                }
                catch
                {
                    spreadsheetDocument.Close();
                    return false;
                }



            }
            catch (Exception)
            {
                return false;
            }
            return true;



        }

        /// <summary>
        /// Import material list from text.
        /// </summary>
        public static List<Material> ImportFromFile(string path)
        {
            try
            {
                // Reads the whole file. Any exception while reading or parsing gives null instead
                // of a partial list.
                StreamReader rd = new StreamReader(path);
                string text = rd.ReadToEnd();
                return ListFromText(text);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Generate list of materials from text.
        /// </summary>
        private static List<Material> ListFromText(string text)
        {
            List<Material> ret = new List<Material>();
            string[] words = null;
            string stt = "";
            string temptext;
            string tempstt = "";
            int OutLine = 0, End = 0, count = 0;
            string GUI = "";

            // Splitting on both \n and \r with empty entries removed handles CRLF files and drops
            // blank lines. The first remaining line must be the group count.
            string[] lines = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            int GroupNumber = int.Parse(lines[0]);

            for (int m = 1; m < lines.Length; m++)
            {
                temptext = lines[m];

                // Anything after ! on a statement line is dropped before continuation marks are
                // checked.
                End = temptext.IndexOf("!");
                if (End >= 0)
                    temptext = temptext.Substring(0, End);
                // A line ending in & continues onto the next line, and a line starting with &
                // continues the previous one. The marks are stripped and the pieces are joined
                // with spaces.
                if (temptext.Trim().EndsWith("&") && temptext.Trim().StartsWith("&"))
                    stt = stt + " " + temptext.Trim().Substring(1, temptext.Trim().Length - 2).Trim();
                else
                    if (temptext.Trim().EndsWith("&"))
                        stt = stt + " " + temptext.Trim().Substring(0, temptext.Trim().Length - 1).Trim();
                    else
                    {
                        if (temptext.Trim().StartsWith("&"))
                            stt = stt + " " + temptext.Trim().Substring(1, temptext.Trim().Length - 1).Trim();
                        else
                            stt = stt + " " + temptext;



                        // A statement is complete when no next line exists or the next line does
                        // not start with &. It is then dispatched on its first word, with case
                        // ignored.
                        if (m + 1 >= lines.Length || !lines[m + 1].Trim().StartsWith("&"))
                        {
                            stt = stt.Trim();
                            words = stt.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (words.Length == 0)
                                continue;
                            switch (words[0].ToUpper())
                            {
                                case "GUI":
                                    // A GUI statement is held until the next MATERIALE, which
                                    // takes its tags. A second GUI before that replaces the first.
                                    GUI = stt;
                                    break;

                                case "MATERIALE":
                                    // words[1] is the index, words[2] the fission flag and
                                    // words[3] the Legendre count. OutLines turns these into the
                                    // number of data lines that follow.
                                    OutLine = OutLines(GroupNumber, int.Parse(words[3]), words[2] == "1");
                                    // Substring(4) drops "GUI" and the space after it. The NAME:,
                                    // DES: and COLOR: tags are appended to the MATERIALE header so
                                    // FromString can find them.
                                    stt = stt + (GUI.Length > 0 ? " " + GUI.Substring(4, GUI.Length - 4) : "");
                                    GUI = "";
                                    count = 0;
                                    // Data lines are read directly here, and lines ending in & are
                                    // joined into one logical line. The ! comment stripping does
                                    // not apply to these lines. Lines that are blank after
                                    // trimming are not counted. Running past the last line throws,
                                    // and ImportFromFile turns that into null.
                                    while (count < OutLine)
                                    {
                                        temptext = lines[++m];
                                        if (temptext.Trim().EndsWith("&"))
                                            tempstt = tempstt + " " + temptext.Trim().Substring(0, temptext.Trim().Length - 1).Trim();
                                        else
                                        {
                                            tempstt = tempstt + " " + temptext;
                                            if (tempstt.Trim().Length > 0)
                                            {
                                                stt = stt + "\n" + tempstt.Trim();
                                                count++;
                                            }
                                            tempstt = "";
                                        }
                                    }
                                    // Substring(9) removes the MATERIALE keyword. If FromString
                                    // returns null, the next line throws and the whole import
                                    // fails.
                                    Material mat = FromString(GroupNumber, stt.Substring(9).Trim());
                                    // A material with no valid COLOR tag gets a random color kept
                                    // apart from the colors already read.
                                    mat.MaterialColor = mat.MaterialColor == null ? new SolidColorBrush(Material.PickRandomColor(ret)) : mat.MaterialColor;
                                    ret.Add(mat);
                                    break;

                                default:
                                    break;
                            }
                            // The buffer is cleared after every completed statement. Statements
                            // with an unknown first word are ignored.
                            stt = "";
                        }
                    }
            }
            return ret;

        }

        public void Dispose()
        {
            // Only drops the references to name, description, tables and color. After this,
            // ToString, Text and INP throw because LegOrder and MaterialColor are null.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool p)
        {
            if (p)
            {
                this.Description = null;
                this.LegOrder = null;
                this.MaterialColor = null;
                this.Name = null;
            }
        }



        public Material GetCopy()
        {
            // The copy is built through the constructor that fixes Index at 0, so the copy has
            // Index 0. Its name gets "_1" appended, so Fuel becomes Fuel_1. Its color is a new
            // brush with the same Color.
            Material ret = new Material(this.Name, this.Description, this.MaterialColor.Color, this.Group, this.Legendre, this.Fissionable, 0);
            ret.Name = Name + "_1";
            for (int i = 0; i < this.Legendre; i++)
            {
                // DataTable.Copy duplicates both structure and rows, so editing the copy's tables
                // leaves the original unchanged.
                ret.LegOrder.Legendres.ElementAt(i).LegenreTable = this.LegOrder.Legendres.ElementAt(i).LegenreTable.Copy();
            }
            ret.LegOrder.SigmaLeg = this.LegOrder.SigmaLeg.Copy();
            return ret;
        }

        private void releaseObject(object obj)
        {
            try
            {
                // Releases a COM reference. On failure it shows a message box, and in every case
                // it forces a garbage collection.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                System.Windows.MessageBox.Show("Unable to release the Object " + ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// calculates number of lines that represent a material.
        /// </summary>
        public static int OutLines(int group, int legendre, bool fissionable)
        {
            // Gives the number of data lines after a MATERIALE header: 4 or 1 base lines, plus
            // Group lines, plus Group lines per Legendre order. For example, group 3, Legendre 2
            // and fissionable give 4 + 3×3 = 13, which is Reload's 7 SigmaLeg lines plus 6
            // Legendre lines.
            int OutLine = fissionable ? 4 : 1;
            OutLine += group * (legendre + 1);
            return OutLine;
        }

        public static Material Vaccum
        {
            get
            {
                // Returns the first shared material when the list has one. Otherwise it returns a
                // new white, non-fissionable material with group 1, no Legendre orders and index
                // 0, and does not add it to the list.
                if (General.Materials != null && General.Materials.Count > 0)
                    return General.Materials.ElementAt(0);
                else return new Material("Vaccum", "", Colors.White, 1, 0, false, 0);
            }
        }

        public string INP
        {
            get
            {
                // Builds the same layout as Text, except that the MATERIALE line has no trailing
                // space before its newline.
                string text = "GUI NAME:" + Name + " DES:" + Description + " COLOR:" + MaterialColor.Color.R + "." + MaterialColor.Color.G + "." + MaterialColor.Color.B + "\n";
                text = text + "MATERIALE " + Index + " " + (this.Fissionable ? 1 : 0) + " " + Legendre + "\n";

                for (int i = 0; i < this.Group + 4; i++)
                {
                    if (i == 1 || i == 2 || i == 3)
                    {
                        if (!this.fissionable)
                            continue;
                    }

                    for (int j = 0; j < this.LegOrder.SigmaLeg.Columns.Count; j++)
                    {
                        text += "  " + double.Parse(LegOrder.SigmaLeg.Rows[i][j] + "").ToString("E", CultureInfo.InvariantCulture);
                    }
                    text += '\n';
                }

                for (int l = 0; l < Legendre; l++)
                {
                    for (int row = 0; row < this.Group; row++)
                    {
                        for (int j = 0; j < this.Group; j++)
                        {
                            text += "  " + double.Parse(LegOrder.Legendres[l].LegenreTable.Rows[row][j] + "").ToString("E", CultureInfo.InvariantCulture);
                        }
                        text += '\n';
                    }
                }


                return text;
            }
        }
    }
}

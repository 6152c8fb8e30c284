/*
 * Models the surfaces of an input deck: the abstract Surface holds the shared card fields (index,
 * boundary, transform, type keyword, description), and one subclass per keyword holds its numbers
 * and a validity rule. ListFromText joins lines continued with '&', drops '!' comments and passes
 * each SURF statement to FromString. FromString picks the subclass from the keyword and links a
 * transform from the shared General.Transforms list. Text, INP and ToString write the fields back
 * in the order FromString reads them, and the export methods send those lines to a text file or an
 * xlsx sheet, while NewIndex numbers new surfaces from General.SrfIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;


namespace Params
{
    public abstract class Surface
    {
        /// <summary>
        /// ListFromText renumbers each entry as the parent index plus ".n", gives it the parent's
        /// transform and adds it to the result right after its parent.
        /// </summary>
        public List<Surface> SubSurf { get; set; }
        /// <summary>
        /// Transform number read from the third token by FromString; Transform is looked up from it
        /// in General.Transforms.
        /// </summary>
        public int TransformIndex = 0;
        public string Type { get; set; }
        public bool IsValid { get; set; }
        public string ErrorText { get; set; }
        public string Description { get; set; }
        public string Index { get; set; }
        /// <summary>
        /// Written in place of the boundary number only when Boundary is Periodic; FromString
        /// stores the absolute value of the boundary token here, e.g. "7" for 7.
        /// </summary>
        public string PriodicIndex { get; set; }
        public Boundary Boundary { get; set; }
        public Transform Transform { get; set; }
        /// <summary>
        /// Each subclass computes this from its own parameters; it is separate from the stored
        /// IsValid flag.
        /// </summary>
        public abstract bool IsValidParameter { get; }

        /// <summary>
        /// Fields in order: index, boundary number, transform number, keyword, parameters and '$'
        /// description. The boundary field is PriodicIndex for a periodic surface and otherwise the
        /// negated enum value, so (Boundary)1 writes "-1". A null Transform writes 0.
        /// </summary>
        public string INP
        {
            get { return "SURF "+Index + "  " + (Boundary == Params.Boundary.Periodic ? PriodicIndex : (-1 * (int)Boundary).ToString())+"  "+((Transform != null) ? Transform.Index :0) + "  " + Type.Replace("CP", "CP") + "  " + Parameter + " $" + Description; }
        }

        /// <summary>
        /// Same layout as INP, built through ToString.
        /// </summary>
        public string Text
        {
            get { return "SURF " + ToString(); }
        }
        public override string ToString()
        {
            return Index + "  " + (Boundary == Params.Boundary.Periodic ? PriodicIndex : (-1 * (int)Boundary).ToString()) + "  " + ((Transform != null) ? Transform.Index :0) + "  " + Type + "  " + Parameter + " $" + Description;
        }
        /// <summary>
        /// Subclasses return their numbers joined by two spaces, in the order FromString reads them
        /// from a line.
        /// </summary>
        public abstract string Parameter { get; }

        /// <summary>
        /// Parses the text after the SURF keyword. The full form is index, boundary, transform,
        /// keyword, parameters. If the boundary or transform token is not an integer, or there are
        /// fewer than four tokens, the short form index, keyword, parameters is used with a normal
        /// boundary and transform 0. Returns null for an unknown keyword or for missing or
        /// non-numeric parameters.
        /// </summary>
        public static Surface FromString(string value)
        {
            value = value.Replace("CP", "CP");
            // The description follows the first '$', as Text writes it.
            int dollar = value.IndexOf('$');
            string description = dollar < 0 ? "" : value.Substring(dollar + 1);
            // Cutting at '$' keeps the words of the description out of the parameter tokens.
            if (dollar >= 0) value = value.Substring(0, dollar);
            Surface srf = null;
            var txt = value.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Position of the first parameter token: 4 in the full form, reset to 2 for the short
            // form; the keyword is always the token just before it.
            var i = 4;
            string perod;
            int transInd;
            try
            {
                var b = Params.Boundary.Normal;
                try
                {
                    // Zero or negative values map to the enum value of the negated number, e.g.
                    // "-1" gives (Boundary)1; any positive value means Periodic.
                    b = int.Parse(txt[1]) <= 0 ? (Boundary)(-1 * int.Parse(txt[1])) : Params.Boundary.Periodic;
                    // A nonzero value gives its absolute value as the period text, so a periodic
                    // boundary keeps its partner surface.
                    perod = int.Parse(txt[1]) != 0 ? Math.Abs(int.Parse(txt[1])).ToString() : "0";
                    transInd = int.Parse(txt[2]);
                    // Reading txt[3] sends a line with fewer than four tokens to the short form.
                    var trans = txt[3];
                }
                catch
                {
                    // Short form, e.g. "5 PX 3": "PX" fails int.Parse, so the keyword is txt[1]
                    // and the value is txt[2].
                    i = 2;
                    b = Params.Boundary.Normal;
                    transInd = 0;
                    perod = "0";
                    txt[1] = txt[1];

                }

                // The keyword match ignores case; each case reads a fixed number of tokens from
                // txt[i], and any tokens after them are ignored.
                switch (txt[i - 1].ToUpper())
                {
                    case "P": srf = new SRF_P(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2]), double.Parse(txt[i + 3])); break;
                    case "PX": srf = new SRF_PX(double.Parse(txt[i])); break;
                    case "PY": srf = new SRF_PY(double.Parse(txt[i])); break;
                    case "PZ": srf = new SRF_PZ(double.Parse(txt[i])); break;
                    // An S line lists x, y, z then R, while SRF_S takes R first, so the fourth
                    // parameter is passed first.
                    case "S": srf = new SRF_S(double.Parse(txt[i+3]), double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2])); break;
                    case "SO": srf = new SRF_SO(double.Parse(txt[i])); break;
                    // SX, SY and SZ lines give the coordinate and then R, and these constructors
                    // take R first.
                    case "SX": srf = new SRF_SX(double.Parse(txt[i + 1]), double.Parse(txt[i])); break;
                    case "SY": srf = new SRF_SY(double.Parse(txt[i + 1]), double.Parse(txt[i])); break;
                    case "SZ": srf = new SRF_SZ(double.Parse(txt[i + 1]), double.Parse(txt[i])); break;
                    case "CPX": srf = new SRF_CPX(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2])); break;
                    case "CPY": srf = new SRF_CPY(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2])); break;
                    case "CPZ": srf = new SRF_CPZ(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2])); break;
                    case "CX": srf = new SRF_CX(double.Parse(txt[i])); break;
                    case "CY": srf = new SRF_CY(double.Parse(txt[i])); break;
                    case "CZ": srf = new SRF_CZ(double.Parse(txt[i])); break;
                    case "AOP": srf = new SRF_AOP(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2]), double.Parse(txt[i + 3]), double.Parse(txt[i + 4]), double.Parse(txt[i + 5]), double.Parse(txt[i + 6]), double.Parse(txt[i + 7]), double.Parse(txt[i + 8]), double.Parse(txt[i + 9]), double.Parse(txt[i + 10]), double.Parse(txt[i + 11])); break;
                    case "CYL": srf = new SRF_CYL(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2]), double.Parse(txt[i + 3]), double.Parse(txt[i + 4]), double.Parse(txt[i + 5]), double.Parse(txt[i + 6])); break;
                    case "RPP": srf = new SRF_RPP(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2]), double.Parse(txt[i + 3]), double.Parse(txt[i + 4]), double.Parse(txt[i + 5])); break;
                    case "HEX": srf = new SRF_HEX(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2]), double.Parse(txt[i + 3]), double.Parse(txt[i + 4]), double.Parse(txt[i + 5]), double.Parse(txt[i + 6]), double.Parse(txt[i + 7]), double.Parse(txt[i + 8]), double.Parse(txt[i + 9]), double.Parse(txt[i + 10]), double.Parse(txt[i + 11]), double.Parse(txt[i + 12]), double.Parse(txt[i + 13]), double.Parse(txt[i + 14])); break;
                    case "GQ": srf = new SRF_GQ(double.Parse(txt[i]), double.Parse(txt[i + 1]), double.Parse(txt[i + 2]), double.Parse(txt[i + 3]), double.Parse(txt[i + 4]), double.Parse(txt[i + 5]), double.Parse(txt[i + 6]), double.Parse(txt[i + 7]), double.Parse(txt[i + 8]), double.Parse(txt[i + 9])); break;

                }
                // When no keyword matched, srf is null and this line throws; the outer catch turns
                // that into a null result.
                srf.Index = txt[0];
                srf.Description = description;
                srf.Boundary = b;
                srf.PriodicIndex = perod;
                srf.TransformIndex = transInd;
                try
                {
                    // FirstOrDefault leaves Transform null when no entry has this index; if the
                    // lookup throws, the Global transform set by the constructor stays.
                    srf.Transform = General.Transforms.FirstOrDefault(m => m.Index == srf.TransformIndex);
                }
                catch
                {


                }
                return srf;
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// Index starts as one above the largest number in General.SrfIndex, or 1; FromString later
        /// overwrites it with the index from the line.
        /// </summary>
        public Surface(string Type)
        {
            this.Type = Type;
            Description = "";
            Index = "";
            Boundary = Params.Boundary.Normal;
            Index = NewIndex() + "";
            Transform = Params.Transform.Global;
            IsValid = true;
            SubSurf = new List<Surface>();
        }

        /// <summary>
        /// Builds a surface of the given keyword (matched ignoring case) with fixed starting values
        /// for a new entry; an unknown keyword returns null. The GQ defaults give x² + y² + z² − 1
        /// = 0.
        /// </summary>
        internal static Surface DefineByType(string type)
        {
            Surface srf = null;
            switch (type.ToUpper())
            {
                case "P": srf = new SRF_P(1, 1, 1, 1); break;
                case "PX": srf = new SRF_PX(1); break;
                case "PY": srf = new SRF_PY(1); break;
                case "PZ": srf = new SRF_PZ(1); break;
                case "S": srf = new SRF_S(0, 0, 0, 1); break;
                case "SO": srf = new SRF_SO(1); break;
                case "SX": srf = new SRF_SX(0, 1); break;
                case "SY": srf = new SRF_SY(1, 1); break;
                case "SZ": srf = new SRF_SZ(1, 1); break;
                case "CPX": srf = new SRF_CPX(1, 1, 1); break;
                case "CPY": srf = new SRF_CPY(1, 1, 1); break;
                case "CPZ": srf = new SRF_CPZ(1, 1, 1); break;
                case "CX": srf = new SRF_CX(1); break;
                case "CY": srf = new SRF_CY(1); break;
                case "CZ": srf = new SRF_CZ(1); break;
                case "AOP": srf = new SRF_AOP(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1); break;
                case "CYL": srf = new SRF_CYL(1, 1, 1, 1, 1, 1, 1); break;
                case "RPP": srf = new SRF_RPP(1, 1, 1, 1, 1, 1); break;
                case "HEX": srf = new SRF_HEX(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1); break;
                case "GQ": srf = new SRF_GQ(1, 1, 1, 0, 0, 0, 0, 0, 0, -1); break;
            }
            return srf;
        }
        /// <summary>
        /// Joins the displayed text of count cells in one row with spaces, starting at column 2 of
        /// the range (interop cell indices start at 1); e.g. count 3 reads columns 2 to 4.
        /// </summary>
        private static string ReadSurfaceRang(Microsoft.Office.Interop.Excel.Range range, int row, int count)
        {
            string value = " ";
            for (int i = 0; i < count; i++)
            {
                value += " " + (string)((range.Cells[row, i + 2] as Microsoft.Office.Interop.Excel.Range).Text);
            }
            return value.Trim();
        }

        /// <summary>
        /// Any read or parse error returns null instead of a list.
        /// </summary>
        public static List<Surface> ImportFromFile(string path)
        {
            try
            {
                System.IO.StreamReader  excel;
                excel = new System.IO.StreamReader(path);
                var text = excel.ReadToEnd();
                return ListFromText(text);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Writes each surface's Text as one line and replaces any existing file; errors go up to
        /// the caller, unlike in ImportFromFile.
        /// </summary>
        internal static void ExportToFile(List<Surface> list, string path)
        {
           
            System.IO.StreamWriter excel;
            excel =new System.IO.StreamWriter(path);
            for (int i=0;i<list.Count;i++)
            {
                excel.WriteLine(list.ElementAt(i).Text);
            }
            excel.Close();
        }
        /// <summary>
        /// Writes one row per line of each surface's Text and one cell per space-separated token,
        /// so "SURF 1 -1 0 PX 3 $top" becomes seven cells, and a description with spaces spreads
        /// over several cells. All errors are caught here, so the caller gets no sign of failure.
        /// </summary>
        public static void ExportToExcel(List<Surface> Surfaces, string path)
        {
            try
            {
                // Create a spreadsheet document by supplying the filepath.
                // By default, AutoSave = true, Editable = true, and Type = xlsx.
                SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
                try
                {
                    // Add a WorkbookPart to the document.
                    spreadsheetDocument.AddWorkbookPart();
                    spreadsheetDocument.WorkbookPart.Workbook = new Workbook();
                    spreadsheetDocument.WorkbookPart.Workbook.Sheets = new Sheets();
                    WorksheetPart worksheetPart = spreadsheetDocument.WorkbookPart.AddNewPart<WorksheetPart>();
                    SheetData sheetData = new SheetData();
                    worksheetPart.Worksheet = new Worksheet(sheetData);
                    Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                    string relationshipId = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart);

                    // Get a unique ID for the new sheet.
                    uint sheetId = 1;
                    // The Sheets element was created empty just above, so this count is zero and
                    // the sheet gets id 1.
                    if (sheets.Elements<Sheet>().Count() > 0)
                    {
                        sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                    }

                    Sheet sheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = "materialList" };
                    sheets.Append(sheet);

                    Row newRow = new Row();
                    for (int i = 0; i < Surfaces.Count; i++)
                    {
                        var srf = Surfaces.ElementAt(i);
                        var lines = srf.Text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < lines.Length; j++)
                        {
                            newRow = new Row();
                            var row = lines[j].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int k = 0; k < row.Length; k++)
                            {
                                // Every token, numbers included, is stored as a string cell.
                                DocumentFormat.OpenXml.Spreadsheet.Cell cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
                                cell.DataType = CellValues.String;
                                cell.CellValue = new CellValue(row[k]);
                                newRow.AppendChild(cell);
                            }
                            sheetData.Append(newRow);
                        }
                    }
                    spreadsheetDocument.Close();
                }
                catch
                {
                    // Closing here as well releases the document when filling the rows fails.
                    spreadsheetDocument.Close();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// A trailing '&amp;' carries a statement on to the next line, and a leading '&amp;'
        /// attaches a line to the one before. A statement ends at a line without a trailing '&amp;'
        /// whose next line does not start with '&amp;'. Only GUI and SURF statements are used, and
        /// statements with any other keyword are dropped.
        /// </summary>
        private static List<Surface> ListFromText(string text)
        {
            List<Surface> list = new List<Surface>();
            var texts = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            string[] values = null;
            string txt = "";
            string line;
            int cmt = 0;
            // Text of the last GUI statement, kept until the next SURF statement uses it.
            string guid = "";
            for (int i = 0; i < texts.Length; i++)
            {
                line = texts[i];

                // Everything from the first '!' is dropped, so a '!' inside a description also
                // cuts the line.
                cmt = line.IndexOf("!");
                if (cmt >=0)
                {
                    // Strips a '!' comment. A line starting with '!' becomes empty.
                    line = line.Substring(0, cmt);
                }
                if (line.Trim().EndsWith("&") && line.Trim().StartsWith("&"))
                {
                    // A line that both starts and ends with '&' drops both marks.
                    txt += " " + line.Trim().Substring(1, line.Trim().Length - 2).Trim();
                }
                else if (line.Trim().EndsWith("&"))
                {
                    // With a trailing '&' the statement goes on, so it is not finished here.
                    txt += " " + line.Trim().Substring(0, line.Trim().Length - 1).Trim();
                }
                else
                {
                    if (line.Trim().StartsWith("&"))
                    {
                        txt += " " + line.Trim().Substring(1, line.Trim().Length - 1).Trim();
                    }
                    else
                        txt +=" " + line;
                    // Looks at the raw next line, so a leading '&' there keeps this statement
                    // open; e.g. "SURF 1 0 0 PX" followed by "& 3 $top" is joined into "SURF 1 0 0
                    // PX 3 $top".
                    if (!(i+1 < texts.Length &&texts[i + 1].Trim().StartsWith("&")))
                    {
                        txt = txt.Trim();
                        values = txt.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (values.Count() > 0)
                        {
                            switch (values[0].ToUpper())
                            {
                                case "GUI": guid=txt; break;
                                case "SURF":
                                    {
                                        // Dropping the first four characters removes the GUI
                                        // keyword and one more, and the rest goes on the end of
                                        // the SURF statement. After a '$' description it becomes
                                        // part of that description; otherwise it is trailing
                                        // tokens that FromString does not read.
                                        txt += guid.Length > 0 ? " " + guid.Substring(4, guid.Length - 4) : "";
                                        guid = "";
                                        // Substring(4) removes the SURF keyword, whatever its
                                        // case, leaving the text FromString expects.
                                        Surface srf=FromString(txt.Substring(4));
                                        // Falls back to the first entry of General.Transforms when
                                        // no transform has TransformIndex.
                                        srf.Transform = General.Transforms.FirstOrDefault(m => m.Index == srf.TransformIndex)!=null? General.Transforms.FirstOrDefault(m => m.Index == srf.TransformIndex):General.Transforms.ElementAt(0);
                                        list.Add(srf);
                                        for (int j = 0; j < srf.SubSurf.Count; j++)
                                        {
                                            // Sub-surfaces of surface 5 become 5.1, 5.2 and so on.
                                            srf.SubSurf.ElementAt(j).Index = srf.Index + "." + (j + 1);
                                            srf.SubSurf.ElementAt(j).TransformIndex = srf.TransformIndex;
                                            srf.SubSurf.ElementAt(j).Transform = srf.Transform;
                                            list.Add(srf.SubSurf.ElementAt(j));
                                        }
                                    }
                                    break;
                            }

                        }
                        // Clears the buffer for the next statement whether or not this one was
                        // used.
                        txt = "";
                    }
                }              
            }
            return list;
        }
        /// <summary>
        /// Only types starting with "P" (P, PX, PY, PZ, all SRF_P) take part, and any other type
        /// gives false. m, l and n are the cross product components of the two normals (a, b, c),
        /// up to sign, rounded to 7 decimals, so differences below about 5e-8 count as zero.
        /// Example: PX (1,0,0) and P 2 0 0 5 give m = l = n = 0, so the result is true.
        /// </summary>
        internal bool IsParallel(Surface surface)
        {
            if (!Type.StartsWith("P") || !surface.Type.StartsWith("P"))
                return false;
            SRF_P a = (SRF_P)this;
            SRF_P b = (SRF_P)surface;
            double m = Math.Round(a.b * b.c - a.c * b.b, 7);
            double l = Math.Round(a.a * b.c - a.c * b.a, 7);
            double n = Math.Round(a.b * b.a - a.a * b.b, 7);
            return (m == 0 && l == 0 && n == 0);
        }
        /// <summary>
        /// Needs both normals nonzero and tests the dot product exactly, without the rounding
        /// IsParallel uses. PX and PY give 1·0 + 0·1 + 0·0 = 0, so the result is true.
        /// </summary>
        internal bool IsPerpendicular(Surface surface)
        {
            if (!Type.StartsWith("P") || !surface.Type.StartsWith("P"))
                return false;
            SRF_P a = (SRF_P)this;
            SRF_P b = (SRF_P)surface;
            if (!a.IsValidParameter || !b.IsValidParameter)
                return false;
            return (a.a * b.a + a.b * b.b + a.c * b.c == 0);
        }
        /// <summary>
        /// Returns one more than the largest number in General.SrfIndex; a null or empty list, or
        /// any error, gives 1. It does not add the number to the list.
        /// </summary>
        public static int NewIndex()
        {
            try
            {
                return (General.SrfIndex == null || General.SrfIndex.Count == 0) ? 1 : General.SrfIndex.Max() + 1;
            }
            catch
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// Plane a·x + b·y + c·z = d with normal (a, b, c); the PX, PY and PZ subclasses fix the normal
    /// along one axis.
    /// </summary>
    public class SRF_P : Surface
    {
        public override string Parameter
        {
            get { return a + "  " + b + "  " + c + "  " + d; }
        }
        /// <summary>
        /// Builds the plane as a 4x4 quadric matrix Q and returns M^T·Q·M using the transform
        /// matrix. Matrix indexing is 1-based. Returns this unchanged when the surface has no
        /// transform or transform 0, or on any error.
        /// </summary>
        public SRF_P TS
        {
            get
            {
                try
                {
                    // For a point (x, y, z, 1) the form xᵀSx equals a·x + b·y + c·z − d, which is
                    // why each coefficient is halved across the two symmetric entries; e.g. PX
                    // with d = 3 gives S[0,3] = S[3,0] = 0.5 and S[3,3] = −3, that is x − 3.
                    var S = new double[4, 4];
                    S[0, 3] = a / 2;
                    S[1, 3] = b / 2;
                    S[2, 3] = c / 2;
                    S[3, 0] = a / 2;
                    S[3, 1] = b / 2;
                    S[3, 2] = c / 2;
                    S[3, 3] = -1 * d;
                    var Q = new Matrix(S);
                    if (Transform == null || Transform.Index == 0)
                        return this;

                    var M = Transform.TRFM;

                    var TQT = M.Transpose() * Q * M;
                    // Doubling the last row undoes the halving. The result is a plain P surface
                    // that keeps only the Index, with its other fields at constructor defaults, so
                    // a transformed PX comes back with Type "P".
                    SRF_P sr = new SRF_P(TQT[4, 1].Re * 2, TQT[4, 2].Re * 2, TQT[4, 3].Re * 2, -TQT[4, 4].Re) { Index = Index };
                    return sr;
                }
                catch
                {
                    return this;
                }
            }
        }
        public double d { get; set; }
        public double a { get; set; }
        public double b { get; set; }
        public double c { get; set; }
        public SRF_P(double a, double b, double c, double d) : base("P") { this.a = a; this.b = b; this.c = c; this.d = d; }

        public override bool IsValidParameter
        {
            // Only a zero normal is rejected; d may be any value.
            get { return !(a == 0 && b == 0 && c == 0); }
        }
    }


    public class SRF_PX : SRF_P
    {
        public override string Parameter
        {
            get { return d + ""; }
        }
        /// <summary>
        /// Normal (1, 0, 0), the plane x = d. The base constructor sets Type to "P", so it is reset
        /// here, and IsParallel and IsPerpendicular still treat this surface as an SRF_P.
        /// </summary>
        public SRF_PX(double d) : base(1, 0, 0, d) { Type = "PX"; }
    }
    public class SRF_PY : SRF_P
    {
        public override string Parameter
        {
            get { return d + ""; }
        }
        /// <summary>
        /// Normal (0, 1, 0), the plane y = d.
        /// </summary>
        public SRF_PY(double d) : base(0, 1, 0, d) { Type = "PY"; }
    }
    public class SRF_PZ : SRF_P
    {
        public override string Parameter
        {
            get { return d + ""; }
        }
        /// <summary>
        /// Normal (0, 0, 1), the plane z = d.
        /// </summary>
        public SRF_PZ(double d) : base(0, 0, 1, d) { Type = "PZ"; }
    }

    public class SRF_SO : Surface
    {
        public override string Parameter
        {
            // Only R is written or read for this type.
            get { return R + ""; }
        }
        public double R { get; set; }
        public SRF_SO(double R) : base("SO") { this.R = R; }
        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }

    public class SRF_S : Surface
    {
        double r;
        public override string Parameter
        {
            // Written as x, y, z, R, the order FromString reads, not the constructor order.
            get { return x + "  " + y + "  " + z + "  " + R; }
        }
        public double R { get; set; }
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        public SRF_S(double R, double x, double y, double z) : base("S") { this.x = x; this.y = y; this.z = z; this.R = R; }

        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }
    public class SRF_SX : Surface
    {
        double r;
        public override string Parameter
        {
            // Written as x then R, while the constructor takes R first.
            get { return x + "  " + R; }
        }
        public double R { get; set; }
        public double x { get; set; }

        public SRF_SX(double R, double x) : base("SX") { this.x = x; this.R = R; }
        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }
    public class SRF_SY : Surface
    {
        double r;
        public override string Parameter
        {
            get { return y + "  " + R; }
        }
        public double R { get; set; }
        public double y { get; set; }

        public SRF_SY(double R, double y) : base("SY") { this.y = y; this.R = R; }
        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }
    public class SRF_SZ : Surface
    {
        double r;
        public override string Parameter
        {
            get { return z + "  " + R; }
        }
        public double R { get; set; }
        public double z { get; set; }

        public SRF_SZ(double R, double z) : base("SZ") { this.z = z; this.R = R; }
        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }

    public class SRF_CPX : Surface
    {
        public override string Parameter
        {
            // The two coordinates then R, the same order as the constructor and FromString.
            get { return y + "  " + z + "  " + R; }
        }
        public double R { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        public SRF_CPX(double y, double z, double R) : base("CPX") { this.y = y; this.z = z; this.R = R; }

        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }
    public class SRF_CPY : Surface
    {
        public override string Parameter
        {
            get { return x + "  " + z + "  " + R; }
        }
        public double R { get; set; }
        public double x { get; set; }
        public double z { get; set; }
        public SRF_CPY(double x, double z, double R) : base("CPY") { this.x = x; this.z = z; this.R = R; }

        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }
    public class SRF_CPZ : Surface
    {
        public override string Parameter
        {
            get { return x + "  " + y + "  " + R; }
        }
        public double R { get; set; }
        public double x { get; set; }
        public double y { get; set; }
        public SRF_CPZ(double x, double y, double R) : base("CPZ") { this.x = x; this.y = y; this.R = R; }

        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }

    public class SRF_CX : Surface
    {
        public override string Parameter
        {
            get { return R + ""; }
        }
        public double R { get; set; }
        public SRF_CX(double R) : base("CX") { this.R = R; }
        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }
    public class SRF_CY : Surface
    {
        public override string Parameter
        {
            get { return R + ""; }
        }
        public double R { get; set; }
        public SRF_CY(double R) : base("CY") { this.R = R; }
        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }
    public class SRF_CZ : Surface
    {
        public override string Parameter
        {
            get { return R + ""; }
        }
        public double R { get; set; }
        public SRF_CZ(double R) : base("CZ") { this.R = R; }
        public override bool IsValidParameter
        {
            get { return R > 0; }
        }
    }


    /// <summary>Arbitrarily oriented parallelepiped: corner V and edge vectors A1, A2, A3.</summary>
    public class SRF_AOP : Surface
    {
        public double Vx { get; set; }
        public double Vy { get; set; }
        public double Vz { get; set; }
        public double A1x { get; set; }
        public double A1y { get; set; }
        public double A1z { get; set; }
        public double A2x { get; set; }
        public double A2y { get; set; }
        public double A2z { get; set; }
        public double A3x { get; set; }
        public double A3y { get; set; }
        public double A3z { get; set; }
        public SRF_AOP(double Vx, double Vy, double Vz, double A1x, double A1y, double A1z, double A2x, double A2y, double A2z, double A3x, double A3y, double A3z) : base("AOP")
        {
            this.Vx = Vx; this.Vy = Vy; this.Vz = Vz;
            this.A1x = A1x; this.A1y = A1y; this.A1z = A1z;
            this.A2x = A2x; this.A2y = A2y; this.A2z = A2z;
            this.A3x = A3x; this.A3y = A3y; this.A3z = A3z;
        }
        public override string Parameter
        {
            // The corner and then the three edges, twelve values in the order FromString reads
            // them.
            get { return string.Join("  ", Vx, Vy, Vz, A1x, A1y, A1z, A2x, A2y, A2z, A3x, A3y, A3z); }
        }
        /// <summary>The three edges must span a volume.</summary>
        public override bool IsValidParameter
        {
            get
            {
                // The ExMultipluy result for A1 and A2 is dotted with A3; the test is exact, so
                // any nonzero value passes, however small.
                var c = CC200_Math.ExMultipluy(new[] { A1x, A1y, A1z }, new[] { A2x, A2y, A2z });
                return c[0] * A3x + c[1] * A3y + c[2] * A3z != 0;
            }
        }
    }

    /// <summary>Right circular cylinder: base centre V, height vector H, radius R.</summary>
    public class SRF_CYL : Surface
    {
        public double Vx { get; set; }
        public double Vy { get; set; }
        public double Vz { get; set; }
        public double Hx { get; set; }
        public double Hy { get; set; }
        public double Hz { get; set; }
        public double R { get; set; }
        public SRF_CYL(double Vx, double Vy, double Vz, double Hx, double Hy, double Hz, double R) : base("CYL")
        {
            this.Vx = Vx; this.Vy = Vy; this.Vz = Vz;
            this.Hx = Hx; this.Hy = Hy; this.Hz = Hz;
            this.R = R;
        }
        public override string Parameter
        {
            get { return string.Join("  ", Vx, Vy, Vz, Hx, Hy, Hz, R); }
        }
        public override bool IsValidParameter
        {
            // Rejects a radius that is zero or negative, or a zero height vector.
            get { return R > 0 && !(Hx == 0 && Hy == 0 && Hz == 0); }
        }
    }

    /// <summary>Rectangular parallelepiped between the given planes.</summary>
    public class SRF_RPP : Surface
    {
        public double Xmin { get; set; }
        public double Xmax { get; set; }
        public double Ymin { get; set; }
        public double Ymax { get; set; }
        public double Zmin { get; set; }
        public double Zmax { get; set; }
        public SRF_RPP(double Xmin, double Xmax, double Ymin, double Ymax, double Zmin, double Zmax) : base("RPP")
        {
            this.Xmin = Xmin; this.Xmax = Xmax;
            this.Ymin = Ymin; this.Ymax = Ymax;
            this.Zmin = Zmin; this.Zmax = Zmax;
        }
        public override string Parameter
        {
            get { return string.Join("  ", Xmin, Xmax, Ymin, Ymax, Zmin, Zmax); }
        }
        public override bool IsValidParameter
        {
            // Bounds must increase strictly on every axis; equal bounds fail.
            get { return Xmin < Xmax && Ymin < Ymax && Zmin < Zmax; }
        }
    }

    /// <summary>
    /// Hexagonal prism: base centre V, height vector H and the vectors R, S, T from the axis to
    /// three side faces.
    /// </summary>
    public class SRF_HEX : Surface
    {
        public double Vx { get; set; }
        public double Vy { get; set; }
        public double Vz { get; set; }
        public double Hx { get; set; }
        public double Hy { get; set; }
        public double Hz { get; set; }
        public double Rx { get; set; }
        public double Ry { get; set; }
        public double Rz { get; set; }
        public double Sx { get; set; }
        public double Sy { get; set; }
        public double Sz { get; set; }
        public double Tx { get; set; }
        public double Ty { get; set; }
        public double Tz { get; set; }
        public SRF_HEX(double Vx, double Vy, double Vz, double Hx, double Hy, double Hz, double Rx, double Ry, double Rz, double Sx, double Sy, double Sz, double Tx, double Ty, double Tz) : base("HEX")
        {
            this.Vx = Vx; this.Vy = Vy; this.Vz = Vz;
            this.Hx = Hx; this.Hy = Hy; this.Hz = Hz;
            this.Rx = Rx; this.Ry = Ry; this.Rz = Rz;
            this.Sx = Sx; this.Sy = Sy; this.Sz = Sz;
            this.Tx = Tx; this.Ty = Ty; this.Tz = Tz;
        }
        /// <summary>True when S is R turned by −60° about H, as the editor builds Left.</summary>
        public bool LeftDir
        {
            get
            {
                // A result of exactly zero also counts as left.
                var c = CC200_Math.ExMultipluy(new[] { Rx, Ry, Rz }, new[] { Sx, Sy, Sz });
                return c[0] * Hx + c[1] * Hy + c[2] * Hz <= 0;
            }
        }
        public override string Parameter
        {
            get { return string.Join("  ", Vx, Vy, Vz, Hx, Hy, Hz, Rx, Ry, Rz, Sx, Sy, Sz, Tx, Ty, Tz); }
        }
        public override bool IsValidParameter
        {
            // Only H and R are checked; S and T may be zero.
            get { return !(Hx == 0 && Hy == 0 && Hz == 0) && !(Rx == 0 && Ry == 0 && Rz == 0); }
        }
    }

    /// <summary>General quadric Ax² + By² + Cz² + Dxy + Eyz + Fzx + Gx + Hy + Jz + K = 0.</summary>
    public class SRF_GQ : Surface
    {
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }
        public double E { get; set; }
        public double F { get; set; }
        public double G { get; set; }
        public double H { get; set; }
        public double J { get; set; }
        public double K { get; set; }
        public SRF_GQ(double A, double B, double C, double D, double E, double F, double G, double H, double J, double K) : base("GQ")
        {
            this.A = A; this.B = B; this.C = C; this.D = D; this.E = E;
            this.F = F; this.G = G; this.H = H; this.J = J; this.K = K;
        }
        public override string Parameter
        {
            get { return string.Join("  ", A, B, C, D, E, F, G, H, J, K); }
        }
        /// <summary>At least one second-order or first-order coefficient.</summary>
        public override bool IsValidParameter
        {
            // K is left out of the check, so a line with only a constant, such as all zeros and K
            // = 5, is invalid.
            get { return new[] { A, B, C, D, E, F, G, H, J }.Any(v => v != 0); }
        }
    }
}

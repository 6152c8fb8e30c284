/*
 * Holds a project's settings and geometry as static state and moves it between text, files and
 * exports. OpenProjectText joins physical lines into records using '&' continuation marks, then
 * dispatches each record on the first four letters of its keyword to fill the static lists. When
 * all records are read, it links lattices, surfaces and cells to the records they name by index.
 * ProjectText and INPText go the other way, reading the General class's fields to rebuild keyword
 * lines, and SaveProject writes ProjectText under a version header into a .mct file.
 * OpenProjectFile loads text from disk, OpenBINFile loads binary results through FortDLL calls,
 * and the Export methods write k-eff series and 2-D tally arrays as .xlsx, .csv or tab-separated
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Colors = System.Windows.Media.Colors;


namespace Params
{
    public class FileUtility
    {

        public static string TITLE { get; set; }

        /// <summary>
        /// Set from NGROUP. Material.OutLines and Material.FromString both take it, so it must be
        /// read before any MATE record. Reset sets it to 1.
        /// </summary>
        public static int Group = 0;

        public static int Legendre = 0;

        public static double NEPB = 32;

        public static List<Material> Materials;

        public static List<Transform> Transforms;

        /// <summary>
        /// Holds each parsed surface followed by its sub-surfaces, whose Index is the parent's
        /// index plus a dot and a counter.
        /// </summary>
        public static List<Surface> Surfaces;

        public static List<Cell> Cells;

        public static List<Lattice> Lattices;

        /// <summary>
        /// OpenProjectText and Reset seed this with two built-in entries, index -1 in black and
        /// index 0 in white, ahead of any parsed universe.
        /// </summary>
        public static List<Universe> Universes;

        public static List<MeshTally> Meshs;

        public static string BIN { get; set; }

        /// <summary>
        /// Taken from the SAVE record; OpenProjectText and Reset default it to 10 and BIN to an
        /// empty string.
        /// </summary>
        public static int BIN_CYCLE { get; set; }

        public static double POWER;

        public static KCODE KCODE;

        /// <summary>
        /// OpenProjectText leaves this null unless an IMPL record appears, while Reset gives it
        /// WEIGT 0.5 and PARAM 0.25.
        /// </summary>
        public static IMPLICIT IMPLICIT;

        public static Source SOUR;

        /// <summary>
        /// Rebuilds project text from the General class's fields, one record per line, in this
        /// order: title, group and Legendre counts, materials, transforms, surfaces, cells with
        /// their lattices, universes, KCODE, IMPLICIT, source, power, NEPB, save settings and
        /// meshes. Returns null if any step throws, so callers must check the result before using
        /// it.
        /// </summary>
        public static string ProjectText
        {
            get
            {
                string projText = "";

                try
                {

                    projText += "TITLE '" + General.TITLE + "'\n";

                    projText += "NGROUP " + General.Group + "\n";

                    projText += "NLEGEN " + General.Legendre + "\n";

                    // The loop starts at 1, so the first entry is never written; the transform
                    // loop below does the same.
                    for (int i = 1; General.Materials != null && i < General.Materials.Count; i++)
                    {
                        projText += General.Materials.ElementAt(i).Text + "\n";
                    }

                    for (int i = 1; General.Transforms != null && i < General.Transforms.Count; i++)
                    {
                        projText += General.Transforms.ElementAt(i).Text + "\n";
                    }

                    for (int i = 0; General.Surfaces != null && i < General.Surfaces.Count; i++)
                    {
                        // An index containing a dot, such as 5.1, marks a sub-surface that
                        // OpenProjectText rebuilds from its parent, so only parent surfaces are
                        // written.
                        if (!General.Surfaces.ElementAt(i).Index.Contains("."))
                        {
                            projText += General.Surfaces.ElementAt(i).Text + "\n";
                        }
                    }

                    for (int i = 0; General.Cells != null && i < General.Cells.Count; i++)
                    {
                        projText += General.Cells.ElementAt(i).Text + "\n";
                        // A cell's lattice is written right after that cell, so on reading the
                        // cell already exists when the LATT record looks it up.
                        if (General.Cells.ElementAt(i).Lattice != null)
                        {
                            projText += General.Cells.ElementAt(i).Lattice.Text + "\n";
                        }
                    }

                    for (int i = 0; General.Universes != null && i < General.Universes.Count; i++)
                    {
                        // Indexes -1 and 0 are the built-in universes seeded on load, so only user
                        // universes are written.
                        if (General.Universes.ElementAt(i).Index > 0)
                        {
                            projText += General.Universes.ElementAt(i).Text + "\n";
                        }
                    }

                    if (General.KCODE != null)
                    {
                        projText += General.KCODE.Text + "\n";
                    }

                    if (General.IMPLICIT != null)
                    {
                        projText += General.IMPLICIT.Text + "\n";
                    }

                    if (General.SOUR != null)
                    {
                        projText += General.SOUR.Text + "\n";
                    }

                    projText += "POWER " + General.POWER + "\n";

                    projText += "NEPB " + General.NEPB + "\n";

                    // The binary path is quoted so the SAVE case in OpenProjectText can split it
                    // back out on the double quote.
                    projText += "SAVE " + General.BIN_CYCLE + " File \"" + General.BIN + "\"\n";
                    for (int i = 0; General.Meshs != null && i < General.Meshs.Count; i++)
                    {
                        projText += General.Meshs.ElementAt(i).Text + "\n";
                    }
                }
                catch
                {
                    projText = null;
                }

                return projText;
            }
        }

        /// <summary>
        /// Follows the same order as ProjectText, with three differences. Materials, transforms,
        /// surfaces, cells, lattices and meshes write their INP form instead of Text. Universes,
        /// KCODE and IMPLICIT still write Text. No source line is written. Returns null on any
        /// exception.
        /// </summary>
        public static string INPText
        {
            get
            {
                string projText = "";

                try
                {

                    projText += "TITLE '" + General.TITLE + "'\n";

                    projText += "NGROUP " + General.Group + "\n";

                    projText += "NLEGEN " + General.Legendre + "\n";

                    for (int i = 1; General.Materials != null && i < General.Materials.Count; i++)
                    {
                        projText += General.Materials.ElementAt(i).INP + "\n";
                    }

                    for (int i = 1; General.Transforms != null && i < General.Transforms.Count; i++)
                    {
                        projText += General.Transforms.ElementAt(i).INP + "\n";
                    }

                    for (int i = 0; General.Surfaces != null && i < General.Surfaces.Count; i++)
                    {
                        if (!General.Surfaces.ElementAt(i).Index.Contains("."))
                        {
                            projText += General.Surfaces.ElementAt(i).INP + "\n";
                        }
                    }

                    for (int i = 0; General.Cells != null && i < General.Cells.Count; i++)
                    {
                        projText += General.Cells.ElementAt(i).INP + "\n";
                        if (General.Cells.ElementAt(i).Lattice != null)
                        {
                            projText += General.Cells.ElementAt(i).Lattice.INP + "\n";
                        }
                    }

                    for (int i = 0; General.Universes != null && i < General.Universes.Count; i++)
                    {
                        if (General.Universes.ElementAt(i).Index > 0)
                        {
                            projText += General.Universes.ElementAt(i).Text + "\n";
                        }
                    }

                    if (General.KCODE != null)
                    {
                        projText += General.KCODE.Text + "\n";
                    }

                    if (General.IMPLICIT != null)
                    {
                        projText += General.IMPLICIT.Text + "\n";
                    }

                    projText += "POWER " + General.POWER + "\n";

                    projText += "NEPB " + General.NEPB + "\n";

                    projText += "SAVE " + General.BIN_CYCLE + " File \"" + General.BIN + "\"\n";
                    for (int i = 0; General.Meshs != null && i < General.Meshs.Count; i++)
                    {
                        projText += General.Meshs.ElementAt(i).INP + "\n";
                    }
                }
                catch
                {
                    projText = null;
                }

                return projText;
            }
        }

        /// <summary>
        /// Creates loc if it is missing and writes loc\name.mct: a fixed version line, then the
        /// non-empty lines of ProjectText. If ProjectText is null, Split throws, the message
        /// becomes save_error and the method returns false; otherwise it reports saved_ok and
        /// returns true.
        /// </summary>
        public static bool SaveProject(string loc, string name, ref string message)
        {
            bool IsExists = System.IO.Directory.Exists(loc);
            if (!IsExists)
            {
                System.IO.Directory.CreateDirectory(loc);
            }

            StreamWriter sw = new StreamWriter(loc + "\\" + name + ".mct");
            try
            {
                // On reading, this header's first four letters, MC3-, match no keyword case, so
                // the parser skips the line.
                sw.WriteLine("MC3-3D-v2015");
                // Splitting on both \n and \r with empty entries removed drops blank lines and
                // lets WriteLine supply the line ending.
                string[] sarr = ProjectText.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < sarr.Length; i++)
                {
                    sw.WriteLine(sarr[i]);
                }
                sw.Close();
                message = General.GetMessage("saved_ok");
                return true;
            }
            catch
            {
                sw.Close();
                message = General.GetMessage("save_error");
                return false;
            }
        }



        /// <summary>
        /// Reads the whole file and hands the text to OpenProjectText. It then replaces the message
        /// that method set with open_ok or open_bad_file, depending on the result. A read failure
        /// gives open_error and false.
        /// </summary>
        public static bool OpenProjectFile(string path, ref string message)
        {
            StreamReader sr = null;
            try
            {



                sr = new StreamReader(path);

                string s = sr.ReadToEnd();
                sr.Close();



                bool b = OpenProjectText(s, ref message);

                // OpenProjectText catches its own exceptions and returns false, so a parse failure
                // shows here as open_bad_file, not open_error.
                message = b ? General.GetMessage("open_ok") : General.GetMessage("open_bad_file");

                return b;

            }
            catch
            {
                // sr is still null if the StreamReader constructor threw, so Close is wrapped in
                // an empty catch.
                try
                {
                    sr.Close();
                }
                catch
                {
                }
                message = General.GetMessage("open_error");
                return false;
            }
        }

        /// <summary>
        /// Loads a binary results file through FortDLL. If READBINARY fails, it returns false and
        /// leaves message unchanged. Otherwise it registers delIn and calls GETINPUT, then
        /// registers delOut and calls GETOUTPUT. Any exception sets open_error and returns false.
        /// </summary>
        public static bool OpenBINFile(string path, TextBox txtInput, TextBox txtOut, FortDLL.MyDelegate delIn, FortDLL.MyDelegate delOut, ref string message)
        {
            StreamReader sr = null;
            try
            {

                string s = path.Trim();

                int inpLen = path.Length;

                if (!FortDLL.READBINARY(s, ref inpLen)) return false;


                // Each GET call comes right after a SetupFunction call with its own delegate; keep
                // each pair together if the steps are reordered.
                FortDLL.SetupFunction(delIn);
                FortDLL.GETINPUT();

                FortDLL.SetupFunction(delOut);
                FortDLL.GETOUTPUT();


                return true;

            }
            catch
            {
                try
                {
                    sr.Close();
                }
                catch
                {
                }
                message = General.GetMessage("open_error");
                return false;
            }
        }

        /// <summary>
        /// Instance delegates that SetInText and SetOutText register with FortDLL; the static
        /// OpenBINFile takes its delegates as parameters instead.
        /// </summary>
        FortDLL.MyDelegate delIn, delOut;

        public void SetInText(TextBox _Message)
        {
            FortDLL.SetupFunction(delIn);
        }

        public void SetOutText(TextBox _Message)
        {
            FortDLL.SetupFunction(delOut);
        }

        /// <summary>
        /// Replaces the project lists with fresh ones and fills them from text. MATE and LATT
        /// records also read a computed number of following data lines. TITLE, Group, Legendre,
        /// KCODE, SOUR, POWER and NEPB are not reset here, so each keeps its earlier value when the
        /// text lacks its keyword. Any exception gives open_error and false and leaves the lists
        /// partly filled.
        /// </summary>
        public static bool OpenProjectText(string text, ref string message)
        {

            string[] arr = null;

            // Collects the current logical record across continuation lines. It is cleared only at
            // the bottom of the loop, which the continue statements skip.
            string tmp = "";

            string str;

            // Joins '&'-continued data lines inside MATE and LATT blocks and is cleared after each
            // completed data line.
            string tmpStr = "";

            int num = 0;

            try
            {
                text = ReadyText(text);

                Universes = new List<Universe>();
                // The built-in universes -1 and 0 come first; ProjectText writes only indexes
                // above 0, so they are not saved back.
                Universes.Add(new Universe() { Color = Colors.Black, Index = -1, Description = "Filled with black material" });
                Universes.Add(new Universe() { Color = Colors.White, Index = 0, Description = "Filled with specified material of unit cell frame" });

                Lattices = new List<Lattice>();

                Surfaces = new List<Surface>();

                Meshs = new List<MeshTally>();

                Cells = new List<Cell>();

                Transforms = new List<Transform>();

                Materials = new List<Material>();

                BIN_CYCLE = 10;
                BIN = "";

                IMPLICIT = null;

                Surface surface;

                Cell cell;

                MeshTally mesh;

                Transform trans;

                Material mat;

                int index = 0;

                // Holds the last GUI record until the next MATE, LATT, TRAN, SURF, CELL, UNIV or
                // TMSH record appends it and clears it.
                string strTemp = "";

                string[] arrTextLine = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < arrTextLine.Length; i++)
                {
                    str = arrTextLine[i];
                    // Text after ! is a comment and is removed before continuation marks are
                    // checked.
                    index = str.IndexOf("!");
                    if (index >= 0)
                    {
                        str = str.Substring(0, index);
                    }

                    // A line that both starts and ends with & is a middle continuation line: both
                    // marks are removed and reading goes on.
                    if (str.Trim().EndsWith("&") && str.Trim().StartsWith("&"))
                    {
                        tmp += " " + (str.Trim().Substring(1, str.Trim().Length - 2)).Trim();
                        continue;
                    }

                    // A trailing & means the record continues. For example, CELL 1 2 & followed by
                    // 3 4 builds tmp as " CELL 1 2 3 4", which is trimmed below.
                    if (str.Trim().EndsWith("&"))
                    {
                        tmp += " " + (str.Trim().Substring(0, str.Trim().Length - 1)).Trim();
                        continue;
                    }

                    if (str.Trim().StartsWith("&"))
                    {
                        tmp += " " + (str.Trim().Substring(1, str.Trim().Length - 1)).Trim();
                    }
                    else
                    {
                        tmp += " " + str;
                    }

                    // Looks ahead at the next raw line; if it begins with &, the record is not
                    // complete yet.
                    if (i + 1 < arrTextLine.Length)
                    {
                        if (arrTextLine[i + 1].Trim().StartsWith("&"))
                        {
                            continue;
                        }
                    }

                    tmp = tmp.Trim();

                    arr = tmp.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    if (arr.Length <= 0)
                    {
                        continue;
                    }
                    // Padding lets Substring(0, 4) work on short keywords: GUI becomes "GUI " and
                    // trims back to GUI, while NGROUP gives NGRO. A keyword that matches no case
                    // falls through and its record is ignored.
                    arr[0] += "    ";

                    switch (arr[0].ToUpper().Substring(0, 4).Trim())
                    {
                        case "MC3-2D-v2015":
                            break;
                        case "CC-200-v2015":
                            break;
                        case "INPUT:":
                            break;
                        case "C":
                            break;

                        case "TITL"://TitLe
                            try
                            {
                                // Takes the text after the first single quote: TITLE 'Core A'
                                // splits into "TITLE " and "Core A", giving Core A. Without quoted
                                // text the index is out of range and TITLE becomes empty.
                                TITLE = tmp.Trim().Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }
                            catch
                            {
                                TITLE = "";
                            }
                            break;
                        // A non-integer value throws to the outer catch, and the whole load fails.
                        case "NGRO":
                            //NGROUP
                            Group = int.Parse(arr[1]);
                            break;

                        case "SAVE":
                            //DumpBinLap
                            try
                            {
                                BIN_CYCLE = int.Parse(arr[1]);
                                // With SAVE 10 File "run.bin", splitting on '"' gives ["SAVE 10
                                // File ", "run.bin", ""]. Index 1 is the path, empty for File "".
                                BIN = tmp.Trim().Split(new char[] { '"' }, StringSplitOptions.None)[1];
                            }
                            catch
                            {
                                BIN_CYCLE = 10;
                                BIN = "";
                            }
                            break;

                        case "GUI":
                            // Kept whole, GUI keyword included. MATE, LATT, TRAN, SURF and TMSH
                            // drop its first four characters (GUI and a space), while CELL and
                            // UNIV append it unchanged.
                            strTemp = tmp;
                            break;

                        // arr[0].Trim() is the keyword as written, so its length cuts exactly the
                        // keyword off the record: KCODE 5000 1.0 gives 5000 1.0.
                        case "KCOD":
                            //KCODE
                            KCODE = KCODE.FromString(tmp.Substring(arr[0].Trim().Length).Trim());
                            break;

                        // A failed double.Parse here, or for NEPB below, aborts the whole load
                        // through the outer catch.
                        case "POWE":
                            //POWER
                            POWER = double.Parse(tmp.Substring(arr[0].Trim().Length).Trim());
                            break;

                        case "NEPB":
                            //NEPB
                            NEPB = double.Parse(tmp.Substring(arr[0].Trim().Length).Trim());
                            break;

                        case "IMPL":
                            //IMPLICIT
                            IMPLICIT = IMPLICIT.FromString(tmp.Substring(arr[0].Trim().Length).Trim());
                            break;

                        case "SOUR":
                            SOUR = Source.FromString(tmp.Substring(arr[0].Trim().Length).Trim());
                            break;

                        case "NLEG":
                            //NLEGEN
                            Legendre = int.Parse(arr[1]);
                            break;

                        case "PREO":
                            //MLG_NUM
                            break;

                        case "MATE":
                            // Material.OutLines takes Group, the integer in arr[3] and whether
                            // arr[2] is "1", and returns how many data lines follow the header. A
                            // missing field or a bad integer aborts the load.
                            num = Material.OutLines(Group, int.Parse(arr[3]), arr[2] == "1");

                            // The GUI values go onto the header line, before any data line is
                            // added.
                            tmp = strTemp.Length > 0 ? tmp + " " + strTemp.Substring(4, strTemp.Length - 4) : tmp;

                            strTemp = "";

                            // Reads ahead by advancing the outer index i, so these data lines are
                            // not parsed again as records. A line ending in & joins the next one,
                            // whitespace-only lines do not count, and each completed line is added
                            // after a newline. Text after ! is not removed here, and running past
                            // the last line throws and fails the load.
                            for (int k = 0; k < num; )
                            {
                                str = arrTextLine[++i];
                                if (str.Trim().EndsWith("&"))
                                {
                                    tmpStr += " " + (str.Trim().Substring(0, str.Trim().Length - 1)).Trim();
                                    continue;
                                }
                                else
                                {
                                    tmpStr += " " + str;
                                    if (tmpStr.Trim().Length > 0)
                                    {
                                        tmp += "\n" + tmpStr.Trim();
                                        k++;
                                    }
                                    tmpStr = "";

                                }
                            }
                            mat = Material.FromString(Group, tmp.Substring(arr[0].Trim().Length).Trim());
                            // A material without a color gets a random one from
                            // Material.PickRandomColor, given the materials loaded so far.
                            mat.MaterialColor = mat.MaterialColor != null ? mat.MaterialColor : new SolidColorBrush(Material.PickRandomColor(Materials));
                            Materials.Add(mat);
                            break;

                        case "LATT":
                            //ImportLattice
                            num = Lattice.OutLines(tmp);
                            tmp = strTemp.Length > 0 ? tmp + " " + strTemp.Substring(4, strTemp.Length - 4) : tmp;
                            strTemp = "";

                            for (int k = 0; k < num; )
                            {
                                str = arrTextLine[++i];
                                if (str.Trim().EndsWith("&"))
                                {
                                    tmpStr += " " + (str.Trim().Substring(0, str.Trim().Length - 1)).Trim();
                                    continue;
                                }
                                else
                                {
                                    tmpStr += " " + str;
                                    if (tmpStr.Trim().Length > 0)
                                    {
                                        tmp += "\n" + tmpStr.Trim();
                                        k++;
                                    }
                                    tmpStr = "";
                                }
                            }
                            // Substring(4) removes four characters, so this record is taken to
                            // start with the four-letter keyword LATT.
                            Lattice lattice = Lattice.FromString(tmp.Substring(4).Trim());

                            // Only cells read so far are searched. If the fill cell comes later in
                            // the text, CellFill is null, setting its Lattice throws, and the load
                            // fails. Frame and fill are looked up again after the loop.
                            lattice.CellFrame = Cells.FirstOrDefault(m => m.Index == lattice.CellFrameIndex);
                            lattice.CellFill = Cells.FirstOrDefault(m => m.Index == lattice.CellFillIndex);
                            lattice.CellFill.Lattice = lattice;

                            Lattices.Add(lattice);
                            break;

                        case "TRAN":
                            //ImportTrans
                            tmp = strTemp.Length > 0 ? tmp + " " + strTemp.Substring(4, strTemp.Length - 4) : tmp;
                            strTemp = "";

                            trans = Transform.FromString(tmp.Substring(4));
                            Transforms.Add(trans);
                            break;

                        case "SURF":
                            //ImportSurface
                            tmp = strTemp.Length > 0 ? tmp + " " + strTemp.Substring(4, strTemp.Length - 4) : tmp;
                            strTemp = "";

                            surface = Surface.FromString(tmp.Substring(4));
                            Surfaces.Add(surface);

                            // Each sub-surface is listed right after its parent, with index
                            // parent.k counting from 1, so surface 7 with two parts adds 7.1 and
                            // 7.2. Each sub-surface shares the parent's transform.
                            for (int k = 0; k < surface.SubSurf.Count; k++)
                            {
                                surface.SubSurf.ElementAt(k).Index = surface.Index + "." + (k + 1);
                                surface.SubSurf.ElementAt(k).TransformIndex = surface.TransformIndex;
                                surface.SubSurf.ElementAt(k).Transform = surface.Transform;
                                Surfaces.Add(surface.SubSurf.ElementAt(k));
                            }

                            break;

                        case "CELL":
                            //ImportCell
                            tmp = tmp + " " + strTemp;
                            strTemp = "";
                            cell = Cell.FromString(tmp.Substring(4));
                            Cells.Add(cell);
                            break;

                        case "UNIV":
                            tmp = tmp + " " + strTemp;
                            strTemp = "";

                            Universe u = Universe.FromString(tmp.Substring(4));

                            // Only cells read before this UNIV record get its index as their
                            // Universe; cells read later are not tagged.
                            foreach (var item in Cells)
                            {
                                if (u.Cells.Contains(item.Index))
                                {
                                    item.Universe = u.Index + "";
                                }
                            }

                            // Black counts as no color chosen, so it is replaced by a random color
                            // given the universes already present.
                            if (u.Color == Colors.Black)
                            {
                                u.Color = Universe.PickRandomColor(Universes);
                            }
                            Universes.Add(u);
                            break;

                        case "TMSH"://TransferMesh
                            tmp = strTemp.Length > 0 ? tmp + " " + strTemp.Substring(4, strTemp.Length - 4) : tmp;
                            strTemp = "";
                            mesh = MeshTally.FromString(tmp.Substring(4));
                            Meshs.Add(mesh);
                            break;
                    }
                    // Clears the finished record; the continue statements above skip this line so
                    // that a record can span several lines.
                    tmp = "";
                }

                // Second pass, once all cells are known: frame and fill cells are looked up again,
                // and FirstOrDefault leaves null where no cell has that index.
                foreach (var item in Lattices)
                {
                    Lattice lat = item;
                    lat.CellFrame = Cells.FirstOrDefault(m => m.Index == lat.CellFrameIndex);
                    lat.CellFill = Cells.FirstOrDefault(m => m.Index == lat.CellFillIndex);
                }

                // Sets each surface's transform from TransformIndex, including sub-surfaces, which
                // carry their parent's index; no match gives null.
                foreach (var srf in Surfaces)
                {
                    srf.Transform = Transforms.FirstOrDefault(m => m.Index == srf.TransformIndex);
                }

                // Links each cell to the material whose Index equals its MatIndex, or to null if
                // there is none.
                foreach (var cl in Cells)
                {
                    cl.Material = Materials.FirstOrDefault(m => m.Index == cl.MatIndex);
                }

                message = General.GetMessage("open_ok");
                return true;
            }
            catch
            {

                message = General.GetMessage("open_error");
                return false;
            }
        }

        /// <summary>
        /// Removes a leading INP: marker so that such text parses like a project file.
        /// </summary>
        private static string ReadyText(string text)
        {
            if (text.StartsWith("INP:"))
            {
                text = text.Substring(4, text.Length - 4);
            }
            text = text.Replace("CP", "CP");
            return text;
        }

        internal static bool MakeINP(string inp)
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns every static field to a new-project state: empty lists, one energy group, the
        /// two built-in universes, power 1.0, NEPB 32, a save cycle of 10 with no binary path, and
        /// default IMPLICIT, KCODE and Source objects.
        /// </summary>
        internal static void Reset()
        {
            TITLE = "";

            Cells = new List<Cell>();

            Group = 1;

            IMPLICIT = new IMPLICIT() { WEIGT = 0.5, PARAM = 0.25 };

            KCODE = new KCODE();

            Lattices = new List<Lattice>();

            Legendre = 0;

            Materials = new List<Material>();

            Meshs = new List<MeshTally>();

            Surfaces = new List<Surface>();

            Transforms = new List<Transform>();



            Universes = new List<Universe>();
            Universes.Add(new Universe() { Color = Colors.Black, Index = -1, Description = "Filled with black material" });
            Universes.Add(new Universe() { Color = Colors.White, Index = 0, Description = "Filled with specified material of unit cell frame" });

            POWER = 1.0;

            NEPB = 32;

            BIN = "";

            BIN_CYCLE = 10;

            SOUR = new Source();
        }

        /// <summary>
        /// Writes a one-sheet workbook with a header row from KeffDes, then one row per list in
        /// Keff, in order. Every value is stored as a string cell, so a spreadsheet shows it as
        /// text, and rows differ in length when the lists do.
        /// </summary>
        internal static void ExportKeff_xlsx(string path, List<double>[] Keff, string[] KeffDes)
        {
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                spreadsheetDocument.AddWorkbookPart();
                spreadsheetDocument.WorkbookPart.Workbook = new Workbook();
                spreadsheetDocument.WorkbookPart.Workbook.Sheets = new Sheets();

                var newWorksheetPart = spreadsheetDocument.WorkbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                newWorksheetPart.Worksheet = new Worksheet(sheetData);

                Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                string relationshipId = spreadsheetDocument.WorkbookPart.GetIdOfPart(newWorksheetPart);

                // The Sheets element was created empty just above, so this yields 1; the Max
                // branch matters only when a sheet already exists.
                uint sheetId = 1;
                if (sheets.Elements<Sheet>().Count() > 0)
                {
                    sheetId =
                        sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                }

                // The sheet is named materialList, the same name ExportTally_xlsx uses.
                Sheet sheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = "materialList" };
                sheets.Append(sheet);

                Row row = new Row();
                DocumentFormat.OpenXml.Spreadsheet.Cell cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();

                row = new Row();
                for (int j = 0; j < KeffDes.Length; j++)
                {
                    cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
                    cell.DataType = CellValues.String;
                    cell.CellValue = new CellValue(KeffDes[j]);
                    row.AppendChild(cell);
                }
                sheetData.Append(row);
                for (int i = 0; i < Keff.Count(); i++)
                {
                    row = new Row();
                    for (int j = 0; j < Keff[i].Count; j++)
                    {
                        cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(Keff[i].ElementAt(j).ToString());
                        row.AppendChild(cell);
                    }
                    sheetData.Append(row);
                }
                // Close saves the package, and the using block then disposes it.
                spreadsheetDocument.Close();
            }
        }

        /// <summary>
        /// Writes a comma-separated header from KeffDes, then one line per list, using the system
        /// default encoding and each double's culture-dependent ToString. Fields are not quoted, so
        /// a comma inside a description, or a decimal comma from the culture, adds columns.
        /// </summary>
        internal static void ExportKeff_csv(string path, List<double>[] Keff, string[] KeffDes)
        {
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.Default))
            {
                // separator is empty before the first field and a comma after it, so no line
                // starts or ends with a comma.
                string separator = "";
                string comma = ",";
                StringBuilder result = new StringBuilder();
                for (int j = 0; j < KeffDes.Length; j++)
                {
                    result.Append(separator).Append(KeffDes[j]);
                    separator = comma;
                }
                sw.WriteLine(result.ToString());
                for (int i = 0; i < Keff.Count(); i++)
                {
                    separator = "";
                    result = new StringBuilder();
                    for (int j = 0; j < Keff[i].Count; j++)
                    {
                        result.Append(separator).Append(Keff[i].ElementAt(j).ToString());
                        separator = comma;
                    }
                    sw.WriteLine(result.ToString());
                }
            }
        }

        /// <summary>
        /// The same table as ExportKeff_csv, with tab-separated columns.
        /// </summary>
        internal static void ExportKeff_txt(string path, List<double>[] Keff, string[] KeffDes)
        {
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.Default))
            {
                // string.Join over a List<double> formats each value with ToString, as the CSV
                // export does.
                sw.WriteLine(string.Join("\t", KeffDes));
                foreach (List<double> row in Keff)
                    sw.WriteLine(string.Join("\t", row));
            }
        }

        /// <summary>
        /// Writes phi with one line per first index and one comma-separated value per second index,
        /// with no header: a 2 by 3 array gives 2 lines of 3 values.
        /// </summary>
        internal static void ExportTally_csv(string path, float[,] phi)
        {
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.Default))
            {
                string separator = "";
                string comma = ",";
                StringBuilder result = new StringBuilder();
                for (int i = 0; i < phi.GetLength(0); i++)
                {
                    separator = "";
                    result = new StringBuilder();
                    for (int j = 0; j < phi.GetLength(1); j++)
                    {
                        result.Append(separator).Append(phi[i, j].ToString());
                        separator = comma;
                    }
                    sw.WriteLine(result.ToString());
                }
            }
        }

        /// <summary>
        /// The same layout as ExportTally_csv, with tab-separated columns.
        /// </summary>
        internal static void ExportTally_txt(string p, float[,] phi)
        {
            // Each row maps the column indexes 0 to n-1 onto phi[i, j], giving the same layout as
            // ExportTally_csv.
            using (StreamWriter sw = new StreamWriter(p, false, Encoding.Default))
                for (int i = 0; i < phi.GetLength(0); i++)
                    sw.WriteLine(string.Join("\t", Enumerable.Range(0, phi.GetLength(1)).Select(j => phi[i, j])));
        }

        /// <summary>
        /// Uses the same workbook setup as ExportKeff_xlsx but has no header row: row i holds
        /// phi[i, 0] through phi[i, n-1] as string cells.
        /// </summary>
        internal static void ExportTally_xlsx(string path, float[,] phi)
        {

            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                spreadsheetDocument.AddWorkbookPart();
                spreadsheetDocument.WorkbookPart.Workbook = new Workbook();
                spreadsheetDocument.WorkbookPart.Workbook.Sheets = new Sheets();

                var newWorksheetPart = spreadsheetDocument.WorkbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                newWorksheetPart.Worksheet = new Worksheet(sheetData);

                Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                string relationshipId = spreadsheetDocument.WorkbookPart.GetIdOfPart(newWorksheetPart);

                uint sheetId = 1;
                if (sheets.Elements<Sheet>().Count() > 0)
                {
                    sheetId =
                        sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                }

                Sheet sheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = "materialList" };
                sheets.Append(sheet);

                Row row = new Row();
                DocumentFormat.OpenXml.Spreadsheet.Cell cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();

                for (int i = 0; i < phi.GetLength(0); i++)
                {
                    row = new Row();
                    for (int j = 0; j < phi.GetLength(1); j++)
                    {
                        cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(phi[i, j].ToString());
                        row.AppendChild(cell);
                    }
                    sheetData.Append(row);
                }
                spreadsheetDocument.Close();
            }
        }
    }
}

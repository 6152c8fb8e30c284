using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MCTRAN;

namespace Params
{
    /// <summary>
    /// The open project: its model and run settings, where it is saved, the program's messages,
    /// the recent-projects list and the undo/redo stacks. Every page reads and changes the
    /// project through here.
    /// </summary>
    public static class General
    {
        #region project state

        public static string TITLE { get; set; }
        public static int Group { get; set; }
        public static int Legendre { get; set; }
        public static double NEPB { get; set; }
        public static double POWER { get; set; }
        public static string BIN { get; set; }
        public static long BIN_CYCLE { get; set; }
        public static KCODE KCODE { get; set; }
        public static IMPLICIT IMPLICIT { get; set; }
        public static Source SOUR { get; set; }

        public static List<Material> Materials { get; set; }
        public static List<Transform> Transforms { get; set; }
        public static List<Surface> Surfaces { get; set; }
        public static List<Cell> Cells { get; set; }
        public static List<Lattice> Lattices { get; set; }
        public static List<Universe> Universes { get; set; }
        public static List<MeshTally> Meshs { get; set; }

        /// <summary>Numbers of the undotted surface indices, kept by PG_Surface2.</summary>
        public static List<int> SrfIndex { get; set; } = new List<int>();

        /// <summary>Folder and file name (with .mct) of the open project; empty when untitled.</summary>
        public static string ProjectLocation { get; set; } = "";
        public static string ProjectName { get; set; } = "";
        public static bool IsSaved { get; set; } = true;
        public static MainWindow Window { get; set; }

        /// <summary>The program's name, the caption of its message boxes.</summary>
        public static string Project { get; set; } = "MCTRAN";
        public static string MessageTitle { get { return Project; } }

        #endregion

        #region messages

        private static Dictionary<string, string> messages = new Dictionary<string, string>();

        /// <summary>
        /// Reads Messages.txt beside the program: one "key=text" per line; "\n" in a text is a
        /// line break.
        /// </summary>
        public static void LoadMessages()
        {
            messages = new Dictionary<string, string>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Messages.txt");
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.StartsWith("#"))
                    messages[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            }
        }

        /// <summary>The text for a message key; the key itself when there is none.</summary>
        public static string GetMessage(string key)
        {
            string text;
            return key != null && messages.TryGetValue(key, out text) ? text : key;
        }

        #endregion

        #region open and save

        public static bool OpenProject(string path, ref string message)
        {
            return FileUtility.OpenProjectFile(path, ref message);
        }

        /// <summary>Writes the open project to ProjectLocation\ProjectName.</summary>
        public static bool SaveProject(ref string message)
        {
            try
            {
                return FileUtility.SaveProject(ProjectLocation, Path.GetFileNameWithoutExtension(ProjectName), ref message);
            }
            catch
            {
                message = GetMessage("save_error");
                return false;
            }
        }

        /// <summary>Takes path as the project's new location and name, then saves.</summary>
        public static bool SaveAsProject(string path, ref string message)
        {
            ProjectLocation = Path.GetDirectoryName(path);
            ProjectName = Path.GetFileNameWithoutExtension(path) + ".mct";
            return SaveProject(ref message);
        }

        #endregion

        #region recent projects

        private const string RecentKey = "CC200-2015\\Recents-Projects";
        private const int MaxRecent = 10;

        /// <summary>Puts path first in the recent-projects list.</summary>
        public static void UpdateRecent(string path)
        {
            var list = ReadRecent().Where(p => !SamePath(p, path)).ToList();
            list.Insert(0, path);
            WriteRecent(list.Take(MaxRecent).ToList());
        }

        public static void DeleteRecent(string path)
        {
            WriteRecent(ReadRecent().Where(p => !SamePath(p, path)).ToList());
        }

        private static bool SamePath(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static List<string> ReadRecent()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RecentKey))
                return key.GetValueNames().Select(n => key.GetValue(n) + "").ToList();
        }

        /// <summary>Rewrites the list in order; UC_StartPage shows the values in that order.</summary>
        private static void WriteRecent(List<string> list)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RecentKey))
            {
                foreach (string name in key.GetValueNames())
                    key.DeleteValue(name);
                for (int i = 0; i < list.Count; i++)
                    key.SetValue("Project" + i, list[i]);
            }
        }

        #endregion

        #region changes to the model, with undo and redo

        public static Stack<Action> UndoList { get; set; } = new Stack<Action>();
        public static Stack<Action> RedoList { get; set; } = new Stack<Action>();

        /// <summary>Records a change made by a page, so it can be undone.</summary>
        public static void AddAction(Action action)
        {
            UndoList.Push(action);
            RedoList.Clear();
        }

        public static void AddCell(Cell cell)
        {
            Insert(Cells, Cells.Count, ActionTypes.Add, new List<object> { cell });
        }

        public static void AddSurface(Surface surface)
        {
            Insert(Surfaces, Surfaces.Count, ActionTypes.Add, new List<object> { surface });
        }

        /// <summary>Puts the edited surface in the place of the old one.</summary>
        public static void EditSurface(Surface oldSurface, Surface newSurface)
        {
            int i = Surfaces.IndexOf(oldSurface);
            if (i < 0)
                i = Surfaces.FindIndex(m => m.Index == oldSurface.Index);
            if (i < 0)
            {
                AddSurface(newSurface);
                return;
            }
            Surfaces[i] = newSurface;
            AddAction(new Action(ActionTypes.Edit, Surfaces, i, oldSurface));
        }

        /// <summary>The surfaces that use the old transform use the new one.</summary>
        internal static void UseTransform(Transform oldTransform, Transform newTransform)
        {
            foreach (Surface surface in Surfaces.Where(m => m.Transform == oldTransform))
                surface.Transform = newTransform;
        }

        public static void DeleteCell(Cell cell)
        {
            Remove(Cells, cell, 1);
        }

        /// <summary>Removes the surface and the sub-surfaces listed right after it.</summary>
        public static void DeleteSurface(Surface surface)
        {
            Remove(Surfaces, surface, 1 + (surface.SubSurf == null ? 0 : surface.SubSurf.Count));
        }

        public static void DeleteMaterial(Material material)
        {
            Remove(Materials, material, 1);
        }

        public static void DeleteTransform(Transform transform)
        {
            Remove(Transforms, transform, 1);
        }

        /// <summary>Adds a copy of the material under the lowest free index.</summary>
        public static void DuplicateMaterial(Material material)
        {
            Material copy = Material.FromString(material.Group, material.ToString());
            int i = 1;
            while (Materials.Any(m => m.Index == i)) i++;
            copy.Index = i;
            copy.Name = material.Name + "_D";
            copy.MaterialColor = new System.Windows.Media.SolidColorBrush(Material.PickRandomColor(Materials));
            Insert(Materials, Materials.Count, ActionTypes.Add, new List<object> { copy });
        }

        /// <summary>An empty path (a cancelled dialog) imports nothing.</summary>
        public static void ImportCell(string path)
        {
            if (path.Trim() != "") Import(Cells, Cell.ImportFromFile(path));
        }

        public static void ImportMaterial(string path)
        {
            if (path.Trim() != "") Import(Materials, Material.ImportFromFile(path));
        }

        public static void ImportSurface(string path)
        {
            if (path.Trim() != "") Import(Surfaces, Surface.ImportFromFile(path));
        }

        /// <summary>Reads each TRAN line of the file, with the name and description of the GUI line before it.</summary>
        public static void ImportTransform(string path)
        {
            if (path.Trim() == "") return;
            var list = new List<Transform>();
            string gui = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("GUI")) gui = line.Substring(3);
                if (!line.StartsWith("TRAN")) continue;
                Transform t = Transform.FromString(line.Substring(4) + " " + gui);
                if (t != null) list.Add(t);
                gui = "";
            }
            Import(Transforms, list);
        }

        public static void Undo(Action action)
        {
            Apply(action, true);
            RedoList.Push(action);
            IsSaved = false;
        }

        public static void Redo(Action action)
        {
            Apply(action, false);
            UndoList.Push(action);
            IsSaved = false;
        }

        private static void Import<T>(List<T> list, List<T> items)
        {
            if (items != null && items.Count > 0)
                Insert(list, list.Count, ActionTypes.Import, items.Cast<object>().ToList());
        }

        internal static void Insert(IList list, int index, ActionTypes type, List<object> items)
        {
            for (int k = 0; k < items.Count; k++)
                list.Insert(index + k, items[k]);
            AddAction(new Action(type, list, index, items));
            IsSaved = false;
        }

        private static void Remove(IList list, object item, int count)
        {
            int index = list.IndexOf(item);
            if (index < 0) return;
            var items = new List<object>();
            for (int k = 0; k < count && index < list.Count; k++)
            {
                items.Add(list[index]);
                list.RemoveAt(index);
            }
            AddAction(new Action(ActionTypes.Delete, list, index, items));
            IsSaved = false;
        }

        /// <summary>
        /// Add and Import put Value's items in at Index, Delete takes them out; undoing does the
        /// opposite. Edit swaps the item at Index with Value (a material's text, or the old item).
        /// </summary>
        private static void Apply(Action action, bool undo)
        {
            IList list = (IList)action.Source;
            int index = (int)action.Index;
            if (action.ActionType == ActionTypes.Edit)
            {
                var text = action.Value as string;
                if (text != null)
                {
                    Material material = (Material)list[index];
                    action.Value = material.ToString();
                    material.Reload(text);
                }
                else
                {
                    object current = list[index];
                    list[index] = action.Value;
                    action.Value = current;
                    if (current is Transform) UseTransform((Transform)current, (Transform)list[index]);
                }
                return;
            }
            var items = action.Value as List<object>;
            if (items == null)
                action.Value = items = new List<object> { list[index] };
            bool putIn = (action.ActionType == ActionTypes.Delete) == undo;
            for (int k = 0; k < items.Count; k++)
            {
                if (putIn) list.Insert(index + k, items[k]);
                else list.RemoveAt(index);
            }
        }

        #endregion
    }
}

/*
 * This is the main window: it hosts pages for materials, transforms, surfaces, cells and a runtime
 * panel, and runs the project lifecycle around them. Editing goes through three overlay layers.
 * Layer 1 is grdDialog1 with brdMask, layer 2 is grdDialog2 with no mask of its own, and layer 3
 * is grdDialog3 with brdMask3. Each layer is opened by an OpenDialogN method and closed by a
 * DialogNClosed handler, which refreshes the affected pages. Opening, creating or editing a
 * project first fills FileUtility; InitialProject then copies that state into the shared General
 * class and re-initialises every page. Keyboard chords such as Ctrl+M then N are tracked across
 * key-down and key-up by boolean fields that route to page buttons or menu handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ILNumerics;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;
using System.Windows.Threading;
using Params;
using System.Media;
using MCTRAN.Pages;
using Action = Params.Action;
namespace MCTRAN
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructor
        /// <summary>
        /// True while the constructor waits out the splash screen; brdMask_MouseDown reads it
        /// before dismissing the start page.
        /// </summary>
        bool splash;
        /// <summary>
        /// Child controls report their events here. Most editors close through Dialog1Closed, the
        /// nested editors through Dialog3Closed, and the mesh editor through Dialog2Closed.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            //Notification handler setup...
            pgMaterial.OnMaterialChanged += new PG_Material.MaterialChange(MaterialChanged);
            pgMaterial.OnMaterialEditing += new PG_Material.MaterialEditing(OpenMaterialEdit);
            pgMaterial.OnGroupChange += new PG_Material.GroupChange(GroupChanged);
            pgTransform.OnTransformChanged += new PG_Transform.TransformChange(TransformChanged);
            pgTransform.OnTransformEditing += new PG_Transform.TransformEditing(OpenTransformEdit);
            pgSurface.OnSurfaceChanged += new PG_Surface2.SurfaceChange(SurfaceChanged);
            pgSurface.OnSurfaceEditing += new PG_Surface2.SurfaceEditing(OpenSurfaceEdit);
            
            ucSurfaceEdit.OnTVed += new UC_SurfaceEdit.TV(OpenSurfaceTV);
            // Publishes this window through the shared General class before any project data is
            // loaded.
            General.Window = this;
            ucRuntime.OnZoomPlot += new PG_RunTime.ZoomPlot(OpenZoomPlot);
            ucRuntime.OnMeshEditing += new PG_RunTime.MeshEditing(OpenMeshEdit);
            ucRuntime.OnClosed += new Closed(Dialog1Closed);
            ucAbout.OnClosed += new Closed(Dialog1Closed);
            pgCell.OnCellChanged += new PG_Cell.CellChange(CellChanged);
            pgCell.OnCellEditing += new PG_Cell.CellEditing(OpenCellEdit);
            pgCell.OnUniverseOpening += new PG_Cell.UniverseOpening(UniverseOpened);
            ucUnivese.OnClosed += new Closed(Dialog1Closed);
            ucMaterialEdit.OnClosed += new Closed(Dialog1Closed);
            ucCellEdit.OnClosed += new Closed(Dialog1Closed);
            ucCellEdit.OnLatticeOpened += new UC_CellEdit.LatticeOpen(LatticeOpened);
            ucCellEdit.OnUniverseOpened += new UC_CellEdit.UniverseOpen(UniverseOpenedCell);
            ucUnivese3.OnClosed += new Closed(Dialog3Closed);
            ucSurfaceEdit.OnClosed += new Closed(Dialog1Closed);
            ucTransformEdit.OnClosed += new Closed(Dialog1Closed);
            ucTransformEdit3.OnClosed += new Closed(Dialog3Closed);
            ucCellEdit3.OnClosed += new Closed(Dialog3Closed);
            ucEditor.OnClosed += new Closed(Dialog1Closed);
            ucMesh.OnClosed += new Closed(Dialog2Closed);

            //Load language messages...
            LoadMessages();

            //Undo initialization...
            General.UndoList = new Stack<Action>();
            // Both stacks must exist before InitialProject below, because it clears them.
            General.RedoList = new Stack<Action>();

            //Initialize jobs data...
            FileUtility.Reset();
            // Reset gives FileUtility empty defaults, which InitialProject copies into General.
            // InitialProject also collapses the start page and mask, so the next two lines show
            // them again.
            InitialProject("");
            UCStartPage.Visibility = System.Windows.Visibility.Visible;
            brdMask.Visibility = System.Windows.Visibility.Visible;

            // The splash is shown topmost and asked to fade out over three seconds, and the
            // constructor then blocks for those three seconds with splash set.
            SplashScreen splashScreen = new SplashScreen( "Images/MCTRAN-SPLASH.png");
            splashScreen.Show(true,true);
            splashScreen.Close(new TimeSpan(0, 0, 3));
            splash = true;
            System.Threading.Thread.Sleep(3000);
            splash = false;
        }
        
        /// <summary>
        /// Opens the universe list raised from the cell page in layer 1.
        /// </summary>
        private void UniverseOpened()
        {
            ucUnivese.Initiate();
            OpenDialog1(ucUnivese);
        }

        /// <summary>
        /// Raised from inside the cell editor, so the universe list opens in layer 3 on brdMask3,
        /// and the layer-1 cell editor stays open beneath it.
        /// </summary>
        private void UniverseOpenedCell()
        {
            ucUnivese3.Initiate();
            OpenDialog3(ucUnivese3);
        }

        /// <summary>
        /// Shows the transform selected in the surface editor as a view in layer 3, with Apply and
        /// Refresh hidden. Nothing opens when no transform is selected.
        /// </summary>
        private void OpenSurfaceTV()
        {
            if (ucSurfaceEdit.SelectedTransform != null)
            {
                ucTransformEdit3.LoadTransform(ucSurfaceEdit.SelectedTransform, false);
                ucTransformEdit3.btnApply.Visibility = System.Windows.Visibility.Hidden;
                ucTransformEdit3.btnRefresh.Visibility = System.Windows.Visibility.Hidden;
                OpenDialog3(ucTransformEdit3);
            }
        }

        /// <summary>
        /// Shows a cell in the layer-3 cell editor as a view only: save, undo and redo are hidden
        /// and the universe group box is disabled.
        /// </summary>
        public void OpenCellV3(Cell cell)
        {
            ucCellEdit3.LoadCell(cell);
            ucCellEdit3.btnSaveCell.Visibility = System.Windows.Visibility.Hidden;
            ucCellEdit3.btnRedo.Visibility = System.Windows.Visibility.Hidden;
            ucCellEdit3.btnUndo.Visibility = System.Windows.Visibility.Hidden;
            ucCellEdit3.gbU.IsEnabled = false;
            OpenDialog3(ucCellEdit3);
        }
        #endregion

        #region Docs
        /// <summary>
        /// Hands the runtime panel's content to fitPloter for an enlarged view;
        /// fitPloter_IsVisibleChanged_1 undoes this when the plotter hides.
        /// </summary>
        private void OpenZoomPlot()
        {
            fitPloter.Show(ucRuntime.Content as UIElement);
        }
        #endregion

        /// <summary>
        /// Once the zoom plotter becomes Hidden, the runtime panel is told to restore its plot.
        /// </summary>
        private void fitPloter_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (fitPloter.Visibility == Visibility.Hidden)
            {
                ucRuntime.UnZoom();
            }
        }

        /// <summary>
        /// Pushes the current group count from General into the material editor.
        /// </summary>
        private void GroupChanged()
        {
            ucMaterialEdit.UpdateGroup(General.Group);
        }

        /// <summary>
        /// Only the mesh editor closes through layer 2. It clears the runtime panel's own mask,
        /// which OpenMeshEdit raised, and refreshes the mesh display before hiding the layer.
        /// </summary>
        private void Dialog2Closed(object sender)
        {
            if (sender == ucMesh)
            {                                
                ucRuntime.brdMask.Visibility = Visibility.Hidden;
                ucMesh.Visibility = Visibility.Hidden;
                ucRuntime.RefreshMesh(false);              
                grdDialog2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The mesh editor opens in layer 2 above the runtime panel. The runtime panel's own mask,
        /// not brdMask, blocks it meanwhile.
        /// </summary>
        private void OpenMeshEdit()
        {
            ucMesh.LoadMesh(ucRuntime.EditingMesh);
            OpenDialog2(ucMesh);
            ucRuntime.brdMask.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides layer 1 and its mask for any sender. A null sender, as sent by Escape, skips the
        /// title update and all page refreshes.
        /// </summary>
        private void Dialog1Closed(object sender)
        {
            grdDialog1.Visibility = Visibility.Hidden;
            brdMask.Visibility = Visibility.Hidden;
            if (sender != null)
            {
                // The title is rebuilt only for a saved project location; otherwise the current
                // title is kept.
                if (General.ProjectLocation != "")
                    Title = Path.GetFileNameWithoutExtension(General.ProjectLocation + "\\" + General.ProjectName) + " - " + General.Project;
                if (sender is UC_MaterialEdit)
                {                    
                    // Cells are refreshed alongside materials after a material edit.
                    pgCell.Refresh();
                    pgMaterial.Refresh();
                }
                if (sender is UC_SurfaceEdit)
                {                    
                    pgSurface.Refresh();
                }
                if (sender is UC_CellEdit)
                {
                    pgCell.Refresh();
                    pgSurface.Refresh();
                }
                if (sender is UC_TransformEdit)
                {                    
                    pgTransform.Refresh();
                }
                // When the text editor closes with OpenProject set, the project is rebuilt through
                // InitialProject from the stored path, or as untitled when none, and is then
                // marked unsaved.
                if (sender is UC_Editor && ucEditor.OpenProject == true)
                {
                    InitialProject(General.ProjectLocation == "" ? "" : General.ProjectLocation + "\\" + General.ProjectName);
                    General.IsSaved = false;
                }
            }
        }

        /// <summary>
        /// Escape calls this with a null sender, which only hides layer 3. Closing the layer-3
        /// universe list also rebuilds the universe choices in the cell and lattice editors.
        /// </summary>
        private void Dialog3Closed(object sender)
        {
            grdDialog3.Visibility = Visibility.Hidden;
            brdMask3.Visibility = Visibility.Hidden;

            if (sender == ucUnivese3)
            {
                var selected = ucCellEdit.cmbUniverse.SelectedItem;
                // Clearing ItemsSource first makes the combo box rebind even when the new source
                // holds the same items; the earlier selection is restored only if that object is
                // still in the new list.
                ucCellEdit.cmbUniverse.ItemsSource = null;
                // The cell editor offers only universes whose Index is above 0, while the lattice
                // editor below offers all of them.
                ucCellEdit.cmbUniverse.ItemsSource = General.Universes.Where(m => m.Index > 0).ToList();
                ucCellEdit.cmbUniverse.SelectedItem = selected;

                var selected1 = ucLattice.cmbUniverse.SelectedItem;
                ucLattice.cmbUniverse.ItemsSource = null;
                ucLattice.cmbUniverse.ItemsSource = General.Universes;
                ucLattice.cmbUniverse.SelectedItem = selected1;
            }
          
        }

        /// <summary>
        /// Loads the transform chosen on the transform page into the layer-1 editor with Apply and
        /// Refresh left visible, unlike OpenSurfaceTV.
        /// </summary>
        private void OpenTransformEdit()
        {            
            ucTransformEdit.LoadTransform(pgTransform.EditingTransform, false);
            OpenDialog1(ucTransformEdit);
        }

        private void OpenSurfaceEdit()
        {
            ucSurfaceEdit.EditingSurface = pgSurface.EditingSurface;            
            OpenDialog1(ucSurfaceEdit);
        }

        private void OpenCellEdit()
        {
            ucCellEdit.LoadCell(pgCell.EditingCell);
            OpenDialog1(ucCellEdit);
        }

        /// <summary>
        /// Path passed to OpenProject; Show_Input reads it later when a BIN file reports its
        /// project text.
        /// </summary>
        private string openPath = "";
        /// <summary>
        /// Sizes the material editor's scroll area to the group count, capped by the window height.
        /// </summary>
        private void OpenMaterialEdit()
        {            
            OpenDialog1(ucMaterialEdit);            
            ucMaterialEdit.LoadMaterial(pgMaterial.EditingMaterial);
            // Example: with Group 4 the height is 4*29+50 = 166; in a 600-pixel window the cap is
            // 270, so 166 is used. With Group 20 the height would be 630, so the cap of 270 wins.
            ucMaterialEdit.scroll.Height = Math.Min(General.Group * 29 + 50, ActualHeight - 330);
        }

        /// <summary>
        /// Hides every control in layer 1's inner grid, then shows only the requested control and
        /// raises the mask, so one editor is visible per layer.
        /// </summary>
        private void OpenDialog1(UserControl control)
        {
            foreach (UserControl uc in grdDialog11.Children)
                uc.Visibility = Visibility.Hidden;
            brdMask.Visibility = Visibility.Visible;
            control.Visibility = Visibility.Visible;
            control.Focus();
            grdDialog1.Visibility = Visibility.Visible;
        }

        private void OpenDialog3(UserControl control)
        {
            foreach (UserControl uc in grdDialog33.Children)
                uc.Visibility = Visibility.Hidden;
            brdMask3.Visibility = Visibility.Visible;
            control.Visibility = Visibility.Visible;
            control.Focus();
            grdDialog3.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same as OpenDialog1 but raises no mask; callers such as OpenMeshEdit supply their own.
        /// </summary>
        private void OpenDialog2(UserControl control)
        {
            foreach (UserControl uc in grdDialog22.Children)
                uc.Visibility = Visibility.Hidden;
            control.Visibility = Visibility.Visible;
            control.Focus();
            grdDialog2.Visibility = Visibility.Visible;
        }

        private void LoadMessages()
        {
            General.LoadMessages();
        }
        
        /// <summary>
        /// The cell editor opens the lattice dialog itself, using layer 2 and the main mask passed
        /// here.
        /// </summary>
        private void LatticeOpened()
        {
            ucCellEdit.OpenLatticeDialog(grdDialog2, brdMask, ucLattice);
        }

        private void TransformChanged()
        {

        }

        /// <summary>
        /// A material change refreshes the cell page.
        /// </summary>
        private void MaterialChanged()
        {
            pgCell.Refresh();
        }

        private void SurfaceChanged()
        {

        }

        private void UniverseChanged()
        {

        }

        private void CellChanged()
        {

        }

        /// <summary>
        /// Saves to the current location. The outcome is stored in General.IsSaved, which the open,
        /// new and close paths check after calling here.
        /// </summary>
        private void mnuSaveProject_Click(object sender, RoutedEventArgs e)
        {
            string msg = "";
            // With no location yet, or a name not ending in .mct, this falls through to Save As,
            // which sets IsSaved only on success.
            if (General.ProjectLocation == "" || Path.GetExtension(General.ProjectName) != ".mct")
            {
                mnuSaveAsProject_Click(null, null);
                return;
            }
            General.IsSaved = General.SaveProject(ref msg);
            if (!General.IsSaved)
            {
                System.Windows.MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                System.Windows.MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Asks for a file name and saves there. On success it adopts that path as the project
        /// location and name, adds it to the recent list and retitles the window. Any exception is
        /// swallowed.
        /// </summary>
        private void mnuSaveAsProject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "MCTRAN File (mct)|*.mct|All Files|*.*";
                dlg.FileName = "mctran";
                var result = dlg.ShowDialog();
                // A cancelled dialog or blank name returns without touching General.IsSaved.
                if (result != true || dlg.FileName.Trim() == "")
                {
                    return;
                }
                string msg = "";
                if (General.SaveAsProject(dlg.FileName.Trim(), ref msg))
                {
                    General.IsSaved = true;
                    General.ProjectLocation = Path.GetDirectoryName(dlg.FileName.Trim());
                    General.ProjectName = Path.GetFileName(dlg.FileName.Trim());
                    General.UpdateRecent(dlg.FileName.Trim());
                    Title = Path.GetFileNameWithoutExtension(dlg.FileName.Trim()) + " - " + General.Project;
                }
                else
                {
                    System.Windows.MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the runtime parameters in layer 1.
        /// </summary>
        private void mnuRanParam_Click(object sender, RoutedEventArgs e)
        {
            // The NEPBIN field is enabled only if at least one material has a Legendre order above
            // 0.
            ucRuntime.txtNEPBIN.IsEnabled = General.Materials.FirstOrDefault(m => m.Legendre > 0) == null ? false : true;
            ucRuntime.ReadyForOpen();
            OpenDialog1(ucRuntime);
        }

        /// <summary>
        /// Starts the user manual PDF from the Help folder under the application's base directory;
        /// any failure, such as a missing file, is ignored.
        /// </summary>
        private void mnuHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProcessStartInfo w = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "Help\\MCTRAN User Manual.pdf");
                Process p = new Process() { StartInfo = w };
                p.Start();
              
            }
            catch (Exception) { }
        }

        private void mnuAbout_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog1(ucAbout);
        }


        /// <summary>
        /// Popping an empty stack throws, and the catch turns that into a no-op. After an undo all
        /// four pages are refreshed.
        /// </summary>
        private void mnuUndo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Action a = General.UndoList.Pop();
                General.Undo(a);
                pgMaterial.Refresh(); pgTransform.Refresh(); pgSurface.Refresh(); pgCell.Refresh();
            }
            catch
            {
            }
        }

        private void mnuRedo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Action a = General.RedoList.Pop();
                General.Redo(a);
                pgMaterial.Refresh(); pgTransform.Refresh(); pgSurface.Refresh(); pgCell.Refresh();
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// A null string becomes empty, and spaces are appended until the length is 15; a string of
        /// 15 or more characters is returned unchanged.
        /// </summary>
        private static string FixFormat(string str, int len)
        {
            string dd = str ?? "";
            len = 15;
            while (dd.Length < len)
            {
                dd += " ";
            }
            return dd;
        }

        #region Projects section

        /// <summary>
        /// Returns false on Cancel, when the requested save leaves the project unsaved, or on an
        /// exception; the exception also removes the path from the recent list. A failed
        /// General.OpenProject shows its message and removes the start page's entry, but still
        /// returns true.
        /// </summary>
        public bool OpenProject(string Path)
        {
            try
            {
                openPath = Path;
                // The unsaved-changes prompt appears only when no mask is up and changes exist;
                // Yes is the default button.
                if (IsReadyProject && !General.IsSaved)
                {
                    var result = Xceed.Wpf.Toolkit.MessageBox.Show(General.GetMessage("Save"), General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
                    if (result == System.Windows.MessageBoxResult.Yes)
                    {
                        mnuSaveProject_Click(null, null);
                        // A cancelled Save As or a failed save aborts the open, as Cancel does.
                        if (!General.IsSaved) return false;
                    }
                    else if (result==System.Windows.MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                }
                string result2 = "";
                string extension = System.IO.Path.GetExtension(Path);
                // BIN files, matched only as .bin or .BIN, are loaded by FileUtility with Input
                // and Output as callbacks. The project itself is built later in Show_Input rather
                // than here.
                if (extension == ".bin" || extension == ".BIN")
                {

                    delIn = Input;
                    delOut = Output;
                    ucRuntime.InitiateOnlineTable();
                    ucRuntime.InitiatResult();
                    ucRuntime.btnStop.IsEnabled = true;
                    FileUtility.OpenBINFile(Path, null, null, delIn, delOut, ref result2);
                    General.UpdateRecent(Path);
                }
                else if (General.OpenProject(Path, ref result2))
                {
                    // A normal project file opens as saved and is shown through InitialProject.
                    General.IsSaved = true;
                    InitialProject(Path);
                    General.UpdateRecent(Path);
                }
                else
                {
                    General.DeleteRecent(UCStartPage.OpenedProject);
                    UCStartPage.InitializeStpRecent();
                    System.Windows.MessageBox.Show(result2, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
                // Reached after the BIN path, a successful open, and a failed open alike.
                return true;
            }
            catch
            {
                General.DeleteRecent(Path);
                return false;
            }
        }

        /// <summary>
        /// Marshals the BIN reader's project text onto the UI thread and waits for Show_Input to
        /// finish.
        /// </summary>
        public void Input(string mess)
        {
            this.Dispatcher.Invoke(new FortDLL.MyDelegate(Show_Input), mess);
        }

        /// <summary>
        /// Marshals BIN output text onto the UI thread and waits for Show_Output.
        /// </summary>
        public void Output(string mess)
        {
            this.Dispatcher.Invoke(new FortDLL.MyDelegate(Show_Output), mess);
        }

        /// <summary>
        /// Parses the received text into FileUtility, rebuilds the pages from the path stored by
        /// OpenProject, and then enables Continue on the runtime panel.
        /// </summary>
        public void Show_Input(string Mess)
        {
            string result2 = "";

            FileUtility.OpenProjectText(Mess, ref result2);
            InitialProject(openPath);
            ucRuntime.btnContinue.IsEnabled = true;
        }

        /// <summary>
        /// Passes output to the runtime panel and resets its elapsed-time display.
        /// </summary>
        public void Show_Output(string Mess)
        {
            ucRuntime.Show_Output(Mess);
            ucRuntime.txtTime.Text = "00:00:00:00";
        }

        /// <summary>
        /// Fields hold the delegates handed to FileUtility.OpenBINFile, so the window keeps them
        /// referenced after OpenProject returns.
        /// </summary>
        FortDLL.MyDelegate delIn, delOut;
        /// <summary>
        /// Copies FileUtility's loaded state into General, and each page is initiated after the
        /// data it shows has been assigned. An exception part-way leaves General partly updated and
        /// is swallowed.
        /// </summary>
        private void InitialProject(string Path)
        {
            try
            {
                UCStartPage.Visibility = Visibility.Collapsed;
                brdMask.Visibility = Visibility.Collapsed;
                // Undo history never crosses from one project to another.
                General.UndoList.Clear();
                General.RedoList.Clear();
                General.TITLE = FileUtility.TITLE;
                General.Group = FileUtility.Group;
                General.Legendre = FileUtility.Legendre;
                General.Materials = FileUtility.Materials;
                pgMaterial.Initiate();
                ucMaterialEdit.UpdateGroup(General.Group);
                General.Transforms = FileUtility.Transforms;
                pgTransform.Initiate();
                General.Surfaces = FileUtility.Surfaces;
                pgSurface.Initiate();
                General.IMPLICIT = FileUtility.IMPLICIT;
                General.KCODE = FileUtility.KCODE;
                General.SOUR = FileUtility.SOUR;
                General.POWER = FileUtility.POWER;
                General.NEPB = FileUtility.NEPB;
                General.BIN = FileUtility.BIN;
                General.BIN_CYCLE = FileUtility.BIN_CYCLE;
                General.Meshs = FileUtility.Meshs;
                ucRuntime.Initiate();
                General.Cells = FileUtility.Cells;
                General.Universes = FileUtility.Universes;
                pgCell.Initiate();
                ucUnivese.Initiate();
                // Location and name are cleared and the project marked saved before an optional
                // path sets them again.
                General.ProjectLocation = "";
                General.ProjectName = "";
                General.IsSaved = true;
                if (Path != "")
                {
                    General.UpdateRecent(Path);
                    General.ProjectLocation = System.IO.Path.GetDirectoryName(Path);
                    // GetDirectoryName returns a root with its backslash, such as C:\ for
                    // C:\proj.mct. That backslash is stripped to C:, so location + "\\" + name
                    // rebuilds C:\proj.mct.
                    if (General.ProjectLocation.Trim().EndsWith("\\"))
                    {
                        General.ProjectLocation = General.ProjectLocation.Trim().Substring(0, General.ProjectLocation.Trim().Length - 1);       
                    }
                    General.ProjectName = System.IO.Path.GetFileName(Path);
                    Title = System.IO.Path.GetFileNameWithoutExtension(Path) + " - " + General.Project;
                }
                else
                {
                    // An empty path gives an untitled project with no location, and the save menu
                    // then falls through to Save As.
                    Title = "untitled" + " - " + General.Project;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// False while either mask is up: a layer-1 or layer-3 dialog, or the start page over
        /// brdMask. Shortcuts and save prompts require it to be true.
        /// </summary>
        public bool IsReadyProject
        {
            get
            {
                return (brdMask.Visibility == System.Windows.Visibility.Visible || brdMask3.Visibility == System.Windows.Visibility.Visible) ? false : true;
            }
        }

        /// <summary>
        /// Set when a new project is started from the start page, so closing the new-project form
        /// returns to the start page.
        /// </summary>
        bool StartNewed;
        /// <summary>
        /// Records whether the main mask was up when the new-project form last changed visibility
        /// without hitting the first two cases.
        /// </summary>
        public bool IsNewOpened
        {
            get;
            set;
        }

        /// <summary>
        /// When the form hides with no mask, the mask is collapsed. When it hides while started
        /// from the start page and a mask is still up, the start page returns.
        /// </summary>
        private void UCNewProject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (UCNewProject.Visibility == System.Windows.Visibility.Hidden && IsReadyProject)
            {
                brdMask.Visibility = Visibility.Collapsed;
            }
            else if (UCNewProject.Visibility == System.Windows.Visibility.Hidden && StartNewed && !IsReadyProject)
            {
                UCStartPage.Visibility = System.Windows.Visibility.Visible;
                StartNewed = false;
            }
            else
            {
                IsNewOpened = brdMask.Visibility == System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Prompts to save unsaved work; Cancel, or a save that does not complete, keeps the
        /// current project. Otherwise FileUtility is reset and an empty untitled project is loaded.
        /// </summary>
        private void mnuNewProject_Click(object sender, RoutedEventArgs e)
        {
            if (IsReadyProject && !General.IsSaved)
            {
                var result = Xceed.Wpf.Toolkit.MessageBox.Show(General.GetMessage("Save"), General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
                else if (result == System.Windows.MessageBoxResult.Yes)
                {
                    mnuSaveProject_Click(null, null);
                    // A cancelled Save As or a failed save keeps the unsaved project.
                    if (!General.IsSaved) return;
                }
            }
            UCStartPage.Visibility = System.Windows.Visibility.Collapsed;
            FileUtility.Reset();
            InitialProject("");
            General.IsSaved = true;
        }

        /// <summary>
        /// Creates a project from the new-project form: after the same save prompt as
        /// mnuNewProject_Click, the form's group and Legendre values seed FileUtility.
        /// </summary>
        private void UCNewProject_ProjectCreated(object sender, RoutedEventArgs e)
        {
            if (IsReadyProject && !General.IsSaved)
            {
                var result = Xceed.Wpf.Toolkit.MessageBox.Show(General.GetMessage("Save"), General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
                else if (result == System.Windows.MessageBoxResult.Yes)
                {
                    mnuSaveProject_Click(null, null);
                    // A cancelled Save As or a failed save keeps the unsaved project.
                    if (!General.IsSaved) return;
                }
            }

            UCStartPage.Visibility = System.Windows.Visibility.Collapsed;
            FileUtility.Reset();
            FileUtility.Group = UCNewProject.Group;
            FileUtility.Legendre = UCNewProject.Legendre;
            // The path is built from the form's location and name, so the project immediately gets
            // a location and a title.
            InitialProject(UCNewProject.ProjectLocation + "\\" + UCNewProject.ProjectName);
            string msg = "";
            // The new project is written to disk at once; the returned message is not shown.
            General.SaveProject(ref msg);
        }

        /// <summary>
        /// A missing file is reported and dropped from the recent list before OpenProject is tried.
        /// </summary>
        private void UCStartPage_ProjectOpened(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(UCStartPage.OpenedProject))
            {
                System.Windows.MessageBox.Show(General.GetMessage("file_not_exist"), General.Project, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                General.DeleteRecent(UCStartPage.OpenedProject);
                UCStartPage.InitializeStpRecent();
                return;
            }
            // On success the start page and mask close. On failure the entry is removed from the
            // recent list and the list is redrawn.
            bool result = OpenProject(UCStartPage.OpenedProject);
            if (result)
            {
                UCStartPage.Visibility = System.Windows.Visibility.Collapsed;
                brdMask.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                General.DeleteRecent(UCStartPage.OpenedProject);
                UCStartPage.InitializeStpRecent();
            }
        }

        /// <summary>
        /// Marks the start page as the origin so UCNewProject_IsVisibleChanged can return to it.
        /// </summary>
        private void UCStartPage_ProjectNewed(object sender, RoutedEventArgs e)
        {
            StartNewed = true;
            UCNewProject.View();
        }
        
        /// <summary>
        /// Shows the start page with a freshly built recent list; the mask stays up until a project
        /// is opened or the mask is clicked.
        /// </summary>
        private void mnuOpenProject_Click(object sender, RoutedEventArgs e)
        {
            UCStartPage.InitializeStpRecent();
            UCStartPage.Visibility = System.Windows.Visibility.Visible;
            brdMask.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// Closing is refused while a dialog mask is up, unless the start page is the thing
        /// showing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (brdMask.Visibility == Visibility.Visible && UCStartPage.Visibility != System.Windows.Visibility.Visible)
            {
                e.Cancel = true;
                return;

            }
            if (IsReadyProject && !General.IsSaved)
            {
                System.Windows.MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(General.GetMessage("Save"), General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    // Choosing Yes still keeps the window open if the save was cancelled or
                    // failed.
                    mnuSaveProject_Click(null, null);
                    if (!General.IsSaved)
                        e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Separate from General.IsSaved, which the save logic in this window uses.
        /// </summary>
        public bool IsSaved
        {
            get;
            set;
        }

        /// <summary>
        /// Opens the raw project text editor in layer 1 with FileUtility's current text;
        /// Dialog1Closed rebuilds the project if the editor sets OpenProject.
        /// </summary>
        private void mnuEditor_Click_1(object sender, RoutedEventArgs e)
        {
            OpenDialog1(ucEditor);
            ucEditor.Text = FileUtility.ProjectText;
        }

        private void Window_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// CTRL follows the held Ctrl key; Ky_M/T/S/C_Pressed mark the first key of a Ctrl chord;
        /// NS and TS record that another key arrived while Ctrl+S or Ctrl+T was held; Ky_Shift
        /// follows Shift.
        /// </summary>
        bool NS, TS, CTRL, Ky_M_Pressed, Ky_T_Pressed, Ky_S_Pressed, Ky_C_Pressed, Ky_Shift;
        /// <summary>
        /// Only the first matching branch runs. Chord branches come before the plain Ctrl+N and
        /// Ctrl+O shortcuts, so Ctrl+M then N creates a material rather than a new project.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            #region New-Open-Save
            // These run before the branches. Any key-down while S or T is held, even a repeat of
            // S, first sets the flag; the Ctrl+S or Ctrl+T branch below then clears it again for a
            // repeat. So Window_KeyUp saves or opens the editor only when no other key came in
            // between.
            if (Ky_S_Pressed)
            {
                NS = true;
            }

            if (Ky_T_Pressed)
            {
                TS = true;
            }
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                CTRL = true;
            }
            else if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                Ky_Shift = true;
            }
            else if (UCStartPage.Visibility != System.Windows.Visibility.Visible && e.Key == Key.F5)
            {
                // F5 opens the runtime parameters whenever the start page is hidden.
                mnuRanParam_Click(null, null);
            }
            else if (e.Key == Key.Escape && grdDialog3.Visibility == System.Windows.Visibility.Visible)
            {
                // Escape closes the topmost open layer first: 3, then 2, then 1.
                Dialog3Closed(null);
            }
            else if (e.Key == Key.Escape && grdDialog2.Visibility == System.Windows.Visibility.Visible)
            {
                // Layer 2 holds either the mesh editor or the lattice dialog; the mesh is
                // cancelled and closed here, while the lattice dialog is left to close itself.
                if (ucMesh.Visibility == Visibility.Visible) { ucMesh.Cancel(); Dialog2Closed(ucMesh); } else ucLattice.Cancel();
            }
            else if (e.Key == Key.Escape && grdDialog1.Visibility == System.Windows.Visibility.Visible)
            {
                Dialog1Closed(null);
            }
            else if (e.Key == Key.F1)
            {
                mnuHelp_Click(null, null);
            }
            else if (CTRL && e.Key == Key.M)
            {
                Ky_M_Pressed = true;
            }
            else if (CTRL && e.Key == Key.T)
            {
                TS = false;
                Ky_T_Pressed = true;
            }
            else if (CTRL && e.Key == Key.S)
            {
                NS = false;
                Ky_S_Pressed = true;
            }
            else if (CTRL && e.Key == Key.C)
            {
                Ky_C_Pressed = true;
            }
            else if (CTRL && IsReadyProject && Ky_M_Pressed && e.Key == Key.N)
            {
                pgMaterial.btnNew_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_M_Pressed && e.Key == Key.F2)
            {
                pgMaterial.btnEditMaterial_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_M_Pressed && e.Key == Key.Delete)
            {
                pgMaterial.btnDel_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_M_Pressed && e.Key == Key.I)
            {
                pgMaterial.btnImport_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_M_Pressed && e.Key == Key.E)
            {
                pgMaterial.btnExport_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_T_Pressed && e.Key == Key.N)
            {
                pgTransform.btnNew_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_T_Pressed && e.Key == Key.E)
            {
                pgTransform.btnExport_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_T_Pressed && e.Key == Key.I)
            {
                pgTransform.btnImport_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_T_Pressed && e.Key == Key.F2)
            {
                pgTransform.btnEdit_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_T_Pressed && e.Key == Key.Delete)
            {
                pgTransform.btnDel_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_S_Pressed && e.Key == Key.N)
            {
                pgSurface.btnNew_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_S_Pressed && e.Key == Key.I)
            {
                pgSurface.btnImport_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_S_Pressed && e.Key == Key.E)
            {
                pgSurface.btnExport_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_S_Pressed && e.Key == Key.F2)
            {
                pgSurface.btnEdit_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_S_Pressed && e.Key == Key.Delete)
            {
                pgSurface.btnDel_Click(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_C_Pressed && e.Key == Key.N)
            {
                pgCell.btnNewCell_Click_1(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_C_Pressed && e.Key == Key.I)
            {
                pgCell.btnImportCell_Click_1(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_C_Pressed && e.Key == Key.E)
            {
                pgCell.btnExportCell_Click_1(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_C_Pressed && e.Key == Key.F2)
            {
                pgCell.btnEditCell_Click_1(null, null);
            }
            else if (CTRL && IsReadyProject && Ky_C_Pressed && e.Key == Key.Delete)
            {
                pgCell.btnDelCell_Click_1(null, null);
            }
            else if (IsReadyProject && e.Key == Key.N && CTRL)
            {
                // Reached only when no chord prefix matched.
                mnuNewProject_Click(null, null);
            }
            else if (IsReadyProject && e.Key == Key.O && CTRL)
            {
                mnuOpenProject_Click(null, null);
            }
            else if (CTRL && IsReadyProject && e.Key == Key.G)
            {
                mnuGeometery_Click_1(null, null);
            }
            #endregion

            #region Run Window Special Controls

            else if (e.Key == Key.F4)
            {
                // F4 stops a run only while the runtime panel is visible and Stop is enabled.
                if (ucRuntime.Visibility == System.Windows.Visibility.Visible && ucRuntime.btnStop.IsEnabled)
                {
                    ucRuntime.btnStop_Click(null, null);
                }
            }
            else if (e.Key == Key.F5)
            {
                // Reached only when the start page is visible, because the earlier F5 branch
                // handles every other case.
                if (brdMask.Visibility != System.Windows.Visibility.Visible)
                {
                    mnuRanParam_Click(null, null);
                }
            }
            #endregion
        }
        /// <summary>
        /// Ctrl+S tapped alone saves on release of S, and Ctrl+T tapped alone opens the text
        /// editor; a key pressed in between (NS or TS) cancels these. Release of M, C or Shift only
        /// clears its flag.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                CTRL = false;
            }
            else if (e.Key == Key.S && Ky_S_Pressed && IsReadyProject)
            {
                Ky_S_Pressed = false;
                if (!NS)
                {
                    mnuSaveProject_Click(null, null);
                }
            }
            else if (e.Key == Key.S)
            {
                Ky_S_Pressed = false;
            }
            else if (e.Key == Key.C)
            {
                Ky_C_Pressed = false;
            }
            else if (e.Key == Key.T && Ky_T_Pressed && IsReadyProject)
            {
                Ky_T_Pressed = false;
                if (!TS)
                {
                    mnuEditor_Click_1(null, null);
                }
            }
            else if (e.Key == Key.T)
            {
                Ky_T_Pressed = false;
            }
            else if (e.Key == Key.M)
            {
                Ky_M_Pressed = false;
            }
            else if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                Ky_Shift = false;
            }
        }

        /// <summary>
        /// Clicking the mask around the start page dismisses it, except while the splash flag is
        /// set.
        /// </summary>
        private void brdMask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!splash && UCStartPage.Visibility == System.Windows.Visibility.Visible)
            {
                UCStartPage.Visibility = System.Windows.Visibility.Hidden;
                brdMask.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Opens the modal 2D geometry window. An unsaved-location project is first saved through
        /// Save As; cancelling the dialog stops here, but a failed save shows its message and the
        /// window still opens.
        /// </summary>
        private void mnuGeometery_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (General.ProjectLocation == "")
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = "MCTRAN File (mct)|*.mct|All Files|*.*";
                    dlg.FileName = "mctran";
                    var result = dlg.ShowDialog();
                    if (result != true || dlg.FileName.Trim() == "")
                    {
                        return;
                    }
                    string msg = "";
                    if (General.SaveAsProject(dlg.FileName.Trim(), ref msg))
                    {
                        General.IsSaved = true;
                        General.ProjectLocation = Path.GetDirectoryName(dlg.FileName.Trim());
                        General.ProjectName = Path.GetFileName(dlg.FileName.Trim());
                        General.UpdateRecent(dlg.FileName.Trim());
                        Title = Path.GetFileNameWithoutExtension(dlg.FileName.Trim()) + " - " + General.Project;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                PG_2DGeometery window = new PG_2DGeometery();
                window.ShowDialog();
            }
            catch { }
        }

        public bool MousePressed
        {
            get;
            set;
        }
        
        /// <summary>
        /// Pointer position inside grdDialog1 when the left button went down.
        /// </summary>
        double mx, my;
        /// <summary>
        /// Starts dragging layer 1 by remembering where inside it the pointer was pressed.
        /// </summary>
        private void grdDialog1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MousePressed = true;
            mx= Mouse.GetPosition(grdDialog1).X;
            my= Mouse.GetPosition(grdDialog1).Y;
        }

        private void grdDialog1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MousePressed = false;
        }

        /// <summary>
        /// Moves the layer by the pointer's offset from the press point. mx and my stay fixed
        /// because, once the grid has shifted, the pointer is back at the same spot relative to it.
        /// </summary>
        private void grdDialog1_MouseMove(object sender, MouseEventArgs e)
        {
            if (MousePressed && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                double x = Mouse.GetPosition(grdDialog1).X, y = Mouse.GetPosition(grdDialog1).Y;
                // Left and top grow by the offset while right and bottom shrink by it, so the size
                // stays the same. Example: press at (100,20) and move to (110,25) gives Left +10,
                // Top +5, Right -10, Bottom -5.
                grdDialog1.Margin = new Thickness(grdDialog1.Margin.Left + (x - mx), grdDialog1.Margin.Top + (y-my) , grdDialog1.Margin.Right - (x - mx), grdDialog1.Margin.Bottom - (y - my));
            }
        }
    }
}

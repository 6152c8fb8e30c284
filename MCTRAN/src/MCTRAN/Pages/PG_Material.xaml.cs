/*
 * Shows the shared General.Materials list in a list view whose first entry, "Vaccum", is kept out
 * of editing, deleting and duplicating, and lets the user add, copy, edit, delete, import and
 * export materials and change the group count. The page edits nothing itself: new, duplicate and
 * edit set EditingMaterial and raise OnMaterialEditing for a subscriber to handle, while delete
 * and import raise OnMaterialChanged. After each change the list view is rebound by setting
 * ItemsSource to null and then back to the list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Params;
using Microsoft.Win32;

namespace MCTRAN.Pages {
	/// <summary>
	/// Interaction logic for PG_Material.xaml
	/// </summary>
	public partial class PG_Material : UserControl {
		//Delegate handlers
		public delegate void MaterialChange();
		/// <summary>
		/// Raised after deleting or importing so listeners can reload their material choices.
		/// </summary>
		public event MaterialChange OnMaterialChanged;
		public delegate void MaterialEditing();
		/// <summary>
		/// Raised once EditingMaterial has been set; the subscriber reads that property.
		/// </summary>
		public event MaterialEditing OnMaterialEditing;
		public delegate void GroupChange();
		/// <summary>
		/// Raised after the new group count has been passed to every material.
		/// </summary>
		public event GroupChange OnGroupChange;
		public delegate void MaterialDelete();
		public event MaterialDelete OnMaterialDeleted;
		/// <summary>
		/// Set by keyDown and cleared by KeyUp, so digits typed while Shift is held are blocked.
		/// </summary>
		bool IsShift = false;
		private bool IsSaved { get; set; }
		/// <summary>
		/// Keys suppressed while Shift is down: the ten digit keys and D.
		/// </summary>
		System.Windows.Input.Key[] SKey = {
		System.Windows.Input.Key.D1,
		System.Windows.Input.Key.D2,
		System.Windows.Input.Key.D3,
		System.Windows.Input.Key.D4,
		System.Windows.Input.Key.D5,
		System.Windows.Input.Key.D6,
		System.Windows.Input.Key.D7,
		System.Windows.Input.Key.D8,
		System.Windows.Input.Key.D9,
		System.Windows.Input.Key.D0,
		System.Windows.Input.Key.D
		};
		public Material EditingMaterial { get; set; }
		//Constructor
		public PG_Material() {
			try {
				// Any exception from InitializeComponent is swallowed, so construction still
				// completes.
				this.InitializeComponent();
			}
			catch {}
		}

		//Initiate
		public void Initiate() {
			// Each call inserts another Vaccum entry, so calling Initiate twice leaves two at the
			// top.
			MakeVaccum();
			this.txtGroup.Text = "" + General.Group;
			// Clearing ItemsSource first forces the list view to rebind to the same list instance.
			this.lsvMateial.ItemsSource = null;
			this.lsvMateial.ItemsSource = General.Materials;
		}
		private void MakeVaccum() {
			// Position 0 is where the other handlers expect Vaccum, and it gets Index 0.
			General.Materials.Insert(0, new Params.Material("Vaccum", "", System.Windows.Media.Colors.White, 1, 0, false, 0));
			this.lsvMateial.ItemsSource = null;
			this.lsvMateial.ItemsSource = General.Materials;
		}
		public void btnExport_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Material files (*.txt)|*.txt|Excel files (*.xlsx)|*.xlsx";
			// For a project named "Core.prj" the suggested name is "Core-Material".
			sfd.FileName = Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-Material";
			if (sfd.ShowDialog() != true)
				return;
			if (sfd.FileName.Trim() == "")
				return;
			// Any extension other than .txt goes to the Excel export, and only that path reports
			// failure.
			if (Path.GetExtension(sfd.FileName.Trim()) == ".txt")
			{
				Params.Material.ExportToFile(Params.General.Materials, sfd.FileName.Trim());
			}
			else
			{
				if (!Params.Material.ExportToExcel(Params.General.Materials, sfd.FileName.Trim()))
					Xceed.Wpf.Toolkit.MessageBox.Show(General.GetMessage("export_error"), Params.General.Project, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
			}
		}
		public void btnImport_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Material files (*.txt)|*.txt|Excel files (*.xlsx)|*.xlsx";
			// A cancelled dialog leaves without importing.
			if (ofd.ShowDialog() != true) return;
			Params.General.ImportMaterial(ofd.FileName);
			this.lsvMateial.ItemsSource = null;
			this.lsvMateial.ItemsSource = General.Materials;
			//Refresh combo boxes
			if (OnMaterialChanged != null) {
				OnMaterialChanged();
			}
		}
		public void btnDel_Click(object sender, RoutedEventArgs e) {
			try {
				// SelectedIndex 0 is Vaccum and -1 means nothing is selected; both leave before
				// asking.
				if (this.lsvMateial.SelectedIndex <= 0)
					return; //'Vaccum can not be deleted
				if (Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("DeleteMaterial"), Params.General.Project, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
					// In a multi-selection Vaccum can still be among the items, so each item's
					// position is checked again.
					foreach (object selectedItem in this.lsvMateial.SelectedItems)
					{
						if (this.lsvMateial.Items.IndexOf(selectedItem) <= 0)
							continue; //'Vaccum can not be deleted
						General.DeleteMaterial((selectedItem as Params.Material));
					}

					LoadMaterials();

					//Refresh combo boxes
					if (OnMaterialChanged != null) {
						OnMaterialChanged();
					}
				}
			}
			catch {
			}
		}
		public void btnEditMaterial_Click(object sender, RoutedEventArgs e) {
			try {
				// Both sides are evaluated (non-short-circuit &); no selection gives -1 and null
				// and is skipped.
				if (this.lsvMateial.SelectedIndex != 0 & this.lsvMateial.SelectedItem != null) { //'Vaccum MaterialList can not be edited
					EditingMaterial = (this.lsvMateial.SelectedItem as Params.Material);
					if (OnMaterialEditing != null) {
						OnMaterialEditing();
					}
				}
			}
			catch {
			}
		}
		public void btnNew_Click(object sender, RoutedEventArgs e) {
			int i=1;
			// Default name uses the list count, e.g. Vaccum plus two materials gives "Mat3".
			EditingMaterial = new Material("Mat" + Params.General.Materials.Count.ToString(), "" , this.PickRandomColor() , General.Group, General.Legendre, true, Params.General.Materials.Count);
			// Finds the lowest unused Index from 1: indexes 0,1,3 with count 3 give 2; indexes
			// 0,1,2 run the loop out and give 3.
			for( i=1; i< Params.General.Materials.Count;i++)
				if( Params.General.Materials.Where(m => m.Index == i).FirstOrDefault() == null) break;
			EditingMaterial.Index = i;
			if (OnMaterialEditing != null) {
				OnMaterialEditing();
			}
		}
		public void btnDuplicate_Click(object sender, RoutedEventArgs e) {
			int i = 1;
			try {
				if (this.lsvMateial.SelectedIndex != 0 & this.lsvMateial.SelectedItem != null) { //'Vaccum MaterialList can not be edited
					// The copy is made by writing the selected material with ToString and parsing
					// it back under its group.
					Params.Material mat = Params.Material.FromString((this.lsvMateial.SelectedItem as Params.Material).Group, (this.lsvMateial.SelectedItem as Params.Material).ToString());
					EditingMaterial = mat;
					for (i = 1; i < Params.General.Materials.Count; i++)
						if (Params.General.Materials.Where(m => m.Index == i).FirstOrDefault() == null) break;
					EditingMaterial.Index = i;
					EditingMaterial.Name = (this.lsvMateial.SelectedItem as Params.Material).Name + "_D";
					// Uses Material.PickRandomColor, not this class's own PickRandomColor.
					EditingMaterial.MaterialColor = new System.Windows.Media.SolidColorBrush() { Color = Params.Material.PickRandomColor(Params.General.Materials) };
					General.IsSaved = false;
					if (OnMaterialEditing != null) {
						OnMaterialEditing();
					}
				}
			}
			catch {
				// If building the copy throws, falls back to General.DuplicateMaterial and reloads
				// the list.
				try {
					if (this.lsvMateial.SelectedIndex <= 0)
						return; //'Vaccum MaterialList can not be duplicated
					General.DuplicateMaterial((this.lsvMateial.SelectedItem as Params.Material));
					LoadMaterials();
				}
				catch {
				}
			}
		}
		private void lsvMateial_SizeChanged(object sender, SizeChangedEventArgs e) {
			try {
                GridView gv = this.lsvMateial.View as GridView;
                
                // Column 3 takes the width left after 265 pixels for the others; errors such as a
                // non-GridView view are ignored.
                gv.Columns[3].Width = e.NewSize.Width - 265;
			}
			catch {
			}
		}
		private void txtNumberOnly_keyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == System.Windows.Input.Key.LeftShift | e.Key == System.Windows.Input.Key.RightShift)
				IsShift = true;
			if (IsShift) {
				if (SKey.Contains(e.Key))
					e.Handled = true;
			}
			// Only top-row and numpad digits and Backspace pass; every other key, Return included,
			// is marked handled.
			if (e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9 || e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9 || e.Key == System.Windows.Input.Key.Back) {
			}
			else {
				e.Handled = true;
			}
			// Return still applies the group even though the key itself was suppressed.
			if (e.Key == System.Windows.Input.Key.Return)
				ChangeGroupAndLegendre(null, null);
		}
		private void txtNumberOnly_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == System.Windows.Input.Key.LeftShift | e.Key == System.Windows.Input.Key.RightShift)
				IsShift = false;
		}
		private void ChangeGroupAndLegendre(object sender, RoutedEventArgs e) {
			try {
				string message = "";
				if (!CheckGroupAndegendre(ref message)) {
					// On invalid input the box is reset to the current group count.
					Xceed.Wpf.Toolkit.MessageBox.Show(General.GetMessage(message), Params.General.Project, System.Windows.MessageBoxButton.OK);
					this.txtGroup.Text = "" + General.Group;
					return;
				}
				else {
					int tmp = Convert.ToInt32(this.txtGroup.Text.Trim());
					General.Group = tmp;
					// Every material, Vaccum included, is told the new count.
					foreach (Material mat in General.Materials)
						mat.Group_Changed(General.Group);
					if (OnGroupChange != null) {
						OnGroupChange();
					}
				}
			}
			catch {
			}
		}
		/// <summary>
		/// Only counts from 1 to 100 are accepted. An empty box or a count below 1 gives "groupError".
		/// </summary>
		private bool CheckGroupAndegendre(ref string message) {
			if (this.txtGroup.Text.Length == 0) {
				message = "groupError";
				return false;
			}
			// Non-numeric text, e.g. pasted letters, throws here; ChangeGroupAndLegendre's catch
			// swallows it and the text stays.
			int tmp = Convert.ToInt32(this.txtGroup.Text.Trim());
			if (tmp <= 0 || tmp > 100) {
				message = "groupError";
				return false;
			}
			return true;
		}
		public void LoadMaterials() {
			this.lsvMateial.ItemsSource = null;
			this.lsvMateial.ItemsSource = General.Materials;
		}
		public Color PickRandomColor() {
			Color cl;
			Random rnd = new Random();

			// Next's upper bound is exclusive, so each channel falls in 0 to 254.
			cl = Color.FromRgb((byte)rnd.Next(0, 255),
                              (byte)rnd.Next(0, 255),
							   (byte)rnd.Next(0, 255));
			if (Params.General.Materials == null)
				return cl;
			// Rerolls while any material with Index above 0 lies within 9 on all three channels;
			// against (100,50,200), (105,45,209) is rejected but (110,50,200) passes. The loop has
			// no limit.
			while (Params.General.Materials.Any(mat => (mat.Index > 0 &&
					(Math.Abs((mat.MaterialColor.Color).R - cl.R) < 10
					& Math.Abs((mat.MaterialColor.Color).G - cl.G) < 10
					& Math.Abs((mat.MaterialColor.Color).B - cl.B) < 10)))) {
				cl = Color.FromRgb((byte)rnd.Next(0, 255),
			(byte)rnd.Next(0, 255),
			(byte)rnd.Next(0, 255));
			};
			return cl;
		}

		private void lsvMateial_MouseDoubleClick_1(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			// Double-click reuses the edit handler, with the same Vaccum check.
			btnEditMaterial_Click(null, null);
		}

		private void thisObj_Loaded_1(object sender, RoutedEventArgs e) {
		}
		/// <summary>
		/// Same rebind as LoadMaterials.
		/// </summary>
		internal void Refresh(){
			this.lsvMateial.ItemsSource = null;
			this.lsvMateial.ItemsSource = General.Materials;
		}

        private void lsvMateial_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			
        }

		private void scroll_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			// Marking the preview event handled stops the wheel event from going further along its
			// route.
			e.Handled = true;
		}
	}
}

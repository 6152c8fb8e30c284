/*
 * Edits one surface in a dialog. Assigning EditingSurface copies the surface's type, picture,
 * boundary, periodic partner, index, description and transform into the controls, and hands the
 * surface itself to the srfReg child control, which later supplies the edited surface back. Save
 * takes the surface from srfReg and checks that its parameters are valid and that its index is
 * non-blank and not used by another surface. It then applies the boundary, description and
 * transform from the controls, and either adds the surface to Params.General or replaces the
 * original there. Boundary index 3 is handled as periodic and also rewrites the partner surface
 * named in txtPeriodic. Cancel builds the same edited state only to compare its Text with the
 * original and offers to save first, while the type menu, the GQ combo and the HEX direction event
 * only refresh the picture and which panels are shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_SurfaceEdit.xaml
    /// </summary>
    public partial class UC_SurfaceEdit : UserControl, DialogInterface
    {
        #region  Events
        public delegate void SaveChange();
        public event SaveChange OnSaveChanged;

        public delegate void TV();
        /// <summary>
        /// Raised with no arguments by the TV button, and only when a handler is attached.
        /// </summary>
        public event TV OnTVed;
        #endregion

        #region  Properties 
        /// <summary>
        /// Backing store for the surface being edited; Refresh and Undo reassign it to
        /// EditingSurface to reload every control from it.
        /// </summary>
        private Params.Surface editingSurface;
        public Params.Surface EditingSurface
        {
            get { return editingSurface; }
            // The setter dereferences value at once, so assigning null throws before any control
            // changes.
            set
            {
                editingSurface = value;
                this.mnuType.Header = value.Type;
                // Uses the Surface overload, which reads the HEX direction, unlike the type menu
                // path.
                this.LoadImage(value);
                this.srfReg.Type = value.Type;

                this.stkGQ.Visibility = System.Windows.Visibility.Collapsed;
                if (value.Type == "GQ")
                    this.stkGQ.Visibility = System.Windows.Visibility.Visible;

                this.srfReg.Surface = value;

                this.txtDes.Text = value.Description;

                this.icmbPeriodic.Visibility = System.Windows.Visibility.Collapsed;
                // Both P-prefixed and AOP-prefixed types show the periodic option here, while the
                // type menu handler checks only the P prefix.
                if (value.Type.ToString().StartsWith("P") || value.Type.ToString().StartsWith("AOP"))
                    this.icmbPeriodic.Visibility = System.Windows.Visibility.Visible;

                // The boundary enum value is used directly as the combo position, so the combo
                // items must follow Params.Boundary order; position 3 is what Save and Cancel
                // handle as periodic.
                this.cmbBoundary.SelectedIndex = (int)value.Boundary;
                this.txtPeriodic.Text = value.PriodicIndex;
                // A null index is shown as an empty box.
                this.txtIndex.Text = value.Index ?? "";

                // Clearing ItemsSource first makes WPF rebind even when the same Transforms
                // collection is assigned again, so transforms added since the last load appear.
                this.cmbTransform.ItemsSource = null;
                this.cmbTransform.ItemsSource = Params.General.Transforms;
                this.cmbTransform.SelectedItem = value.Transform;
            }
        }

        /// <summary>
        /// Set by Save to the position the original surface had in Params.General.Surfaces, or -1
        /// when it was not in the list.
        /// </summary>
        private int editingSurfaceIndex;
        public int EditingSurfaceIndex
        {
            get { return editingSurfaceIndex; }
            set { editingSurfaceIndex = value; }
        }

        public bool Apply()
        {
            throw new NotSupportedException();
        }

        #endregion
        #region  Constructors
        /// <summary>
        /// Subscribing to srfReg's HEX change keeps the picture in step with the left/right
        /// direction radio.
        /// </summary>
        public UC_SurfaceEdit()
        {
            InitializeComponent();
            this.srfReg.OnHEXChangeed += new UC_SurfaceRegister2.HEXChange(OnHEXChangeed);
        }

        /// <summary>
        /// Shows the left-hand HEX picture unless the right radio is checked; IsChecked.Value
        /// throws if that radio's state is null.
        /// </summary>
        private void OnHEXChangeed()
        {
            this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/HEXL.png", UriKind.Relative));
            if (this.srfReg.rdbHexRight.IsChecked.Value)
                this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/HEXR.png", UriKind.Relative));
        }

        #endregion

        #region  Events implements
        private void mnuType_Click_1(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // The Header text is the type name given to srfReg and used for panel visibility,
            // while the picture name comes from Tag. Here only a P prefix reveals the periodic
            // option, and only exactly GQ reveals the GQ panel.
            mnuType.Header = item.Header;
            //change type of surface
            this.srfReg.Type = item.Header + "";

            //-1 hide "add to periodic"
            this.icmbPeriodic.Visibility = System.Windows.Visibility.Collapsed;
            //menu tag= surface.Type e.g: "HEX" , or not add type name
            if (item.Header.ToString().StartsWith("P"))
                this.icmbPeriodic.Visibility = System.Windows.Visibility.Visible;


            //-2 hide "GQ"
            this.stkGQ.Visibility = System.Windows.Visibility.Collapsed;
            //menu tag= surface.Type e.g: "HEX" , or not add type name
            if (item.Header.ToString() == "GQ")
                this.stkGQ.Visibility = System.Windows.Visibility.Visible;

            // The string overload always shows the left HEX picture, whatever direction is set.
            this.LoadImage(item.Tag.ToString());
        }

        /// <summary>
        /// Maps the type to a pack resource: CPX, CPY and CPZ use the CIX, CIY and CIZ pictures, GQ
        /// uses a GIF numbered from the GQ combo, and any other type loads a PNG named after the
        /// type.
        /// </summary>
        private void LoadImage(Params.Surface surface)
        {
            switch (surface.Type)
            {
                case "HEX":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/HEXL.png", UriKind.Relative));
                    // The cast throws InvalidCastException if a surface of type HEX is not a
                    // Params.SRF_HEX; LeftDir false switches to the right-hand picture.
                    if (!((Params.SRF_HEX)surface).LeftDir)
                        this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/HEXR.png", UriKind.Relative));
                    break;
                case "GQ":
                    // The file number is the combo index plus one: index 0 gives GQ_1.gif, and no
                    // selection (-1) gives GQ_0.gif.
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/GQ_" + (this.cmbGQ.SelectedIndex + 1) + ".gif", UriKind.Relative));
                    break;
                case "CPX":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/CIX.png", UriKind.Relative));
                    break;
                case "CPY":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/CIY.png", UriKind.Relative));
                    break;
                case "CPZ":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/CIZ.png", UriKind.Relative));
                    break;
                default:
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/" + surface.Type + ".png", UriKind.Relative));
                    break;
            }
        }

        /// <summary>
        /// Same mapping as the Surface overload, except that HEX ignores direction.
        /// </summary>
        private void LoadImage(string type)
        {
            switch (type)
            {
                case "HEX":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/HEXL.png", UriKind.Relative));
                    break;
                case "GQ":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/GQ_" + (this.cmbGQ.SelectedIndex + 1) + ".gif", UriKind.Relative));
                    break;
                case "CPX":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/CIX.png", UriKind.Relative));
                    break;
                case "CPY":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/CIY.png", UriKind.Relative));
                    break;
                case "CPZ":
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/CIZ.png", UriKind.Relative));
                    break;
                default:
                    this.img.Source = new BitmapImage(new Uri("/MCTRAN;component/Images/surface/" + type + ".png", UriKind.Relative));
                    break;
            }
        }

        /// <summary>
        /// The partner box and its label are shown only for boundary index 3; any exception is
        /// ignored and leaves visibility as far as it got.
        /// </summary>
        private void cmbBoundary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.txtPeriodic.Visibility = this.txtbPeriodic.Visibility = System.Windows.Visibility.Collapsed;
                if (this.cmbBoundary.SelectedIndex == 3)
                {
                    this.txtPeriodic.Visibility = this.txtbPeriodic.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch { }
        }

        private void btnSave_KeyDown_1(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Reassigning the stored surface reruns the setter and reloads all controls from it.
        /// </summary>
        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            this.EditingSurface = editingSurface;
        }

        private void btnSave_Click_1(object sender, RoutedEventArgs e)
        {
            // Any exception in the save path is swallowed, so a failure ends the save with no
            // message.
            try
            {
                // IndexOf is taken before anything changes; -1 means the edited surface is not yet
                // in the list, so it will be added instead of replaced.
                int index = Params.General.Surfaces.IndexOf(this.EditingSurface);
                Params.Surface srf = this.srfReg.Surface;

                // The checks run in order: parameters, then a blank index, then a duplicate index.
                // Each failure shows a message and returns with the dialog still open.
                if (!srf.IsValidParameter)
                {
                    MessageBox.Show(Params.General.GetMessage("srfnovalid"), Params.General.Project,
                    MessageBoxButton.OK, MessageBoxImage.Question);
                    return;
                }

                if (this.txtIndex.Text.Trim() == "")
                {
                    MessageBox.Show(Params.General.GetMessage("srfnoindex"), Params.General.Project,
                    MessageBoxButton.OK, MessageBoxImage.Question);
                    return;
                }

                srf.Index = this.txtIndex.Text;

                // A match that is the edited surface itself is allowed, so keeping an unchanged
                // index passes. Changing index 5 to 7 while another surface holds 7 is refused.
                Params.Surface editingSrf = Params.General.Surfaces.FirstOrDefault(m => m.Index == srf.Index);

                //index is exits!
                if (editingSrf != null && editingSrf != EditingSurface)
                {
                    MessageBox.Show(Params.General.GetMessage("srfindexexist"), Params.General.Project,
                    MessageBoxButton.OK, MessageBoxImage.Question);
                    return;
                }

                //add transform for surface
                if (this.cmbTransform.SelectedItem != null)
                    srf.Transform = this.cmbTransform.SelectedItem as Params.Transform;

                //1- Edit boundary condition
                srf.Boundary = (Params.Boundary)this.cmbBoundary.SelectedIndex;
                // PriodicIndex is cleared next so that a partner stays set only when the periodic
                // branch below runs.
                srf.Description = this.txtDes.Text.Trim();

                //default no work
                srf.PriodicIndex = "";

                //2- if predictic condition is selected than others srf boundary is changed to predictic
                if (this.cmbBoundary.SelectedIndex == 3)
                {
                    //flag Periodic on global
                    if (this.cmbTransform.SelectedIndex != 0)
                    {
                        // A periodic boundary is refused unless the first transform entry is
                        // selected.
                        MessageBox.Show(Params.General.GetMessage("priodic_t_global"), Params.General.Project,
                        MessageBoxButton.OK, MessageBoxImage.Question);
                        return;
                    }
                    // The partner text is stored untrimmed but looked up trimmed, so " 7 " is
                    // stored with spaces yet still finds surface 7.
                    srf.PriodicIndex = this.txtPeriodic.Text;
                    // The partner is marked Periodic and pointed back at this surface. If no
                    // surface has that index, FirstOrDefault returns null, the exception is
                    // swallowed, and the save goes on with no partner updated.
                    try
                    {
                        editingSrf = Params.General.Surfaces.FirstOrDefault(m => m.Index == this.txtPeriodic.Text.Trim());
                        editingSrf.Boundary = Params.Boundary.Periodic;
                        editingSrf.PriodicIndex = srf.Index ?? "";
                    }
                    catch { }
                }
                
                //3- update all info for surface:

                if (index < 0)// addnew surface
                {
                    // New surfaces go through AddSurface; existing ones go through EditSurface,
                    // which is given both the old object and the new one.
                    Params.General.AddSurface(srf);
                }
                else
                {
                    Params.General.EditSurface(this.EditingSurface, srf);
                }
                // Reloading the controls from srf keeps the dialog matching what was stored, and
                // IsSaved false flags the project as changed.
                this.EditingSurface = srf;
                EditingSurfaceIndex = index;
                Params.General.IsSaved = false;
                if (OnClosed != null)
                    this.OnClosed(this);
            }
            catch { }
        }

        /// <summary>
        /// Rebinds the transform list and selects the first entry, which is the one a periodic
        /// boundary requires.
        /// </summary>
        internal void UpdateTransform()
        {
            this.cmbTransform.ItemsSource = null;
            this.cmbTransform.ItemsSource = Params.General.Transforms;
            this.cmbTransform.SelectedIndex = 0;
        }

        #region         DialogInterface Members

        /// <summary>
        /// Raised with this control after a successful save or a completed cancel.
        /// </summary>
        public event Closed OnClosed;

        public event Opening OnOpening;

        /// <summary>
        /// Builds the same edited surface as Save but without validation. If its Text differs from
        /// the original, Yes runs the full save, Cancel keeps the dialog open, and No closes
        /// without saving.
        /// </summary>
        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            Params.Surface item = this.srfReg.Surface;
            item.Index = txtIndex.Text;
            if (this.cmbTransform.SelectedItem != null)
                item.Transform = this.cmbTransform.SelectedItem as Params.Transform;
            item.Boundary = (Params.Boundary)this.cmbBoundary.SelectedIndex;
            item.Description = this.txtDes.Text.Trim();

            item.PriodicIndex = "";
            // As in Save, a periodic boundary combined with any transform but the first stops the
            // cancel and keeps the dialog open.
            if (this.cmbBoundary.SelectedIndex == 3)
            {
                //flag Periodic on global
                if (this.cmbTransform.SelectedIndex != 0)
                {
                    MessageBox.Show(Params.General.GetMessage("priodic_t_global"), Params.General.Project,
                    MessageBoxButton.OK, MessageBoxImage.Question);
                    return;
                }
                item.PriodicIndex = this.txtPeriodic.Text;
            }

            // Only a difference in Text counts as a change; with no difference the dialog closes
            // without asking.
            if (item.Text != EditingSurface.Text)
            {
                MessageBoxResult result = MessageBox.Show(Params.General.GetMessage("surface_edit_cancel"),
                    Params.General.Project,
                   MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // Save ignores sender and e, so nulls are fine. Returning here avoids raising
                    // OnClosed a second time, and a failed save keeps the dialog open.
                    this.btnSave_Click_1(null, null);
                    return;
                }
                if (result == MessageBoxResult.Cancel) return;
            }

            if (OnClosed != null)
                this.OnClosed(this);
        }




        public void Open(Border dialog, Border mask, DialogInterface show)
        {
            throw new NotSupportedException();
        }

        public void Cancel()
        {
            throw new NotSupportedException();
        }

        private void btnRedo_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Like Refresh, this restores the state last assigned to EditingSurface rather than
        /// stepping back one edit.
        /// </summary>
        private void btnUndo_Click_1(object sender, RoutedEventArgs e)
        {
            this.EditingSurface = editingSurface;
        }

        /// <summary>
        /// Changing the GQ variant only swaps the picture.
        /// </summary>
        private void cmbGQ_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            this.LoadImage("GQ");
        }

        private void napp_KeyUp_1(object sender, KeyEventArgs e)
        {
        }
        #endregion

        private void btnTV_Click_1(object sender, RoutedEventArgs e)
        {
            if (OnTVed != null)
                this.OnTVed();
        }
        #endregion

        /// <summary>
        /// Null when nothing is selected or the selected item is not a Params.Transform.
        /// </summary>
        public Params.Transform SelectedTransform
        {
            get
            {
                if (this.cmbTransform.SelectedItem != null)
                {
                    return this.cmbTransform.SelectedItem as Params.Transform;
                }
                else
                    return null;
            }
        }
    }
}

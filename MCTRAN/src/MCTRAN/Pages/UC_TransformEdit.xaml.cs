/*
 * Edits one transform of the open project in a dialog. LoadTransform remembers the transform and
 * fills nine rotation boxes (R11 to R33, row by row) and three displacement boxes from it. Apply
 * builds a new Transform from the boxes and checks its index and validity. If the remembered
 * transform is in General.Transforms, Apply puts the new one in its place, records an Edit action
 * and repoints surfaces; otherwise it appends the new one as an Add.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Params;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Editor of one transform: Apply checks it, adds it to (or replaces it in) the project's
    /// transforms and closes; Refresh shows the loaded transform again.
    /// </summary>
    public partial class UC_TransformEdit : UserControl, DialogInterface
    {
        public Transform EditingTransform { get; set; }

        public UC_TransformEdit()
        {
            InitializeComponent();
        }

        private MCTRAN.Controls.DoubleTextBox[] RotationBoxes
        {
            // Builds a new array on each call, in the order R11..R33 that matches Rotation's
            // indices 0..8 and the Transform constructor's rotation arguments.
            get { return new[] { txtR11, txtR12, txtR13, txtR21, txtR22, txtR23, txtR31, txtR32, txtR33 }; }
        }

        private MCTRAN.Controls.DoubleTextBox[] DisplacementBoxes
        {
            get { return new[] { txtD1, txtD2, txtD3 }; }
        }

        /// <summary>Shows the transform; readOnly locks the fields.</summary>
        public void LoadTransform(Transform transform, bool readOnly)
        {
            EditingTransform = transform;
            btnApply.Visibility = Visibility.Visible;
            btnRefresh.Visibility = Visibility.Visible;
            lblError.Text = "";
            txtIndex.Value = transform.Index;
            txtName.Text = transform.Name;
            txtDes.Text = transform.Description;
            for (int i = 0; i < 9; i++) RotationBoxes[i].Value = transform.Rotation[i];
            for (int i = 0; i < 3; i++) DisplacementBoxes[i].Value = transform.Displacement[i];
            // Index, name and description lock together with the twelve number boxes. The Apply
            // and Refresh buttons stay visible even when the fields are read-only.
            foreach (TextBox box in RotationBoxes.Concat(DisplacementBoxes).Concat(new TextBox[] { txtIndex, txtName, txtDes }))
                box.IsReadOnly = readOnly;
        }

        public bool Apply()
        {
            var r = RotationBoxes.Select(b => b.Value).ToArray();
            var d = DisplacementBoxes.Select(b => b.Value).ToArray();
            var transform = new Transform((int)txtIndex.Value, txtName.Text.Trim(), txtDes.Text.Trim(),
                r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], d[0], d[1], d[2]);
            // The index must be positive and unused by any other transform; the comparison with
            // EditingTransform lets an edit keep its own index. Example: editing transform 3 and
            // keeping 3 passes, while choosing 5 when a transform 5 exists fails.
            if (transform.Index <= 0 || General.Transforms.Any(m => m.Index == transform.Index && m != EditingTransform))
            {
                lblError.Text = General.GetMessage("transform_index_error");
                return false;
            }
            if (!transform.IsValid)
            {
                lblError.Text = General.GetMessage("transform_not_orthonormal");
                return false;
            }
            // Gives -1 when EditingTransform is null or not in the list, which leads to an append.
            int position = General.Transforms.IndexOf(EditingTransform);
            if (position < 0)
                General.Insert(General.Transforms, General.Transforms.Count, ActionTypes.Add, new System.Collections.Generic.List<object> { transform });
            else
            {
                General.Transforms[position] = transform;
                // The action keeps the old object, so undoing swaps it back into this position.
                General.AddAction(new Action(ActionTypes.Edit, General.Transforms, position, EditingTransform));
                // Surfaces that hold the old object are switched to the new one, because the list
                // now holds a different object.
                General.UseTransform(EditingTransform, transform);
            }
            // Later Apply or Refresh calls then work on the object now in the list, so a second
            // Apply replaces it instead of adding a copy.
            EditingTransform = transform;
            General.IsSaved = false;
            return true;
        }

        public void Open(Border dialog, Border mask, DialogInterface show)
        {
        }

        /// <summary>
        /// Only raises OnClosed; a change that was already applied stays in place.
        /// </summary>
        public void Cancel()
        {
            if (OnClosed != null)
                OnClosed(this);
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes only when Apply succeeds; on failure it stays open and shows
            // lblError.
            if (Apply())
                Cancel();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the last applied transform, which drops any unapplied edits, and always
            // unlocks the fields.
            LoadTransform(EditingTransform, false);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        public event Closed OnClosed;

        public event Opening OnOpening;
    }
}

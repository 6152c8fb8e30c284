/*
 * A WPF control for picking a surface given by four coefficients: either typed in (combo entry 0)
 * or chosen from the surfaces in General.Surfaces. UpdateSurface refills the combo after entry 0
 * and reselects that entry. Picking any other entry fires the selection handler, which finds the
 * surface by its index text and passes it to the Surface setter, filling and locking the four
 * boxes. The Surface getter goes the other way, building a new SRF_P from the boxes for entry 0 or
 * returning the stored surface that matches the combo text.
 */
using Params;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace MCTRAN.Pages
{
    public partial class UC_LatticeFrameSurf : UserControl
    {
        public UC_LatticeFrameSurf() => InitializeComponent();

        public string Header { get => chb.Text.ToString(); set => chb.Text = value; }

        public bool IsActive { get => IsEnabled; set => IsEnabled = value; }

        #region get set

        private double a { get => txtSa.Value; set => txtSa.Value = value; }

        private double b { get => txtSb.Value; set => txtSb.Value = value; }

        private double c { get => txtSc.Value; set => txtSc.Value = value; }

        private double d { get => txtSd.Value; set => txtSd.Value = value; }

        public SRF_P Surface
        {
            get
            {
                if (cmbSurface.SelectedIndex == 0) //User input
                {
                    return new SRF_P(txtSa.Value, txtSb.Value, txtSc.Value, txtSd.Value) { Index = cmbSurface.Text };
                }
                else
                {
                    // Yields null when no stored surface has this index or the match is not an
                    // SRF_P.
                    return General.Surfaces.Where(m => m.Index == cmbSurface.Text).FirstOrDefault() as SRF_P;
                }
            }

            set
            {
                if (value != null)
                {
                    txtSa.IsReadOnly = txtSb.IsReadOnly = txtSc.IsReadOnly = txtSd.IsReadOnly = true;
                    var srf = value as SRF_P;
                    cmbSurface.Text = srf.Index;
                    txtSa.Value = srf.a;
                    txtSb.Value = srf.b;
                    txtSc.Value = srf.c;
                    txtSd.Value = srf.d;
                    txtSa.IsReadOnly = true;
                    txtSb.IsReadOnly = true;
                    txtSc.IsReadOnly = true;
                    txtSd.IsReadOnly = true;
                }
                else
                {
                    txtSa.IsReadOnly = txtSb.IsReadOnly = txtSc.IsReadOnly = txtSd.IsReadOnly = true;
                    // A null surface blanks the combo text and all four coefficient boxes, for
                    // example when the selected index no longer matches a stored surface.
                    cmbSurface.Text = "";
                    txtSa.Text = "";
                    txtSb.Text = "";
                    txtSc.Text = "";
                    txtSd.Text = "";
                }
            }
        }

        #endregion get set

        public void UpdateSurface()
        {
            var collection = cmbSurface.ItemsSource as CompositeCollection;

            // Entry 0, the typed-in coefficients, stays; the surfaces after it are rebuilt.
            while (collection.Count > 1)
            {
                // Removing at index 1 until one item is left leaves only entry 0.
                collection.RemoveAt(1);
            }

            // Only surfaces whose Type starts with "P" are listed; their Index is shown, with an
            // empty label when it is null.
            foreach (var x in General.Surfaces.Where(m => m.Type.StartsWith("P")).ToList())
            {
                collection.Add(new ListBoxItem { Content = x.Index ?? "" });
            }

            // Reselecting entry 0 runs the selection handler, which leaves the boxes editable for
            // typed input.
            cmbSurface.SelectedIndex = 0;
        }

        private void cmbSurface_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The boxes are unlocked first so entry 0 stays editable; a stored surface locks
                // them again through the Surface setter.
                txtSa.IsReadOnly = false;
                txtSb.IsReadOnly = false;
                txtSc.IsReadOnly = false;
                txtSd.IsReadOnly = false;
                if (cmbSurface.SelectedIndex != 0)
                {
                    SRF_P srf;
                    // Content + "" turns a null label into an empty string before the lookup.
                    string index = ((ListBoxItem)cmbSurface.SelectedValue).Content + "";
                    srf = General.Surfaces.Where(m => m.Index == index).FirstOrDefault() as SRF_P;
                    Surface = srf;
                }
            }
            catch { }
        }
    }
}

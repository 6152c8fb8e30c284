/*
 * A header control with text slots G, F, X, L, C and CC, two visibility switches, LV and CV, and
 * font sizes for the G and CC slots. Every property reads and writes the matching txt* element
 * directly, so the visual tree is the only place these values are stored.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCTRAN.Controls
{
    public partial class LegendreCHeader : UserControl
    {
        public LegendreCHeader()
        {
            InitializeComponent();
        }

        public string G
        {
            set
            {
                txtG.Text = value;
            }
            get{
                return txtG.Text;
            }
        }
        public string F
        {
            set
            {
                txtF.Text = value;
            }
            get
            {
                return txtF.Text;
            }
        }
        public string X
        {
            set
            {
                txtX.Text = value;
            }
            get
            {
                return txtX.Text;
            }
        }
        public string L
        {
            set
            {
                txtL.Text = value;
            }
            get
            {
                return txtL.Text;
            }

        }
        /// <summary>
        /// Setting false uses Collapsed, so txtL also gives up its layout space. The getter is true
        /// only for Visible, so a Hidden value set elsewhere reads as false.
        /// </summary>
        public bool LV
        {
            set
            {
                txtL.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            get
            {
                return (txtL.Visibility == System.Windows.Visibility.Visible);
            }
        }
        public string C
        {
            set
            {
                txtC.Text = value;
            }
            get
            {
                return txtC.Text;
            }
        }
        public string CC
        {
            set
            {
                txtCC.Text = value;
            }
            get
            {
                return txtCC.Text;
            }
        }

        /// <summary>
        /// Shows or hides txtC and txtCC together. The getter checks only txtC, so it can disagree
        /// with txtCC if that element is changed directly.
        /// </summary>
        public bool CV
        {
            set
            {
                txtC.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                txtCC.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            get
            {
                return (txtC.Visibility == System.Windows.Visibility.Visible);
            }
        }
        /// <summary>
        /// Font size of txtG only. The other text slots keep their XAML sizes.
        /// </summary>
        public double FG
        {
            set
            {
                txtG.FontSize = value;
            }
            get
            {
                return txtG.FontSize;
            }
        }
        /// <summary>
        /// Font size of txtCC only. txtC is not affected.
        /// </summary>
        public double FCC
        {
            set
            {
                txtCC.FontSize = value;
            }
            get
            {
                return txtCC.FontSize;
            }
        }
    }
}

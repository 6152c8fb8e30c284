/*
 * A legend entry control that shows an index label and a color swatch. Both properties are
 * write-only and pass the value straight into the XAML elements txtIndex and txtColor, so nothing
 * is stored in the class itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media;

namespace MCTRAN.Controls
{
    /// <summary>
    /// Interaction logic for CellLegend.xaml
    /// </summary>
    public partial class CellLegend : UserControl
    {
        public CellLegend()
        {
            InitializeComponent();
        }

        public string Index
        {
            set
            {
                txtIndex.Text = value;
            }
        }
        /// <summary>
        /// The brush becomes the background of txtColor, which is what makes the swatch visible.
        /// </summary>
        public SolidColorBrush Color
        {
            set
            {
                txtColor.Background = value;
            }
        }

    }
}

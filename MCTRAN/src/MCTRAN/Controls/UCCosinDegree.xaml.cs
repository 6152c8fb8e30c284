/*
 * A user control with four write-only string properties, each copying its value into one of the
 * four named text boxes from its XAML. Because there are no getters, callers can set the displayed
 * text but never read it.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCTRAN.Controls
{
    /// <summary>
    /// Interaction logic for UCCosinDegree.xaml
    /// </summary>
    public partial class UCCosinDegree : UserControl
    {
        public UCCosinDegree()
        {
            InitializeComponent();
        }

        public string First
        {
            set { txtFirst.Text = value; }
        }
         public string First2
        {
            set { txtFirst2.Text = value; }
        }
         public string Secound
         {
             set { txtSec.Text = value; }
         }
         public string Secound2
         {
             set { txtSec2.Text = value; }
         }

    }
}

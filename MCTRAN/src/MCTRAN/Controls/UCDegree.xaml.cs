/*
 * A user control whose four setter-only string properties write straight into the text boxes
 * txtFirst, txtFirst2, txtSec and txtSec2 from its XAML. No property has a getter, so the control
 * only displays text.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCTRAN.Controls
{
    /// <summary>
    /// Interaction logic for UCDegree.xaml
    /// </summary>
    public partial class UCDegree : UserControl
    {
        public UCDegree()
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

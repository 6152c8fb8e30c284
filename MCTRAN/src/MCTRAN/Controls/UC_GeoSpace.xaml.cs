using System.Windows;
using System.Windows.Controls;

namespace MCTRAN.Controls
{
    /// <summary>
    /// Interaction logic for UC_GeoSpace.xaml
    /// </summary>
    public partial class UC_GeoSpace : UserControl
    {
        /// <summary>
        /// The markup defines only an empty Grid for this panel.
        /// </summary>
        public UC_GeoSpace()
        {
            InitializeComponent();
        }
    }
}

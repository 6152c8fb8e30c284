/*
 * Overlay that shows a single element over the whole area. Show replaces the grid's content and
 * makes the control visible, and F2 or the exit button clears the grid and hides it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_FitPloter.xaml
    /// </summary>
    public partial class UC_FitPloter : UserControl
    {
        public UC_FitPloter()
        {
            InitializeComponent();
        }

        public void Show(UIElement element)
        {
            grd.Children.Clear();
            grd.Children.Add(element);
            Visibility = Visibility.Visible;
        }

        private void UserControl_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                grd.Children.Clear();
                Visibility = Visibility.Hidden;
            }
        }

        private void btnExitZoom_Click_1(object sender, RoutedEventArgs e)
        {
            grd.Children.Clear();
            Visibility = Visibility.Hidden;
        }
    }
}

/*
 * A three-button dialog that reports through Mode which button closed it: 0, 1, or -1. Mode starts
 * at -1, so closing the window any other way also leaves -1.
 */
using System.Windows;
using System.Windows.Controls;


namespace MCTRAN
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : Window
    {
        public MessageDialog()
        {
            InitializeComponent();
            Mode = -1;

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Mode = 0;
            this.Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Mode = 1;
            this.Close();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Mode = -1;
            this.Close();
        }


        public int Mode 
        { 
            set;
            get;
        }
    }
}

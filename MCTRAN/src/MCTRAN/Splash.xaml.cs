/*
 * A splash window that counts ticks of a 10 ms timer; on the twentieth tick, about 200 ms in, it
 * disposes the timer, opens the main window and hides itself.
 */
using System;
using System.Timers;
using System.Windows;

namespace MCTRAN
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        Timer timer;
        int t = 0;
        public Splash()
        {
            InitializeComponent();


            timer = new Timer(10);
            timer.Elapsed += timer_elapsed;
            timer.Start();
        }

        void timer_elapsed(object sender, ElapsedEventArgs e)
        {
            this.t++;
            if (t == 20)
            {
                timer.Dispose();
                // Elapsed fires on a thread-pool thread, so the window work is marshalled to the
                // UI thread through the Dispatcher.
                Dispatcher.Invoke(new Action(() =>
                {
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();
                    Hide();
                }));
            }
        }
    }
}

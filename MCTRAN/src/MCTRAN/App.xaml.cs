/*
 * Shows the main window at startup and opens the first command-line argument as a project; with no
 * argument the index lookup throws, and the catch opens a window with no project.
 */
using System;

namespace MCTRAN {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        private void Application_Startup_1(object sender, System.Windows.StartupEventArgs e)
        {
            try
            {
                string file = e.Args[0];
                MainWindow win = new MainWindow();
                win.Show();
                win.OpenProject(e.Args[0]);
            }
            catch (Exception)
            {
                MainWindow win = new MainWindow();
                win.Show();
            }
        }
    }
}

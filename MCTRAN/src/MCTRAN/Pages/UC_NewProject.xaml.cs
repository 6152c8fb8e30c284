/*
 * Collects the settings for a new project: the number of groups, the Legendre order, a project
 * name and a parent folder. The constructor creates a default projects folder under the user's
 * Documents and puts it in the location box. View shows the panel, starts the "ShowNewProject"
 * storyboard, clears the name and lets txtLocation_TextChanged propose the prefix plus "Project"
 * plus the first free number. btnOk_Click rejects a name whose .mct file already exists, then
 * validates the two numbers. After that it stores ProjectName and ProjectLocation and raises the
 * bubbling ProjectCreated routed event, so handlers can read those properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_NewProject.xaml
    /// </summary>
    public partial class UC_NewProject : UserControl
    {
        public delegate void ProjectCreate();
        public event ProjectCreate OnProjectCreated;

        private System.Windows.Forms.FolderBrowserDialog openDialog;

        public int Group { get; set; }
        public int Legendre { get; set; }
        public string ProjectName { get; set; }
        public string ProjectLocation { get; set; }

        public UC_NewProject()
        {
            InitializeComponent();
            // The first character of the system directory is used as the drive letter, so a path
            // like C:\Windows\system32 gives "C".
            char CDrive = Environment.SystemDirectory.First();
            string UserName = Environment.UserName;

            string Location = CDrive + @":\Users\" + UserName + @"\Documents\ELVAVIO\MCTRAN Projects";
            if (!Directory.Exists(Location)) Directory.CreateDirectory(Location);
            txtLocation.Text = Location;

      }

      void btnCancel_Click(object sender, RoutedEventArgs e)
      {
        this.Height = 0;
        this.Visibility = System.Windows.Visibility.Hidden;
      }

      private void btnOk_Click(object sender, RoutedEventArgs e)
      {
        try{
          // A project already exists when its own folder (the chosen folder plus the trimmed project name)
          // holds a file named as the trimmed name plus ".mct", ignoring case. If that folder can't be
          // listed, e.g. it does not exist yet, the catch skips this check and continues.
          string[] Files = Directory.GetFiles(txtLocation.Text + @"\" + txtName.Text.Trim(), "*.mct");
          if (Files.Any(m => string.Equals(Path.GetFileName(m), txtName.Text.Trim() + ".mct", StringComparison.OrdinalIgnoreCase)))
          {
            Xceed.Wpf.Toolkit.MessageBox.Show("Project can not be created because another project already exist in\n" + txtLocation.Text + @"\" + txtName.Text.Trim() + @"\" + txtName.Text.Trim() + ".mct", Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }
        }catch{}
        try
        {
          // Zero, negative values and values above 100 are rejected. Text that doesn't parse goes to the catch and
          // asks for a value.
          Group = int.Parse(txtGroup.Text);
          if (Group <= 0 || Group > 100)
          {
            Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("0103"), Params.General.Project);
            return;
          }
        }
        catch
        {
          Xceed.Wpf.Toolkit.MessageBox.Show("Enter Number Of Groups", Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }

        try
        {
          Legendre = int.Parse(txtLegendre.Text.Trim());
          // Negative orders and orders above 14 are rejected. Surrounding spaces are trimmed before parsing.
          if (Legendre < 0 || Legendre > 14)
          {
            Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("0106"), Params.General.Project);
            return;
          }
        }
        catch{
          Xceed.Wpf.Toolkit.MessageBox.Show("Enter Number Of Legendre", "MCTRAN-1D", MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }




        // ProjectName holds only the file name, and ProjectLocation is the chosen folder plus the
        // trimmed name, so location D:\P and name "A" give D:\P\A and A.mct. No folder or file is
        // created here.
        ProjectName = txtName.Text.Trim() + ".mct";
        ProjectLocation = (txtLocation.Text + @"\" + txtName.Text.Trim());
        this.Height = 0;
        // Raised only after both numbers pass validation; handlers read ProjectName,
        // ProjectLocation, Group and Legendre.
        RaiseEvent(new RoutedEventArgs(ProjectCreatedEvent));
        this.Visibility = System.Windows.Visibility.Hidden;
      }

      // Declare a routed event using the RegisterRoutedEvent method
      public static readonly RoutedEvent ProjectCreatedEvent = EventManager.RegisterRoutedEvent(
          "ProjectCreated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UC_NewProject));


      // Provide CLR accessors for the event
      public event RoutedEventHandler ProjectCreated
      {
        add { AddHandler(ProjectCreatedEvent, value); }
        remove { RemoveHandler(ProjectCreatedEvent, value); }
      }


      private void txtLocation_TextChanged(object sender, TextChangedEventArgs e)
      {
        try
        {
          // If the location can't be listed, the catch leaves the name box unchanged.
          string[] folders = Directory.GetDirectories(txtLocation.Text);

          // A name that already starts with this prefix is kept as typed. A non-empty name shorter
          // than three characters makes Substring throw, and the catch then leaves it as well.
          string prev = "CC-";
          if ((txtName.Text.Trim() == "") || (txtName.Text.Trim().Substring(0, 3) != prev))
          {
            // Counts up from 1 to the first number whose folder is absent, comparing the full
            // paths exactly as GetDirectories returns them. With folders CC-Project1 and
            // CC-Project2 present, i ends at 3. Since only folders.Length numbers can be taken, i
            // never passes folders.Length + 1.
            int i = 1;
            while (i <= folders.Length)
            {
              if (folders.Any(m => m == (txtLocation.Text + @"\" + prev + "Project" + i)))
                {
                  i++;
                continue;
                }
              break;
            }
            txtName.Text = prev + "Project" + i;
          }
        }
        catch
        {
        }
      }

      private void btnLocation_Click(object sender, RoutedEventArgs e)
      {
        openDialog = new System.Windows.Forms.FolderBrowserDialog();
        // The dialog starts at the current location, so closing it without a choice keeps that
        // path.
        openDialog.SelectedPath = txtLocation.Text;
        openDialog.ShowDialog();
        txtLocation.Text = openDialog.SelectedPath;
        // Called directly so the proposed name is recomputed for the new folder; the handler
        // ignores its arguments.
        txtLocation_TextChanged(null,null);

      }

      void ShowNewProjectStoryboard_Completed(object sender, EventArgs e)
      {
        // Runs once the show storyboard finishes, placing the cursor in the first field to fill.
        txtGroup.Focus();
      }

    public void View()
    {
      this.Visibility = Visibility.Visible;
      this.Height = 0;
      ((System.Windows.Media.Animation.Storyboard)this.Resources["ShowNewProject"]).Begin(this);
      txtName.Text = "";
      txtLocation_TextChanged(null, null);
    }

    private void txtLocation_KeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        // Marks every key press on the location box as handled, so no further KeyDown handler
        // receives it.
        e.Handled = true;
      }
      catch
      {
      }
    }
    }
}

/*
 * Shows a start page listing recent projects read from a registry key under the current user, with
 * actions for a new project and for opening one. InitializeStpRecent builds one clickable,
 * hover-highlighted TextBlock for each stored path that has a file name, and passes the other
 * entries to Params.General.DeleteRecent. Clicking a recent entry, or picking a file in the open
 * dialog, sets OpenedProject and raises the bubbling ProjectOpened event. The new action hides the
 * page and raises ProjectNewed, and the two images repeat the buttons' actions.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows.Media;
namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_StartPage.xaml
    /// </summary>
    public partial class UC_StartPage : UserControl
    {
      public UC_StartPage()
      {
        InitializeComponent();
        InitializeStpRecent();
      }

      public string OpenedProject { get; set; }
      public void InitializeStpRecent()
      {
        // CreateSubKey opens the key or creates it when absent, so a first run lists nothing
        // instead of failing.
        Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("CC200-2015\\Recents-Projects");

        // Cleared first so calling this again rebuilds the list rather than appending duplicates.
        stpRecent.Children.Clear();
        string[] ValNames = Key.GetValueNames();
        for (int i = 0; i < ValNames.Length; i++)
        {
          // Appending "" turns a missing value into empty text rather than a null.
          string ass = Key.GetValue(ValNames[i]) + "";
          TextBlock txt = new TextBlock();
          txt.Text = "    " + System.IO.Path.GetFileName(ass);
          // A value that is empty or ends in a separator, such as "D:\P\", has no file name; it is
          // passed to DeleteRecent and not shown.
          if (txt.Text.Trim().Length == 0)
          {
            Params.General.DeleteRecent(ass);
          }
          else
          {
            txt.ToolTip = ass;
            // The full path is kept in Tag for the click handler, while Text shows only the file
            // name.
            txt.Tag = ass;
            txt.Height = 21;
            txt.FontSize = 13;
            txt.Foreground = new SolidColorBrush(Colors.DarkBlue);
            txt.Cursor = Cursors.Hand;
            txt.FontFamily = new FontFamily("tahoma");
            txt.MouseDown += new MouseButtonEventHandler(txt_MouseDown);
            txt.MouseEnter += new MouseEventHandler(txt_MouseOver);
            txt.MouseLeave += new MouseEventHandler(txt_MouseLeave);
            stpRecent.Children.Add(txt);
          }
        }
        Key.Close();
      }

      void txt_MouseDown(object sender, MouseButtonEventArgs e)
      {
        OpenedProject = (sender as TextBlock).Tag.ToString();
        RaiseEvent(new RoutedEventArgs(ProjectOpenedEvent));
      }

      public void HidePanel()
      {
          ((System.Windows.Media.Animation.Storyboard)Resources["HidePanel"]).Begin(this);
      }

      void txt_MouseOver(object sender, MouseEventArgs e)
      {
        // Every entry is reset before the hovered one is highlighted, so at most one stays
        // highlighted.
        foreach (TextBlock c in stpRecent.Children)
        {
          c.Background = null;
          c.FontWeight = FontWeights.Normal;
          c.FontSize = 13;
        }
        (sender as TextBlock).Background = new SolidColorBrush(Color.FromRgb(255, 255, 200));
      }

      void txt_MouseLeave(object sender, MouseEventArgs e)
      {
        (sender as TextBlock).FontSize = 13;
        (sender as TextBlock).Background = null;
        (sender as TextBlock).FontWeight = FontWeights.Normal;
      }

    public void btnNew_Click(object sender, RoutedEventArgs e)
    {
        // Hidden before the event is raised, so handlers find the start page already out of view.
        this.Visibility = Visibility.Hidden;
        RaiseEvent(new RoutedEventArgs(ProjectNewedEvent));
      }
      
      void btnOpen_Click(object sender, RoutedEventArgs e)
      {
        OpenFileDialog change = new OpenFileDialog();
        change.Filter = "All Files|*.*";
        try
        {
          // Personal is the user's Documents folder; the try keeps the dialog usable if the path
          // can't be set.
          change.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ELVAVIO\\MCTRAN Projects";
        }
        catch { }
        change.ShowDialog();
        // FileName stays empty when the dialog is cancelled, so no event is raised then.
        OpenedProject = change.FileName;
        if (change.FileName.Trim() != "")
        if (change.CheckFileExists)
          RaiseEvent(new RoutedEventArgs(ProjectOpenedEvent));
      }

      private void image1_MouseDown(object sender, MouseButtonEventArgs e)
      {
        // image1 is the new-project action, beside btnNew.
        btnNew_Click(null, null);
      }

      private void image2_MouseDown(object sender, MouseButtonEventArgs e)
      {
        // image2 is the open-project action, beside btnOpen.
        btnOpen_Click(null, null);
      }

      // Declare a routed event using the RegisterRoutedEvent method
      public static readonly RoutedEvent ProjectNewedEvent = EventManager.RegisterRoutedEvent(
          "ProjectNewed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UC_StartPage));

      public static readonly RoutedEvent ProjectOpenedEvent = EventManager.RegisterRoutedEvent(
          "ProjectOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UC_StartPage));

      // Provide CLR accessors for the event
      public event RoutedEventHandler ProjectNewed
      {
          add { AddHandler(ProjectNewedEvent, value); }
          remove { RemoveHandler(ProjectNewedEvent, value); }
      }

        public event RoutedEventHandler ProjectOpened
      {
          add { AddHandler(ProjectOpenedEvent, value); }
          remove { RemoveHandler(ProjectOpenedEvent, value); }
      }

      private void image1_MouseEnter(object sender, MouseEventArgs e)
      {
        // Hovering an image turns its button's text red, and leaving restores RGB(20,20,150).
        btnNew.Foreground = new SolidColorBrush(Colors.Red);
      }

      private void image1_MouseLeave(object sender, MouseEventArgs e)
      {
        btnNew.Foreground = new SolidColorBrush(Color.FromRgb(20,20,150));
      }

      private void image2_MouseEnter(object sender, MouseEventArgs e)
      {
        btnOpen.Foreground = new SolidColorBrush(Colors.Red);
      }

      private void image2_MouseLeave(object sender, MouseEventArgs e)
      {
        btnOpen.Foreground = new SolidColorBrush(Color.FromRgb(20, 20, 150));
      }

      void HidePanelStoryboard_Completed(object sender, EventArgs e)
      {
        // Hides the page when the storyboard finishes; HidePanel starts the "HidePanel"
        // storyboard.
        this.Visibility = Visibility.Hidden;
      }
    }
}

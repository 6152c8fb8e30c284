/*
 * Draws one cell: a closed polygon whose fill shows a universe's colour, with an axis label and a
 * universe number on top. Each member is a setter that pushes its value straight into the named
 * XAML elements. Only Univ can be read back, and it returns the text last set. Univ and Fill both
 * write path.Fill, so whichever is set last wins.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.IO;
using System.Windows.Input;
using Params;
using System;
using System.Linq;

namespace MCTRAN.Pages
{
    public partial class UC_Frame : UserControl
    {
        public UC_Frame()
        {
            InitializeComponent();
            // One cursor from the embedded resource is shared by the shape and both labels.
            Stream id = Application.GetResourceStream(new Uri("/MCTRAN;component/Images/Fill-Color-52.cur", UriKind.Relative)).Stream;
            path.Cursor = txtAxis.Cursor = txtUniverse.Cursor = new System.Windows.Input.Cursor(id);
        }
        #region Properties
        public List<Point> Points
        {
            // Needs at least one point, because ElementAt(0) throws on an empty list. The polyline
            // gets the points plus the first one again to close it, so A, B, C become A, B, C, A,
            // and the path figure starts at A.
            set
            {
                plPoint.Points.Clear();
                for (int i = 0; i < value.Count; i++)
                    plPoint.Points.Add(value.ElementAt(i));
                plPoint.Points.Add(value.ElementAt(0));
                PF.StartPoint = value.ElementAt(0);
            }
        }
        public SolidColorBrush Fill
        {
            set
            {
                path.Fill = value;
            }
        }
        public string Label
        {
            set
            {
                txtAxis.Text = value;
                // Shrinks the base size of 8 when the text needs more than 4 units per character,
                // then scales by the smaller side over 50: width 40, height 50 and 20 characters
                // give 8*40/80 = 4, then 4*40/50 = 3.2, while 5 characters give 8, then 6.4.
                txtAxis.FontSize = this.Width < value.Length * 4 ? 8 * this.Width / ((value.Length) * 4) : 8;
                txtAxis.FontSize = txtAxis.FontSize * Math.Min(this.Height, this.Width) / 50;
                txtUniverse.FontSize = txtAxis.FontSize;
            }
        }
        public double StrokeThickness
        {
            set
            {
                path.StrokeThickness = value;
            }
        }
        public string Univ
        {
            set
            {
                // int.Parse throws on text that is not a whole number. A matching universe sets
                // the fill, index 0 then forces white, and with no match and any other index the
                // fill is left as it was.
                int index = int.Parse(value);
                Universe univ = General.Universes.FirstOrDefault(m => m.Index == index);
                if (univ != null) path.Fill = new SolidColorBrush() { Color = univ.Color };
                if (index == 0) path.Fill = new SolidColorBrush(Colors.White);

                // Labels are black except for index -1, where they turn white.
                txtUniverse.Foreground = txtAxis.Foreground = new SolidColorBrush() { Color = Colors.Black };

                if (index == -1) txtUniverse.Foreground = txtAxis.Foreground = new SolidColorBrush() { Color = Colors.White };

                txtUniverse.Text = value;
            }
            get
            {
                return txtUniverse.Text;
            }
        }
        public Visibility ShowLabel
        {
            set
            {
                this.txtUniverse.Visibility = this.txtAxis.Visibility = value;
            }
        }
        #endregion

        private void path_MouseDown_1(object sender, MouseButtonEventArgs e)
        {

        }

        private void UserControl_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {

        }

        private void txtAxis_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {

        }
    }
}

/*
 * A TextBox that limits typing to digits, Backspace, Return and, when IsMinus is set, a leading
 * minus, with a cap on the text length. A Shift flag is set on KeyDown and cleared on KeyUp; while
 * it is set, every key except Return is swallowed. Value parses the trimmed text as a long.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCTRAN.Controls
{
    /// <summary>
    /// Interaction logic for IntTextBox.xaml
    /// </summary>
    public partial class IntTextBox : TextBox
    {
        bool IsShift;
        public IntTextBox()
        {
            // Despite its name, MinLength is the maximum: once the text holds this many characters
            // every key except Backspace and Return is swallowed.
            this.MinLength = 15;
            InitializeComponent();
        }

        /// <summary>
        /// Text that does not parse, such as an empty box, a lone "-" or a number beyond the long
        /// range, reads as 0.
        /// </summary>
        public long Value { get { try { return long.Parse(this.Text.Trim()); } catch { return 0; } } set { this.Text = "" + value; } }

        /// <summary>
        /// IsMinus is unset by default, so it is false and minus keys are swallowed until a caller
        /// enables it.
        /// </summary>
        public bool IsMinus { get; set; }

        public int MinLength { get; set; }

        private void txtNumberOnly_keyDown(object sender, KeyEventArgs e)
        {
            // Handled is set here, but the method keeps running. Later branches only return or set
            // Handled again, so the length cap still holds.
            if (this.Text.Length == MinLength && e.Key != Key.Back && e.Key != Key.Return)
            {
                e.Handled = true;
            }

            if (e.Key == Key.Return) return;
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                this.IsShift = true;
            }
            if (this.IsShift)
            {
                e.Handled = true;
            }

            if (!IsMinus && (e.Key == Key.OemMinus || e.Key == Key.Subtract))
            {
                e.Handled = true;
            }
            else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                // A minus is allowed at the start when the text has no minus yet or a selected
                // minus is being replaced. It is also allowed when the box is empty or fully
                // selected.
                if (SelectionStart == 0 && !this.Text.Contains("-"))
                {
                    return;
                }
                else if (SelectionStart == 0 && (SelectedText.Contains("-") || !this.Text.Contains("-")))
                {
                    return;
                }
                else if (this.Text.Trim() == "" || this.SelectionLength == this.Text.Length)
                {
                    return;
                }
            }

            // Every remaining key that is not a digit or Backspace is swallowed.
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && (e.Key != Key.Back))
            {
                e.Handled = true;
            }
        }

        private void TextBox_KeyUp_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                this.IsShift = false;
            }
        }

        private void TextBox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets the next keystroke replace the whole number.
            this.SelectAll();
        }


    }
}

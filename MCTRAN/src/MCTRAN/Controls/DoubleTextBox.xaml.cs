/*
 * A TextBox that filters keystrokes so the text stays close to a signed decimal number with an
 * optional exponent. The KeyDown handler lets allowed keys through by returning early and marks
 * the other non-digit keys as handled. The KeyUp handler clears the Shift flag that KeyDown sets.
 * Value parses the trimmed text and yields 0.0 when parsing fails.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCTRAN.Controls
{
    /// <summary>
    /// Interaction logic for DoubleTextBox.xaml
    /// </summary>
    public partial class DoubleTextBox : TextBox
    {
        bool IsShift;
        public DoubleTextBox()
        {
            InitializeComponent();
            // IsMinus starts true, so a leading minus is accepted unless the caller turns it off.
            IsMinus = true;
        }

        public bool IsMinus { get; set; }

        /// <summary>
        /// Text that does not parse, such as an empty box, a lone "-" or "1e", reads as 0.0 instead
        /// of throwing.
        /// </summary>
        public double Value { get { try { return double.Parse(this.Text.Trim()); } catch { return 0.0; } } set { this.Text = "" + value; } }

        public bool IsEmpty { get { return this.Text.Trim().Length == 0; } }

        private void txtDoubleNumberOnly_keyDown(object sender, KeyEventArgs e)
        {
            // Return and Tab skip filtering, so commit and focus navigation keep working.
            if (e.Key == Key.Return || e.Key == Key.Tab) return;

            var tbie = sender as TextBox;


            // Shift state is read from the keyboard on each key, because KeyDown reports the digit
            // key, not the shifted character.
            this.IsShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 || e.Key == Key.LeftShift || e.Key == Key.RightShift;

            // When negatives are off, a minus at the caret start is swallowed; at other positions
            // it goes on to the exponent rules below.
            if (!IsMinus && (e.Key == Key.Subtract || e.Key == Key.OemMinus))
            {

                if (tbie.SelectionStart == 0)
                {
                    e.Handled = true;
                    return;
                }
            }
            // At the start of non-empty text, a minus is allowed if it replaces a selected minus
            // or the text does not already begin with one. This keeps at most one leading sign.
            if ((e.Key == Key.Subtract || e.Key == Key.OemMinus) && tbie.SelectionStart == 0 && tbie.Text.Length > 0)
            {
                if (SelectedText.Contains("-") || tbie.Text.ElementAt(0) != '-')
                {
                    return;
                }
            }
            if ((e.Key == Key.Subtract || e.Key == Key.OemMinus) && tbie.SelectionStart == 0 && tbie.Text.Length == 0)
            {
                return;
            }
            // A sign right after the exponent letter is allowed only while the text holds no '-'
            // or '+'; for example, a caret after "1.5e" gives "1.5e-".
            if ((e.Key == Key.Subtract || e.Key == Key.OemMinus) && tbie.SelectionStart > 0 && !tbie.Text.Contains('-') && !tbie.Text.Contains('+') && (tbie.Text.Trim().ElementAt(tbie.SelectionStart - 1) == 'E' || tbie.Text.Trim().ElementAt(tbie.SelectionStart - 1) == 'e'))
            {
                return;
            }

            // A plus is Shift+OemPlus on the main row or Add on the keypad, and it follows the
            // same exponent rule.
            if ((e.Key == Key.OemPlus && this.IsShift || e.Key == Key.Add) && tbie.SelectionStart > 0 && !tbie.Text.Contains('-') && !tbie.Text.Contains('+') && (tbie.Text.Trim().ElementAt(tbie.SelectionStart - 1) == 'E' || tbie.Text.Trim().ElementAt(tbie.SelectionStart - 1) == 'e'))
            {
                return;
            }

            // 'E' is accepted once and never at the start; the inner test refuses it when the text
            // is only ".".
            if (e.Key == Key.E && !tbie.Text.Contains('E') && !tbie.Text.Contains('e') && tbie.SelectionStart > 0)
            {
                if (!(tbie.Text.Trim().Length == 1 && tbie.Text.Trim().ElementAt(tbie.Text.Trim().Length - 1) == '.'))
                {
                    return;
                }
            }
            // A point is accepted only while there is no point and no exponent, so the exponent
            // stays a whole number.
            if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
            {
                if (!tbie.Text.Contains('.') && !tbie.Text.Contains('E') && !tbie.Text.Contains('e'))
                {
                    return;
                }
            }

            // Shifted main-row digits type symbols, so they are swallowed; keypad digits are not
            // checked for Shift.
            if (this.IsShift && e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = true;
            }
            // Any key not allowed above that is not a digit or Backspace is swallowed, including
            // letters, spaces and arrow keys.
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && (e.Key != Key.Back))
            {
                e.Handled = true;
            }
        }

        private void txtDoubleNumberOnly_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                this.IsShift = false;
            }

            if (e.Key == Key.Back)
            {
                if (Text.Length == 1)
                {
                    Text.Insert(0, "0");
                }
            }
        }

        private void TextBox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets typing replace the value, and it puts the caret
            // at 0, where the minus rules accept a sign.
            this.SelectAll();
        }



    }
}

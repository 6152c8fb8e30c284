// Stand-in for the Xceed WPF toolkit: the colour picker and message box that MCTRAN uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit {
    /// <summary>A control holding a selected colour; raises SelectedColorChanged when it changes.</summary>
    public class ColorPicker : Control {
        /// <summary>
        /// This stub registers no style or template, so the control shows nothing on screen; the
        /// toolkit's ColorPicker draws a colour button with a drop-down palette.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        public Color SelectedColor {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ColorPicker)d).RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }
    }

    /// <summary>Shows a message box; hands on to System.Windows.MessageBox.</summary>
    public static class MessageBox {
        /// <summary>
        /// Each overload shows the standard Windows dialog, not the toolkit's own styled message
        /// box window.
        /// </summary>
        public static MessageBoxResult Show(string messageText) {
            return System.Windows.MessageBox.Show(messageText);
        }

        public static MessageBoxResult Show(string messageText, string caption) {
            return System.Windows.MessageBox.Show(messageText, caption);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button) {
            return System.Windows.MessageBox.Show(messageText, caption, button);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon) {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon, defaultResult);
        }
    }
}

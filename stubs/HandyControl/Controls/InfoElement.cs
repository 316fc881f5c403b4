/*
 * HandyControl stand-in (not the real library): the Placeholder attached property. A text box or
 * combo box shows its placeholder in gray while its text is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace HandyControl.Controls
{
    public class InfoElement
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
            "Placeholder", typeof(string), typeof(InfoElement), new PropertyMetadata(null, OnPlaceholderChanged));

        public static void SetPlaceholder(DependencyObject element, string value) => element.SetValue(PlaceholderProperty, value);

        public static string GetPlaceholder(DependencyObject element) => (string)element.GetValue(PlaceholderProperty);

        private static void OnPlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Control control) return;
            control.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler((_, _) => ShowPlaceholder(control)));
            control.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler((_, _) => ShowPlaceholder(control)));
            ShowPlaceholder(control);
        }

        private static void ShowPlaceholder(Control control)
        {
            string text = control switch
            {
                TextBox textBox => textBox.Text,
                ComboBox comboBox => comboBox.Text,
                _ => string.Empty
            };
            // This stub shows the placeholder by replacing the control's Background and sets White
            // once text is present; HandyControl shows its placeholder through the library's
            // control styles instead.
            control.Background = !string.IsNullOrEmpty(text) ? Brushes.White : new VisualBrush(new TextBlock
            {
                Text = GetPlaceholder(control),
                Foreground = Brushes.Gray,
                Margin = new Thickness(4, 0, 0, 0)
            })
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left
            };
        }
    }
}

/*
 * Attached property that runs a command when a ListBoxItem is double-clicked, passing the item's
 * DataContext as the parameter. A non-null value subscribes to MouseDoubleClick and null
 * unsubscribes; elements other than ListBoxItem are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OSACommunicationAssistant.Views.AttechedProperties
{
    public static class ListBoxItemClick
    {
        public static readonly DependencyProperty CommandProperty =
         DependencyProperty.RegisterAttached(
             "Command", typeof(ICommand), typeof(ListBoxItemClick),
             new PropertyMetadata(null, OnCommandChanged));

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ListBoxItem item)
            {
                // Unhooking before hooking keeps a single handler when one non-null command is
                // replaced by another.
                if (e.OldValue != null)
                    item.MouseDoubleClick -= Item_MouseDoubleClick;
                if (e.NewValue != null)
                    item.MouseDoubleClick += Item_MouseDoubleClick;
            }
        }
        public static void SetCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }
        public static ICommand GetCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }
        private static void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                var command = GetCommand(item);
                // The command is read from the item at click time, so replacing it needs no
                // resubscription; a command whose CanExecute returns false makes the double-click
                // do nothing.
                if (command != null && command.CanExecute(item.DataContext))
                    command.Execute(item.DataContext);
            }
        }
    }
}

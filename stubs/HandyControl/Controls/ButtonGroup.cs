/*
 * HandyControl stand-in (not the real library): a group that lays its items out in a row or a
 * column, as Orientation says.
 */
using System.Windows;
using System.Windows.Controls;

namespace HandyControl.Controls
{
    public class ButtonGroup : ItemsControl
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(ButtonGroup),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((ButtonGroup)d).ItemsPanel = CreatePanel((Orientation)e.NewValue)));

        public ButtonGroup()
        {
            ItemsPanel = CreatePanel(Orientation);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        private static ItemsPanelTemplate CreatePanel(Orientation orientation)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, orientation);
            return new ItemsPanelTemplate(panel);
        }
    }
}

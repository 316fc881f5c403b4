/*
 * Handles the communication view's toolbar right-click and keeps the record grid scrolled to its
 * newest row. Once the grid loads, it subscribes to the grid's observable ItemsSource, and every
 * Add scrolls the last item into view.
 */
using OSACommunicationAssistant.ViewModels;

using System;
using System.Collections.Specialized;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// CorresponderView.xaml 的交互逻辑
    /// </summary>
    public partial class CorresponderView : UserControl
    {
        public CorresponderView()
        {
            InitializeComponent();
        }

        private void ToolBar_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The message appears only when the toolbar belongs to a CorresponderViewModel and
            // App.AllowManualModifyShortcutCommand is true.
            if (sender is ToolBar toolBar && toolBar.DataContext is CorresponderViewModel && App.AllowManualModifyShortcutCommand)
            {
                MessageBox.Show("请在工程师模式下修改快捷命令。");
            }
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (_dataGrid.ItemsSource is INotifyCollectionChanged observable)
            {
                // Loaded comes again each time the grid re-enters the tree, so one handler is kept.
                observable.CollectionChanged -= Records_CollectionChanged;
                observable.CollectionChanged += Records_CollectionChanged;
            }
        }

        private void Records_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions scroll; removals, resets and moves leave the position alone. An empty
            // grid is skipped so the index never becomes -1.
            if (e.Action == NotifyCollectionChangedAction.Add && _dataGrid.Items.Count > 0)
            {
                // 滚动到最后一行
                var lastItem = _dataGrid.Items[_dataGrid.Items.Count - 1];
                _dataGrid.ScrollIntoView(lastItem);
            }
        }
    }
}

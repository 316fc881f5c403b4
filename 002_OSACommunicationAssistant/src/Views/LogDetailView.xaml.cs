/*
 * Shows one communication record in a window whose grid columns are generated from the data. The
 * columns are reformatted whenever the view model raises NumberFormatChanged. Headers come from
 * each property's DisplayName. Each format change rebuilds the cell bindings of every text column
 * except RowIndex, giving them a matching format string and, in Default mode, a
 * scientific-notation converter.
 */
using OSACommunicationAssistant.Converter;
using OSACommunicationAssistant.ViewModels;

using System;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// LogDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class LogDetailView : Window
    {
        private void UpdateNumberFormat(DataGridDisplaySetting format)
        {
            // Example: DecimalPoint with DecimalPlaces 3 gives F3, so 1.23456 shows as 1.235.
            // Default always uses eight places regardless of DecimalPlaces.
            string formatStr = format.DisplayType switch
            {
                DataDisplayType.Default => "E8",
                DataDisplayType.Auto => "G",
                DataDisplayType.DecimalPoint => $"F{format.DecimalPlaces}",
                DataDisplayType.ScientificNotation => $"E{format.DecimalPlaces}",
                _ => "G"
            };

            // 更新所有的 Binding，不 Clear Columns
            foreach (var column in _dataMatrix.Columns.OfType<DataGridTextColumn>())
            {
                // The header here may already be a DisplayName set during auto-generation.
                if (column.Header.ToString() == "RowIndex") continue;
                // A binding cannot be changed once in use, so a copy is built with the same path,
                // mode and trigger rather than editing the old one.
                if (column.Binding is Binding binding)
                {
                    // 创建新的 Binding，保留原 Path、Mode 和 UpdateSourceTrigger
                    var newBinding = new Binding(binding.Path.Path)
                    {
                        Mode = binding.Mode,
                        UpdateSourceTrigger = binding.UpdateSourceTrigger
                    };
                    newBinding.StringFormat = formatStr;
                    newBinding.Converter = format.DisplayType == DataDisplayType.Default ? _floatScientificConverter : null;
                    // In Default mode the parameter is 8, matching E8. In other modes no converter
                    // is set, so the parameter goes unused.
                    newBinding.ConverterParameter = format.DisplayType == DataDisplayType.Default ? 8 : format.DecimalPlaces;
                    column.Binding = newBinding;
                }
            }

            // 强制 DataGrid 刷新
            _dataMatrix.Items.Refresh();
        }

        /// <summary>
        /// One converter instance is shared by every window and column.
        /// </summary>
        private static readonly Float2FormattedScientificConverter _floatScientificConverter = new Float2FormattedScientificConverter();
        public LogDetailView()
        {
            InitializeComponent();
        }

        public LogDetailView(CommunicationRecordElement logContent)
        {
            var vm = new LogDetailViewModel(logContent);
            this.DataContext = vm;
            InitializeComponent();

            // Subscribed after InitializeComponent so that _dataMatrix exists when the first
            // change arrives.
            vm.NumberFormatChanged += UpdateNumberFormat;
        }

        private void _dataMatrix_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyDescriptor is PropertyDescriptor descriptor)
            {
                // 通过特性获取 DisplayName
                var attr = descriptor.Attributes[typeof(DisplayNameAttribute)] as DisplayNameAttribute;
                if (attr != null && !string.IsNullOrEmpty(attr.DisplayName))
                {
                    e.Column.Header = attr.DisplayName;
                }
            }
        }
    }
}

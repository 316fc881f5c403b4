/*
 * Backs the detail view of one logged command. The record is loaded once, then its reply is shown
 * either as text or as an eight-column grid of bytes, hex strings or floats, chosen by
 * CurrentDisplayType. The text form can have semicolons turned into line breaks. Each text and
 * grid form is built lazily on first read and rebuilt only when a new record is loaded. Float
 * number-format choices reach listeners through NumberFormatChanged, and two commands save the
 * reply through a save dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using OSACommunicationAssistant.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace OSACommunicationAssistant.ViewModels
{
    public partial class LogDetailViewModel : ObservableRecipient
    {
        /// <summary>
        /// Record being shown. The parameterless constructor leaves it null, so LoadLog must run
        /// before any member that reads it is bound.
        /// </summary>
        private CommunicationRecordElement _log;
        public string LogHeader => $"记录时间{_log.CreateDate} 指令:{_log.Command}";

        /// <summary>
        /// The format choice only matters in float view. Each change raises NumberFormatChanged and
        /// re-evaluates IsDecimalPlacesEnable.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsDecimalPlacesEnable))]
        private DataDisplayType _selectedDataDisplayType = DataDisplayType.Auto;

        /// <summary>
        /// The offered choices come from DecimalPlacesEnum, which is 1 to 10.
        /// </summary>
        [ObservableProperty]
        private int _selectedDecimalPlaces = 4;

        /// <summary>
        /// Switching the grid mode swaps DataGridItemsSource and re-evaluates the float-only
        /// controls, which are enabled or visible only for Float.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DataGridItemsSource))]
        [NotifyPropertyChangedFor(nameof(IsDataDisplayTypeComboBoxEnable))]
        [NotifyPropertyChangedFor(nameof(IsDecimalPlacesEnable))]
        [NotifyPropertyChangedFor(nameof(IsDataDisplayGroupVisible))]
        public MatrixDisplayType _currentDisplayType = MatrixDisplayType.Decimal;

        public LogDetailViewModel()
        {
        }

        /// <summary>
        /// New Lazy instances are created on every load, so text and grids cached for an earlier
        /// record are dropped. _log is assigned first because the lazy factories read it when they
        /// are first evaluated.
        /// </summary>
        public void LoadLog(CommunicationRecordElement log)
        {
            this._log = log;
            _replyStringWrap = new Lazy<string>(() =>
            {
                // For example, a reply of "1.5;2.5" becomes two lines, and a null or empty reply
                // gives an empty string.
                return !string.IsNullOrEmpty(_log.ReplyString) ? _log.ReplyString.Replace(";", "\n") : string.Empty;
            });
            SetLazyLoadMethods();
        }

        public LogDetailViewModel(CommunicationRecordElement log)
        {
            this._log = log;
            _replyStringWrap = new Lazy<string>(() =>
            {
                return !string.IsNullOrEmpty(_log.ReplyString) ? _log.ReplyString.Replace(";", "\n") : string.Empty;
            });
            SetLazyLoadMethods();
        }

        /// <summary>
        /// True only when the reply's runtime type is exactly byte[].
        /// </summary>
        public bool IsBlockData => _log.Reply.GetType() == typeof(byte[]);

        public string Command => _log.Command;

        /// <summary>
        /// With AutoWrap on, the wrapped text is built on the first read and reused afterwards.
        /// </summary>
        public string ReplyString => !AutoWrap ? _log.ReplyString : ReplyStringWrap;

        private Lazy<string> _replyStringWrap;
        public string ReplyStringWrap => _replyStringWrap.Value;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ReplyString))]
        private bool _autoWrap;

        public IEnumerable<DataDisplayType> DataDisplayTypes => System.Enum.GetValues(typeof(DataDisplayType)).Cast<DataDisplayType>();

        public IEnumerable<int> DecimalPlacesEnum => Enumerable.Range(1, 10);

        /// <summary>
        /// Returns a new settings snapshot on every read, holding the current format and decimal
        /// places.
        /// </summary>
        private DataGridDisplaySetting dataGridDisplaySetting => new DataGridDisplaySetting { DisplayType = SelectedDataDisplayType, DecimalPlaces = SelectedDecimalPlaces };

        public event Action<DataGridDisplaySetting> NumberFormatChanged;

        public Visibility IsDataDisplayGroupVisible => CurrentDisplayType == MatrixDisplayType.Float ? Visibility.Visible : Visibility.Collapsed;

        public bool IsDataDisplayTypeComboBoxEnable => CurrentDisplayType == MatrixDisplayType.Float;

        public bool IsDecimalPlacesEnable => CurrentDisplayType == MatrixDisplayType.Float && (SelectedDataDisplayType == DataDisplayType.ScientificNotation || SelectedDataDisplayType == DataDisplayType.DecimalPoint);

        /// <summary>
        /// ASCII yields null. Each other mode returns its own lazily built row list.
        /// </summary>
        public object DataGridItemsSource => CurrentDisplayType switch
        {
            MatrixDisplayType.ASCII => null,
            MatrixDisplayType.Decimal => MatrixByte,
            MatrixDisplayType.Hex => MatrixHex,
            MatrixDisplayType.Float => MatrixFloat,
            _ => null
        };

        private Lazy<List<DataMatrixLineModel<byte>>> _matrixByte;
        public List<DataMatrixLineModel<byte>> MatrixByte => _matrixByte.Value;

        private Lazy<List<DataMatrixLineModel<float>>> _matrixFloat;
        public List<DataMatrixLineModel<float>> MatrixFloat => _matrixFloat.Value;
        private Lazy<List<DataMatrixLineModel<string>>> _matrixHex;

        public List<DataMatrixLineModel<string>> MatrixHex => _matrixHex.Value;

        /// <summary>
        /// Each matrix is converted from the record on first access only, so switching modes back
        /// and forth converts the reply once per element type.
        /// </summary>
        private void SetLazyLoadMethods()
        {
            _matrixByte = new Lazy<List<DataMatrixLineModel<byte>>>(ReadAs<byte>);
            _matrixFloat = new Lazy<List<DataMatrixLineModel<float>>>(ReadAs<float>);
            _matrixHex = new Lazy<List<DataMatrixLineModel<string>>>(ReadAs<string>);
        }

        /// <summary>
        /// The record supplies a flat array of T, which is packed into rows of eight. For hex, the
        /// element type is string.
        /// </summary>
        private List<DataMatrixLineModel<T>> ReadAs<T>()
        {
            return DataMatrixLineModel<T>.CreateFrom(_log.ReadAs<T>());
        }

        [RelayCommand]
        private void ExportASCIIToFile()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "文本文档|*.txt|所有文件|*.*"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                File.WriteAllText(saveFileDialog.FileName, _log.Reply as string);
            }
        }
        [RelayCommand]
        private void ExportToFile(MatrixDisplayType displayType)
        {
            // Builds a filter of text or binary files first, then all files. The filter only
            // affects the dialog, because the bytes written are the same for every mode.
            var type = displayType == MatrixDisplayType.ASCII ? "文本文档|*.txt" : "二进制文件|*.bin";
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = $"{type}|所有文件|*.*"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                File.WriteAllBytes(saveFileDialog.FileName, _log.Reply as byte[]);
            }
        }

        /// <summary>
        /// Both change handlers notify listeners with a fresh snapshot so the grid can reformat
        /// floats. Equal old and new values raise nothing.
        /// </summary>
        partial void OnSelectedDataDisplayTypeChanged(DataDisplayType oldValue, DataDisplayType newValue)
        {
            if (oldValue != newValue)
            {
                NumberFormatChanged?.Invoke(dataGridDisplaySetting);
            }
        }
        partial void OnSelectedDecimalPlacesChanged(int oldValue, int newValue)
        {
            if (oldValue != newValue)
            {
                NumberFormatChanged?.Invoke(dataGridDisplaySetting);
            }
        }
    }
}

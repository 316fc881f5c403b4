/*
 * Shows the App-level switches as toggles and edits the stored data buffer size. Each toggle click
 * writes straight back to its App property. The buffer size reaches the exe config only when the
 * edit button is pressed.
 */
using Microsoft.Win32;
using OSACommunicationAssistant.Helpers;
using OSACommunicationAssistant.ViewModels;
using System.Configuration;
using System.Windows;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// 应用级相关设定
    /// </summary>
    public partial class AppConfigWindowView : Window
    {
        /// <summary>
        /// Values are read once when the window is built. The verification toggle shows the inverse
        /// of the App flag.
        /// </summary>
        public AppConfigWindowView()
        {
            InitializeComponent();
            eng_toggle.IsChecked = App.IsEngineeringMode;
            man_toggle.IsChecked = App.AllowManualModifyShortcutCommand;
            no_veri_toggle.IsChecked = !App.IsSocketVerificationRequired;
            _textbox_vxi11BufferSize.Text = ConfigurationManager.AppSettings["vxi-11_data_buffer_size"];
        }

        /// <summary>
        /// 不销毁窗口
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Hiding and cancelling keeps this same instance alive so it can be shown again.
            Visibility = Visibility.Hidden;
            e.Cancel = true;
        }

        private void eng_toggle_Click(object sender, RoutedEventArgs e)
        {
            App.IsEngineeringMode = eng_toggle.IsChecked ?? false;
        }

        private void TextBlock_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (App.IsEngineeringMode)
            {
                MessageBox.Show("妥");
            }
        }

        private void man_toggle_Click(object sender, RoutedEventArgs e)
        {
            App.AllowManualModifyShortcutCommand = man_toggle.IsChecked ?? false;
        }

        private void no_veri_toggle_Click(object sender, RoutedEventArgs e)
        {
            // Checked means verification is off, so checked stores false. Unchecked or null stores
            // true.
            App.IsSocketVerificationRequired = no_veri_toggle.IsChecked == false;
        }

        private void vxi11_buffersize_edit_btn_click(object sender, RoutedEventArgs e)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must exist and hold an integer or this throws. For example, with 1024 stored
            // and "abc" in the box, 1024 is written back unchanged.
            var defalutBufferSize = int.Parse(config.AppSettings.Settings["vxi-11_data_buffer_size"].Value);
            int newBufferSize; 
            if (!int.TryParse(_textbox_vxi11BufferSize.Text, out newBufferSize))
            {
                newBufferSize = defalutBufferSize;
            }
            config.AppSettings.Settings["vxi-11_data_buffer_size"].Value = newBufferSize.ToString();
            config.Save(ConfigurationSaveMode.Modified);
            // Refreshing makes later AppSettings reads return the saved value instead of the
            // cached one.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}

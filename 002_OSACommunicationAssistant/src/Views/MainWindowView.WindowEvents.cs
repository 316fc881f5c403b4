/*
 * Main window code-behind that sets the title and the connection panel's view model on load, and
 * ends the whole process when the window closes.
 */
using OSACommunicationAssistant.ViewModels;

using System.Windows;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// MainWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowView : Window
    {
        public MainWindowView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Environment.Exit stops the process at once with code 0. Windows that cancel their own
        /// closing, such as the hidden InfoWindowView, therefore cannot keep it running.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //销毁整个资源
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Gives the connection panel its own new ConnectionViewModel, replacing the DataContext it
        /// would inherit from this window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 更新名称
            this.Title = App.MainWindowName;

            // 设置ConnectionView的DataContext
            _connectionSetupControl.DataContext = new ConnectionViewModel();

        }
    }
}

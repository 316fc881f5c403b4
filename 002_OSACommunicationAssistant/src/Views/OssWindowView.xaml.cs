/*
 * Message window that cancels every close request and collapses instead, keeping the same instance
 * alive to be shown again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// OssWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class OssWindowView : Window
    {
        public OssWindowView()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // 阻止关闭，而是隐藏
            Visibility = Visibility.Collapsed;
            e.Cancel = true;
        }
    }
}

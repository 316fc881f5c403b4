/*
 * Provides one shared info window that is created on first use, then only hidden and shown;
 * closing never destroys it.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// 提示信息窗口，窗口保持存在，仅在调用时显示
    /// </summary>
    public partial class InfoWindowView : Window
    {
        /// <summary>
        /// 唯一实例访问（线程安全）
        /// </summary>
        public static InfoWindowView Instance => _instance.Value;
        /// <summary>
        /// Lazy builds the window on the first read of Instance and, in its default mode, only once
        /// across threads.
        /// </summary>
        private static readonly Lazy<InfoWindowView> _instance = new Lazy<InfoWindowView>(() => new InfoWindowView());

        /// <summary>
        /// 私有构造，不允许外部直接创建
        /// </summary>
        private InfoWindowView()
        {
            InitializeComponent();
            Visibility = Visibility.Collapsed;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            // Cancelling the close and collapsing the window keeps the single instance alive for
            // reuse.
            e.Cancel = true;
        }
    }
    
}

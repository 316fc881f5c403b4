using Microsoft.Win32;
using OSACommunicationAssistant.Views.AttechedProperties;
using OSACommunicationAssistant.Helpers;
using OSACommunicationAssistant.ViewModels;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using static System.Collections.Specialized.BitVector32;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// MainWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowView : Window
    {
    }
}

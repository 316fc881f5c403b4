using DorvaVan.OsaInstantClass;
using DorvaVan.VisaCommunication;
using HandyControl.Data;
using Microsoft.Win32;
using OSACommunicationAssistant.AttachedProperties;
using OSACommunicationAssistant.CustomControl;
using OSACommunicationAssistant.Helpers;
using OSACommunicationAssistant.ViewModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using static System.Collections.Specialized.BitVector32;
using DorvaVan.Helpers;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// MainWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowView : Window
    {
    }
}

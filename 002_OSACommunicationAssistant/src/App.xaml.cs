/*
 * Keeps only one copy of the app running by using a named mutex, starts periodic memory trimming,
 * and sends unhandled UI exceptions to the log and a message box. It also holds process-wide state
 * the views read: engineering and manual-command switches kept only in memory, the socket
 * verification flag saved to the exe config, file paths, save formats and the shared logger. The
 * constructor wires the handlers and creates the default data folder before startup runs.
 */
using OSACommunicationAssistant.Helpers;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace OSACommunicationAssistant
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 程序集名称
        /// </summary>
        internal static readonly string? AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
        /// <summary>
        /// 主窗口名称
        /// </summary>
        internal static readonly string MainWindowName = "OSA通信助手";
        /// <summary>
        /// Held as a field so the owned mutex stays alive while the app runs. Its name is the
        /// assembly name, which is how a second launch finds the first.
        /// </summary>
        internal Mutex? _mutex;

        /// <summary>
        /// A null class name finds the window by its title alone, since WPF names its window classes
        /// itself.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string? windowClassName, string windowTitle);
        /// <summary>
        /// 窗口得到焦点 (another process's window too, which SetFocus cannot reach)
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 工程模式
        /// </summary>
        internal static bool IsEngineeringMode { get; set; } = false;

        /// <summary>
        /// 允许自定义修改命令
        /// </summary>
        internal static bool AllowManualModifyShortcutCommand { get; set; } = false;

        /// <summary>
        /// Read once when the type is initialized. Only the exact text "true" enables it, so a
        /// missing key or any other value means disabled.
        /// </summary>
        private static bool _isSocketVerificationRequired = ConfigurationManager.AppSettings["isSocketVeriRequired"] == "true";
        /// <summary>
        /// 启用服务器类型设备握手验证
        /// </summary>
        internal static bool IsSocketVerificationRequired
        {
            get => _isSocketVerificationRequired;
            set
            {
                // Writing only on a real change avoids rewriting the config file when the same
                // value is assigned again.
                if (value != _isSocketVerificationRequired)
                {
                    _isSocketVerificationRequired = value;
                    var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    // The key must already exist in the config, because the indexer result is used
                    // without a null check.
                    config.AppSettings.Settings["isSocketVeriRequired"].Value = value ? "true" : "false";
                    config.Save(ConfigurationSaveMode.Modified);
                    // Refreshing keeps ConfigurationManager.AppSettings in step with the file for
                    // later reads, such as the settings window's constructor.
                    ConfigurationManager.RefreshSection("appSettings");
                }
            }
        }

        /// <summary>
        /// 字体授权地址
        /// </summary>
        internal static readonly string FontLicenseURL = @"https://opensource.org/license/ofl-1-1";
        /// <summary>
        /// 字体文件路径
        /// </summary>
        internal static readonly string FontFamilyPath = $@"{AppDomain.CurrentDomain.BaseDirectory}Fonts\SourceHanSansCN-Normal2.otf";
        /// <summary>
        /// App程序使用协议
        /// </summary>
        internal static readonly string SoftwareDeclarationPath = $@"{AppDomain.CurrentDomain.BaseDirectory}Licenses\软件使用协议.pdf";
        /// <summary>
        /// 开源许可信息文件
        /// </summary>
        internal static readonly string OssJsonFullPath = $@"{AssemblyName}.Licenses.OSSLicenses.json";
        /// <summary>
        /// 文化
        /// </summary>
        internal static readonly string Culture = "zh-CN";
        /// <summary>
        /// App程序日志记录器
        /// </summary>
        internal static LoggerHelper Logger { get; set; } = LoggerHelper.CreateLogger($@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\{AssemblyName}\logs");
        /// <summary>
        /// 软件数据保存文件名格式
        /// </summary>
        internal static readonly string SaveFileNameFormat = "yyyyMMdd_HHmmss";
        /// <summary>
        /// 软件数据保存文件日期格式
        /// </summary>
        internal static readonly string SaveFileDateFormat = "yyyy/MM/dd";
        /// <summary>
        /// 软件数据保存文件时间格式
        /// </summary>
        internal static readonly string SaveFileTimeFormat = "HH:mm:ss:fffffff";
        /// <summary>
        /// FolderBrowserDialog后默认文件夹目录
        /// </summary>
        internal static string DefaultFolderPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\{AssemblyName}\tests";

        public App()
        {
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            Startup += App_Startup;
            // Created at construction so the folder exists before any view offers it as a default
            // location.
            Directory.CreateDirectory(DefaultFolderPath);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:删除未使用的参数", Justification = "<挂起>")]
        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            // The first process creates and owns the mutex. A later process gets createdNew as
            // false.
            _mutex = new Mutex(true, AssemblyName ?? "", out createdNew);

            if (!createdNew)
            {
                // A second instance tries to focus the existing main window and then exits with
                // code 0, so it never starts the memory-trimming loop below.
                SetForegroundWindow(FindWindow(null, MainWindowName));
                Environment.Exit(0);
            }

            //启用内存清理
            // Each collect-and-trim pass comes ten seconds after the last one.
            new FlushMemoryHelper().Flush(10);
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // A missing file is treated as fatal: it is logged and the process is killed instead
            // of being shown to the user.
            if (e.Exception is FileNotFoundException)
            {
                Logger.ExceptionLog(e.Exception);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            string ex = e.Exception.Message;
            Logger.ExceptionLog(e.Exception);
            ex ??= "";
            MessageBox.Show(ex, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the dispatcher running, so the app goes on after
            // the user dismisses the error box.
            e.Handled = true;
        }
    }
}

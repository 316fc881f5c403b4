/*
 * Limits the address and port text boxes to allowed characters. While the RS232 option is checked,
 * it also watches Windows device-change messages so that ConnectionViewModel refreshes its serial
 * port list when a COM port interface appears or is removed. Checking the option hooks the host
 * window's message loop and registers for interface notifications filtered by
 * GUID_DEVINTERFACE_COMPORT; unchecking removes the hook and the registration.
 */
using OSACommunicationAssistant.ViewModels;

using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// ConnectionView.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectionView : UserControl
    {
        public ConnectionView()
        {
            InitializeComponent();
        }

        //只能输入数字和小数点
        [GeneratedRegex("[^0-9.]")]
        private static partial Regex IPInputRegex();

        //只能输入数字
        [GeneratedRegex("[^0-9]")]
        private static partial Regex PortInputRegex();

        private void TextBoxWithDot_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled blocks the typed text if it holds any character other than 0-9 and
            // the dot. For example, 'a' is dropped while '5' or '.' passes. This limits characters
            // only, not the shape of an address.
            e.Handled = IPInputRegex().IsMatch(e.Text);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = PortInputRegex().IsMatch(e.Text);
        }

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr Handle);

        private static readonly Guid GUID_DEVINTERFACE_COMPORT = new Guid("86E0D1E0-8089-11D0-9CE4-08003E301F73");

        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// First character of the variable-length device name; it makes Marshal.SizeOf include
            /// the name field.
            /// </summary>
            public short dbcc_name;
        }


        /// <summary>
        /// Only arrival and removal-complete broadcasts for the serial interface class trigger
        /// work. The refresh is queued on the dispatcher instead of running inside the hook.
        /// Returning zero with handled left false lets other hooks and the default procedure still
        /// see every message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                int val = wParam.ToInt32();
                if (val == DBT_DEVICEARRIVAL || val == DBT_DEVICEREMOVECOMPLETE)
                {
                    if (IsSerialPortDevice(lParam))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var vm = this.DataContext as ConnectionViewModel;
                            vm?.RefreshSerialPorts();
                        }));
                    }
                }
            }
            return IntPtr.Zero;
        }

        private bool IsSerialPortDevice(IntPtr lParam)
        {
            try
            {
                if (lParam == IntPtr.Zero) return false;
                // The broadcast is read as an interface header, and any failure to read it counts
                // as not a serial port.
                var devInterface = Marshal.PtrToStructure<DEV_BROADCAST_DEVICEINTERFACE>(lParam);
                return devInterface.dbcc_classguid == GUID_DEVINTERFACE_COMPORT;
            }
            catch
            {
                return false;
            }
        }

        private HwndSource _hwndSource;
        private IntPtr _deviceNotification;
        private void RegisterForDeviceNotification(Window window)
        {
            try
            {
                var windowHandle = new WindowInteropHelper(window).Handle;
                var dbcc = new DEV_BROADCAST_DEVICEINTERFACE
                {
                    dbcc_size = Marshal.SizeOf<DEV_BROADCAST_DEVICEINTERFACE>(),
                    dbcc_devicetype = 5, // DBT_DEVTYP_DEVICEINTERFACE
                    dbcc_classguid = GUID_DEVINTERFACE_COMPORT
                };
                // The filter only has to live for the registration call, so its unmanaged copy is
                // freed right after. Flag 0 sends notifications to the window handle.
                IntPtr filter = Marshal.AllocHGlobal(dbcc.dbcc_size);
                Marshal.StructureToPtr(dbcc, filter, false);
                _deviceNotification = RegisterDeviceNotification(windowHandle, filter, 0);
                Marshal.FreeHGlobal(filter);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Each check hooks the window's messages and registers for notifications. It then
        /// refreshes the port list at once, so ports present before the hook are listed too.
        /// </summary>
        private void _rdbRS232_Checked(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                _hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
                _hwndSource?.AddHook(WndProc);

                RegisterForDeviceNotification(window);
            }

            var vm = DataContext as ConnectionViewModel;
            vm.RefreshSerialPorts();
        }

        private void _rdbRS232_Unchecked(object sender, RoutedEventArgs e)
        {
            // After unhooking and unregistering, device messages no longer reach the view model.
            _hwndSource?.RemoveHook(WndProc);
            UnregisterDeviceNotification(_deviceNotification);
        }
    }
}

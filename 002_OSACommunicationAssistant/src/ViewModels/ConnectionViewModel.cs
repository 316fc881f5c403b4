/*
 * Drives the instrument connection screen: it builds connection arguments from the selected
 * transport's fields, hands them to the shared connector service, and mirrors the resulting state
 * into IsConnected, which enables either Connect or Disconnect. The constructor fills the serial
 * port list first and then applies saved settings, because the saved COM port is checked against
 * that list. Background searches fill the network and bus result lists through the UI dispatcher.
 * Picking a search result writes its address back into the fields that ConnectClick reads.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorvaVan;
using DorvaVan.Models;
using DorvaVan.Services;
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace OSACommunicationAssistant.ViewModels
{
    /// <summary>
    /// 连接配置视图模型
    /// </summary>
    internal partial class ConnectionViewModel : ObservableRecipient
    {
        /// <summary>
        /// All connection state lives in this process-wide singleton, so every call below acts on
        /// the same connection.
        /// </summary>
        private ConnectorService Connector { get => ConnectorService.Instance; }

        [ObservableProperty]
        private ObservableCollection<string> _coms = [];

        [ObservableProperty]
        private ObservableCollection<IPEndPoint> _detectedIPList = [];

        [ObservableProperty]
        private ConnectionType _selectedType = ConnectionType.GPIB;

        /// <summary>
        /// Raising change notification here re-evaluates both commands, so exactly one of Connect
        /// and Disconnect is enabled.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConnectClickCommand))]
        [NotifyCanExecuteChangedFor(nameof(DisconnectClickCommand))]
        private bool _isConnected;

        #region --Socket连接方式需要输入的信息--

        [ObservableProperty]
        private string _userName;

        [ObservableProperty]
        private string _password;

        #endregion

        #region --Vxi-11\Socket连接方式需要输入的信息及其配套--

        [ObservableProperty]
        private string _ipAddress;

        [ObservableProperty]
        private string _port;

        #endregion

        #region --GPIB连接方式需要输入的信息--

        [ObservableProperty]
        private string _gpibAddress;

        #endregion

        #region --COM连接方式需要输入的信息，及其相关枚举类型--

        [ObservableProperty]
        private string _com;

        [ObservableProperty]
        private BaudrateType _baudrate;

        /// <summary>
        /// Item sources for the serial option lists, taken straight from the enum values so the
        /// lists always match the cast in ConnectClick.
        /// </summary>
        public Array Baudrates { get => Enum.GetValues(typeof(BaudrateType)); }

        [ObservableProperty]
        private ParityType _parity;

        public Array Parities { get => Enum.GetValues(typeof(ParityType)); }

        [ObservableProperty]
        private HandshakingType _handshaking;

        public Array Handshakings { get => Enum.GetValues(typeof(HandshakingType)); }

        #endregion

        private string SocketAddress { get => IpAddress + "," + Port; }

        private string TmctlAddress
        {
            get => SelectedType switch
            {
                ConnectionType.VXI11 => IpAddress,
                ConnectionType.GPIB => GpibAddress,
                ConnectionType.SerialPort => "",
                ConnectionType.Socket => IpAddress + "," + Port,
                _ => string.Empty,
            };
        }

        [ObservableProperty]
        private string _osaInfo = "";

        /// <summary>
        /// Both search commands share CanSearchDevice, so setting this disables both until the
        /// running search ends.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SearchDeviceCommand))]
        [NotifyCanExecuteChangedFor(nameof(SearchVISADeviceCommand))]
        public bool _isSearching;

        [ObservableProperty]
        private ObservableCollection<string> _detectedNIVISAList = [];

        [ObservableProperty]
        private string? _selectedNIResource;

        [ObservableProperty]
        private IPEndPoint? _selectedIPEndPoint;

        public ConnectionViewModel()
        {
            // Must run before LoadSetupFromConfig, which checks the saved COM name against Coms.
            LoadSerialPorts();
            LoadSetupFromConfig();
        }

        /// <summary>
        /// 加载可用串口列表
        /// </summary>
        private void LoadSerialPorts()
        {
            string[] portNames = SerialPort.GetPortNames();
            if (portNames.Length == 0)
            {
                // The placeholder goes only into Com, not into Coms, so Coms stays empty and
                // LoadSetupFromConfig replaces Com with its own placeholder.
                Com = "没有可用的串口";
                return;
            }

            foreach (string port in portNames)
            {
                _coms.Add(port);
            }
            Com = _coms.FirstOrDefault();
        }

        /// <summary>
        /// 加载之前保存配置在配置文件中的连接方式
        /// </summary>
        private void LoadSetupFromConfig()
        {
            var settings = ConfigurationManager.AppSettings;

            SelectedType = (ConnectionType)Enum.Parse(typeof(ConnectionType), settings["connectionType"] ?? "VXI11");

            // A static setting, so it applies to every VXI-11 connection in the process; a missing
            // or non-numeric value gives 1024.
            DorvaVan.Services.VXI11Connector.TCPReceiveBlockSize = int.TryParse(settings["vxi-11_data_buffer_size"], out int val) ? val : 1024;

            try
            {
                // No fallback here, so a missing ipAddress key leaves IpAddress null.
                IpAddress = settings["ipAddress"];
                UserName = settings["socketUsername"] ?? "anonymous";
                Port = settings["socketPortNum"] ?? "10001";
                Password = settings["socketPassword"] ?? "";
            }
            catch (Exception)
            { 
                throw; // 异常交给外层处理 
            }

            try
            {
                GpibAddress = settings["GpibAddress"] ?? "1";
            }
            catch
            {
                throw; // 异常交给外层处理 
            }

            try
            {
                string comAddress = settings["comAddress"] ?? "COM1";
                // A saved port that is no longer present falls back to the first listed port; with
                // no ports at all, Com asks for manual input and the settings below still load.
                Com = Coms.Contains(comAddress) ? comAddress : Coms.FirstOrDefault() ?? "请手动输入";
                // A missing or unknown name makes TryParse fail, so the fallback is used; a missing
                // comBaudrate gives 9600, and Parity and Handshaking fall back to None and
                // RequestToSend.
                Baudrate = (BaudrateType)(Enum.TryParse(typeof(BaudrateType), settings["comBaudrate"], out var result) ? result : BaudrateType.B9600);
                Parity = (ParityType)(Enum.TryParse(typeof(ParityType), settings["comParity"], out result) ? result : ParityType.None);
                Handshaking = (HandshakingType)(Enum.TryParse(typeof(HandshakingType), settings["comHandshaking"], out result) ? result : HandshakingType.RequestToSend);
            }
            catch
            {
                Com = "请手动输入";
            }
        }

        /// <summary>
        /// 连接
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanConnect))]
        private void ConnectClick()
        {

            // VXI-11 takes its port from _vxi11Port, which is set only when a search result is
            // picked; otherwise it stays 0.
            var connectionArgs = SelectedType switch
            {
                ConnectionType.VXI11 => ConnectionArgs.CreateVXI11(IpAddress, _vxi11Port),
                ConnectionType.GPIB => ConnectionArgs.CreateGPIB(GpibAddress),
                ConnectionType.SerialPort => ConnectionArgs.CreateRS232(Com, (int)Baudrate, Parity.ToString(), Handshaking.ToString()),
                ConnectionType.Socket => ConnectionArgs.CreateSocket(IpAddress, Port, UserName, Password),
                _ => throw new SwitchExpressionException(SelectedType),
            };
            Connector.Connect(connectionArgs);
            _connectedType = SelectedType;

            // Starts true so that every transport except a socket with login depends only on the
            // service's own connected flag.
            bool socketVerification = true;

            if (SelectedType == ConnectionType.Socket)
            {
                if (App.IsSocketVerificationRequired)
                {
                    // Both credentials are read back from connectionArgs, so the login sends
                    // exactly what was passed to CreateSocket.
                    socketVerification = Verification(connectionArgs.SocketUserName, connectionArgs.SocketPassword, SocketVerificationProcedure.AQSeries);
                }
            }

            // A failed login leaves the service connected but IsConnected false, so Connect stays
            // enabled.
            IsConnected = Connector.IsConnected && socketVerification;
        }

        private bool CanConnect => !IsConnected;

        private ConnectionType _connectedType;

        /// <summary>
        /// 验证登录是否成功
        /// </summary>
        /// <returns></returns>
        private bool Verification(string? userName, string? password, SocketVerificationProcedure procedure = SocketVerificationProcedure.AQSeries)
        {
            try
            {
                // The login takes two queries. The first sends OPEN with the quoted user name, for
                // example OPEN "anonymous", and its reply is ignored. The second sends the bare
                // password.
                string command = "OPEN \"" + userName + "\"";
                Connector.Query<string>(command);

                command = password ?? "";
                var result = Connector.Query<string>(command);

                // The login counts as successful only if the second reply contains "ready"; an
                // empty reply or any exception from either query returns false.
                return !string.IsNullOrEmpty(result) && result!.Contains("ready");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanDisconnect))]
        private void DisconnectClick()
        {
            Connector.Disconnect();
            // Reads the flag back from the service instead of setting false, so a disconnect that
            // leaves the service connected keeps Disconnect enabled.
            IsConnected = Connector.IsConnected;
        }

        private bool CanDisconnect => IsConnected;

        /// <summary>
        /// 搜索局域网内可连接的AQ6370D系列
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanSearchDevice))]
        async void SearchDevice()
        {
            DetectedIPList.Clear();

            var localIPList = ConnectorService.GetLocalIP();

            IsSearching = true;

            await Task.Run(() =>
            {
                ConnectorService.SearchVXI(localIPList, detectedDevice =>
                {
                    // SearchVXI reports each device from the worker thread, and Invoke adds it to
                    // the bound collection on the UI thread.
                    Application.Current.Dispatcher.Invoke(() => DetectedIPList.Add(detectedDevice));
                });
            });

            // Runs after the await, back on the calling context, and re-enables both search
            // commands.
            IsSearching = false;
        }

        [RelayCommand(CanExecute = nameof(CanSearchDevice))]
        async void SearchVISADevice()
        {
            DetectedNIVISAList.Clear();

            IsSearching = true;

            await Task.Run(() =>
            {
                var resources = ConnectorService.SearchGPIB();
                
                // The resource list is copied into the bound collection in one dispatcher call
                // after the whole bus search finishes.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DetectedNIVISAList.Clear();
                    foreach (var res in resources)
                    {
                        DetectedNIVISAList.Add(res);
                    }
                });
            });

            IsSearching = false;
        }

        private bool CanSearchDevice => !IsSearching;

        private int _vxi11Port = 0;

        /// <summary>
        /// Runs when a bus search result is selected and copies its numeric address into
        /// GpibAddress, which ConnectClick uses for GPIB.
        /// </summary>
        partial void OnSelectedNIResourceChanged(string? oldValue, string? newValue)
        {
            if (oldValue?.Equals(newValue) == true) return;
            if (newValue == null) return;

            // 示例匹配：GPIB0::7::INSTR
            var match = GPIBAddressPattern().Match(newValue);
            // For "GPIB0::7::INSTR" the group is "7"; a string that does not match the pattern
            // gives an empty group value, so GpibAddress becomes empty.
            GpibAddress = match.Groups["address"].Value;
        }

        partial void OnSelectedIPEndPointChanged(IPEndPoint? oldValue, IPEndPoint? newValue)
        {
            if (oldValue?.Equals(newValue) == true) return;
            if (newValue == null) return;

            // Fills both the address and the port from the picked endpoint; the port is read only
            // by the VXI-11 branch of ConnectClick.
            IpAddress = newValue.Address.ToString();
            _vxi11Port = newValue.Port;
        }

        [GeneratedRegex(@"^GPIB0::(?<address>\d+)::INSTR")]
        private static partial Regex GPIBAddressPattern();

        /// <summary>
        /// 刷新串口列表
        /// </summary>
        public void RefreshSerialPorts()
        {
            // The old selection is saved first because clearing Coms can change Com through the
            // bound selector.
            var originalCom = Com;
            Coms.Clear();

            string[] portNames = SerialPort.GetPortNames();
            if (portNames.Length == 0)
            {
                // Unlike LoadSerialPorts, the placeholder is also added to the list, so the
                // selector has an entry that matches Com.
                Coms.Add("没有可用的串口");
                Com = "没有可用的串口";
                return;
            }

            foreach (string port in portNames)
            {
                Coms.Add(port);
            }

            // Keeps the user's port if it still exists; otherwise it selects the first port.
            if (Coms.Contains(originalCom))
            {
                Com = originalCom;
            }
            else
            {
                Com = Coms.FirstOrDefault();
                if (IsConnected && _connectedType == ConnectionType.SerialPort)
                {
                    // The connected port is gone, so the link is dropped and Connect becomes
                    // enabled again.
                    DisconnectClick();
                }
            }
        }
    }
}

/*
 * Builds a popup window where the user fills in a command's parameters, then reports which command
 * to use. The view model passed to the constructor supplies ParamList. Load turns each entry into
 * a label plus a text box or combo box, bound two-way to the entry's Value. Before the window
 * first appears, the SourceInitialized handler moves it to the mouse position, clamped to the
 * virtual screen. Confirm, confirm-and-send, cancel or losing focus each close it and leave the
 * outcome in ResultCommand (null for cancel and focus loss) and SendCommand.
 */
using OSACommunicationAssistant.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace OSACommunicationAssistant.Views
{
    /// <summary>
    /// CommandSetupPopupView.xaml 的交互逻辑
    /// </summary>
    public partial class CommandSetupPopupView : Window
    {
        /// <summary>
        /// The button handlers set this before Close. The deactivation raised while the window
        /// closes then returns early instead of overwriting their ResultCommand with null.
        /// </summary>
        private bool _isClosing = false; // 标识窗体是否正在关闭
        public string ResultCommand { get; private set; }
        /// <summary>
        /// True only after confirm-and-send. Confirm sets it false, while cancel and deactivation
        /// leave it unchanged.
        /// </summary>
        public bool SendCommand { get; set; }

        public CommandSetupPopupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is set before InitializeComponent so XAML bindings resolve against the view
        /// model as they are created. Load runs afterwards because _paramStackPanel exists only
        /// once InitializeComponent has built the tree.
        /// </summary>
        public CommandSetupPopupView(CommandSetupPopupViewModel vm)
        {
            // 仅传递数据，绑定时间更快
            DataContext = vm;
            InitializeComponent();
            ResizeMode = ResizeMode.NoResize;
            // SourceInitialized fires once the window handle exists but before the window is
            // shown, so the position set there is used on first display.
            SourceInitialized += CommandSetupPopupView_SourceInitialized;
            Load();
        }

        private void CommandSetupPopupView_SourceInitialized(object sender, EventArgs e)
        {
            // 获取鼠标在主窗体上的屏幕坐标
            Point mouseRel = Mouse.GetPosition(Application.Current.MainWindow);
            // PointToScreen gives device pixels; TransformFromDevice turns them into the
            // device-independent units of mouseRel, Left, Top and the virtual screen.
            Point winScreen = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformFromDevice.Transform(Application.Current.MainWindow.PointToScreen(new Point(0, 0)));
            double mouseX = winScreen.X + mouseRel.X;
            double mouseY = winScreen.Y + mouseRel.Y;

            // 虚拟屏幕区域
            double vsLeft = SystemParameters.VirtualScreenLeft;
            double vsTop = SystemParameters.VirtualScreenTop;
            double vsWidth = SystemParameters.VirtualScreenWidth;
            double vsHeight = SystemParameters.VirtualScreenHeight;

            // 窗体尺寸
            double winWidth = this.Width > 0 ? this.Width : this.MinWidth;
            double winHeight = this.Height > 0 ? this.Height : this.MinHeight;

            // Right and bottom are clamped first, then left and top, so a window larger than the
            // virtual screen keeps its top-left corner on screen. Example: with a screen 0 to 1920
            // wide, a window 400 wide and the mouse at x 1800, left becomes 1520.
            double left = mouseX;
            double top = mouseY;

            // 右侧超出
            if (left + winWidth > vsLeft + vsWidth)
                left = vsLeft + vsWidth - winWidth;
            // 下方超出
            if (top + winHeight > vsTop + vsHeight)
                top = vsTop + vsHeight - winHeight;
            // 左侧超出
            if (left < vsLeft)
                left = vsLeft;
            // 上方超出
            if (top < vsTop)
                top = vsTop;

            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = left;
            Top = top;
        }

        private void Load()
        {
            // Assumes DataContext is a CommandSetupPopupViewModel. The parameterless constructor
            // never calls this, so it builds no rows.
            foreach (CommandParam param in (DataContext as CommandSetupPopupViewModel).ParamList)
            {
                Grid paramWriter = CreateParamWriter(param);
                _paramStackPanel.Children.Add(paramWriter);
            }
        }

        /// <summary>
        /// Builds one row, in ParamList order: a 3:7 star grid with the name label on the left and
        /// the input on the right.
        /// </summary>
        private Grid CreateParamWriter(CommandParam param)
        {
            // 创建一个模板
            Grid WriteGrid = new Grid();
            WriteGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            WriteGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(7, GridUnitType.Star) });
            // Making the parameter the row's DataContext lets the relative Value binding below
            // resolve against this CommandParam.
            WriteGrid.DataContext = param;
            WriteGrid.Margin = new Thickness(0, 0, 0, 3);

            // 加入和param绑定的Label
            TextBlock paramLabel = new TextBlock()
            {
                Text = param.Name + " :",
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(paramLabel, 0);
            WriteGrid.Children.Add(paramLabel);

            // Value绑定
            Binding valueBinding = new Binding("Value")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };

            // 加入和Param绑定的TextBox、ComboBox
            if (param.Options.Count > 0)
            {
                // Parameters with options get a combo box whose Text, not SelectedItem, carries
                // the value, so typed text also counts when IsEditable is true.
                ComboBox paramCombo = new ComboBox()
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("ComboBoxExtend"),
                    ToolTip = param.Description,
                    ItemsSource = param.Options,
                    IsEditable = param.IsEditable,
                };
                paramCombo.SetBinding(ComboBox.TextProperty, valueBinding);
                HandyControl.Controls.InfoElement.SetPlaceholder(paramCombo, param.Description);
                Grid.SetColumn(paramCombo, 1);
                WriteGrid.Children.Add(paramCombo);
            }
            else 
            {
                TextBox paramValueTb = new TextBox()
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("TextBoxExtend"),
                    ToolTip = param.Description,
                };
                // The shared binding uses the PropertyChanged trigger, so every keystroke or
                // selection is written into Value at once rather than on losing focus.
                paramValueTb.SetBinding(TextBox.TextProperty, valueBinding);
                HandyControl.Controls.InfoElement.SetPlaceholder(paramValueTb, param.Description);
                Grid.SetColumn(paramValueTb, 1);
                WriteGrid.Children.Add(paramValueTb);
            }

            return WriteGrid;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 获取当前鼠标在屏幕上的绝对坐标
            Point mousePosition = Mouse.GetPosition(null);

            // 阻止窗口自动居中，将位置设为鼠标所在位置
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = mousePosition.X;
            this.Top = mousePosition.Y;
        }

        /// <summary>
        /// Clicking outside the popup closes it as a cancel.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (_isClosing) return; // 已经在关闭
            
            ResultCommand = null;
            this.Close();
        }

        private void Confirm_Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as CommandSetupPopupViewModel;
            ResultCommand = vm.ConfirmedCommand;
            SendCommand = false;
            _isClosing = true; // 标记正在关闭
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            _isClosing = true; // 标记正在关闭
            ResultCommand = null;
            this.Close();
        }

        private void ConfirmAndSend_Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as CommandSetupPopupViewModel;
            ResultCommand = vm.ConfirmedCommand;
            SendCommand = true;
            _isClosing = true; // 标记正在关闭
            this.Close();
        }
    }
}

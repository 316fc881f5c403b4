/*
 * Lets a Button carry two commands and chooses between them on click by the modifier keys held.
 * Setting either attached property hooks Click, and the handler reads both commands from the
 * button each time it fires. Holding Ctrl and Shift together runs the special command, and any
 * other key state runs the regular one. Both commands are executed with a null parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OSACommunicationAssistant.Views.AttechedProperties
{
    /// <summary>
    /// 多命令属性类
    /// </summary>
    class MutiCommandProperty
    {
        // 注册附加属性
        public static readonly DependencyProperty RegularCommandProperty =
            DependencyProperty.RegisterAttached(
                "RegularCommand",
                typeof(ICommand),
                typeof(MutiCommandProperty),
                new PropertyMetadata(null, OnCommandChanged));

        public static readonly DependencyProperty SpecialCommandProperty =
            DependencyProperty.RegisterAttached(
                "SpecialCommand",
                typeof(ICommand),
                typeof(MutiCommandProperty),
                new PropertyMetadata(null, OnCommandChanged));

        // 提供访问附加属性的方法
        public static void SetRegularCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(RegularCommandProperty, value);
        }

        public static ICommand GetRegularCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(RegularCommandProperty);
        }

        public static void SetSpecialCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(SpecialCommandProperty, value);
        }

        public static ICommand GetSpecialCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(SpecialCommandProperty);
        }

        // 当属性改变时的处理逻辑
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Removing before adding keeps exactly one Click handler, even though both properties
            // share this callback and each can change many times. The handler stays attached when
            // the values become null; a click then finds no command and does nothing.
            if (d is Button button)
            {
                // 移除 Click 事件处理程序
                button.Click -= Btn_Click;

                // 重新添加 Click 事件处理程序
                button.Click += Btn_Click;
            }
        }


        private static void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // 检查 Ctrl、Shift 按键是否按下
                bool isCtrlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                // A key on either side counts, so any Ctrl with any Shift qualifies; Ctrl alone or
                // Shift alone goes to the regular command.
                bool isShiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

                // 检查是否满足执行特殊指令的条件
                bool executeSpecialCommand = isCtrlKeyDown && isShiftKeyDown;

                // 根据条件执行相应的指令
                if (executeSpecialCommand)
                {
                    ICommand cmd = GetSpecialCommand(btn);
                    // When the special command is null or cannot execute, nothing runs; the
                    // regular command is not tried in its place.
                    if (cmd != null && cmd.CanExecute(null))
                    {
                        cmd.Execute(null);
                        return;
                    }
                }
                else
                {
                    ICommand cmd = GetRegularCommand(btn);
                    if (cmd != null && cmd.CanExecute(null))
                    {
                        cmd.Execute(null);
                    }
                }
            }
        }
    }
}

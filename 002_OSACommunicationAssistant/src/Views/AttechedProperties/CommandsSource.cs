/*
 * Rebuilds a ToolBar's contents each time an attached sequence of CommonCommand values is
 * assigned. The change callback clears the bar and adds a button group with a log-clearing button,
 * a separator and a bold header. It then adds one button per command. Each command button carries
 * its command object as the parameter and binds to SetCommonCommandCommand on the bar's
 * DataContext. Its tooltip is built from the command text, the description and the parameter
 * descriptions, and colors and the icon font come from application resources looked up while the
 * items are built.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Data;
using OSACommunicationAssistant.Models;
using OSACommunicationAssistant.Models.ShortcutCommands;

namespace OSACommunicationAssistant.Views.AttechedProperties
{
    public class CommandsSource
    {
        // 依赖属性注册
        public static readonly DependencyProperty CommandsSourceProperty =
            DependencyProperty.RegisterAttached(
                "CommandsSource",
                typeof(IEnumerable<CommonCommand>),
                typeof(CommandsSource),
                new PropertyMetadata(null, OnCommandsSourceChanged));

        // 当依赖属性改变时触发
        private static void OnCommandsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property must be set on a ToolBar; on any other element this cast throws
            // InvalidCastException.
            var assistBar = (ToolBar)d;

            // 清空现有items
            assistBar.Items.Clear();

            // 添加基础功能按钮组
            assistBar.Items.Add(CreateFundamentalFunctionButtonGroup());
            // The fixed group, separator and header are added even when the new value is null, so
            // clearing the property leaves only them on the bar.
            assistBar.Items.Add(new Separator() { Margin = new Thickness(5, 0, 5, 0) });
            assistBar.Items.Add(CreateHeaderTextBlock());

            // 添加新项
            if (e.NewValue is IEnumerable<CommonCommand> commandsSource)
            {
                foreach (var command in commandsSource)
                {
                    // 创建绑定
                    var binding = new Binding("SetCommonCommandCommand")
                    {
                        Source = assistBar.DataContext
                    };

                    // 创建控件
                    var tooltip = CreateTooltip(command);
                    var btn = new Button
                    {
                        Content = command.Content,
                        CommandParameter = command,
                        ToolTip = tooltip,
                        Margin = new Thickness(3, 5, 3, 5)
                    };
                    // The binding source is the DataContext captured when the property changed, so
                    // a later DataContext change does not retarget these buttons. The clear
                    // button's binding has no Source and follows the inherited DataContext
                    // instead.
                    btn.SetBinding(Button.CommandProperty, binding);

                    // 将创建好的控件添加到 ToolBar.Items 中
                    assistBar.Items.Add(btn);
                }
            }
        }

        // 创建获取方法和设置方法
        public static IEnumerable<CommonCommand> GetCommandsSource(DependencyObject obj)
        {
            return (IEnumerable<CommonCommand>)obj.GetValue(CommandsSourceProperty);
        }

        public static void SetCommandsSource(DependencyObject obj, IEnumerable<CommonCommand> value)
        {
            obj.SetValue(CommandsSourceProperty, value);
        }


        /// <summary>
        /// 创建标题的TextBlock
        /// </summary>
        /// <returns></returns>
        private static TextBlock CreateHeaderTextBlock()
        {
            // The header brush is applied only when the resource exists; otherwise the text keeps
            // its inherited foreground.
            var textBlock = new TextBlock() { Text = "常用功能", Margin = new Thickness(0,0,10,0), VerticalAlignment = VerticalAlignment.Center, FontWeight = System.Windows.FontWeights.Bold };

            // 动态查找资源
            if (Application.Current.TryFindResource("DarkBackgroundBrush") is Brush headerForegroundBrush)
            {
                textBlock.Foreground = headerForegroundBrush;
            }

            return textBlock;
        }

        /// <summary>
        /// 创建工具提示的TextBlock
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private static TextBlock CreateTooltip(CommonCommand command)
        {
            // 定义资源可能来自不同地方
            TextBlock tooltip = new()
            {
                FontFamily = (FontFamily)Application.Current.FindResource("IconFont"),
            };

            // 添加指令
            tooltip.Inlines.Add(new Run(command.Command)
            {
                Foreground = Application.Current.TryFindResource("TooltipCommandForegroundBrush") as Brush,
                FontWeight = FontWeights.Bold
            });
            // The tooltip is one TextBlock made of inline runs, each followed by a LineBreak: the
            // command text in bold, the description, then one italic line per parameter. The
            // IconFont lookup uses FindResource, which throws when the resource is missing, while
            // the brushes use TryFindResource and fall back to null, leaving the inherited color.
            tooltip.Inlines.Add(new LineBreak());

            // 添加描述
            tooltip.Inlines.Add(new Run(command.Description)
            {
                Foreground = Application.Current.TryFindResource("TooltipDescriptionForegroundBrush") as Brush
            });
            tooltip.Inlines.Add(new LineBreak());

            // Parameter lines come from ShortcutCommandParameterList and appear only when
            // IsParamRequired is true. For commands without parameters, the LineBreak after the
            // description is the last inline.
            if (command.IsParamRequired)
            {
                foreach (var param in command.ShortcutCommandParameterList)
                {
                    tooltip.Inlines.Add(new Run($"{param.Name}: {param.Description}")
                    {
                        Foreground = Application.Current.TryFindResource("TooltipParamForegroundBrush") as Brush,
                        FontStyle = FontStyles.Italic
                    });
                    tooltip.Inlines.Add(new LineBreak());
                }
            }

            return tooltip;
        }

        /// <summary>
        /// 创建基础功能组控件
        /// </summary>
        /// <returns></returns>
        private static HandyControl.Controls.ButtonGroup CreateFundamentalFunctionButtonGroup()
        {
            HandyControl.Controls.ButtonGroup buttonGroup = new()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal
            };

            // 添加清空列表按钮
            var btnClear = new Button
            {
                Content = "清空列表",
                Margin = new Thickness(3, 5, 3, 5),
                Background = Application.Current.TryFindResource("LightBackgroundBrush") as Brush,
                Foreground = Application.Current.TryFindResource("DarkBackgroundBrush") as Brush
            };
            // Without a Source, ClearLogCommand resolves against whatever DataContext the button
            // inherits once it sits inside the ToolBar.
            btnClear.SetBinding(Button.CommandProperty, new Binding("ClearLogCommand"));

            // 将按钮添加到 ButtonGroup.Items 中
            buttonGroup.Items.Add(btnClear);

            return buttonGroup;
        }

    }
}

/*
 * Backs a popup where the user fills in a command's parameters before it is sent. The constructor
 * copies the command text and description. For commands that require parameters, it builds one
 * CommandParam per dictionary entry and subscribes each to OnParamChanged. Every parameter edit
 * rebuilds CommandDisplayStr as a preview, while ConfirmedCommand produces the final text on every
 * read. Both substitute parameter values for the parameter names inside the command text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using OSACommunicationAssistant.Models;

namespace OSACommunicationAssistant.ViewModels
{
    public partial class CommandSetupPopupViewModel : ObservableRecipient
    {
        // 成员列表
        [ObservableProperty]
        private ObservableCollection<CommandParam> _paramList;

        [ObservableProperty]
        private string _description ;

        [ObservableProperty]
        private CommonCommand _command;

        [ObservableProperty]
        private string _commandStr;

        [ObservableProperty]
        private string _commandDisplayStr;

        public CommandSetupPopupViewModel(CommonCommand command)
        {
            // Fields are filled so they are non-null before AnalysisCommand runs; when no
            // parameters are required, ParamList stays this empty collection.
            _paramList = new ObservableCollection<CommandParam>();
            _description = string.Empty;
            _command = command;
            _commandStr = string.Empty;
            _commandDisplayStr = string.Empty;
            // 分析指令内容并填充 ParamList
            AnalysisCommand(command);
        }

        // 分析指令内容的方法
        private void AnalysisCommand(CommonCommand command)
        {
            CommandStr = command.Command;

            Description = command.Description;
            CommandDisplayStr = CommandStr;
            if (command.IsParamRequired)
            {
                // A fresh collection replaces the one from the constructor. A null
                // ShortcutCommandParameterDictionary leaves it empty; otherwise each entry's Value
                // supplies a parameter, and a missing description or options list becomes an empty
                // value.
                ParamList = [];
                // 使用字典的形式来分析指令内容
                var paramDictionary = command.ShortcutCommandParameterDictionary;
                if( paramDictionary is not null)
                {
                    foreach (var param in paramDictionary)
                    {
                        var shortcutParam = param.Value;
                        string name = shortcutParam.Name;
                        string description = shortcutParam.Description ?? string.Empty;
                        List<string> options = shortcutParam.OptionsList ?? new List<string>();
                        bool isEditable = shortcutParam.IsEditable;

                        CommandParam commandParam = new CommandParam(name, description, options, isEditable);
                        // This subscription makes any property change on a parameter, including
                        // Value and Options, refresh the preview.
                        commandParam.PropertyChanged += OnParamChanged;
                        ParamList.Add(commandParam);
                    }
                }
            }
        }
        private void OnParamChanged(object? sender, PropertyChangedEventArgs e)
        {
            var displayCommand = this.CommandStr;
            foreach (var param in this.ParamList)
            {
                // 用参数的值来替换占位符，如果没有值，则用参数名替换
                var optionValue = string.IsNullOrEmpty(param.Value) ? param.Name : param.Value;
                // Replace swaps every occurrence of the name in list order, so later parameters
                // act on text already changed by earlier ones. For example, command text "WL X"
                // with parameter X valued 1550 becomes "WL 1550", and an empty value leaves "X"
                // visible.
                displayCommand = displayCommand.Replace(param.Name, optionValue);
            }
            this.CommandDisplayStr = displayCommand;

        }

        // 生成确定的指令
        public string ConfirmedCommand
        {
            get
            {
                var command = CommandStr;
                foreach (var param in ParamList)
                {
                    // 用参数的值来替换占位符，如果没有值，则用默认值替换
                    var optionValue = string.IsNullOrEmpty(param.Value) ? param.DefaultValue : param.Value;
                    // Unlike the preview, an empty Value falls back to DefaultValue. That is an
                    // empty string unless assigned, so an unfilled placeholder is dropped from the
                    // command.
                    command = command.Replace(param.Name, optionValue);
                }
                return command;
            }
        }
    }

    public partial class CommandParam : ObservableObject
    {
        // 参数名
        public string Name { get; set; }
        // 参数的描述信息
        public string Description { get; set; }
        // 选项列表
        [ObservableProperty]
        private List<string> _options;
        // 是否是可编辑的参数
        public bool IsEditable { get; set; }
        // 当前参数的值
        [ObservableProperty]
        private string _value = string.Empty;

        public string DefaultValue { get; set; } = string.Empty;

        public CommandParam(string name, string description, List<string>? options = null, bool isEditable = false)
        {
            Name = name;
            Description = description;
            // A null options list becomes an empty one, so bindings to Options never see null.
            Options = options ?? new List<string>();
            IsEditable = isEditable;
        }
    }
}

/*
 * Loads preset commands from two local JSON files and links each one's parameter names to
 * parameter definitions. It exposes those presets and a log of sent commands to the view. Sending,
 * resending and picking a preset all lead into Query. Query uses a question mark to decide whether
 * to ask the connector for a reply or just send, then appends a log record. Presets that need
 * parameters open a popup whose result is copied into the input text and can also be sent. The
 * preset list is rebuilt from disk when the view model is built and again in TestConnect.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorvaVan;
using OSACommunicationAssistant.Models;
using OSACommunicationAssistant.Models.ShortcutCommands;
using OSACommunicationAssistant.Views;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Windows;

namespace OSACommunicationAssistant.ViewModels
{
    internal partial class CorresponderViewModel : ObservableRecipient
    {
        /// <summary>
        /// Looked up from ConnectorService.Instance on every access; this view model keeps no
        /// connection of its own.
        /// </summary>
        private ConnectorService Con => ConnectorService.Instance;

        /// <summary>
        /// コマンド送受信結果のログ
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<CommunicationRecordElement> _records = new();
        /// <summary>
        /// コマンド入力欄の文字列
        /// </summary>
        [NotifyCanExecuteChangedFor(nameof(SendCommand))]
        [ObservableProperty]
        private string _commandText;
        /// <summary>
        /// 頻出コマンドリスト
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<CommonCommand> _shortcutCommandsList;

        public CorresponderViewModel()
        {
            // A missing JSON file gives an empty preset list, but malformed JSON throws a
            // JsonException out of the constructor.
            ShortcutCommandsList = ReadShortcutCommandsList();
            OnPropertyChanged(nameof(ShortcutCommandsList));
        }

        private ObservableCollection<CommonCommand> ReadShortcutCommandsList()
        {
            List<ShortcutCommand> shortcutCommands = new List<ShortcutCommand>();
            Dictionary<string, ShortcutCommandParameter> commandParams = new Dictionary<string, ShortcutCommandParameter>();
            // Relative paths resolve against the process's current working directory.
            string shortcutCommandJsonPath = "shortcut_commands.json";
            string parameterJsonPath = "shortcut_parameters.json";

            // 頻出コマンドjsonファイル読み出し
            if (File.Exists(shortcutCommandJsonPath))
                shortcutCommands = JsonSerializer.Deserialize<List<ShortcutCommand>>(File.ReadAllText(shortcutCommandJsonPath)) ?? new List<ShortcutCommand>();
            // パラメータjsonファイル読み出し
            if (File.Exists(parameterJsonPath))
            {
                List<ShortcutCommandParameter> parameters = JsonSerializer.Deserialize<List<ShortcutCommandParameter>>(File.ReadAllText(parameterJsonPath)) ?? new();
                foreach (ShortcutCommandParameter param in parameters)
                {
                    // The indexer is used instead of Add, so a duplicate Name keeps the last
                    // definition instead of throwing.
                    commandParams[param.Name] = param;
                }
            }
            // 頻出コマンドにパラメータを設定
            List<CommonCommand> returnCommands = new();
            foreach (var command in shortcutCommands)
            {
                // Names with no definition are dropped, so ParamList ["A","X"] with only A defined
                // gives [A]. A null ParamList yields a null list, which is passed to CommonCommand
                // as is.
                List<ShortcutCommandParameter>? parameters = command.ParamList?.Select(paramName =>
                {
                    // パラメータファイルに定義がなければ nullを返す
                    if (!commandParams.ContainsKey(paramName))
                        return null;
                    // パラメータ定義を返す
                    return commandParams[paramName];
                })
                 // nullをフィルタ
                 .Where(p => p != null)
                 .ToList();

                returnCommands.Add(new CommonCommand(command, parameters));
            }
            return new ObservableCollection<CommonCommand>(returnCommands);
        }

        /// <summary>
        /// 送受信ログ削除
        /// </summary>
        /// <param name="log">ログ</param>
        [RelayCommand]
        private void DeleteLog(CommunicationRecordElement log)
        {
            // Does nothing if the entry is no longer in the log.
            Records.Remove(log);
        }

        /// <summary>
        /// コマンド送信
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSend))]
        private void Send()
        {
            Query(CommandText);
        }

        /// <summary>
        /// 送信したコマンドを再送信
        /// </summary>
        [RelayCommand]
        private void Resend(CommunicationRecordElement commandElement)
        {
            // Resends the logged text, whatever is in the input box, and is not gated by CanSend.
            Query(commandElement.Command);
        }

        /// <summary>
        /// 文字送信処理
        /// </summary>
        /// <param name="command">送信文字</param>
        private void Query(string command)
        {
            // 照会
            bool query = command.Contains("?");
            // 送受信ログ
            CommunicationRecordElement record = new CommunicationRecordElement(command);
            // Any '?' anywhere marks a query, so "*IDN?" waits for a reply while "FREQ 10" is only
            // sent.
            if (query)
            {
                // 照会なら返信を記録
                record.SetReply(Con.Query(command));
            }
            else
            {
                Con.Send(command);
            }
            // The record is added only after the connector call returns, so a call that throws
            // leaves no log entry.
            Records.Add(record);
        }

        [RelayCommand]
        private void SetCommonCommand(CommonCommand command)
        {
            // Guards against a null command parameter, for example when nothing is selected in the
            // preset list.
            if (command == null)
                return;
            if (!command.IsParamRequired)
            {
                // A preset without parameters is only placed in the input box and is not sent.
                // Setting CommandText re-evaluates SendCommand's CanExecute.
                CommandText = command.Command;
                return;
            }

            CommandSetupPopupViewModel viewModel = new CommandSetupPopupViewModel(command);
            CommandSetupPopupView popup = new CommandSetupPopupView(viewModel);
            // Show is modeless and returns at once, so the result is read in the Closed handler
            // below.
            popup.Show();
            
            popup.Closed += (s, e) =>
            {
                // An empty result, such as a cancelled popup, leaves the input box unchanged.
                if (!string.IsNullOrEmpty(popup.ResultCommand))
                {
                    CommandText = popup.ResultCommand;
                    // Send is called directly rather than through SendCommand, so the non-empty
                    // check above is what stands in for CanSend.
                    if(popup.SendCommand)
                        this.Send();
                }
            };
        }

        /// <summary>
        /// コマンド送信可能判定
        /// </summary>
        private bool CanSend
        {
            get
            {
                // Only null or empty text disables sending, so whitespace-only text can still be
                // sent.
                return !string.IsNullOrEmpty(CommandText);
            }
        }

        /// <summary>
        /// ログ削除
        /// </summary>
        [RelayCommand]
        private void ClearLog()
        {
            Records.Clear();
        }

        /// <summary>
        /// 接続試験
        /// </summary>
        [RelayCommand]
        public void TestConnect()
        {
            // 頻出コマンドリストを再読み込み
            ShortcutCommandsList = ReadShortcutCommandsList();
        }
    }
}

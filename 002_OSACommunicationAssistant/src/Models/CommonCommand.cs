/*
 * Wraps a stored shortcut command together with its parameter definitions. It exposes the
 * command's fields read-only, plus the parameters as a list or as a lookup by name.
 */
using OSACommunicationAssistant.Models.ShortcutCommands;
using System.Collections.Generic;
using System.Linq;

namespace OSACommunicationAssistant.Models
{
    public class CommonCommand
    {
        private readonly ShortcutCommand _shortcutCommand;
        private readonly List<ShortcutCommandParameter> _shortcutCommandParameterList;

        public CommonCommand(ShortcutCommand command, List<ShortcutCommandParameter> paramList)
        {
            _shortcutCommand = command;
            _shortcutCommandParameterList = paramList;
        }
        public string Command => _shortcutCommand.Command;
        public string Content => _shortcutCommand.Content;
        public string Description => _shortcutCommand.Description;
        public bool IsQuery => _shortcutCommand.IsQuery;
        public bool IsParamRequired => _shortcutCommand.IsParamRequired;
        public List<ShortcutCommandParameter> ShortcutCommandParameterList => _shortcutCommandParameterList;
        /// <summary>
        /// Rebuilt on every read. It is null when no list was given, and ToDictionary throws if two
        /// parameters share a name.
        /// </summary>
        public Dictionary<string, ShortcutCommandParameter> ShortcutCommandParameterDictionary => _shortcutCommandParameterList?.ToDictionary(param => param.Name, param => param);
    }
}

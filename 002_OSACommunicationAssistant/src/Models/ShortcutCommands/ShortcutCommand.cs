/*
 * A command template loaded from JSON, whose placeholders in angle brackets name its parameters.
 * The placeholder list is extracted lazily and kept out of serialization.
 */
using System;
using System.Text.Json.Serialization;
using System.Linq;
using System.Text.RegularExpressions;

namespace OSACommunicationAssistant.Models.ShortcutCommands
{
    public class ShortcutCommand
    {
        [JsonIgnore]
        private Lazy<string[]> _paramList;

        public string Content { get; set; }
        public string Description { get; set; }
        public string Command { get; set; }
        public bool IsQuery { get; set; }
        public bool IsParamRequired { get; set; }

        public ShortcutCommand()
        {
            _paramList = new Lazy<string[]>(GetParameterList);
        }
        private string[] GetParameterList()
        {
            // For a command "A <x> B <y>" this yields "<x>" and "<y>", brackets included. Command
            // must be set before the first read.
            return Regex.Matches(Command, @"(?<name><([^>]+)>)").Cast<Match>().Select(match => match.Groups["name"].Value).ToArray();
        }
        [JsonIgnore]
        public string[] ParamList => _paramList.Value;
    }
}

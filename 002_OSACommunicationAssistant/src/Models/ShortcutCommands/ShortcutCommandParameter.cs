/*
 * One parameter definition of a shortcut command. Its allowed values are stored as a single
 * pipe-separated string.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using System;

namespace OSACommunicationAssistant.Models.ShortcutCommands
{
    public class ShortcutCommandParameter
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Options { get; set; }
        public bool IsEditable { get; set; }
        [JsonIgnore]
        public List<string> OptionsList => (Options ?? string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(option => option.Trim()).ToList();
    }
}

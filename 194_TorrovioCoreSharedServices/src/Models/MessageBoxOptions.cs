using System.Collections.Generic;

namespace Torrovio.Core.Shared.Models
{
    /// <summary>
    /// The arguments a message box dialog is opened with.
    /// </summary>
    public class MessageBoxOptions
    {
        public string Header { get; set; }

        public string Message { get; set; }

        public IEnumerable<MessageButtonInfo> Buttons { get; set; }

        public MessageType Type { get; set; }
    }
}

using System;
using System.Text;

namespace Torrovio.Shared.Logging
{
    /// <summary>
    /// Builds the text of one log entry from what the ILogger calls carry: "[category] [subcategory] Type - message".
    /// </summary>
    public static class LogMessageFormatter
    {
        public static string Format(string category, string subcategory, Type source, string message)
        {
            var text = new StringBuilder();
            if (!string.IsNullOrEmpty(category))
            {
                text.Append('[').Append(category).Append("] ");
            }
            if (!string.IsNullOrEmpty(subcategory))
            {
                text.Append('[').Append(subcategory).Append("] ");
            }
            if (source != null)
            {
                text.Append(source.Name).Append(" - ");
            }
            return text.Append(message).ToString();
        }
    }
}

/*
 * Logging section settings: logging is on by default, and an unset AsyncOutput means no override.
 */
using System.ComponentModel;

namespace Torrovio.Shared.Logger.Models
{
    public class LoggingModel
    {
        [DefaultValue(true)]
        public bool Enabled { get; set; } = true;
        public bool? AsyncOutput { get; set; }
    }
}

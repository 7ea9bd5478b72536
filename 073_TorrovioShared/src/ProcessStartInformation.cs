/*
 * Process start options: the window is shown by default, and shell execution is off by default.
 */
namespace Torrovio.Shared
{
    public class ProcessStartInformation
    {
        public bool ShowWindow { get; set; } = true;
        public bool UseShellExecute { get; set; }
    }
}

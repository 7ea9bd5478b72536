/*
 * Defines the dump modes the service works with and the older legacy modes still accepted on the
 * command line. Each member carries a display attribute and a Description. The display attributes
 * supply the text DumpModeConverter shows in the UI, and the setter of DumpOptions.Mode maps each
 * LegacyMode onto a DumpMode.
 */
using Torrovio.Diagnostics.Common;
using System.ComponentModel;

namespace Torrovio.Diagnostics.ProcessService
{
    /// <summary>
    /// Enumeration of all dump types, DumpNow , DumpOnCrash and OnlyCaptureLogs
    /// </summary>
    public enum DumpMode
    {
        [DisplayAttribute("Immediate"), Description("Capture process memory dump immediately.")]
        DumpNow,

        [DisplayAttribute("When Crashing"), Description("Capture process memory dump if and when the selected process crashes.")]
        DumpOnCrash,

        [DisplayAttribute("Log Collection Only"), Description("Capture all logging without process memory dumps.")]
        OnlyCaptureLogs
    }
}

namespace Torrovio.Diagnostics.ProcessService.Legacy
{
    /// <summary>
    /// Legacy memory dump modes accepted from the launch arguments for backwards compatibility
    /// </summary>
    public enum LegacyMode
    {
        /// <summary>
        /// Hang, Crash and Log correspond in order to DumpNow, DumpOnCrash and OnlyCaptureLogs
        /// through the setter of DumpOptions.Mode.
        /// </summary>
        [DisplayAttribute("Hang"), Description("Capture process memory dump for a hang immediately.")]
        Hang,

        [DisplayAttribute("Crash"), Description("Capture process memory dump for a crash.")]
        Crash,

        [DisplayAttribute("Log"), Description("Collect only logs do not capture dump.")]
        Log
    }
}

#nullable enable

namespace RaltaRix.ApplicationFramework.StartMyDay
{
    /// <summary>
    /// The class for the StartMyDay Settings.
    /// </summary>
    public static class StartMyDaySettings
    {
        /// <summary>
        /// Get or set the control status.
        /// </summary>
        public static bool ShowPathColumn { get; set; } = false;


        /// <summary>
        /// Get or set the allow status for the local application.
        /// </summary>
        public static bool AllowLocalApplications { get; set; } = false;


        /// <summary>
        /// Get or set the file location.
        /// </summary>
        public static string? FileLocation { get; set; }
    }
}

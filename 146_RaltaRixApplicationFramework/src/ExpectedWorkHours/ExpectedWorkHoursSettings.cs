namespace RaltaRix.ApplicationFramework.ExpectedWorkHours
{
    /// <summary>
    /// The settings of the expected work hours dialog.
    /// </summary>
    public static class ExpectedWorkHoursSettings
    {
        /// <summary>
        /// Get or set whether the lunch minutes are taken off a day's work hours.
        /// </summary>
        public static bool DeductLunch { get; set; } = false;
    }
}

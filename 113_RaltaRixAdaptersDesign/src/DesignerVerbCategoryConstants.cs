namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   Category names used to group designer verbs.
    /// </summary>
    public static class DesignerVerbCategoryConstants {
        /// <summary>
        /// These are constants, so callers compile the values in and must be rebuilt after a
        /// change.
        /// </summary>
        public const string MATCH_STATES_CATEGORY = "Match States";
        public const string SCREENSHOT_CATEGORY = "ScreenShot";
        public const string XRAY_CATEGORY = "Xray";
        public const string DEBUGGING_CATEGORY = "Debugging";
    }
}

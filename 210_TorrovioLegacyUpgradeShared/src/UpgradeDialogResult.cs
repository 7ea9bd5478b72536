namespace Torrovio.LegacyUpgrade.Shared
{
    /// <summary>
    /// Returned by the upgrade dialog. ProjectPath is the project file the upgrade wrote (null when it failed).
    /// </summary>
    public class UpgradeDialogResult
    {
        public bool Success { get; set; }

        public bool OpenProject { get; set; }

        public string ProjectPath { get; set; }
    }
}

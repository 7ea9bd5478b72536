namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// A message an upgrader reports: an error, or an action performed/required as information.
    /// </summary>
    public class ProjectUpgradeError
    {
        public string Message { get; set; }

        public UpgradeErrorType Type { get; set; }
    }

    /// <summary>
    /// The kind of a <see cref="ProjectUpgradeError"/>; CLI messages come from the command line upgrade.
    /// </summary>
    public enum UpgradeErrorType
    {
        Error,
        Info,
        CLI
    }
}

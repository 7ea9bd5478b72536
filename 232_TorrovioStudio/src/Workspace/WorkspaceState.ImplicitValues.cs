namespace Torrovio.Studio.Workspace
{
    /// <summary>Values that represent WorkspaceState.</summary>
    public enum WorkspaceState
    {
        /// <summary>An enum constant representing the closed option.</summary>
        Closed,

        /// <summary>An enum constant representing the opening option.</summary>
        Opening,

        /// <summary>An enum constant representing the opened option.</summary>
        Opened,
    }
}

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace state that defines state business.
    /// </summary>
    public enum WorkspaceState
    {
        /// <summary>
        /// Closed
        /// </summary>
        Closed = 0,

        /// <summary>
        /// In the process of opening.
        /// </summary>
        Opening,

        /// <summary>
        /// Opened
        /// </summary>
        Opened
    }

}

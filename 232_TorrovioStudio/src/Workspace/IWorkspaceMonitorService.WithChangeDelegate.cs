namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Handler type for the WorkspaceFileChanged event.
    /// </summary>
    public delegate void WorkspaceChangeEventHandler(object sender, WorkspaceChangeEventArgs e);
    /// <summary>
    /// Workspace monitor service
    /// </summary>
    public interface IWorkspaceMonitorService
    {
        /// <summary>
        /// Event to handle file change
        /// </summary>
        event WorkspaceChangeEventHandler WorkspaceFileChanged;

        /// <summary>
        /// Initializes the file monitoring 
        /// </summary>
        /// <param name="workspaceDirectory">Workspace directory</param>
        void BeginMonitoring(string workspaceDirectory);

        /// <summary>
        /// Ends monitoring
        /// </summary>
        void EndMonitoring();

        /// <summary>
        /// Suspend monitoring
        /// </summary>
        void SuspendMonitoring();

        /// <summary>
        /// Resume monitoring
        /// </summary>
        void ResumeMonitoring();
    }
}

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Type of new project
    /// </summary>
    public enum NewProjectType
    {
        /// <summary>
        /// Explicit values; keep them stable when adding members.
        /// </summary>
        NewProject = 0,
        Wizard = 1,
        Application = 2
    }
}

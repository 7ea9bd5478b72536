namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace existing item operations
    /// </summary>
    public interface IWorkspaceExistingItemCreator
    {
        /// <summary>
        /// Add existing file to workspace.
        /// </summary>
        /// <param name="directory">Directory in workspace</param>
        /// <param name="path">Full file path</param>
        /// <param name="name">File name</param>
        /// <param name="generateNewId">Generate new Id for the file content </param>
        /// <param name="includeChildFiles">Include references to child design files. </param>
        /// <returns>Full path of added file</returns>
        string AddExistingFile(string directory, string path, string name, bool generateNewId, bool includeChildFiles);

        /// <summary>
        /// Add existing miscellaneous file to workspace.
        /// </summary>
        /// <param name="directory">Directory in workspace</param>
        /// <param name="path">Full file path</param>
        /// <param name="name">File name</param>
        /// <returns>Full path of added file</returns>
        string AddExistingMiscellaneousFile(string directory, string path, string name);
    }
}

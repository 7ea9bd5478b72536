namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Finds free names for new files, folders and workspaces: the name asked for, or that name with the first
    /// number that makes it unique ("Main.pAutomation", "Main1.pAutomation", ...).
    /// </summary>
    public interface IWorkspacePathService
    {
        /// <summary>
        /// Gets the full path of a new file named <paramref name="name"/> (with its extension) in <paramref name="directory"/>.
        /// </summary>
        string GetNewFilePath(string directory, string name);

        /// <summary>
        /// Gets the full path of a new folder named <paramref name="name"/> in <paramref name="directory"/>.
        /// </summary>
        string GetNewDirectoryPath(string directory, string name);

        /// <summary>
        /// Gets the full path of a new workspace file: <paramref name="directory"/>\Name\Name.torrovioProject.
        /// </summary>
        string GetNewWorkspacePath(string directory, string name);
    }
}

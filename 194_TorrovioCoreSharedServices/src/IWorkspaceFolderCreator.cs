namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Makes a folder of the workspace and returns its path (which may differ from the name asked for).
    /// </summary>
    public interface IWorkspaceFolderCreator
    {
        string CreateFolder(string folderName, string directory);
    }
}

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Checks names of new files, assets and directories; false with the reason when a name cannot be used.
    /// </summary>
    public interface IFileNameValidationService
    {
        bool IsValidFileName(string fileName, string directory, out string errorMessage);

        /// <summary>
        /// As above, for the file of the given id (which may keep its own name).
        /// </summary>
        bool IsValidFileName(string fileName, string directory, string fileId, out string errorMessage);

        bool IsValidAssetName(string assetName, out string errorMessage);

        bool IsValidDirectoryName(string name, string baseDirectory, out string errorMessage);
    }
}

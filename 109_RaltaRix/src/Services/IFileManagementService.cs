namespace RaltaRix.Services
{
    /// <summary>
    /// Deletes or renames files by name, reporting the outcome as a bool.
    /// </summary>
    public interface IFileManagementService
    {
        bool DeleteFile(string fileName);

        bool RenameFile(string oldFileName, string newFileName);
    }
}

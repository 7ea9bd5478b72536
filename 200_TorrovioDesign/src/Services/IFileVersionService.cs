namespace Torrovio.Design.Services
{
    /// <summary>
    /// Reads the version of a file.
    /// </summary>
    public interface IFileVersionService
    {
        string GetVersion(string path);
    }
}

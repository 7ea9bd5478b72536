namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Version information of a workspace file.
    /// </summary>
    public interface IFilePropertiesService
    {
        string GetFileVersion(string path);

        string GetRobotStudioVersion(string path);
    }
}

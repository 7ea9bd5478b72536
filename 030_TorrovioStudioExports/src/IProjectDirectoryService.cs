using Torrovio.Shared;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// The directory service of the project's directories.
    /// </summary>
    public interface IProjectDirectoryService : IDirectoryService
    {
    }
}

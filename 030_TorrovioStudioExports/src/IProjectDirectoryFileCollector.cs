using Torrovio.Core.Shared.Services;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// The directory file collector of the project's directories.
    /// </summary>
    public interface IProjectDirectoryFileCollector : IDirectoryFileCollector
    {
    }
}

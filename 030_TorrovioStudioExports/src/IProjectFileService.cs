using Torrovio.Shared;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// The file service of the project's files.
    /// </summary>
    public interface IProjectFileService : IFileService
    {
    }
}

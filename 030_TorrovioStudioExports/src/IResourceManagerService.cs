using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// The IResourceManagerService interface.
    /// </summary>
    public interface IResourceManagerService
    {
        /// <summary>
        /// Gets the resource manager.
        /// </summary>
        /// <param name="resourceFileName">Name of the resource file.</param>
        /// <returns>IResourceManager instance</returns>
        IResourceManager GetResourceManager(string resourceFileName);

        /// <summary>
        /// Adds the resource manager.
        /// </summary>
        /// <param name="resourceFileName">Name of the resource file.</param>
        /// <param name="resourceManager">The resource manager.</param>
        void AddResourceManager(string resourceFileName, IResourceManager resourceManager);
    }
}

using Torrovio.Shared;
using Torrovio.Shared.Logging;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Marked with ServiceExport(false) so the tool can locate this contract as a service; what the
    /// false argument selects is decided by the attribute's consumer.
    /// </summary>
    [ServiceExport(false)]
    public interface IResourceFactory
    {
        /// <summary>
        /// Creates the workspace resources.
        /// </summary>
        /// <param name="createIfMissing">if set to <c>true</c> [create if missing].</param>
        /// <returns>IWorkspaceResourceManager instance</returns>
        IWorkspaceResourceManager CreateWorkspaceResources(bool createIfMissing);

        /// <summary>
        /// Overload that names the resource file explicitly instead of using the workspace default;
        /// createIfMissing has the same meaning as in the parameterless overload.
        /// </summary>
        IWorkspaceResourceManager CreateWorkspaceResources(string resourceFileName, bool createIfMissing);

        /// <summary>
        /// Creates the specified URI.
        /// </summary>
        /// <param name="diProvider">The di provider.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="name">The name.</param>
        /// <param name="createIfMissing">if set to <c>true</c> [create if missing].</param>
        /// <returns>IResourceManager instance</returns>
        IResourceManager CreateResources(IDIProvider diProvider, string uri, string name, bool createIfMissing);
    }
}

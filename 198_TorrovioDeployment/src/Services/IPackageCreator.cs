using System;
using System.IO;

namespace Torrovio.Deployment.Services
{
    /// <summary>
    /// Interface defines methods needed to create a deployment package.
    /// </summary>
    public interface IPackageCreator : IDisposable
    {
        /// <summary>
        /// Adds file to the Package with specified Id. This method is used when deploying a release.
        /// </summary>
        /// <param name="fileUri">Path of the file already existing in the deployer file system.</param>
        /// <param name="fileId">File Id within the package.</param>
        /// <param name="fileType"></param>
        /// <param name="fileInfo">Additonal file info along with step context if any.</param>
        /// <param name="description"></param>
        void AddFile(string fileUri, string fileId, PackageFileType fileType, PackageCreatorFileInfo fileInfo = null, string description = null);

        /// <summary>
        /// Adds file to the Package at specified path. This method is used when distributing a release.
        /// </summary>
        /// <param name="fileUri">Path of the file already existing in the deployer file system.</param>
        /// <param name="relativePath">Path of the file within the package.</param>
        /// <param name="fileId">File Id within the package.</param>
        /// <param name="fileType"></param>
        /// <param name="fileInfo">Additonal file info along with step context if any.</param>
        /// <param name="description"></param>
        void AddFile(string fileUri, string relativePath, string fileId, PackageFileType fileType, PackageCreatorFileInfo fileInfo = null, string description = null);

        /// <summary>
        /// Adds file to the Package at specified path. This method is used when distributing a release.
        /// </summary>
        /// <param name="stream">Stream containing the file itself.</param>
        /// <param name="relativePath">Path of the file within the package.</param>
        /// <param name="fileType"></param>
        /// <param name="description"></param>
        void AddFile(Stream stream, string relativePath, PackageFileType fileType, string description = null);

        /// <summary>
        /// Adds file to the Package at specified path. This method is used when distributing a release.
        /// </summary>
        /// <param name="fileData">Byte data itself.</param>
        /// <param name="relativePath">Path of the file within the package.</param>
        /// <param name="fileType"></param>
        /// <param name="description"></param>
        void AddFile(byte[] fileData, string relativePath, PackageFileType fileType, string description = null);

        /// <summary>
        /// Set file context Id in file manifest.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="contextId"></param>
        void SetFileContextId(string id, string contextId);

        /// <summary>
        /// Gets the manifest model from the package.
        /// </summary>
        /// <returns></returns>
        PackageManifest GetManifest();
    }
}

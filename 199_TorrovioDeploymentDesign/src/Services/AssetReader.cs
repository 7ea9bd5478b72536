/*
 * Wraps one loaded runtime package and answers manifest, file list and file content queries
 * against it. Initialize must run first: it loads the package through the injected loader into a
 * field that every getter reads. Calling a getter before Initialize, or after Dispose clears that
 * field, dereferences null. Text and binary content can be fetched by relative path or by id. Each
 * getter rejects a null or empty key and returns whatever the package's Try lookup writes to its
 * out value.
 */
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Provides methods to get asset package information.
    /// </summary>
    [Service(typeof(IAssetReader), ServiceType.Transient, SupportedContainers.All)]
	public class AssetReader: IAssetReader, IDisposable, IAssetReaderInitialization
	{
        /// <summary>
        /// Set only by Initialize and cleared by Dispose; every getter reads it without a null
        /// check.
        /// </summary>
        private IRuntimePackage mAssetPackage;
        private readonly IPackageLoader mPackageLoader;

        public AssetReader(IPackageLoader packageLoader)
        {
            mPackageLoader = packageLoader;
        }

        public void Initialize(string assetPackageFile)
        {
            if (string.IsNullOrEmpty(assetPackageFile))
            {
                throw new ArgumentNullException(nameof(assetPackageFile));
            }
            // A false result from the loader becomes an ApplicationException, so a reader that
            // returns from Initialize holds a package.
            if (!mPackageLoader.TryLoadPackage(assetPackageFile, out mAssetPackage))
            {
                throw new ApplicationException("Unable to load asset");
            }
        }

        #region IDisposable implementation
        /// <summary>
        /// Cleanup resources allocated by the asset reader.
        /// </summary>
        public void Dispose()
        {
            if (mAssetPackage != null)
            {
                mAssetPackage.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                mAssetPackage = null;
            }
        }
        #endregion

        public PackageManifest GetManifest()
        {
            return mAssetPackage.GetManifest(true);
        }

        public IEnumerable<string> GetFiles()
        {
            // Projects each manifest entry to its File value, keeping the manifest's order.
            return mAssetPackage.GetManifest(true).Files.Select(f => f.File);
        }

        public string GetFileContents(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            // The lookup's success flag is discarded, so the caller gets only the out value.
            mAssetPackage.TryGetTextContent(relativePath, out var content);
            return content;
        }

        public string GetFileContentsById(string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException(nameof(fileId));
            }
            mAssetPackage.TryGetTextContentById(fileId, out var content);
            return content;
        }

        public byte[] GetFileBytes(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            mAssetPackage.TryGetBinaryContent(relativePath, out byte[] content);
            return content;
        }

        public byte[] GetFileBytesById(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            // The argument is used as a file id here, as in the text getter by id.
            mAssetPackage.TryGetBinaryContentById(relativePath, out byte[] content);
            return content;
        }
    }
}

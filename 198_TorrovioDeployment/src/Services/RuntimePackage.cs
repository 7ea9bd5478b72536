/*
 * Reads files out of an OPC zip package opened read-only over a caller-supplied stream. Initialize
 * must run first: it opens the package, loads and caches the manifest, and indexes the manifest's
 * file entries by Id without regard to case. Path-based getters find a part and return its text,
 * its bytes or a copied memory stream, and the Id-based getters resolve the Id to a relative path
 * through that index and then call them. One lock guards every part read, and Dispose releases the
 * package and its stream.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace Torrovio.Deployment.Services
{
    [Service(typeof(IRuntimePackage), ServiceType.Transient, SupportedContainers.All)]
    public class RuntimePackage : IRuntimePackage, IDisposable, IRuntimePackageInitialize
    {
        /// <summary>
        /// Set on the first Dispose call so later calls return at once.
        /// </summary>
        private bool mDisposing = false;
        private readonly ISerializerService mSerializerService;
        private readonly ILogger mLogger;
        private Package mPackage;
        /// <summary>
        /// Kept so Dispose can release the stream that Initialize took over.
        /// </summary>
        private Stream mPackageStream;
        private PackageManifest mManifest;
        /// <summary>
        /// Maps a manifest file Id to its entry, ignoring case, so "ABC" and "abc" find the same
        /// file; it is filled only in Initialize.
        /// </summary>
        private Dictionary<string, FileManifest> mFileDictionary = new Dictionary<string, FileManifest>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Serializes access to the package parts and the manifest cache, because several threads
        /// may read the same instance.
        /// </summary>
        private readonly object mPackageLock = new object();

        public RuntimePackage(ISerializerService serializerService, ILogger logger)
        {
            mSerializerService = serializerService ?? throw new ArgumentNullException(nameof(serializerService));
            mLogger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Opens the package and builds the Id index; until this runs, path lookups find no part
        /// and Id lookups find nothing.
        /// </summary>
        public void Initialize(string packageName, string packagePath, Stream stream)
        {
            if (string.IsNullOrWhiteSpace(packageName))
                throw new ArgumentNullException(nameof(packageName));
            if (string.IsNullOrWhiteSpace(packagePath))
                throw new ArgumentNullException(nameof(packagePath));
            mPackageStream = stream ?? throw new ArgumentNullException(nameof(stream));
            Name = packageName;
            Uri = packagePath;
            // Read-only access, so no call on this class can change the package.
            mPackage = Package.Open(stream, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // The manifest cache is still empty here, so this reads the manifest part and throws
            // ApplicationException when the package has none.
            mManifest = GetManifest();
            foreach (var f in mManifest.Files)
            {
                // Add throws ArgumentException if two manifest entries share an Id, including Ids
                // that differ only in case, which makes Initialize fail.
                mFileDictionary.Add(f.Id, f);
            }
        }

        public string Name { get; private set; }

        public string Uri { get; private set; }

        /// <summary>
        /// Returns the cached manifest when present; otherwise reads and deserializes the manifest
        /// part and caches it, returning null instead of throwing only when throwIfNotFound is
        /// false.
        /// </summary>
        public PackageManifest GetManifest(bool throwIfNotFound = true)
        {
            lock (mPackageLock)
            {
                if (mManifest != null)
                {
                    return mManifest;
                }
                else
                {
                    var part = GetPart(PackageManifest.FileName);
                    if (part == null)
                    {
                        if (throwIfNotFound)
                        {
                            throw new ApplicationException($"Unable to find {PackageManifest.FileName}");
                        }
                        else
                        {
                            return null;
                        }
                    }
                    var content = GetTextContent(part);
                    // Caching the result means later calls skip the part read and return this same
                    // object.
                    mManifest = mSerializerService.Deserialize<PackageManifest>(content);
                    return mManifest;
                }
            }
        }

        /// <summary>
        /// Reads a whole part as text; a blank path throws, and a path with no matching part
        /// returns false with data null.
        /// </summary>
        public bool TryGetTextContent(string relativePath, out string data)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
                throw new ArgumentNullException(nameof(relativePath));
            lock (mPackageLock)
            {
                var part = GetPart(relativePath);
                if (part == null)
                {
                    data = null;
                    return false;
                }
                else
                {
                    data = GetTextContent(part);
                }
            }
            // Logging happens after the lock is released, so the lock is held only while the part
            // is read.
            mLogger.LogDebug<RuntimePackage>(RuntimeLoggerConsts.DEPLOYMENT, $"Retrieving content. File: '{relativePath}'");
            return true;
        }

        public bool TryGetTextContentById(string fileId, out string data)
        {
            if (string.IsNullOrWhiteSpace(fileId))
                throw new ArgumentNullException(nameof(fileId));
            if (!TryGetFileManifest(fileId, out FileManifest fileManifest))
            {
                data = null;
                return false;
            }
            // The manifest entry's File value is the relative path inside the package.
            return TryGetTextContent(fileManifest.File, out data);
        }

        /// <summary>
        /// Throws ApplicationException when the Id is unknown or its part is missing; a blank Id
        /// throws ArgumentNullException.
        /// </summary>
        public string GetTextContentById(string fileId)
        {
            if (!TryGetTextContentById(fileId, out string data))
            {
                throw new ApplicationException($"No file found for Id: {fileId}");
            }
            return data;
        }

        public bool TryGetBinaryContent(string relativePath, out byte[] data)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
                throw new ArgumentNullException(nameof(relativePath));
            lock (mPackageLock)
            {
                var part = GetPart(relativePath);
                if (part == null)
                {
                    data = null;
                    return false;
                }
                else
                {
                    using (Stream stream = part.GetStream())
                    {
                        // The part stream is read fully into a new array and closed before the
                        // lock is released.
                        data = stream.ToArray();
                    }
                }
            }
            mLogger.LogDebug<RuntimePackage>(RuntimeLoggerConsts.DEPLOYMENT, $"Retrieving content. File: '{relativePath}'");
            return true;
        }

        public bool TryGetBinaryContentById(string fileId, out byte[] data)
        {
            if (string.IsNullOrWhiteSpace(fileId))
                throw new ArgumentNullException(nameof(fileId));
            if (!TryGetFileManifest(fileId, out FileManifest fileManifest))
            {
                data = null;
                return false;
            }
            return TryGetBinaryContent(fileManifest.File, out data);
        }

        /// <summary>
        /// Returns an independent copy of the part in memory, so the caller owns and must dispose
        /// the returned stream, and the package part stays closed.
        /// </summary>
        public bool TryGetStream(string relativePath, out Stream stream)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
                throw new ArgumentNullException(nameof(relativePath));
            lock (mPackageLock)
            {
                var part = GetPart(relativePath);
                if (part == null)
                {
                    stream = null;
                    return false;
                }
                else
                {
                    using (Stream s = part.GetStream())
                    {
                        stream = new MemoryStream();
                        s.CopyTo(stream);
                        // Rewound so the caller reads the copy from its first byte.
                        stream.Position = 0;
                    }
                }
            }
            mLogger.LogDebug<RuntimePackage>(RuntimeLoggerConsts.DEPLOYMENT, $"Retrieving content. File: '{relativePath}'");
            return true;
        }

        public bool TryGetStreamById(string fileId, out Stream stream)
        {
            if (string.IsNullOrWhiteSpace(fileId))
                throw new ArgumentNullException(nameof(fileId));
            if (!TryGetFileManifest(fileId, out FileManifest fileManifest))
            {
                stream = null;
                return false;
            }
            return TryGetStream(fileManifest.File, out stream);
        }

        /// <summary>
        /// Disposes the package before the stream it was opened over, then clears the cached
        /// manifest; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }

            mDisposing = true;

            if (mFileDictionary != null)
            {
                mFileDictionary.Clear();
                mFileDictionary = null;
            }

            if (mPackage != null)
            {
                ((IDisposable)mPackage).Dispose();
                mPackage = null;
            }

            // The stream passed to Initialize is disposed here, so the caller must not use it
            // after this call.
            if (mPackageStream != null)
            {
                mPackageStream.Dispose();
                mPackageStream = null;
            }

            mManifest = null;
        }

        /// <summary>
        /// Returns the part for a relative path, or null when no package is open or no such part
        /// exists.
        /// </summary>
        private PackagePart GetPart(string file)
        {
            PackagePart part = null;

            // Turns a relative path such as "Assets/a.json" into the part URI "/Assets/a.json"; a
            // string that is an absolute URI throws when the relative Uri is built.
            Uri relUri = PackUriHelper.CreatePartUri(new Uri(file, UriKind.Relative));
            if (mPackage != null && mPackage.PartExists(relUri))
            {
                part = mPackage.GetPart(relUri);
            }

            return part;
        }

        /// <summary>
        /// Reads the part with StreamReader, which assumes UTF-8 unless the content starts with a
        /// byte order mark.
        /// </summary>
        private string GetTextContent(PackagePart part)
        {
            string data;
            using (Stream s = part.GetStream())
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(s))
                {
                    data = sr.ReadToEnd();
                }
            }
            return data;
        }

        /// <summary>
        /// A missing Id is logged at information level and reported as false rather than thrown.
        /// </summary>
        private bool TryGetFileManifest(string fileId, out FileManifest fileManifest)
        {
            if (!mFileDictionary.TryGetValue(fileId, out fileManifest))
            {
                mLogger.LogInformation<RuntimePackage>(RuntimeLoggerConsts.DEPLOYMENT, $"{PackageManifest.FileName} does not contain file with Id: {fileId}.");
                return false;
            }
            return true;
        }
    }
}

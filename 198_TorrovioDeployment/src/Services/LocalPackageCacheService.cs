/*
 * Copies a deployed package into a per-user download directory and returns the path that should be
 * loaded. The directory is chosen by the runtime version stored in the package's own manifest.
 * GetUserPackageLocation drives the flow: GetPackageDownloadPath makes a temporary copy in the
 * base download directory, reads that manifest and deletes the copy, and ValidatePackageFiles
 * compares hashes so an existing user copy is overwritten only when it differs. Whenever a step
 * fails, the original deployed path is returned, so callers always get a location.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Deployment;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using System.IO;

namespace Torrovio.Deployment.Services;

[Service(typeof(ILocalPackageCacheService), ServiceType.Factory, SupportedContainers.Runtime | SupportedContainers.Design | SupportedContainers.Service)]
public class LocalPackageCacheService : ILocalPackageCacheService {
    private readonly IRuntimeConfigService mRuntimeConfigService;
    private readonly IHashService mHashService;
    private readonly IFileService mFileService;
    private readonly IDirectoryService mDirectoryService;
    private readonly IRuntimePackageFactory mRuntimePackageFactory;
    private readonly IStreamProviderFactory mStreamProviderFactory;
    private readonly ILogger mLogger;

    public LocalPackageCacheService(IRuntimeConfigService runtimeConfigService,
        IHashService hashService,
        IFileService fileService,
        IDirectoryService directoryService,
        IRuntimePackageFactory runtimePackageFactory,
        IStreamProviderFactory streamProviderFactory,
        ILogger logger) {

        mRuntimeConfigService = runtimeConfigService;
        mHashService = hashService;
        mFileService = fileService;
        mDirectoryService = directoryService;
        mRuntimePackageFactory = runtimePackageFactory;
        mStreamProviderFactory = streamProviderFactory;
        mLogger = logger;
    }

    /// <summary>
    /// Returns either the user-directory copy or, if any step fails or throws, the unchanged
    /// packageLocation. Only a null or whitespace argument throws.
    /// </summary>
    public string GetUserPackageLocation(string packageLocation) {
        if (string.IsNullOrWhiteSpace(packageLocation)) {
            throw new ArgumentNullException(nameof(packageLocation));
        }

        // Starts as the deployed path and is replaced only once the user copy is known to be
        // current.
        var resolvedPackageLocation = packageLocation;
        try {
            var packageDirectoryPath = mFileService.GetDirectoryName(packageLocation);
            var packageName = mFileService.GetFileName(packageLocation);

            if (string.IsNullOrEmpty(packageName)) {
                mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, "Failed to get package file name of the loading package.");

                return resolvedPackageLocation;
            }

            if (string.IsNullOrEmpty(packageDirectoryPath)) {
                mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, "Failed to get directory of the loading package.");

                return resolvedPackageLocation;
            }

            // This call copies the package, opens it and reads its manifest, so it can fail for
            // more than configuration reasons. An empty result means the directory could not be
            // determined.
            var localPackagePathDirectory = GetPackageDownloadPath(packageName, packageLocation);
            if (string.IsNullOrEmpty(localPackagePathDirectory)) {
                mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, "Failed to get the user's download package path directory.");

                return resolvedPackageLocation;
            }

            // A package loaded from inside the target directory is already the user copy, so it is
            // not copied onto itself.
            if (mDirectoryService.IsFileUnderDirectory(packageLocation, localPackagePathDirectory)) {
                mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, "Package is already located within the user's local project directory.");

                return resolvedPackageLocation;
            }

            // Because && short-circuits, CreateDirectory runs only when the directory is missing,
            // and the fallback is taken only if that creation reports failure.
            if (!mDirectoryService.DirectoryExists(localPackagePathDirectory) && !mDirectoryService.CreateDirectory(localPackagePathDirectory)) {
                mLogger.LogWarning<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Failed to create user local project directory. Falling back to deployed package location : {packageLocation}.");

                return resolvedPackageLocation;
            }

            var localPackageDestinationPath = mFileService.CombinePaths(localPackagePathDirectory, packageName);
            if (mFileService.FileExists(localPackageDestinationPath)) {
                // An existing copy is overwritten only when the hashes differ or cannot be
                // compared; a matching copy is reused as is.
                if (!ValidatePackageFiles(packageLocation, localPackageDestinationPath)) {
                    mLogger.LogInformation<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Deployed package is not the same as user directory package. Copying deployed package to user directory. '{resolvedPackageLocation}'.");

                    if (!mFileService.CopyFile(packageLocation, localPackageDestinationPath, /* overwrite */ true)) {
                        mLogger.LogWarning<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Failed to copy deployed package to the following user directory: '{localPackageDestinationPath}'.");

                        return resolvedPackageLocation; //Fall back to the deployed package location
                    }
                }
            }
            else if (!mFileService.CopyFile(packageLocation, localPackageDestinationPath)) {
                mLogger.LogWarning<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Failed to copy deployed package to the following user directory: '{localPackageDestinationPath}'.");

                return resolvedPackageLocation; //Fall back to the deployed package location
            }

            // Reached when the user copy already matched, was refreshed, or was newly created. For
            // example, deploy\Flow.torrovio with download directory U resolves to U\Flow.torrovio.
            resolvedPackageLocation = localPackageDestinationPath;
        }
        catch (Exception exception) {
            // Any exception ends up here and leaves the deployed path as the result, including
            // those thrown by GetPackageDownloadPath or by the file and hash services.
            mLogger.LogError<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, exception, "Error moving package to user's local project directory.");
        }

        return resolvedPackageLocation;
    }

    /// <summary>
    /// Returns true only when both files exist, both read as non-empty byte arrays, and
    /// mHashService.ValidateFiles accepts them. Every other outcome returns false, which the caller
    /// treats as different and answers by copying again.
    /// </summary>
    protected internal bool ValidatePackageFiles(string deployedPackageUri, string userPackageUri) {
        if (string.IsNullOrWhiteSpace(deployedPackageUri)) {
            throw new ArgumentNullException(nameof(deployedPackageUri));
        }

        if (string.IsNullOrWhiteSpace(userPackageUri)) {
            throw new ArgumentNullException(nameof(userPackageUri));
        }

        if(!mFileService.FileExists(deployedPackageUri)) {
            mLogger.LogError<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Deployed package does not exist at '{deployedPackageUri}'.");

            return false;
        }

        if (!mFileService.FileExists(userPackageUri)) {
            mLogger.LogError<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"User package does not exist at '{userPackageUri}'.");

            return false;
        }

        var deployedPackageFileBytes = ReadAllBytes(deployedPackageUri);
        var userPackageFileBytes = ReadAllBytes(userPackageUri);

        // ReadAllBytes returns an empty array on a read error, so an unreadable file and a truly
        // empty file are both treated as a mismatch.
        if (deployedPackageFileBytes.Length == 0 || userPackageFileBytes.Length == 0) {
            mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Failed to read file '{deployedPackageUri}' or '{userPackageUri}' to calculate hash.");

            return false;
        }

        if (mHashService.ValidateFiles(userPackageFileBytes, deployedPackageFileBytes)) {
            mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Hash matches local file '{userPackageUri}'.");

            return true;
        }

        mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Hash does not match local file '{userPackageUri}'.");

        return false;
    }

    /// <summary>
    /// Logs a read exception and turns it into an empty array instead of letting it propagate.
    /// </summary>
    private byte[] ReadAllBytes(string path) {
        try {
            return mFileService.ReadAllBytes(path);
        } catch (Exception exception) {
            mLogger.LogError<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, exception, $"Unable to read file '{path}' to calculate hash.");

            return [];
        }
    }

    /// <summary>
    /// Works out the versioned download directory for a package. It copies the package into the
    /// base download directory, loads it through mRuntimePackageFactory to read RuntimeVersion from
    /// its manifest, and passes that version to mRuntimeConfigService. Each checked failure returns
    /// an empty string; exceptions propagate to the caller.
    /// </summary>
    private string GetPackageDownloadPath(string packageName, string packageUri) {
        var localBasePackageDownloadPath = mRuntimeConfigService.GetPackageDownloadBaseDirectory();

        if (string.IsNullOrEmpty(localBasePackageDownloadPath)) {
            mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, "Unable to get the base package download path.");

            return string.Empty;
        }

        if (!mDirectoryService.DirectoryExists(localBasePackageDownloadPath) && !mDirectoryService.CreateDirectory(localBasePackageDownloadPath)) {
            mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, "Unable create the base package download path.");

            return string.Empty;
        }

        var tempPackageDestinationPath = mFileService.CombinePaths(localBasePackageDownloadPath, packageName);
        // Overwrite is requested only when a file already sits at the temporary path, for example
        // one left by an earlier call for the same package name.
        var isCopySuccess = mFileService.FileExists(tempPackageDestinationPath) ?
            mFileService.CopyFile(packageUri, tempPackageDestinationPath, overwriteDestination: true) :
            mFileService.CopyFile(packageUri, tempPackageDestinationPath);

        if (!isCopySuccess) {
            mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Copying the package to the base package download path failed. Returning an empty string as the download path directory.");

            return string.Empty;
        }

        var packageStreamProvider = mStreamProviderFactory.CreateFileStreamProvider(tempPackageDestinationPath);
        var tempPackageStream = packageStreamProvider.OpenStream();

        var runtimePackage = mRuntimePackageFactory.Create(packageName, tempPackageDestinationPath, tempPackageStream);
        // The stream is closed before DeleteFile so the temporary file is no longer held open
        // while it is removed.
        if (runtimePackage == null) {
            tempPackageStream.Close();

            //Clean up the temporary copy of the package.
            mFileService.DeleteFile(tempPackageDestinationPath);

            mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Failed to create the runtime package for download path directory. Returning an empty string as the download path directory.");

            return string.Empty;
        }

        // The stream stays open until the manifest has been read, and it is closed before the
        // temporary file is deleted.
        var localPackageDownloadPath = mRuntimeConfigService.GetPackageDownloadDirectory(runtimePackage.GetManifest(throwIfNotFound: true).RuntimeVersion);
        tempPackageStream.Close();

        //Clean up temp package
        if (!mFileService.DeleteFile(tempPackageDestinationPath)) {
            // A failed delete is only logged; the computed directory is still returned.
            mLogger.LogDebug<LocalPackageCacheService>(RuntimeLoggerConsts.DEPLOYMENT, $"Failed to delete the temporary package from the base download package path directory.");
        }

        return localPackageDownloadPath;
    }
}

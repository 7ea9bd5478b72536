/*
 * Loads runtime packages from a file path or a caller-supplied stream, and checks whether a
 * package on disk targets the supported runtime. Each path takes the package name from the URI's
 * file name, then passes the name, URI and stream to the runtime package factory. Failures while
 * opening or creating a package are logged under the deployment category and reported as false,
 * while a blank URI or null stream throws before any work starts.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.IO;

namespace Torrovio.Deployment.Services;

/// <summary>
/// Registered as a singleton, so one instance and its readonly dependencies serve every caller.
/// </summary>
[Service(typeof(IPackageLoader), ServiceType.Singleton, SupportedContainers.All)]
public class PackageLoader : IPackageLoader {
    private readonly IStreamProviderFactory mStreamProviderFactory;
    private readonly IRuntimePackageFactory mRuntimePackageFactory;
    private readonly ILogger mLogger;

    public PackageLoader(IStreamProviderFactory streamProviderFactory,
        IRuntimePackageFactory runtimePackageFactory,
        ILogger logger) {

        mStreamProviderFactory = streamProviderFactory;
        mRuntimePackageFactory = runtimePackageFactory;
        mLogger = logger;
    }

    public bool TryLoadPackage(string packageUri, out IRuntimePackage runtimePackage) => TryLoadPackage(packageUri, out runtimePackage, out _);

    public bool TryLoadPackage(string packageUri, out IRuntimePackage runtimePackage, out string error) {
        // This check sits outside the try, so whitespace-only input throws instead of returning
        // false.
        if (string.IsNullOrWhiteSpace(packageUri)) {
            throw new ArgumentNullException(nameof(packageUri));
        }

        error = null;
        try {
            var packageStreamProvider = mStreamProviderFactory.CreateFileStreamProvider(packageUri);
            string packageName = Path.GetFileNameWithoutExtension(packageUri);
            Stream packageStream = packageStreamProvider.OpenStream();

            runtimePackage = mRuntimePackageFactory.Create(packageName, packageUri, packageStream);
        }
        catch (Exception exception) {
            runtimePackage = null;
            // The caller gets only this message; the exception details go to the log alone.
            error = $"Error loading package from '{packageUri}'.";
            mLogger.LogError<PackageLoader>(RuntimeLoggerConsts.DEPLOYMENT, exception, error);

            return false;
        }

        return true;
    }

    /// <summary>
    /// The URI is never opened here; it only supplies the name and is passed to the factory with
    /// the given stream.
    /// </summary>
    public bool TryLoadPackage(Stream stream, string packageUri, out IRuntimePackage runtimePackage) {
        ArgumentNullException.ThrowIfNull(stream);
        if (string.IsNullOrWhiteSpace(packageUri)) {
            throw new ArgumentNullException(nameof(packageUri));
        }

        try {
            // For example, "pkgs/app.pkg" gives the name "app".
            string packageName = Path.GetFileNameWithoutExtension(packageUri);

            runtimePackage = mRuntimePackageFactory.Create(packageName, packageUri, stream);
        }
        catch (Exception exception) {
            runtimePackage = null;
            mLogger.LogError<PackageLoader>(RuntimeLoggerConsts.DEPLOYMENT, exception, "Error loading package.");

            return false;
        }

        return true;
    }

    public bool IsValidPackage(string packageUri) {
        if (string.IsNullOrWhiteSpace(packageUri)) {
            throw new ArgumentNullException(nameof(packageUri));
        }

        try {
            var packageStreamProvider = mStreamProviderFactory.CreateFileStreamProvider(packageUri);
            string packageName = Path.GetFileNameWithoutExtension(packageUri);
            using Stream packageStream = packageStreamProvider.OpenStream();

            // Both the stream and the package are disposed when the method returns, since only the
            // manifest is read.
            using var runtimePackage = mRuntimePackageFactory.Create(packageName, packageUri, packageStream);
            // A missing manifest throws here and ends in the catch, so the method returns false.
            var runtimeVersion = runtimePackage.GetManifest(throwIfNotFound: true).RuntimeVersion;

            // A manifest without a RuntimeVersion makes the left side null, which also gives
            // false.
            return runtimeVersion?.Major == 25; // Return true if the package matches the supported runime.
        }
        catch (Exception exception) {
            mLogger.LogError<PackageLoader>(RuntimeLoggerConsts.DEPLOYMENT, exception, $"Error loading package '{packageUri}'");

            return false;
        }
    }
}

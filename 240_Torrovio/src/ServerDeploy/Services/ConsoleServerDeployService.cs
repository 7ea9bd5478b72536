/*
 * Carries out the console tool's deployment steps using injected file, loader, connection, upload
 * and logging services. Each method logs its progress, returns true or false, and reports the
 * reason through out flags that ServerDeployProgram maps to exit codes. ServerDeployProgram calls
 * them as LoadPackage, VerifyServerSettings, ConnectToServer, Deploy. VerifyServerSettings sets
 * the stored credentials on the connection service before ConnectToServer uses it. Deploy sends a
 * regular package as a binary upload followed by manifest metadata, and sends an asset file
 * through the asset upload service instead.
 */
using System;
using Torrovio.Core.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Environments;

namespace Torrovio.ServerDeploy.Services
{
    /// <inheritdoc cref="IConsoleServerDeployService" />
    public class ConsoleServerDeployService : IConsoleServerDeployService
    {
        private readonly IPackageUploadService mPackageUploadService;
        private readonly IPackageLoader mPackageLoader;
        private readonly IFileService mFileService;
        private readonly IServerConnectionService mServerConnectionService;
        private readonly IConsoleLogger mLogger;
        /// <summary>
        /// Handles both upload and metadata when the package file has the asset extension;
        /// mPackageUploadService handles every other file.
        /// </summary>
        private readonly IAssetUploadService mAssetUploadService;

        #region Constructors

        /// <summary>
        /// Init.
        /// </summary>
        /// <param name="packageUploadService"></param>
        /// <param name="packageLoader"></param>
        /// <param name="fileService"></param>
        /// <param name="serverConnectionService"></param>
        /// <param name="logger"></param>
        /// <param name="assetUploadService"></param>
        public ConsoleServerDeployService(IPackageUploadService packageUploadService,
            IPackageLoader packageLoader,
            IFileService fileService,
            IServerConnectionService serverConnectionService,
            IConsoleLogger logger,
            IAssetUploadService assetUploadService)
        {
            this.mPackageUploadService = packageUploadService;
            this.mPackageLoader = packageLoader;
            this.mFileService = fileService;
            this.mServerConnectionService = serverConnectionService;
            this.mLogger = logger;
            this.mAssetUploadService = assetUploadService;

            // The banner is logged when the service is constructed, before any step writes output.
            this.mLogger.LogInformation("TORROVIO SERVER DEPLOYMENT UTILITY");
        }

        #endregion Constructors

        #region IConsoleServerDeployService Implementation

        /// <inheritdoc cref="IConsoleServerDeployService.VerifyServerSettings(out bool, out bool)" />
        public bool VerifyServerSettings(out bool serverDisabled, out bool noCredentials)
        {
            // Both flags start false, so the flag for a check that was never reached reads false.
            serverDisabled = false;
            noCredentials = false;

            // The enabled check runs first. A disabled server returns before credentials are
            // inspected, so only serverDisabled is set.
            if (!mServerConnectionService.IsServerEnabled)
            {
                mLogger.LogError("Server is not enabled");
                serverDisabled = true;
                return false;
            }

            if (!mServerConnectionService.AreRpaCredentialsAvailable)
            {
                mLogger.LogError("Registration Operator credentials are not available");
                noCredentials = true;
                return false;
            }

            // Reads the stored credentials and sets them on the connection service, which
            // ConnectToServer then relies on. The username is converted from its secure string;
            // the password is passed as read.
            mServerConnectionService.ReadRpaCredentials(out var username, out var password);
            mServerConnectionService.SetServerCredentials(username.FromSecureString(), password);

            mLogger.LogInformation($"Verified server is enabled '{mServerConnectionService.ServerUrl}'");
            mLogger.LogInformation($"Verified Registration Operator credentials exists");

            return true;
        }

        /// <inheritdoc cref="IConsoleServerDeployService.ConnectToServer(out bool)" />
        public bool ConnectToServer(out bool isCredentialError)
        {
            // Passes true to GetEndpoints and forwards its credential-error flag unchanged to the
            // caller.
            if (!mServerConnectionService.GetEndpoints(true, out isCredentialError))
            {
                mLogger.LogError($"Failed to connect to server. Credential error: {isCredentialError}");
                return false;
            }

            mLogger.LogInformation("Successfully connected to server");

            return true;
        }

        /// <inheritdoc cref="IConsoleServerDeployService.LoadPackage(string, out IRuntimePackage, out bool, out bool)" />
        public bool LoadPackage(string packageFile, out IRuntimePackage runtimePackage, out bool fileNotFound, out bool loadError)
        {
            // A blank path throws instead of returning false; in ServerDeployProgram that reaches
            // the catch and exits with -1.
            if (string.IsNullOrWhiteSpace(packageFile))
                throw new ArgumentNullException(nameof(packageFile));

            // Out values are set up front, and runtimePackage stays null on every failure path.
            runtimePackage = null;
            fileNotFound = false;
            loadError = false;

            mLogger.LogInformation($"Loading deployment package file '{packageFile}'...");

            // Checking existence first separates a missing file (fileNotFound) from a file the
            // loader rejects (loadError).
            if (!mFileService.FileExists(packageFile))
            {
                mLogger.LogError($"File does not exist - '{packageFile}'");
                fileNotFound = true;
                return false;
            }

            if (!mPackageLoader.TryLoadPackage(packageFile, out var package))
            {
                mLogger.LogError($"Failed loading file - '{packageFile}'");
                loadError = true;
                return false;
            }

            mLogger.LogInformation("Successfully loaded deployment package file");

            runtimePackage = package;

            return true;
        }

        /// <inheritdoc cref="IConsoleServerDeployService.Deploy(string, IRuntimePackage, string)" />
        public bool Deploy(string packageFile, IRuntimePackage runtimePackage, string comment)
        {
            if (string.IsNullOrWhiteSpace(packageFile))
                throw new ArgumentNullException(nameof(packageFile));

            if (runtimePackage == null)
                throw new ArgumentNullException(nameof(runtimePackage));

            // The manifest supplies the name used in the log line, and the id, version, version
            // history and base version for the regular-package calls.
            PackageManifest manifest = runtimePackage.GetManifest(true);

            mLogger.LogInformation($"Deploying package '{manifest.Name}' to server...");

            // An exact, case-sensitive match against ASSET_EXTENSION selects the asset path; any
            // other extension is uploaded as a regular package.
            var isAsset = mFileService.GetFileExtension(packageFile).Equals(DeploymentConsts.ASSET_EXTENSION);

            // If the binary upload fails, the status code and server response are logged and
            // Deploy returns before any metadata is sent.
            if (!isAsset)
            {
                // Step 1 - Upload package binary/bytes to server
                if (!mPackageUploadService.UploadPackage(packageFile,
                    manifest.Name,
                    DeploymentConsts.PACKAGE_EXTENSION,
                    manifest.Id,
                    manifest.Version.ToString(),
                    null,
                    out var responseJson,
                    out var statusCode))
                {
                    mLogger.LogError($"Failed uploading package binary. Status code '{statusCode}'");
                    mLogger.LogError(responseJson);
                    return false;
                }
            }
            else
            {
                // For assets, only the returned content is logged on failure; the status code is
                // not used.
                if (!mAssetUploadService.UploadPackage(packageFile, out var packageContent, out var statusCode))
                {
                    mLogger.LogError(packageContent);
                    return false;
                }
            }

            mLogger.LogInformation("Successfully uploaded package binary");

            // Metadata is sent only after a successful upload, because every failed upload returns
            // earlier.
            if (!isAsset)
            {
                // Step 2 - Update package metadata
                if (!runtimePackage.TryGetTextContent(EnvironmentConsts.ENVIRONMENTS_FILE, out string environmentsJson))
                    environmentsJson = null;

                // A package without the environments file sends null for it, and a missing
                // BasedOnVersion is also sent as null. Version history is joined with commas, so
                // entries 1.0 and 1.1 become "1.0,1.1".
                if (!mPackageUploadService.UploadPackageMetadata(manifest.Name,
                    manifest.Id,
                    null,
                    manifest.Version.ToString(),
                    comment,
                    string.Join(",", manifest.VersionHistory),
                    manifest.BasedOnVersion?.ToString(),
                    DeploymentConsts.BINARY_TYPE_TORROVIO,
                    environmentsJson,
                    out var responseJson))
                {
                    mLogger.LogError("Failed uploading package metadata.");
                    mLogger.LogError(responseJson);
                    return false;
                }
            }
            else
            {
                // Asset metadata is built from the file path and comment only, not from the
                // manifest.
                if (!mAssetUploadService.UploadMetadata(packageFile, comment, out var responseJson))
                {
                    mLogger.LogError($"Failed to upload package metadata to server. {responseJson}");
                    return false;
                }
            }

            mLogger.LogInformation("Successfully uploaded package metadata");

            mLogger.LogInformation("Server deployment finished.");

            return true;
        }

        #endregion IConsoleServerDeployService Implementation
    }
}

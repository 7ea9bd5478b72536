/*
 * Talks to a Robot Manager server for package work: it uploads a package binary with its config
 * files as a multipart POST, posts package metadata as JSON, and reads asset lists, asset versions
 * and asset binaries back. Endpoint URLs come from a Robot Manager endpoint lookup keyed by names
 * such as "package_GET" and "packageBinary_POST", resolved against the base URL held by
 * WebServiceBase. Upload and metadata calls report failure through out parameters and trace
 * through Diagnostic. The asset calls log through the injected logger and fall back to empty
 * results or false. Asset calls act only while the current server is a Robot Manager, and
 * RefreshServerUrl can switch that server later.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Server.Client.Entities;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Torrovio.Authentication.Configurations;
using ServerType = Torrovio.RaltaRix.Configuration.ServerType;

namespace RaltaRix.Server.Client.Services
{
    [Torrovio.RaltaRix.Service(typeof(IPackageServerClient), Torrovio.RaltaRix.ServiceType.Transient, Torrovio.RaltaRix.SupportedContainers.RoboticStudio)]
    public class PackageServerClient : WebServiceBase, IPackageServerClient
    {
        #region Constants

        // The constant used to name the robot package file parameter in the POST HTTP request.
        private const string PACKAGE_FILE_PARAM_NAME = "PackageFile";

        // The constant used to name the config file parameter in the POST HTTP request.
        private const string CONFIG_FILE_PARAM_NAME = "ConfigFile";

        // The extension applied to files when sent as multipart data in a POST HTTP request.
        private const string CONFIG_FILE_EXTENSION = ".config";

        // The json field containing assets in the response of robot manager package api.
        private const string ASSETS_JSON_FIELD_NAME = "assets";

        // The json field containing asset versions in the response of robot manager package api.
        private const string ASSETS_VERSIONS_JSON_FIELD_NAME = "assetVersions";

        // The robotic studio base versions sent when requesting asset versions.
        private const string SUPPORTED_ROBOTIC_STUDIO_VERSIONS = "22.1,25.1";

        #endregion Constants
        #region Private Data Members

        /// <summary>
        /// Used only by the asset download, which decides whether the binary has to be fetched
        /// again or can come from the cache.
        /// </summary>
        private readonly IWebCacheService mWebCacheService;
        /// <summary>
        /// Supplies the directory-name and file-existence checks around an asset download.
        /// </summary>
        private readonly Torrovio.Shared.IFileService mFileService;
        /// <summary>
        /// Logger for the asset methods only; deploy and metadata calls trace through the static
        /// Diagnostic class instead.
        /// </summary>
        private readonly Torrovio.Shared.ILogger mLogger;
        /// <summary>
        /// Resolves named Robot Manager endpoints for the asset calls and the SupportAssets check;
        /// deploy and metadata resolve through RobotManagerEndpointHelper directly.
        /// </summary>
        private readonly IRobotManagerEndpointsService mRobotManagerEndpointsService;
        /// <summary>
        /// Turns the JSON arrays cut out of asset responses into PackageAsset and
        /// PackageAssetVersion lists.
        /// </summary>
        private readonly Torrovio.Shared.ISerializerService mSerializerService;

        #endregion Private Data Members
        #region Constructors

        /// <summary>
        ///  CTOR - Used by IoC Container for DI 
        /// </summary>
        /// <param name="server">The RaltaRix Server to retrieve the package from</param>
        /// <param name="webCacheService">The IWebCacheService instance.</param>
        /// <param name="fileService">The IFileService instance.</param>
        /// <param name="logger">The ILogger instance.</param>
        /// <param name="robotManagerEndpointsService">The IRobotManagerEndpointsService instance.</param>
        /// <param name="serializerService">The ISerializerService instance.</param>
        public PackageServerClient(
            ServerType server, 
            IWebCacheService webCacheService,
            Torrovio.Shared.IFileService fileService,
            Torrovio.Shared.ILogger logger,
            IRobotManagerEndpointsService robotManagerEndpointsService,
            Torrovio.Shared.ISerializerService serializerService)
            : base(server)
        {
            // Only the base class uses the server argument; this constructor stores the injected
            // services just as the one without a server does.
            mWebCacheService = webCacheService;
            mFileService = fileService;
            mLogger = logger;
            mRobotManagerEndpointsService = robotManagerEndpointsService;
            mSerializerService = serializerService;
        }

        /// <summary>
        ///  CTOR - Used by IoC Container for DI 
        /// </summary>
        /// <param name="webCacheService">The IWebCacheService instance.</param>
        /// <param name="fileService">The IFileService instance.</param>
        /// <param name="logger">The ILogger instance.</param>
        /// <param name="robotManagerEndpointsService">The IRobotManagerEndpointsService instance.</param>
        /// <param name="serializerService">The ISerializerService instance.</param>
        public PackageServerClient(
            IWebCacheService webCacheService,
            Torrovio.Shared.IFileService fileService,
            Torrovio.Shared.ILogger logger,
            IRobotManagerEndpointsService robotManagerEndpointsService,
            Torrovio.Shared.ISerializerService serializerService)
            : base(RaltaRixServerHelper.GetEnabledAuthenticationServer())
        {
            // The server here is whichever authentication server is enabled when the instance is
            // built; RefreshServerUrl() picks it again later.
            mWebCacheService = webCacheService;
            mFileService = fileService;
            mLogger = logger;
            mRobotManagerEndpointsService = robotManagerEndpointsService;
            mSerializerService = serializerService;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Deploys the specified binary to a Robot Manager and saves it as a package.
        /// </summary>
        /// <param name="packageName">The name of the package to deploy.</param>
        /// <param name="packageExtension">The extension of the package to deploy.</param>
        /// <param name="packageId">The unique id of the package being deployed.</param>
        /// <param name="packageVersion">The packageVersion of the package being deployed.</param>
        /// <param name="packageBinary">The binary content of the package being deployed.</param>
        /// <param name="exception">An exception that contains the there were errors in the sending the binary.</param>
        /// <param name="errorMessage">A message indicating why there was an error during package upload.</param>
        /// <param name="statusCode">The numeric http status code related to the error.</param>
        /// <param name="configFiles">The dictionary of config files attached to the request.</param>
        /// <param name="assetParams">The dictionary of parameters to pass to upload endpoint.</param>
        /// <returns>A flag indicating whether the sending of the file was deployed correctly.</returns>
        public bool DeployPackageToRobotManager(
            string packageName,
            string packageExtension,
            string packageId,
            string packageVersion,
            byte[] packageBinary,
            NameValueCollection configFiles,
            IDictionary<string, string> assetParams,
            out Exception exception,
            out string errorMessage,
            out int statusCode)
        {
            // Defaults seen by the caller when the method returns before any request: no
            // exception, empty message, and -1 as the status code because no HTTP response exists
            // yet.
            exception = null;
            errorMessage = string.Empty;
            statusCode = -1;

            // A null binary returns false with errorMessage still empty and statusCode still -1,
            // so callers can tell it apart from a server rejection.
            if (packageBinary == null)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(DeployPackageToRobotManager)}: Package Binary is null. Cannot upload package.");

                return false;
            }

            // The endpoint lookup and placeholder replacement run before the try block, so an
            // exception from them reaches the caller instead of filling the out parameters.
            string packageDeploymentEndpoint = RobotManagerEndpointHelper.GetEndpoint(mFormattedBaseUrl, "packageBinary_POST", true);
            // Only the text after the first hyphen of packageId goes into the URL: "pkg-42"
            // becomes "42", "a-b-c" becomes "b-c", and an id with no hyphen stays whole because
            // IndexOf returns -1 and Substring(0) is used.
            packageDeploymentEndpoint = packageDeploymentEndpoint
                                            .Replace("{packageId}", packageId.Substring(packageId.IndexOf('-') + 1))
                                            .Replace("{packageVersion}", packageVersion);
            
            string packageUploadPath = RESTClient.UrlCombine(mFormattedBaseUrl, packageDeploymentEndpoint);

            try
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(DeployPackageToRobotManager)}: Executing request '{packageUploadPath}'.");

                // Headers start with the robotic studio version and the authenticated header, and
                // each assetParams pair is then added as a plain header rather than a form field.
                var customHeaders = GenerateHeaders();

                if (assetParams != null)
                {
                    foreach (KeyValuePair<string, string> pair in assetParams)
                    {
                        customHeaders.AddPlain(pair.Key, pair.Value);
                    }
                }

                // The binary goes under the "PackageFile" field named packageName plus
                // packageExtension, and each config file under "ConfigFile" with the ".config"
                // extension; the last argument is true only when the configured authentication
                // type is Kerberos.
                var response = RESTTransfer.ExecuteUploadRequestToPackageServer(
                                packageUploadPath,
                                mProxyUri,
                                "application/json",
                                PACKAGE_FILE_PARAM_NAME,
                                packageName + packageExtension,
                                packageBinary,
                                CONFIG_FILE_PARAM_NAME,
                                CONFIG_FILE_EXTENSION,
                                configFiles,
                                customHeaders,
                                RaltaRixServerHelper.AuthenticationType == RaltaRix.Server.Configuration.AuthenticationType.Kerberos);

                // The response is logged before its status is checked, so failed uploads are
                // logged as well.
                LogWebResponse(packageUploadPath, response);

                // The status code is recorded for every response, success included, so a caught
                // exception after this point still leaves the real code in the out parameter.
                statusCode = (int)response.StatusCode;

                //An error, possibly genuine, occurred while performing the request using the configured proxy.  Use the same error code as the server client returns.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // On failure the body is read as the error text with surrounding double quotes
                    // trimmed, so a JSON string body "\"Invalid id\"" becomes Invalid id.
                    using (StreamReader reader = new StreamReader(response.Content))
                    {
                        errorMessage = reader.ReadToEnd().Trim('"');
                    }

                    // The fixed messages below apply only when the server sent an empty body; any
                    // text from the server is kept as it is.
                    if (String.IsNullOrEmpty(errorMessage))
                    {
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.NotFound:
                                errorMessage = "The Robot Manager configured in the CommonConfig.xml does not support the package server feature.";
                                break;

                            // 422 is cast from its number and matched with the other codes in the
                            // same switch.
                            case (HttpStatusCode)422: // Unprocessable Entity
                                errorMessage = "There was a problem saving your deployment package to the Package Server. Please refer to the logs on the Package Server for details.";
                                break;

                            case HttpStatusCode.InternalServerError:
                                errorMessage = "An internal server error has occurred on the Package Server. Please refer to the logs on the Package Server for details.";
                                break;

                            default:
                                errorMessage = "Unexpected error has occurred on the Package Server. Please refer to the logs on the Package Server for details.";
                                break;
                        }
                    }

                    // The trace carries both the message and the status name, even when the
                    // message came from the switch above.
                    Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(DeployPackageToRobotManager)}: {errorMessage} StatusCode: {response.StatusCode}");

                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from building headers, sending or reading the response ends here;
                // its message becomes errorMessage and statusCode keeps whatever was set before
                // the throw.
                exception = ex;
                errorMessage = ex.Message;

                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(DeployPackageToRobotManager)}: Error uploading package to Package Server.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // Reached only when the status is exactly 200; every other code, other 2xx codes
            // included, returns false above.
            return true;
        }

        /// <summary>
        /// Sends a request for details of a package to the Robot Manager designated in the common config.
        /// </summary>
        /// <param name="requestBody">A package meta data request instance.</param>
        /// <param name="exception">An exception that contains the there were errors in the sending the binary.</param>
        /// <param name="errorMessage">A message indicating why there was an error during package upload.</param>
        /// <param name="statusCode">The numeric http status code related to the error.</param>
        /// <returns>A flag indicating whether the sending of the metadata was successful.</returns>
        public bool SendPackageMetadataToRobotManager(IPackageMetadataRequest requestBody, out Exception exception, out string errorMessage, out int statusCode)
        {
            // statusCode starts at 200 and only changes on a non-OK response or an exception, so a
            // successful call reports 200.
            exception = null;
            errorMessage = String.Empty;
            statusCode = (int)HttpStatusCode.OK;

            try
            {
                // Serialization, endpoint lookup and the POST all happen in SendMetadataRequest;
                // its exceptions are caught below.
                var response = SendMetadataRequest(requestBody);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // Set only for a non-OK response, so a failed call with a response carries the
                    // server's real code.
                    statusCode = (int)response.StatusCode;

                    using (StreamReader reader = new StreamReader(response.Content))
                    {
                        // The body, quotes trimmed, is the first source of the error text, as in
                        // the deploy path.
                        errorMessage = reader.ReadToEnd().Trim('"');
                    }

                    // An empty body falls back to the exception held on the response, when there
                    // is one; otherwise errorMessage stays empty.
                    if (String.IsNullOrEmpty(errorMessage) && response.Exception != null)
                    {
                        errorMessage = response.Exception.Message;
                    }

                    Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(SendPackageMetadataToRobotManager)}: {errorMessage}");

                    return false;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                errorMessage = ex.Message;
                // -1 marks a failure where no usable response was obtained, matching the deploy
                // method's convention.
                statusCode = -1;

                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(SendPackageMetadataToRobotManager)}: Error publishing package metadata to Robot Manager.");
                Diagnostic.PublishException(ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a package metadata request.
        /// </summary>
        /// <param name="packageName">Package name.</param>
        /// <param name="packageId">Package display name.</param>
        /// <param name="packageType">Package type.</param>
        /// <param name="packageVersion">Package version.</param>
        /// <param name="roboticStudioVersion">Robotic Studio version to target.</param>
        /// <param name="comment">Package comment.</param>
        /// <param name="packageDeploymentHistory">Deployment history.</param>
        /// <param name="basedOnVersion">Based on version.</param>
        /// <param name="packageBinaryType">Binary type (32|64).</param>
        /// <returns>A IPackageMetadataRequest instance.</returns>
        public IPackageMetadataRequest CreatePackageMetadataRequest(
            string packageName,
            string packageId,
            string packageType,
            string packageVersion,
            string roboticStudioVersion,
            string comment,
            string packageDeploymentHistory,
            string basedOnVersion,
            string packageBinaryType)
        {
            // Whitespace-only values count as missing and throw ArgumentNullException like null
            // does; packageType, comment, deployment history and basedOnVersion are not checked
            // and may be null.
            if (String.IsNullOrWhiteSpace(packageName))
            {
                throw new ArgumentNullException(nameof(packageName));
            }

            if (String.IsNullOrWhiteSpace(packageId))
            {
                throw new ArgumentNullException(nameof(packageId));
            }

            if (String.IsNullOrWhiteSpace(packageVersion))
            {
                throw new ArgumentNullException(nameof(packageVersion));
            }

            if (String.IsNullOrWhiteSpace(roboticStudioVersion))
            {
                throw new ArgumentNullException(nameof(roboticStudioVersion));
            }

            if (String.IsNullOrWhiteSpace(packageBinaryType))
            {
                throw new ArgumentNullException(nameof(packageBinaryType));
            }

            // packageId is cut after its first hyphen the same way as the deploy URL, so the
            // metadata and the uploaded binary refer to the same id.
            return new PackageMetadataRequest(
                packageName, 
                packageId.Substring(packageId.IndexOf('-') + 1), 
                packageVersion,
                packageType,
                roboticStudioVersion,
                comment,
                packageDeploymentHistory,
                basedOnVersion,
                packageBinaryType);
        }

        /// <summary>
        /// Refreshes the server URL that is being used by the Package server client.
        /// </summary>
        public void RefreshServerUrl()
        {
            // Looks up the currently enabled authentication server on each call, so changes made
            // since construction are picked up.
            base.RefreshServerUrl(RaltaRixServerHelper.GetEnabledAuthenticationServer());
        }

        /// <summary>
        /// Refreshes the server URL that is being used by the Package server client.
        /// </summary>
        public void RefreshServerUrl(ServerType serverType)
        {
            // The cast to a nullable ServerType selects the base overload that takes a
            // ServerType?.
            base.RefreshServerUrl((ServerType?)serverType);
        }

        /// <summary>
        /// Gets the assets using robot studio version and asset type.
        /// </summary>
        /// <param name="robotStudioVersions">The list of robot studio versions.</param>
        /// <param name="assetType">The asset type.</param>
        /// <returns> The list of assets matching the params.</returns>
        public IEnumerable<PackageAsset> GetAssets(IEnumerable<string> robotStudioVersions, string assetType)
        {
            // A null list throws; an empty list is accepted and yields an empty
            // robotic_studio_base_version value in the query.
            if (robotStudioVersions == null)
            {
                throw new ArgumentNullException(nameof(robotStudioVersions));
            }

            if (String.IsNullOrWhiteSpace(assetType))
            {
                throw new ArgumentNullException(nameof(assetType));
            }

            // For any server other than a Robot Manager, and for a failed call, the result is an
            // empty list, so callers cannot tell "no assets" from an error.
            if (mServer == ServerType.RobotManager)
            {
                if (GetAssetsFromRobotManager(robotStudioVersions, assetType, out IEnumerable<PackageAsset> assetsList))
                {
                    return assetsList;
                }
            }

            return new List<PackageAsset>();
        }

        /// <summary>
        /// Gets assets versions using package id,  and asset type.
        /// </summary>
        /// <param name="packageId">The unique identifier for the package.</param>
        /// <param name="assetType">The asset type.</param>
        /// <returns>The list of asset versions. </returns>
        public IEnumerable<PackageAssetVersion> GetAssetVersions(string packageId, string assetType)
        {
            // Both arguments must hold non-whitespace text; versions are always requested for the
            // fixed "22.1,25.1" base versions, not a caller-supplied list.
            if (String.IsNullOrWhiteSpace(packageId))
            {
                throw new ArgumentNullException(nameof(packageId));
            }

            if (String.IsNullOrWhiteSpace(assetType))
            {
                throw new ArgumentNullException(nameof(assetType));
            }

            // Non-Robot Manager servers and failed requests both give an empty list.
            if (mServer == ServerType.RobotManager)
            {
                if (GetAssetVersionsFromRobotManager(packageId, assetType, out IEnumerable<PackageAssetVersion> assetVersionsList))
                {
                    return assetVersionsList;
                }
            }

            return new List<PackageAssetVersion>();
        }

        /// <summary>
        /// Downloads the asset to specific filepath using package id, version and package filename.
        /// </summary>
        /// <param name="packageId">The unique identifier for the package.</param>
        /// <param name="packageVersion">The package version.</param>
        /// <param name="packageFileName">The file path to download.</param>
        /// <param name="assetType">The asset type.</param>
        /// <returns>A flag indicating whether the download is successful.</returns>
        public bool DownloadAsset(string packageId, string packageVersion, string packageFileName, string assetType)
        {
            // All four arguments are required; whitespace-only values throw just as null does.
            if (String.IsNullOrWhiteSpace(packageId))
            {
                throw new ArgumentNullException(nameof(packageId));
            }

            if (String.IsNullOrWhiteSpace(packageVersion))
            {
                throw new ArgumentNullException(nameof(packageVersion));
            }

            if (String.IsNullOrWhiteSpace(packageFileName))
            {
                throw new ArgumentNullException(nameof(packageFileName));
            }

            if (String.IsNullOrWhiteSpace(assetType))
            {
                throw new ArgumentNullException(nameof(assetType));
            }

            // The && short-circuits, so no directory or network work happens unless the server is
            // a Robot Manager; this also means mServer is non-null when the download reads
            // mServer.Value.
            return mServer == ServerType.RobotManager && DownloadAssetFromRobotManager(packageId, packageVersion, packageFileName, assetType);
        }

        /// <summary>
        /// To determine the server supports the asset feature or not.
        /// </summary>
        /// <returns>A flag indicating whether the server supports the asset.</returns>
        public bool SupportAssets()
        {
            // Checks the cached endpoint list only; refreshIfNotFound is left false, so a missing
            // "package_GET" endpoint does not trigger re-authentication here.
            return mServer == ServerType.RobotManager && mRobotManagerEndpointsService.HasEndPoint(mFormattedBaseUrl, "package_GET");
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Sends a request for product version details to the designated server.
        /// </summary>
        /// <param name="requestBody">The details of the product version being requested.</param>
        /// <returns>The response from the request.</returns>
        private IHttpWebResponse SendMetadataRequest(IPackageMetadataRequest requestBody)
        {
            // Properties that are null on the request are left out of the JSON body instead of
            // being sent as null.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            string data = JsonConvert.SerializeObject(requestBody, settings);

            // "package_POST" is tried without throwing, and if it is not found the general
            // "package" endpoint is used, which throws when that one is missing too.
            string url = RobotManagerEndpointHelper.GetEndpoint(mFormattedBaseUrl, "package_POST", false)
                                                            ?? RobotManagerEndpointHelper.GetEndpoint(mFormattedBaseUrl, "package", throwIfNotFound: true);

            // The body is the UTF-8 bytes of the JSON; the response comes back unchecked and the
            // caller inspects its status.
            var response = InvokeServiceCallWithAuthHeader(
               url,
               "POST",
               "application/json",
               Encoding.UTF8.GetBytes(data),
               "application/json");

            return response;
        }

        /// <summary>
        /// Creates the headers for the web request.
        /// </summary>
        /// <returns>The CustomHeaders instance.</returns>
        private CustomHeaders GenerateHeaders()
        {
            // A new header set is built per request, with the robotic studio version added before
            // the authenticated header entries.
            var customHeaders = new CustomHeaders();
            customHeaders.AddRoboticStudioVersion();
            customHeaders.AddRange(RaltaRixServerHelper.ConnectionManagerService.GetAuthenticatedHeader());

            return customHeaders;
        }

        /// <summary>
        /// Gets the assets using robot studio version and asset type.
        /// </summary>
        /// <param name="robotStudioVersions">The list of robot studio versions.</param>
        /// <param name="assetType">The asset type.</param>
        /// <param name="assetsList">The list of assets matching the params.</param>
        /// <returns> Returns a boolean value whether the call is succeeded.</returns>
        private bool GetAssetsFromRobotManager(IEnumerable<string> robotStudioVersions, string assetType, out IEnumerable<PackageAsset> assetsList)
        {
            try
            {
                // Query values are joined into the URL as given: versions ["22.1","25.1"] with
                // type "x" give "...?type=x&robotic_studio_base_version=22.1,25.1".
                string assetGetUrl = $"{mRobotManagerEndpointsService.GetEndpoint(mFormattedBaseUrl, "package_GET")}?type={assetType}&robotic_studio_base_version={String.Join(",", robotStudioVersions)}";
                var responseMessage = InvokeServiceCallWithAuthHeader(assetGetUrl, "GET", "application/json", null, null);

                // ValidateResponse supplies an error message and possibly an exception when the
                // status is not 200; only a 200 response is parsed.
                if (ValidateResponse(responseMessage, HttpStatusCode.OK, out Exception exception, out string errorMessage))
                {
                    using (var reader = new StreamReader(responseMessage.Content))
                    {
                        // The response is a JSON object, and only its "assets" property is
                        // re-serialized to text and deserialized as the asset list.
                        string responseBody = Convert.ToString(JObject.Parse(reader.ReadToEnd()).GetValue(ASSETS_JSON_FIELD_NAME));
                        assetsList = mSerializerService.Deserialize<IEnumerable<PackageAsset>>(responseBody);
                    }

                    return true;
                }

                // A rejected response is logged with its message, and the exception is logged as
                // well when present; then the code drops to the empty-list result.
                mLogger.LogError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(GetAssetsFromRobotManager)}: {errorMessage}");
                if (exception != null)
                {
                    mLogger.LogError(TraceCategory.OSS, exception, $"{nameof(PackageServerClient)}.{nameof(GetAssetsFromRobotManager)}: {exception.Message}");
                }
            }
            catch (Exception ex)
            {
                // Parsing and deserialization failures land here too, not only transport errors.
                mLogger.LogError(TraceCategory.OSS, ex, $"{nameof(PackageServerClient)}.{nameof(GetAssetsFromRobotManager)}: Exception while GETing assets.");
            }

            // Every failed path ends here so the out list is never null.
            assetsList = new List<PackageAsset>();
            return false;
        }

        /// <summary>
        /// Gets assets versions using package id,  asset type and supported robot studio versions in command.
        /// </summary>
        /// <param name="packageId">The unique identifier for the package.</param>
        /// <param name="assetType">The asset type.</param>
        /// <param name="assetVersionsList">The list of asset versions. </param>
        /// <returns>Returns a boolean value whether the call is succeeded.</returns>
        private bool GetAssetVersionsFromRobotManager(string packageId, string assetType, out IEnumerable<PackageAssetVersion> assetVersionsList)
        {
            try
            {
                string endpoint = mRobotManagerEndpointsService.GetEndpoint(mFormattedBaseUrl, "package_GET");
                // Asks for mode=approvedVersions of one package; unlike deploy and metadata,
                // packageId is used whole here, not cut at its hyphen.
                string assetUrl = $"{endpoint}/{packageId}?type={assetType}&mode=approvedVersions&robotic_studio_base_version={SUPPORTED_ROBOTIC_STUDIO_VERSIONS}";
                
                var responseMessage = InvokeServiceCallWithAuthHeader(assetUrl, "GET", "application/json", null, null);

                if (ValidateResponse(responseMessage, HttpStatusCode.OK, out Exception exception, out string errorMessage))
                {
                    using (var reader = new StreamReader(responseMessage.Content))
                    {
                        // Only the "assetVersions" property of the response object is deserialized
                        // into the version list.
                        string responseBody = Convert.ToString(JObject.Parse(reader.ReadToEnd()).GetValue(ASSETS_VERSIONS_JSON_FIELD_NAME));
                        assetVersionsList = mSerializerService.Deserialize<IEnumerable<PackageAssetVersion>>(responseBody);
                    }

                    return true;
                }

                mLogger.LogError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(GetAssetVersionsFromRobotManager)}: {errorMessage}");
                if (exception != null)
                {
                    mLogger.LogError(TraceCategory.OSS, exception, $"{nameof(PackageServerClient)}.{nameof(GetAssetVersionsFromRobotManager)}: {exception.Message}");
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError(TraceCategory.OSS, ex, $"{nameof(PackageServerClient)}.{nameof(GetAssetVersionsFromRobotManager)}: Exception while GETing asset versions.");
            }

            // Shared failure exit for rejected responses and exceptions; callers get an empty list
            // and false.
            assetVersionsList = new List<PackageAssetVersion>();
            return false;
        }

        /// <summary>
        /// Downloads the asset to specific filepath using packageid, version and package filename.
        /// </summary>
        /// <param name="packageId">The unique identifier for the package.</param>
        /// <param name="packageVersion">The package version.</param>
        /// <param name="packageFileName">The file path to download.</param>
        /// <param name="assetType">The asset type.</param>
        /// <returns>A flag indicating whether the download is successful.</returns>
        private bool DownloadAssetFromRobotManager(string packageId, string packageVersion, string packageFileName, string assetType)
        {
            try
            {
                // The target directory must exist before the download writes the file, so the path
                // must have a directory part.
                string directory = mFileService.GetDirectoryName(packageFileName);

                // If no directory name comes back for the path, the download is refused before any
                // request is made.
                if (String.IsNullOrWhiteSpace(directory))
                {
                    mLogger.LogError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(DownloadAssetFromRobotManager)}: Error getting directory of file - '{packageFileName}'");
                    return false;
                }

                // CreateDirectoryIfNotExists logs its own errors, so a false here just ends the
                // download.
                if (!CreateDirectoryIfNotExists(directory))
                {
                    return false;
                }

                // The type query is appended to the "packageBinary_GET" template before its
                // {packageId} and {packageVersion} placeholders are filled in.
                string assetEndpoint = mRobotManagerEndpointsService.GetEndpoint(mFormattedBaseUrl, "packageBinary_GET") + "?type=" + assetType;
                string assetGetUrl = assetEndpoint.Replace("{packageId}", packageId).Replace("{packageVersion}", packageVersion);

                bool cacheHit = false;
                // The cache service is keyed by the current server, the target file and the URL,
                // and decides whether the binary must be downloaded; a false result ends the
                // download.
                if (!mWebCacheService.DownloadFileIfNeeded(
                    mServer.Value,
                    packageFileName,
                    assetGetUrl,
                    "application/octet-stream",
                    null,
                    out cacheHit))
                {
                    return false;
                }

                // Success from the cache service is only trusted if the file is on disk
                // afterwards.
                if (!mFileService.FileExists(packageFileName))
                {
                    mLogger.LogError(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(DownloadAssetFromRobotManager)}: Downloaded file should exist on disk but does not.  File: {packageFileName}");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError(TraceCategory.OSS, ex, $"{nameof(PackageServerClient)}.{nameof(DownloadAssetFromRobotManager)}: Exception while Downloading asset.");
            }

            return false;
        }

        /// <summary>
        /// Create empty directory if it does not exist.
        /// </summary>
        /// <param name="directoryPath">The path of the directory.</param>
        /// <returns>A flag indicating whether a new directory is created.</returns>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        protected virtual bool CreateDirectoryIfNotExists(string directoryPath)
        {
            // Returns true both when the directory already exists and when it is created; false
            // only when creation throws. Being protected and virtual, a derived class can replace
            // this file-system step.
            if (!Directory.Exists(directoryPath))
            {
                mLogger.LogInformation(TraceCategory.OSS, $"{nameof(PackageServerClient)}.{nameof(CreateDirectoryIfNotExists)}: directory does not exist.  Will attempt to create - '{directoryPath}'");

                try
                {
                    Directory.CreateDirectory(directoryPath);
                }
                catch (Exception ex)
                {
                    mLogger.LogError(TraceCategory.OSS, ex, $"{nameof(PackageServerClient)}.{nameof(CreateDirectoryIfNotExists)}: Error creating directory - '{directoryPath}'");
                    return false;
                }
            }

            return true;
        }

        #endregion Private Methods
    }
}

/*
 * Client for the package server: it deploys package binaries with config files and asset
 * parameters, sends package metadata, and lists and downloads assets. CreatePackageMetadataRequest
 * returns an IPackageMetadataRequest, which is filled through its Add methods and is the type
 * SendPackageMetadataToRobotManager accepts. RefreshServerUrl exists both without arguments and
 * for a given ServerType.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Torrovio.RaltaRix.Configuration;

namespace RaltaRix.Server
{
    public interface IPackageServerClient
    {
        /// <summary>
        /// Failure detail comes back three ways besides the bool result: an out exception, an out
        /// error message and an out status code.
        /// </summary>
        bool DeployPackageToRobotManager(
            string packageName,
            string packageExtension,
            string packageId,
            string packageVersion,
            byte[] packageBinary,
            NameValueCollection configFiles,
            IDictionary<string, string> assetParams,
            out Exception exception,
            out string errorMessage,
            out int statusCode);

        /// <summary>
        /// Reports failure the same three ways as the deploy call above.
        /// </summary>
        bool SendPackageMetadataToRobotManager(
            IPackageMetadataRequest requestBody,
            out Exception exception,
            out string errorMessage,
            out int statusCode);

        IPackageMetadataRequest CreatePackageMetadataRequest(
            string packageName,
            string packageId,
            string packageType,
            string packageVersion,
            string roboticStudioVersion,
            string comment,
            string packageDeploymentHistory,
            string basedOnVersion,
            string packageBinaryType);

        void RefreshServerUrl();

        void RefreshServerUrl(ServerType serverType);
        /// <summary>
        /// Assets are listed for a set of robot studio versions and an asset type string; versions
        /// are listed per package id.
        /// </summary>
        IEnumerable<PackageAsset> GetAssets(IEnumerable<string> robotStudioVersions, string assetType);
        IEnumerable<PackageAssetVersion> GetAssetVersions(string packageId, string assetType);
        bool DownloadAsset(string packageId, string packageVersion, string packageFileName, string assetType);
        /// <summary>
        /// Bool check for whether asset operations are supported.
        /// </summary>
        bool SupportAssets();
    }
}

namespace Torrovio.Design.Services
{
    using System.Collections.Generic;
    using global::RaltaRix.Server;
    using global::RaltaRix.Utils;
    using Torrovio.Core.Environments;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;

    /// <summary>
    /// Uploads a deployment package and then its metadata (comment, version history, environments) to the Robot
    /// Manager through the package server client.
    /// </summary>
    [Service(typeof(IPackageUploadService), ServiceType.Singleton, SupportedContainers.All)]
    public class PackageUploadService : IPackageUploadService
    {
        private readonly IPackageServerClient mPackageServerClient;
        private readonly IFileService mFileService;
        private readonly ISerializerService mSerializerService;

        public PackageUploadService(IPackageServerClient packageServerClient, IFileService fileService, ISerializerService serializerService)
        {
            mPackageServerClient = packageServerClient;
            mFileService = fileService;
            mSerializerService = serializerService;
        }

        /// <inheritdoc />
        public bool UploadPackage(string filePath, string projectName, string deploymentExtension, string projectId,
            string deploymentVersion, IDictionary<string, string> assetParams, out string errorMessage, out int statusCode)
        {
            return mPackageServerClient.DeployPackageToRobotManager(projectName, deploymentExtension, projectId, deploymentVersion,
                mFileService.ReadAllBytes(filePath), null, assetParams, out _, out errorMessage, out statusCode);
        }

        /// <inheritdoc />
        public bool UploadPackageMetadata(string projectName, string projectId, string packageType, string deploymentVersion,
            string comment, string packageDeploymentHistory, string basedOnVersion, string packageBinaryType, out string errorMessage)
        {
            return UploadPackageMetadata(projectName, projectId, packageType, deploymentVersion, comment, packageDeploymentHistory,
                basedOnVersion, packageBinaryType, null, out errorMessage);
        }

        /// <inheritdoc />
        public bool UploadPackageMetadata(string projectName, string projectId, string packageType, string deploymentVersion,
            string comment, string packageDeploymentHistory, string basedOnVersion, string packageBinaryType, string environmentMetadata, out string errorMessage)
        {
            // the package is made for the version of the studio that deploys it
            var request = mPackageServerClient.CreatePackageMetadataRequest(projectName, projectId, packageType, deploymentVersion,
                RuntimeHelper.GetAssemblyFileVersion(GetType().Assembly).ToString(), comment, packageDeploymentHistory, basedOnVersion, packageBinaryType);

            // the environments file of the package: each environment with the property values it overrides
            if (!string.IsNullOrWhiteSpace(environmentMetadata))
            {
                foreach (var environment in mSerializerService.Deserialize<EnvironmentOverrideModel>(environmentMetadata).Environments)
                {
                    var metadata = request.AddEnvironment(environment.Id?.ToString(), environment.Name);
                    foreach (var environmentOverride in environment.Overrides)
                    {
                        metadata.AddOverride(environmentOverride.DesignComponentName, environmentOverride.ComponentName,
                            environmentOverride.PropertyName, environmentOverride.ValueText);
                    }
                }
            }

            return mPackageServerClient.SendPackageMetadataToRobotManager(request, out _, out errorMessage, out _);
        }
    }
}

/*
 * Declares uploading a package file and its metadata for a project. Each call returns a bool with
 * an error message, and the file upload also returns a status code.
 */
using System.Collections.Generic;

namespace Torrovio.Design.Services;

public interface IPackageUploadService
{
    bool UploadPackage(string filePath, string projectName, string deploymentExtension, string projectId,
        string deploymentVersion, IDictionary<string, string> assetParams, out string errorMessage, out int statusCode);

    bool UploadPackageMetadata(string projectName, string projectId, string packageType, string deploymentVersion,
        string comment, string packageDeploymentHistory, string basedOnVersion, string packageBinaryType, out string errorMessage);

    /// <summary>
    /// This overload adds environmentMetadata; its other parameters match the overload above in the
    /// same order.
    /// </summary>
    bool UploadPackageMetadata(string projectName, string projectId, string packageType, string deploymentVersion,
        string comment, string packageDeploymentHistory, string basedOnVersion, string packageBinaryType, string environmentMetadata, out string errorMessage);
}

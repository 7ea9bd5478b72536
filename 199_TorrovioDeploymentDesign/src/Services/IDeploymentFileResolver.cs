/*
 * Supplies a deployment's files to packaging: root directory, asset-deployment flag, design
 * component files, potential Xray file owners, non-design-component file infos and all file paths.
 */
using System.Collections.Generic;

using Torrovio.Core.Shared;

namespace Torrovio.Deployment.Design.Services;

public interface IDeploymentFileResolver
{
    bool IsAssetDeployment { get; }

    string RootDirectory { get; }

    IEnumerable<FileInformation> GetDesignComponentFiles();

    IEnumerable<FileInformation> GetPotentialXrayFileOwners();

    IEnumerable<DeploymentFileInfo> GetNonDesignComponentFileInfos();

    IEnumerable<string> GetAllFiles();
}

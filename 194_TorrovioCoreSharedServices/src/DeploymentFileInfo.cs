using Torrovio.Deployment;

namespace Torrovio.Core.Shared
{
    /// <summary>
    /// A workspace file that goes into a deployment package, with the kind of package file it becomes.
    /// </summary>
    public class DeploymentFileInfo
    {
        public FileInformation FileInformation { get; set; }

        public PackageFileType PackageFileType { get; set; }
    }
}

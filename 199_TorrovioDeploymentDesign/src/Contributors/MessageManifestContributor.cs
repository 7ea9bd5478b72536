/*
 * Writes the message manifest JSON produced by the content service into the package as an
 * in-memory file under the fixed deployment file name, and skips it when the service returns no
 * content.
 */
using System;
using System.Text;
using RaltaRix;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core.MessageManifest;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Contributes message manifest file to a package.
    /// </summary>
    [Service(typeof(IMessageManifestContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class MessageManifestContributor : BaseContributor, IMessageManifestContributor
    {
        /// <summary>
        /// This service is the only source of the manifest content; the file resolver plays no part
        /// in building it.
        /// </summary>
        private readonly IMessageManifestContentService mMessageManifestContentService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageManifestContributor" /> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="messageManifestContentService">The message manifest content service.</param>
        public MessageManifestContributor(IDeploymentContributorManager contributorManager, IMessageManifestContentService messageManifestContentService)
            : base(contributorManager)
        {
            this.mMessageManifestContentService = messageManifestContentService;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            // Both arguments must be non-null, or the call throws before the content service is
            // asked for the manifest.
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // Null or empty JSON means there is no manifest to deploy, so nothing is added.
            var jsonManifest = this.mMessageManifestContentService.GetMessageManifestJson();
            if (!string.IsNullOrEmpty(jsonManifest))
            {
                // The string is encoded as UTF-8 bytes, which Encoding.UTF8.GetBytes produces
                // without a byte order mark, and added under
                // MessageManifestConsts.DEPLOYMENT_FILE_NAME. DesignComponentContributor looks for
                // a file of that same name beside each asset root.
                packageCreator.AddFile(Encoding.UTF8.GetBytes(jsonManifest), MessageManifestConsts.DEPLOYMENT_FILE_NAME, PackageFileType.MessageManifest);
            }
        }
    }
}

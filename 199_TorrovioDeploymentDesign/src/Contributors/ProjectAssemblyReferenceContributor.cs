/*
 * Packages the public assemblies the project references. Each reference name from the project
 * reference manager is parsed into an AssemblyName and resolved through the extended type
 * resolution service. Unresolved names are logged at debug level and skipped, and non-public
 * assemblies are ignored. The rest are copied from their resolved location into the public
 * assemblies folder, unless an entry with that Id is already in the manifest.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Scans for project assembly references and contributes them to the package.
    /// </summary>
    [Service(typeof(IProjectAssemblyReferenceContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class ProjectAssemblyReferenceContributor : BaseContributor, IProjectAssemblyReferenceContributor
    {
        /// <summary>
        /// The logger is only used to record references that cannot be resolved.
        /// </summary>
        private readonly ILogger mLogger;
        private readonly IPublicAssemblyHelperService mPublicAssemblyHelperService;
        private readonly IExtendedTypeResolutionService mExtendedTypeResolutionService;
        private readonly IProjectReferenceManager mProjectReferenceManager;
 
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectAssemblyReferenceContributor" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="publicAssemblyHelperService">The public assembly helper service.</param>
        /// <param name="typeResolutionService">The type resolution service.</param>
        /// <param name="projectReferenceManager">The project reference manager.</param>
        public ProjectAssemblyReferenceContributor(ILogger logger,
            IDeploymentContributorManager contributorManager, 
            IPublicAssemblyHelperService publicAssemblyHelperService,
            IExtendedTypeResolutionService typeResolutionService,
            IProjectReferenceManager projectReferenceManager)
            : base(contributorManager)
        {
            mLogger = logger;
            mPublicAssemblyHelperService = publicAssemblyHelperService;
            mExtendedTypeResolutionService = typeResolutionService;
            mProjectReferenceManager = projectReferenceManager;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            // Null arguments throw before any reference is looked at.
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // Select is deferred, so each name is parsed only when the loop reaches it. A name the
            // AssemblyName constructor cannot parse throws at that point, after earlier references
            // may already have been added.
            var assemblyNames = mProjectReferenceManager.GetReferenceNames().Select(name => new AssemblyName(name));

            foreach (var assemblyName in assemblyNames)
            {
                // A null wrapper means the reference could not be resolved; the loop logs its full
                // name and moves on instead of failing the deployment.
                var wrapper = mExtendedTypeResolutionService.GetAssemblyWrapper(assemblyName);
                if (wrapper == null)
                {
                    mLogger.LogDebug<ProjectAssemblyReferenceContributor>(RuntimeLoggerConsts.DEPLOYMENT, "Unable to resolve assembly: " + assemblyName.FullName + ".");
                    continue;
                }
                
                // Only assemblies the helper classes as public are packaged, and any other
                // resolved reference is left out.
                if (!mPublicAssemblyHelperService.IsPublicAssembly(wrapper))
                {
                    continue;
                }

                // The target Id keeps only the file name of the resolved location, so a location
                // ending in Lib.dll becomes <PUBLIC_ASSEMBLIES>\Lib.dll.
                var file = Path.GetFileName(wrapper.Location);

                var relativePath = Path.Combine(KnownFolderConsts.PUBLIC_ASSEMBLIES, file);

                // The manifest is re-read for each reference and compared without regard to case,
                // so any entry already present under this Id is not added a second time.
                var packageManifest = packageCreator.GetManifest();
                if (packageManifest.Files.Any(f => f.Id.Equals(relativePath, StringComparison.OrdinalIgnoreCase)))
                {
                    // Already there!
                    continue;
                }

                packageCreator.AddFile(wrapper.Location, relativePath, string.Empty, PackageFileType.Assembly);
            }
        }
    }
}

/*
 * Compiles a script assembly for each container that holds deployed design components, adds it
 * under the scripts deployment folder, and then packages every public assembly those scripts
 * reference. Containers that are asset items are left out of this pass. For non-asset deployments,
 * prebuilt asset script assemblies are copied in afterwards, with Ids relative to the deployment
 * root. UpdatePublicAssemblies runs once per compiled assembly and checks the manifest so that no
 * assembly Id is added twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Scripting;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Handles compilation and packaging of scripts for deployment
    /// </summary>
    [Service(typeof(IScriptContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class ScriptContributor : BaseContributor, IScriptContributor
    {
        /// <summary>
        /// The script assembly creator builds the assembly bytes for a container, and a null result
        /// means there is nothing to package for it.
        /// </summary>
        private readonly IDeploymentScriptAssemblyCreator mScriptAssemblyCreator;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly IAssetManager mAssetManager;
        private readonly IPublicAssemblyHelperService mPublicAssemblyHelperService;
        private readonly ILogger mLogger;
        private readonly IExtendedTypeResolutionService mExtendedTypeResolutionService;
        private readonly IAssemblyLoaderService mAssemblyLoaderService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptContributor" /> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="scriptAssemblyCreator">The script assembly creator.</param>
        /// <param name="workspaceContainerService">The workspace container service.</param>
        /// <param name="assetManager">The asset manager.</param>
        /// <param name="publicAssemblyHelperService">The public assembly helper service.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="typeResolutionService">The type resolution service.</param>
        /// <param name="assemblyLoaderService">The assembly loader service</param>
        public ScriptContributor(
            IDeploymentContributorManager contributorManager, 
            IDeploymentScriptAssemblyCreator scriptAssemblyCreator,
            IWorkspaceContainerService workspaceContainerService, 
            IAssetManager assetManager,
            IPublicAssemblyHelperService publicAssemblyHelperService,
            ILogger logger,
            IExtendedTypeResolutionService typeResolutionService,
            IAssemblyLoaderService assemblyLoaderService)
            : base(contributorManager)
        {
            mScriptAssemblyCreator = scriptAssemblyCreator;
            mWorkspaceContainerService = workspaceContainerService;
            mAssetManager = assetManager;
            mPublicAssemblyHelperService = publicAssemblyHelperService;
            mLogger = logger;
            mExtendedTypeResolutionService = typeResolutionService;
            mAssemblyLoaderService = assemblyLoaderService;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // A component whose container lookup returns null maps to a null container. Distinct
            // then removes repeats, so components in X, X and no container give the two entries X
            // and null, and each is compiled once.
            var containers = deploymentFileResolver.GetDesignComponentFiles().Select(f => mWorkspaceContainerService.GetContainerFile(f.Id)?.Id).Distinct();

            foreach (var container in containers)
            {
                // Only a non-empty container can be skipped as an asset item, so the null or empty
                // container is always compiled.
                if (!string.IsNullOrEmpty(container) && mAssetManager.IsAssetItem(new ComponentIdentity(container)))
                {
                    // Don't process assets yet
                    continue;
                }

                // The asset-deployment flag is passed through to the creator. Null assembly data
                // skips both the package entry and the reference scan.
                var assemblyData = mScriptAssemblyCreator.CreateScriptAssembly(container, deploymentFileResolver.IsAssetDeployment);

                if (assemblyData == null)
                {
                    continue;
                }

                // A null or empty container is compiled under SCRIPTS_ASSEMBLY_NAME; otherwise the
                // container Id names the assembly, so container X becomes
                // <SCRIPTS_DEPLOYMENT_FOLDER>\X.dll.
                var assemblyName = string.IsNullOrEmpty(container) ? ScriptingConsts.SCRIPTS_ASSEMBLY_NAME : container;
                var outputPath = Path.Combine(ScriptingConsts.SCRIPTS_DEPLOYMENT_FOLDER, assemblyName + ".dll");
                packageCreator.AddFile(assemblyData, outputPath, PackageFileType.Assembly);

                // The same bytes are loaded again to read their references, so every compiled
                // assembly contributes its public dependencies.
                UpdatePublicAssemblies(assemblyData, packageCreator);
            }

            // Asset deployments skip the prebuilt asset script assemblies.
            if (!deploymentFileResolver.IsAssetDeployment)
            {
                var scriptFiles = mAssetManager.GetAllAssetScriptAssemblyFiles(true);
                foreach (var path in scriptFiles)
                {
                    // Each path must lie under RootDirectory, because the root's length plus one
                    // separator character is cut off. For example, root D:\Work (7 characters) and
                    // D:\Work\Assets\A.dll leave Assets\A.dll, and a shorter path makes Remove
                    // throw.
                    var outputPath = path.Remove(0, deploymentFileResolver.RootDirectory.Length + 1); //Account for path separator

                    // The bytes are read through the asset manager and added as data rather than
                    // by path.
                    var data = mAssetManager.ReadAllBytes(path);
                    packageCreator.AddFile(data, outputPath, PackageFileType.Assembly);
                }
            }
        }

        /// <summary>
        /// Loads the compiled bytes through the assembly loader and resolves each referenced
        /// assembly name. The public ones are packaged by file name, so a reference located at a
        /// path ending in Lib.dll becomes &lt;PUBLIC_ASSEMBLIES&gt;\Lib.dll.
        /// </summary>
        private void UpdatePublicAssemblies(byte[] scriptAssemblyData, IPackageCreator packageCreator)
        {
            var scriptAssemblyWrapper = mAssemblyLoaderService.LoadBytes(scriptAssemblyData);
            var referencedAssemblies = scriptAssemblyWrapper.Assembly.GetReferencedAssemblies();

            foreach (var referencedAssembly in referencedAssemblies)
            {
                // Unresolvable references are logged at debug level and skipped rather than
                // failing the deployment.
                var wrapper = mExtendedTypeResolutionService.GetAssemblyWrapper(referencedAssembly);
                if (wrapper == null)
                {
                    mLogger.LogDebug<ScriptContributor>(RuntimeLoggerConsts.DEPLOYMENT, "Unable to resolve assembly: " + referencedAssembly.FullName + ".");
                    continue;
                }

                if (!mPublicAssemblyHelperService.IsPublicAssembly(wrapper))
                {
                    continue;
                }

                var file = Path.GetFileName(wrapper.Location);

                var relativePath = Path.Combine(KnownFolderConsts.PUBLIC_ASSEMBLIES, file);

                // The manifest is re-read for each reference and compared without regard to case,
                // so a reference already present under that Id is skipped and is packaged only
                // once.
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

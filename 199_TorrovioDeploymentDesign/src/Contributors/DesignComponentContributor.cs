/*
 * Turns each design component reported by the deployment file resolver into a package entry. Each
 * entry is typed as a context or a design component, flagged as startup or ASO-enabled, and given
 * a file description and, when there is one, a context id. Asset roots also bring in the public
 * assemblies folder and the message manifest file that sit beside them. Other components bring in
 * the public assemblies they reference, and asset items that are not roots get neither. All of
 * this runs from the single AddFiles call, and the private helpers write to the same package
 * creator.
 */
using System;
using System.IO;
using System.Linq;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Shared;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.MessageManifest;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Deployment.Design.Contributors
{
    /// <summary>
    /// Contributes design component files to a package.
    /// </summary>
    [Service(typeof(IDesignComponentContributor), ServiceType.Transient, SupportedContainers.STANDARD_AND_DESIGN)]
    public class DesignComponentContributor : BaseContributor, IDesignComponentContributor
    {
        /// <summary>
        /// The context helper is asked twice per component, both times with the identity's string
        /// form: once to choose Context over DesignComponent, and once for the context id attached
        /// to the entry.
        /// </summary>
        private readonly IContextHelperService mContextHelperService;
        private readonly IPublicAssemblyHelperService mPublicAssemblyHelperService;
        /// <summary>
        /// The startup and ASO analyzers are each asked about the file Id and only supply the two
        /// flags on PackageCreatorFileInfo.
        /// </summary>
        private readonly IStartupFileAnalyzer mStartupFileAnalyzer;
        private readonly IAssetManager mAssetManager;
        private readonly IDirectoryService mDirectoryService;
        private readonly IAssistedSignOnAnalyzer mAsoAnalyzer;
        private readonly IFileInformationService mFileInformationService;
        private readonly IFileService mFileService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignComponentContributor"/> class.
        /// </summary>
        /// <param name="contributorManager">The contributor manager.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="contextHelperService">The context helper service.</param>
        /// <param name="publicAssemblyHelperService">The public assembly helper service.</param>
        /// <param name="startupFileAnalyzer">The startup file analyzer.</param>
        /// <param name="assetManager">The asset manager.</param>
        /// <param name="directoryService">The directory service.</param>
        /// <param name="asoAnalyzer">The analyzer used for the ASO functionality.</param>
        /// <param name="fileInformationService">The file information service.</param>
        public DesignComponentContributor(
            IDeploymentContributorManager contributorManager,
            IFileService fileService,
            IContextHelperService contextHelperService,
            IPublicAssemblyHelperService publicAssemblyHelperService,
            IStartupFileAnalyzer startupFileAnalyzer,
            IAssetManager assetManager,
            IDirectoryService directoryService,
            IAssistedSignOnAnalyzer asoAnalyzer,
            IFileInformationService fileInformationService)
            : base(contributorManager)
        {
            mFileService = fileService;
            mContextHelperService = contextHelperService;
            mPublicAssemblyHelperService = publicAssemblyHelperService;
            mStartupFileAnalyzer = startupFileAnalyzer;
            mAssetManager = assetManager;
            mDirectoryService = directoryService;
            mAsoAnalyzer = asoAnalyzer;
            mFileInformationService = fileInformationService;
        }

        /// <summary>
        /// Adds the files to the given package.
        /// </summary>
        /// <param name="packageCreator">The package creator.</param>
        /// <param name="deploymentFileResolver">The deployment file resolver.</param>
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            // Both arguments are checked before anything is written, so a null argument throws and
            // the package is left untouched.
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            foreach (var fileInfo in deploymentFileResolver.GetDesignComponentFiles())
            {
                // The Id is wrapped in ComponentIdentity, and the context helper sees its string
                // form rather than the raw Id.
                var componentId = new ComponentIdentity(fileInfo.Id);
                // For example, a component the helper reports as a context is added as
                // PackageFileType.Context, and any other is added as DesignComponent.
                var fileType = mContextHelperService.IsContext(componentId.ToString())
                                   ? PackageFileType.Context
                                   : PackageFileType.DesignComponent;
                var isStartupFile = mStartupFileAnalyzer.IsStartupFile(fileInfo.Id);
                var isAsoEnabled = mAsoAnalyzer.IsAsoEnabled(fileInfo.Id);
                string sFileDescription = mFileInformationService.GetFileDescription(fileInfo.Path);
                // The entry's Id is the component Id; the path, both flags and the description
                // come from the values gathered above.
                packageCreator.AddFile(
                    fileInfo.Path, 
                    fileInfo.Id, 
                    fileType,
                    new PackageCreatorFileInfo(fileInfo.Path)
                    {
                        IsStartupFile = isStartupFile,
                        IsAsoEnabled = isAsoEnabled
                    },
                    sFileDescription);

                // A null or empty context id leaves the entry without one; otherwise it is
                // attached after AddFile, by the same Id the entry was added under.
                var contextId = mContextHelperService.GetContextId(componentId.ToString());
                if (!string.IsNullOrEmpty(contextId))
                {
                    packageCreator.SetFileContextId(fileInfo.Id, contextId);
                }

                // There are three cases: an asset root adds its sibling public assemblies folder
                // and message manifest, an asset item adds nothing more, and any other component
                // adds the public assemblies it references.
                if (mAssetManager.IsAssetRoot(fileInfo.Path))
                {
                    AddAssetPublicAssemblies(packageCreator, fileInfo);
                    AddAssetMessageManifest(packageCreator, fileInfo);
                }
                else if (!mAssetManager.IsAssetItem(fileInfo.Path))
                {
                    AddPublicAssemblies(packageCreator, fileInfo);
                }
            }
        }

        private void AddPublicAssemblies(IPackageCreator packageCreator, FileInformation fileInfo)
        {
            // The helper returns the paths of referenced public assemblies, and each is repackaged
            // by file name only, so a reference ending in Lib.dll becomes
            // <PUBLIC_ASSEMBLIES>\Lib.dll.
            var fileReferences = mPublicAssemblyHelperService.GetPublicReferences(fileInfo.Path);

            foreach (var path in fileReferences)
            {
                var fileName = mFileService.GetFileName(path);
                var relativePath = mFileService.CombinePaths(KnownFolderConsts.PUBLIC_ASSEMBLIES, fileName);

                // The manifest is read on every pass and compared without regard to case, so
                // <PUBLIC_ASSEMBLIES>\LIB.DLL is skipped when <PUBLIC_ASSEMBLIES>\Lib.dll is
                // already present; this keeps a shared reference from being added twice.
                var packageManifest = packageCreator.GetManifest();
                if (packageManifest.Files.Any(f => f.Id.Equals(relativePath, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                packageCreator.AddFile(path, relativePath, string.Empty, PackageFileType.Assembly);
            }
        }

        private void AddAssetPublicAssemblies(IPackageCreator packageCreator, FileInformation fileInfo)
        {
            // The folder is looked for next to the asset root file itself, and if it does not
            // exist the method returns without adding anything.
            var directory = Path.GetDirectoryName(fileInfo.Path);
            var pubAssemblies = Path.Combine(directory, KnownFolderConsts.PUBLIC_ASSEMBLIES);
            if (!mDirectoryService.DirectoryExists(pubAssemblies))
            {
                return;
            }

            // Every file found there is added by file name under the public assemblies folder, and
            // no manifest lookup is made here.
            var files = mDirectoryService.GetFiles(pubAssemblies);

            foreach (var path in files)
            {
                var fileName = mFileService.GetFileName(path);
                var relativePath = mFileService.CombinePaths(KnownFolderConsts.PUBLIC_ASSEMBLIES, fileName);

                packageCreator.AddFile(path, relativePath, string.Empty, PackageFileType.Assembly);
            }
        }

        private void AddAssetMessageManifest(IPackageCreator packageCreator, FileInformation fileInfo)
        {
            // The manifest is expected beside the asset root under the fixed deployment file name;
            // when it is absent nothing is added, and when it is present it is added with a null
            // Id.
            var directory = mFileService.GetDirectoryName(fileInfo.Path);
            var manifestFile = mFileService.CombinePaths(directory, MessageManifestConsts.DEPLOYMENT_FILE_NAME);
            if (mFileService.FileExists(manifestFile))
            {
                packageCreator.AddFile(manifestFile, null, PackageFileType.MessageManifest);
            }
        }
    }
}

/*
 * Runs one command-line deployment: it checks that the project file exists, opens the project,
 * then builds either a whole-project package through IDeploymentCreator or a single-component
 * asset through IAssetCreator. Each failure along the way is logged and turned into a false return
 * rather than thrown. The exceptions are a null options argument and any exception from the first
 * FileExists check, which reach the caller. The component path looks the name up among Rule files
 * in the workspace index, and it writes a default output directory into the options object it was
 * given.
 */
using System;
using System.Diagnostics;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Shared;
using Torrovio.Deployment.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.Deploy
{
    public interface IConsoleDeploymentService
    {
        bool Deploy(DeployOptions options);
    }

    public class ConsoleDeploymentService : IConsoleDeploymentService
    {
        private readonly IProjectService mProjectService;
        private readonly IDeploymentCreator mDeploymentCreator;
        private readonly IFileService mFileService;
        private readonly IConsoleLogger mLogger;
        private readonly IAssetCreator mAssetCreator;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IProjectInformationService mProjectInformationService;

        private const string BINARY_DIRECTORY = "bin";

        public ConsoleDeploymentService(IProjectService projectService, IDeploymentCreator deploymentCreator, IFileService fileService, IConsoleLogger logger, IAssetCreator assetCreator, IWorkspaceIndexService workspaceIndexService, IProjectInformationService projectInformationService)
        {
            mProjectService = projectService;
            mDeploymentCreator = deploymentCreator;
            mFileService = fileService;
            mLogger = logger;
            mAssetCreator = assetCreator;
            mWorkspaceIndexService = workspaceIndexService;
            mProjectInformationService = projectInformationService;

            // Set once at construction, so this console level is already in place for every
            // message that Deploy writes.
            mLogger.ConsoleLevel = TraceLevel.Info;
        }

        public bool Deploy(DeployOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            mLogger.LogInformation("TORROVIO DEPLOYMENT UTILITY");

            // A missing file stops the run here, before the project service is touched; this check
            // sits outside any try, so an exception from FileExists propagates to the caller.
            if (!mFileService.FileExists(options.ProjectFile))
            {
                mLogger.LogError($"File does not exist - '{options.ProjectFile}'");
                return false;
            }

            mLogger.LogInformation($"Opening project '{options.ProjectFile}'...");

            try
            {
                // Open returning false and Open throwing are both logged as an opening error and
                // return false; when it throws, the exception's message is appended.
                if (!mProjectService.Open(options.ProjectFile, false))
                {
                    mLogger.LogError($"Error opening project: '{options.ProjectFile}'");
                    return false;
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError($"Error opening project: '{options.ProjectFile}'. {ex.Message}");
                return false;
            }
            mLogger.LogInformation("Project opened");

            // If a deployment component name was not specified then we are deploying the project.
            if (options.IsProjectAsset || string.IsNullOrWhiteSpace(options.ComponentName))
            {
                // The project branch wins whenever IsProjectAsset is set, even if a component name
                // was also given, so --projectAsset together with -a Calc ignores Calc; a
                // whitespace-only name also counts as no name.
                mLogger.LogInformation(options.IsProjectAsset ? "Creating project asset deployment package..." : "Creating project deployment package...");

                string deployFilePath = null;
                string error = null;
                try
                {
                    // OutputDirectory and PackageFileName are forwarded as given, possibly null or
                    // empty, because the bin default further down applies only to the component
                    // branch.
                    if (!mDeploymentCreator.Deploy(options.OutputDirectory, options.PackageFileName, options.IsProjectAsset, false, out deployFilePath, out error))
                    {
                        mLogger.LogError($"Deployment failed. Error: '{error}'");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    mLogger.LogError($"Deployment failed. Error: '{error}'. {ex.Message}");
                    return false;
                }

                mLogger.LogInformation($"Deployment package created - '{deployFilePath}'");
            }
            else  // Deploying a single component as an asset.
            {
                // Takes the first Rule-type file whose name without extension matches
                // ComponentName under EqualsIgnoreCase; for example, a Rule at 'Rules/Calc.x' with
                // -a Calc compares 'Calc' with 'Calc'. Files of other designer types never match,
                // and if several Rules match, the index order decides which one is used.
                var finalRuleToAsset = mWorkspaceIndexService.GetAllFiles().FirstOrDefault(f => f.Type == DesignerType.Rule && mFileService.GetFileNameWithoutExtension(f.Path).EqualsIgnoreCase(options.ComponentName));
                // Null means no Rule matched, which includes the case where the index returns no
                // files at all.
                if (finalRuleToAsset == null)
                {
                    mLogger.LogError($"The package doesn't have a component named '{options.ComponentName}'");
                    return false;
                }

                // If output directory not specified, default to project bin directory.
                if (string.IsNullOrWhiteSpace(options.OutputDirectory))
                    options.OutputDirectory = mFileService.CombinePaths(mFileService.GetDirectoryName(mProjectInformationService.ProjectPath), BINARY_DIRECTORY);

                // The bin default above is written into the caller's DeployOptions, so
                // OutputDirectory stays set after Deploy returns; for example, a ProjectPath of
                // C:/p/a.proj gives C:/p/bin.
                mLogger.LogInformation("Creating asset deployment package...");

                string assetFilePath = null;
                string error = null;
                try
                {
                    // The component is identified by the index entry's Id wrapped in
                    // ComponentIdentity, not by its name or path.
                    if (!mAssetCreator.CreateAsset(options.OutputDirectory, new ComponentIdentity(finalRuleToAsset.Id), out assetFilePath, out error))
                    {
                        mLogger.LogError($"Asset creation failed. Error: '{error}'");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    mLogger.LogError($"Asset creation failed. Error: '{error}'. {ex.Message}");
                    return false;
                }

                mLogger.LogInformation($"Deployment package created - '{assetFilePath}'");
            }

            // Reached only when the chosen branch reported success and created a package.
            return true;
        }
    }
}

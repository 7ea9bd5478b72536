/*
 * Reports, for every process the application process service flags as injected, which of its
 * loaded modules come from the PNF install or the Studio/Runtime install, and whether each was
 * loaded from the folder where it is expected. FindInjectedProcesses gets each process's modules
 * and passes them to BuildProcessAnalysis. BuildProcessAnalysis splits the modules into the two
 * groups by path and picks a starting folder for each group. For each module, PopulateResults
 * calls ValidateProcessModules, which walks from that folder through older versioned cache folders
 * to the first one holding both the module and a version.ready file, falling back to the install
 * directory. Both install directories are read from environment variables once and kept in fields.
 */
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.EnvironmentService.DataModels;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;

namespace Torrovio.Diagnostics.EnvironmentService.Services
{
    [Service(typeof(IAnalysisService))]
public class AnalysisService : IAnalysisService
    {
        private const string CLASS_NAME = "AnalysisService";
        /// <summary>
        /// A folder counts as a module's source only when this marker file sits beside the module,
        /// so a folder without it is skipped even if it holds the module.
        /// </summary>
        private const string VERSION_READY = "version.ready";

        private readonly ICacheUtilitiesService mCacheUtilitiesService;
        private readonly IEnvVarService mEnvVarService;
        private readonly IApplicationProcessService mApplicationProcessService;
        private readonly IFileLoggerService mFileLoggerService;
        private readonly IFileSystemService mFileSystemService;
        private readonly IPathService mPathService;

        /// <summary>
        /// Both fields start empty and are filled on first use by the properties below; empty means
        /// not resolved yet, so a lookup that yields null or empty is repeated on the next access.
        /// </summary>
        private string mRuntimeInstallationDirectory = string.Empty;
        private string mPnfInstallationDirectory = string.Empty;


        public AnalysisService(
            ICacheUtilitiesService cacheUtilitiesService,
            IEnvVarService envVarService,
            IApplicationProcessService applicationProcessService,
            IFileLoggerService fileLoggerService,
            IFileSystemService fileSystemService,
            IPathService pathService)
        {
            mCacheUtilitiesService = cacheUtilitiesService;
            mEnvVarService = envVarService;
            mApplicationProcessService = applicationProcessService;
            mFileLoggerService = fileLoggerService;
            mFileSystemService = fileSystemService;
            mPathService = pathService;
        }

        /// <summary>
        /// Resolves the PNF install folder once and logs it; a failure in the environment lookup is
        /// logged and rethrown rather than cached.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private string PnfInstallationDirectory
        {
            get
            {
                string msg;
                try
                {
                    if (string.IsNullOrEmpty(mPnfInstallationDirectory))
                    {
                        mPnfInstallationDirectory = mEnvVarService.GetPnfInstallFolder();
                        msg = $"{CLASS_NAME}.{nameof(PnfInstallationDirectory)}: PNF install is {mPnfInstallationDirectory}";
                        mFileLoggerService.Info(msg);
                    }

                }
                catch (Exception ex)
                {
                    mFileLoggerService.Error("AnalysisService: Error getting PNF installation", ex, LogCategories.ApplicationProcessAction);
                    throw;
                }

                return mPnfInstallationDirectory;
            }
        }

        /// <summary>
        /// Prefers the Studio install folder and asks for the Runtime install folder only when the
        /// Studio lookup returns null; an empty Studio value is stored as is and, being empty, is
        /// looked up again next time. Errors are logged and rethrown.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private string RuntimeInstallationDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(mRuntimeInstallationDirectory))
                {
                    try
                    {
                        mRuntimeInstallationDirectory = mEnvVarService.GetStudioInstallFolder();
                        if (mRuntimeInstallationDirectory != null)
                        {
                            mFileLoggerService.Info(
                                $"{CLASS_NAME}.{nameof(RuntimeInstallationDirectory)}: Studio install is {mRuntimeInstallationDirectory}");
                        }
                        else
                        {
                            mRuntimeInstallationDirectory = mEnvVarService.GetRuntimeInstallFolder();
                            mFileLoggerService.Info(
                                $"{CLASS_NAME}.{nameof(RuntimeInstallationDirectory)}: Runtime install is {mRuntimeInstallationDirectory}");
                        }
                    }
                    catch (Exception ex)
                    {
                        mFileLoggerService.Error("AnalysisService: Error getting Studio-Runtime installation", ex, LogCategories.ApplicationProcessAction);
                        throw;
                    }
                }

                return mRuntimeInstallationDirectory;
            }
        }

        /// <summary>
        /// The cache subfolder of the resolved install directory, recomputed on every read; reading
        /// it triggers the lazy install lookup above.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private string RuntimeCacheDirectory => mPathService.CombinePath(RuntimeInstallationDirectory, "cache");


        [ExcludeFromCodeCoverage]
        private string PnfCacheDirectory => mPathService.CombinePath(PnfInstallationDirectory, "cache");


        /// <summary>
        /// Returns one ProcessAnalysis per injected process, ordered by process name, or an empty
        /// list when none are found.
        /// </summary>
        public List<ProcessAnalysis> FindInjectedProcesses()
        {
            const string method = nameof(AnalysisService) + "." + nameof(FindInjectedProcesses) + ":";

            mFileLoggerService.Info(method + " Search for injected processes", LogCategories.ApplicationProcessAction);

            // init return value
            List<Diagnostics.EnvironmentService.DataModels.ProcessAnalysis> analyzedProcesses = new();

            // find injected processes
            var injectedProcesses = mApplicationProcessService.GetInjectedProcesses();
            foreach (var injectedProcess in injectedProcesses)
            {
                var modules = mApplicationProcessService.ProcessModulesList(injectedProcess.Process);

                mFileLoggerService.Debug(method + " Found injected process '" + injectedProcess.ProcessName + "'", LogCategories.ApplicationProcessAction);

                ProcessAnalysis currentProcess = BuildProcessAnalysis(injectedProcess, modules);

                analyzedProcesses.Add(currentProcess);
            }

            // Uses the default culture-aware string.Compare on process names, while module names
            // below are sorted ordinally.
            analyzedProcesses.Sort((x, y) => string.Compare(x.ProcessName, y.ProcessName));
            return analyzedProcesses;
        }

        /// <summary>
        /// Works in three stages: split the modules by install directory, choose the folder the
        /// Runtime search starts from, then validate both groups into result.AnalysisResults, PNF
        /// modules first.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private ProcessAnalysis BuildProcessAnalysis(IInjectedProcess injectedProcess, ICollection<Module> modules)
        {
            const string method = nameof(AnalysisService) + "." + nameof(BuildProcessAnalysis);

            mFileLoggerService.Info(method + " Analyzing '" + injectedProcess.ProcessName + "' injectedProcess", LogCategories.ApplicationProcessAction);

            ProcessAnalysis result = new(injectedProcess.ProcessName);

            try
            {
                foreach (var module in modules)
                {
                    var correctedPath = module.Path;
                    // A module without a path cannot be placed under either install, so it is left
                    // out of both groups and of the results.
                    if (string.IsNullOrEmpty(correctedPath))
                    {
                        mFileLoggerService.Info(method + " Unable to get the Path for " + module.Name);
                        continue;
                    }

                    // Matching is a case-insensitive substring test on the full path, and the PNF
                    // test runs first, so a path containing both install directories counts as
                    // PNF; paths under neither are dropped. A throw from an install property here
                    // is logged by the catch below, keeping the modules added so far.
                    if (correctedPath.ToLower().Contains(PnfInstallationDirectory.ToLower()))
                    {
                        mFileLoggerService.Debug(method + " Adding PNF module " + module.Name);
                        result.TorrovioModules.Add(module);
                    }
                    else if (correctedPath.ToLower().Contains(RuntimeInstallationDirectory.ToLower()))
                    {
                        mFileLoggerService.Debug(method + " Adding StudioRuntime module " + module.Name);
                        result.RaltaRixModules.Add(module);
                    }
                }

                mFileLoggerService.Debug(method + " Sort all injected modules", LogCategories.ApplicationProcessAction);
                // Ordinal sort by module name gives a stable order within each group.
                result.TorrovioModules.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));
                result.RaltaRixModules.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));
            }
            catch (Exception mex)
            {
                mFileLoggerService.Error(method + " Error getting a module for injectedProcess: " + result.ProcessName,
                    mex, LogCategories.ApplicationProcessAction);
            }
            
            // The Runtime search starts from the folder of the process's own executable; when that
            // folder cannot be derived, the newest Runtime cache folder is used, and the install
            // directory when that lookup returns null or the derivation throws.
            string runtimeExecutionPath;
            
            if (string.IsNullOrEmpty(injectedProcess.MainModuleFileName))
            {
                mFileLoggerService.Warn(method + $" MainModuleFileName is null or empty for process '" + injectedProcess.ProcessName + "'. Using latest runtime cache folder fallback.", LogCategories.ApplicationProcessAction);
                runtimeExecutionPath = mCacheUtilitiesService.GetLatestCacheLocation(RuntimeCacheDirectory) ?? RuntimeInstallationDirectory;
            }
            else
            {
                try
                { 
                    // Path.GetDirectoryName can yield null or empty, for example for a root path,
                    // hence the check that follows.
                    runtimeExecutionPath = Path.GetDirectoryName(injectedProcess.MainModuleFileName);
                    if (string.IsNullOrEmpty(runtimeExecutionPath))
                    {
                        mFileLoggerService.Warn(method + $" Derived runtimeExecutionPath is null or empty for process '" + injectedProcess.ProcessName + "'. Falling back to latest runtime cache folder.", LogCategories.ApplicationProcessAction);
                        runtimeExecutionPath = mCacheUtilitiesService.GetLatestCacheLocation(RuntimeCacheDirectory) ?? RuntimeInstallationDirectory;
                    }
                }
                catch (Exception ex)
                {
                    mFileLoggerService.Error(method + $" Failed to get directory for MainModuleFileName '" + injectedProcess.MainModuleFileName + "'. Falling back to RuntimeInstallationDirectory.",
                        ex, LogCategories.ApplicationProcessAction);
                    runtimeExecutionPath = RuntimeInstallationDirectory;
                }
            }
            
            mFileLoggerService.Debug(method + " Populate results", LogCategories.ApplicationProcessAction);

            // PNF modules are searched from the newest PNF cache folder and Runtime modules from
            // the folder chosen above; both append to the same AnalysisResults list.
            PopulateResults(result.TorrovioModules, result.AnalysisResults,
                mCacheUtilitiesService.GetLatestCacheLocation(PnfCacheDirectory), PnfInstallationDirectory);


            PopulateResults(result.RaltaRixModules, result.AnalysisResults,
                runtimeExecutionPath, RuntimeInstallationDirectory);


            mFileLoggerService.Debug($"{method} BuildProcessAnalysis completed for " + injectedProcess.ProcessName, LogCategories.ApplicationProcessAction);
            return result;
        }

        /// <summary>
        /// Appends one result per module, in processModules order, to the shared list; Valid tells
        /// whether the module came from the folder the search expects.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void PopulateResults(
            List<Module> processModules, List<ModuleAnalysisResult> results,
            string startDirectory, string baseInstallDirectory)
        {
            const string method = nameof(AnalysisService) + "." + nameof(PopulateResults);
            mFileLoggerService.Debug($"{method} There are {processModules.Count} modules to process");
            
            foreach (var module in processModules)
            {
                var mar = new ModuleAnalysisResult
                {
                    ModuleName = module.Name,
                    Valid = ValidateProcessModules(module, startDirectory, baseInstallDirectory),
                    ModulePath = module.Path
                };
                results.Add(mar);
            }
        }

        [ExcludeFromCodeCoverage]
        private bool ValidateProcessModules(Module loadedModule, string startDirectory,
            string baseInstallDirectory)
        {
            string resultsDirectory = String.Empty;
            
            string testDirectory = startDirectory;
            bool lookingFor = true;

            // The loop ends because each DecrementCacheFolder call moves to an older entry of a
            // finite sorted list or returns empty; a start folder not in that list is tested once
            // and then falls straight back to the base directory.
            while (lookingFor)
            {
                if (mFileSystemService.FileExists(mPathService.CombinePath(testDirectory, loadedModule.Name)) &&
                    (mFileSystemService.FileExists(mPathService.CombinePath(testDirectory, VERSION_READY))))
                {
                    resultsDirectory = testDirectory;
                    break;
                }

                // move into previous cache folder
                testDirectory =
                    mCacheUtilitiesService.DecrementCacheFolder(testDirectory,
                        mPathService.CombinePath(baseInstallDirectory, "cache"));
                // empty string means start directory was base and none older were found...
                if (string.IsNullOrEmpty(testDirectory))
                {
                    resultsDirectory = baseInstallDirectory;
                    lookingFor = false;
                }
            }

            string fullPath = mPathService.CombinePath(resultsDirectory, loadedModule.Name);
            
            // Valid only when the loaded path equals the expected path ignoring case, so a copy
            // loaded from any other folder reports invalid, whatever its version.
            return String.Equals(fullPath, loadedModule.Path, StringComparison.OrdinalIgnoreCase);
        }
    }
}

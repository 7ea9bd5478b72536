/*
 * Runs a whole legacy project upgrade. It first makes sure a user copy of the upgrade
 * configuration exists and initializes upgrade info for the destination directory. It then
 * executes each provided step in order, logging progress and results, and finally runs the project
 * upgrade service on the new project file. It ends by printing a summary and an overall status,
 * then decides whether to open the log. Cancellation is checked before each step; a step exception
 * ends the run at once; ErrorAbort stops the loop after the current step; Error lets later steps
 * continue but makes the result false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Steps;
using Torrovio.RaltaRix;
using System.IO;
using System.Windows;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IUpgradeController), ServiceType.Singleton)]
    public class UpgradeController : IUpgradeController
    {
        private readonly IStepProvider mStepProvider;
        private readonly IUpgradeInfoService mUpgradeInfoService;
        private readonly IConsoleLogger mLogger;
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IFileService mFileService;
        private readonly ILogFileLauncher mLogFileLauncher;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly IUpgradeViewLoggerService mUpgradeViewLoggerService;
        private readonly IUpgradeCancellationService mUpgradeCancellationService;
        /// <summary>
        /// Set by Initialize rather than the constructor and used only by UpgradeProject, so
        /// Initialize must run before any upgrade that reaches the project upgrade.
        /// </summary>
        private IDIProvider mDIProvider;

        private const string STEPRESULTS = "StepResults";
        private const string STEPRESULTS_SUMMARY = "StepResults Summary";
        private const string STEPRESULT_SUCCESS_MESSAGE = "STEP {0}: '{1}' step completed successfully!";
        private const string STEPRESULT_ALREADYRUN_MESSAGE = "STEP {0}: '{1}' step did not execute. Already run.";
        private const string STEPRESULT_ERROR_MESSAGE = "STEP {0}: '{1}' step failed";
        private const string STEPRESULT_ABORT_MESSAGE = "Aborting upgrade!";
        private const string UPGRADE_COMPLETED_SUCCESSFULLY = "UPGRADE COMPLETED SUCCESSFULLY";
        private const string UPGRADE_ABORTED = "UPGRADE ABORTED";
        private const string UPGRADE_COMPLETED_WITH_ERRORS = "UPGRADE COMPLETED WITH ERRORS";     
        private const string UPGRADE_COMPLETED_WITH_WARNINGS = "UPGRADE COMPLETED (see log for warnings)";
        private const string STEPRESULT_WARNING_MESSAGE = "STEP {0}: '{1}' step completed with warnings!";
        private const string UPGRADE_CANCELLED = "UPGRADE CANCELLED";
        /// <summary>
        /// Only Error and ErrorAbort messages are added here; success, already-run and warning
        /// results are not summarized.
        /// </summary>
        private List<string> mStepResultsSummary = new List<string>();

        public UpgradeController(IStepProvider stepProvider, IUpgradeInfoService upgradeInfoService, IConsoleLogger logger,
                                 IConfigurationLocationService configurationLocationService, IFileService fileService, 
                                 ILogFileLauncher logFileLauncher, IProcessingIndicator processingIndicator, IUpgradeViewLoggerService upgradeViewLoggerService, IUpgradeCancellationService upgradeCancellationService)
        {
            mStepProvider = stepProvider;
            mUpgradeInfoService = upgradeInfoService;
            mLogger = logger;
            mConfigurationLocationService = configurationLocationService;
            mFileService = fileService;
            mLogFileLauncher = logFileLauncher;
            mProcessingIndicator = processingIndicator;
            mUpgradeViewLoggerService = upgradeViewLoggerService;
            mUpgradeCancellationService = upgradeCancellationService;
        }

        public void Initialize(IDIProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            mDIProvider = provider;
        }

        #region IUpgradeController
     
        /// <summary>
        /// Upgrades the specified upgrade options.
        /// </summary>
        /// <param name="options">The upgrade options.</param>
        /// <returns>Return status of upgrade - true: completed upgrade steps successfully, false: error. </returns>
        public bool Upgrade(UpgradeOptions options, out string projectFile)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            projectFile = null;

            var initialLocation = Path.Combine(mConfigurationLocationService.GetApplicationLocation(), "TorrovioLegacyUpgradeConfig.json");
            var finalLocation = Path.Combine(mConfigurationLocationService.GetUserLocation(ConfigurationLocation.Static), "TorrovioLegacyUpgradeConfig.json");
            // The config is copied only when the user copy is missing, so an existing user copy is
            // never overwritten.
            if (!mFileService.FileExists(finalLocation))
            {
                mFileService.CopyFile(initialLocation, finalLocation);
            }
            // This must precede the steps, because services such as ProjectHelper read the project
            // directory from the upgrade info service.
            mUpgradeInfoService.Initialize(options.ProjectDirectory);
            mLogger.LogInformation("ProjectUpgrade - Source Project : '" + mFileService.GetDirectoryName(options.SolutionFile) + "' ");
            mLogger.LogInformation("ProjectUpgrade - Destination Project : '" + options.ProjectDirectory + "' ");
       
            //Upgrade project
            var stepId = 0;           
            var upgradeAbort = false;
            var upgradeAnyCheckFailure = false;
            var upgradeAnyWarning = false;
            foreach (var step in mStepProvider.GetSteps())
            {
                // The abort flag is checked at the top of the next iteration, so a step returning
                // ErrorAbort still completes its logging and the project file capture below.
                if (upgradeAbort)
                {
                    break;
                }

                // A cancelled run returns here without the project upgrade, summary, final status
                // or log launch; CancellationComplete resets the token for the next run.
                if (mUpgradeCancellationService.IsCancellationRequested())
                {
                    mLogger.LogInformation(UPGRADE_CANCELLED);
                    mUpgradeCancellationService.CancellationComplete();
                    return false;
                }

                // Initialize runs before ShouldRun so the step can decide from the options whether
                // it applies.
                step.Initialize(options);

                if (!step.ShouldRun())
                {
                    continue;
                }

                // Only steps that run are numbered. For example, if the provider's second step is
                // skipped, its third step is reported as STEP 2.
                stepId += 1;
     
                var stepStatusMessage = $"STEP {stepId}: {step.RunDescription}...";
                
                mProcessingIndicator?.Show("Upgrading project - " + stepStatusMessage, false);
                mUpgradeViewLoggerService?.UpdateCurrentStep(stepStatusMessage);
                mLogger.LogInformation(stepStatusMessage);
                mLogger.AddDividerLine();
                

                try
                {
                    // Each result maps to a branch below. Success, AlreadyRun and Warning are
                    // logged as information. Error marks failure but continues, and ErrorAbort
                    // also ends the loop. Any other value records nothing.
                    var stepResult = step.Run();
                    mLogger.AddDividerLine();
                    //Check step result
                    switch (stepResult)
                    {
                        case StepResult.Success:
                            {
                                stepStatusMessage = string.Format(STEPRESULT_SUCCESS_MESSAGE, stepId, step.Name);
                                mLogger.LogInformation("Upgrade", STEPRESULTS, stepStatusMessage);
                                mUpgradeViewLoggerService?.LogToUpgradeView(stepStatusMessage);
                                break;
                            }
                        case StepResult.AlreadyRun:
                            {
                                stepStatusMessage = string.Format(STEPRESULT_ALREADYRUN_MESSAGE, stepId, step.Name);
                                mLogger.LogInformation("Upgrade", STEPRESULTS, stepStatusMessage);
                                mUpgradeViewLoggerService?.LogToUpgradeView(stepStatusMessage);
                                break;
                            }
                        case StepResult.Error:
                            {
                                // This flag alone makes Upgrade return false, while later steps
                                // still run.
                                upgradeAnyCheckFailure = true;
                                stepStatusMessage = string.Format(STEPRESULT_ERROR_MESSAGE, stepId,
                                                                 step.Name);
                                mLogger.LogError("Upgrade", STEPRESULTS, stepStatusMessage);
                                mStepResultsSummary.Add(stepStatusMessage);
                                mUpgradeViewLoggerService?.LogToUpgradeView(stepStatusMessage);
                                break;
                            }
                        case StepResult.ErrorAbort:
                            {
                                upgradeAnyCheckFailure = true;
                                // This flag stops the loop and also prevents the project upgrade
                                // after the loop.
                                upgradeAbort = true;
                                stepStatusMessage = string.Format(STEPRESULT_ERROR_MESSAGE, stepId,
                                                                 step.Name);
                                mLogger.LogError("Upgrade", STEPRESULTS, stepStatusMessage);
                                mUpgradeViewLoggerService?.LogToUpgradeView(stepStatusMessage);
                                mStepResultsSummary.Add(stepStatusMessage);
                                mLogger.LogError("Upgrade", STEPRESULT_ABORT_MESSAGE);
                                mStepResultsSummary.Add(STEPRESULT_ABORT_MESSAGE);
                                break;
                            }
                        case StepResult.Warning:
                            {
                                // A warning only changes the final message; it does not affect the
                                // return value.
                                upgradeAnyWarning = true;
                                stepStatusMessage = string.Format(STEPRESULT_WARNING_MESSAGE, stepId, step.Name);
                                mLogger.LogInformation("Upgrade", STEPRESULTS, stepStatusMessage);
                                mUpgradeViewLoggerService?.LogToUpgradeView(stepStatusMessage);
                                break;
                            }
                    }
                    mLogger.AddEmptyLine();
                }
                catch (Exception ex)
                {
                    // Any exception from a step ends the upgrade here: no project upgrade, no
                    // summary, no final status line and no log launch, and projectFile is cleared.
                    mProcessingIndicator?.Clear(true);
                    mLogger.AddEmptyLine();
                    stepStatusMessage = $"Unexpected error running step {stepId}: {step.Name}";
                    mLogger.LogError(ex, stepStatusMessage);
                    mUpgradeViewLoggerService?.LogToUpgradeView(stepStatusMessage);
                    mLogger.AddEmptyLine();
                    mLogger.LogError("Terminating upgrade");
                    projectFile = null;
                    return false;
                }

                // The path is taken from the copy-files step whatever its result, including Error,
                // and becomes the input to UpgradeProject.
                var fileStep = step as ICopyFilesStep;
                if (fileStep != null)
                {
                    projectFile = fileStep.NewProjectFile;
                }
            }

            mProcessingIndicator?.Clear(true);
            mUpgradeViewLoggerService?.UpdateCurrentStep(string.Empty);

            // The project upgrade is skipped after an abort or when options.NoUpgrade is set.
            // Otherwise a missing project file path counts as a failure.
            if (!upgradeAbort && !options.NoUpgrade)
            {
                if (string.IsNullOrEmpty(projectFile))
                {
                    upgradeAnyCheckFailure = true;
                    var message = "Project upgrade failed. Unexpected empty project file path.";
                    mLogger.LogError(message);
                    mUpgradeViewLoggerService?.LogToUpgradeView(message);
                }
                else
                {
                    if (!UpgradeProject(projectFile, out var errors))
                    {
                        upgradeAnyCheckFailure = true;
                        if (errors != null)
                        {
                            // Only entries of type Error are logged, and the failure line is
                            // repeated after each one. If there are no Error entries, nothing is
                            // logged, but the run still counts as failed.
                            foreach (var error in errors.Where(e => e.Type == UpgradeErrorType.Error))
                            {
                                mLogger.LogError(error.Message);
                                mUpgradeViewLoggerService?.LogToUpgradeView(error.Message);

                                var message = "Project upgrade failed: " + projectFile;
                                mLogger.LogError(message);
                                mUpgradeViewLoggerService?.LogToUpgradeView(message);
                            }
                        }
                    }
                }
            }

            mLogger.AddEmptyLine();
            if (mStepResultsSummary.Count > 0)
            {
                mLogger.LogInformation(string.Empty);
                mLogger.LogInformation(STEPRESULTS_SUMMARY);
                mStepResultsSummary.ForEach(m => mLogger.LogInformation(m));
            }

            // The order of these checks sets the final status: warnings with no failure, then
            // success, then aborted, then errors. For example, one warning plus one Error step
            // gives "COMPLETED WITH ERRORS".
            if (upgradeAnyWarning && !upgradeAnyCheckFailure)
            {
                mLogger.LogInformation(UPGRADE_COMPLETED_WITH_WARNINGS);
                mUpgradeViewLoggerService?.LogToUpgradeView(UPGRADE_COMPLETED_WITH_WARNINGS);
            }
            else if (!upgradeAnyCheckFailure)
            {
                mLogger.LogInformation(UPGRADE_COMPLETED_SUCCESSFULLY);
                mUpgradeViewLoggerService?.LogToUpgradeView(UPGRADE_COMPLETED_SUCCESSFULLY);
            }
            else if (upgradeAbort)
            {
                mLogger.LogInformation(UPGRADE_ABORTED);
                mUpgradeViewLoggerService?.LogToUpgradeView(UPGRADE_ABORTED);
            }
            else
            {
                mLogger.LogInformation(UPGRADE_COMPLETED_WITH_ERRORS);
                mUpgradeViewLoggerService?.LogToUpgradeView(UPGRADE_COMPLETED_WITH_ERRORS);
            }

            // On success the log opens unless DoNotShowLog or ShowLogOnErrorsOnly is set. On
            // failure it opens only when ShowLogOnErrorsOnly is set, whatever DoNotShowLog says.
            if (!upgradeAnyCheckFailure)
            {
                if (!options.DoNotShowLog && !options.ShowLogOnErrorsOnly)
                {
                    mLogFileLauncher.ShowLog();
                }
            }
            else
            {
                if (options.ShowLogOnErrorsOnly)
                {
                    mLogFileLauncher.ShowLog();
                }
                // Clearing the path means callers receive a project file only when the method
                // returns true.
                projectFile = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true with errors still null when no IProjectUpgradeService is registered or the
        /// path needs no upgrade. It reads mDIProvider, which only Initialize sets.
        /// </summary>
        private bool UpgradeProject(string path, out IEnumerable<ProjectUpgradeError> errors)
        {
            errors = null;
            var upgradeService = mDIProvider.TryGetInstance<IProjectUpgradeService>();
            if (upgradeService == null || !upgradeService.ProjectUpgradeRequired(path))
            {
                return true;
            }

            mProcessingIndicator.Show("Upgrading project...");

            try
            {
                return upgradeService.UpgradeProject(path, out errors);
            }
            finally
            {
                // The indicator is cleared even if the service throws. Because this call is
                // outside the step try block, that exception propagates out of Upgrade.
                mProcessingIndicator.Clear();
            }
        }
        #endregion
    }
}

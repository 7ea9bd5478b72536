/*
 * Collects process memory dumps, either headless from command-line flags or through an interactive
 * report-problem utility. Initialize builds the settings store in a fixed order: it registers
 * utility factories, stores the defaults declared on DumpOptions, overlays validated config
 * values, then fills any required defaults still missing. A headless run splits the arguments and
 * warns about deprecated legacy flags. It then parses the rest into DumpOptions, turns each
 * matching process into one ProcessTask and runs them through a SyncTaskController, honouring
 * PauseOnExit on every way out. The wizards share one lazily created SharedViewModelData, which
 * also serves as their navigation manager.
 */
using CommandLine;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Diagnostics.Common.Services.Utilities.Process;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.Legacy;
using Torrovio.Diagnostics.ProcessService.Models;
using Torrovio.Diagnostics.ProcessService.Services;
using Torrovio.Diagnostics.ProcessService.Shared;
using Torrovio.Diagnostics.ProcessService.Tasks;
using Torrovio.Diagnostics.ProcessService.UI;
using Torrovio.Diagnostics.ProcessService.UI.Monitor;
using Torrovio.Diagnostics.ProcessService.UI.Performance;
using Torrovio.Diagnostics.ProcessService.UI.ReportProblem;
using Torrovio.Diagnostics.ProcessService.UI.Wizard;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.ProcessService;

/// <summary>
/// The using aliases at the top bind Service and ServiceType to the Torrovio.RaltaRix types,
/// registering this class as the IProcessService implementation of utility type.
/// </summary>
[Service(typeof(Common.Services.IProcessService), ServiceType.Utility)]
public class ProcessService : BaseDiagnosticsService, Common.Services.IProcessService
{
    /// <summary>
    /// Used as the prefix for log and exception messages, and as the config section name read in
    /// ParseAppSettings. Because it comes from nameof, renaming the class changes which settings
    /// are loaded.
    /// </summary>
    private const string CLASS_NAME = nameof(ProcessService);

    private readonly IProcessValidationService mProcessValidationService;
    private readonly IPathService mPathService;
    private readonly IFileSystemService mFileSystemService;
    private readonly IConsoleLoggerService mConsoleLoggerService;
    private readonly ICommandLineService mCommandLineService;
    private readonly IApplicationProcessService mApplicationProcessService;
    private readonly IProcessServiceSettingsService mProcessServiceSettingsService;
    private readonly IDumpModeOptionsLoaderService mDumpModeOptionsLoaderService;
    private readonly ITaskResultService mTaskResultService;

    /// <summary>
    /// Stays null until the first call to GetSharedViewModelData and is then reused, so every
    /// wizard built by the factories below works on the same instance.
    /// </summary>
    private SharedViewModelData mSharedViewModelData;

    /// <summary>
    /// Only stores the dependencies. diContainer, fileLoggerService and configService go to the
    /// base class, and the code below reaches them as mDiContainer, mFileLoggerService and
    /// mConfigService.
    /// </summary>
    public ProcessService(
        IDIContainer diContainer,
        ITaskResultService taskResultService,
        IProcessValidationService processValidationService,
        IProcessServiceSettingsService processServiceSettingsService,
        IPathService pathService,
        IFileSystemService fileSystemService,
        ICommandLineService commandLineService,
        IConfigService configService,
        IApplicationProcessService applicationProcessService,
        IConsoleLoggerService consoleLoggerService,
        IDumpModeOptionsLoaderService dumpModeOptionsLoaderService,
        IFileLoggerService fileLoggerService
        )
        : base(diContainer, fileLoggerService, configService)
    {
        mProcessValidationService = processValidationService;
        mProcessServiceSettingsService = processServiceSettingsService;
        mPathService = pathService;
        mFileSystemService = fileSystemService;
        mCommandLineService = commandLineService;
        mApplicationProcessService = applicationProcessService;
        mConsoleLoggerService = consoleLoggerService;
        mDumpModeOptionsLoaderService = dumpModeOptionsLoaderService;
        mTaskResultService = taskResultService;
    }

    /// <summary>
    /// The order matters. Attribute defaults go in before config values, so a configured value for
    /// the same key is added later, and EnsureRequiredDefaults runs last so it sees both sources.
    /// </summary>
    public override void Initialize()
    {
        AddUtilityCallbacks();

        ParseDefaultSettings();
        ParseAppSettings();

        mProcessServiceSettingsService.EnsureRequiredDefaults();

        mFileLoggerService.Info($"<------------------------------------- SETTINGS INITIALIZED ------------------------------------->");
    }

    public override void ProcessHeadlessMode(string[] args)
    {
        // Splits the arguments into legacy flags and current utility flags. The legacy part is
        // parsed only to report deprecated options and never drives the run.
        mDumpModeOptionsLoaderService.FilterLegacyArgs(args, out string[] legacyArgs, out string[] utilityArgs);

        Parser parser = mCommandLineService.UtilityCommandParserSettings();

        // No WithNotParsed is attached here, so a failed legacy parse prints nothing and the
        // utility parse still goes ahead.
        parser.ParseArguments<DeprecatedLegacyDumpOptions>(legacyArgs)
            .WithParsed(ProcessDeprecatedLegacyOptions);

        // App settings are logged only after a successful parse, right before the run. On a failed
        // parse the errors go to ProcessCommandLineError and nothing executes.
        parser.ParseArguments<DumpOptions>(utilityArgs)
            .WithParsed(options =>
            {
                LogAppSettings();
                ExecuteHeadlessMode(options);
            })
            .WithNotParsed(mCommandLineService.ProcessCommandLineError);
    }

    public override void ProcessUtilityMode(string[] args)
    {
        // Unlike headless mode, every argument goes straight into DumpOptions without legacy
        // filtering.
        mCommandLineService.UtilityCommandParserSettings().ParseArguments<DumpOptions>(args)
            .WithParsed(ExecuteUtilityMode)
            .WithNotParsed(mCommandLineService.ProcessCommandLineError);
    }

    /// <summary>
    /// Turns the Default of each OptionAttribute on DumpOptions into a stored setting, keyed by the
    /// attribute's LongName and holding the value's ToString text; a bool default of false, for
    /// example, would be stored as 'False'. Properties without an OptionAttribute are skipped, and
    /// a property with more than one stops initialization with an exception.
    /// </summary>
    private void ParseDefaultSettings()
    {
        mFileLoggerService.Info($"<------------------------------------- DEFAULT DUMP OPTIONS ------------------------------------->");

        Type dumpOptions = typeof(DumpOptions);
        PropertyInfo[] props = dumpOptions.GetProperties();

        foreach (PropertyInfo prop in props)
        {
            OptionAttribute[] attrs = prop.GetCustomAttributes(typeof(OptionAttribute), false) as OptionAttribute[];

            if (attrs == null || attrs.Length == 0) { continue; }

            if (attrs.Length != 1)
            {
                throw new ApplicationException($"{CLASS_NAME}: Properties in DumpOptions should have exactly one OptionAttribute");
            }

            // The Default check comes before the LongName check, so an option with no default is
            // skipped even when it also lacks a LongName. Only options that have a default must
            // have one.
            if (attrs[0].Default == null) { continue; }

            if (string.IsNullOrWhiteSpace(attrs[0].LongName))
            {
                throw new ApplicationException($"{CLASS_NAME}: Properties in DumpOptions must have a LongName option");
            }

            mProcessServiceSettingsService.AddSetting(attrs[0].LongName, attrs[0].Default.ToString());

            mFileLoggerService.Info($"{CLASS_NAME}.{prop.Name}: Saved default setting [{attrs[0].LongName} = '{attrs[0].Default}']");
        }
    }

    /// <summary>
    /// Reads the config section named by CLASS_NAME. ValidateArg judges each pair and may rewrite
    /// its value, so the stored text is replaceValue rather than the raw config text. Invalid pairs
    /// are only logged as warnings, which leaves any default stored earlier for that key in place.
    /// </summary>
    private void ParseAppSettings()
    {
        mFileLoggerService.Info("<------------------------------------- CONFIG SETTINGS ------------------------------------------>");

        Dictionary<string, string> settings = mConfigService.GetConfigServiceSettings(CLASS_NAME);

        foreach (KeyValuePair<string, string> kvp in settings)
        {
            if (mProcessValidationService.ValidateArg(kvp.Key, kvp.Value, out string replaceValue))
            {
                mProcessServiceSettingsService.AddSetting(kvp.Key, replaceValue);

                mFileLoggerService.Info($"{CLASS_NAME}: Updated setting [{kvp.Key} = '{replaceValue}']");
            }
            else
            {
                mFileLoggerService.Warn($"{CLASS_NAME}: Invalid value [{kvp.Key} = '{kvp.Value}']");
            }
        }
    }

    /// <summary>
    /// Registers creation callbacks instead of instances, so a utility is built and initialized
    /// only when its callback is invoked.
    /// </summary>
    private void AddUtilityCallbacks()
    {
        mDiContainer.AddService(typeof(IDumpWizardUtility), OnCreateWizardUtility);
        mDiContainer.AddService(typeof(IProcessMonitorUtility), OnCreateMonitorUtility);
        mDiContainer.AddService(typeof(IProcessPerformanceUtility), OnCreatePerformanceUtility);
        mDiContainer.AddService(typeof(IReportProblemUtility), OnCreateReportProblemUtility);
    }

    /// <summary>
    /// Each factory builds its utility and calls Initialize before returning it. Only the dump
    /// wizard and the report-problem wizard receive the shared view manager.
    /// </summary>
    private object OnCreateWizardUtility(IServiceContainer container, Type serviceType)
    {
        IDumpWizardUtility util = new DumpWizard(GetSharedViewManager(), mFileLoggerService);
        util.Initialize();
        return util;
    }
    private object OnCreateMonitorUtility(IServiceContainer container, Type serviceType)
    {
        IProcessMonitorUtility util = new MonitorView(mFileLoggerService);
        util.Initialize();
        return util;
    }
    private object OnCreatePerformanceUtility(IServiceContainer container, Type serviceType)
    {
        IProcessPerformanceUtility util = new PerformanceView(mFileLoggerService);
        util.Initialize();
        return util;
    }

    private object OnCreateReportProblemUtility(IServiceContainer container, Type serviceType)
    {
        // Both shared arguments are the same mSharedViewModelData object, passed once as view data
        // and once as navigation manager.
        IReportProblemUtility util = new ReportProblemWizard(GetSharedViewModelData(), GetSharedViewManager(), mFileLoggerService);
        util.Initialize();
        return util;
    }

    /// <summary>
    /// Warnings go to the console, not the file log. When no deprecated options are found the
    /// method stays silent.
    /// </summary>
    private void ProcessDeprecatedLegacyOptions(DeprecatedLegacyDumpOptions deprecatedLegacyDumpOptions)
    {
        var options = mDumpModeOptionsLoaderService.GetDeprecatedLegacyOptions(deprecatedLegacyDumpOptions);

        if(options.Count == 0)
        {
            return;
        }

        mConsoleLoggerService.Warn($"A total of {options.Count} deprecated options were found.");
        mConsoleLoggerService.Warn($"The following options provided are no longer in use.\n{string.Join(", ", options.ToArray())}\n\n");
    }

    /// <summary>
    /// The capture flags and mode are read from the loader's validated options, but the process id
    /// and the process list are read from the parsed options directly. Outside OnlyCaptureLogs
    /// mode, processes are gathered from the flags, then the id, then the name list, each becoming
    /// one ProcessTask.
    /// </summary>
    private void ExecuteHeadlessMode(DumpOptions options)
    {
        mConsoleLoggerService.Info($"{CLASS_NAME} has been started in '{options.DumpMode}' mode");

        mDumpModeOptionsLoaderService.Load(options);
        var validDumpOptions = mDumpModeOptionsLoaderService.GetDumpOptions();
        var processTasks = new List<ProcessTask>();

        // Skips any process whose id already matches a task's TaskId, so a process matched both by
        // a flag and by ProcessId is queued once. IsTorrovioInjected is looked up for each process
        // and stored on its task.
        void AddProcess(Process process)
        {
            if (processTasks.FirstOrDefault((pTask) => pTask.TaskId == process.Id) != null) { return; }

            DumpTaskProcess dumpTaskProcess = new DumpTaskProcess
            {
                DumpMode = options.DumpMode,
                Id = process.Id,
                IsTorrovioInjected = mApplicationProcessService.IsTorrovioInjected(process),
                Name = process.ProcessName,
                WindowTitle = process.MainWindowTitle,
                DumpPaths = new List<string>()
            };

            processTasks.Add(new ProcessTask(dumpTaskProcess, mTaskResultService, mDiContainer, mFileLoggerService));
        };

        // At this point processTasks is still empty, so this mode hands the controller no process
        // tasks and never searches the running processes.
        if (validDumpOptions.DumpMode == DumpMode.OnlyCaptureLogs)
        {
            SyncTaskController syncTaskController = new SyncTaskController(mDiContainer);
            syncTaskController.ExecuteTasks(processTasks.ToList<IDiagnosticTask>(), mTaskResultService);
            Exit(validDumpOptions);
            return;
        }

        mConsoleLoggerService.Info("Finding processes based on the command line options");

        List<Process> runningProcesses = mApplicationProcessService.GetRunningProcesses();

        // The else-if chain tests Studio first, then Runtime, then injected non-product processes,
        // and a process that matches an earlier test is not tested again. Each test counts only
        // when its flag is set in the validated options.
        foreach (var process in runningProcesses)
        {
            if (validDumpOptions.DumpStudio && mApplicationProcessService.IsTorrovioStudioProcess(process))
            {
                AddProcess(process);
            }
            else if (validDumpOptions.DumpRuntime && mApplicationProcessService.IsTorrovioRuntimeProcess(process))
            {
                AddProcess(process);
            }
            else if (validDumpOptions.DumpInjected && !mApplicationProcessService.IsTorrovioProductProcess(process) && mApplicationProcessService.IsTorrovioInjected(process))
            {
                AddProcess(process);
            }
        }

        // A ProcessId of 0 means none was given. When the id cannot be resolved the run stops
        // here, so processes already matched by the flags are not dumped either.
        if (options.ProcessId != 0)
        {
            Process process = mApplicationProcessService.GetProcessById(options.ProcessId);

            if (process == null)
            {
                string errString =
                    $"Failure finding process associated with process id '{options.ProcessId}', review logs for more details.";
                mFileLoggerService.Error(errString, null, LogCategories.Default, true);
                Exit(validDumpOptions);
                return;
            }

            AddProcess(process);
        }

        if (!string.IsNullOrEmpty(options.DumpProcessList))
        {
            // The list is split on commas only, without trimming, so 'a, b' looks up 'a' and ' b'.
            // Names with no match are passed over as long as at least one other name matches. If
            // none match, the run stops without dumping anything, flag matches included.
            string[] processArray = options.DumpProcessList.Split(',');
            var processList = new List<Process>();

            foreach (string process in processArray)
            {
                processList.AddRange(mApplicationProcessService.GetProcessesByName(process));
            }

            if (processList.Count == 0)
            {
                string errString =
                    $"Failure finding process associated with process name '{options.DumpProcessList}', review logs for more details.";
                mFileLoggerService.Error(errString, null, LogCategories.Default, true);
                Exit(validDumpOptions);
                return;
            }

            foreach (var process in processList)
            {
                AddProcess(process);
            }
        }

        // Reached when no flag, id or name produced a process. The run then ends without starting
        // the controller.
        if (processTasks.Count == 0)
        {
            mConsoleLoggerService.Warn("No processes found to capture based on provided command line args, Exiting.");
            Exit(validDumpOptions);
            return;
        }

        mConsoleLoggerService.Info($"Found {processTasks.Count} processes to collect dump");

        // The completion message and Exit follow only once ExecuteTasks returns.
        var taskController = new SyncTaskController(mDiContainer);

        taskController.ExecuteTasks(processTasks.ToList<IDiagnosticTask>(), mTaskResultService);

        mConsoleLoggerService.Info("All tasks has been completed successfully");

        Exit(validDumpOptions);      
    }

    /// <summary>
    /// Only ReportProblem is served: its utility is fetched through GetUtility, and its View
    /// becomes this service's View. Any other utility name is logged and raises an exception, whose
    /// message shows the parsed name rather than the validated one.
    /// </summary>
    private void ExecuteUtilityMode(DumpOptions options)
    {
        mDumpModeOptionsLoaderService.Load(options);
        var validDumpOptions = mDumpModeOptionsLoaderService.GetDumpOptions();

        if (validDumpOptions.ProcessUtilityName == UtilityName.ReportProblem)
        {
            IDiagnosticsUtility util = GetUtility(typeof(IReportProblemUtility));

            View = util.View;
            return;
        }

        string message = $"{options.ProcessUtilityName} is not supported by this service";

        mFileLoggerService.Warn(message);
        throw new ApplicationException(message);
    }

    /// <summary>
    /// Every way out of a headless run comes through here. It waits for the user only when the
    /// validated PauseOnExit is set and otherwise returns at once.
    /// </summary>
    private void Exit(DumpOptions validDumpOptions)
    {
        if (!validDumpOptions.PauseOnExit) { return; }

        mCommandLineService.WaitForExit();
    }

    /// <summary>
    /// Writes each line returned by GetAppSettings under LogCategories.None, after a header line.
    /// It is called only once parsing has succeeded.
    /// </summary>
    private void LogAppSettings()
    {
        mFileLoggerService.Info($"<---------------------------------------- APP SETTINGS ----------------------------------------->");

        IList<string> settings = mProcessServiceSettingsService.GetAppSettings();

        foreach (string setting in settings)
        {
            mFileLoggerService.Info(setting, LogCategories.None);
        }

    }

    public string CaptureDump(uint pid)
    {
        string outputFile = GenerateTempDirName();


        return null;
    }

    public List<string> CaptureDump(string processName)
    {
        string outputFile = GenerateTempDirName();


        return null;
    }

    public List<string> DumpHungProcesses()
    {
        string outputFile = GenerateTempDirName();

        return null;
    }

    /// <summary>
    /// Builds a folder name from 'Diagnostics_' plus the local time down to ten-thousandths of a
    /// second, joins it to the expanded OUTPUT_DIR value and has the file system service create it.
    /// Two calls within the same ten-thousandth of a second get the same name. A false result from
    /// CreateTempDirectory becomes an ApplicationException.
    /// </summary>
    private string GenerateTempDirName()
    {
        string baseOutputLoc = Environment.ExpandEnvironmentVariables(DumpConstants.OUTPUT_DIR);
        string fileName = $"Diagnostics_{DateTime.Now:yyyyMMdd_HHmmssffff}";

        string outputFile = mPathService.CombinePath(baseOutputLoc, fileName);

        if (!mFileSystemService.CreateTempDirectory(outputFile))
        {
            throw new ApplicationException($"{CLASS_NAME}: Failed to create temporary directory for dump collection");
        }

        return outputFile;
    }

    /// <summary>
    /// On the first call, ??= creates the shared data from the settings service and the file
    /// logger. Every later call returns that same instance.
    /// </summary>
    internal ISharedViewModelData GetSharedViewModelData()
    {
        mSharedViewModelData ??= new SharedViewModelData(mProcessServiceSettingsService, mFileLoggerService);
        return mSharedViewModelData;
    }

    /// <summary>
    /// Returns the same object as GetSharedViewModelData under its navigation interface, so the
    /// wizards' view manager and view data are one instance.
    /// </summary>
    internal INavigationViewManager GetSharedViewManager() => GetSharedViewModelData();
}

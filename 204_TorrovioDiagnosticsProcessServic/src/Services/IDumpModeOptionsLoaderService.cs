/*
 * Separates command-line arguments into legacy and process-service sets, and stores dump-mode
 * options as lower-case string settings for the rest of the service. Load writes each flag into
 * IProcessServiceSettingsService. It runs the process list and process id through
 * IProcessValidationService, and clears either one on the caller's DumpOptions when it fails. The
 * result is kept so GetDumpOptions can return it later, which means Load must run first.
 * FilterLegacyArgs pairs each "--" option with an optional following value, and
 * GetDeprecatedLegacyOptions lists the names of deprecated options that were given a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Legacy;
using Torrovio.Diagnostics.ProcessService.Models;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.ProcessService.Services
{
    /// <summary>
    /// Dump mode Option Loader service contract
    /// </summary>
    public interface IDumpModeOptionsLoaderService
    {
        /// <summary>
        /// Loads the dump mode options into <see cref="IProcessServiceSettingsService"/> and validate against the corresponding validators
        /// </summary>
        /// <param name="dumpOptions">Dump options like dump studio,dump runtime,pause on exit to be loaded into dumpmode options.</param>
        void Load(DumpOptions dumpOptions);

        /// <summary>
        /// To get the list of dump mode options from settings
        /// </summary>
        /// <returns>List of dump options as type <see cref="DumpOptions"/></returns>
        DumpOptions GetDumpOptions();

        /// <summary>
        /// Filter and separates legacy/unsupported args and process service args
        /// </summary>
        /// <param name="sourceArgs">Collection of args from commandline</param>
        /// <param name="legacyArgs">Out param filled with legacy args</param>
        /// <param name="utilityArgs">Out param filled with process service utility args</param>
        void FilterLegacyArgs(string[] sourceArgs, out string[] legacyArgs, out string[] utilityArgs);

        /// <summary>
        /// Filters out the deprecated arguments that were passed in DeprecatedLegacyDumpOptions model
        /// </summary>
        /// <param name="deprecatedLegacyDumpOptions"> List of deprecated dump args. </param>
        /// <returns> List of deprecated commandline arguments.</returns>
        List<string> GetDeprecatedLegacyOptions(DeprecatedLegacyDumpOptions deprecatedLegacyDumpOptions);

    }
    /// <summary>
    /// Dump mode Option Loader service. It is implemented as a singleton service.
    /// </summary>
    [Service(typeof(IDumpModeOptionsLoaderService), serviceType: ServiceType.Singleton)]
    public class DumpModeOptionsLoaderService : IDumpModeOptionsLoaderService
    {
        /// <summary>
        /// CLASS_NAME constant
        /// </summary>
        private const string CLASS_NAME = nameof(DumpModeOptionsLoaderService);

        /// <summary>
        /// Prefix used for options
        /// </summary>
        private const string OPTION_PREFIX = "--";

        /// <summary>
        /// --help option
        /// </summary>
        private const string HELP_OPTION = OPTION_PREFIX + "help";

        /// <summary>
        /// --version option
        /// </summary>
        private const string VERSION_OPTION = OPTION_PREFIX + "version";

        /// <summary>
        /// ProcessValidationService instance
        /// </summary>
        private readonly IProcessValidationService mProcessValidationService;

        /// <summary>
        /// ProcessServiceSettingsService instance
        /// </summary>
        private readonly IProcessServiceSettingsService mProcessServiceSettingsService;

        /// <summary>
        /// FileLoggerService instance
        /// </summary>
        private readonly IFileLoggerService mFileLoggerService;

        /// <summary>
        /// DumpOptions property
        /// </summary>
        /// /// <value>Type = DumpOptions </value>
        private DumpOptions? mDumpOptions;

        /// <summary>
        /// DumpModeOptionsLoaderService Constructor
        /// </summary>
        /// <param name="processServiceSettingsService">IProcessServiceSettingsService param </param>
        /// <param name="processValidationService">IProcessValidationService param </param>
        /// <param name="fileLoggerService">IFileLoggerService param </param>
        public DumpModeOptionsLoaderService(IProcessServiceSettingsService processServiceSettingsService, IProcessValidationService processValidationService,
                              IFileLoggerService fileLoggerService)
        {
            mProcessValidationService = processValidationService;
            mProcessServiceSettingsService = processServiceSettingsService;
            mFileLoggerService = fileLoggerService;
        }

        /// <summary>
        /// Load method
        /// </summary>
        /// <param name="dumpOptions">DumpOptions param</param>
        public void Load(DumpOptions dumpOptions)
        {
            // Prefix for log lines, e.g. "DumpModeOptionsLoaderService.Load", so each entry shows
            // where it came from.
            const string METHOD_NAME = CLASS_NAME + "." + nameof(Load);

            // The studio and runtime flags are stored under the keys "CaptureStudio" and
            // "CaptureRuntime", not under their property names. Each bool is lower-cased, so true
            // is stored as "true".
            mProcessServiceSettingsService.AddSetting("CaptureStudio", dumpOptions.DumpStudio.ToString().ToLower());
            mProcessServiceSettingsService.AddSetting("CaptureRuntime", dumpOptions.DumpRuntime.ToString().ToLower());
            mProcessServiceSettingsService.AddSetting(nameof(dumpOptions.PauseOnExit), dumpOptions.PauseOnExit.ToString().ToLower());
            mProcessServiceSettingsService.AddSetting(nameof(dumpOptions.DumpInjected), dumpOptions.DumpInjected.ToString().ToLower());
            // The enum name is lower-cased before it is stored, e.g. DumpMode.DumpNow is stored as
            // "dumpnow".
            mProcessServiceSettingsService.AddSetting(nameof(dumpOptions.DumpMode), dumpOptions.DumpMode.ToString().ToLower());

            // The validator returns its own output string through processList, and that output,
            // not the raw input, is both stored and written back into the caller's options.
            if (mProcessValidationService.ValidateString(nameof(dumpOptions.DumpProcessList), dumpOptions.DumpProcessList, out string processList))
            {
                mProcessServiceSettingsService.AddSetting(nameof(dumpOptions.DumpProcessList), processList);
                dumpOptions.DumpProcessList = processList;
                mFileLoggerService.Info($"{METHOD_NAME}: Saved commandline option [{nameof(dumpOptions.DumpProcessList)} = {processList}]");
            }
            else
            {
                // A rejected process list is not written to settings, and it is cleared on the
                // options object so later readers see no list at all.
                dumpOptions.DumpProcessList = string.Empty;
                mFileLoggerService.Warn($"{METHOD_NAME}.{nameof(dumpOptions.DumpProcessList)}: '{dumpOptions.DumpProcessList}' is not a valid string");
            }

            // The process id is validated through its decimal text form, e.g. 1234 is checked as
            // "1234".
            if (mProcessValidationService.ValidateInt(nameof(dumpOptions.ProcessId), dumpOptions.ProcessId.ToString()))
            {
                mProcessServiceSettingsService.AddSetting(nameof(dumpOptions.ProcessId), dumpOptions.ProcessId.ToString());
                mFileLoggerService.Info($"{METHOD_NAME}: Saved commandline option [{nameof(dumpOptions.ProcessId)}  =  {dumpOptions.ProcessId}]");
            }
            else
            {
                // When the id is rejected, no setting is written and the options carry 0 as the id
                // from here on.
                dumpOptions.ProcessId = 0;
                mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(dumpOptions.ProcessId)}   =   {dumpOptions.ProcessId}' is not a valid int");
            }

            // The options are kept for GetDumpOptions, after the list and id fields above have
            // been updated to their validated or cleared values.
            mDumpOptions = dumpOptions;
        }

        /// <summary>
        /// GetDumpOptions method
        /// </summary>
        /// <returns>DumpOptions object</returns>
        public DumpOptions GetDumpOptions()
        {
            // Returns the options saved by the last Load, or null if Load has not run yet.
            return mDumpOptions ??= null!;
        }

        /// <summary>
        /// FilterLegacyArgs method
        /// </summary>
        /// <param name="sourceArgs">SourceArgs param</param>
        /// <param name="legacyArgs">LegacyArgs param</param>
        /// <param name="utilityArgs">UtilityArgs param</param>
        public void FilterLegacyArgs(string[] sourceArgs, out string[] legacyArgs, out string[] utilityArgs)
        {
            // Joins arguments with single spaces for logging, e.g. ["--a", "b"] becomes "--a b".
            // An empty array gives an empty string.
            static string LogArgs(string[] args)
            {
                StringBuilder builder = new();
                foreach (string arg in args)
                {
                    builder.Append($"{arg} ");
                }
                return builder.ToString().TrimEnd();
            }

            List<string> legacyArgList = new();
            List<string> utilityArgList = new();

            // Each "--" option is routed to one list, together with the next argument when that
            // argument is not itself an option. An argument that is not an option and is not such
            // a value is dropped.
            for (int i = 0; i < sourceArgs.Length; i++)
            {
                // "--help" or "--version" is matched case-insensitively and goes to the utility
                // list. Scanning then stops, so every argument after it is dropped.
                if (sourceArgs[i].Equals(HELP_OPTION, StringComparison.CurrentCultureIgnoreCase) || sourceArgs[i].Equals(VERSION_OPTION, StringComparison.CurrentCultureIgnoreCase))
                {
                    utilityArgList.Add(sourceArgs[i]);
                    break;
                }

                // An argument without the "--" prefix is only ever kept as the value of the option
                // just before it, which is handled when that option is reached.
                if (sourceArgs[i].StartsWith(OPTION_PREFIX))
                {
                    // Every "--" in the argument is removed before the key is looked up
                    // case-insensitively in DumpConstants.OsDumpKeys. A match marks the option as
                    // legacy.
                    if(DumpConstants.OsDumpKeys.Contains(sourceArgs[i].Replace(OPTION_PREFIX,string.Empty), StringComparer.CurrentCultureIgnoreCase)) 
                    {
                        legacyArgList.Add(sourceArgs[i]);

                        // The bounds check comes first so that the last argument never reads past
                        // the array. A following option is not taken as a value, because it gets
                        // its own pass through the loop.
                        if (i != sourceArgs.Length - 1 && !sourceArgs[i + 1].StartsWith(OPTION_PREFIX))
                        {
                            legacyArgList.Add(sourceArgs[i + 1]);
                        }
                    }
                    else
                    {
                        // Any "--" option that is not a legacy key is treated as a process-service
                        // utility option.
                        utilityArgList.Add(sourceArgs[i]);

                        if (i != sourceArgs.Length - 1 && !sourceArgs[i + 1].StartsWith(OPTION_PREFIX))
                        {
                            utilityArgList.Add(sourceArgs[i + 1]);
                        }
                    }
                }
            }

            legacyArgs = legacyArgList.ToArray();
            utilityArgs = utilityArgList.ToArray();
            // Builds count-and-list summaries for the log, with "<empty>" when a list has nothing
            // in it.
            var legacyInfo = $"{legacyArgs.Length} unsupported args: {(legacyArgs.Length > 0 ? LogArgs(legacyArgs) : "<empty>")}";
            var utilityInfo = $"{utilityArgs.Length} utility args: {(utilityArgs.Length > 0 ? LogArgs(utilityArgs) : "<empty>")}";

            mFileLoggerService.Info($"{CLASS_NAME}.{nameof(FilterLegacyArgs)}: Separated {sourceArgs.Length} args into {legacyInfo}, and {utilityInfo}");
            // Counts differ when arguments were dropped. For example, ["--x", "1", "2"] keeps
            // "--x" and "1" but drops "2", so 3 source args against 2 kept triggers the warning.
            if (sourceArgs.Length != (legacyArgs.Length + utilityArgs.Length))
            {
                mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(FilterLegacyArgs)}: Some source args were dropped: {LogArgs(sourceArgs)}");
            }
        }

        /// <inheritdoc />
        public List<string> GetDeprecatedLegacyOptions(DeprecatedLegacyDumpOptions deprecatedLegacyDumpOptions)
        {
            // Adds the lower-case command-line name of each deprecated option whose value is
            // neither null nor empty, in a fixed order.
            var unSupportedargs = new List<string>();

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.IncludeDir))
            {
                unSupportedargs.Add("includedir");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.Email))
            {
                unSupportedargs.Add("email");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.IncludeDirFilePattern))
            {
                unSupportedargs.Add("includedirfilepattern");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.IncludeTempDir))
            {
                unSupportedargs.Add("includetempdir");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.JavaConsolePath))
            {
                unSupportedargs.Add("javaconsolepath");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.Jmap))
            {
                unSupportedargs.Add("jmap");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.MaxWait))
            {
                unSupportedargs.Add("maxwait");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.Message))
            {
                // The Message property is reported under the short name "msg", not "message".
                unSupportedargs.Add("msg");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.NoGUI))
            {
                unSupportedargs.Add("nogui");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.OnlyDump))
            {
                unSupportedargs.Add("onlydump");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.OsDir))
            {
                unSupportedargs.Add("osdir");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.SingleProcess))
            {
                unSupportedargs.Add("singleprocess");
            }

            if (!string.IsNullOrEmpty(deprecatedLegacyDumpOptions.StDir))
            {
                unSupportedargs.Add("stdir");
            }

            // Returns an empty list when none of the deprecated options were set.
            return unSupportedargs;
        }
    }
}

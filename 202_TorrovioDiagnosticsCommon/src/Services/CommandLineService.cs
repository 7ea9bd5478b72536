/*
 * Handles command-line parsing for utilities. It builds a CommandLineParser Parser with fixed
 * settings, and when parsing fails it brings up the application window, logs each error and waits
 * for a key before exit.
 */
using CommandLine;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IFileLoggerService = Torrovio.Diagnostics.Common.Startup.Services.IFileLoggerService;
using LogCategories = Torrovio.Diagnostics.Common.Startup.Services.LogCategories;

namespace Torrovio.Diagnostics.Common.Services
{
    [Registration(RegistrationType.Singleton, typeof(ICommandLineService))]
    [ExcludeFromCodeCoverage]
    public class CommandLineService : ICommandLineService
    {
        private readonly IApplicationWindowService mApplicationWindowService;
        private readonly IFileLoggerService mFileLoggerService;

        public CommandLineService(IApplicationWindowService applicationWindowService, IFileLoggerService fileLoggerService)
        {
            mApplicationWindowService = applicationWindowService;
            mFileLoggerService = fileLoggerService;
        }

        public void ProcessCommandLineError(IEnumerable<Error> errors)
        {
            mApplicationWindowService.ShowApplication();

            // The errors are materialized once so that the count and the loop do not enumerate the
            // parser's sequence twice.
            var errs = errors.ToList();

            // A lone help or version request is not treated as an error. When the parser came from
            // UtilityCommandParserSettings, its text has already gone to Console.Out, so the
            // method only waits for the user.
            if (errs.Count() == 1)
            {
                if (errs.ElementAt(0) is HelpRequestedError || errs.ElementAt(0) is VersionRequestedError)
                {
                    WaitForExit();

                    return;
                }
            }

            mFileLoggerService.Info(@"<-------------------------------------- ERRORS DETECTED ---------------------------------------->", LogCategories.Diagnostics);

            foreach (Error error in errs)
            {
                if (error is MissingRequiredOptionError missingRequiredOption)
                {
                    // The long option name is preferred, falling back to NameText when the option
                    // has only a short name.
                    string option = string.IsNullOrEmpty(missingRequiredOption.NameInfo.LongName) ? missingRequiredOption.NameInfo.NameText : missingRequiredOption.NameInfo.LongName;
                    mFileLoggerService.Error(@"Command line is missing required key '" + option + "'", null, LogCategories.Diagnostics, true);
                }
                else if (error is MissingValueOptionError missingValue)
                {
                    mFileLoggerService.Error(@"Command line is missing required value for key '" + missingValue.NameInfo.LongName + "'", null, LogCategories.Diagnostics, true);
                }
                else
                {
                    // Any other error type is logged through its ToString.
                    mFileLoggerService.Error(error.ToString(), null, LogCategories.Diagnostics, true);
                }
            }

            WaitForExit();
        }

        public Parser UtilityCommandParserSettings()
        {
            var utilityCommandParser = new Parser(parserSettings =>
            {
                // Help and version text go to the console, which WaitForExit then keeps open.
                parserSettings.HelpWriter = Console.Out;
                // Option names and enum values match regardless of case, "--" ends option parsing,
                // and unknown arguments are reported as errors rather than dropped.
                parserSettings.CaseSensitive = false;
                parserSettings.CaseInsensitiveEnumValues = true;
                parserSettings.EnableDashDash = true;
                parserSettings.IgnoreUnknownArguments = false;
            });

            return utilityCommandParser;
        }

        public void WaitForExit()
        {
            Console.WriteLine();
            Console.WriteLine(@"Press any key to exit...");
            // Blocks until a key is pressed on the console.
            Console.ReadKey();
        }
    }
}

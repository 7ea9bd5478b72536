/*
 * Runs automated tests for a package from the command line and turns the outcome into a process
 * exit code. Main keeps a ProductAssemblyResolver for Runtime3, with NativeFoundation, in scope
 * while Start runs. Start parses the options, builds the container through
 * TesterRegistrationService, runs the tests with IConsoleTestRunner and hands the run to
 * ITestRunReporter. The exit code is 0 when every test passed, 1 when some failed, 2 when no tests
 * were found, -1 for errors and -2 for invalid arguments.
 */
using CommandLine;
using CommandLine.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Torrovio.Design.Services;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using Torrovio.Tools.Services;
using Torrovio.Updater.TypeManagement;

namespace Torrovio.Tester
{
    [ExcludeFromCodeCoverage]
    public class TesterProgram
    {
        private const int UNEXPECTED_ERROR_EXIT_CODE = -1;
        private const int INVALID_COMMAND_LINE_ARGS_EXIT_CODE = -2;
        private const int ALL_TESTS_SUCCESS_EXIT_CODE = 0;
        private const int NOT_ALL_TESTS_SUCCESS_EXIT_CODE = 1;
        private const int NO_TEST_FOUND_EXIT_CODE = 2;

        /// <summary>
        /// Application entry point.
        /// </summary>
        /// <param name="args">The command line arguments passed from the operating system upon the application start.</param>
        public static void Main(string[] args)
        {
            using (new ProductAssemblyResolver(Products.RUNTIME3, new[] { Products.NATIVE_FOUNDATION }))
            {
                Start(args);
            }
        }

        /// <summary>
        /// Start is kept out of Main so the JIT compiles it, and loads the assemblies its types
        /// come from, only once the resolver in Main is in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Start(string[] args)
        {
            try
            {
                Parser p = new(settings =>
                {
                    // Help text goes through LocalTextWriter, option names match
                    // case-insensitively and no version option is generated.
                    settings.HelpWriter = new LocalTextWriter();
                    settings.CaseSensitive = false;
                    settings.AutoVersion = false;
                });

                // This stays null only if parsing fails, a help request included, and LogErrors
                // then ends the process, so the code below always sees parsed options.
                TesterOptions testerOptions = null;
                p.ParseArguments<TesterOptions>(args)
                    .WithParsed<TesterOptions>(options =>
                    {
                        // A blank package path becomes empty and anything else becomes absolute
                        // against the current directory, so 'pkg\a' run from 'C:\work' gives
                        // 'C:\work\pkg\a'; a blank output file becomes null.
                        options.PackagePath = string.IsNullOrWhiteSpace(options.PackagePath) ? string.Empty : Path.GetFullPath(options.PackagePath);
                        options.OutputFile = string.IsNullOrWhiteSpace(options.OutputFile) ? null : Path.GetFullPath(options.OutputFile);
                        testerOptions = options;
                    })
                    .WithNotParsed<TesterOptions>(LogErrors);

                // Compose
                DIContainer container = new();
                TesterRegistrationService registrationService = new(container);
                // The registration steps run in this order on one container, and
                // RegisterRequiredServices adds a bootstrap loader only when none is registered
                // yet.
                registrationService.RegisterStartupServices(args, testerOptions);
                registrationService.RegisterRequiredServices();
                registrationService.CreateMonitorServices();
                registrationService.RegisterUI();

                // Run
                try
                {
                    IConsoleTestRunner testRunner = container.GetInstance<IConsoleTestRunner>();
                    // A null run means no tests were found and ends with exit code 2.
                    ProjectTestRun run = testRunner.RunTests(testerOptions.PackagePath, testerOptions.StartupAutomation, testerOptions.TestAutomation, testerOptions.Environment);
                    if (run != null)
                    {
                        ITestRunReporter testRunReporter = container.GetInstance<ITestRunReporter>();
                        // On success outputPath holds the file actually written; false means
                        // writing failed and ends with -1.
                        if (testRunReporter.ReportResults(run, testerOptions.OutputFile, out string outputPath))
                        {
                            Console.WriteLine($"Test results written to '{outputPath}'");

                            // calculate absolute number of failed tests
                            IEnumerable<AutomationTestRun> failedTestRuns = run.AutomationTestResults.Where(r => !r.Success);
                            int failureCount = failedTestRuns.Count();

                            // reconcile cli flag with test run results
                            if (failureCount == 0)
                            {
                                Console.WriteLine("All tests succeeded.");
                                Environment.Exit(ALL_TESTS_SUCCESS_EXIT_CODE);
                            }
                            else
                            {
                                // failureCount counts failed automation runs, and only test cases
                                // inside those runs whose result is not Success are counted here.
                                // Two failed runs with three and one failing cases print 'Found 2
                                // failed test runs with 4 failed tests.' and exit with 1.
                                IEnumerable<TestCaseRun> failedRuns = failedTestRuns.SelectMany(failedGroup => failedGroup.TestCaseRuns).Where(run => run.TestResult != TestResult.Success);
                                int failedTestCount = failedRuns.Count();
                                Console.WriteLine($"Found {failureCount} failed test runs with {failedTestCount} failed tests.");
                                Environment.Exit(NOT_ALL_TESTS_SUCCESS_EXIT_CODE);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Error writing test results.");
                            Environment.Exit(UNEXPECTED_ERROR_EXIT_CODE);
                        }
                    }
                    else
                    {
                        Console.WriteLine("No tests found.");
                        Environment.Exit(NO_TEST_FOUND_EXIT_CODE);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from running or reporting prints its message and ends the
                    // process with -1.
                    Console.WriteLine($"Error running tests. Message: '{ex.Message}'");
                    Environment.Exit(UNEXPECTED_ERROR_EXIT_CODE);
                }
            }
            catch (Exception ex)
            {
                // This is reached for exceptions from parsing and from container composition; the
                // full details go to Trace before the process exits with -1.
                Trace.TraceError("Error parsing command line.");
                Trace.TraceError(ex.ToString());
                Environment.Exit(UNEXPECTED_ERROR_EXIT_CODE);
            }
        }

        private static void LogErrors(IEnumerable<Error> errors)
        {
            // Debug output appears only in builds with DEBUG defined; the process then exits with
            // -2.
            errors.ToList().ForEach(error => Debug.WriteLine(error.ToString()));
            Environment.Exit(INVALID_COMMAND_LINE_ARGS_EXIT_CODE);
        }

        /// <summary>
        /// Forwards help text to the console in its encoding, dropping the line that describes
        /// --version.
        /// </summary>
        private class LocalTextWriter : TextWriter
        {
            public override System.Text.Encoding Encoding => Console.Out.Encoding;

            public override void Write(string value)
            {
                // Remove '--version' help text on CommandLineParser help text
                int index = value.IndexOf(" --version ");
                // The cut runs from the CRLF before the first ' --version ' to just past the next
                // CRLF, which removes that line and the break before it. Text without a CRLF on
                // both sides is written unchanged.
                if (index >= 0)
                {
                    int lastCRLFIndex = value.LastIndexOf("\r\n", index);
                    if (lastCRLFIndex >= 0)
                    {
                        int nextCRLFIndex = value.IndexOf("\r\n", index);
                        if (nextCRLFIndex >= 0)
                        {
                            value = value.Substring(0, lastCRLFIndex) + value.Substring(nextCRLFIndex + 2);
                        }
                    }
                }

                Console.Out.Write(value);
            }
        }
    }
}

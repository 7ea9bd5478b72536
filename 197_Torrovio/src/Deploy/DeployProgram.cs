/*
 * Command-line entry point: parses the arguments into DeployOptions, builds a DI container through
 * DeployRegistrationService, resolves IConsoleDeploymentService and ends the process with an exit
 * code taken from its result. Parse errors exit with -2, a false result from Deploy with 1,
 * success with 0, and any exception from parsing, registration or deployment with -1 after it is
 * traced. Help text goes through LocalTextWriter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CommandLine;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Updater.TypeManagement;

namespace Torrovio.Deploy
{
    /// <summary>
    /// Main class used as entry point when executing from command line.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DeployProgram
    {
        /// <summary>
        /// Assembly of shell being referenced for deployment.
        /// </summary>
        private const string SHELL_ASSEMBLY = "Torrovio.Product";

        /// <summary>
        /// Unexpected error exit code.
        /// </summary>
        private const int UNEXPECTED_ERROR_EXIT_CODE = -1;

        /// <summary>
        /// Invalid Command Line Args exit code.
        /// </summary>
        private const int INVALID_COMMAND_LINE_ARGS_EXIT_CODE = -2;

        /// <summary>
        /// Success exit code.
        /// </summary>
        private const int SUCCESS_EXIT_CODE = 0;

        /// <summary>
        /// Deployment failed exit code.
        /// </summary>
        private const int DEPLOY_FAILED_EXIT_CODE = 1;

        /// <summary>
        /// File not found exit code.
        /// </summary>
        private const int FILE_NOT_FOUND_EXIT_CODE = 2;

        /// <summary>
        /// Entry point.
        /// </summary>
        /// <param name="args">Arguments</param>
        [STAThread]
        public static void Main(string[] args)
        {
            using (new ProductAssemblyResolver("Runtime3", "NativeFoundation"))
            {
                Start(args);
            }
        }

        /// <summary>
        /// NoInlining keeps Start's body, and the assemblies its types need, from being compiled
        /// until Start is called, which happens inside Main's using block with the resolver already
        /// active.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Start(string[] args)
        {
            try
            {
                var parser = new Parser(settings =>
                {
                    // CaseSensitive set to false lets a switch such as --PROJECT match;
                    // AutoVersion set to false turns off the parser's built-in version option.
                    settings.HelpWriter = new LocalTextWriter();
                    settings.CaseSensitive = false;
                    settings.AutoVersion = false;
                });

                DeployOptions options = null;

                // WithNotParsed calls LogErrors, which exits the process, so the code below runs
                // only when options has been assigned.
                parser.ParseArguments<DeployOptions>(args)
                    .WithParsed(o => options = o)
                    .WithNotParsed(LogErrors);

                var container = new DIContainer();

                var registrar = new DeployRegistrationService(container);
                registrar.RegisterStartupServices(args, options);
                // Loaded by simple name while Main's product resolver is active; a load failure
                // lands in the catch below and exits with -1.
                registrar.RegisterRequiredServices(Assembly.Load(SHELL_ASSEMBLY));
                registrar.CreateMonitorServices();
                registrar.RegisterUI();

                var service = container.GetInstance<IConsoleDeploymentService>();

                if (!service.Deploy(options))
                {
                    // Environment.Exit does not return, so the success exit below is reached only
                    // when Deploy returns true.
                    Environment.Exit(DEPLOY_FAILED_EXIT_CODE);
                }

                Environment.Exit(SUCCESS_EXIT_CODE);
            }
            catch (Exception exception)
            {
                Trace.TraceError("Error parsing command line.");
                Trace.TraceError(exception.ToString());

                Environment.Exit(UNEXPECTED_ERROR_EXIT_CODE);
            }
        }

        /// <summary>
        /// Exits with -2 whatever the error list holds, including when help was requested.
        /// </summary>
        private static void LogErrors(IEnumerable<Error> errors)
        {
            errors.ToList().ForEach(error =>
            {
            });
            Environment.Exit(INVALID_COMMAND_LINE_ARGS_EXIT_CODE);
        }

        private class LocalTextWriter : TextWriter
        {

            public override System.Text.Encoding Encoding => Console.Out.Encoding;

            public override void Write(string value)
            {
                // Cuts from the CRLF before the first ' --version ' through the CRLF after it. If
                // either CRLF is missing, or the text has no ' --version ', the text is written
                // unchanged. Each Write call is checked on its own, so a line split across two
                // writes is not matched.
                var indexOf = value.IndexOf(" --version ");
                if (indexOf >= 0)
                {
                    var previousLineDelimiter = value.LastIndexOf("\r\n", indexOf);
                    if (previousLineDelimiter >= 0)
                    {
                        var nextLineIndex = value.IndexOf("\r\n", indexOf);
                        if (nextLineIndex >= 0)
                        {
                            // Remove the --version line from the help output
                            value = value.Substring(0, previousLineDelimiter) + value.Substring(nextLineIndex + 2);
                        }
                    }
                }

                Console.Out.Write(value);
            }
        }
    }
}

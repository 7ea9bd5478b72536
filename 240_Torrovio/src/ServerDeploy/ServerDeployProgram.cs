/*
 * Runs the console server deployment and turns its outcome into a process exit code. Main runs
 * Start inside a ProductAssemblyResolver scope for RUNTIME3 with NATIVE_FOUNDATION. Start parses
 * the command line into ServerDeployOptions and builds a DI container through
 * ServerDeployRegistrationService. It then resolves IConsoleServerDeployService and calls
 * LoadPackage, VerifyServerSettings, ConnectToServer and Deploy in that order. A failed step
 * disposes the package if one was loaded and exits with its own code; success exits with 0, and
 * any exception is traced and exits with -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using CommandLine;
using CommandLine.Text;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.ServerDeploy.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Remoting;
using Torrovio.Studio.Exports;
using Torrovio.Tools.Services;
using Torrovio.Updater.TypeManagement;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ServiceManagement;
using RaltaRix.Updater;

namespace Torrovio.ServerDeploy
{
    /// <summary>
    /// Server deploy program.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ServerDeployProgram
    {
        /// <summary>
        /// Assembly loaded by name and passed to RegisterRequiredServices; if the load throws,
        /// Start's catch exits with -1.
        /// </summary>
        private const string SHELL_ASSEMBLY = "Torrovio.Product";

        #region Exit Codes

        /// <summary>
        /// Negative codes cover unexpected errors and bad arguments. Each positive code matches one
        /// failure flag from the deploy service.
        /// </summary>
        private const int UNEXPECTED_ERROR_EXIT_CODE = -1;
        private const int INVALID_COMMAND_LINE_ARGS_EXIT_CODE = -2;
        private const int SUCCESS_EXIT_CODE = 0;
        private const int SERVER_NOT_ENABLED_EXIT_CODE = 1;
        private const int NO_CREDENTIALS_EXIT_CODE = 2;
        private const int AUTH_FAIL_EXIT_CODE = 3;
        private const int SERVER_CONNECTION_ERROR_EXIT_CODE = 4;
        private const int FILE_NOT_FOUND_EXIT_CODE = 5;
        private const int FILE_FORMAT_ERROR_EXIT_CODE = 6;

        #endregion Exit Codes

        /// <summary>
        /// Main entry point.
        /// </summary>
        /// <param name="args">Command line args.</param>
        public static void Main(string[] args)
        {
            using (new ProductAssemblyResolver(Products.RUNTIME3, new[] { Products.NATIVE_FOUNDATION }))
            {
                Start(args);
            }
        }

        private static void Start(string[] args)
        {
            // Declared outside the try so the catch can dispose a package that was loaded before
            // an exception. It stays null until LoadPackage succeeds, which is why the catch uses
            // a null-conditional call.
            IRuntimePackage package = null;

            try
            {
                #region Settings Configuration

                // Parser help and error text goes through this writer, which drops the --version
                // line before writing to the console.
                ServerDeployProgram.LocalTextWriter _writer = new ServerDeployProgram.LocalTextWriter();

                Parser parser = new Parser(configuration =>
                    {
                        configuration.HelpWriter = _writer;
                        configuration.CaseSensitive = false;
                        configuration.AutoVersion = false;
                    });

                #endregion Settings Configuration

                #region Command-Line Parsing

                ServerDeployOptions options = null;

                // On any parse error LogErrors ends the process with -2, so the code below runs
                // only with options assigned.
                parser.ParseArguments<ServerDeployOptions>(args)
                    .WithParsed((o) =>
                    {
                        options = o;
                    })
                    .WithNotParsed(LogErrors);

                #endregion Command-Line Parsing

                #region Registrations

                var diContainer = new DIContainer();
                var registrationService = new ServerDeployRegistrationService(diContainer);

                // Startup services get the raw args and the parsed options first. The deploy
                // service is resolved only after all four registration calls.
                registrationService.RegisterStartupServices(args, options);
                registrationService.RegisterRequiredServices(Assembly.Load(SHELL_ASSEMBLY));
                registrationService.CreateMonitorServices();
                registrationService.RegisterUI();

                IConsoleServerDeployService publisher = diContainer.GetInstance<IConsoleServerDeployService>();

                #region Load Package

                // fileNotFound is checked before loadError, and a false result with neither flag
                // set exits with -1. Nothing is disposed here because ConsoleServerDeployService
                // leaves package null on failure.
                if (!publisher.LoadPackage(options.DeploymentPackage, out package, out bool fileNotFound, out bool loadError))
                {
                    if (fileNotFound)
                        Environment.Exit(FILE_NOT_FOUND_EXIT_CODE);
                    else if (loadError)
                        Environment.Exit(FILE_FORMAT_ERROR_EXIT_CODE);
                    else
                        Environment.Exit(UNEXPECTED_ERROR_EXIT_CODE);
                }

                #endregion Load Package

                #region Verify Server Settings

                // A disabled server takes precedence over missing credentials; a false result with
                // neither flag set still exits with -1.
                if (!publisher.VerifyServerSettings(out bool serverDisabled, out bool noCredentials))
                {
                    int exitCode = UNEXPECTED_ERROR_EXIT_CODE;

                    if (serverDisabled)
                        exitCode = SERVER_NOT_ENABLED_EXIT_CODE;
                    else if (noCredentials)
                        exitCode = NO_CREDENTIALS_EXIT_CODE;

                    package.Dispose();

                    Environment.Exit(exitCode);
                }

                #endregion Verify Server Settings

                #region Load Endpoints

                // Bad credentials exit with 3; any other connection failure exits with 4.
                if (!publisher.ConnectToServer(out bool isCredentialError))
                {
                    int exitCode;

                    if (isCredentialError)
                        exitCode = AUTH_FAIL_EXIT_CODE;
                    else
                        exitCode = SERVER_CONNECTION_ERROR_EXIT_CODE;

                    package.Dispose();

                    Environment.Exit(exitCode);
                }

                #endregion Load Endpoints

                #region Deploy Package

                // Deploy reports only success or failure, so any failed upload exits with the
                // connection error code 4.
                if (!publisher.Deploy(options.DeploymentPackage, package, options.Comment))
                {
                    package.Dispose();

                    Environment.Exit(SERVER_CONNECTION_ERROR_EXIT_CODE);
                }

                #endregion Deploy Package

                #endregion Registrations

                package.Dispose();

                Environment.Exit(SUCCESS_EXIT_CODE);
            }
            catch (Exception ex)
            {
                // Exceptions from registration or any service call end here: the full exception
                // text is traced and the process exits with -1.
                Trace.TraceError("Unexpected error encountered.");
                Trace.TraceError(ex.ToString());

                package?.Dispose();

                Environment.Exit(UNEXPECTED_ERROR_EXIT_CODE);
            }
        }

        /// <summary>
        /// Ends the process with the invalid-arguments code -2 whenever the parser reports errors.
        /// </summary>
        private static void LogErrors(IEnumerable<Error> errors)
        {
            errors.ToList().ForEach(error =>
            {
                // Don't need to output errors to user as the commandLine parse will do this.
            });

            Environment.Exit(INVALID_COMMAND_LINE_ARGS_EXIT_CODE);
        }

        /// <summary>
        /// Forwards parser output to Console.Out with the console's encoding, removing the line
        /// that mentions the --version option.
        /// </summary>
        private class LocalTextWriter : TextWriter
        {
            public override System.Text.Encoding Encoding { get { return Console.Out.Encoding; } }

            public override void Write(string value)
            {
                //hack to filter --version from help output until this is fixed in nuget pkg
                int indexOfLine = value.IndexOf(" --version ");
                // A match is cut only if it is surrounded by spaces and has a \r\n both before and
                // after it. On the first or last line, or with bare \n breaks, the text passes
                // through unchanged.
                if (indexOfLine >= 0)
                {
                    //get the previous line break
                    int idxBeginning = value.LastIndexOf("\r\n", indexOfLine);
                    if (idxBeginning >= 0)
                    {
                        //get the next line break
                        int idxEnd = value.IndexOf("\r\n", indexOfLine);
                        if (idxEnd >= 0)
                            value = value.Substring(0, idxBeginning) + value.Substring(idxEnd + 2);
                    }
                }

                Console.Out.Write(value);
            }
        }
    }
}

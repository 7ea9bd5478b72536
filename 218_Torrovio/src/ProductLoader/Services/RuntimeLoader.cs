/*
 * Launches the Runtime executable for a product. The 32- or 64-bit exe is chosen at construction.
 * InternalLoad then holds the multiple-runtime gate while it gets a package download manifest,
 * either from a package file named on the command line or from the package downloader. LoadRuntime
 * refuses a required version older than the installed one, makes sure that version is downloaded,
 * and builds the command line from credentials, options and the package assignment. It then starts
 * the process, shows a splash marquee, and blocks until the child signals a per-process named
 * ready event or exits.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Torrovio.TorrovioStopLight;
using Torrovio.ProductLoader.Contracts;
using Torrovio.Updater;
using Torrovio.Updater.Client;
using Torrovio.Updater.Configuration;
using Torrovio.Updater.Models;
using Torrovio.Updater.Models.Client;
using Torrovio.Updater.Models.Package;
using Torrovio.Updater.Services;
using Torrovio.Updater.TypeManagement;
using RaltaRix.Security.Configuration;
using Torrovio.Updater.Utils.Services;
using System.IO;

namespace Torrovio.ProductLoader.Services
{
    public class RuntimeLoader : BaseRuntimeLoader
    {
        private const string RUNTIME_EXE = "RaltaRix.Runtime.exe";
        private const string RUNTIME64_EXE = "RaltaRix.Runtime64.exe";
        /// <summary>
        /// Entry name passed to GetManifest to read the manifest out of a package file given on the
        /// command line.
        /// </summary>
        private const string PACKAGE_MANIFEST_NAME = "Deployment.manifest";

        /// <summary>
        /// Default constructor: wires concrete services into the injectable overload below, with
        /// StopLightUsingMutex.Open() as the multi-runtime gate.
        /// </summary>
        public RuntimeLoader(ProductManifest productManifest,
                             string manifestLoadArgs,
                             string loadArgs,
                             bool suppressSplash,
                             ProductLoaderOptions options)
            : this(productManifest,
                   manifestLoadArgs,
                   loadArgs,
                   suppressSplash,
                   options,
                   new ConfigurationManager(),
                   new ProductService(),
                   new ProductFileDiscovery(),
                   new ProcessLauncher(),
                   new DialogService(),
                   new AssemblyVerifier(),
                   new SplashScreenController(),
                   new WaitHelper(),
                   new UpdaterSyncController(),
                   new InstalledProductsResolver(),
                   StopLightUsingMutex.Open(),
                   new UpdaterService.Client.LocalServiceResponseProvider())
        {
        }

        /// <summary>
        /// Injectable overload: passes the fixed product name "Runtime" to the base. The body reads
        /// LoadExe and Configuration, so it relies on the base constructor having run first.
        /// </summary>
        public RuntimeLoader(ProductManifest productManifest,
                             string manifestLoadArgs,
                             string loadArgs,
                             bool suppressSplash,
                             ProductLoaderOptions options,
                             IConfiguration configuration,
                             IProductService productService,
                             IProductFileDiscovery productFileDiscovery,
                             IProcessLauncher processLauncher,
                             IDialogService dialogService,
                             IAssemblyVerifier assemblyVerifier,
                             ISplashScreenController splashScreenController,
                             IWaitHelper waitHelper,
                             IUpdaterSyncController updaterSyncController,
                             IInstalledProductsResolver installedProductsResolver,
                             IStopLight rpaMultiRuntimeMutexes,
                             IResponseProvider responseProvider)
            : base("Runtime",
                   productManifest,
                   manifestLoadArgs,
                   loadArgs,
                   suppressSplash,
                   options,
                   configuration,
                   productService,
                   productFileDiscovery,
                   processLauncher,
                   dialogService,
                   assemblyVerifier,
                   splashScreenController,
                   waitHelper,
                   updaterSyncController,
                   installedProductsResolver,
                   rpaMultiRuntimeMutexes,
                   responseProvider)
        {
            // LoadExe changes only when it names RaltaRix.Runtime.exe and configuration asks for
            // 64-bit; any other exe name is kept unchanged.
            LoadExe = GetExeBitness();
            // The null-conditional skips stamping the version when there is no splash controller.
            SplashScreenController?.SetVersion("19.1");
        }

        protected override bool InternalLoad()
        {
            // Entered before the try, so the finally releases it on every exit from the try,
            // including the early false returns.
            EnterMultipleRuntimeMutex();

            try
            {
                // A non-blank Options.Package skips the downloader entirely and loads that file
                // directly.
                bool commandLinePackage = !string.IsNullOrWhiteSpace(Options.Package);
                PackageDownloadManifest downloadManifest;
                if (commandLinePackage)
                {
                    Logger.Debug("Package supplied by command line: '" + Options.Package + "'");

                    // A missing package file fails the load with only a log entry and no dialog.
                    if (!File.Exists(Options.Package))
                    {
                        Logger.Error(
                            "Cannot load Runtime.  Supplied Package File: '" + Options.Package +
                            "' does not exist.");

                        return false;
                    }

                    string manifest = GetManifest(Options.Package, PACKAGE_MANIFEST_NAME);
                    RuntimePackageManifest runtimePackageManifest = new RuntimePackageManifest(Options.Package, manifest);
                    // Built by hand with basic auth off, so LoadRuntime adds no /serverUserName or
                    // /serverPassword arguments for a command-line package.
                    downloadManifest = new PackageDownloadManifest()
                    {
                        IsBasicAuth = false
                    };

                    // The download manifest holds just this one package manifest.
                    downloadManifest.PackageManifests.Add(runtimePackageManifest);
                }
                else if (!LoadPackageDownloader(out downloadManifest))
                {
                    // The downloader failed; the finally still releases the gate before false is
                    // returned.
                    return false;
                }

                // Verification yields three things: whether there are no server packages, the
                // package to load and the required Runtime version. If it fails, control reaches
                // the final return false.
                if (VerifyPackageDownloadManifest(downloadManifest,
                                                  out bool noServerPackages,
                                                  out CommonPackageManifest packageManifest,
                                                  out System.Version runtimeVersion))
                {
                    return LoadRuntime(downloadManifest, packageManifest, runtimeVersion, noServerPackages, commandLinePackage);
                }
            }
            finally
            {
                ReleaseMultipleRuntimeMutex();
            }

            return false;
        }

        /// <summary>
        /// Does the launch. Returns false on a version conflict or when no process is started.
        /// Returns true once the child has either signalled ready or exited.
        /// </summary>
        public bool LoadRuntime(PackageDownloadManifest downloadManifest,
                                CommonPackageManifest packageManifest,
                                System.Version runtimeVersion,
                                bool noServerPackages,
                                bool commandLinePackage)
        {
            // A null required version skips the downgrade check.
            if (runtimeVersion != null)
            {
                // The System.Version constructor throws if the installed version string is null or
                // not in version format.
                System.Version installedRuntimeVersion = new System.Version(mInstalledProductsResolver.GetProductVersion(Products.RUNTIME));

                // Example: required 2.0 with 2.1 installed refuses the load; a required version
                // equal to or newer than the installed one passes.
                if (installedRuntimeVersion > runtimeVersion)
                {
                    HideSplashScreen();

                    Logger.Error(
                        string.Format("Required version is older than the installed {0} version. Required Version: {1} Installed Version: {2}",
                                      Products.RUNTIME,
                                      runtimeVersion,
                                      installedRuntimeVersion));

                    // The error dialog appears only when no robot index was given; otherwise the
                    // failure is only logged.
                    if (!Options.RobotIndex.HasValue)
                    {
                        mDialogService.ShowError("Unable to load Runtime.  Required version is older than installed version.");
                    }

                    return false;
                }
            }

            // Download and pre-load steps run before the exe path is resolved, and all three use
            // the same version.
            EnsureVersionDownloaded(runtimeVersion);

            RunPreLoadActions(runtimeVersion);

            string exeFullPath = GetLoadExeFullPath(runtimeVersion);

            // loadArgs goes to the process. loadArgsOutputToLog mirrors it for logging, with the
            // password shown as <PROTECTED> and the splash mutex names left out.
            string loadArgs = string.Empty;
            string loadArgsOutputToLog = string.Empty;

            if (downloadManifest.IsBasicAuth)
            {
                // Quotes in the user name and password are escaped so they cannot end the quoted
                // value early.
                loadArgs = "/serverUserName=\""
                           + EscapeArgument(downloadManifest.UserName) + "\" /serverPassword=\""
                           + EscapeArgument(downloadManifest.Password.ToStringExtension()) + "\" ";

                loadArgsOutputToLog = "/serverUserName=\""
                                      + EscapeArgument(downloadManifest.UserName) + "\" /serverPassword=\""
                                      + "<PROTECTED>" + "\" ";
            }

            if (noServerPackages)
            {
                loadArgs += " /noServerPackages ";
                loadArgsOutputToLog += " /noServerPackages ";
            }

            if (!string.IsNullOrEmpty(Options.Workgroup))
            {
                loadArgs += " /workgroup=\"" + EscapeArgument(Options.Workgroup) + "\" ";
                loadArgsOutputToLog += " /workgroup=\"" + EscapeArgument(Options.Workgroup) + "\" ";
            }

            if (!string.IsNullOrEmpty(Options.OperatorId))
            {
                loadArgs += " /operatorId=\"" + EscapeArgument(Options.OperatorId) + "\" ";
                loadArgsOutputToLog += " /operatorId=\"" + EscapeArgument(Options.OperatorId) + "\" ";
            }

            // The robot index is appended unescaped and identically to both strings.
            if (Options.RobotIndex.HasValue)
            {
                string robotIndex = " /robotIndex=\""
                                  + Options.RobotIndex.Value + "\" ";
                loadArgs += robotIndex;
                loadArgsOutputToLog += robotIndex;
            }

            // With no package manifest, neither /a nor /project is passed.
            if (packageManifest != null)
            {
                //Command line package fix - Runtime doesn't understand the /a option for
                //command line package as it is a simple path to a project file
                if (!commandLinePackage)
                {
                    //Use the assignment JSON from the manifest
                    if (!string.IsNullOrWhiteSpace(packageManifest.AssignmentJson))
                    {
                        // Base64 of the UTF-8 JSON holds only letters, digits, +, / and =, so it
                        // needs no quote escaping inside /a="...".
                        string assignmentParam = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(packageManifest.AssignmentJson));
                        loadArgs += " /a=\"" + assignmentParam + "\"";
                        loadArgsOutputToLog += " /a=\"" + assignmentParam + "\"";
                    }
                    else
                    {
                        Logger.Debug("Package Assignment is null for Package manifest. Name: '" + packageManifest.PackageName + "' Location: '" + packageManifest.PackageLocation);
                    }
                }
                else
                {
                    loadArgs += " /project=\"" + packageManifest.PackageLocation + "\"";
                    loadArgsOutputToLog += " /project=\"" + packageManifest.PackageLocation + "\"";
                }
            }

            // When this process has a splash controller, the child gets /nosplash along with the
            // show and hide splash mutex names added below.
            if (SplashScreenController != null)
            {
                loadArgs += " /nosplash";
                loadArgsOutputToLog += " /nosplash";
            }

            // Appending the current process id gives each loader process its own ready-event name;
            // for example, id 4120 adds "4120" to the base name.
            string readyMutexName = RUNTIME_READY_MUTEX_NAME + Process.GetCurrentProcess().Id;

            loadArgs += string.Format(" /readyMux=\"{0}\" /showSplashMux=\"{1}\" /hideSplashMux=\"{2}\"",
                                      readyMutexName,
                                      ShowSplashMutex,
                                      HideSplashMutex);

            loadArgsOutputToLog += string.Format(" /readyMux=\"{0}\"",
                                                 readyMutexName);

            // Created unsignalled and manual-reset before the launch, so a signal from the child
            // that arrives before the wait below stays set and is not missed.
            EventWaitHandle readyMutex = new EventWaitHandle(false, EventResetMode.ManualReset, readyMutexName);

            Logger.Debug("Loading with args - " + loadArgsOutputToLog);
            // The using block disposes the process wrapper after the wait returns.
            using (IProcess process = LoadProcess(exeFullPath, loadArgs, loadArgsOutputToLog))
            {
                if (process == null)
                {
                    Logger.Error("Failed to load process: '" + exeFullPath + "'");
                    return false;
                }

                // Example: with package "Orders" the marquee reads "Loading <ProductName> package:
                // Orders"; without a package it reads only "Loading <ProductName>".
                if (packageManifest == null)
                {
                    ShowSplashMarquee("Loading " + ProductName);
                }
                else
                {
                    ShowSplashMarquee("Loading " + ProductName + " package: " + packageManifest.PackageName);
                }

                // Returns when either the ready event or the process handle is signalled; no
                // timeout is passed. The result is not inspected, so both outcomes lead to true.
                mWaitHelper.WaitAny(readyMutex, process.WaitHandle);
            }

            return true;
        }

        /// <summary>
        /// Backslash-escapes double quotes so the value can sit inside a quoted argument; for
        /// example, a"b becomes a\"b. Null stays null.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return value?.Replace("\"", "\\\"");
        }

        private string GetExeBitness()
        {
            if (string.Equals(LoadExe, RUNTIME_EXE, StringComparison.OrdinalIgnoreCase))
            {
                // Read from the loader configuration section as a bool.
                bool use64Bit = Configuration.GetValue<bool>(LOADER_CONFIG_SECTION, USE_64_BIT_RUNTIME);

                if (use64Bit)
                {
                    return RUNTIME64_EXE;
                }
                else
                {
                    return RUNTIME_EXE;
                }
            }

            return LoadExe;
        }
    }
}

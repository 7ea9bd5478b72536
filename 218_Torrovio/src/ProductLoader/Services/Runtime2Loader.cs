using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Torrovio.TorrovioStopLight;
using Torrovio.ProductLoader.Contracts;
using Torrovio.Updater;
using Torrovio.Updater.Client;
using Torrovio.Updater.Configuration;
using Torrovio.Updater.Models;
using Torrovio.Updater.Models.Package;
using Torrovio.Updater.Services;
using Torrovio.Updater.TypeManagement;
using RaltaRix.Security.Configuration;
using Torrovio.Updater.Utils.Services;
using Torrovio.UpdaterService.Client;

namespace Torrovio.ProductLoader.Services
{
    /// <summary>
    /// Loads Runtime2 packages from the server or a local file, handing off to RuntimeLoader when a
    /// package needs a version 19 runtime.
    /// </summary>
    public class Runtime2Loader: BaseRuntimeLoader
    {
        private const string PACKAGE_MANIFEST_NAME = "_package_.manifest";

        public Runtime2Loader(ProductManifest productManifest, string manifestLoadArgs, string loadArgs, bool suppressSplash, ProductLoaderOptions options) :
            this(productManifest, manifestLoadArgs, loadArgs, suppressSplash, options, new ConfigurationManager(), new ProductService(), new ProductFileDiscovery(),
                new ProcessLauncher(), new DialogService(), new AssemblyVerifier(),
                new SplashScreenController(), new WaitHelper(), new UpdaterSyncController(), new InstalledProductsResolver(), StopLightUsingMutex.Open(), new LocalServiceResponseProvider())
        {
        }

        /// <summary>
        /// Every collaborator is injectable; the short constructor opens the shared multi-runtime
        /// stop light by default.
        /// </summary>
        public Runtime2Loader(ProductManifest productManifest, string manifestLoadArgs, string loadArgs, bool suppressSplash, ProductLoaderOptions options,
            IConfiguration configuration, IProductService productService, IProductFileDiscovery productFileDiscovery, IProcessLauncher processLauncher,
            IDialogService dialogService, IAssemblyVerifier assemblyVerifier, ISplashScreenController splashScreenController, IWaitHelper waitHelper,
            IUpdaterSyncController updaterSyncController, IInstalledProductsResolver installedProductsResolver, IStopLight rpaMultiRuntimeMutexes, IResponseProvider responseProvider) :
            base(ProductLoaderUtils.PRODUCT_RUNTIME2, productManifest, manifestLoadArgs, loadArgs, suppressSplash, options, configuration, productService, productFileDiscovery,
                processLauncher, dialogService, assemblyVerifier, splashScreenController, waitHelper, updaterSyncController, installedProductsResolver, rpaMultiRuntimeMutexes, responseProvider)
        {
            // Since the spash runtime version is not known until all package manifests are read in, set the default to "Runtime2"
            this.SplashScreenController?.SetVersion("22");
        }

        /// <summary>
        /// The multi-runtime mutex is held for the whole load, including any hand-off to
        /// RuntimeLoader, and released in finally on every path.
        /// </summary>
        protected override bool InternalLoad()
        {
            EnterMultipleRuntimeMutex();

            try
            {
                PackageDownloadManifest packageDownloadManifest;

                // If command line is used to supply and in-place package, create a fake download package manifest
                bool isCommandLinePackage = !string.IsNullOrWhiteSpace(Options.Package);
                if (isCommandLinePackage)
                {
                    Logger.Debug($"Package supplied by command line: '{Options.Package}', environment name: '{Options.EnvironmentName}', environment ID: '{Options.EnvironmentId}'");

                    // Checked before extraction so a wrong path gives a clear log entry and not an
                    // error from reading the package.
                    if (!File.Exists(Options.Package))
                    {
                        Logger.Error($"Cannot load Runtime.  Supplied Package File: '{Options.Package}' does not exist.");
                        return false;
                    }

                    // Get the package manifest from the extracted package
                    string packageManifestStr = GetManifest(Options.Package, PACKAGE_MANIFEST_NAME);
                    Runtime2PackageManifest commandLineManifest;
                    try
                    {
                        commandLineManifest = JsonConvert.DeserializeObject<Runtime2PackageManifest>(packageManifestStr);
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Error deserializing _package_.manifest file.", e);
                        return false;
                    }

                    // The manifest is built from the file itself, so its location is set here to
                    // the supplied path for the later --package argument.
                    commandLineManifest.PackageLocation = Options.Package;
                    // A local package never uses basic auth, so no server credentials are passed
                    // on.
                    packageDownloadManifest = new PackageDownloadManifest() { IsBasicAuth = false };
                    packageDownloadManifest.PackageManifests.Add(commandLineManifest);
                }
                // Load packages from the server
                else if (!LoadPackageDownloader(out packageDownloadManifest))
                    return false;

                // Verify package (or packages) and get the best manifest to launch
                bool noServerPackages;
                CommonPackageManifest packageManifest;
                Version runtimeVersion;
                if (!VerifyPackageDownloadManifest(packageDownloadManifest, out noServerPackages, out packageManifest, out runtimeVersion))
                    return false;

                // If a specific version of Runtime is required
                if (runtimeVersion?.Major == 19)
                {
                    // Ensure product is installed
                    if (!mInstalledProductsResolver.ContainsProduct(ProductLoaderUtils.PRODUCT_RUNTIME))
                    {
                        Logger.Error($"Product {ProductLoaderUtils.PRODUCT_RUNTIME} is not installed. Required runtime version {runtimeVersion}.");
                        return false;
                    }

                    // Get the Runtime product manifest
                    ProductManifest runtimeManifest = ProductService.GetProductManifest(ProductLoaderUtils.PRODUCT_RUNTIME);

                    if (runtimeManifest == null)
                    {
                        Logger.Error($"Product manifest for {ProductLoaderUtils.PRODUCT_RUNTIME} is not found. Required runtime version {runtimeVersion}.");
                        return false;
                    }

                    // Passing SplashScreenController == null as suppressSplash keeps the splash
                    // state consistent with this loader.
                    RuntimeLoader runtimeLoader = new RuntimeLoader(runtimeManifest, runtimeManifest.LaunchArgs, LoadArgs, SplashScreenController == null, Options,
                        Configuration, ProductService, ProductFileDiscovery,
                        ProcessLauncher, mDialogService, AssemblyVerifier,
                        SplashScreenController, mWaitHelper, UpdaterSyncController, mInstalledProductsResolver, mRpaMultiRuntimeMutexes, ResponseProvider);

                    return runtimeLoader.LoadRuntime(packageDownloadManifest, packageManifest, runtimeVersion, noServerPackages, isCommandLinePackage);
                }
                else
                    return LoadRuntime(packageDownloadManifest, (Runtime2PackageManifest)packageManifest, runtimeVersion, noServerPackages, isCommandLinePackage);
            }
            finally
            {
                ReleaseMultipleRuntimeMutex();
            }
        }

        /// <summary>
        /// Tries a configured LoadExe first, then a default chosen by project type; any failure is
        /// logged and yields an empty path.
        /// </summary>
        protected string GetLoadExeFullPath(Version version, Runtime2PackageManifest packageManifest)
        {
            string loadFile;

            try
            {
                // Get the product version we need to load
                Version loadVersion = GetLoadVersion(version);
                
                // Get the product file we need to load locally
                Logger.Debug($"Getting file to load.  Version: {loadVersion}");

                // If Load EXE is system defined as loading something different than Torrovio.Loader.Rpa.exe
                if (LoadExe != ProductManifest.LaunchExe)
                {
                    // Get the current defined product Load EXE
                    string productFile = ProductFileDiscovery.GetFile(ProductName, LoadExe, loadVersion, false);
                    // If we found something, run it, but if not, we will fall through to the defaults
                    if (!string.IsNullOrEmpty(productFile))
                        return productFile;

                    Logger.Debug($"Product '{ProductName}' load exe file '{LoadExe}' is not found. Will try default file.");
                }

                // Didn't find system defined Load EXE, fall through to defaults if we don't have better information
                string defaultLoadFile;

                // If the lopad package has reporting information available, default to the Rpa Agile Desktop, else Torrovio.Loader.Rpa.exe
                if (packageManifest?.ProjectType == Runtime2ProjectType.AgileDesktop)
                    defaultLoadFile = "Torrovio.RobotAgileDesktop.exe";
                else
                    defaultLoadFile = ProductManifest.LaunchExe;

                loadFile = ProductFileDiscovery.GetFile(ProductName, defaultLoadFile, loadVersion, true);
            }
            catch (Exception e)
            {
                Logger.Error($"Error resolving load exe. Product: '{ProductName}'", e);
                loadFile = string.Empty;
            }

            return loadFile;
        }

        /// <summary>
        /// Refuses to start when the installed runtime is newer than required, e.g. installed 22.1
        /// against required 21.5; an older installed version passes this check.
        /// </summary>
        public bool LoadRuntime(PackageDownloadManifest downloadManifest, Runtime2PackageManifest packageManifest, Version runtimeVersion, bool noServerPackages, bool commandLinePackage)
        {
            // If a version of the runtime is required, verify the installed version
            if (runtimeVersion != null)
            {
                string installedRuntimeVersionStr = mInstalledProductsResolver.GetProductVersion(ProductLoaderUtils.PRODUCT_RUNTIME2);
                if (string.IsNullOrWhiteSpace(installedRuntimeVersionStr))
                {
                    Logger.Error($"Unable to find installed {ProductLoaderUtils.PRODUCT_RUNTIME2} version. Required Version: {runtimeVersion}");
                    return false;
                }
                
                // Throws if the installed version string is not a valid dotted version.
                var installedRuntimeVersion = new Version(installedRuntimeVersionStr);
                // Installed version is higher than required
                if (installedRuntimeVersion > runtimeVersion)
                {
                    // The splash is hidden first so the error dialog is not covered.
                    HideSplashScreen();
                    Logger.Error($"Required version is older than the installed {ProductLoaderUtils.PRODUCT_RUNTIME2} version. Required Version: {runtimeVersion} Installed Version: {installedRuntimeVersion}");

                    // Only show error dialog if this is not a robot, to prevent blocking robot execution
                    if (!Options.RobotIndex.HasValue)
                        mDialogService.ShowError($"Unable to load {ProductLoaderUtils.PRODUCT_RUNTIME2}.  Required version is older than installed version.");

                    return false;
                }
            }

            EnsureVersionDownloaded(runtimeVersion);

            RunPreLoadActions(runtimeVersion);

            string loadExe = GetLoadExeFullPath(runtimeVersion, packageManifest);

            // Two argument strings are built in step: one to launch with and one for the log,
            // where the password is masked.
            string productArgs = string.Empty;
            string productArgsForLog = string.Empty;
            if (downloadManifest.IsBasicAuth)
            {
                productArgs = $"--serverUserName=\"{downloadManifest.UserName}\" --serverPassword=\"{downloadManifest.Password.ToStringExtension()}\" ";
                productArgsForLog = $"--serverUserName=\"{downloadManifest.UserName}\" --serverPassword=\"<PROTECTED>\" ";
            }

            if (noServerPackages)
            {
                productArgs += " --noServerPackages ";
                productArgsForLog += " --noServerPackages ";
            }

            if (!string.IsNullOrEmpty(Options.Workgroup))
            {
                productArgs += $" --workgroup=\"{Options.Workgroup}\" ";
                productArgsForLog += $" --workgroup=\"{Options.Workgroup}\" ";
            }

            if (!string.IsNullOrEmpty(Options.OperatorId))
            {
                productArgs += $" --operatorId=\"{Options.OperatorId}\" ";
                productArgsForLog += $" --operatorId=\"{Options.OperatorId}\" ";
            }

            if (Options.RobotIndex.HasValue)
            {
                productArgs += $" --robotIndex=\"{Options.RobotIndex.Value}\" ";
                productArgsForLog += $" --robotIndex=\"{Options.RobotIndex.Value}\" ";
            }

            // If running a package, pass package information down
            if (packageManifest != null)
            {
                // Has to be command line package if there is no assignment (legacy)
                if (commandLinePackage)
                {
                    productArgs += $" --package=\"{packageManifest.PackageLocation}\"";
                    productArgsForLog += $" --package=\"{packageManifest.PackageLocation}\"";

                    if (!string.IsNullOrWhiteSpace(Options.EnvironmentId))
                    {
                        productArgs += $" --environmentId=\"{Options.EnvironmentId}\"";
                        productArgsForLog += $" --environmentId=\"{Options.EnvironmentId}\"";
                    }
                    if (!string.IsNullOrWhiteSpace(Options.EnvironmentName))
                    {
                        productArgs += $" --environment=\"{Options.EnvironmentName}\"";
                        productArgsForLog += $" --environment=\"{Options.EnvironmentName}\"";
                    }
                }
                else if (!string.IsNullOrWhiteSpace(packageManifest.AssignmentJson))
                {
                    // Send assignment enum
                    string encodedAssigment = Convert.ToBase64String(Encoding.UTF8.GetBytes(packageManifest.AssignmentJson));
                    productArgs += $" --assignment=\"{encodedAssigment}\"";
                    productArgsForLog += $" --assignment=\"{encodedAssigment}\"";
                }
                else
                {
                    Logger.Debug($"Package Assignment is null for Package manifest. Name: '{packageManifest.PackageName}' Location: '{packageManifest.PackageLocation}");
                }
            }

            // When this launcher owns the splash screen, the runtime is told not to show its own.
            if (this.SplashScreenController != null)
            {
                productArgs += " --nosplash";
                productArgsForLog += " --nosplash";
            }

            // Start up a mutex that the runtime will grab once it is ready for communication.  The Runtime also needs to know what local shared
            //  communication mutex to grab to show and hide the splash screen, so pass those along too.
            string runtimeReadyMuxName = RUNTIME_READY_MUTEX_NAME + Process.GetCurrentProcess().Id.ToString();
            productArgs += $" --readyMux=\"{runtimeReadyMuxName}\" --showSplashMux=\"{this.ShowSplashMutex}\" --hideSplashMux=\"{this.HideSplashMutex}\"";
            // The splash mutex names are left out of the log string.
            productArgsForLog += $" --readyMux=\"{runtimeReadyMuxName}\"";

            // Start our own readyMux event to wait on to make sure the runtime is up before we exit. This is necessary in cases where
            //  the server liaison isn't loaded, since the mutexes are started on the ACS.  If the product launcher is closed before the
            //  runtime, the runtimeReadyMux will be destroyed and the runtime will hang.
            var localReadyMux = new EventWaitHandle(false, EventResetMode.ManualReset, runtimeReadyMuxName);

            Logger.Debug($"Loading with args - {productArgsForLog}");
            Torrovio.Updater.Services.IProcess loadedProcess = LoadProcess(loadExe, productArgs, productArgsForLog);
            if (loadedProcess == null)
            {
                Logger.Error("Failed to load process: '" + loadExe + "'");
                return false;
            }

            using (loadedProcess)
            {
                // Modify splash text
                if (packageManifest == null)
                    ShowSplashMarquee($"Loading {ProductName}");
                else
                    ShowSplashMarquee($"Loading {ProductName} package: {packageManifest.PackageName}");

                // Wait for either the process to exit or the readyMux to become available, which means Runtime is ready for any necessary shutdown
                //  communication on the shared machine mutex
                mWaitHelper.WaitAny(new WaitHandle[] { localReadyMux, loadedProcess.WaitHandle });
            }

            return true;
        }
    }
}

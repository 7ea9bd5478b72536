namespace Torrovio.ProductLoader.Services
{
  using System;
  using System.IO;
  using System.IO.Compression;
  using System.Text.RegularExpressions;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using Torrovio.TorrovioStopLight;
  using Torrovio.ProductLoader.Contracts;
  using Torrovio.Updater;
  using Torrovio.Updater.Client;
  using Torrovio.Updater.Configuration;
  using Torrovio.Updater.Models;
  using Torrovio.Updater.Models.Package;
  using Torrovio.Updater.Services;
  using Torrovio.Updater.TypeManagement;
  using Torrovio.Updater.Utils.Services;

  /// <summary>
  /// Provides common methods for loaders that load Torrovio Runtime. ('Platform')
  /// </summary>
  public abstract class BaseRuntimeLoader : BaseLoader
  {
    /// <summary>
    /// The downloader executable file name.
    /// </summary>
    protected const string DOWNLOADER_EXE = "Torrovio.PackageDownloader.exe";

    /// <summary>
    /// The configuration section name used to load configuration settings.
    /// </summary>
    protected const string LOADER_CONFIG_SECTION = "ProductLoader";

    /// <summary>
    /// The configuration setting name that determines whether a Dialog should appear when there is no
    /// package associated with the user's ID. The Client should be throwing an exception in this case
    /// so the Dialog should be redundant. Only required for RPA / Autopilot ?
    /// </summary>
    protected const string SHOW_NO_PACKAGE_DIALOG = "ShowNoPackageDialog";

    /// <summary>
    /// Use 64bitRuntime as the default package to run. Only used as a fallback if 64 bit runtime is not set in the Package.Manifest file.
    /// </summary>
    protected const string USE_64_BIT_RUNTIME = "Use64bitRuntime";

    /// <summary>
    /// The name of the mutex that is used by Tracer / PMI to know if the runtime is available (e.g. has not shut down).
    /// </summary>
    protected const string RUNTIME_READY_MUTEX_NAME = "TORROVIO_RUNTIME_READY_MUTEX_";

    /// <summary>
    /// The name of the global parameter defining how long to wait for the first Runtime mutex.
    /// Time is in seconds.
    /// </summary>
    protected internal const string MULTIPLE_RUNTIME_MUTEX_TIMEOUT = "MultipleRuntimeMutexTimeoutSecs";

    /// <summary>
    /// The exit code BaseRuntimeLoader returns to Package Downloader if the package / service instance could not be started.
    /// Package downloader will recognize this code and return a different exit code to ProductLoader2.
    /// </summary>
    protected internal const int CANNOT_START_RUNTIME_EXIT_CODE = 100;

    /// <summary>
    /// The dialog service.
    /// </summary>
    protected readonly IDialogService mDialogService;

    /// <summary>
    /// The mWaitHelper.
    /// </summary>
    protected readonly IWaitHelper mWaitHelper;

    /// <summary>
    /// Stop light (RPA mutex) helper which allow only one Robot Service at particular moment.
    /// Mutex lock is entered before Package Downloader for and left after the Service Instance is opened.
    /// Hence mutex is released immediately.
    /// </summary>
    protected IStopLight mRpaMultiRuntimeMutexes;

    /// <summary>
    /// The installed products resolver.
    /// </summary>
    protected readonly IInstalledProductsResolver mInstalledProductsResolver;

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseRuntimeLoader" /> class.
    /// </summary>
    /// <param name="productName">Name of the product.</param>
    /// <param name="productManifest"></param>
    /// <param name="args">The arguments.</param>
    /// <param name="configuration">The configuration.</param>
    /// <param name="productService">The product service.</param>
    /// <param name="productFileDiscovery"></param>
    /// <param name="processLauncher"></param>
    /// <param name="options">The command line options.</param>
    /// <param name="dialogService">The dialog service.</param>
    /// <param name="assemblyVerifier">Verifier signature of external application to guarantee security</param>
    /// <param name="waitHelper">The wait helper used to launch threads and wait to join</param>
    /// <param name="updaterSyncController"></param>
    /// <param name="installedProductsResolver">Resolves in what version of product is already installed on a local computer by pinging its COM object.</param>
    /// <param name="rpaMultiRuntimeMutexes">RPA mutex helper to allow only one service instance to "open" simultaneously.</param>
    /// <param name="responseProvider">Enables to perform request to product services</param>
    protected BaseRuntimeLoader(
      string productName,
      ProductManifest productManifest,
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
      : base(
        productName,
        productManifest,
        manifestLoadArgs,
        loadArgs,
        suppressSplash,
        options,
        configuration,
        productService,
        productFileDiscovery,
        processLauncher,
        assemblyVerifier,
        splashScreenController,
        updaterSyncController,
        responseProvider)
    {
      // rpaMultiRuntimeMutexes is the only extra dependency that may be null. A null one means
      // robot starts are not limited.
      if (dialogService == null)
      {
        throw new ArgumentNullException("dialogService");
      }

      if (waitHelper == null)
      {
        throw new ArgumentNullException("waitHelper");
      }

      if (installedProductsResolver == null)
      {
        throw new ArgumentNullException("installedProductsResolver");
      }

      this.mDialogService = dialogService;
      this.mWaitHelper = waitHelper;
      this.mInstalledProductsResolver = installedProductsResolver;
      this.mRpaMultiRuntimeMutexes = rpaMultiRuntimeMutexes;
    }

    /// <summary>
    /// Performs the actions that the Torrovio.AppProcessLoader tool did:
    /// 1. Retrieve configuration settings managed by Platform via the ConfigurationServiceClient.
    /// 2. Retrieves the package to load from the server.
    /// 3. Apply any on-box configuration settings, if available.
    /// 4. Extract the package to the program files directory or program data directory.
    ///
    /// </summary>
    /// <returns>
    /// The PackageDownloadManifest, which includes a dictionary of settings and the package path to load.
    /// Will return null if a package was not found for the RuleSet/Access Group combo.
    /// </returns>
    protected bool LoadPackageDownloader(out PackageDownloadManifest packageDownloadManifest)
    {
      packageDownloadManifest = null;

      // An empty path stops here, before anything is launched.
      string downloaderPath = this.ProductFileDiscovery.GetLatestFile(this.ProductName, DOWNLOADER_EXE, false);
      if (string.IsNullOrEmpty(downloaderPath))
      {
        Logger.Error("Unable to find package downloader.  Location: '" + downloaderPath + "'");
        return false;
      }

      // Run the downloader
      Logger.Info("Starting Package Downloader - '" + downloaderPath + "'");

      // This passes this process's splash event names so the downloader can hide and show this
      // loader's splash. With process id 4242 it gives "-r -h TORROVIO_HIDE_SPLASH_MUTEX_4242 -s
      // TORROVIO_SHOW_SPLASH_MUTEX_4242".
      string downloaderArgs = "-r -h " + this.HideSplashMutex + " -s " + this.ShowSplashMutex;
      if (!string.IsNullOrEmpty(this.Options.Workgroup))
      {
        // Values are quoted and escaped, so values with spaces or quotes stay one argument.
        downloaderArgs = downloaderArgs + " -w \"" + EscapeArgument(this.Options.Workgroup) + "\" ";
      }

      if (!string.IsNullOrEmpty(this.Options.OperatorId))
      {
        downloaderArgs = downloaderArgs + " -o \"" + EscapeArgument(this.Options.OperatorId) + "\" ";
      }

      string downloaderOutput;
      var process = this.ProcessLauncher.LaunchProcess(downloaderPath, downloaderArgs, true, false);
      if (process != null)
      {
        using (process)
        {
          // Console.In is swapped to read one line from the downloader's output, then restored.
          // The whole manifest JSON must fit on that first line.
          TextReader originalIn = Console.In;
          Console.SetIn(process.StandardOutput);
          // The output is read before WaitForExit. Waiting first could leave the downloader
          // blocked writing to a full output pipe.
          downloaderOutput = Console.ReadLine();
          Console.SetIn(originalIn);

          process.WaitForExit();

          // This code is tested before the general non-zero check, so a runtime that cannot start
          // is logged as information rather than as an error.
          if (process.ExitCode == CANNOT_START_RUNTIME_EXIT_CODE)
          {
            Logger.Info(string.Format("Package Downloader returned that Runtime cannot be started.  Exit code: {0}", process.ExitCode));
            return false;
          }

          if (process.ExitCode != 0)
          {
            Logger.Error(string.Format("Package Downloader returned an error: error code {0}", process.ExitCode));
            return false;
          }
        }
      }
      else
      {
        Logger.Error("Process.Start() for " + DOWNLOADER_EXE + " returned null.  The loaded file may not be an executable");
        return false;
      }

      try
      {
        // The manifest is read twice. It is first read into the base types. The raw JSON is then
        // walked so each entry with RuntimeVersion.Major of 21 or more is replaced by a
        // Runtime2PackageManifest, keeping fields the base type does not hold. For example, 21.1
        // is replaced and 8.8 stays. The list index and the JSON array index must line up.
        packageDownloadManifest = JsonConvert.DeserializeObject<PackageDownloadManifest>(downloaderOutput);

        JToken token = JObject.Parse(downloaderOutput).GetValue("PackageManifests");
        for (var pkgIdx = 0; pkgIdx < packageDownloadManifest.PackageManifests.Count; ++pkgIdx)
        {
          if (packageDownloadManifest.PackageManifests[pkgIdx].RuntimeVersion.Major >= 21)
          {
            string packageManifestRaw = token[pkgIdx].ToString();
            packageDownloadManifest.PackageManifests[pkgIdx] = JsonConvert.DeserializeObject<Runtime2PackageManifest>(packageManifestRaw);
          }
        }

        return true;
      }
      catch (Exception e)
      {
        // Any parse failure, including missing output, returns false. The out value may then be
        // null or partly filled and must not be used.
        Logger.Error("Error deserializing package download manifest.", e);
        return false;
      }
    }

    /// <summary>
    /// The verify package download manifest.
    /// </summary>
    /// <param name="downloadManifest">
    /// The download manifest.
    /// </param>
    /// <param name="noServerPackages">
    /// The no server packages.
    /// </param>
    /// <param name="packageManifest">
    /// The package manifest.
    /// </param>
    /// <param name="runtimeVersion">
    /// The runtime version.
    /// </param>
    /// <returns>
    /// The <see cref="bool"/>.
    /// </returns>
    protected bool VerifyPackageDownloadManifest(PackageDownloadManifest downloadManifest, out bool noServerPackages, out CommonPackageManifest packageManifest, out Version runtimeVersion)
    {
      noServerPackages = false;
      packageManifest = null;
      runtimeVersion = null;

      // check for package manifest
      if (downloadManifest.PackageManifests.Count == 0)
      {
        // is there anything to load without a package?
        // 1. If allow run with no package is sent from the server, it means that
        // Its ok to run with no pacakge (AutoPilot)
        if (!downloadManifest.AllowRunWithNoPackage && !this.Options.NoPackage)
        {
          // This fails only when neither the server nor the command line allows running without a
          // package.
          Logger.Info("No package manifests returned. Loader will exit without loading " + this.ProductName);

          bool showDialog = this.Configuration.GetValue<bool>(LOADER_CONFIG_SECTION, SHOW_NO_PACKAGE_DIALOG);

          // We suppress this dialog in RPA / Autopilot because if the package couldn't be found, it will fail
          // and give the error in the activity execution log output. If this dialog is shown in AutoPilot,
          // you won't see it. Instead you'll see an invalid handle exception.
          if (showDialog && !this.Options.RobotIndex.HasValue)
          {
            // The splash form is topmost, so it is hidden first to keep the dialog from being
            // covered.
            this.HideSplashScreen();
            this.mDialogService.Show("Runtime cannot be started with no package loaded.");
          }
          else
          {
            Logger.Info("Suppressing no package dialog, ShowNoPackageDialog setting is false.");
          }

          return false;
        }

        Logger.Debug("No package manifests returned.");
        // This is success with no package, so packageManifest and runtimeVersion stay null and
        // callers must handle that.
        noServerPackages = true;
      }
      else
      {
        if (downloadManifest.PackageManifests.Count > 1)
        {
          // log message about more than 1 manifest
          Logger.Warn("More than 1 package manifest returned.  Defaulting to first manifest");
        }
        else
        {
          Logger.Debug("1 package manifest returned.");
        }

        // Only the first manifest is used, and any others are ignored.
        packageManifest = downloadManifest.PackageManifests[0];
        runtimeVersion = packageManifest.RuntimeVersion;
      }

      return true;
    }

    /// <summary>
    /// The enter multiple mrd runtime critical section.
    /// </summary>
    protected void EnterMultipleRuntimeMutex()
    {
      // Only robot runs, marked by a RobotIndex, take part in the limit.
      if (!this.Options.RobotIndex.HasValue)
      {
        return;
      }

      if (this.mRpaMultiRuntimeMutexes == null)
      {
        Logger.Debug($"RPA Robot Index '{this.Options.RobotIndex}': No Multiple Runtime Mutex found. Will continue immediately.");
        return;
      }

      int multipleRuntimeMutexTimeout = this.Configuration.GetValue<int>(LOADER_CONFIG_SECTION, MULTIPLE_RUNTIME_MUTEX_TIMEOUT);
      // A value of zero or less keeps the helper's current Timeout. Seconds become milliseconds,
      // so 30 gives 30000.
      if (multipleRuntimeMutexTimeout > 0)
      {
        // convert to milliseconds
        this.mRpaMultiRuntimeMutexes.Timeout = multipleRuntimeMutexTimeout * 1000;
      }

      Logger.Debug($"RPA Robot Index '{this.Options.RobotIndex}': Before entering Multiple Runtime Mutex and waiting. Timeout '{(this.mRpaMultiRuntimeMutexes.Timeout == -1 ? "Infinite" : multipleRuntimeMutexTimeout.ToString())}' seconds.");
      // This blocks until this start may proceed or the timeout runs out.
      this.mRpaMultiRuntimeMutexes.Enter();
      Logger.Debug($"RPA Robot Index '{this.Options.RobotIndex}': After entering Multiple Runtime Mutex.");
    }

    /// <summary>
    /// The release mutex critical section.
    /// </summary>
    protected void ReleaseMultipleRuntimeMutex()
    {
      if (this.mRpaMultiRuntimeMutexes == null)
      {
        return;
      }

      Logger.Debug($"RPA Robot Index '{this.Options.RobotIndex}': Before disposing Multiple Runtime Mutex.");
      // Release is done by disposing the helper. Nulling it makes later releases no-ops and makes
      // a later EnterMultipleRuntimeMutex return without waiting.
      this.mRpaMultiRuntimeMutexes.Dispose();
      this.mRpaMultiRuntimeMutexes = null;
      Logger.Debug($"RPA Robot Index '{this.Options.RobotIndex}': After disposing Multiple Runtime Mutex.");
    }

    /// <summary>
    /// Gets the manifest content, either from a .manifest file beside the package
    /// or from the given entry inside the package archive.
    /// </summary>
    protected string GetManifest(string packageFile, string deploymentFileName)
    {
      // A .manifest file beside the package wins over the archive entry. For C:\pkg\app.zip it is
      // C:\pkg\app.manifest.
      string manifestFile = Path.ChangeExtension(packageFile, ".manifest");
      if (File.Exists(manifestFile))
      {
        return File.ReadAllText(manifestFile);
      }

      if (!File.Exists(packageFile))
      {
        Logger.Error("Package is not found: '" + packageFile + "'");
        return null;
      }

      using (FileStream fs = File.OpenRead(packageFile))
      using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Read))
      {
        // deploymentFileName must match the entry's full path inside the archive. A missing entry
        // returns null, the same as a missing package.
        ZipArchiveEntry zipEntry = zip.GetEntry(deploymentFileName);
        if (zipEntry == null)
        {
          Logger.Error("Failed to process package: '" + packageFile + "'");
          return null;
        }

        using (Stream zipStream = zipEntry.Open())
        using (var sr = new StreamReader(zipStream))
        {
          return sr.ReadToEnd();
        }
      }
    }

    /// <summary>
    /// Escapes a value so it stays a single argument inside double quotes on the command line.
    /// </summary>
    /// <param name="value">The value to escape.</param>
    /// <returns>The escaped value.</returns>
    private static string EscapeArgument(string value)
    {
      // This follows the Windows quoting rules: backslashes before a quote are doubled and the
      // quote is escaped. So a"b becomes a\"b, and a\"b becomes a\\\"b.
      var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
      // Trailing backslashes are doubled so the closing quote added by the caller is not escaped.
      // C:\dir\ becomes C:\dir\\.
      return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
    }
  }
}

namespace Torrovio.ProductLoader.Services
{
  using System;
  using System.Diagnostics;
  using System.Drawing;
  using System.IO;
  using System.Threading;
  using Torrovio.ProductLoader.Contracts;
  using Torrovio.ProductLoader.UI;
  using Torrovio.Updater;
  using Torrovio.Updater.Client;
  using Torrovio.Updater.Configuration;
  using Torrovio.Updater.Models;
  using Torrovio.Updater.Models.Client;
  using Torrovio.Updater.Services;
  using Torrovio.Updater.TypeManagement;
  using Torrovio.Updater.Utils.Services;

  /// <summary>
  ///   Default Product Loader.
  /// </summary>
  public abstract class BaseLoader : IDisposable
  {
    /// <summary>
    ///   Performs the product specific load.
    /// </summary>
    /// <returns>true if the product was loaded; otherwise, false.</returns>
    protected abstract bool InternalLoad();

    /// <summary>
    ///   The Product Service.
    /// </summary>
    protected IProductService ProductService { get; }

    /// <summary>
    ///   The Product File Discovery Service.
    /// </summary>
    protected IProductFileDiscovery ProductFileDiscovery { get; }

    /// <summary>
    ///   The ProcessLauncher
    /// </summary>
    protected IProcessLauncher ProcessLauncher { get; }

    /// <summary>
    ///   The AssemblyVerifier
    /// </summary>
    protected IAssemblyVerifier AssemblyVerifier { get; }

    /// <summary>
    ///   The SplashScreenController
    /// </summary>
    protected internal ISplashScreenController SplashScreenController { get; }

    /// <summary>
    ///   The UpdaterSyncController
    /// </summary>
    protected IUpdaterSyncController UpdaterSyncController { get; }

    /// <summary>
    ///   The Configuration
    /// </summary>
    protected IConfiguration Configuration { get; }

    /// <summary>
    ///   The configuration settings.
    /// </summary>
    protected ProductLoaderOptions Options { get; }

    /// <summary>
    ///   The ResponseProvider
    /// </summary>
    protected IResponseProvider ResponseProvider { get; }

    /// <summary>
    ///   The product manifest.
    /// </summary>
    protected ProductManifest ProductManifest { get; }

    /// <summary>
    ///   The HideSplashMutex object name.
    /// </summary>
    /// <remarks>
    /// **Important**
    /// Changing this value breaks apps like RPA or old Robot Agent
    /// </remarks>
    protected string HideSplashMutex
    {
      get
      {
        // The process id makes the name unique per loader, so a package downloader given this name
        // can reach only this loader's splash.
        return "TORROVIO_HIDE_SPLASH_MUTEX_" + Process.GetCurrentProcess().Id;
      }
    }

    /// <summary>
    ///   The ShowSplashMutex object name.
    /// </summary>
    protected string ShowSplashMutex
    {
      get
      {
        return "TORROVIO_SHOW_SPLASH_MUTEX_" + Process.GetCurrentProcess().Id;
      }
    }

    /// <summary>
    ///   Clsoing event. Fires when Loader is finished loading the product
    /// </summary>
    private ManualResetEvent mClosingEvent = new ManualResetEvent(false);

    /// <summary>
    ///   The product being loaded.
    /// </summary>
    public string ProductName { get; }

    /// <summary>
    ///   The file to execute to load the product.
    /// </summary>
    /// <value>The load EXE.</value>
    public string LoadExe { get; protected set; }

    /// <summary>
    ///   Arguments to pass to the load file. Specified in manifest.
    /// </summary>
    /// <value>The manifest load arguments.</value>
    public string ManifestLoadArgs { get; }

    /// <summary>
    ///   Additional arguments to pass to the load file. Specified on command line.
    ///   This property is not used in any Loaders but is here for symmetry with ManifestLoadArgs.
    /// </summary>
    /// <value>The additional load arguments.</value>
    public string LoadArgs { get; }

    /// <summary>
    ///   Initializes a new instance of the <see cref="BaseLoader" /> class.
    /// </summary>
    /// <param name="productName">The product name.</param>
    /// <param name="productManifest">The product manifest.</param>
    /// <param name="manifestLoadArgs">Arguments to pass to the load file, specified in manifest.</param>
    /// <param name="loadArgs">Additional arguments to pass to the load file, specified on command line.</param>
    /// <param name="suppressSplash">Whether to show the splash screen.</param>
    /// <param name="options">The Product Loader command line options.</param>
    /// <param name="configuration">The configuration.</param>
    /// <param name="productService">The product service.</param>
    /// <param name="productFileDiscovery">The product file discovery service.</param>
    /// <param name="processLauncher">The process launcher.</param>
    /// <param name="assemblyVerifier">The assembly verifier.</param>
    /// <param name="splashScreenController">The splash screen controller.</param>
    /// <param name="updaterSyncController">The updater sync controller.</param>
    ///
    /// <exception cref="System.ArgumentNullException">splashScreenController is null and suppressSplash is false</exception>
    protected BaseLoader(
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
      IAssemblyVerifier assemblyVerifier,
      ISplashScreenController splashScreenController,
      IUpdaterSyncController updaterSyncController,
      IResponseProvider responseProvider)
    {
      if (string.IsNullOrWhiteSpace(productName))
      {
        throw new ArgumentNullException("productName");
      }

      if (productManifest == null)
      {
        throw new ArgumentNullException("productManifest");
      }

      if (options == null)
      {
        throw new ArgumentNullException("options");
      }

      if (configuration == null)
      {
        throw new ArgumentNullException("configuration");
      }

      if (productService == null)
      {
        throw new ArgumentNullException("productService");
      }

      if (productFileDiscovery == null)
      {
        throw new ArgumentNullException("productFileDiscovery");
      }

      if (processLauncher == null)
      {
        throw new ArgumentNullException("processLauncher");
      }

      if (assemblyVerifier == null)
      {
        throw new ArgumentNullException("assemblyVerifier");
      }

      // The controller is only required when the splash is shown.
      if (splashScreenController == null && !suppressSplash)
      {
        throw new ArgumentNullException("splashScreenController");
      }

      this.ProductName = productName;
      this.ProductManifest = productManifest;
      this.ManifestLoadArgs = manifestLoadArgs;
      this.LoadArgs = loadArgs;
      this.Options = options;
      this.Configuration = configuration;
      this.ProductService = productService;
      this.ProductFileDiscovery = productFileDiscovery;
      this.ProcessLauncher = processLauncher;
      this.AssemblyVerifier = assemblyVerifier;
      this.UpdaterSyncController = updaterSyncController;
      this.ResponseProvider = responseProvider;

      // With suppressSplash the controller is dropped even if one was passed. A null
      // SplashScreenController therefore means no splash, and every splash helper below uses ?. to
      // become a no-op.
      if (!suppressSplash)
      {
        this.SplashScreenController = splashScreenController;
      }

      // A file given on the command line overrides the manifest LaunchExe. A whitespace-only value
      // counts as not given.
      if (!string.IsNullOrWhiteSpace(options.ExeFile))
      {
        this.LoadExe = options.ExeFile;
      }
      else
      {
        this.LoadExe = productManifest.LaunchExe;
      }
    }

    /// <summary>
    ///   Releases unmanaged and - optionally - managed resources.
    /// </summary>
    public void Dispose()
    {
      // signal the waiting thread to kill itself.
      if (this.mClosingEvent != null)
      {
        // Setting the event wakes both monitor threads at index 0 so they exit. Nulling it makes a
        // second Dispose a no-op. Load must not run after Dispose, because it sets this event.
        this.mClosingEvent.Set();
        this.mClosingEvent.Dispose();
        this.mClosingEvent = null;
      }
    }

    /// <summary>
    ///   Loads the product synchronously.
    /// </summary>
    public bool Load()
    {
      /**
       * If SplashScreenController is null, the user either disabled the splash screen
       * because they are running on a terminal server, or passed Config.exe to setup.
       * In this case do not show a splash screen.
       */
      if (this.SplashScreenController != null)
      {
        // The monitor threads and the updater wait run only when a splash is shown.
        this.MonitorSplashVisibility();

        var image = this.GetSplashImage(out var defaultImage);
        this.SplashScreenController?.Open(image, defaultImage, "Initializing");
        this.SplashScreenController?.ShowMarquee("Initializing");

        // Let any odd pending updates finish
        if (!this.UpdaterSyncController.WaitForReady())
        {
          // Loading continues even when the updater state cannot be confirmed.
          Logger.Warn(
            "Unable validate state of Updater service.  " +
            "May run outdated version of " + this.ProductName);
        }

        this.SplashScreenController?.ShowMarquee("Loading");
      }

      // The finally ends the monitor threads and closes the splash whether InternalLoad returns
      // false or throws.
      try
      {
        return this.InternalLoad();
      }
      finally
      {
        this.mClosingEvent.Set();
        this.SplashScreenController?.Close();
      }
    }

    /// <summary>
    ///   Monitors named events so DownloaderModule can hide or show the splash when starting new Prpc.
    ///   This is a workaround to bypass Windows security.
    /// </summary>
    protected void MonitorSplashVisibility()
    {
      // Background threads cannot keep the process alive if the closing event is never set.
      var splashMonitorThread = new Thread(this.MonitorHideMutexProc) { IsBackground = true };
      splashMonitorThread.Start();

      var showSplashMonitorThread = new Thread(this.MonitorShowMutexProc) { IsBackground = true };
      showSplashMonitorThread.Start();
    }

    /// <summary>
    ///   Monitors the splash hide mutex.
    /// </summary>
    protected void MonitorHideMutexProc()
    {
      // The downloader sets this named manual-reset event. It stays signaled until the Reset
      // below, so a request is not lost if it arrives before WaitAny is reached.
      var hideSplashMutex = new EventWaitHandle(false, EventResetMode.ManualReset, this.HideSplashMutex);

      int signaled;
      do
      {
        var handles = new[] { this.mClosingEvent, hideSplashMutex };
        // WaitAny returns the lowest signaled index, so a pending close wins over a hide request.
        signaled = WaitHandle.WaitAny(handles);

        // 0 = closing down
        // 1 = hide splash requested
        if (signaled == 1)
        {
          this.SplashScreenController?.Hide();
          // Without Reset the event stays set, and WaitAny would return 1 at once on every pass.
          hideSplashMutex.Reset();
        }
      } while (signaled != 0);
    }

    /// <summary>
    ///   Monitors the splash show mutex.
    /// </summary>
    protected void MonitorShowMutexProc()
    {
      // This is the same loop as MonitorHideMutexProc, for show requests.
      var showSplashMutex = new EventWaitHandle(false, EventResetMode.ManualReset, this.ShowSplashMutex);

      int signaled;
      do
      {
        var handles = new[] { this.mClosingEvent, showSplashMutex };
        signaled = WaitHandle.WaitAny(handles);

        // 0 = closing down
        // 1 = show splash requested
        if (signaled == 1)
        {
          this.SplashScreenController?.Show();
          showSplashMutex.Reset();
        }
      } while (signaled != 0);
    }

    protected void SetSplashScreenImage(Image image)
    {
      this.SplashScreenController?.SetImage(image);
    }

    /// <summary>
    ///   Shows the splash screen.
    /// </summary>
    protected void ShowSplashScreen()
    {
      this.SplashScreenController?.Show();
    }

    /// <summary>
    ///   Shows the splash screen.
    /// </summary>
    /// <param name="statusText">The status text.</param>
    protected void ShowSplashScreen(string statusText)
    {
      this.SplashScreenController?.Show(statusText);
    }

    /// <summary>
    /// Displays marquee progress bar while displaying the created splash form.
    /// </summary>
    /// <param name="statusText">The status text.</param>
    protected void ShowSplashMarquee(string statusText)
    {
      this.SplashScreenController?.ShowMarquee(statusText);
    }

    protected void SetSplashScreenStatusText(string statusText)
    {
      this.SplashScreenController?.SetStatusText(statusText);
    }

    /// <summary>
    ///   Hides the splash screen.
    /// </summary>
    protected void HideSplashScreen()
    {
      this.SplashScreenController?.Hide();
    }

    /// <summary>
    /// Gets the executable file for the product. The returned file will match the manifest LaunchExe.
    /// If a --file argument is specified, that file will be used instead of the manifest value but
    /// may not match the required executable or version.
    ///
    /// The returned path may not exist. The file to load is determined by GetLatestVersion which
    /// may find the file in multiple locations.
    /// </summary>
    /// <param name="version">if not null, use the file associated with the specified version. Otherwise return latest version.</param>
    /// <returns></returns>
    protected string GetLoadExeFullPath(Version version = null)
    {
      try
      {
        // Any failure, including one in the version lookup, is logged and becomes an empty string.
        // LoadProcess then fails its File.Exists check and returns null.
        var loadVersion = this.GetLoadVersion(version);

        Logger.Debug($"Getting file to load.  Version: {loadVersion}");
        return this.ProductFileDiscovery.GetFile(this.ProductName, this.LoadExe, loadVersion, true);
      }
      catch (Exception ex)
      {
        Logger.Error("Error resolving load exe. Product: '" + this.ProductName + "'", ex);
      }

      return string.Empty;
    }

    /// <summary>
    /// Calls Process.Start() for the specified exe.
    /// </summary>
    /// <param name="exePath"></param>
    /// <param name="additionalArgs">additional command line parameters to pass to new exe</param>
    /// <param name="logArgs">Substitute additional args to pass to new exe. Some products do not log current approach for security reasons</param>
    /// <returns></returns>
    protected IProcess LoadProcess(string exePath, string additionalArgs, string logArgs)
    {
      // The checks run in this order, so a missing or unverified file is never passed to the
      // launcher.
      if (!File.Exists(exePath))
      {
        Logger.Error(
          "ProductLoader.Load() called but executable does not exist.  Exe: '" +
          exePath + "'");
        return null;
      }

      if (!this.CanLoad(exePath))
      {
        return null;
      }

      // Arguments are joined as manifest args, then additionalArgs, then command line LoadArgs.
      // For example, "-a", "-b" and "-c" give "-a -b -c". A null ManifestLoadArgs with "-b" gives
      // " -b".
      var launchArgs = this.ManifestLoadArgs;
      if (!string.IsNullOrWhiteSpace(additionalArgs))
      {
        launchArgs = launchArgs + " " + additionalArgs;
      }

      // add any arguments specified after "Path\To\Product.exe -loadArgs"
      if (!string.IsNullOrWhiteSpace(this.LoadArgs))
      {
        launchArgs = launchArgs + " " + this.LoadArgs;
      }

      // logArgs is logged instead of the real arguments, so values that must stay out of the log
      // are never written.
      Logger.Debug("Loading '" + exePath + " " + logArgs + "'");

      var process = this.ProcessLauncher.LaunchProcess(exePath, launchArgs, false, false);
      if (process == null)
      {
        Logger.Error(
          "Process.Start() for '" + exePath +
          "' returned null.  The loaded file may not be an executable");

        return null;
      }

      Logger.Debug("Load successful - '" + exePath + "'");
      return process;
    }

    /// <summary>
    /// Determines whether the specified exe can be loaded.
    /// </summary>
    /// <param name="exePath">The exe path.</param>
    /// <returns>true if the specified exe can be loaded; otherwise, false.</returns>
    protected bool CanLoad(string exePath)
    {
      var success = this.AssemblyVerifier.VerifySignedAssembly(exePath);
      if (success)
      {
        Logger.Debug($"Exe: '{exePath}' is signed with a matching public key and can be loaded.");
        return true;
      }
      else
      {
        Logger.Error($"Exe: '{exePath}' is not signed with a matching public key.  Exe cannot be loaded.", true);
        return false;
      }
    }

    /// <summary>
    /// If the specified version does not exist, download the version from the server.
    /// </summary>
    protected void EnsureVersionDownloaded(Version version = null)
    {
      // Without a repository nothing is downloaded, and loading goes on with whatever is already
      // on disk.
      if (!this.ProductService.IsConfigured())
      {
        Logger.Debug("Product Repository server is not configured.  Exiting EnsureVersionDownloaded()");
        return;
      }

      var specifiedVersion = this.GetLoadVersion(version);
      // The version is passed in its string form, so new Version(8, 5, 1) is sent as "8.5.1".
      if (specifiedVersion != null && this.ProductService.IsProductDownloaded(this.ProductName, specifiedVersion.ToString()))
      {
        Logger.Debug($"Product: {this.ProductName} Version: {specifiedVersion} already downloaded");
        return;
      }

      // The marquee only appears when a download is actually needed.
      this.ShowSplashMarquee($"Applying {this.ProductName} Version: {specifiedVersion}");
      Logger.Info($"Downloading Product: {this.ProductName} Version: {specifiedVersion}");
      this.ProductService.DownloadProduct(this.ProductName, specifiedVersion?.ToString());
    }

    /// <summary>
    /// Determines which version of the product to load.
    /// </summary>
    /// <param name="suggestedVersion">if set, return this version unless the command line contains a version to load.</param>
    /// <returns>
    /// Returns the first version set from among
    /// 1. The version specified on the command line.
    /// 2. The specified version, if exists.
    /// 3. The latest version of the product.
    ///
    /// If this method returns null, call CanLoad() and fail load.
    /// </returns>
    protected internal Version GetLoadVersion(Version suggestedVersion)
    {
      // If a specific version is passed explicitly but no command line version
      if (suggestedVersion != null && string.IsNullOrWhiteSpace(this.Options.Version))
      {
        // A suggested version wins only when no version is on the command line. Suggested 8.5 with
        // no option gives 8.5. Option "8.6" gives 8.6. Option "latest" or "abc" ignores 8.5 and
        // falls through to the latest version.
        return suggestedVersion;
      }

      if (!string.IsNullOrWhiteSpace(this.Options.Version))
      {
        // The match ignores case, so "Latest" and "LATEST" also select the newest version.
        if (string.Compare("latest", this.Options.Version, StringComparison.OrdinalIgnoreCase) == 0)
        {
          Logger.Debug("GetLoadVersion() - 'latest' specified on command line");
        }
        else if (Version.TryParse(this.Options.Version, out var optionsVersion))
        {
          return optionsVersion;
        }
        else
        {
          Logger.Error($"GetLoadVersion() - invalid command line version: '{this.Options.Version}'");
        }
      }

      // This is reached for "latest", for an unparsable option, or when there is neither an option
      // nor a suggestion.
      var latestVersion = this.ProductService.GetLatestVersion(this.ProductName);
      Logger.Error($"Defaulting to latest version: {latestVersion}");
      return latestVersion;
    }

    /// <summary>
    /// Runs pre-load actions for given product and version.
    /// </summary>
    /// <param name="versionToLoad">
    /// Version of the product to load. If null then command line value of version is taken.
    /// If that is null too, a version returned by GetLoadVersion() is used
    /// </param>
    protected internal void RunPreLoadActions(Version versionToLoad)
    {
      // A null argument resolves to the command line version or the latest one. Pre-load actions
      // are skipped only when that also yields null.
      versionToLoad = this.GetLoadVersion(versionToLoad);
      if (versionToLoad == null)
      {
        Logger.Error("Unable to run pre-load actions as no version was specified.");
        return;
      }

      // This builds a path such as action/run/<action type>/<product>/8.5.1, relative to the
      // server URL logged below.
      var action = string.Format($"action/run/{DownloaderModuleActionType.ActionPreLoad}/{this.ProductName}/{versionToLoad}");
      this.DownloaderModuleRequest(action, "Run pre-load actions.");
    }

    /// <summary>
    /// Performs a request to the DownloaderModule services running in separate process.
    /// </summary>
    /// <param name="action">Action to be performed on the server.</param>
    /// <param name="message">A message to be displayed before logging response and serialize errors.</param>
    /// <returns>True, if the server return success; otherwise false.</returns>
    protected internal bool DownloaderModuleRequest(string action, string message)
    {
      Logger.Info(message);
      Logger.Info($"Action full URL: {this.ResponseProvider.GetServerUrl() + action}");
      DownloaderModuleStatus response = this.ResponseProvider.GetServerResponse<DownloaderModuleStatus>(action, false);

      // A null response counts as failure. Otherwise the server's Result is returned as is.
      if (response == null)
      {
        Logger.Error($"Unknown failure executing '{action}' action");
        return false;
      }
      else
      {
        Logger.Info($"Action {action} result: ({response.Result})");
        return response.Result;
      }
    }

    /// <summary>
    /// Get the custom splash screen specified in the manifest file,
    /// or load the default image.
    /// </summary>
    /// <returns>The splash screen image.</returns>
    private Image GetSplashImage(out bool defaultImage)
    {
      // A missing or unreadable custom image falls back to the built-in default, and defaultImage
      // reports which one is returned.
      Image image = null;
      defaultImage = false;

      var file = this.ProductService.GetProductSplashScreenFile(this.ProductName);
      if (!string.IsNullOrEmpty(file))
      {
        if (File.Exists(file))
        {
          try
          {
            // Image.FromFile keeps the file locked while the image is alive.
            image = Image.FromFile(file);
            Logger.Debug("Loaded custom splash screen.  Product: " + this.ProductName + " File: '" + file + "'");
          }
          catch (Exception ex)
          {
            Logger.Error("Error loading custom splash screen.  File: '" + file + "'", ex);
          }
        }
        else
        {
          Logger.Debug("Custom splash image does not exist. File: '" + file + "'");
        }
      }

      if (image == null)
      {
        Logger.Debug("Loading default splash screen image");
        image = Resources.DefaultSplashImage;
        defaultImage = true;
      }

      return image;
    }
  }
}

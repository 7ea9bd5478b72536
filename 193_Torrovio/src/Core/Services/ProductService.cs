/*
 * Builds and caches maps from product or browser description to installed version.
 * GetProductVersions walks every ProductType value and reads its ProductInformationAttribute
 * through the enum service. It asks the updater service which products it manages and where they
 * live, then reads a version from the product's file, either the file version resource or the
 * file's text. It raises that version to the updater's cached version when the cached one is
 * higher. GetBrowserVersions does the same for Edge and Chrome through the registry App Paths
 * keys. Each result is computed once per instance (and once per flag for products) and returned
 * from the fields on later calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.Services;

/// <summary>
/// Implementation of <see cref="IProductService"/>.
/// </summary>
[Service(typeof(IProductService), ServiceType.Default, SupportedContainers.Anywhere)]
public class ProductService : IProductService
{
    #region Fields
    private readonly IUpdaterService mUpdaterService;
    private readonly IEnumService mEnumService;
    private readonly IFileService mFileService;
    private readonly IDirectoryService mDirectoryService;
    private readonly IContainerTypeService mContainerTypeService;
    /// <summary>
    /// Cached result of GetProductVersions(false); null until the first such call.
    /// </summary>
    private Dictionary<string, Version> mProductVersions;
    /// <summary>
    /// Cached result of GetProductVersions(true), kept apart because that call also lists
    /// AlwaysInclude products the updater does not report.
    /// </summary>
    private Dictionary<string, Version> mProductVersionsWithRequired;
    /// <summary>
    /// Cached result of GetBrowserVersions; null until first computed.
    /// </summary>
    private Dictionary<string, Version> mBrowserVersions;
    #endregion

    #region Ctors
    /// <summary>
    /// Initializes a new instance of the <see cref="ProductService"/> class.
    /// </summary>
    /// <param name="updaterService"><see cref="IUpdaterService"/>.</param>
    /// <param name="enumService"><see cref="IEnumService"/>.</param>
    /// <param name="fileService"><see cref="IFileService"/>.</param>
    /// <param name="directoryService"><see cref="IDirectoryService"/>.</param>
    /// <param name="containerTypeService"><see cref="IContainerTypeService"/>.</param>
    public ProductService(IUpdaterService updaterService, IEnumService enumService, IFileService fileService, IDirectoryService directoryService, IContainerTypeService containerTypeService)
    {
        mUpdaterService = updaterService;
        mEnumService = enumService;
        mFileService = fileService;
        mDirectoryService = directoryService;
        mContainerTypeService = containerTypeService;
    }
    #endregion

    #region IProductService
    /// <inheritdoc/>
    public Version GetDotNetVersion()
    {
        // Version of the common language runtime running this process, not read from any product
        // file.
        return Environment.Version;
    }

    /// <inheritdoc/>
    public IReadOnlyDictionary<string, Version> GetProductVersions(bool includeRequiredProducts)
    {
        // Each flag value has its own cache, so a call with true never reuses the dictionary built
        // for false, or the other way round.
        var cachedVersions = includeRequiredProducts ? mProductVersionsWithRequired : mProductVersions;
        if (cachedVersions is not null) { return cachedVersions; }

        var productVersions = new Dictionary<string, Version>();

        // Enum.GetValues returns the members in ascending numeric order, Studio3 (0) through
        // AgileDesktop3 (10), which is the order products are added.
        var productTypes = (ProductType[])Enum.GetValues(typeof(ProductType));
        var availableProducts = mUpdaterService.GetProducts();
        foreach (var enumItem in productTypes)
        {
            var info = mEnumService.GetAttribute<ProductType, ProductInformationAttribute>(enumItem);
            // Enum members without a ProductInformationAttribute are skipped entirely.
            if (info is null) { continue; }

            // Updater lookups use the attribute's EnvironmentVariable when it is set, otherwise
            // the enum member name; for example OCREssentials is looked up as OCR_Essentials and
            // Runtime3 as Runtime3.
            var productName = (string.IsNullOrEmpty(info.EnvironmentVariable)) ? enumItem.ToString() : info.EnvironmentVariable;

            var productPath = string.Empty;
            // The updater's product list is matched ignoring case, but productName is passed on to
            // the updater as it stands.
            if (availableProducts.Any(p => string.Equals(p, productName, StringComparison.OrdinalIgnoreCase)))
            {
                productPath = mUpdaterService.GetProductPath(productName);
            }
            else
            {
                // Add products that should always be included regardless of install status.
                if (includeRequiredProducts)
                {
                    if (info.ReportType == ProductReportType.AlwaysInclude)
                    {
                        // The description is the key, and a null version marks a required product
                        // reported even though the updater does not list it; Add throws if that
                        // description is already present.
                        productVersions.Add(info.Description, null);
                    }
                }
                // Products the updater does not list are never probed on disk.
                continue;
            }

            // Check if the directory exists, if we are unable to get the product managed by updater, they probably uninstalled the product.
            if (string.IsNullOrEmpty(productPath) || !mDirectoryService.DirectoryExists(productPath)) { continue; }

            // The product's file is looked up inside the updater's product folder, e.g.
            // Torrovio.Interop.dll for NativeFoundation.
            var filePath = Path.Combine(productPath, info.FileName);

            // Ensure we find a file (maybe they removed it?).
            if (!mFileService.FileExists(filePath)) { continue; }

            // Stays null unless the product is UpdaterCompatible and its cache folder exists.
            Version cacheVersion = null;
            // Check the cache directory, where we might have the version.
            if (info.UpdaterCompatible)
            {
                var cachedPath = mUpdaterService.GetCachePath(productName);
                if (!string.IsNullOrEmpty(cachedPath) && mDirectoryService.DirectoryExists(cachedPath))
                {
                    // Only the first entry of the updater's cache versions is used; a null or
                    // empty list leaves cacheVersion null.
                    cacheVersion = mUpdaterService.GetCacheVersions(productName)?.FirstOrDefault();
                }
            }

            Version fileVersion;
            // Get the version of the file.
            if (info.IsTextVersion)
            {
                // TryParse leaves fileVersion null when the file's text is not a valid version
                // string, and the product is then listed with a null version.
                Version.TryParse(mFileService.ReadAllText(filePath), out fileVersion);
            }
            else
            {
                // Other products take the file's version resource through the overridable helper.
                fileVersion = GetFileVersion(filePath);
            }

            // Take the highest version found.
            if (fileVersion != null && cacheVersion != null && cacheVersion > fileVersion)
            {
                fileVersion = cacheVersion;
            }

            // Exclude runtime from studio host and exclude if not Studio host.
            if (info.ReportType != ProductReportType.ExcludeFromStudio || mContainerTypeService.GetContainerType() != ContainerType.Studio)
            {
                // Reached for every product except ExcludeFromStudio ones when the container is
                // Studio, so the R25 runtime is listed in a runtime container but omitted inside
                // Studio.
                productVersions.Add(info.Description, fileVersion);
            }
        }

        // The finished dictionary is stored in the cache that matches the flag and is handed out
        // as it is on later calls.
        if (includeRequiredProducts) { mProductVersionsWithRequired = productVersions; }
        else { mProductVersions = productVersions; }
        return productVersions;
    }

    /// <inheritdoc/>
    public IReadOnlyDictionary<string, Version> GetBrowserVersions()
    {
        // Browser versions are probed once per instance; later calls return the stored dictionary.
        if (mBrowserVersions is not null) { return mBrowserVersions; }

        var browserVersions = new Dictionary<string, Version>();

        var browserTypes = Enum.GetValues(typeof(BrowserType));
        foreach (BrowserType enumItem in browserTypes)
        {
            switch (enumItem)
            {
                // Both supported browsers share the same lookup, and any new BrowserType member
                // must be handled here or the default branch throws.
                case BrowserType.Edge:
                case BrowserType.Chrome:
                {
                    var info = mEnumService.GetAttribute<BrowserType, BrowserInformationAttribute>(enumItem);

                    if (info is null) { continue; }

                    // Attempt to retrieve path to browser in the registry.
                    var subKeyName = @$"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\{info.FileName}";
                    // Opened read-only under HKEY_LOCAL_MACHINE; the using declaration disposes
                    // the key when the case block ends, including when continue leaves it.
                    using var subKey = Registry.LocalMachine.OpenSubKey(subKeyName, false);
                    // Inside the switch, continue moves on to the next browser, so a browser
                    // without an App Paths entry is simply absent from the result.
                    if (subKey is null) { continue; }

                    // The key's default (unnamed) value holds the executable path.
                    var path = subKey.GetValue(string.Empty) as string;
                    if (string.IsNullOrEmpty(path)) { continue; }

                    // GetFullPath turns the registry value into an absolute path before the
                    // existence check.
                    path = Path.GetFullPath(path);
                    if (!mFileService.FileExists(path)) { continue; }

                    // Get the version of the browser.
                    var versionInfo = FileVersionInfo.GetVersionInfo(path);
                    // A FileVersion string such as 120.0.6099.71 becomes Version(120, 0, 6099,
                    // 71); a file without a version resource is stored with null.
                    browserVersions.Add(info.Description, (versionInfo.FileVersion is null) ? null : new Version(versionInfo.FileVersion));
                    break;
                }
                default:
                    // Any BrowserType value not handled above ends the whole probe with an
                    // exception, and nothing is cached.
                    throw new ApplicationException($"Unknown browser type: {enumItem}");
            }
        }

        mBrowserVersions = browserVersions;
        return mBrowserVersions;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Gets the version of a file.
    /// </summary>
    /// <param name="path">Path to file.</param>
    /// <returns><see cref="Version"/>.</returns>
    protected virtual Version GetFileVersion(string path)
    {
        // Reads the Win32 version resource of the file; FileVersion is null when the file has
        // none, and null is then returned instead of a Version.
        var fileInfo = FileVersionInfo.GetVersionInfo(path);
        if (fileInfo.FileVersion is not null)
        {
            return new Version(fileInfo.FileVersion);
        }
        return null;
    }

    /// <summary>
    /// Browser types we want to find versions for.
    /// </summary>
    protected internal enum BrowserType
    {
        /// <summary>
        /// Edge.
        /// </summary>
        [BrowserInformation("Edge", "msedge.exe")]
        Edge = 0,

        /// <summary>
        /// Chrome.
        /// </summary>
        [BrowserInformation("Chrome", "chrome.exe")]
        Chrome
    }

    /// <summary>
    /// Types of products we want to find versions for.
    /// </summary>
    protected internal enum ProductType
    {
        /// <summary>
        /// Studio.
        /// </summary>
        [ProductInformation("Torrovio Robot Studio R25", "Torrovio.RobotStudio.exe")]
        Studio3 = 0,

        /// <summary>
        /// Runtime.
        /// </summary>
        [ProductInformation("Torrovio Robot Runtime R25", "Torrovio.RobotRuntime.exe", UpdaterCompatible = true, ReportType = ProductReportType.ExcludeFromStudio)]
        Runtime3 = 1,

        /// <summary>
        /// Runtime v2.0 - Windows Product.
        /// </summary>
        [ProductInformation("Torrovio Robot Runtime v19", "RaltaRix.Runtime.exe", UpdaterCompatible = true)]
        Runtime = 2,

        /// <summary>
        /// Runtime v2.2 - Universal Windows Product.
        /// </summary>
        [ProductInformation("Torrovio Robot Runtime v22", "Torrovio.RobotRuntime.exe", UpdaterCompatible = true)]
        Runtime2 = 3,

        /// <summary>
        /// Updater.
        /// </summary>
        [ProductInformation("Torrovio Synchronization Engine", "Torrovio.UpdaterService.exe", UpdaterCompatible = true, ReportType = ProductReportType.AlwaysInclude)]
        Updater = 4,

        /// <summary>
        /// Native Foundation.
        /// </summary>
        [ProductInformation("Torrovio Native Foundation", "Torrovio.Interop.dll", UpdaterCompatible = true, ReportType = ProductReportType.AlwaysInclude)]
        NativeFoundation = 5,

        /// <summary>
        /// Browser extension message host.
        /// </summary>
        [ProductInformation("Torrovio Browser Extension", "Torrovio.Web.MessagingHost.exe", UpdaterCompatible = true, ReportType = ProductReportType.AlwaysInclude)]
        BrowserExtension = 6,

        /// <summary>
        /// Robotic Automation Process Service which can be used to automate RPA Projects from the Torrovio Cloud.
        /// </summary>
        [ProductInformation("Torrovio RPA Service", "Torrovio.RpaService.Service.exe", UpdaterCompatible = true, ReportType = ProductReportType.AlwaysInclude)]
        RPAService = 7,

        /// <summary>
        /// Qpdf with OCR dlls
        /// </summary>
        [ProductInformation("Torrovio Robotics OCR Essentials", "version.txt", EnvironmentVariable = "OCR_Essentials", IsTextVersion = true)]
        OCREssentials = 8,

        /// <summary>
        /// Agile Desktop 2
        /// </summary>
        [ProductInformation("Torrovio Robotics Agile Desktop", "RaltaRix.AgileDesktop.dll")]
        AgileDesktop2 = 9,

        /// <summary>
        /// Agile Desktop 3
        /// </summary>
        [ProductInformation("Torrovio Robotics Agile Desktop R25", "RaltaRix.AgileDesktop.dll")]
        AgileDesktop3 = 10
    }
    #endregion
}

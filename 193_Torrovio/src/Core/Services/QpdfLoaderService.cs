/*
 * Loads the native qpdf30.dll into the process on demand. At startup, Initialize hands this
 * instance to QpdfHelper. EnsureLoaded picks the x64 or x86 subfolder that matches the process
 * bitness and resolves it either under the application path or through the product search path
 * service for Runtime3. It then checks that the file exists and calls LoadLibrary, logging the
 * problem and returning false on failure. A successful load is remembered, so later calls return
 * at once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.OCR;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.Services;

/// <summary>
/// Implementation of <see cref="IQpdfLoaderService"/>.
/// </summary>
[Service(typeof(IQpdfLoaderService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Runtime)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class QpdfLoaderService : IQpdfLoaderService, IStartupInitialization
{
    #region Fields
    /// <summary>
    /// Name of the DLL.
    /// </summary>
    private const string DLL_NAME = "qpdf30.dll";

    /// <summary><see cref="IDIProvider"/>.</summary>
    private readonly IDIProvider mDIProvider;

    /// <summary><see cref="IApplicationInformation"/>.</summary>
    private readonly IApplicationInformation mApplicationInformation;

    /// <summary><see cref="IFileService"/>.</summary>
    private readonly IFileService mFileService;

    /// <summary><see cref="ILogger"/>.</summary>
    private readonly ILogger mLogger;

    /// <summary><see cref="IEnvironmentHelperService"/>.</summary>
    private readonly IEnvironmentHelperService mEnvironmentHelperService;

    /// <summary>
    /// True if the library was loaded, false otherwise.
    /// </summary>
    private bool mIsLoaded = false;
    #endregion

    #region Native Methods
    /// <summary>
    /// Loads a library module.
    /// </summary>
    /// <param name="lpFileName">Name of the file or path to the file.</param>
    /// <returns>The handle of the library module.</returns>
    [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
    private static extern IntPtr LoadLibrary([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpFileName);
    #endregion

    #region Ctors
    /// <summary>
    /// Initializes a new instance of the <see cref="QpdfLoaderService"/> class.
    /// </summary>
    /// <param name="dIProvider"><see cref="IDIProvider"/>.</param>
    /// <param name="applicationInformation"><see cref="IApplicationInformation"/>.</param>
    /// <param name="fileService"><see cref="IFileService"/>.</param>
    /// <param name="logger"><see cref="ILogger"/>.</param>
    /// <param name="environmentHelperService"><see cref="IEnvironmentHelperService"/>.</param>
    public QpdfLoaderService(IDIProvider dIProvider, IApplicationInformation applicationInformation, IFileService fileService, ILogger logger, IEnvironmentHelperService environmentHelperService)
    {
        mDIProvider = dIProvider;
        mApplicationInformation = applicationInformation;
        mFileService = fileService;
        mLogger = logger;
        mEnvironmentHelperService = environmentHelperService;
    }
    #endregion

    #region IStartupInitialization
    /// <inheritdoc/>
    public void Initialize()
    {
        // Runs as startup initialization; no loading happens here, since the library is loaded by
        // EnsureLoaded.
        QpdfHelper.Initialize(this);
    }
    #endregion

    #region IQpdfLoaderService
    /// <inheritdoc/>
    public bool EnsureLoaded()
    {
        // Only a successful load sets the flag, so after a failure every call repeats the whole
        // lookup and load attempt.
        if (mIsLoaded) { return true; }

        // Gives a relative path such as x64\qpdf30.dll in a 64-bit process or x86\qpdf30.dll in a
        // 32-bit one.
        var dllPath = Path.Combine(mEnvironmentHelperService.Is64BitProcess() ? "x64" : "x86", DLL_NAME);
        // When no search path service is returned, the DLL is taken from the application's own
        // folder.
        var productSearchPathService = mDIProvider.GetService<IProductSearchPathService>(false);
        if (productSearchPathService is null)
        {
            dllPath = Path.Combine(mApplicationInformation.ApplicationPath, dllPath);
        }
        else
        {
            // With the search path service, the relative path is resolved against the Runtime3
            // product's locations through GetLatestFile.
            dllPath = productSearchPathService.GetLatestFile("Runtime3", dllPath);
        }

        // Ensure file exists.
        if (!mFileService.FileExists(dllPath))
        {
            mLogger.LogError(TraceCategory.OCR, $"Failed to load {DLL_NAME}, {dllPath} does not exist.");
            return false;
        }

        // Load the dll.
        var error = LoadLibrary(dllPath);
        // LoadLibrary returns a zero handle on failure; the native error code can still be read
        // because the import sets SetLastError.
        if (error == IntPtr.Zero)
        {
            var errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
            mLogger.LogError(TraceCategory.OCR, $"Failed to load {DLL_NAME} from {dllPath}. Error code: {errorCode}");
            return false;
        }
        // The module handle is not kept, and the library stays loaded for the life of the process.
        mIsLoaded = true;
        return true;
    }
    #endregion
}

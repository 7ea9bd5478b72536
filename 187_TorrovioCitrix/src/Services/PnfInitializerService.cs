/*
 * Builds a semicolon-separated native search path from the install folders, initializes the IPC,
 * window-queue and shared-memory interop layers with it, and returns the path.
 */
using System.Diagnostics.CodeAnalysis;
using Torrovio.Interop;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Citrix.Services;

[Service(typeof(IPnfInitializerService), ServiceType.SingletonOwned, SupportedContainers.All)]
[ExcludeFromCodeCoverage]
public class PnfInitializerService : IPnfInitializerService
{
    private readonly IKnownFolderService mKnownFolderService;

    public PnfInitializerService(IKnownFolderService knownFolderService) => mKnownFolderService = knownFolderService;

    [ExcludeFromCodeCoverage]
    public string InitializePnfServices()
    {
        var paths = new[] { mKnownFolderService.PnfInstallFolder, mKnownFolderService.InstallFolder };
        // Blank folders are dropped. For example, "A" and "B" give "A;B", only the second gives
        // "B", and two blanks give "", which throws below.
        var pnfPath = string.Join(";", paths.Where(s => !string.IsNullOrWhiteSpace(s)));

        if (string.IsNullOrEmpty(pnfPath))
        {
            throw new ApplicationException("Unable to initialize native components. Search path not available.");
        }

        IpcInterop.Initialize(pnfPath);
        WinQueueInterop.Initialize(pnfPath);
        SharedMemoryInterop.Initialize(pnfPath);

        return pnfPath;
    }
}

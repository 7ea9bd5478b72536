/*
 * Decides whether a given executable path is the program associated with a file's extension. The
 * association comes from the injected Windows file association service and is cached per extension
 * for the lifetime of this service. The generic Open With launcher is treated as no association.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services
{
    /// <summary>
    /// Service for checking whether an executable file can open a document.
    /// </summary>
    [Service(typeof(IExecutableFileMatchService))]
    public class ExecutableFileMatchService : IExecutableFileMatchService
    {
        private const string OPEN_WITH_EXECUTABLE = "OpenWith.exe";

        private readonly IWindowsFileAssociationService mWindowsFileAssociationService;
        private readonly ConcurrentDictionary<string, string> mAssociatedExecutableByExtension;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutableFileMatchService"/> class.
        /// </summary>
        /// <param name="windowsFileAssociationService">Service used to determine which executable opens a file extension.</param>
        public ExecutableFileMatchService(IWindowsFileAssociationService windowsFileAssociationService)
        {
            mWindowsFileAssociationService = windowsFileAssociationService;
            // Case-insensitive keys let ".PDF" and ".pdf" share one cache entry.
            mAssociatedExecutableByExtension = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <inheritdoc />
        public bool CanExecutableOpenFile(string executablePath, string filePath)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

            // GetExtension includes the dot, so "report.pdf" gives ".pdf". A name with no
            // extension gives an empty string, and the method returns false.
            string extension = Path.GetExtension(filePath);
            if (string.IsNullOrWhiteSpace(extension))
            {
                return false;
            }

            string associatedExecutable = GetOrCacheAssociatedExecutable(extension);
            if (string.IsNullOrWhiteSpace(associatedExecutable))
            {
                return false;
            }

            // The whole stored path is compared with EqualsIgnoreCase. No path normalization
            // happens here, so a differently written path to the same file does not match.
            return associatedExecutable.EqualsIgnoreCase(executablePath);
        }

        private string GetOrCacheAssociatedExecutable(string extension)
        {
            // Empty results are cached too, so an extension without an association is never looked
            // up again. Under concurrent first calls, GetOrAdd may run the factory more than once,
            // but only one value is kept.
            return mAssociatedExecutableByExtension.GetOrAdd(extension, GetAssociatedExecutable);
        }

        private string GetAssociatedExecutable(string extension)
        {
            string associatedExecutable = mWindowsFileAssociationService.GetAssociatedExecutable(extension);
            if (string.IsNullOrWhiteSpace(associatedExecutable))
            {
                return string.Empty;
            }

            string executableName = Path.GetFileName(associatedExecutable);
            // Only the file name is checked, so OpenWith.exe in any folder counts as no
            // association.
            if (executableName.EqualsIgnoreCase(OPEN_WITH_EXECUTABLE))
            {
                return string.Empty;
            }

            return associatedExecutable;
        }
    }
}

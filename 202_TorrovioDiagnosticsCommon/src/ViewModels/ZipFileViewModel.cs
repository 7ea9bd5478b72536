using System.IO;
using System.IO.Compression;
using System.Windows;
using Torrovio.Diagnostics.Common.Startup.Services;

namespace Torrovio.Diagnostics.Common.ViewModels;

/// <summary>
/// View model of the view that zips a folder in a progress window: zips the files one by one, telling which and how
/// far, until done, cancelled or stopped (<see cref="CanZip"/> set to false, as the window does when it is closed).
/// </summary>
public class ZipFileViewModel : ProgressWindowContentBase
{
    private const string CLASS_NAME = nameof(ZipFileViewModel);

    private readonly IFileLoggerService mFileLoggerService;

    private string mDirectory;
    private string mZipArchiveFilePath;
    private CancellationToken mCancellationToken;

    public ZipFileViewModel(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
    }

    /// <summary>
    /// Raised when zipping ended, done or not: the window may close.
    /// </summary>
    public event EventHandler OnProgressionCompleted;

    /// <summary>
    /// The window the view is shown in.
    /// </summary>
    public Window CurrentWindow { get; set; }

    /// <summary>
    /// Whether the window may close: not while zipping.
    /// </summary>
    public bool CanClose { get; private set; } = true;

    /// <summary>
    /// Whether zipping may go on.
    /// </summary>
    public bool CanZip { get; set; } = true;

    /// <summary>
    /// Whether all files were zipped.
    /// </summary>
    public bool DidComplete { get; private set; }

    /// <summary>
    /// Keeps what to zip.
    /// </summary>
    /// <param name="directory">The folder whose files (with those of its subfolders) are zipped.</param>
    /// <param name="zipArchiveFilePath">The zip file made.</param>
    /// <param name="cancellationToken">Cancels the zipping.</param>
    public void SaveZipInfo(string directory, string zipArchiveFilePath, CancellationToken cancellationToken)
    {
        mDirectory = directory;
        mZipArchiveFilePath = zipArchiveFilePath;
        mCancellationToken = cancellationToken;
    }

    /// <summary>
    /// Zips the folder; blocks until done. An archive not completed is deleted.
    /// </summary>
    /// <returns>Whether all files were zipped.</returns>
    public bool ZipFiles()
    {
        CanClose = false;
        DidComplete = false;
        try
        {
            string root = Path.GetFullPath(mDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
            using (ZipArchive archive = System.IO.Compression.ZipFile.Open(mZipArchiveFilePath, ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Length && CanZip && !mCancellationToken.IsCancellationRequested; i++)
                {
                    string entryName = files[i].Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                    ProgressText = $"Zipping {entryName}";
                    archive.CreateEntryFromFile(files[i], entryName);
                    ProgressState = (i + 1) * 100 / files.Length;
                }
            }

            DidComplete = CanZip && !mCancellationToken.IsCancellationRequested;
            ProgressText = DidComplete ? "Zipping complete" : "Zipping stopped";
        }
        catch (Exception ex)
        {
            mFileLoggerService.Error($"{CLASS_NAME}.{nameof(ZipFiles)}: Failed to zip '{mDirectory}' to '{mZipArchiveFilePath}'", ex);
        }
        finally
        {
            if (!DidComplete && File.Exists(mZipArchiveFilePath))
            {
                File.Delete(mZipArchiveFilePath);
            }

            CanClose = true;
            OnProgressionCompleted?.Invoke(this, EventArgs.Empty);
        }

        return DidComplete;
    }
}

using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Windows.Forms;

namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Works with the local file system. Methods report failures by their result (and the log) rather than by throwing.
/// </summary>
public class FileSystemService : IFileSystemService
{
    private const string CLASS_NAME = nameof(FileSystemService);

    private readonly IFileLoggerService mFileLoggerService;

    public FileSystemService(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
    }

    public bool CanReadFile(string? filePath)
    {
        if (!FileExists(filePath))
        {
            return false;
        }

        try
        {
            using (File.OpenRead(filePath))
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(CanReadFile)}: Cannot read '{filePath}': {ex.Message}");
            return false;
        }
    }

    public bool CaptureScreenshots(string? outputPath, string? fileName)
    {
        return Try(nameof(CaptureScreenshots), () =>
        {
            Screen[] screens = Screen.AllScreens;
            for (int screenNum = 0; screenNum < screens.Length; screenNum++)
            {
                Rectangle bounds = screens[screenNum].Bounds;
                using var bitmap = new Bitmap(bounds.Width, bounds.Height);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }

                bitmap.Save(Path.Combine(outputPath, $"{fileName}_{screenNum}.jpg"), ImageFormat.Jpeg);
            }
        });
    }

    public bool ZipDirectory(string? directory, string? zipArchiveFilePath)
    {
        return ZipDirectory(directory, zipArchiveFilePath, CancellationToken.None);
    }

    public bool ZipDirectory(string? directory, string? zipArchiveFilePath, CancellationToken cancellationToken)
    {
        if (!DirectoryExists(directory))
        {
            mFileLoggerService.Error($"{CLASS_NAME}.{nameof(ZipDirectory)}: Directory '{directory}' does not exist");
            return false;
        }

        bool zipped = Try(nameof(ZipDirectory), () =>
        {
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using ZipArchive archive = System.IO.Compression.ZipFile.Open(zipArchiveFilePath, ZipArchiveMode.Create);
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                cancellationToken.ThrowIfCancellationRequested();
                archive.CreateEntryFromFile(file, file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/'));
            }
        });

        if (!zipped)
        {
            DeleteFile(zipArchiveFilePath);
        }

        return zipped;
    }

    public bool ZipFile(string? filePath, string? outputPath)
    {
        if (!FileExists(filePath))
        {
            mFileLoggerService.Error($"{CLASS_NAME}.{nameof(ZipFile)}: File '{filePath}' does not exist");
            return false;
        }

        return Try(nameof(ZipFile), () =>
        {
            using ZipArchive archive = System.IO.Compression.ZipFile.Open(outputPath, ZipArchiveMode.Create);
            archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
        });
    }

    public bool CopyFiles(string? sourceDirectory, string? destinationDirectory, string? pattern)
    {
        return Try(nameof(CopyFiles), () =>
        {
            foreach (string file in Directory.GetFiles(sourceDirectory, string.IsNullOrEmpty(pattern) ? "*" : pattern))
            {
                File.Copy(file, Path.Combine(destinationDirectory, Path.GetFileName(file)), true);
            }
        });
    }

    public bool CopyFile(string? sourceFile, string? destinationDirectory)
    {
        return Try(nameof(CopyFile), () => File.Copy(sourceFile, Path.Combine(destinationDirectory, Path.GetFileName(sourceFile)), true));
    }

    public bool MoveFile(string? fileToMove, string? destinationDirectory, bool overwriteExisting = false)
    {
        return Try(nameof(MoveFile), () =>
        {
            string destination = Path.Combine(destinationDirectory, Path.GetFileName(fileToMove));
            if (overwriteExisting && File.Exists(destination))
            {
                File.Delete(destination);
            }

            File.Move(fileToMove, destination);
        });
    }

    public bool MoveDirectoryContents(string? sourcePath, string? destinationPath, bool includeSubDirectories = false)
    {
        if (!DirectoryExists(sourcePath))
        {
            return false;
        }

        return Try(nameof(MoveDirectoryContents), () =>
        {
            foreach (string file in Directory.GetFiles(sourcePath))
            {
                File.Move(file, Path.Combine(destinationPath, Path.GetFileName(file)));
            }

            if (!includeSubDirectories)
            {
                return;
            }

            string destination = Path.GetFullPath(destinationPath).TrimEnd(Path.DirectorySeparatorChar);
            foreach (string subDirectory in Directory.GetDirectories(sourcePath))
            {
                if (Path.GetFullPath(subDirectory).TrimEnd(Path.DirectorySeparatorChar) != destination)
                {
                    Directory.Move(subDirectory, Path.Combine(destinationPath, Path.GetFileName(subDirectory)));
                }
            }
        });
    }

    public bool DeleteFile(string? path)
    {
        return Try(nameof(DeleteFile), () =>
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        });
    }

    public bool CreateTempDirectory(string? directory)
    {
        return SafeCreateDirectory(directory);
    }

    public bool IsDirectoryEmpty(string? path)
    {
        return DirectoryExists(path) && !Directory.EnumerateFileSystemEntries(path).Any();
    }

    public string AddPathSlash(string? path)
    {
        path ??= string.Empty;
        return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
    }

    public bool SafeDeleteDirectory(string directoryPath)
    {
        return Try(nameof(SafeDeleteDirectory), () =>
        {
            if (Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, true);
            }
        });
    }

    public bool DirectoryExists(string? directoryPath)
    {
        return !string.IsNullOrEmpty(directoryPath) && Directory.Exists(directoryPath);
    }

    public bool SafeCreateDirectory(string? directoryPath)
    {
        return Try(nameof(SafeCreateDirectory), () => Directory.CreateDirectory(directoryPath));
    }

    public string[] GetDirectoryFiles(string path)
    {
        return GetDirectoryFiles(path, "*", SearchOption.TopDirectoryOnly);
    }

    public string[] GetDirectoryFiles(string path, string searchPattern, SearchOption searchOption)
    {
        if (!DirectoryExists(path))
        {
            mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(GetDirectoryFiles)}: Directory '{path}' does not exist");
            return new string[0];
        }

        return Directory.GetFiles(path, searchPattern, searchOption);
    }

    public bool DirectoryContainsFile(string? dirPath, string? filePath)
    {
        return DirectoryExists(dirPath) && !string.IsNullOrEmpty(filePath) && File.Exists(Path.Combine(dirPath, Path.GetFileName(filePath)));
    }

    public int SafeDirectoryFilesCount(string? directoryPath)
    {
        try
        {
            return DirectoryExists(directoryPath) ? Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories).Length : 0;
        }
        catch (Exception ex)
        {
            mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(SafeDirectoryFilesCount)}: {ex.Message}");
            return 0;
        }
    }

    public bool FileExists(string? filePath)
    {
        return !string.IsNullOrEmpty(filePath) && File.Exists(filePath);
    }

    public void WriteAllText(string? filePath, string content)
    {
        File.WriteAllText(filePath, content);
    }

    public string[] GetDirectories(string directory)
    {
        return Directory.GetDirectories(directory);
    }

    public string? GetFileProductVersion(string? filePath)
    {
        if (!FileExists(filePath))
        {
            return null;
        }

        return FileVersionInfo.GetVersionInfo(filePath).ProductVersion;
    }

    private bool Try(string method, Action action)
    {
        try
        {
            action();
            return true;
        }
        catch (OperationCanceledException)
        {
            mFileLoggerService.Warn($"{CLASS_NAME}.{method}: Cancelled");
            return false;
        }
        catch (Exception ex)
        {
            mFileLoggerService.Error($"{CLASS_NAME}.{method}: {ex.Message}", ex);
            return false;
        }
    }
}

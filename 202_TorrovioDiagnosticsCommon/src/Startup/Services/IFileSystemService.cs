/*
 * File and directory helper contract whose operations mostly report success as a bool rather than
 * returning data, and whose path parameters are mostly nullable; SafeDeleteDirectory, both
 * GetDirectoryFiles overloads and GetDirectories take non-nullable paths.
 */
using System.IO;

namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Provides methods to work with the local file system.
/// </summary>
public interface IFileSystemService
{
    bool CanReadFile(string? filePath);
    bool CaptureScreenshots(string? outputPath, string? fileName);
    bool ZipDirectory(string? directory, string? zipArchiveFilePath);
    /// <summary>
    /// Same parameters as the two-argument overload plus a CancellationToken the caller can cancel
    /// with.
    /// </summary>
    bool ZipDirectory(string? directory, string? zipArchiveFilePath, CancellationToken cancellationToken );
    bool ZipFile(string? filePath, string? outputPath);
    bool CopyFiles(string? sourceDirectory, string? destinationDirectory, string? pattern);
    bool CopyFile(string? sourceFile, string? destinationDirectory);
    /// <summary>
    /// overwriteExisting defaults to false, as includeSubDirectories does on MoveDirectoryContents,
    /// so both behaviours need an explicit true from the caller.
    /// </summary>
    bool MoveFile(string? fileToMove, string? destinationDirectory, bool overwriteExisting = false);
    bool MoveDirectoryContents(string? sourcePath, string? destinationPath, bool includeSubDirectories = false);
    bool DeleteFile(string? path);
    bool CreateTempDirectory(string? directory);
    bool IsDirectoryEmpty(string? path);
    string AddPathSlash(string? path);
    bool SafeDeleteDirectory(string directoryPath);
    bool DirectoryExists(string? directoryPath);
    bool SafeCreateDirectory(string? directoryPath);
    string[] GetDirectoryFiles(string path);
    string[] GetDirectoryFiles(string path, string searchPattern, SearchOption searchOption);
    bool DirectoryContainsFile(string? dirPath, string? filePath);
    int SafeDirectoryFilesCount(string? directoryPath);
    bool FileExists(string? filePath);
    void WriteAllText(string? filePath, string content);
    string[] GetDirectories(string directory);
    string? GetFileProductVersion(string? filePath);
}

/*
 * Wraps single-file operations (copy, create, delete, move, read, write, append, touch), path
 * helpers, and text search across files. Most operations that change the file system report
 * success as a bool, while the reads return their content directly.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Controls.Services;

public interface IFileService
{
    bool CopyFile(string sourcePath, string destinationPath, bool overwriteDestination);

    bool CopyFile(string sourcePath, string destinationPath);

    /// <summary>
    /// A default parameter value is compiled into each call that leaves the argument out, and it is
    /// taken from the declaration the call binds to. Calls made through IFileService therefore
    /// overwrite by default, whatever default an implementing class declares.
    /// </summary>
    bool CreateFile(string filePath, bool overwriteDestination = true);

    bool DeleteFile(string filePath);

    bool DeleteFile(string filePath, bool recycle);

    bool FileExists(string filePath);

    bool MoveFile(string sourcePath, string destinationPath);

    /// <summary>
    /// Only this MoveFile overload returns a message through an out parameter alongside the bool.
    /// </summary>
    bool MoveFile(string sourcePath, string destinationPath, bool overwriteDestination, out string message);

    string CombinePaths(params string[] paths);

    string GetDirectoryName(string path);

    string GetFileExtension(string path);

    string GetFileName(string filePath);

    string GetFileNameWithoutExtension(string filePath);

    string GetFullPath(string path);

    string ReadAllText(string filePath);

    IEnumerable<string> ReadLines(string filePath);

    void WriteAllText(string filePath, string contents);

    byte[] ReadAllBytes(string filePath);

    bool IsFileReadOnly(string filePath);

    string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType);

    /// <summary>
    /// fileWildcards is a params array, so any number of patterns can follow searchType without
    /// building an array.
    /// </summary>
    string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, SearchOption searchType, params string[] fileWildcards);

    /// <summary>
    /// CopyDirectory is declared here with the same signatures it has on IDirectoryService.
    /// </summary>
    bool CopyDirectory(string sourcePath, string destinationPath, out string message);

    bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteDestination, out string message);

    bool AppendAllText(string filePath, string contents);

    /// <summary>
    /// The created and updated times come back through out parameters, and the bool tells whether
    /// they were obtained.
    /// </summary>
    bool GetFileInfo(string filePath, out DateTime createdDate, out DateTime updatedDate);

    bool TouchFile(string filePath);

    bool TouchFile(string filePath, DateTime touchTime);
}

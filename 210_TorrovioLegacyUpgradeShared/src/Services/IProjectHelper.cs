/*
 * Lists an upgraded project's files and folders, across the whole project or under one named
 * folder. It also gives an immediate-only file listing, the design component files and the product
 * version.
 */
using System.Collections.Generic;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IProjectHelper
    {
        System.Version ProductVersion { get; }
        IEnumerable<string> GetProjectFiles();
        IEnumerable<string> GetProjectFiles(string folderName);
        IEnumerable<string> GetImmediateFolderFiles(string folderName);
        IEnumerable<string> GetProjectFolders();
        IEnumerable<string> GetProjectFolders(string folderName);
        IEnumerable<string> GetDesignComponentProjectFiles();
    }
}

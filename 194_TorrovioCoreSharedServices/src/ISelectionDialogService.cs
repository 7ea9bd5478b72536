/*
 * Declares file-system pickers that return the chosen path as a string: a directory, a file to
 * open filtered by one extension, several extensions or FileBrowseFilter entries, and a file to
 * save under a default name.
 */
using System.Collections.Generic;
using System.Windows;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.Shared.Utils;

namespace Torrovio.Core.Shared.Services
{
    public interface ISelectionDialogService
    {
        /// <summary>
        /// Exposes a default location as a read-only string.
        /// </summary>
        string DefaultPath { get; }

        string GetDirectory(string description);

        string GetFileName(string description, string path, string extension);
        string GetFileName(string description, string path, IEnumerable<string> extensions);
        string GetFileName(string description, string path, IEnumerable<FileBrowseFilter> extensionList);

        string GetSaveFileName(string description, string defaultFileName, string extension);
    }
}

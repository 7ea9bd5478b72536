/*
 * Declares text content storage addressed by relative paths. It covers try-get and set of content,
 * existence checks for files and paths, path creation, file listing and file removal.
 */
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Services
{
    public interface IProjectDataContentService
    {
        bool TryGetContent(string relativePath, out string content);

        void SetContent(string relativePath, string content);

        bool RelativeFileExists(string relativePath);

        bool RelativePathExists(string relativePath);

        void CreateRelativePath(string relativePath);

        IList<string> GetContentFileNames(string relativePath);

        void RemoveRelativeFile(string relativePath);
    }
}

/*
 * Declares a file-style content store addressed by paths relative to a project: read, write, copy,
 * delete and test files and folders, list folder contents, resolve and read TAD files, and read or
 * write compressed content.
 */
using System.Collections.Generic;

namespace RaltaRix.Services
{
    public interface IProjectXrayContentBridgeService
    {
        string GetContent(string relativePath);
        void SetContent(string relativePath, string content);
        void CopyContent(string relativePathSource, string relativePathDest, bool overwrite = true);
        void DeleteContent(string relativePath);
        bool RelativeFileExists(string relativePath);
        bool RelativePathExists(string relativePath);
        void CreateRelativePath(string relativePath);
        IList<string> GetContentFileNames(string relativePath);
        string GetImportTADFileName(string originalTadFileName, string importTadFileName);
        string GetTADContent(string tadFileName);
        string GetCompressedContent(string filePath);
        void SetCompressedContent(string filePath, string content);
    }
}

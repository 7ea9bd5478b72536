/*
 * Adapts project file access for Xray content. Text reads and writes, existence checks, directory
 * creation and listing are forwarded to IProjectDataContentService. Copy, delete, compressed read
 * and write, and drive-qualified TAD reads go straight to the file system, with paths built from
 * the folder of ProjectInformationBridge.ProjectPath. Compressed content is GZip of UTF-8 text.
 * Both services are resolved once in the constructor and reused by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using Torrovio.RaltaRix.Services;
using RaltaRix.Design;
using Torrovio.Xray.Service;

using ServiceProviderExtension = RaltaRix.Utils.Extensions.ServiceProviderExtension;

namespace RaltaRix.Adapters.Design.Service
{
    /// <summary>
    /// <see cref="RaltaRix.Services.IProjectXrayContentBridgeService"/>
    /// </summary>
    public class ProjectXrayContentBridgeService : RaltaRix.Services.IProjectXrayContentBridgeService
    {
        private IProjectDataContentService ProjectDataContentService { get; set; }
        private IProjectInformationBridge ProjectInformationBridge { get; set; }

        public ProjectXrayContentBridgeService(IServiceProvider serviceProvider)
        {
            this.ProjectDataContentService = ServiceProviderExtension.GetService<IProjectDataContentService>(serviceProvider, true);
            this.ProjectInformationBridge = ServiceProviderExtension.GetService<IProjectInformationBridge>(serviceProvider, true);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.GetContent"/>
        /// </summary>
        public string GetContent(string relativePath)
        {
            string results;
            // TryGetContent reports failure only through its return value; this turns that into an
            // InvalidOperationException naming the path, so callers never receive an unset string.
            var success = this.ProjectDataContentService.TryGetContent(relativePath, out results);
            if (!success)
            {
                throw new InvalidOperationException($"Read {relativePath} failed");
            }
            return results;
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.SetContent"/>
        /// </summary>
        public void SetContent(string relativePath, string content)
        {
            this.ProjectDataContentService.SetContent(relativePath, content);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.RelativeFileExists"/>
        /// </summary>
        public bool RelativeFileExists(string relativePath)
        {
            return this.ProjectDataContentService.RelativeFileExists(relativePath);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.RelativePathExists"/>
        /// </summary>
        public bool RelativePathExists(string relativePath)
        {
            return this.ProjectDataContentService.RelativePathExists(relativePath);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.CreateRelativePath"/>
        /// </summary>
        public void CreateRelativePath(string relativePath)
        {
            this.ProjectDataContentService.CreateRelativePath(relativePath);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.GetContentFileNames"/>
        /// </summary>
        public IList<string> GetContentFileNames(string relativePath)
        {
            return this.ProjectDataContentService.GetContentFileNames(relativePath);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.GetImportTADFileName"/>
        /// </summary>
        public string GetImportTADFileName(string originalTadFileName, string importTadFileName)
        {
            if (string.IsNullOrEmpty(originalTadFileName))
                throw new ArgumentNullException(nameof(originalTadFileName));
            if (string.IsNullOrEmpty(originalTadFileName))
                throw new ArgumentNullException(nameof(importTadFileName));

            // Checks two locations in order and returns the first that exists. For original
            // "D:\proj\a.tad" and import "b.tad", it tries ApplicationPath\b.tad, then
            // D:\proj\b.tad, and returns null if neither exists. A rooted import name is returned
            // unchanged by Path.Combine and checked as given.
            string full_path = GetFullImportPath(importTadFileName);

            if (File.Exists(full_path))
                return full_path;

            //get tad file directory
            string backupPath = Path.GetDirectoryName(originalTadFileName);
            // For a bare name such as "a.tad", GetDirectoryName gives an empty string and the
            // second location is skipped.
            if (!string.IsNullOrEmpty(backupPath))
            {
                full_path = GetFullImportBackupPath(backupPath, importTadFileName);

                if (File.Exists(full_path))
                    return full_path;
            }

            return null;
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.GetTADContent"/>
        /// </summary>
        public string GetTADContent(string tadFileName)
        {
            if (string.IsNullOrEmpty(tadFileName))
                throw new ArgumentNullException(nameof(tadFileName));

            //check if tadFileName is imported
            if (!tadFileName.Contains(":"))
            {
                return GetContent(tadFileName);
            }

            return File.ReadAllText(tadFileName);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.CopyContent"/>
        /// </summary>
        public void CopyContent(string relativePathSource, string relativePathDest, bool overwrite = true)
        {
            if (string.IsNullOrEmpty(relativePathSource))
                throw new ArgumentNullException(nameof(relativePathSource));
            if (string.IsNullOrEmpty(relativePathDest))
                throw new ArgumentNullException(nameof(relativePathDest));

            // Both ends resolve against the project folder; File.Copy replaces an existing
            // destination only when overwrite is true (the default) and otherwise throws
            // IOException.
            string fullPathSource = GetFullPath(relativePathSource);
            string fullPathDest = GetFullPath(relativePathDest);

            File.Copy(fullPathSource, fullPathDest, overwrite);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.DeleteContent"/>
        /// </summary>
        public void DeleteContent(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                throw new ArgumentNullException(nameof(relativePath));

            string fullPath = GetFullPath(relativePath);

            // File.Delete does not throw for an absent file, so a second delete of the same path
            // does nothing as long as its folder still exists.
            File.Delete(fullPath);
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.GetCompressedContent"/>
        /// </summary>
        public string GetCompressedContent(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                throw new ArgumentNullException(nameof(relativePath));

            string fullPath = GetFullPath(relativePath);

            // Existence is checked through the content service, but the read uses the file-system
            // path; a missing file yields an empty string rather than an exception.
            if (this.RelativeFileExists(relativePath))
                return DecompressFromStream(fullPath);
            return string.Empty;
        }

        /// <summary>
        /// <see cref="IProjectXrayContentBridgeService.SetCompressedContent"/>
        /// </summary>
        public void SetCompressedContent(string relativePath, string content)
        {
            if (string.IsNullOrEmpty(relativePath))
                throw new ArgumentNullException(nameof(relativePath));
            CompressFileStream(GetFullPath(relativePath), content);
        }

        #region common method
        private string GetFullImportPath(string tadFileName)
        {
            return Path.Combine(EnvironmentProperties.ApplicationPath, tadFileName);
        }

        private string GetFullImportBackupPath(string backupPath, string tadFileName)
        {
            return Path.Combine(backupPath, tadFileName);
        }

        /// <summary>
        /// Example: ProjectPath "C:\P\app.proj" and relative "data\s.gz" give "C:\P\data\s.gz"; a
        /// rooted relativePath replaces the project folder, because Path.Combine returns the second
        /// argument when it is rooted.
        /// </summary>
        private string GetFullPath(string relativePath)
        {
            string projDirName = Path.GetDirectoryName(this.ProjectInformationBridge.ProjectPath);
            return Path.Combine(projDirName, relativePath);
        }

        /// <summary>
        /// Disposal runs innermost first: reader, then GZip stream, then file. StreamReader decodes
        /// as UTF-8 by default, matching the bytes CompressFileStream writes.
        /// </summary>
        private static string DecompressFromStream(string compressedFileName)
        {
            SyncFileStream sourceFile = null;
            GZipStream stream = null;

            using (sourceFile = new SyncFileStream(compressedFileName,
            FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (stream = new GZipStream(sourceFile.FileStream,
                CompressionMode.Decompress))
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so the whole content is replaced. Disposing
        /// the GZipStream writes the final block and trailer before the file wrapper is released;
        /// with leaveOpen false it also closes the underlying FileStream.
        /// </summary>
        private void CompressFileStream(string compressedFile, string content)
        {
            var rawBuffer = System.Text.Encoding.UTF8.GetBytes(content);
            using (SyncFileStream destinationFile = new SyncFileStream(compressedFile,
            FileMode.Create))
            {
                using (GZipStream stream = new GZipStream(destinationFile.FileStream,
                 System.IO.Compression.CompressionMode.Compress, false))
                {
                    stream.Write(rawBuffer, 0, rawBuffer.Length);
                }
            }
        }
        #endregion common method
    }
}

/*
 * Serves Xray content read-only out of one runtime package file, loaded in the constructor. Every
 * path first has its backslashes turned into forward slashes and is then matched against the
 * package manifest or read through the package. Text reads go through TryGetTextContent, and
 * compressed reads go through a stream decoded by ProjectXrayContentBridgeServiceUtil. Writes,
 * copies, deletes and folder creation do nothing, except SetCompressedContent.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Net.Http;
using RaltaRix;
using RaltaRix.Services;
using Torrovio.Core.Services;
using Torrovio.Deployment.Services;
using Torrovio.Shared;
using Torrovio.Shared.Logger;
using Torrovio.Shared.Persistence;

namespace Torrovio.Xray.Service
{
    public class RuntimeFileContentBridgeService : IProjectXrayContentBridgeService
    {
        private readonly ILogger mLogger;
        private readonly string mProjectPath;
        /// <summary>
        /// Set once by LoadPackage and null if the package failed to load; every method that reads
        /// the manifest or the content then throws NullReferenceException.
        /// </summary>
        private IRuntimePackage mLoadedPackage;
        /// <summary>
        /// load package
        /// </summary>
        /// <param name="projectPath"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public RuntimeFileContentBridgeService(string projectPath)
        {
            if (string.IsNullOrEmpty(projectPath))
            {
                throw new ArgumentNullException(nameof(projectPath));
            }
            // File.Exists is false for a directory, so projectPath must name the package file
            // itself.
            if (!System.IO.File.Exists(projectPath))
            {
                throw new InvalidOperationException("Project path does not exist");
            }
            mProjectPath = projectPath;
            // The logger must exist before LoadPackage runs, because load failures are logged
            // through it.
            mLogger = new FileLogger(null, false);
            // A failed load does not throw here; the service is still built, just without a
            // package.
            LoadPackage(projectPath);
        }

        /// <summary>
        /// get the content from the package directly only
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public string GetContent(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }

            string filePath = GetFullPath(relativePath);

            // The success flag is discarded, so for a missing file the caller gets whatever value
            // TryGetTextContent leaves in content.
            _ = mLoadedPackage.TryGetTextContent(filePath, out var content);
            return content;
        }

        /// <summary>
        /// No effect: the service never changes the package, so content passed here is not read
        /// back by GetContent.
        /// </summary>
        public void SetContent(string relativePath, string content)
        {
            // Do Nothing
        }

        public void CopyContent(string relativePathSource, string relativePathDest, bool overwrite = true)
        {
            // Do Nothing
        }

        public void DeleteContent(string relativePath)
        {
            // Do Nothing
        }
        /// <summary>
        /// Checks whether the file is listed in the package manifest
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public bool RelativeFileExists(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            string filePath = GetFullPath(relativePath);
            // Exact, case-sensitive match against the manifest; for example, Xray\app.tad becomes
            // Xray/app.tad and must appear in that form.
            return mLoadedPackage.GetManifest().Files.Any(f => f.File == filePath);
        }
        public bool RelativePathExists(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            string filePath = GetFullPath(relativePath);
            // The added slash makes the match whole-segment: Xray matches Xray/a.tad but not
            // XrayOld/a.tad. A folder with no files under it, or a path that names a file, returns
            // false.
            return mLoadedPackage.GetManifest().Files.Any(f => f.File.StartsWith(filePath + "/"));
        }
        public void CreateRelativePath(string relativePath)
        {
            // Do Nothing
        }
        /// <summary>
        /// Get content file names
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public IList<string> GetContentFileNames(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }

            string filePath = GetFullPath(relativePath);
            var filesUnderPath = mLoadedPackage.GetManifest().Files.Where(f => f.File.StartsWith(filePath + "/")).ToList();
            // Returns the full manifest path of every file at any depth under the folder, not bare
            // names, and an empty list when nothing matches.
            return filesUnderPath.Select(file => file.File).ToList();
        }
        /// <summary>
        /// Get full import path
        /// </summary>
        /// <param name="originalTadFileName"></param>
        /// <param name="importTadFileName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public string GetImportTADFileName(string originalTadFileName, string importTadFileName)
        {
            if (string.IsNullOrEmpty(originalTadFileName))
            {
                throw new ArgumentNullException(nameof(originalTadFileName));
            }

            if (string.IsNullOrEmpty(importTadFileName))
            {
                throw new ArgumentNullException(nameof(importTadFileName));
            }

            //try original path
            string tadFileName = GetFullImportPath(importTadFileName);
            // First try: the import name as given, normalized; for example, imp.tad.
            if (RelativeFileExists(tadFileName))
            {
                return tadFileName;
            }

            // Second try: the import name inside the original TAD's folder, so original
            // Tads\app.tad and import imp.tad give Tads/imp.tad. An original with no folder skips
            // this step, and null means neither try found the file.
            string path = System.IO.Path.GetDirectoryName(originalTadFileName);

            if (!string.IsNullOrEmpty(path))
            {
                tadFileName = GetFullImportBackupPath(path, importTadFileName);
                if (RelativeFileExists(tadFileName))
                {
                    return tadFileName;
                }
            }
            return null;
        }

        public string GetTADContent(string tadFileName)
        {
            if (string.IsNullOrEmpty(tadFileName))
            {
                throw new ArgumentNullException(nameof(tadFileName));
            }

            return GetContent(tadFileName);
        }
        public string GetCompressedContent(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }

            string filePath = GetFullPath(relativePath);

            if (RelativeFileExists(filePath))
            {
                _ = mLoadedPackage.TryGetStream(filePath, out var stream);
                return ProjectXrayContentBridgeServiceUtil.DecompressFromStream(stream);
            }
            else
            {
                // A missing file yields an empty string here, whereas GetContent has no such
                // fallback.
                return string.Empty;
            }
        }
        public void SetCompressedContent(string relativePath, string content)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            // Unlike the other write methods, this one is not a no-op: it hands the normalized
            // path and the content to ProjectXrayContentBridgeServiceUtil.CompressFileStream.
            ProjectXrayContentBridgeServiceUtil.CompressFileStream(GetFullPath(relativePath), content);
        }
        private string GetFullPath(string relativePath)
        {
            // Only swaps separators; the path stays relative, and no other normalization, such as
            // of case or dot segments, is done.
            return relativePath.Replace('\\', '/');
        }
        private string GetFullImportPath(string tadFileName)
        {
            return GetFullPath(tadFileName);
        }
        private string GetFullImportBackupPath(string backupPath, string tadFileName)
        {
            // Path.Combine joins with the platform separator, which is a backslash on Windows, so
            // the result is normalized afterwards. If tadFileName is rooted, Path.Combine returns
            // it alone and backupPath is dropped.
            return System.IO.Path.Combine(backupPath, tadFileName).Replace('\\', '/');
        }
        /// <summary>
        /// Load Package 
        /// </summary>
        /// <param name="packagePath"></param>
        /// <exception cref="ArgumentNullException"></exception>
        private void LoadPackage(string packagePath)
        {
            if (string.IsNullOrEmpty(packagePath))
            {
                throw new ArgumentNullException(nameof(packagePath));
            }
            // TryLoadPackage does not throw for load errors; it returns false with runtimePackage
            // null, and the failure is logged here with the path.
            if (!TryLoadPackage(packagePath, out IRuntimePackage runtimePackage))
            {
                mLogger.LogError<RuntimeFileContentBridgeService>("RUNTIME", $"Failed to load package specified on command line: '{packagePath}'");
            }

            if (runtimePackage == null)
            {
                return;
            }

            // The shared EnvironmentProperties is set only after a successful load, so a failed
            // load leaves any earlier value in place.
            EnvironmentProperties.ProjectPath = packagePath;
            mLoadedPackage = runtimePackage;
        }
        /// <summary>
        /// Get package content
        /// </summary>
        /// <param name="packageUri"></param>
        /// <param name="runtimePackage"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        private bool TryLoadPackage(string packageUri, out IRuntimePackage runtimePackage)
        {
            if (string.IsNullOrEmpty(packageUri)) throw new ArgumentNullException(nameof(packageUri));

            try
            {
                FileStreamProvider packageStreamProvider = new FileStreamProvider();
                packageStreamProvider.Initialize(packageUri);

                // The package name is the file name without its extension; for example,
                // C:\proj\Demo.pkg gives Demo.
                string name = System.IO.Path.GetFileNameWithoutExtension(packageUri);
                // Created as the concrete RuntimePackage because Initialize is called on that
                // type, with the name, the path and a stream opened from the file.
                runtimePackage = new RuntimePackage(new SerializerService(), mLogger);
                ((RuntimePackage)runtimePackage).Initialize(name, packageUri, packageStreamProvider.OpenStream());
            }
            catch (Exception ex)
            {
                // Any exception from opening or initializing is caught, so the caller sees only
                // false and a null package.
                runtimePackage = null;
                mLogger.LogError<RuntimeFileContentBridgeService>("DEPLOYMENT", ex, $"Error loading package.");
                return false;
            }

            return true;
        }
    }
}

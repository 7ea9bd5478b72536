/*
 * Serves the files of the runtime package by relative path or by manifest id. It also maps between
 * ids, paths, directories and file types using the package manifest, which every method reads
 * afresh through GetManifest(true). Id lookups that miss this package fall back to the content
 * services of child runtimes, reached through the DI provider, so content held by a child runtime
 * can still be read from here. Path and directory matches ignore case, while id matches are exact.
 */
using System;
using System.Collections.Generic;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.IO;
using System.Linq;
using Torrovio.Deployment;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IProjectContentService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class RuntimeProjectContentService : IProjectContentService
    {
        readonly IRuntimePackage mRuntimePackage;
        /// <summary>
        /// Used only to reach the main IRuntime and its child runtimes when an id is not in this
        /// package.
        /// </summary>
        readonly IDIProvider mDIProvider;

        public RuntimeProjectContentService(IRuntimePackage runtimePackage, IDIProvider diProvider)
        {
            mRuntimePackage = runtimePackage;
            mDIProvider = diProvider;
        }

        /// <summary>
        /// Path-based reads go straight to this package and have no child-runtime fallback, unlike
        /// the id-based reads.
        /// </summary>
        public bool TryGetContent(string relativePath, out byte[] data)
        {
            return mRuntimePackage.TryGetBinaryContent(relativePath, out data);
        }

        public bool TryGetContent(string relativePath, out string content)
        {
            return mRuntimePackage.TryGetTextContent(relativePath, out content);
        }

        /// <summary>
        /// This package is checked first. On a miss, the first child runtime whose service contains
        /// the id supplies the content, and true is returned once such a child is found.
        /// </summary>
        public bool TryGetContentById(string designCompId, out string content)
        {
            if (Contains(designCompId))
                return mRuntimePackage.TryGetTextContentById(designCompId, out content);

            var childContentService = GetChildContentService(designCompId);
            if (childContentService != null)
            {
                content = childContentService.GetContentById(designCompId);
                return true;
            }

            content = null;
            return false;
        }

        /// <summary>
        /// Uses the same lookup order as TryGetContentById, but throws on a null or empty id and
        /// returns null when no package holds it.
        /// </summary>
        public string GetContentById(string designCompId)
        {
            if (string.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException(nameof(designCompId));

            if (Contains(designCompId))
                return mRuntimePackage.GetTextContentById(designCompId);

            var childContentService = GetChildContentService(designCompId);
            return childContentService?.GetContentById(designCompId);
        }

        /// <summary>
        /// Joins every manifest path with ';', so "a.txt" and "b\\c.dll" give "a.txt;b\\c.dll". An
        /// empty manifest gives an empty string and false.
        /// </summary>
        public bool TryGetAllRelativeFilePaths(out string fileList)
        {
            fileList = string.Join(
                ";",
                mRuntimePackage.GetManifest(true).Files.Select(manifest => manifest.File)
            );

            return fileList.Length > 0;
        }

        public bool TryGetFilePaths(out IEnumerable<string> files)
        {
            files = mRuntimePackage
                .GetManifest(true)
                .Files.Select(manifest => manifest.File);

            return files.Any();
        }

        /// <summary>
        /// SingleOrDefault throws InvalidOperationException if two entries share the id. An unknown
        /// id yields false and a null path.
        /// </summary>
        public bool TryGetPathById(string designCompId, out string filePath)
        {
            var manifest = mRuntimePackage
                .GetManifest(true)
                .Files.SingleOrDefault(f => f.Id == designCompId);

            if (manifest == null)
            {
                filePath = null;
                return false;
            }

            filePath = manifest.File;
            return true;
        }

        /// <summary>
        /// The path comparison ignores case, so "Dir\\File.x" and "dir\\file.X" find the same
        /// entry.
        /// </summary>
        public bool TryGetIdByPath(string filePath, out string designCompId)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var manifest = mRuntimePackage
                .GetManifest(true)
                .Files.SingleOrDefault(f =>
                    f.File.Equals(filePath, StringComparison.OrdinalIgnoreCase)
                );

            if (manifest == null)
            {
                designCompId = null;
                return false;
            }

            designCompId = manifest.Id;
            return true;
        }

        public bool IsDesignComponent(string fileId) => IsDesignComponent(fileId, true);

        /// <summary>
        /// An unknown id throws unless throwOnError is false, in which case it returns false. A
        /// found entry is true only when its type is DesignComponent.
        /// </summary>
        public bool IsDesignComponent(string fileId, bool throwOnError)
        {
            if (string.IsNullOrEmpty(fileId)) throw new ArgumentNullException(nameof(fileId));

            var file = mRuntimePackage.GetManifest(true).Files.SingleOrDefault(f => f.Id == fileId);
            if (file == null)
            {
                if (throwOnError)
                    throw new ApplicationException("Could not find file id " + fileId);
                return false;
            }

            return file.FileType == PackageFileType.DesignComponent;
        }

        /// <summary>
        /// Without subdirectories, a file matches only when its own directory equals the argument:
        /// for "A\\B", "A\\B\\x.txt" matches but "A\\B\\C\\y.txt" does not.
        /// </summary>
        public IEnumerable<string> GetIdsInDirectory(string directory, bool includeSubdirectories)
        {
            //get all the things in the subdirectories
            if (includeSubdirectories)
                return GetIdsInSubdirectories(directory);

            if (string.IsNullOrEmpty(directory))
            {
                //get files with no directory name, which are things in the root folder
                return mRuntimePackage
                    .GetManifest(true)
                    .Files.Where(f => string.IsNullOrEmpty(Path.GetDirectoryName(f.File)))
                    .Select(f => f.Id);
            }

            return mRuntimePackage
                .GetManifest(true)
                .Files.Where(f =>
                    directory.Equals(Path.GetDirectoryName(f.File), StringComparison.OrdinalIgnoreCase)
                )
                .Select(f => f.Id);
        }

        /// <summary>
        /// Casts each child runtime of the main runtime to IDIProvider to get that child's content
        /// service. It returns the first service whose Contains accepts the id, or null if none
        /// does.
        /// </summary>
        IProjectContentService GetChildContentService(string designCompId)
        {
            var mainRuntime = mDIProvider.GetInstance<IRuntime>();
            foreach (var childRuntime in mainRuntime.ChildRuntimes)
            {
                var childDIProvider = ((IDIProvider)childRuntime);
                var contentService = childDIProvider.GetInstance<IProjectContentService>();
                if (contentService.Contains(designCompId))
                    return contentService;
            }

            return null;
        }

        /// <summary>
        /// Compares directory segments split on '\\' as a case-insensitive prefix. For "A", the
        /// file "A\\B\\c.x" (segments A, B) is included, while "AB\\c.x" is not.
        /// </summary>
        IEnumerable<string> GetIdsInSubdirectories(string directory)
        {
            var results = new List<string>();
            // An empty directory gives no root segments, so the prefix test passes for every file
            // and all ids are returned.
            var rootParts = string.IsNullOrEmpty(directory)
                ? new string[0]
                : directory.Split('\\');

            foreach (var file in mRuntimePackage.GetManifest(true).Files)
            {
                var fileDir = Path.GetDirectoryName(file.File);
                var fileParts = string.IsNullOrEmpty(directory)
                    ? new string[0]
                    : fileDir.Split('\\');

                if (rootParts.Length > fileParts.Length)
                    continue;

                var same = true;
                for (var i = 0; i < rootParts.Length; i++)
                {
                    if (!rootParts[i].Equals(fileParts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        same = false;
                        break;
                    }
                }

                if (same)
                    results.Add(file.Id);
            }

            return results;
        }

        public IEnumerable<string> GetFileIds(bool onlyDesignComps)
        {
            if (onlyDesignComps)
            {
                return mRuntimePackage
                    .GetManifest(true)
                    .Files.Where(f => f.FileType == PackageFileType.DesignComponent)
                    .Select(f => f.Id);
            }

            return mRuntimePackage.GetManifest(true).Files.Select(f => f.Id);
        }

        /// <summary>
        /// Looks only at this package's manifest. GetChildContentService calls it on each child's
        /// service to find which one owns an id.
        /// </summary>
        public bool Contains(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));

            return mRuntimePackage.GetManifest(true).Files.Any(f => f.Id == id);
        }
    }
}

/*
 * Imports an existing file, and optionally every other file under its folder, into the open
 * workspace by copying each one under a target directory and registering the copy with the
 * workspace service. GetFiles builds the copy list, and the primary file is always its first
 * entry, followed by child files and then the extra files reported by the item processor. When new
 * IDs are requested, the primary file's ID is swapped for a generated one: GetIds maps old to new,
 * and ReplaceIds rewrites that ID in the text of each designer file before the file is written.
 * Files that are not designer files are copied as they are, and they are registered only when the
 * workspace file's include and exclude patterns match them. After copying, extra files may be
 * post-processed with the old and new IDs, and the primary copy is upgraded if required.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace {
    [Registration(RegistrationType.Transient)]
    public class WorkspaceExistingItemCreator : IWorkspaceExistingItemCreator {
        /// <summary>
        /// One entry per file to copy. The kind, source path and destination path are fixed at
        /// construction, while Id and NewId are filled in later by GetFiles for Designer entries
        /// only and stay null for the others.
        /// </summary>
        [DebuggerDisplay("{FilePath,nq}, {Id,nq}, {Type}")]
        private class FileInfo {
            public FileInfo(FileType type, string filePath, string newFilePath) {
                this.Type = type;
                this.FilePath = filePath;
                this.NewFilePath = newFilePath;
            }

            public FileType Type { get; }
            public string FilePath { get; }
            public string NewFilePath { get; }
            public string Id { get; set; }
            public string NewId { get; set; }
        }

        /// <summary>
        /// Designer files are read as text and get their IDs rewritten. Every other kind takes the
        /// plain copy branch in AddExistingFile, and Extra entries may additionally be handed to
        /// the item processor afterwards.
        /// </summary>
        private enum FileType {
            Unknown, Designer, Extra
        }

        private readonly ILogger mLogger;
        private readonly IFileService mFileService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IUniqueIdGenerator mUniqueIdGenerator;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IWorkspaceExistingItemProcessor mWorkspaceExistingItemProcessor;
        private readonly IFileMatcher mFileMatcher;
        private readonly IProjectUpgradeService mProjectUpgradeService;
        private readonly IWorkspaceFileInformationService mWorkspaceFileInformationService;
        private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;
        private readonly IWorkspaceFolderCreator mWorkspaceFolderCreator;

        /// <summary>
        /// Constructs a new instance of the <see cref="WorkspaceExistingItemCreator"/> class.
        /// </summary>
        /// <param name="logger">The logger for logging.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="directoryService">The directory service.</param>
        /// <param name="workspaceService">The workspace service.</param>
        /// <param name="uniqueIdGenerator">Used to generate unique IDs.</param>
        /// <param name="capabilitiesService">Gets capabilities information for rules.</param>
        /// <param name="workspaceExistingItemProcessor">Provides functionality to process workspace items.</param>
        /// <param name="fileMatcher">Used to locate files based on wild-card/fixed patterns.</param>
        /// <param name="projectUpgradeService">Used to upgrade a project/file.</param>
        /// <param name="workspaceFileInformationService">Used to provide information about the workspaces' file.</param>
        /// <param name="workspaceSpecialPathService">Used to provide information about the workspaces' special paths (if any).</param>
        /// <param name="workspaceFolderCreator">Creates a folder under the specified parent capable of containing other files.</param>
        public WorkspaceExistingItemCreator(ILogger logger, IFileService fileService, IDirectoryService directoryService, IWorkspaceService workspaceService, IUniqueIdGenerator uniqueIdGenerator, ICapabilitiesService capabilitiesService, IWorkspaceExistingItemProcessor workspaceExistingItemProcessor, IFileMatcher fileMatcher, IProjectUpgradeService projectUpgradeService, IWorkspaceFileInformationService workspaceFileInformationService, IWorkspaceSpecialPathService workspaceSpecialPathService, IWorkspaceFolderCreator workspaceFolderCreator) {
            this.mLogger = logger;
            this.mFileService = fileService;
            this.mDirectoryService = directoryService;
            this.mWorkspaceService = workspaceService;
            this.mUniqueIdGenerator = uniqueIdGenerator;
            this.mCapabilitiesService = capabilitiesService;
            this.mWorkspaceExistingItemProcessor = workspaceExistingItemProcessor;
            this.mFileMatcher = fileMatcher;
            this.mProjectUpgradeService = projectUpgradeService;
            this.mWorkspaceFileInformationService = workspaceFileInformationService;
            this.mWorkspaceSpecialPathService = workspaceSpecialPathService;
            this.mWorkspaceFolderCreator = workspaceFolderCreator;
        }

        /// <inheritdoc />
        public string AddExistingFile(string directory, string path, string name, bool generateNewId, bool includeChildFiles) {
            // Blank strings are rejected just like nulls, each with an ArgumentNullException that
            // names the argument.
            if (string.IsNullOrWhiteSpace(directory)) {
                throw new ArgumentNullException(nameof(directory));
            }
            if (string.IsNullOrWhiteSpace(path)) {
                throw new ArgumentNullException(nameof(path));
            }
            if (string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentNullException(nameof(name));
            }
            // The source is checked before anything is written, so a missing file leaves the
            // workspace untouched.
            if (!this.mFileService.FileExists(path)) {
                throw new ApplicationException($"File not found: {path}");
            }

            var workspaceFile = this.mWorkspaceService.WorkspaceFile;
            // The workspace file's include and exclude patterns are evaluated relative to the
            // folder that holds the workspace file.
            var projectDirectory = Path.GetDirectoryName(workspaceFile);
            var workspaceFileInfo = this.mWorkspaceFileInformationService.GetModel(workspaceFile);
            // The later steps rely on this order, reading the primary file through files.First().
            var files = this.GetFiles(directory, path, name, generateNewId, includeChildFiles);
            // This map is empty unless new IDs were requested and the primary file has both an old
            // ID and a new ID.
            var ids = GetIds(files, generateNewId);

            // Copy all the files.
            foreach (var file in files) {
                this.mLogger.LogDebug<WorkspaceExistingItemCreator>(ShellLoggerConsts.SHELL, $"Start copying existing file '{file.FilePath}'.");

                if (file.Type == FileType.Designer) {
                    var content = this.mFileService.ReadAllText(file.FilePath);
                    // The rewrite happens in memory before the write, so the source file keeps its
                    // original IDs.
                    content = this.ReplaceIds(content, ids);   // The primary rule's ID is replaced wherever it appears.

                    WorkspaceItemModel root;
                    var rootPath = Path.GetDirectoryName(file.NewFilePath);
                    // A missing destination folder is created on disk and registered as a
                    // directory item. An existing folder is instead looked up in the workspace
                    // model, so either way root can serve as the container parent below.
                    if (!this.mDirectoryService.DirectoryExists(rootPath)) {
                        this.mDirectoryService.CreateDirectory(rootPath);
                        root = this.mWorkspaceService.AddItem(rootPath, Workspace.Models.ItemType.Directory);
                    } else {
                        root = this.mWorkspaceService.Model.GetItem(rootPath);
                    }

                    this.mFileService.WriteAllText(file.NewFilePath, content);
                    var newItem = this.mWorkspaceService.AddItem(file.NewFilePath, Workspace.Models.ItemType.File);

                    // The container check uses the source path. For a container file the workspace
                    // is told the parent folder's path and the new item's path.
                    if (this.mCapabilitiesService.IsContainerFile(file.FilePath)) {
                        /*
                         * Folder
                         */
                        this.mWorkspaceService.NotifyContainerItemAdded(root.ImmutablePath, newItem.ImmutablePath);
                    }

                } else {
                    // The match is computed on the source path. It decides only whether the copy
                    // and any newly created folder are added as workspace items, since both are
                    // written to disk either way.
                    var matched = this.mFileMatcher.IsMatched(projectDirectory, file.FilePath, workspaceFileInfo.ExcludePatterns, workspaceFileInfo.IncludePatterns);

                    // Add the direcotry (if needed).
                    var rootPath = Path.GetDirectoryName(file.NewFilePath);
                    if (!this.mDirectoryService.DirectoryExists(rootPath)) {
                        this.mDirectoryService.CreateDirectory(rootPath);
                        if (matched) {
                            this.mWorkspaceService.AddItem(rootPath, Workspace.Models.ItemType.Directory);
                        }
                    }

                    // The return value is ignored here, whereas AddExistingMiscellaneousFile
                    // checks it.
                    this.mFileService.CopyFile(file.FilePath, file.NewFilePath, true);
                    if (matched) {
                        this.mWorkspaceService.AddItem(file.NewFilePath, Workspace.Models.ItemType.File);
                    }
                }
            }

            // This is a lazy query, so it is evaluated again by Any and by Select below.
            var misceFiles = files.Where(f => f.Type == FileType.Extra);
            // Processing runs only when extra files exist, new IDs were requested, and the primary
            // file either has no ID or has received a new one. For example, a primary ID "abc"
            // with no hyphen leaves NewId null, so the last clause is false and this step is
            // skipped.
            if (misceFiles.Any() && generateNewId && (string.IsNullOrEmpty(files.First().Id) || !string.IsNullOrEmpty(files.First().NewId))) {
                /*
                 * Files were found of type 'Extra' that might need updating ... especially if they are new
                 */
                this.mWorkspaceExistingItemProcessor.ProcessFiles(misceFiles.Select(f => f.NewFilePath), files.First().Id, files.First().NewId);
            }

            // Upgrade the named file (if needed).
            var newPath = files.First().NewFilePath;
            // Only the primary copy is checked for an upgrade, and its new path is what the method
            // returns.
            if (this.mProjectUpgradeService.FileUpgradeRequired(workspaceFile, newPath)) {
                this.mLogger.LogDebug<WorkspaceExistingItemCreator>(ShellLoggerConsts.SHELL, $"Upgrading file '{newPath}'.");
                this.mProjectUpgradeService.UpgradeFile(workspaceFile, newPath);
            }

            this.mLogger.LogDebug<WorkspaceExistingItemCreator>(ShellLoggerConsts.SHELL, $"Copied existing file from '{path}' to '{directory}'.");
            return newPath;
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Must catch all exceptions.")]
        public string AddExistingMiscellaneousFile(string directory, string path, string name) {
            // The same argument checks apply here, but the source file's existence is not checked
            // beforehand; a failed copy is caught through CopyFile's result instead.
            if (string.IsNullOrWhiteSpace(directory)) {
                throw new ArgumentNullException(nameof(directory));
            }
            if (string.IsNullOrWhiteSpace(path)) {
                throw new ArgumentNullException(nameof(path));
            }
            if (string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentNullException(nameof(name));
            }

            // We dont want to save it in the root so we will save it to the root misc folder (if it is not under there)
            string dirPath = (!this.mWorkspaceSpecialPathService.IsUnderSpecialPath(directory)) ?
                              this.mWorkspaceSpecialPathService.GetSpecialPath(SpecialPathType.Misc)
                              : directory;

            // A missing target folder is created by the folder creator from its leaf name and its
            // parent, and the path the creator returns replaces dirPath.
            if (!this.mDirectoryService.DirectoryExists(dirPath)) {
                dirPath = this.mWorkspaceFolderCreator.CreateFolder(Path.GetFileName(dirPath), Path.GetDirectoryName(dirPath));
            }

            // The name is used exactly as given, whereas GetPrimaryFile appends the source file's
            // extension to it.
            string newPath = Path.Combine(dirPath, name);

            // Copy the file to the workspace.
            if (!this.mFileService.CopyFile(path, newPath, true)) {
                // An empty string means the copy failed, and no workspace item is added in that
                // case.
                return string.Empty;
            }

            this.mLogger.LogDebug<WorkspaceExistingItemCreator>(ShellLoggerConsts.SHELL, $"Copied miscellaneous file from '{path}' to '{dirPath}'.");

            // Add the file to the workspace file.
            this.mWorkspaceService.AddItem(newPath, Workspace.Models.ItemType.File);

            return newPath;
        }

        /// <summary>
        /// Builds the copy list in a fixed order: the primary file, then the child files if
        /// requested, then the extra files. IDs are assigned before the extras are appended, so
        /// Extra entries never get an Id.
        /// </summary>
        private List<FileInfo> GetFiles(string directory, string path, string name, bool generateNewId, bool includeChildFiles) {
            var primaryFile = this.GetPrimaryFile(directory, path, name);
            var files = new List<FileInfo>(new[] { primaryFile });
            if (includeChildFiles) {
                files.AddRange(this.GetChildFiles(primaryFile.FilePath, primaryFile.NewFilePath));
            }

            files
                .Where(f => f.Type == FileType.Designer)
                .ForEach(f => {
                    // Id stays null when the capabilities service returns no file information.
                    f.Id = this.mCapabilitiesService.GetFileInfo(f.FilePath)?.Id;
                    if (generateNewId && !string.IsNullOrEmpty(f.Id)) {
                        // Only an ID made of exactly two hyphen-separated parts gets a new ID,
                        // which is generated from the first part. For example, "abc-123" splits
                        // into two parts and "abc" is passed to the generator, while "abc" or
                        // "a-b-c" keeps NewId null.
                        var pair = f.Id.Split('-');
                        if (pair.Length == 2) {
                            f.NewId = this.mUniqueIdGenerator.Generate(pair[0]);
                        }
                    }
                }, false);

            // Each extra file arrives as a key/value pair. The key is the source path and the
            // value is a folder relative to the project directory, into which the file is copied
            // under its own file name.
            var extraFiles = this.mWorkspaceExistingItemProcessor.GetFiles(primaryFile.FilePath);
            if (extraFiles != null && extraFiles.Any()) {
                var projectDirectory = Path.GetDirectoryName(this.mWorkspaceService.WorkspaceFile);
                extraFiles.ForEach(f => {
                    var outputFolder = Path.Combine(projectDirectory, f.Value);
                    files.Add(new FileInfo(FileType.Extra, f.Key, Path.Combine(outputFolder, Path.GetFileName(f.Key))));
                }, false);
            }

            return files;
        }

        /// <summary>
        /// The new file name keeps the source extension: name "Report" with a source named "a.ext"
        /// gives "Report.ext". A container file is placed in its own subfolder, as
        /// directory\Report\Report.ext, and any other file goes directly into directory\Report.ext.
        /// </summary>
        private FileInfo GetPrimaryFile(string directory, string path, string name) {
            var newName = name + Path.GetExtension(path);
            return new FileInfo(
                FileType.Designer,
                path,
                this.mCapabilitiesService.IsContainerFile(path) ? Path.Combine(directory, name, newName) : Path.Combine(directory, newName));
        }

        /// <summary>
        /// Walks the source file's folder recursively, skipping the primary file by a
        /// case-insensitive path comparison, and mirrors each file's relative subfolder under the
        /// folder of the new primary file.
        /// </summary>
        private List<FileInfo> GetChildFiles(string path, string newPath) {
            // Collect every other file in the folder, marking those of a type we know.
            var files = new List<FileInfo>();
            var folder = Path.GetDirectoryName(path);
            var newFolder = Path.GetDirectoryName(newPath);
            var filters = this.mCapabilitiesService.GetImportExtensions();
            var allFiles = this.mDirectoryService.GetFilesInDirectory(folder, "*.*", SearchOption.AllDirectories);
            foreach (var sub in allFiles.Where(f => !f.Equals(path, StringComparison.OrdinalIgnoreCase))) {
                // Known type.
                var known = filters.Contains(Path.GetExtension(sub), StringComparer.OrdinalIgnoreCase);

                // What is the path?
                var relative = Path.GetDirectoryName(sub).Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // Store new path.
                files.Add(new FileInfo(known ? FileType.Designer : FileType.Unknown, sub, Path.Combine(newFolder, relative, Path.GetFileName(sub))));
            }

            return files;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Files cannot be null.")]
        private static Dictionary<string, string> GetIds(List<FileInfo> files, bool generateNewId) {
            // An empty map makes ReplaceIds return the content unchanged.
            if (!generateNewId) {
                return new Dictionary<string, string>();
            }

            var ids = new Dictionary<string, string>();
            // The primary file's ID is mapped only when it has both an ID and a new ID.
            if (!string.IsNullOrEmpty(files[0].Id) && !string.IsNullOrEmpty(files[0].NewId)) {
                ids.Add(files[0].Id, files[0].NewId);
            }

            return ids;
        }

        private string ReplaceIds(string content, Dictionary<string, string> ids) {
            // Each key is replaced with String.Replace, so every occurrence is rewritten,
            // including one that is part of a longer token.
            foreach (var oldId in ids.Keys) {
                content = content.Replace(oldId, ids[oldId]);
            }

            return content;
        }
    }
}

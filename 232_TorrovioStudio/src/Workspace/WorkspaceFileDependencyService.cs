using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Provides a common API for managing workspace file dependencies.
    /// </summary>
    [Registration(RegistrationType.Transient)]
    public class WorkspaceFileDependencyService : IWorkspaceFileDependencyService
    {
        private readonly ILogger mLogger;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IFileService mFileService;
        private readonly IWorkspaceFileCreator mWorkspaceFileCreator;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceFileDependencyService"/> class.
        /// </summary>
        /// <param name="logger">Logger service</param>
        /// <param name="workspaceService">Workspace service</param>
        /// <param name="workspaceIndexService">Workspace index service</param>
        /// <param name="persistenceService">Persistence service</param>
        /// <param name="fileService">File service</param>
        /// <param name="workspaceFileCreator">Workspace file creator service</param>
        public WorkspaceFileDependencyService(ILogger logger, IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService, IPersistenceService persistenceService, IFileService fileService, IWorkspaceFileCreator workspaceFileCreator)
        {
            mLogger = logger;
            mWorkspaceService = workspaceService;
            mWorkspaceIndexService = workspaceIndexService;
            mPersistenceService = persistenceService;
            mFileService = fileService;
            mWorkspaceFileCreator = workspaceFileCreator;
        }

        /// <summary>
        /// Adds a new workspace file dependency file using the file URI to identify the parent file.
        /// </summary>
        /// <remarks>
        /// The items are added to the workspace, but the file is not created on the local file system until one of the following happens:
        /// <list type="bullet">
        ///     <item>The parent file is saved.</item>
        ///     <item>The new item is opened by itself.</item>
        ///     <item>The new item is saved.</item>
        /// </list>
        /// </remarks>
        /// <param name="uri">The URI of the file to add a dependenncy to</param>
        /// <param name="name">The partial name of the dependent file; usually the name of the parent file without the extension</param>
        /// <param name="extension">The file extension of the dependent file</param>
        /// <param name="templateId">The Id of the template to provide the initial file content, or null to create a blank file</param>
        /// <returns>The Uri of the new dependency file</returns>
        public string AddDependency(string uri, string name, string extension, string templateId)
        {
            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            // Only the parent's indexed path is passed on, so a parent that is not in the
            // workspace index fails here before any dependent file name is built.
            var fi = this.mWorkspaceIndexService.GetFile(uri);
            if (fi == null)
            {
                throw new FileNotFoundException("File not found.", uri);
            }

            return this.AddDependencyInternal(fi.Path, name, extension, templateId);
        }

        /// <summary>
        /// Adds a new workspace file dependency file using the file URI to identify the parent file.
        /// </summary>
        /// <remarks>
        /// The items are added to the workspace, but the file is not created on the local file system until one of the following happens:
        /// <list type="bullet">
        ///     <item>The parent file is saved.</item>
        ///     <item>The new item is opened by itself.</item>
        ///     <item>The new item is saved.</item>
        /// </list>
        /// </remarks>
        /// <param name="uri">The URI of the file to add a dependenncy to</param>
        /// <param name="name">The partial name of the dependent file; usually the name of the parent file without the extension</param>
        /// <param name="extension">The file extension of the dependent file</param>
        /// <returns>The Uri of the new dependency file</returns>
        public string AddDependency(string uri, string name, string extension)
        {
            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            // With a null template the dependent file is created blank, with no content saved,
            // rather than filled from a template.
            return this.AddDependency(uri, name, extension, null);
        }

        /// <summary>
        /// Adds a new text file dependency file using the file URI to identify the parent file.
        /// </summary>
        /// <remarks>
        /// The items are added to the workspace, but the file is not created on the local file system until one of the following happens:
        /// <list type="bullet">
        ///     <item>The parent file is saved.</item>
        ///     <item>The new item is opened by itself.</item>
        ///     <item>The new item is saved.</item>
        /// </list>
        /// </remarks>
        /// <param name="uri">The URI of the file to add a dependenncy to</param>
        /// <param name="name">The name of the dependent file; usually the name of the parent file without the extension and plus the file extension</param>
        /// <returns>The Uri of the new dependency file</returns>
        public string AddDependency(string uri, string name)
        {
            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // The full name is split into base name and extension, so "Main.Notes.txt" becomes
            // name "Main.Notes" and extension ".txt". A name with no dot yields an empty
            // extension, and the four-argument overload then throws ArgumentNullException for
            // "extension".
            return this.AddDependency(uri, Path.GetFileNameWithoutExtension(name), Path.GetExtension(name), null);
        }

        /// <summary>
        /// Adds a new workspace file dependency file using the file Id to identify the parent file.
        /// </summary>
        /// <remarks>
        /// The items are added to the workspace, but the file is not created on the local file system until one of the following happens:
        /// <list type="bullet">
        ///     <item>The parent file is saved.</item>
        ///     <item>The new item is opened by itself.</item>
        ///     <item>The new item is saved.</item>
        /// </list>
        /// </remarks>
        /// <param name="id">The Id of the file to add a dependenncy to</param>
        /// <param name="name">The partial name of the dependent file; usually the name of the parent file without the extension</param>
        /// <param name="extension">The file extension of the dependent file</param>
        /// <param name="templateId">The Id of the template to provide the initial file content, or null to create a blank file</param>
        /// <returns>The Uri of the new dependency file</returns>
        public string AddDependencyById(string id, string name, string extension, string templateId)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            var fi = this.mWorkspaceIndexService.GetFileById(id);
            if (fi == null)
            {
                throw new FileNotFoundException("File not found: " + id);
            }

            // This goes back through the URI overload with the parent's path, so the parent is
            // looked up a second time, by path.
            return this.AddDependency(fi.Path, name, extension, templateId);
        }

        /// <summary>
        /// Adds a new workspace file dependency file using the file Id to identify the parent file.
        /// </summary>
        /// <remarks>
        /// The items are added to the workspace, but the file is not created on the local file system until one of the following happens:
        /// <list type="bullet">
        ///     <item>The parent file is saved.</item>
        ///     <item>The new item is opened by itself.</item>
        ///     <item>The new item is saved.</item>
        /// </list>
        /// </remarks>
        /// <param name="id">The Id of the file to add a dependenncy to</param>
        /// <param name="name">The partial name of the dependent file; usually the name of the parent file without the extension</param>
        /// <param name="extension">The file extension of the dependent file</param>
        /// <returns>The Uri of the new dependency file</returns>
        public string AddDependencyById(string id, string name, string extension)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            return this.AddDependencyById(id, name, extension, null);
        }

        /// <summary>
        /// Adds a new text file dependency file using the file Id to identify the parent file.
        /// </summary>
        /// <remarks>
        /// The items are added to the workspace, but the file is not created on the local file system until one of the following happens:
        /// <list type="bullet">
        ///     <item>The parent file is saved.</item>
        ///     <item>The new item is opened by itself.</item>
        ///     <item>The new item is saved.</item>
        /// </list>
        /// </remarks>
        /// <param name="id">The Id of the file to add a dependenncy to</param>
        /// <param name="name">The name of the dependent file; usually the name of the parent file without the extension and plus the file extension</param>
        /// <returns>The Uri of the new dependency file</returns>
        public string AddDependencyById(string id, string name)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // The same split as the URI overload applies here, so a name without an extension
            // throws ArgumentNullException for "extension".
            return this.AddDependencyById(id, Path.GetFileNameWithoutExtension(name), Path.GetExtension(name), null);
        }

        /// <summary>
        /// Gets a specific dependency.
        /// </summary>
        /// <param name="uri">The URI of the parent file</param>
        /// <param name="name">The partial name of the dependent file; usually the name of the parent file without the extension</param>
        /// <param name="extension">The file extension of the dependent file</param>
        /// <returns>The absolute file name of the dependent file, or null if not found</returns>
        public string GetDependency(string uri, string name, string extension)
        {
            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            // The parent lookup only decides between returning null and going on. The dependent
            // name is built from the uri argument, not from fi.Path.
            var fi = this.mWorkspaceIndexService.GetFile(uri);
            if (fi == null)
            {
                return null;
            }

            // A dependent file counts as found only when it is in the workspace index. A file on
            // disk that was never indexed returns null.
            var fileName = this.GetFileName(uri, name, extension);
            // With uri "C:\P\Main.xaml", name "Main" and extension ".cs", the checked name is
            // "C:\P\Main.xaml.Main.cs".
            return this.mWorkspaceIndexService.FileExists(fileName) ? fileName : null;
        }

        /// <summary>
        /// Gets a specific dependency.
        /// </summary>
        /// <param name="uri">The URI of the parent file</param>
        /// <param name="name">The name of the dependent file; usually the name of the parent file without the extension and plus the 
        /// extension</param>
        /// <returns>The absolute file name of the dependent file, or null if not found</returns>
        public string GetDependency(string uri, string name)
        {
            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return this.GetDependency(uri, Path.GetFileNameWithoutExtension(name), Path.GetExtension(name));
        }

        /// <summary>
        /// Gets a specific dependency.
        /// </summary>
        /// <param name="id">The Id of the parent file</param>
        /// <param name="name">The partial name of the dependent file; usually the name of the parent file without the extension</param>
        /// <param name="extension">The file extension of the dependent file</param>
        /// <returns>The absolute file name of the dependent file, or null if not found</returns>
        public string GetDependencyById(string id, string name, string extension)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            var fi = this.mWorkspaceIndexService.GetFileById(id);
            if (fi == null)
            {
                // An unknown id returns null here, whereas GetDependenciesById throws for the same
                // case.
                return null;
            }

            var fileName = this.GetFileName(fi.Path, name, extension);
            return this.mWorkspaceIndexService.FileExists(fileName) ? fileName : null;
        }

        /// <summary>
        /// Gets a specific dependency.
        /// </summary>
        /// <param name="id">The Id of the parent file</param>
        /// <param name="name">The name of the dependent file; usually the name of the parent file without the extension and plus the 
        /// extension</param>
        /// <returns>The absolute file name of the dependent file, or null if not found</returns>
        public string GetDependencyById(string id, string name)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return this.GetDependencyById(id, Path.GetFileNameWithoutExtension(name), Path.GetExtension(name));
        }

        /// <summary>
        /// Gets the dependencies of a specific file.
        /// </summary>
        /// <param name="uri">The URI of the file to get dependencies for</param>
        /// <param name="extension">The file extension of the dependent file</param>
        /// <returns>A collection of the path names of the dependent files</returns>
        public IEnumerable<string> GetDependencies(string uri, string extension)
        {
            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            // An unknown parent throws FileNotFoundException here, where GetDependency returns
            // null instead.
            var fi = this.mWorkspaceIndexService.GetFile(uri);
            if (fi == null)
            {
                throw new FileNotFoundException("File not found.", uri);
            }

            // The result is a deferred LINQ query over the workspace model. It is evaluated each
            // time it is enumerated, so it reflects the model at that time and not at call time.
            return this.GetDependencies(fi, extension);
        }

        /// <summary>
        /// Gets the dependencies of a specific file.
        /// </summary>
        /// <param name="id">The Id of the file to get dependencies for</param>
        /// <param name="extension">The file extension of the dependent file</param>
        /// <returns>A collection of the path names of the dependent files</returns>
        public IEnumerable<string> GetDependenciesById(string id, string extension)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            var fi = this.mWorkspaceIndexService.GetFileById(id);
            if (fi == null)
            {
                throw new FileNotFoundException("File not found: " + id);
            }

            return this.GetDependencies(fi, extension);
        }

        /// <summary>
        /// Renames a specific dependent file.
        /// </summary>
        /// <param name="uri">The URI of the parent file</param>
        /// <param name="dependentUri">The URI of the dependent file to rename</param>
        /// <param name="name">The new partial name of the dependent file</param>
        /// <returns>The new uri of the renamed dependency file</returns>
        public string RenameDependency(string uri, string dependentUri, string name)
        {
            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (String.IsNullOrEmpty(dependentUri))
            {
                throw new ArgumentNullException("dependentUri");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // The dependent must share the parent's URI as a case-insensitive prefix. The parent
            // URI length is then cut off to get the dependent's own suffix.
            if (!dependentUri.StartsWith(uri, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid dependency: " + dependentUri);
            }

            // For parent "C:\P\Main.xaml" and dependent "C:\P\Main.xaml.Old.cs", the suffix is
            // ".Old.cs".
            var depFileName = dependentUri.Substring(uri.Length);
            // A suffix holding a directory separator means the dependent is not a sibling name
            // built from the parent, so it is rejected.
            if (!String.IsNullOrEmpty(Path.GetDirectoryName(depFileName)))
            {
                throw new ArgumentException("Invalid dependency file: " + dependentUri);
            }

            // Only the last extension of the suffix is kept. Renaming ".Old.cs" to name "New"
            // gives "C:\P\Main.xaml.New.cs".
            var ext = Path.GetExtension(depFileName);
            var newFileName = uri + "." + name + ext;

            // The rename goes through the workspace service, not the file system, so the workspace
            // item and the file on disk are renamed together by that service.
            WorkspaceItemModel itemWithFileName = this.mWorkspaceService.Model.GetItem(dependentUri);
            this.mWorkspaceService.RenameItem(itemWithFileName, newFileName);

            return newFileName;
        }

        /// <summary>
        /// Deletes a dependency.
        /// </summary>
        /// <param name="uri">The URI of the dependent file to delete</param>
        /// <returns>Returns <b>True</b> if the dependent file was successfully deleted, <b>False</b> if it was not found</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="uri"/> is null or empty</exception>
        /// <exception cref="FileNotFoundException">If <paramref name="uri"/> is not found</exception>
        public bool DeleteDependency(string uri)
        {
            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            // The index is checked first, so a URI unknown to the index throws. The false result
            // is only for a file that is indexed but has no item in the workspace model.
            if (!this.mWorkspaceIndexService.FileExists(uri))
            {
                throw new FileNotFoundException("File not found.", uri);
            }

            WorkspaceItemModel item = this.mWorkspaceService.Model.GetItem(uri);
            if (item == null)
            {
                return false;
            }

            // The result of the workspace service's removal is passed back as is.
            return this.mWorkspaceService.RemoveItem(item);
        }

        /// <summary>
        /// Determines if the specified file is a dependency of the specified parent files
        /// </summary>
        /// <param name="parentUris">The parent file Uris to check to if the file is a dependency</param>
        /// <param name="uri">The Uri of the file to check if it is a parent file</param>
        /// <returns><b>True</b> if the specified file is a dependency file; otherwise <b>False</b></returns>
        public bool IsDependency(IEnumerable<string> parentUris, string uri)
        {
            if (parentUris == null)
            {
                throw new ArgumentNullException("parentUris");
            }

            if (String.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }

            // This is a fast reject. Only URIs with exactly three dots can match, for example
            // "C:\P\Main.xaml.Main.cs". A folder name containing a dot changes the count, so such
            // a path returns false here.
            if (uri.Count(c => c == '.') != 3)
            {
                return false;
            }

            if (!parentUris.Any())
            {
                return false;
            }

            // The check is a case-insensitive prefix match only, so "C:\P\Main.xaml" also matches
            // "C:\P\Main.xamlX.a.b" if that has three dots.
            return parentUris.Any(p => uri.StartsWith(p, StringComparison.OrdinalIgnoreCase));
        }

        private string GetFileName(string uri, string name, string extension)
        {
            // This is a plain concatenation with a dot inserted between uri and name. The
            // extension is expected to carry its own leading dot, as Path.GetExtension returns it.
            return uri + "." + name + extension;
        }

        private string AddDependencyInternal(string path, string name, string extension, string templateId)
        {
            // Duplicates are detected against the workspace index, not the disk.
            string fileName = this.GetFileName(path, name, extension);

            if (this.mWorkspaceIndexService.FileExists(fileName))
            {
                throw new ApplicationException("Dependent file already exists: " + name);
            }

            // A file already on disk but missing from the index is kept as it is. It is neither
            // overwritten nor filled from the template, and it is only attached to the parent.
            if (!this.mFileService.FileExists(fileName))
            {
                if (String.IsNullOrEmpty(templateId))
                {
                    this.mPersistenceService.Save(fileName, String.Empty);
                }
                else
                {
                    // The template creator may return a different name than the one requested.
                    // That returned name, not the one computed above, is what gets attached and
                    // returned.
                    fileName = this.mWorkspaceFileCreator.CreateFile(templateId, Path.GetFileName(fileName), Path.GetDirectoryName(fileName), false);
                }
            }

            // The item is registered under the parent's path, so it appears beneath the parent in
            // the workspace tree.
            this.mWorkspaceService.AddDependentItem(path, fileName, ItemType.File);
            this.mLogger.LogInformation<WorkspaceFileDependencyService>(ShellLoggerConsts.SHELL, "Added new dependent file: " + fileName);
            return fileName;
        }

        private IEnumerable<string> GetDependencies(FileInformation fileInfo, string extension)
        {
            // This assumes the parent has a model item. A file that is indexed but not in the
            // model gives null here, and the next line then throws NullReferenceException.
            WorkspaceItemModel workspaceItem = this.mWorkspaceService.Model.GetItem(fileInfo.Path);

            // Only direct child items that are files and whose last extension matches, ignoring
            // case, are included. Child folders and nested descendants are skipped.
            var dependencies = workspaceItem.Items.Where(i => i.IsFile && Path.GetExtension(i.FileName).Equals(extension, StringComparison.OrdinalIgnoreCase))
                .Select(i => i.Path);

            return dependencies;
        }
    }
}

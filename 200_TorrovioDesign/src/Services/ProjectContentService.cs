/*
 * Resolves project content for the designer: it reads files by paths relative to the project
 * file's directory, looks up files and ids through the workspace index, and builds lists of
 * relative paths. Every path-based method starts from the project path supplied by the project
 * information service. That path names the project file itself, and its directory is the root for
 * relative paths. Requests whose file name is the settings file, or whose extension is the project
 * extension, are not read from disk; they are answered with the persistence service's "Settings"
 * content instead. Id lookups and id listings go straight to the workspace index, so their results
 * follow whatever the index holds at the time of the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Torrovio.Core.Shared;
using Torrovio.Core.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Settings;
using Torrovio.Studio.Shared;
using Torrovio.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services
{
  /// <summary>
  /// The attribute registers one shared instance for both the studio and designer containers. The
  /// class keeps no state of its own beyond the injected services, so concurrent callers share only
  /// those services.
  /// </summary>
  [Service(typeof(IProjectContentService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
  public class ProjectContentService : IProjectContentService
  {
    #region Constructor
    /// <summary>
    /// Creates a new instance of the ProjectContentService class.
    /// </summary> 
    /// <param name="diProvider">The DI provider.</param>
    /// <param name="workspaceIndexService">The workspace index service.</param>
    /// <param name="projectInformationService">The project information service.</param>
    /// <param name="fileService">The file service.</param> 
    /// <param name="directoryService">The directory service.</param>
    public ProjectContentService(IDIProvider diProvider,
                                 IWorkspaceIndexService workspaceIndexService,
                                 IProjectInformationService projectInformationService,
                                 IFileService fileService,
                                 IDirectoryService directoryService,
                                 IPersistenceService persistenceService,
                                 IAssetManager assetManager)                                 
    {
      // None of the dependencies is checked for null here, so a missing service shows up only when
      // a method first uses it.
      mDIProvider = diProvider;
      mWorkspaceIndexService = workspaceIndexService;
      mProjectInformationService = projectInformationService;
      mFileService = fileService;
      mDirectoryService = directoryService;
      mPersistenceService = persistenceService;
      mAssetManager = assetManager;
    }
    #endregion

    #region IProjectContentService Members
    /// <summary>
    /// Tries to acquire the content from the file located at the relative path.
    /// </summary> 
    /// <returns>true if the content was acquired; otherwise false.</returns> 
    public bool TryGetContent(String relativePath, out Byte[] data)
    {
      // A blank or whitespace-only path throws. An empty project path, a missing project file or a
      // missing target file does not throw; each of these returns false with data left null.
      if (String.IsNullOrWhiteSpace(relativePath))
        throw new ArgumentNullException(relativePath);

      // Initialize output to null          
      data = null;

      // Acquire root directory
      String projectPath = GetFullPath();

      // Check that the project path exists
      if (String.IsNullOrEmpty(projectPath))
        return false;

      // Check that the project path exists
      if (!mFileService.FileExists(projectPath))
        return false;

      // Check for special handling of project files
      if (IsProjectFileContent(relativePath))
      {
        // Acquire data 
        data = Encoding.UTF8.GetBytes(mPersistenceService.LoadContent(projectPath, "Settings"));

        // Only the file name and extension of relativePath decide this branch. Any folder prefix
        // is ignored and the requested file is never checked on disk, so "a/b/<settings file>" and
        // "<settings file>" return the same bytes: the settings content encoded as UTF-8.
        return true;
      }

      // Supply relative path
      projectPath = GetFullPath(relativePath);

      // Check that file path exists
      if (!mFileService.FileExists(projectPath))
        return false;

      // Get data
      data = mFileService.ReadAllBytes(projectPath);

      // Ordinary files are resolved against the project file's directory. For example, with
      // project path C:\Work\P\<project file> and relative path "Data\a.txt", the code reads
      // C:\Work\P\Data\a.txt, and returns false if that file is absent.
      return true;
    }

    /// <summary>
    /// Tries to acquire the text content from the file located at the relative path.
    /// </summary> 
    /// <returns>true if the content was acquired; otherwise false.</returns> 
    public bool TryGetContent(String relativePath, out String content)
    {
      // This follows the same steps as the byte overload, but it returns text. Ordinary files are
      // read with ReadAllText, and the settings content is returned without any encoding step.
      if (String.IsNullOrWhiteSpace(relativePath))
        throw new ArgumentNullException(relativePath);

      // Initialize output to null          
      content = null;

      // Acquire root directory
      String projectPath = GetFullPath();

      // Check that the project path exists
      if (String.IsNullOrEmpty(projectPath))
        return false;

      // Check that the project path exists
      if (!mFileService.FileExists(projectPath))
        return false;

      // Check for special handling of project files
      if (IsProjectFileContent(relativePath))
      {
        // Acquire content 
        content = mPersistenceService.LoadContent(projectPath, "Settings");

        // The settings text is returned as loaded, whatever folder the relative path names, as in
        // the byte overload.
        return true;
      }


      // Supply relative path
      projectPath = GetFullPath(relativePath);

      // Check that file path exists
      if (!mFileService.FileExists(projectPath))
        return false;

      // Get data
      content = mFileService.ReadAllText(projectPath);

      return true;
    }

    /// <summary>
    /// Tries to get the file content by id.
    /// </summary> 
    /// <param name="designCompId">The design component id.</param>
    /// <param name="content">The output content.</param>
    /// <returns>true if the content was acquired; otherwise false.</returns>
    public Boolean TryGetContentById(String designCompId, out String content)
    {
      // The id is wrapped in ComponentIdentity and checked with its IsNullOrEmpty, so whatever
      // that type treats as empty is rejected with ArgumentNullException before the index is
      // queried.
      if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(new global::RaltaRix.Design.ComponentIdentity(designCompId)))
        throw new ArgumentNullException(nameof(designCompId));

      // One id can map to several indexed files. A file that the asset manager does not count as a
      // project asset item is preferred, and the first asset item is used only when no other file
      // exists.
      IEnumerable<FileInformation> files = mWorkspaceIndexService.GetFilesById(designCompId);
      FileInformation file = files.FirstOrDefault(f =>
      {
        return !mAssetManager.IsProjectAssetItem(f.Path);
      });

      if (file == null)
        file = files.FirstOrDefault();
      

      if (file == null)
      {
        // When nothing matches, content is an empty string rather than null, unlike the path-based
        // TryGetContent overloads, which leave null.
        content = String.Empty;
        return false;
      }

      // The indexed path is read as is, with no FileExists check, so an index entry whose file is
      // gone is not turned into false here.
      content = mFileService.ReadAllText(file.Path);

      return true;
    }

    /// <summary>
    /// Gets the file content by id.
    /// </summary> 
    /// <param name="designCompId">The design component id.</param>
    /// <returns>The content.</returns> 
    public String GetContentById(String designCompId)
    {
      // Only null or empty is rejected at this level; a whitespace id is passed on to the
      // ComponentIdentity check in TryGetContentById.
      if (String.IsNullOrEmpty(designCompId))
        throw new ArgumentNullException(nameof(designCompId));

      String content;
      // A missing id becomes an ApplicationException that carries the id. Callers that expect the
      // id may be absent should call TryGetContentById instead.
      if (!TryGetContentById(designCompId, out content))
        throw new ApplicationException("Design component not found. Id: " + designCompId);

      return content;
    }

    /// <summary>
    /// Tries to acquire all relative file paths as a single separated string.
    /// </summary> 
    /// <param name="fileList">The semicolon separated relative file paths.</param>
    /// <returns>true if the file paths were acquired; otherwise false.</returns>    
    public Boolean TryGetAllRelativeFilePaths(out String fileList)
    {
      IEnumerable<String> paths;

      // When the project has no path or the index holds no files, this returns false with an empty
      // list, and the Xray paths are never consulted.
      if (!TryGetFilePaths(out paths))
      {
        fileList = String.Empty;
        return false;
      }

        fileList = String.Empty;
        String projectDir;

        // Ensure that project directory has a trailing directory sepatator character and get relative path
        if (Path.GetDirectoryName(mProjectInformationService.ProjectPath).EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
          // A trailing separator is required because Uri.MakeRelativeUri treats a last segment
          // without a slash as a file. Without it, root "C:\P" made relative against "C:\P\a.txt"
          // would give "P/a.txt" instead of "a.txt".
          projectDir = Path.GetDirectoryName(mProjectInformationService.ProjectPath);
        }
        else
        {
          projectDir = Path.GetDirectoryName(mProjectInformationService.ProjectPath) + Path.DirectorySeparatorChar;
        }
        Uri root = new Uri(projectDir);
        // IXrayFileService is optional. When TryGetInstance yields nothing, the null-conditional
        // call and the ?? operator give an empty sequence, so only the indexed paths are listed.
        IXrayFileService xrayFileService = mDIProvider.TryGetInstance<IXrayFileService>();
        IEnumerable<String> xrayPaths = xrayFileService?.GetXrayFilePaths() ?? Enumerable.Empty<String>();

        // Each Xray path must be an absolute URI string, because new Uri throws on a relative one.
        // Paths whose scheme differs from the root are skipped here, whereas TryGetFilePaths keeps
        // such paths unchanged.
        foreach (String path in xrayPaths)
        {
          // Map file dependency to relative path
          Uri absPath = new Uri(path);

          // Check that the files reside under the same root directory
          if (root.Scheme != absPath.Scheme)
            continue;

          Uri relPath = root.MakeRelativeUri(absPath);

          // Relative URIs come back escaped, so unescaping restores spaces and other characters.
          // For example, root C:\P\ and C:\P\x\a b.txt give "x/a b.txt", and a file outside the
          // root gives a "../" form. Each Concat adds a lazy layer that String.Join evaluates
          // below.
          paths = paths.Concat(new[] { Uri.UnescapeDataString(relPath.ToString()) });
        }

        // Put into single string
        fileList = String.Join(";", paths);

        // Update path separators to the alternate (forward slash) separator
        fileList = fileList.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);


        // The entries are joined with ";" and every backslash becomes "/", for example
        // "Data/a.txt;x/a b.txt". The result is true only when the joined string is non-empty.
        return fileList.Length > 0;
    }

    /// <summary>
    /// Tries to acquire the relative file paths.
    /// </summary> 
    /// <param name="files">The file paths.</param>
    /// <returns>true if the file paths were acquired; otherwise false.</returns>
    public Boolean TryGetFilePaths(out IEnumerable<String> files)
    {
      // Create list to store all file paths
      List<String> filePaths = new List<String>();

      // Aquire project directory
      String dirPath = GetFullPath();

      // Check that the project path exists
      if (String.IsNullOrEmpty(dirPath))
      {
        // No project path means no root to relate files to, so an empty sequence and false are
        // returned.
        files = Enumerable.Empty<String>();
        return false;
      }


      // Check whether the project path points at a file
      if (mFileService.FileExists(dirPath))
        dirPath = Path.GetDirectoryName(dirPath);

      // Ensure directory has ending backslash and get relative url
      string projectDir;
      // At this point dirPath is the project file's directory when the project path names an
      // existing file; otherwise the path is used as given, as a directory. A trailing separator
      // is added for the same MakeRelativeUri reason as in TryGetAllRelativeFilePaths.
      if (dirPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        projectDir = dirPath;
      }
      else
      {
        projectDir = dirPath + Path.DirectorySeparatorChar;
      }

      Uri root = new Uri(projectDir);

      // Load project file paths
      IEnumerable<String> paths = mWorkspaceIndexService.GetAllFiles().Select(f => f.Path);

      foreach (String path in paths)
      {
        // Map file dependency to relative path
        Uri absPath = new Uri(path);

        // Check that the files reside under the same root directory
        if (root.Scheme != absPath.Scheme)
        {
          // An indexed path with a different URI scheme from the root cannot be made relative, so
          // it is kept in the list in its original absolute form.
          filePaths.Add(path);
          continue;
        }

        Uri relPath = root.MakeRelativeUri(absPath);

        // Paths under the root become plain relative paths, such as "Data/a.txt". Paths elsewhere
        // on the same scheme become "../" forms, such as "../Other/b.txt".
        filePaths.Add(Uri.UnescapeDataString(relPath.ToString()));
      }


      // Update path format
      files = from f in filePaths select f.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);


      // The query is deferred and turns forward slashes into the platform separator, so callers
      // get "Data\a.txt" on Windows. The result is false only when the index yields no files.
      return files.Any();
    }

    /// <summary>
    /// Tries to get the absolute path of a design component by id.
    /// </summary> 
    /// <param name="designCompId">The id of the design component to acquire the path for.</param> 
    /// <param name="filePath">The output file path.</param> 
    /// <returns>Returns true if path was acquired; otherwise false.</returns> 
    public Boolean TryGetPathById(String designCompId, out String filePath)
    {
      // Check that the id was provided
      if (String.IsNullOrEmpty(designCompId))
        throw new ArgumentNullException(designCompId);

      // This takes the single entry that GetFileById returns, without the non-asset preference
      // that TryGetContentById applies when several files share an id.
      FileInformation fileInfo = mWorkspaceIndexService.GetFileById(designCompId);

      if (fileInfo == null)
      {
        filePath = null;

        return false;
      }

      // The path is returned as the index stores it, which is the same absolute form that
      // TryGetContentById reads from.
      filePath = fileInfo.Path;

      return true;
    }

    /// <summary>
    /// Tries to get the design component id based on the file path.
    /// </summary> 
    /// <param name="filePath">The absolute file path.</param> 
    /// <param name="designCompId">The output design component id.</param> 
    /// <returns>true if the id was acquired; otherwise false.</returns> 
    public Boolean TryGetIdByPath(String filePath, out String designCompId)
    {
      if (String.IsNullOrEmpty(filePath))
        throw new ArgumentNullException(filePath);

      // The lookup is by the exact path string given to the index. An unindexed path returns false
      // with the id set to null, while a null or empty path throws.
      FileInformation fileInfo = mWorkspaceIndexService.GetFile(filePath);

      if (fileInfo == null)
      {
        designCompId = null;

        return false;
      }

      designCompId = fileInfo.Id;

      return true;
    }

    /// <summary>
    /// Checks if the provided file is a design component.
    /// </summary> 
    /// <param name="fileId">The file id.</param>
    /// <returns>True if the file is a design component; otherwise false.</returns>       
    public Boolean IsDesignComponent(String fileId) { return IsDesignComponent(fileId, true); }

    /// <summary>
    /// Checks if the provided file is a design component.
    /// </summary> 
    /// <param name="fileId">The file id.</param>
    /// <param name="throwOnError">Specifies whether to throw on error.</param>
    /// <returns>True if the file is a design component; otherwise false.</returns>       
    public Boolean IsDesignComponent(String fileId, Boolean throwOnError)
    {

      // Whatever throwOnError says, a blank id always throws; the flag only covers an id that the
      // index does not know.
      if (String.IsNullOrWhiteSpace(fileId))
        throw new ArgumentNullException(fileId);

      FileInformation fileInfo = mWorkspaceIndexService.GetFileById(fileId);

      if (fileInfo == null)
      {
        // The one-argument overload passes true, so an unknown id raises ApplicationException
        // there instead of returning false.
        if (throwOnError)
          throw new ApplicationException("Could not find file id " + fileId);

        return false;
      }

      // A known file counts only when its type is DesignComponent; any other designer type gives
      // false.
      return fileInfo.Type == DesignerType.DesignComponent;
    }

    /// <summary>
    /// Gets the file ids in a directory.
    /// </summary> 
    /// <param name="directory">The directory to collect file ids from.</param>
    /// <param name="includeSubdirectories">Specifies whether to include subdirectories.</param> 
    /// <returns>The file ids acquired.</returns>
    public IEnumerable<String> GetIdsInDirectory(String directory, Boolean includeSubdirectories)
    {
      if (String.IsNullOrEmpty(directory))
      {
        throw new ArgumentNullException(directory);
      }

      // Files are listed from disk with the "*" pattern and then mapped through the index. Files
      // on disk that the index does not know are skipped silently, so the result can be shorter
      // than the file count.
      IEnumerable<String> files = mDirectoryService.GetFilesInDirectory(directory, "*", includeSubdirectories ?
                                                                                        SearchOption.AllDirectories :
                                                                                        SearchOption.TopDirectoryOnly);

      List<String> fileIds = new List<String>();

      foreach (String file in files)
      {
        FileInformation info = mWorkspaceIndexService.GetFile(file);

        if (info != null)
          fileIds.Add(info.Id);
      }

      return fileIds;
    }

    /// <summary>
    /// Gets all of the file ids.
    /// </summary> 
    /// <param name="onlyDesignComps">True to include only design components; false otherwise.</param>
    /// <returns>The file ids.</returns>
    public IEnumerable<String> GetFileIds(Boolean onlyDesignComps)
    {
      if (onlyDesignComps)
      {
        // Both queries are deferred, so each enumeration reads the index again and reflects its
        // contents at that moment, not at the time of the call.
        return from f in mWorkspaceIndexService.GetAllFiles()
               where f.Type == DesignerType.DesignComponent
               select f.Id;
      }

      return from f in mWorkspaceIndexService.GetAllFiles()
             select f.Id;
    }

    /// <summary>
    /// Checks if the design component id exists within the workspace.
    /// </summary> 
    /// <param name="id">The design id to check for.</param>
    /// <returns>True if the design component id exists within the workspace; otherwise false.</returns>
    public Boolean Contains(String id)
    {
      if (String.IsNullOrEmpty(id))
        throw new ArgumentNullException(nameof(id));

      // This is a linear scan over every indexed file, using ordinal, case-sensitive string
      // equality on the id.
      return mWorkspaceIndexService.GetAllFiles().Any(f => f.Id == id);
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Gets the full path of the project.
    /// </summary> 
    /// <returns>The full path.</returns>
    private String GetFullPath()
    {
      // This returns the project file path unchanged, which may be null or empty, and not its
      // directory. Callers test for emptiness before using it.
      return mProjectInformationService.ProjectPath;
    }

    /// <summary>
    /// Gets the full path to content path relative to the project.
    /// </summary> 
    /// <param name="relativePath">The relative content path.</param>
    /// <returns>The full path.</returns>
    private String GetFullPath(String relativePath)
    {
      // The directory of the project file is the base: with C:\Work\P\<project file>, the relative
      // path "Data\a.txt" becomes C:\Work\P\Data\a.txt.
      String projectPath = Path.GetDirectoryName(GetFullPath());
      return Path.Combine(projectPath, relativePath);
    }

    /// <summary>
    /// Checks if the relative path corresponds to the project's content.
    /// </summary> 
    /// <param name="relativePath">The relative path to check.</param> 
    /// <returns>True indicates that the path is directed at the project file or project settings file; otherwise false.</returns>
    private Boolean IsProjectFileContent(String relativePath)
    {
      // Matching ignores case and any directory part. A path counts as project content if its file
      // name equals the settings file name or its extension equals the project extension.
      return Path.GetFileName(relativePath).Equals(ProjectSettingsConsts.PROJECT_SETTINGS_FILE, StringComparison.OrdinalIgnoreCase) ||
             Path.GetExtension(relativePath).Equals(ProjectSettingsConsts.PROJECT_EXTENSION, StringComparison.OrdinalIgnoreCase);
    }
    #endregion

    #region Private Fields
    /// <summary>
    /// mDIProvider is used only to look up the optional IXrayFileService when listing relative
    /// paths.
    /// </summary>
    private readonly IDIProvider mDIProvider;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IProjectInformationService mProjectInformationService;
    private readonly IFileService mFileService;
    private readonly IDirectoryService mDirectoryService;
    private readonly IPersistenceService mPersistenceService;
    private readonly IAssetManager mAssetManager;
    #endregion
  }
}

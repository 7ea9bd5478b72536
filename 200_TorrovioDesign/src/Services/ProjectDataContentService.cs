/*
 * Reads and writes runtime-accessible data files under the project directory, by path relative to
 * the project file's folder. Reads are passed to IProjectContentService, so settings-file names
 * get its special handling there. Writes, existence checks, directory creation, listing and
 * deletion go straight to the file and directory services. Each of these methods first rejects a
 * blank relative path, then an unset project path, and only then builds the full path with
 * GetFullPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.Core.Services;
using Torrovio.Studio.Shared;
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Design.Services
{
  /// <summary>
  ///  Provides manipulation of non-directly manipulatable content stored within the bounds of the project directory. This data is accessed by primitives at runtime within the executing process.
  /// </summary> 
  [Service(typeof(IProjectDataContentService))]
  public class ProjectDataContentService : IProjectDataContentService
  {
    #region Constructors

    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    /// <param name="projectContentService">The service used to read content associated with the current project.</param>
    /// <param name="projectMetadataService">The metadata associated with the active project.</param>
    /// <param name="fileService">File manipulation services.</param>
    /// <param name="directoryService">Directory manipulation services.</param>
    public ProjectDataContentService(IProjectContentService projectContentService,
                                     IProjectInformationService projectMetadataService,
                                     IFileService fileService,
                                     IDirectoryService directoryService)
    {
      mProjectContentService = projectContentService;
      mProjectMetadataService = projectMetadataService;
      mFileService = fileService;
      mDirectoryService = directoryService;
    }
    #endregion

    #region IProjectContentService Members
    /// <summary>
    /// Tries to acquire the content that can be accessed by the runtime.
    /// </summary> 
    /// <returns>true if the content was acquired; otherwise false.</returns> 
    public Boolean TryGetContent(String relativePath, out String content)
    {
      // Through the content service, a missing file or an unset project path gives false rather
      // than an exception, and a settings-file name returns the persisted settings text.
      return mProjectContentService.TryGetContent(relativePath, out content);
    }

    /// <summary>
    /// Sets the content that can be accessed by the runtime.
    /// </summary> 
    /// <param name="relativePath">The relative path to the data.</param>  
    /// <param name="content">The text content to set.</param> 
    public void SetContent(String relativePath, String content)
    {
      // The order of checks decides which exception a caller sees: a blank path raises
      // ArgumentNullException even when no project is open.
      if (String.IsNullOrWhiteSpace(relativePath))
        throw new ArgumentNullException(relativePath);

      if (String.IsNullOrEmpty(mProjectMetadataService.ProjectPath))
        throw new InvalidOperationException("Project path does not exist");

      // Writes go directly to disk at the resolved path, without the settings-file special case
      // that TryGetContent applies on reads.
      String filePath = GetFullPath(relativePath);

      // Finally set content
      mFileService.WriteAllText(filePath, content);
    }

    /// <summary>
    /// Indicates whether the relative file is existing.
    /// </summary>
    /// <param name="relativePath">The relative path.</param>
    /// <returns>If the file exists, true. Otherwise, false.</returns>
    public Boolean RelativeFileExists(String relativePath)
    {
      if (String.IsNullOrWhiteSpace(relativePath))
        throw new ArgumentNullException(relativePath);

      if (String.IsNullOrEmpty(mProjectMetadataService.ProjectPath))
        throw new InvalidOperationException("Project path does not exist");

      String filePath = GetFullPath(relativePath);

      // This is a file check only; a directory at the same path gives false. RelativePathExists
      // covers directories.
      return mFileService.FileExists(filePath);
    }

    /// <summary>
    /// Indicates whether the relative path is existing.
    /// </summary> 
    /// <param name="relativePath">The relative path.</param>
    /// <returns>True if the path exists; otherwise false.</returns>
    public Boolean RelativePathExists(String relativePath)
    {
      if (String.IsNullOrWhiteSpace(relativePath))
        throw new ArgumentNullException(relativePath);

      if (String.IsNullOrEmpty(mProjectMetadataService.ProjectPath))
        throw new InvalidOperationException("Project path does not exist");

      String dirPath = GetFullPath(relativePath);

      // This is a directory check only, so a regular file at the path gives false.
      return mDirectoryService.DirectoryExists(dirPath);
    }

    /// <summary>
    /// Creates a relative path.
    /// </summary> 
    /// <param name="relativePath">The relative path to create.</param>
    public void CreateRelativePath(String relativePath)
    {
      if (String.IsNullOrWhiteSpace(relativePath))
        throw new ArgumentNullException(relativePath);

      if (String.IsNullOrEmpty(mProjectMetadataService.ProjectPath))
        throw new InvalidOperationException("Project path does not exist");

      String dirPath = GetFullPath(relativePath);

      // The directory service creates the directory at the path resolved against the project
      // file's folder.
      mDirectoryService.CreateDirectory(dirPath);
    }


    /// <summary>
    /// Gets the file names located at the relative path.
    /// </summary> 
    /// <param name="relativePath">The relative path.</param>
    /// <returns>The content file names, as url escaped strings.</returns>
    public IList<String> GetContentFileNames(String relativePath)
    {
      if (String.IsNullOrWhiteSpace(relativePath))
        throw new ArgumentNullException(relativePath);

      if (String.IsNullOrEmpty(mProjectMetadataService.ProjectPath))
        throw new InvalidOperationException("Project path does not exist");

      String dirPath = GetFullPath(relativePath);

      // The listing comes from the directory service at the resolved folder, as full paths; the
      // loop below strips the project directory prefix from each one.
      List<String> files = mDirectoryService.GetFilesInDirectory(dirPath).ToList();

      String projectPath = mProjectMetadataService.ProjectPath;

      if (!projectPath.EndsWith("\\"))
        projectPath += "\\";

      // The pattern is the regex-escaped directory of the project file, so that characters such as
      // "." and "\" in it match literally.
      projectPath = Regex.Escape(Path.GetDirectoryName(mProjectMetadataService.ProjectPath));

      // The pattern also absorbs any backslashes that follow the directory, and it matches without
      // regard to case.
      Regex regex = new Regex(projectPath + @"[\\]*",  // Match the project directory folder path
                              RegexOptions.IgnoreCase | RegexOptions.Compiled);

      for (Int32 index = 0; index < files.Count; index++)
      {
        // For project C:\P\<project file> and listed file C:\P\Data\a.txt, this leaves
        // "Data\a.txt". Replace removes every occurrence of the pattern, not only a leading one,
        // and backslashes stay as listed.
        files[index] = regex.Replace(files[index], String.Empty);
      }

      return files;
    }

    /// <summary>
    /// Removes a file located at the relative path.
    /// </summary> 
    /// <param name="relativePath">The relative path.</param>
    public void RemoveRelativeFile(String relativePath)
    {
      // Check argument
      if (String.IsNullOrWhiteSpace(relativePath))
        throw new ArgumentNullException(relativePath);

      if (String.IsNullOrEmpty(mProjectMetadataService.ProjectPath))
        throw new InvalidOperationException("Project path does not exist");

      // Deleting a file that does not exist is a no-op rather than an error.
      String filePath = GetFullPath(relativePath);

      // Ensure the file exists
      if (mFileService.FileExists(filePath))
        mFileService.DeleteFile(filePath);
    }

    #endregion

    #region Private Methods         
    /// <summary>
    /// Gets the full path to content path relative to the project.
    /// </summary> 
    /// <param name="relativePath">The relative content path.</param>
    /// <returns>The full path.</returns>
    private String GetFullPath(String relativePath)
    {
      // This resolves against the directory of the project file, the same rule that
      // ProjectContentService uses, so both services agree on where a relative path lands.
      String projectPath = Path.GetDirectoryName(mProjectMetadataService.ProjectPath);
      return Path.Combine(projectPath, relativePath);
    }
    #endregion

    #region Private Fields
    /// <summary>
    /// Provides access to project content.
    /// </summary>
    private readonly IProjectContentService mProjectContentService;

    /// <summary>
    /// Provides access to project metadata.
    /// </summary>
    private readonly IProjectInformationService mProjectMetadataService;

    /// <summary>
    /// Provides access to the filesystem.
    /// </summary>
    private readonly IFileService mFileService;

    /// <summary>
    /// Provides access to directory services.
    /// </summary>
    private readonly IDirectoryService mDirectoryService;
    #endregion
  }
}

using System;
using System.IO;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Responsible for adding folders and files to the Application Explorer.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class ProjectItemCreator : IProjectItemCreator
    {
        private readonly IWorkspaceFileCreator mWorkspaceFileCreator;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IWorkspaceFolderCreator mWorkspaceFolderCreator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectItemCreator"/> class.
        /// </summary>
        /// <param name="workspaceFileCreator">The object responsible for creating file artifacts on disk</param>
        /// <param name="workspaceService">The object responsible for adding folders and files to the workspace</param>
        /// <param name="workspaceFolderCreator">The object responsible for creating folders on disk</param>
        public ProjectItemCreator(IWorkspaceFileCreator workspaceFileCreator, IWorkspaceService workspaceService, IWorkspaceFolderCreator workspaceFolderCreator)
        {
            this.mWorkspaceFileCreator = workspaceFileCreator;
            this.mWorkspaceService = workspaceService;
            this.mWorkspaceFolderCreator = workspaceFolderCreator;
        }

        /// <summary>
        /// Adds a new file to the local project using the specified template providing the file name.
        /// </summary>
        /// <param name="templateId">The Id of the template to provide the initial file contents and name of the file - in the form of [TemplateCategory].[TemplateName]</param>
        /// <param name="baseFileName">The base absolute path name of the file to create using the default template</param>
        /// <param name="createdFileName">An output parameter that provides the fully-qualified name of the created file.</param>
        /// <returns>Always returns <b>True</b>.</returns>
        public bool AddFile(string templateId, string baseFileName, out string createdFileName)
        {
            // Both arguments are required. The file name part and the directory part of
            // baseFileName are passed separately to the template creator.
            if (String.IsNullOrEmpty(templateId))
            {
                throw new ArgumentNullException("templateId");
            }

            if (String.IsNullOrEmpty(baseFileName))
            {
                throw new ArgumentNullException("baseFileName");
            }

            // The created name comes from the file creator and may differ from baseFileName. Any
            // failure surfaces as an exception, so the result is never false.
            createdFileName = this.mWorkspaceFileCreator.CreateFile(templateId, Path.GetFileName(baseFileName), Path.GetDirectoryName(baseFileName));
            return true;
        }

        /// <summary>
        /// Add a new dependent file to the specified parent file to the specified file, using the specified file name.
        /// </summary>
        /// <param name="parentFilePath">The file path of the parent item</param>
        /// <param name="filePath">Dependent file path</param>
        /// <returns>Returns boolean value indiciating whether the file was added</returns>
        public bool AddDependentFile(string parentFilePath, string filePath)
        {
            if (String.IsNullOrEmpty(parentFilePath))
            {
                throw new ArgumentNullException("parentFilePath");
            }

            if (String.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // Only the workspace entry is added, without any template or on-disk file creation.
            // The file is not checked for existence first, and the method always returns true.
            this.mWorkspaceService.AddDependentItem(parentFilePath, filePath, ItemType.File);
            return true;
        }

        /// <summary>
        /// Adds a new folder in the local project using the specified folder name.
        /// </summary> 
        /// <param name="folderName">The absolute path name of the folder to create</param>
        public void AddFolder(string folderName)
        {
            if (String.IsNullOrEmpty(folderName))
            {
                throw new ArgumentNullException("folderName");
            }

            // The last path segment is used whole as the folder name, so a folder path "C:\P\v1.2"
            // creates a folder named "v1.2" under "C:\P".
            this.mWorkspaceFolderCreator.CreateFolder(Path.GetFileName(folderName), Path.GetDirectoryName(folderName));
        }
    }
}

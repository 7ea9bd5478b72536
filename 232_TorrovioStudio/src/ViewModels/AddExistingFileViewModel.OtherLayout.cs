using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Windows;

using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Shared;

namespace Torrovio.Studio.ViewModels {
   /// <summary>
   /// View model for AddExistingFile View.
   /// </summary>
   public class AddExistingFileViewModel : BaseFileExistingViewModel, IDialogResultProvider<AddExistingFileResult>, IDialogInitializer {
       /// <summary>
       /// File selection dialog service.
       /// </summary>
       private readonly ISelectionDialogService mSelectionDialogService;

       /// <summary>
       /// Workspace index service.
       /// </summary>
       private readonly IWorkspaceIndexService mWorkspaceIndexService;

       /// <summary>
       /// The capabilities service.
       /// </summary>
       private readonly ICapabilitiesService mCapabilitiesService;

       /// <summary>
       /// The file naming rules service.
       /// </summary>
       private readonly IFileNamingRulesService mFileNamingRulesService;

       /// <summary>
       /// The file name validation service.
       /// </summary>
       private readonly IFileNameValidationService mFileNameValidationService;

       /// <summary>
       /// Container import file extensions.
       /// </summary>
       private IEnumerable<string> mContainerImportExtensions;

       /// <summary>
       /// Unsupported file type selected error constant.
       /// </summary>
       private const string UNSUPPORTED_FILE_TYPE = "File type is not supported.";

       /// <summary>
       /// Existing file error constant.
       /// </summary>
       private const string FILE_ALREADY_EXISTS = "New file already exists.";

       /// <summary>
       /// File information error constant.
       /// </summary>
       private const string FILE_INFO_FAILED = "Failed to retrieve file information.";

       /// <summary>New ID required constant.</summary>
       private const string ID_REQUIRED = "New ID generation required.";

       /// <summary>
       /// Parameterless constructor fills sample values only; it sets no services, so Validate and
       /// InitializeDialog cannot run on this instance.
       /// </summary>
       [ExcludeFromCodeCoverage]
       public AddExistingFileViewModel() {
           ExistingFilePath = @"C:\Path";
           NewName = "Test";
           IncludeChildFiles = true;
       }

       /// <summary>Initializes a new instance of the <see cref="AddExistingFileViewModel"/> class.</summary>
       /// <param name="commandFactory">The command factory.</param>
       /// <param name="selectionDialogService">File selection dialog service</param>
       /// <param name="workspaceService">The workspace service.</param>
       /// <param name="workspaceIndexService">Workspace index service.</param>
       /// <param name="capabilitiesService">The capabilities service</param>
       /// <param name="fileService">The file service.</param>
       /// <param name="fileNamingRulesService">File naming rules service.</param>
       /// <param name="fileNameValidationService">The file name validation service.</param>
       public AddExistingFileViewModel(ICommandFactory commandFactory, ISelectionDialogService selectionDialogService, Workspace.IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService, ICapabilitiesService capabilitiesService, IFileService fileService, IFileNamingRulesService fileNamingRulesService, IFileNameValidationService fileNameValidationService) : base(commandFactory, workspaceService, capabilitiesService, fileService) {
           mSelectionDialogService = selectionDialogService;
           mWorkspaceIndexService = workspaceIndexService;
           mCapabilitiesService = capabilitiesService;
           mFileNamingRulesService = fileNamingRulesService;
           mFileNameValidationService = fileNameValidationService;
       }

       #region IDialogResultProvider Implementation
       
       /// <summary>Gets the value that is returned from the dialog form.</summary>
       /// <value>The value that is returned from the dialog form.</value>
       public AddExistingFileResult Result { get; private set; }
       #endregion IDialogResultProvider Implementation
       
       #region IDialogInitializer Implementation

       /// <summary>Initializes the dialog control.</summary>
       /// <param name="arguments">The arguments passed from the dialog service code.</param>
       public void InitializeDialog(object arguments) {
           if (arguments == null) {
               throw new ArgumentNullException(nameof(arguments));
           }
           // The only accepted argument is a non-blank directory string; it becomes the target
           // folder for the new file.
           if (!(arguments is string directory) || String.IsNullOrWhiteSpace(directory)) {
               throw new ArgumentException("arguments value is invalid.");
           }
           Directory = directory;
           // The import extensions are loaded once per dialog and serve both as the browse filter
           // and as the allowed extension list in Validate.
           mContainerImportExtensions = GetContainerImportExtensions();
       }
       #endregion IDialogInitializer Implementation

       #region Methods

       /// <summary>Executes the browse command for File Existing.</summary>
       /// <param name="parameter">The parameter.</param>
       protected internal override void BrowseExecute(object parameter) {
           string existingFile = mSelectionDialogService.GetFileName("Select existing file", string.Empty, mContainerImportExtensions);
           // A cancelled or empty selection keeps the previous path and name unchanged.
           if (string.IsNullOrEmpty(existingFile)) { return; }
           ExistingFilePath = existingFile;
           // The new name defaults to the selected file name without extension, and
           // IncludeChildFilesVisibility is refreshed because it depends on the chosen file.
           NewName = Path.GetFileNameWithoutExtension(existingFile);
           RaisePropertyChanged(nameof(IncludeChildFilesVisibility));
       }

       /// <summary>Executes the add command.</summary>
       /// <param name="parameter">The parameter.</param>
       protected internal override void AddExecute(object parameter) {
           if (!Validate()) { return; }
           Result = new AddExistingFileResult {
               ExistingFilePath = ExistingFilePath,
               NewName = NewName,
               GenerateNewId = GenerateNewId,
               IncludeChildFiles = IncludeChildFilesVisibility == Visibility.Visible && IncludeChildFiles
           };
           CloseWindow = true;
       }

       /// <summary>
       /// Validates the model.
       /// </summary>
       /// <returns><c>true</c> if the model is valid; otherwise, <c>false</c>.</returns>
       public override bool Validate() {
           // Base validation runs first; the later checks assume it has passed.
           if(!base.Validate()) {
               return false;
           }

           // The naming rules get the name without extension, so "Flow.xaml" is checked as "Flow".
           if (!mFileNamingRulesService.IsValidName(Path.GetFileNameWithoutExtension(NewName))) {
               this.RaiseError(nameof(NewName), "Invalid name");
               return false;
           }

           if(!mFileNameValidationService.IsValidFileName(NewFilePath, Directory, out string validationMessage)) {
               this.RaiseError(nameof(NewName), validationMessage);
               return false;
           }

           // Validate new file name and extension
           if (!mContainerImportExtensions.Contains(Extension, StringComparer.OrdinalIgnoreCase)) {
               this.RaiseError(nameof(ExistingFilePath), UNSUPPORTED_FILE_TYPE);
               return false;
           }

           // Check if the file path within the same directory does not exist
           var add = mWorkspaceIndexService.GetAllFiles().Any(f => f.Path.Equals(NewFilePath, StringComparison.OrdinalIgnoreCase));
           if (add) {
               this.RaiseError(nameof(NewName), FILE_ALREADY_EXISTS);
               return false;
           }

           // Validate File path and identifier
           var fileInfo = mCapabilitiesService.GetFileInfo(ExistingFilePath);
           // A null file info stops validation here, before its Id is read below.
           if (fileInfo is null) {
               this.RaiseError(nameof(ExistingFilePath), FILE_INFO_FAILED);
               return false;
           }

           // Validate if ID is not duplicate
           var existId = mWorkspaceIndexService.GetAllFiles().Any(f => f.Id.Equals(fileInfo.Id, StringComparison.OrdinalIgnoreCase));
           // A duplicate id is allowed only when the user has chosen to generate a new one.
           if (existId && !GenerateNewId) {
               this.RaiseError(nameof(GenerateNewId), ID_REQUIRED);
               return false;
           }
           return true;
       }
       #endregion Methods
   }
}

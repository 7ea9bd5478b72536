using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Workspace.Templates;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.ViewModels { 
   /// <summary>
   /// View model for NewCustomFile View.
   ///  </summary>
   public class NewCustomFileViewModel : ModelBindableBase, IDialogResultProvider<NewFileModel>, IDialogInitializer { 
       /// <summary>
       /// Errors for invalid file name characters.
       /// </summary>
       private const string INVALID_FILE_NAME_CHARACTERS = "Invalid file name characters";

       /// <summary>File already exist error.</summary>
       private const string FILE_ALREADY_EXISTS = "File already exists";

       /// <summary>
       /// Full list of invalid characters for file names.
       /// </summary>
       private readonly string mInvalidFileName = new string(Path.GetInvalidFileNameChars());

       /// <summary>
       /// File naming rules service.
       /// </summary>
       private readonly IFileNamingRulesService mFileNamingRulesService;

       /// <summary>
       /// The file service
       /// </summary>
       private readonly IFileService mFileService;

       /// <summary>
       /// The directory service
       /// </summary>
       private readonly IDirectoryService mDirectoryService;

       /// <summary>
       /// Directory node to add the rule
       /// </summary>
       private string mDirectory;

       /// <summary>The template list.</summary>
       private CollectionViewSource mTemplates;

       /// <summary>The user selected template.</summary>
       private Studio.Workspace.Templates.TemplateModel mSelectedTemplate;

       /// <summary>The dialog close window.</summary>
       private bool mCloseWindow;

       /// <summary>The dynamic name header based on the selected template.</summary>
       private string mNameHeader;

       /// <summary>The input name.</summary>
       private string mName;
       
       /// <summary>
       /// Parameterless constructor fills Name and NameHeader with sample text only; it creates no
       /// commands, so TextChangedCommand, AddCommand and CancelCommand stay null on this instance.
       /// </summary>
       [ExcludeFromCodeCoverage]
       public NewCustomFileViewModel() {
           NameHeader = "Add Test";
           Name = "Test";
       }

       /// <summary>Initializes a new instance of the <see cref="NewCustomFileViewModel"/> class.</summary>
       /// <param name="serviceProvider">The service provider.</param>
       /// <param name="commandFactory">The command factory.</param>
       /// <param name="fileNamingRulesService">File naming rules service.</param>
       /// <param name="fileService">The file service</param>
       /// <param name="directoryService">The directory service</param>
       public NewCustomFileViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IFileNamingRulesService fileNamingRulesService, IFileService fileService, IDirectoryService directoryService) : base(serviceProvider) {
           // The services are stored for Validate, which uses the naming rules service for every
           // name and the file or directory service depending on the selected template.
           mFileNamingRulesService = fileNamingRulesService;
           mFileService = fileService;
           mDirectoryService = directoryService;

           TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
           AddCommand = commandFactory.CreateCommand(AddExecute, AddCanExecute);
           CancelCommand = commandFactory.CreateCommand(CancelExecute);
       }


       #region IDialogResultProvider Implementation
       
       /// <summary>Gets or sets the value that is returned from the dialog form.</summary>
       /// <value>The value that is returned from the dialog form.</value>
       public NewFileModel Result { get; set; }
       #endregion IDialogResultProvider Implementation

       #region IDialogInitializer Implementation
       
       /// <summary>Initializes the dialog control.</summary>
       /// <param name="arguments">The arguments passed from the dialog service code.</param>
       public void InitializeDialog(object arguments = null) {
           object[] argumentArray;
           // The dialog service must pass exactly two values: the target directory and the
           // template list, in that order. A null, a non-array or a wrong length fails here.
           if ((argumentArray = arguments as object[]) == null || argumentArray.Length != 2) {
               throw new ArgumentException($"Expected argument of {typeof(object[])} type."); 
           }
           var directoryArgument = argumentArray[0] as string;
           if (directoryArgument == null) { 
               throw new ArgumentException($"Expected argument of {typeof(string)} type."); 
           }
           var templatesArgument = argumentArray[1] as IEnumerable<TemplateModel>;
           if (templatesArgument == null) { 
               throw new ArgumentException($"Expected argument of {typeof(IEnumerable<TemplateModel>)} type."); 
           }
           // Templates are sorted by name so the list shows them alphabetically and First below
           // picks the alphabetically first template as the default.
           IOrderedEnumerable<TemplateModel> templates = templatesArgument.OrderBy(t => t.Name);
           mDirectory = directoryArgument;
           // Templates is read from mTemplates.View, so the change notification must follow the
           // assignment or the view would bind to the old null view.
           mTemplates = new CollectionViewSource { Source = templates };
           RaisePropertyChanged(nameof(Templates));
           // First throws on an empty template list; the caller must supply at least one template.
           SelectedTemplate = templates.First();
       }
       #endregion IDialogInitializer Implementation

       #region Commands

       /// <summary>Gets the text changed command.</summary>
       /// <value>The text changed command.</value>
       public ICommand TextChangedCommand { get; }

       /// <summary>Gets the add command.</summary>
       /// <value>The add command.</value>
       public ICommand AddCommand { get; }

       /// <summary>Gets the cancel command.</summary>
       /// <value>The cancel command.</value>
       public ICommand CancelCommand { get; }

       #endregion Commands

       #region Properties

       /// <summary>Gets the templates.</summary>
       /// <value>The templates.</value>
       public ICollectionView Templates => mTemplates?.View;

       /// <summary>Gets or sets the selected template.</summary>
       /// <value>The selected template.</value>
       public TemplateModel SelectedTemplate { 
           get => mSelectedTemplate; 
           set { 
               // Selecting a template overwrites whatever the user typed in Name with the template
               // name, for example selecting "Test" sets NameHeader to "Add Test" and Name to
               // "Test".
               mSelectedTemplate = value; 
               RaisePropertyChanged(nameof(SelectedTemplate)); 
               NameHeader = value != null ? "Add " + value.Name : string.Empty;
               Name = value != null ? value.Name : string.Empty;
           } 
       }

       /// <summary>Gets or sets a value indicating whether [close window].</summary>
       /// <value><c>true</c> if [close window]; otherwise, <c>false</c>.</value>
       public bool CloseWindow { 
           get => mCloseWindow; 
           set { 
               mCloseWindow = value; 
               RaisePropertyChanged(nameof(CloseWindow)); 
           } 
       }

       /// <summary>Gets or sets the name header.</summary>
       /// <value>The name header.</value>
       public string NameHeader {
           get => mNameHeader;
           set {
               mNameHeader = value;
               RaisePropertyChanged(nameof(NameHeader));
           }
       }

       /// <summary>Gets or sets the name.</summary>
       /// <value>The name.</value>
       public string Name {
           get => mName;
           set {
               mName = value;
               RaisePropertyChanged(nameof(Name));
           }
       }
       #endregion Properties
       
       #region Methods

       /// <summary>Executes the text changed.</summary>
       /// <param name="parameter">The parameter.</param>
       protected internal void TextChangedExecute(object parameter) {
           // Raising a change for AddCommand lets the view re-query the command after each edit;
           // AddCanExecute itself only checks that a template is selected.
           RaisePropertyChanged(nameof(AddCommand));
       }

       /// <summary>Determines whether the add command can execute.</summary>
       /// <param name="parameter">The parameter.</param>
       /// <returns>True if the template selected, false otherwise.</returns>
       protected internal bool AddCanExecute(object parameter) {
           return SelectedTemplate != null;
       }

       /// <summary>Executes the add.</summary>
       /// <param name="parameter">The parameter.</param>
       protected internal void AddExecute(object parameter) {
           // Validate raises the error on Name and returns false, so the dialog stays open with
           // the message shown.
           if (!Validate()) { return; }
           // The name is trimmed here as in Validate, so "  Report " is stored as "Report" and
           // matches the path that was checked for duplicates.
           Result = new NewFileModel { TemplateId = SelectedTemplate.Id, Name = Name.Trim(), Path = SelectedTemplate.Path };
           CloseWindow = true;
       }

       /// <summary>Executes the cancel.</summary>
       /// <param name="parameter">The parameter.</param>
       protected internal void CancelExecute(object parameter) {
           CloseWindow = true;
       }

       /// <summary>
       /// Validates the model.
       /// </summary>
       /// <returns><c>true</c> if the model is valid; otherwise, <c>false</c>.</returns>
       public override bool Validate() {
           // Checks run in order and stop at the first failure, so only one error is shown on Name
           // at a time.
           if (string.IsNullOrWhiteSpace(Name)) {
               this.RaiseError(nameof(Name), "Field is empty");
               return false;
           }
           if (Name.Any(c => mInvalidFileName.Contains(c))) {
               this.RaiseError(nameof(Name), INVALID_FILE_NAME_CHARACTERS);
               return false;
           }
           if (!mFileNamingRulesService.IsValidName(Name)) {
               this.RaiseError(nameof(Name), "Invalid name");
               return false;
           }
           // Templates that create a folder are checked against an existing directory of the same
           // name; others against a file that takes its extension from the template target. For
           // example Name "Flow" with target "Main.xaml" checks "Flow.xaml" in mDirectory.
           if (SelectedTemplate.MainItem.CreateFolder) {
               string newDirectory = Path.Combine(mDirectory, Name.Trim());
               if (mDirectoryService.DirectoryExists(newDirectory)) {
                   this.RaiseError(nameof(Name), FILE_ALREADY_EXISTS);
                   return false;
               }
           }
           else {
               string newFile = Path.Combine(mDirectory, Name.Trim() + Path.GetExtension(SelectedTemplate.MainItem.TargetName));
               if (mFileService.FileExists(newFile)) {
                   this.RaiseError(nameof(Name), FILE_ALREADY_EXISTS);
                   return false;
               }
           }
           // The base validation runs only after all name checks have passed.
           return base.Validate();
       }
       #endregion Methods
   }
}

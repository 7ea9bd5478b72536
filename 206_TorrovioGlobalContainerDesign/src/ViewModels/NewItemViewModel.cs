/*
 * Serves as the view model for the dialog that asks for a new folder name in a global container.
 * The dialog host must call InitializeDialog with an IGlobalContainerService before Add runs,
 * because Validate uses that service to reject names already in use. InitializeDialog also
 * proposes an unused name based on "Folder". Add validates the name and, on success, stores the
 * trimmed name in Result and sets CloseWindow. Cancel only sets CloseWindow and leaves Result as
 * it was.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.GlobalContainer.Design.Services;
using Torrovio.RaltaRix.Design;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.GlobalContainer.Design.ViewModels
{
    [Torrovio.RaltaRix.Service(typeof (NewItemViewModel), ServiceType.Transient, RaltaRix.SupportedContainers.Popup)]
    public class NewItemViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        [ExcludeFromCodeCoverage]
        public NewItemViewModel()
        {
            this.AddNewHeader = "Add New Folder";
            this.NameHeader = "New Name";
        }

        public NewItemViewModel(ICommandFactory commandFactory, INamingRulesService namingRulesService)
        {
            this.mNamingRulesService = namingRulesService;
            this.TextChangedCommand = commandFactory.CreateCommand(this.TextChangedExecute);
            this.AddCommand = commandFactory.CreateCommand(this.AddExecute);
            this.CancelCommand = commandFactory.CreateCommand(this.CancelExecute);
        }

        public void InitializeDialog(object arguments = null)
        {
            // A null argument, or one of another type, becomes null through the as cast and is
            // rejected below.
            this.mGlobalContainerService = arguments as IGlobalContainerService;

            if (this.mGlobalContainerService == null)
            {
                throw new ArgumentException($"Expected argument of {typeof(IGlobalContainerService)} type.");
            }

            this.AddNewHeader = "Add new folder";
            this.NameHeader = "Folder name";
            this.Name = this.mGlobalContainerService.GetUniqueFolderName("Folder");
        }

        public string Result { get; set; }

        public ICommand TextChangedCommand { get; }

        public ICommand AddCommand { get; }

        public ICommand CancelCommand { get; }

        public bool CloseWindow
        {
            get => this.mCloseWindow;

            set
            {
                this.mCloseWindow = value;
                this.RaisePropertyChanged(nameof(this.CloseWindow));
            }
        }

        public string AddNewHeader
        {
            get => this.mAddNewHeader;

            set
            {
                this.mAddNewHeader = value;
                this.RaisePropertyChanged(nameof(this.AddNewHeader));
            }
        }

        public string NameHeader
        {
            get => this.mNameHeader;

            set
            {
                this.mNameHeader = value;
                this.RaisePropertyChanged(nameof(this.NameHeader));
            }
        }

        public string Name
        {
            get => this.mName;

            set
            {
                this.mName = value;
                this.RaisePropertyChanged(nameof(this.Name));
            }
        }

        protected internal void TextChangedExecute(object parameter)
        {
            // Each text edit raises a change notification for AddCommand, so bound views re-read
            // the command.
            this.RaisePropertyChanged(nameof(this.AddCommand));
        }

        protected internal void AddExecute(object parameter)
        {
            if (!this.Validate())
            {
                return;
            }

            // Validate has already confirmed that Name holds non-whitespace text, so Trim runs on
            // a real string.
            this.Result = this.Name.Trim();
            this.CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            this.CloseWindow = true;
        }

        public override bool Validate()
        {
            // Checks run in order and stop at the first failure, so each call raises at most one
            // error: empty first, then naming rules, then duplicate name.
            if (string.IsNullOrWhiteSpace(this.Name))
            {
                this.RaiseError(nameof(this.Name), "Field is empty");
                return false;
            }

            // The naming rules see the untrimmed text, while the duplicate check below uses the
            // trimmed text. For example, " Data " is checked for existence as "Data", which is
            // also what AddExecute stores.
            if (!this.mNamingRulesService.IsValidName(this.Name))
            {
                this.RaiseError(nameof(this.Name), "Invalid name");
                return false;
            }

            if (this.mGlobalContainerService.ComponentNameExists(this.Name.Trim()))
            {
                this.RaiseError(nameof(this.Name), COMPONENT_NAME_EXIST);
                return false;
            }

            return true;
        }

        private bool mCloseWindow;
        private string mAddNewHeader;
        private string mNameHeader;
        private string mName;

        /// <summary>
        /// Null until InitializeDialog assigns it, and Validate dereferences it.
        /// </summary>
        protected internal IGlobalContainerService mGlobalContainerService;
        private readonly INamingRulesService mNamingRulesService;
        private const string COMPONENT_NAME_EXIST = "Component already exist.";
    }
}

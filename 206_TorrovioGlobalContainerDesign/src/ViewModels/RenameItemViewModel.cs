/*
 * Serves as the view model for the dialog that renames a global container item. InitializeDialog
 * must receive a two-element object array holding the current item name and an
 * IGlobalContainerService. It fills the header and prefills NewName with the current name. Rename
 * checks NewName for emptiness, against the naming rules service, and against existing component
 * names. It then stores the trimmed name in Result and sets CloseWindow, while Cancel only sets
 * CloseWindow.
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
    [Torrovio.RaltaRix.Service(typeof (RenameItemViewModel), ServiceType.Transient, RaltaRix.SupportedContainers.Popup)]
    public class RenameItemViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        [ExcludeFromCodeCoverage]
        public RenameItemViewModel()
        {
            this.CurrentName = "Rename Item";
            this.NewName = "New Name";
        }

        public RenameItemViewModel(ICommandFactory commandFactory, INamingRulesService namingRulesService)
        {
            this.mNamingRulesService = namingRulesService;
            this.TextChangedCommand = commandFactory.CreateCommand(this.TextChangedExecute);
            this.RenameCommand = commandFactory.CreateCommand(this.RenameExecute);
            this.CancelCommand = commandFactory.CreateCommand(this.CancelExecute);
        }

        public string Result { get; set; }

        public void InitializeDialog(object arguments = null)
        {
            // A null argument, a non-array argument, or an array whose length is not two fails
            // here, before any field is set.
            var args = arguments as object[];
            if (args == null || args.Length != 2)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type with a length of 2");
            }

            var itemName = args[0] as string;
            // An empty string is rejected just like a non-string first element.
            if (string.IsNullOrEmpty(itemName))
            {
                throw new ArgumentException($"First argument of {typeof(object[])} expected to be of type {typeof(string)}.");
            }

            this.mGlobalContainerService = args[1] as IGlobalContainerService;
            if (this.mGlobalContainerService == null)
            {
                throw new ArgumentException($"Second argument of {typeof(object[])} expected to be of type {typeof(IGlobalContainerService)}.");
            }

            // The CurrentName setter trims the header. For example, an item name of "Chart1 "
            // gives "Rename Chart1", while NewName keeps "Chart1 " until RenameExecute trims it.
            this.CurrentName = "Rename " + itemName;
            this.NewName = itemName;
        }

        public ICommand TextChangedCommand { get; }

        public ICommand RenameCommand { get; }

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

        public string CurrentName
        {
            get => this.mCurrentName;

            set
            {
                // Null stays null because of the null-conditional; any other value is stored
                // trimmed.
                this.mCurrentName = value?.Trim();
                this.RaisePropertyChanged(nameof(this.CurrentName));
            }
        }

        public string NewName
        {
            get => this.mNewName;

            set
            {
                this.mNewName = value;
                this.RaisePropertyChanged(nameof(this.NewName));
            }
        }

        protected internal void TextChangedExecute(object parameter)
        {
            // Each text edit raises a change notification for RenameCommand, so bound views
            // re-read the command.
            this.RaisePropertyChanged(nameof(this.RenameCommand));
        }

        protected internal void RenameExecute(object parameter)
        {
            if (!this.Validate())
            {
                return;
            }

            // Validate has already ensured that NewName is non-whitespace, so the trimmed result
            // is never empty.
            this.Result = this.NewName.Trim();
            this.CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            this.CloseWindow = true;
        }

        public override bool Validate()
        {
            if (string.IsNullOrWhiteSpace(this.NewName))
            {
                this.RaiseError(nameof(this.NewName), "Field is empty");
                return false;
            }

            if (!this.mNamingRulesService.IsValidName(this.NewName))
            {
                this.RaiseError(nameof(this.NewName), "Invalid name");
                return false;
            }

            // The current name is not excluded here, so keeping the name unchanged is rejected
            // whenever ComponentNameExists counts the item itself.
            if (this.mGlobalContainerService.ComponentNameExists(this.NewName.Trim()))
            {
                this.RaiseError(nameof(this.NewName), COMPONENT_NAME_EXIST);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null until InitializeDialog assigns it, and Validate dereferences it.
        /// </summary>
        protected internal IGlobalContainerService mGlobalContainerService;

        private readonly INamingRulesService mNamingRulesService;
        private bool mCloseWindow;
        private string mNewName;
        private string mCurrentName;
        private const string COMPONENT_NAME_EXIST = "Component already exist.";
    }
}

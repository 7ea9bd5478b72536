/*
 * Backs a dialog that asks for the name of a new property or event. InitializeDialog must be given
 * an InterfaceMemberArgsModel first; it sets the header and field label from the owner kind and
 * member type and stores the owner id. Add checks the trimmed name for emptiness and then with the
 * injected validator against the owner id. On success it stores the name in Result and sets
 * CloseWindow. Cancel clears Result and also closes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Container.Design.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Container.Design.ViewModels
{
    [Service(typeof(CreateInterfaceMemberViewModel), ServiceType.Dialog, SupportedContainers.VisualStudio)]
    public class CreateInterfaceMemberViewModel : ModelBindableBase, IDialogResultProvider<string>,
        IDialogInitializer
    {
        #region Instance variables

        private readonly IInterfaceMemberNameValidator mInterfaceMemberNameValidator;

        /// <summary>
        /// Both commands set this to true; nothing here sets it back to false.
        /// </summary>
        private bool mCloseWindow;
        private string mHeader;
        private string mFieldName;
        private string mMemberName;
        /// <summary>
        /// Assigned only by InitializeDialog; Validate passes its string form to the name
        /// validator.
        /// </summary>
        private global::RaltaRix.Design.ComponentIdentity mOwnerId;

        #endregion

        #region Constructors

        /// <summary>
        /// Fills in preset texts only; the commands and the validator stay unset.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public CreateInterfaceMemberViewModel()
        {
            Header = "Add new application property";
            FieldName = "Application property name";
            MemberName = "propertyName";
        }
        public CreateInterfaceMemberViewModel(
            ICommandFactory commandFactory,
            IInterfaceMemberNameValidator interfaceMemberNameValidator)
        {
            mInterfaceMemberNameValidator = interfaceMemberNameValidator;
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            AddCommand = commandFactory.CreateCommand(AddExecute);
        }

        #endregion

        #region Public Methods

        public void InitializeDialog(object arguments = null)
        {
            // A null argument and an argument of the wrong type both throw before any text is
            // changed.
            if (arguments == null)
                throw new ArgumentNullException(nameof(arguments));
            var args = arguments as InterfaceMemberArgsModel;
            if (args == null)
                throw new ArgumentException($"Argument of {typeof(InterfaceMemberArgsModel)} is expected.");
            // Adapter owners give "Application" and every other kind gives "Utility". An adapter
            // with an event gives the header "Add new application event" and the label
            // "Application event name".
            var ownerKind = args.OwnerKind == DesignComponentKind.Adapter ? "Application" : "Utility";
            switch (args.InterfaceMemberType)
            {
                case InterfaceMemberType.Property:
                    {
                        Header = "Add new " + ownerKind.ToLower() + " property";
                        FieldName = ownerKind + " property name";
                        break;
                    }
                case InterfaceMemberType.Event:
                    {
                        Header = "Add new " + ownerKind.ToLower() + " event";
                        FieldName = ownerKind + " event name";
                        break;
                    }
                default:
                    {
                        // Other member types throw before mOwnerId is assigned.
                        throw new ArgumentOutOfRangeException(nameof(args.InterfaceMemberType));
                    }
            }
            mOwnerId = args.OwnerId;
        }

        /// <summary>
        /// Stays null until Add succeeds; Cancel sets it back to null.
        /// </summary>
        public string Result { get; set; }

        #endregion

        #region Properties

        public string Header
        {
            get { return mHeader; }
            set
            {
                mHeader = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        public string FieldName
        {
            get { return mFieldName; }
            set
            {
                mFieldName = value;
                RaisePropertyChanged(nameof(FieldName));
            }
        }

        /// <summary>
        /// Cancel command to Create new Property/Event
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Add command to Create new Property/Event
        /// </summary>
        public ICommand AddCommand { get; }

        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public string MemberName
        {
            get { return mMemberName; }
            set
            {
                // Trims surrounding whitespace, so "  foo " is stored as "foo", while null stays
                // null.
                mMemberName = value?.Trim();
                RaisePropertyChanged(nameof(MemberName));
            }
        }

        #endregion

        #region Command Execution Methods

        protected internal void CancelExecute(object parameter)
        {
            Result = null;
            CloseWindow = true;
        }

        protected internal void AddExecute(object parameter)
        {
            // When validation fails the dialog stays open and Result is left unchanged.
            if (!Validate())
                return;
            Result = MemberName;
            CloseWindow = true;
        }
        #endregion

        public override bool Validate()
        {
            // The empty check comes first, so the validator never sees a blank name; every error
            // is attached to MemberName.
            if (string.IsNullOrWhiteSpace(MemberName))
            {
                this.RaiseError(nameof(MemberName), "Field is empty");
                return false;
            }
            // The owner id is passed as a string together with the trimmed name, and the
            // validator's error text is shown unchanged.
            if (!mInterfaceMemberNameValidator.IsValidMemberName(mOwnerId.ToString(), MemberName,
                    out string validationError))
            {
                this.RaiseError(nameof(MemberName), validationError);
                return false;
            }

            // Runs the base validation only after both name checks have passed.
            return base.Validate();
        }
    }
}

/*
 * View model for the dialog that creates a new query parameter or renames and retypes an existing
 * one. The host must call InitializeDialog with the owning query and an optional parameter before
 * the user submits, because validation reads both. SubmitExecute runs Validate, puts the outcome
 * in Result, and sets CloseWindow so the view can close. CancelExecute closes with a null Result.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Windows;
using RaltaRix;
using Torrovio.RaltaRix;
using Torrovio.Applications.Design.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.Studio.Shared;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Applications.Design.ViewModels
{
    [Service(typeof(InputParameterViewModel), ServiceType.Transient, SupportedContainers.Winforms)]
    public class InputParameterViewModel : ModelBindableBase, IDialogResultProvider<ControlQueryParameterModel>, IDialogInitializer
    {
		private readonly IFileNamingRulesService mFileNamingRulesService;
		private QueryModel mQueryModel;
		/// <summary>
		/// Null when the dialog is creating a parameter. When set, it is the caller's own object,
		/// and Submit changes it in place.
		/// </summary>
		private ControlQueryParameterModel mEditingParameter;
        private bool mCloseWindow;
        private QueryParameterType mParameterType;
        private string mParameterName;

	    /// <summary>
	    /// Only the first character is checked, so "1abc" fails here while "a-b" passes and is
	    /// rejected by the next pattern.
	    /// </summary>
	    private const string LETTER_OR_UNDERSCORE = "^[a-zA-Z_]";
	    private const string LETTER_NUMBER_UNDERSCORE = "^[a-zA-Z_][a-zA-Z0-9_]*$";

        /// <summary>
        /// Null after cancel. After submit it is either the edited instance or a new model.
        /// </summary>
        public ControlQueryParameterModel Result { get; protected internal set; }

        #region Properties

        /// <summary>
        /// Set to true after submit or cancel to tell the bound view to close.
        /// </summary>
        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public string ParameterName
        {
            get => mParameterName;
            set
            {
                mParameterName = value;
                RaisePropertyChanged(nameof(ParameterName));
            }
        }

        public QueryParameterType ParameterType
        {
            get => mParameterType;
            set
            {
                mParameterType = value;
                RaisePropertyChanged(nameof(ParameterType));
            }
        }

        public QueryParameterType[] ParameterTypeOptions { get; }

        #endregion

        #region Commands

        public ICommand SubmitCommand { get; }

        public ICommand CancelCommand { get; }

        #endregion

        #region ctors

        /// <summary>
        /// Leaves the commands and the naming service null, so Validate and the commands cannot run
        /// on this instance.
        /// </summary>
        [ExcludeFromCodeCoverage] // only used in designer
        public InputParameterViewModel()
	    {
	        ParameterName = "param1";
	        ParameterType = QueryParameterType.Normal;
	    }

	    public InputParameterViewModel(ICommandFactory commandFactory, IFileNamingRulesService fileNamingRulesService)
	    {
		    mFileNamingRulesService = fileNamingRulesService;
		    SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
		    CancelCommand = commandFactory.CreateCommand(CancelExecute);

		    ParameterTypeOptions = new[]{QueryParameterType.Normal, QueryParameterType.Locator};
	    }
        #endregion

        #region Set Arguments

        /// <summary>
        /// Expects an object[] of exactly two items: the QueryModel that owns the parameters, and
        /// then either the ControlQueryParameterModel to edit or anything else for create mode.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is object[] args) || args.Length != 2)
            {
        		throw new ArgumentException($"Expected argument of {typeof(object[])} type with a length of 2");
            }

	        if (!(args[0] is QueryModel queryModel))
	        {
		        throw new ArgumentException($"First argument is expected to be of type {typeof(QueryModel)}.");
	        }
			mQueryModel = queryModel;
			
            // A null or non-parameter second item is allowed and keeps the dialog in create mode,
            // with the default name and type.
            var editingParameter = args[1] as ControlQueryParameterModel;
            if (editingParameter == null)
            {
                return;
            }

            mEditingParameter = editingParameter;
            ParameterName = mEditingParameter.Name;
            ParameterType = mEditingParameter.Type;
        }
        #endregion

        #region Methods

        protected internal void SubmitExecute(object parameter)
        {
            if (!Validate())
            {
                return;
            }

            // Editing writes the values back into the existing object, so the query's parameter
            // list sees the change even before the caller reads Result.
            if (mEditingParameter != null)
            {
				mEditingParameter.Name = ParameterName;
				mEditingParameter.Type = ParameterType;
                Result = mEditingParameter;
            }
            else
            {
                Result = new ControlQueryParameterModel { Name = ParameterName, Type = ParameterType };
            }

            CloseWindow = true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so only one error is raised on
        /// ParameterName at a time.
        /// </summary>
        public override bool Validate()
        {
            // Check that a non-whitespace name was given
            if (string.IsNullOrWhiteSpace(ParameterName))
            {
                this.RaiseError(nameof(ParameterName), "You must enter a name for the parameter.");
                return false;
            }

	        // The naming service and the space test run before the regex checks, so a name such as
	        // "my param" gets the generic "Invalid name" message.
	        if (!mFileNamingRulesService.IsValidName(ParameterName) || ParameterName.Contains(" "))
	        {
		        this.RaiseError(nameof(ParameterName), "Invalid name");
		        return false;
	        }

            // Check that the name begins with a letter or underscore
            if (!Regex.IsMatch(ParameterName, LETTER_OR_UNDERSCORE))
            {
                this.RaiseError(nameof(ParameterName), "Parameter name must start with a letter or underscore.");
                return false;
            }
            
            // Check that the name does not contain invalid characters
            if (!Regex.IsMatch(ParameterName, LETTER_NUMBER_UNDERSCORE))
            {
	            this.RaiseError(nameof(ParameterName), "Parameter name must only include letters, numbers, or underscores.");
	            return false;
            }

	        if (ParameterName.EqualsIgnoreCase("waitTimeout"))
	        {
		        this.RaiseError(nameof(ParameterName), "'waitTimeout' is a reserved word.");
		        return false;
	        }

            // Check that name is not taken by another parameter
            if (mQueryModel.Parameters.Any(p => !ReferenceEquals(p, mEditingParameter) && p.Name.EqualsIgnoreCase(ParameterName)))
            {
                this.RaiseError(nameof(ParameterName), "This name is already in use.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears Result so the caller can tell a cancel from a submit.
        /// </summary>
        protected internal void CancelExecute(object parameter)
        {
            Result = null;
			CloseWindow = true;
        }
        #endregion
    }
}

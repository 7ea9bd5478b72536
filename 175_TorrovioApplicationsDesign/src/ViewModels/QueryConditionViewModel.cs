/*
 * Edits one query condition in a modal dialog and returns it as a new ControlQueryConditionModel.
 * InitializeDialog must run first: it takes a QueryModel and an optional existing condition, and
 * copies that condition's fields into the bindable properties. UpdateRelationships then fills the
 * operator list for the chosen return type. Commands from the view refresh operators, copy the
 * selected control's name, or add a parameter through a nested dialog. Submit validates, builds
 * Result and sets CloseWindow, while Cancel only sets CloseWindow, so Result stays unset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Applications.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Applications.Design.ViewModels
{
    /// <summary>
    /// View Model for Query Condition Window 
    /// </summary>
    [Service(typeof(QueryConditionViewModel))]
    public class QueryConditionViewModel : ModelBindableBase, IDialogResultProvider<ControlQueryConditionModel>, IDialogInitializer
    {
        /// <summary>
        /// Error texts that Validate passes to RaiseError; only the first failing check raises one.
        /// </summary>
        public const string CONTROL_NOT_SELECTED = "Control is not selected";
        public const string PARAMETER_NOT_SELECTED = "Parameter in 'Value' field is not selected";
        public const string CONSTANT_NOT_VALID = "Constant in 'Value' field is not valid";

        /// <summary>
        /// The dialog, window and DI services serve only CreateParameterExecute, the operator and
        /// return-type services serve UpdateRelationships, and the control service serves
        /// InitializeDialog.
        /// </summary>
        private readonly IDialogService mDialogService;
        private readonly ICompareOperatorProvider mCompareOperatorProvider;
        private readonly IPropertyReturnTypeService mPropertyReturnTypeService;
        private readonly IControlModelService mControlModelService;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IDIProvider mDiProvider;

        private ControlModel mSelectedControl;
        private ValueSource mValueSource;
        private PropertyType mPropertyType;
        private PropertyReturnType mPropertyReturnType;
        private object mConstantValue;
        private bool mIgnoreCase;
        private bool mCloseWindow;
        private string mControlName;
        private CompareOperator mRelationship;
        private string mParameterName;

        /// <summary>
        /// Always the same instance in the DI-built view model, because UpdateRelationships clears
        /// and refills it in place rather than replacing it.
        /// </summary>
        public ObservableCollection<ICompareOperator> Relationships { get; } = new ObservableCollection<ICompareOperator>();

        [ExcludeFromCodeCoverage] // This constructor is used for design mode only.
        public QueryConditionViewModel()
        {
            // In this constructor the services and commands stay null, so only sample display data
            // is available.
            Relationships = new ObservableCollection<ICompareOperator>
            {
                new IsEqualCompareOperator(),
                new IsNotEqualCompareOperator()
            };
            Parameters = new ObservableCollection<ControlQueryParameterModel>
            {
                new ControlQueryParameterModel { Name = "param1", Type= QueryParameterType.Constant },
            };
            ControlQueryConditionModel controlQueryConditionModel = new ControlQueryConditionModel
            {
                ControlId = "testId1",
                ControlName = "testControl",
                IgnoreCase = true,
                PropertyType = PropertyType.AllFields,
                PropertyReturnType = PropertyReturnType.String,
                Relationship = Relationships.First().Id,
                ValueSource = ValueSource.Constant,
                Value = this.Parameters.FirstOrDefault()
            };
        }

        /// <summary>
        /// QueryModel stays null until InitializeDialog runs, so the command methods that read it
        /// need that call first.
        /// </summary>
        public QueryConditionViewModel(ICommandFactory commandFactory,
            IDialogService dialogService,
            ICompareOperatorProvider compareOperatorProvider,
            IPropertyReturnTypeService propertyReturnTypeService,
            IControlModelService controlModelService,
            IWindowManagementService windowManagementService,
            IDIProvider diProvider)
        {
            mDialogService = dialogService;
            mCompareOperatorProvider = compareOperatorProvider;
            mPropertyReturnTypeService = propertyReturnTypeService;
            mControlModelService = controlModelService;
            mWindowManagementService = windowManagementService;
            mDiProvider = diProvider;

            SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            ReturnTypeSelectionChangedCommand = commandFactory.CreateCommand(ReturnTypeSelectionChangedExecute);
            CreateParameterCommand = commandFactory.CreateCommand(CreateParameterExecute);
            FieldSelectionChangedCommand = commandFactory.CreateCommand(FieldSelectionChangedExecute);
        }

        /// <summary>
        /// Rebuilt by InitializeDialog over a collection that holds only the query's root control
        /// model.
        /// </summary>
        public ICollectionView ControlCollectionView { get; private set; }

        /// <summary>
        /// Shares its instance with QueryModel.Parameters, so a parameter added by
        /// CreateParameterExecute appears here without copying.
        /// </summary>
        public ICollection<ControlQueryParameterModel> Parameters { get; private set; }

        public QueryModel QueryModel { get; private set; }

        /// <summary>
        /// Filled from SelectedControl by FieldSelectionChangedExecute; Validate rejects a blank
        /// name.
        /// </summary>
        public string ControlName
        {
            get => mControlName;
            set
            {
                mControlName = value;
                RaisePropertyChanged(nameof(ControlName));
            }
        }

        public PropertyType PropertyType
        {
            get => mPropertyType;
            set
            {
                mPropertyType = value;
                RaisePropertyChanged(nameof(PropertyType));
            }
        }

        public PropertyReturnType PropertyReturnType
        {
            get => mPropertyReturnType;
            set
            {
                mPropertyReturnType = value;
                RaisePropertyChanged(nameof(PropertyReturnType));
            }
        }

        /// <summary>
        /// Holds the Id of one entry in Relationships, chosen by UpdateRelationships.
        /// </summary>
        public CompareOperator Relationship
        {
            get => mRelationship;
            set
            {
                mRelationship = value;
                RaisePropertyChanged(nameof(Relationship));
            }
        }

        public ValueSource ValueSource
        {
            get => mValueSource;
            set
            {
                mValueSource = value;
                RaisePropertyChanged(nameof(ValueSource));
            }
        }

        public bool IgnoreCase
        {
            get => mIgnoreCase;
            set
            {
                mIgnoreCase = value;
                RaisePropertyChanged(nameof(IgnoreCase));
            }
        }

        /// <summary>
        /// Read only when ValueSource is Constant; for a Numeric return type it must parse as a
        /// decimal.
        /// </summary>
        public object ConstantValue
        {
            get => mConstantValue;
            set
            {
                mConstantValue = value;
                RaisePropertyChanged(nameof(ConstantValue));
            }
        }

        /// <summary>
        /// Read only when ValueSource is Parameter; CreateParameterExecute sets it to a newly
        /// created parameter.
        /// </summary>
        public string ParameterName
        {
            get => mParameterName;
            set
            {
                mParameterName = value;
                RaisePropertyChanged(nameof(ParameterName));
            }
        }


        /// <summary>
        /// Set only to true, by both submit and cancel, to signal that the dialog is finished.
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

        public ControlModel SelectedControl
        {
            get => mSelectedControl;
            set
            {
                mSelectedControl = value;
                RaisePropertyChanged(nameof(SelectedControl));
            }
        }

        /// <summary>
        /// Not raised by the PropertyReturnType setter; UpdateRelationships raises it after the
        /// return type changes.
        /// </summary>
        public bool IsIgnoreCaseVisible => PropertyReturnType == PropertyReturnType.String;

        public ICommand SubmitCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand ReturnTypeSelectionChangedCommand { get; }

        public ICommand CreateParameterCommand { get; }

        public ICommand FieldSelectionChangedCommand { get; }

        protected internal void SubmitExecute(object parameter)
        {
            // ControlName can be non-blank while no control is selected, for example when a
            // condition is loaded with a name but a blank ControlId, so both checks are needed
            // before CompId is read.
            if (!Validate() || SelectedControl == null)
            {
                return;
            }

            // Id counts from the existing conditions, so two conditions give Id 3. IgnoreCase is
            // forced false for non-string types, and GetValue converts numeric text.
            ControlQueryConditionModel controlQueryConditionModel = new ControlQueryConditionModel
            {
                Id = QueryModel.Conditions.Count + 1,
                ControlId = SelectedControl.CompId,
                ControlName = ControlName,
                IgnoreCase = IsIgnoreCaseVisible && IgnoreCase,
                PropertyType = PropertyType,
                PropertyReturnType = PropertyReturnType,
                Relationship = Relationship,
                ValueSource = ValueSource,
                Value = GetValue()
            };
            Result = controlQueryConditionModel;
            CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            CloseWindow = true;
        }

        protected internal void ReturnTypeSelectionChangedExecute(object parameter)
        {
            UpdateRelationships();
        }

        protected internal void FieldSelectionChangedExecute(object parameter)
        {
            // Requires SelectedControl to be set; the name is copied so that Validate and submit
            // see it.
            ControlName = SelectedControl.ComponentName;
        }

        protected internal void CreateParameterExecute(object parameter)
        {
            IDictionary<string, object> extraParams = new Dictionary<string, object>();
            // Opens InputParameterWindow over the top-most QueryConditionWindow, passing a
            // two-element array of the query and null, plus an empty extra-parameter dictionary.
            ControlQueryParameterModel parameterModel = mDialogService.ShowDialog<InputParameterWindow, ControlQueryParameterModel>(mWindowManagementService.GetTopMostWindow<QueryConditionWindow>(), mDiProvider, new object[] { QueryModel, null }, extraParams);
            // A null result means no parameter was created, so nothing changes.
            if (parameterModel == null)
            {
                return;
            }
            // Adding to QueryModel.Parameters also updates Parameters, and the new parameter
            // becomes the selected value.
            QueryModel.Parameters.Add(parameterModel);
            ParameterName = parameterModel.Name;
        }

        /// <summary>
        /// Stays null unless SubmitExecute passes validation.
        /// </summary>
        public ControlQueryConditionModel Result
        {
            get;
            protected internal set;
        }

        public void InitializeDialog(object arguments = null)
        {
            // The argument must be a two-element object array: a required QueryModel, then either
            // a condition to edit or anything else for a new condition.
            object[] objArray = arguments as object[];
            if (objArray == null || objArray.Length != 2)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type with a length of 2");
            }

            QueryModel queryModel = objArray[0] as QueryModel;
            if (queryModel == null)
            {
                throw new ArgumentException($"First argument of {typeof(object[])} expected to be of type {typeof(QueryModel)}.");
            }
            QueryModel = queryModel;
            Parameters = QueryModel.Parameters;

            // When the second element is not a condition, a blank condition is used, so all fields
            // get their default values.
            if (!(objArray[1] is ControlQueryConditionModel controlQueryConditionModel))
            {
                controlQueryConditionModel = new ControlQueryConditionModel();
            }

            // On the first call ControlCollectionView is null, and a using over null is allowed.
            // On later calls the old view defers refreshing while the new view is built.
            using (ControlCollectionView?.DeferRefresh())
            {
                SortedObservableCollection<ControlModel> temp = new SortedObservableCollection<ControlModel>();
                temp.Add(QueryModel.ControlModel);
                ControlCollectionView = new DisposableCollectionView(temp);
            }

            // The control is looked up by id under the query's root control; a blank id leaves
            // SelectedControl as it was.
            if (!String.IsNullOrWhiteSpace(controlQueryConditionModel.ControlId))
            {
                SelectedControl = mControlModelService.GetControlModel(QueryModel.ControlModel, controlQueryConditionModel.ControlId);
            }

            ControlName = controlQueryConditionModel.ControlName;
            PropertyType = controlQueryConditionModel.PropertyType;
            PropertyReturnType = controlQueryConditionModel.PropertyReturnType;
            // Must follow the PropertyReturnType assignment so that IsIgnoreCaseVisible reflects
            // the loaded type.
            IgnoreCase = IsIgnoreCaseVisible && controlQueryConditionModel.IgnoreCase;
            ValueSource = controlQueryConditionModel.ValueSource;
            // Must follow the PropertyReturnType assignment because the operators depend on it.
            // Passing the condition keeps its stored relationship when that relationship is
            // offered.
            UpdateRelationships(controlQueryConditionModel);
            if (ValueSource == ValueSource.Constant)
            {
                ConstantValue = controlQueryConditionModel.Value;
            }
            else if (ValueSource == ValueSource.Parameter)
            {
                // For a Parameter source the condition's Value must be non-null, because ToString
                // is called on it.
                ParameterName = controlQueryConditionModel.Value.ToString();
            }
            // These two properties have private setters that raise nothing, so the change is
            // announced here.
            RaisePropertyChanged(nameof(Parameters));
            RaisePropertyChanged(nameof(ControlCollectionView));
        }

        /// <summary>
        /// Clears earlier errors, then stops at the first failed check, so at most one error is
        /// shown at a time.
        /// </summary>
        public override bool Validate()
        {
            ClearErrors();
            if (String.IsNullOrWhiteSpace(ControlName))
            {
                RaiseError(nameof(ControlName), CONTROL_NOT_SELECTED);
                return false;
            }

            if (ValueSource == ValueSource.Parameter && String.IsNullOrWhiteSpace(ParameterName))
            {
                RaiseError(nameof(ParameterName), PARAMETER_NOT_SELECTED);
                return false;
            }

            // A null constant for a Numeric return type fails here; a null constant for a String
            // return type passes and later becomes an empty string in GetValue.
            if (PropertyReturnType == PropertyReturnType.Numeric && ValueSource == ValueSource.Constant && ConstantValue == null)
            {
                RaiseError(nameof(ParameterName), CONSTANT_NOT_VALID);
                return false;
            }

            // The constant's text form must parse with Decimal.TryParse, so "12.5" passes and
            // "abc" fails.
            if (ValueSource == ValueSource.Constant && PropertyReturnType == PropertyReturnType.Numeric && ConstantValue != null && !Decimal.TryParse(ConstantValue.ToString(), out _))
            {
                RaiseError(nameof(ConstantValue), CONSTANT_NOT_VALID);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the return type to a CLR type. A null type leaves the list and Relationship
        /// untouched, and an empty operator list returns before any notification is raised.
        /// </summary>
        private void UpdateRelationships(ControlQueryConditionModel controlQueryConditionModel = null)
        {
            Type valueType = mPropertyReturnTypeService.GetReturnType(PropertyReturnType);
            if (valueType == null)
            {
                return;
            }

            IEnumerable<ICompareOperator> compareOperators = mCompareOperatorProvider.GetOperators(valueType);
            Relationships.Clear();
            Relationships.AddRange(compareOperators);
            if (Relationships.Any() == false)
            {
                return;
            }

            // For a new condition the choice is IsEqual, else the first operator. For an edited
            // condition it is the stored relationship, else the first operator, even when IsEqual
            // is offered.
            ICompareOperator valueType1 = null;
            if (controlQueryConditionModel == null)
            {
                valueType1 = Relationships.FirstOrDefault(r => r.Id == CompareOperator.IsEqual) ?? Relationships.FirstOrDefault();
            }
            else
            {
                valueType1 = Relationships.FirstOrDefault(r => r.Id == controlQueryConditionModel.Relationship) ?? Relationships.FirstOrDefault();
            }
            if (valueType1 != null)
            {
                Relationship = valueType1.Id;
            }

            // Raised here because Relationships is filled in place and IsIgnoreCaseVisible depends
            // on PropertyReturnType.
            RaisePropertyChanged(nameof(Relationship));
            RaisePropertyChanged(nameof(Relationships));
            RaisePropertyChanged(nameof(IsIgnoreCaseVisible));
        }

        /// <summary>
        /// Picks the constant or the parameter name according to ValueSource, then turns null into
        /// an empty string for String types.
        /// </summary>
        private object GetValue()
        {
            var value = ValueSource == ValueSource.Constant ? ConstantValue : ParameterName;
            if (value == null && PropertyReturnType == PropertyReturnType.String)
            {
                return string.Empty;
            }

            // Only string values are parsed, so a constant that is already non-string fails
            // TryParse and is returned unchanged; "42" with a Numeric type becomes the decimal 42.
            if (value != null && PropertyReturnType == PropertyReturnType.Numeric && Decimal.TryParse(value as string, out Decimal result))
            {
                return result;
            }

            return value;
        }
    }
}

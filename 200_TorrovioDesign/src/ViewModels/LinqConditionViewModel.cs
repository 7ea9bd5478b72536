/*
 * Backs a dialog that edits one LINQ query condition: a property of the queried type, a compare
 * operator, and either a constant value or the name of a query parameter. InitializeDialog must
 * run first; it takes the query model, the property tree view and an optional existing condition.
 * LoadConditionModel then rebuilds the operator list for the selected property's type and creates
 * a one-parameter method descriptor whose slot 0 holds the constant being edited. Submitting
 * validates, builds Result from the dialog state and sets CloseWindow. Expanding a tree node loads
 * that node's sub-properties lazily, one level at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using RaltaRix;
using RaltaRix.TypeManagement;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
using Torrovio.Design.Services;
using Torrovio.Design.UI.Windows;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI;
using DynamicMethodInfo = RaltaRix.DynamicMembers.DynamicMethodInfo;
using DynamicParameterInfo = RaltaRix.DynamicMembers.DynamicParameterInfo;

namespace Torrovio.Design.ViewModels
{
    /// <summary>View Model for LINQ Condition window</summary>
    [Service(typeof(LinqConditionViewModel), ServiceType.Dialog, SupportedContainers.Studio)]
    public class LinqConditionViewModel : ModelBindableBase, IDialogResultProvider<LinqConditionModel>, IDialogInitializer
    {
        /// <summary>
        /// Supplies the operators allowed for a given property type; LoadConditionModel is the only
        /// consumer.
        /// </summary>
        private readonly ICompareOperatorProvider mCompareOperatorProvider;
        private readonly IMethodDescriptorFactory mMethodDescriptorFactory;
        private readonly IDialogService mDialogService;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IDIProvider mDIProvider;
        private ValueSource mValueSource;
        private bool mCloseWindow;
        private CompareOperator mRelationship;
        private string? mParameterName;
        /// <summary>
        /// Assigned in InitializeDialog; LoadConditionModel still checks it for null before using
        /// it.
        /// </summary>
        private SubPropertyItemModel mField = default!;
        /// <summary>
        /// Seeds descriptor slot 0 in LoadConditionModel; the submitted constant is read back from
        /// the descriptor, not from this field.
        /// </summary>
        private object mExpectedValue = default!;
        private IMethodDescriptor? mSelectedFieldDescriptor;

        /// <summary>Indicates that no property is selected.</summary>
        public const string CONTROL_NOT_SELECTED = "Control is not selected";

        /// <summary>Indicates that no parameter is selected.</summary>
        public const string PARAMETER_NOT_SELECTED = "Parameter in 'Value' field is not selected";

        /// <summary>Indicates that the constant value is not valid.</summary>
        public const string CONSTANT_NOT_VALID = "Constant in 'Value' field is not valid";

        /// <summary>
        /// Used both as the dynamic method name and as the name of its single parameter in
        /// GetMethodDescriptor.
        /// </summary>
        private const string VALUE_FIELD_NAME = "Value";

        /// <summary>Available list of operators.</summary>
        public ObservableCollection<ICompareOperator> Relationships { get; set; } = new();

        /// <summary>Parameter-less constructor is currently used for tests.</summary>
        [ExcludeFromCodeCoverage]
        public LinqConditionViewModel()
        {
            // This constructor sets no services or commands, so only the operator list and
            // Relationship are initialized.
            this.Relationships = new ObservableCollection<ICompareOperator>
            {
                new IsEqualCompareOperator(),
                new IsNotEqualCompareOperator()
            };
            // Defaults to the first entry, the equality operator.
            this.Relationship = this.Relationships.First().Id;
        }

        /// <summary>Constructor for LinqConditionViewModel. Specified operators are passed here as args to minimize
        /// dependencies and make it easier to test.</summary>
        public LinqConditionViewModel(ICommandFactory commandFactory,
                                      ICompareOperatorProvider compareOperatorProvider,
                                      IMethodDescriptorFactory methodDescriptorFactory,
                                      IDialogService dialogService,
                                      IWindowManagementService windowManagementService,
                                      IDIProvider dIProvider)
        {
            mCompareOperatorProvider = compareOperatorProvider;
            mMethodDescriptorFactory = methodDescriptorFactory;
            mDialogService = dialogService;
            mWindowManagementService = windowManagementService;
            mDIProvider = dIProvider;

            // Each command forwards to the matching protected handler below.
            this.SubmitCommand = commandFactory.CreateCommand(this.SubmitExecute);
            this.CancelCommand = commandFactory.CreateCommand(this.CancelExecute);
            this.ErrorCommand = commandFactory.CreateCommand(this.ErrorExecute);
            this.CreateParameterCommand = commandFactory.CreateCommand(this.CreateParameterExecute);
            this.FieldSelectionChangedCommand = commandFactory.CreateCommand(this.FieldSelectionChangedExecute);
            this.PropertyPreviewExpandedCommand = commandFactory.CreateCommand(this.PropertyPreviewExpandedExecute);
        }

        /// <summary>Result.</summary>
        public LinqConditionModel? Result { get; protected internal set; }

        /// <summary>DialogInitializer</summary>
        public void InitializeDialog(object? arguments = null)
        {
            // Expected layout: [0] QueryConditionBuilderModel, [1] ICollectionView of properties,
            // [2] an existing LinqConditionModel, or any other value (such as null) for a new
            // condition.
            if (arguments is not object[] argsArray || argsArray.Length != 3)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type with a length of 3");
            }

            if (argsArray[0] is not QueryConditionBuilderModel queryModel)
            {
                throw new ArgumentException($"First argument of {typeof(object[])} expected to be of type {typeof(QueryConditionBuilderModel)}.");
            }

            if (argsArray[1] is not ICollectionView properties)
            {
                throw new ArgumentException($"Second argument of {typeof(object[])} expected to be of type {typeof(ICollectionView)}.");
            }

            this.QueryModel = queryModel;
            // Wraps QueryModel.Parameters, the same list CreateParameterExecute adds new
            // parameters to.
            this.Parameters = new DisposableCollectionView(this.QueryModel.Parameters);
            this.Properties = properties;

            // Editing an existing condition restores its state; ExpectedValue holds either a
            // constant or a parameter name depending on ValueSource, mirroring GetValue.
            if (argsArray[2] is LinqConditionModel conditionModel)
            {
                this.Field = conditionModel.Field;
                this.Relationship = conditionModel.Relationship;
                this.Relationships = conditionModel.Relationships;
                this.ValueSource = conditionModel.ValueSource;

                if (this.ValueSource == ValueSource.Constant)
                {
                    this.ExpectedValue = conditionModel.ExpectedValue;
                }
                else
                {
                    // For a parameter source the stored value is the parameter name, so it is
                    // turned back into a string here.
                    this.ParameterName = conditionModel.ExpectedValue.ToString();
                }
            }
            else
            {
                // A new condition starts on the first SubPropertyItemModel found in the property
                // source.
                this.Field = this.Properties.SourceCollection.FindFirst<SubPropertyItemModel>();
            }

            // Runs after Field and Relationship are set, so a restored operator is kept if the
            // rebuilt list still contains it.
            this.LoadConditionModel();
            // These properties have private setters that raise no notifications, so the bindings
            // are refreshed explicitly.
            this.RaisePropertyChanged(nameof(this.Parameters));
            this.RaisePropertyChanged(nameof(this.Properties));
            this.RaisePropertyChanged(nameof(this.Relationships));
        }

        /// <summary>Current Query Model being edited.</summary>
        public QueryConditionBuilderModel QueryModel { get; private set; } = default!;

        /// <summary>Parameters to invoke method with.</summary>
        public ICollectionView Parameters { get; private set; } = default!;

        /// <summary>Available fields based on class selected.</summary>
        public ICollectionView Properties { get; private set; } = default!;

        /// <summary>Selected Field.</summary>
        public SubPropertyItemModel Field
        {
            get => mField;
            set
            {
                mField = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>Selected operator.</summary>
        public CompareOperator Relationship
        {
            get => mRelationship;
            set
            {
                mRelationship = value;
                this.RaisePropertyChanged();
                // CanEnterValue is derived from Relationship, so its binding must be refreshed
                // too.
                this.RaisePropertyChanged(nameof(this.CanEnterValue));
            }
        }

        /// <summary>Can enter value for selected Operator</summary>
        public bool CanEnterValue => !this.Relationship.In(CompareOperator.IsNotNull, CompareOperator.IsNull);

        /// <summary>Expected value.</summary>
        public object ExpectedValue
        {
            get => mExpectedValue;
            set
            {
                mExpectedValue = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>SelectedFieldDescriptor.</summary>
        public IMethodDescriptor? SelectedFieldDescriptor
        {
            get => mSelectedFieldDescriptor;
            set
            {
                mSelectedFieldDescriptor = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>Value Source.</summary>
        public ValueSource ValueSource
        {
            get => mValueSource;
            set
            {
                mValueSource = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>Parameter Name.</summary>
        public string? ParameterName
        {
            get => mParameterName;
            set
            {
                mParameterName = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>Close Window.</summary>
        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>SubmitCommand.</summary>
        public ICommand SubmitCommand { get; }

        /// <summary>ErrorCommand.</summary>
        public ICommand ErrorCommand { get; }

        /// <summary>CancelCommand.</summary>
        public ICommand CancelCommand { get; }

        /// <summary>CreateParameterCommand.</summary>
        public ICommand CreateParameterCommand { get; }

        /// <summary>PropertyPreviewExpandedCommand.</summary>
        public ICommand PropertyPreviewExpandedCommand { get; }

        /// <summary>FieldSelectionChangedCommand.</summary>
        public ICommand FieldSelectionChangedCommand { get; }

        /// <summary>Submit Command handler.</summary>
        protected internal void SubmitExecute(object? parameter)
        {
            // On failure the dialog stays open and the errors set by Validate remain visible.
            if (!this.Validate())
            {
                return;
            }

            this.Result = new LinqConditionModel
            {
                Field = this.Field,
                ValueSource = this.ValueSource,
                Relationship = this.Relationship,
                Relationships = this.Relationships,
                ExpectedValue = this.GetValue()
            };
            // CancelExecute sets only CloseWindow, so Result is assigned in this path alone.
            this.CloseWindow = true;
        }

        /// <summary>Error Command handler.</summary>
        protected internal void ErrorExecute(object? parameter)
        {
            // The parameter is the property grid's validation event, which reports errors on the
            // constant editor.
            if (parameter is not PropertyGridValidationErrorEventArgs e)
            {
                throw new ArgumentException("Invalid type ", nameof(parameter));
            }

            // Added errors are stored under the grid's property name; they keep HasErrors true,
            // which Validate checks for constant values.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                this.RaiseError(e.PropertyName, CONSTANT_NOT_VALID);
            }
            else
            {
                this.ClearErrors(e.PropertyName);
            }
        }

        /// <summary>Cancel Command handler.</summary>
        protected internal void CancelExecute(object? parameter)
        {
            this.CloseWindow = true;
        }

        /// <summary>Field Selection Changed Command handler.</summary>
        protected internal void FieldSelectionChangedExecute(object? parameter)
        {
            // Once CloseWindow is set, selection changes are ignored, so they cannot reset the
            // value or the descriptor after submit or cancel.
            if (this.mCloseWindow)
            {
                return;
            }

            // A constant from the old field may not fit the new field's type, so the value is
            // cleared; LoadConditionModel then seeds the new descriptor with null.
            this.ExpectedValue = null!;
            this.LoadConditionModel();
        }

        /// <summary>Property Preview Expanded Command handler.</summary>
        protected internal void PropertyPreviewExpandedExecute(object? parameter)
        {
            if (parameter is not SubPropertyItemModel expandedProperty)
            {
                throw new ArgumentException($"{nameof(parameter)} must be of type {nameof(SubPropertyItemModel)}");
            }

            // Children are built once per node; later expansions reuse them.
            if (expandedProperty.ChildrenProcessed)
            {
                return;
            }

            // DeferRefresh batches view refreshes until disposal; when Properties is null the
            // using block has nothing to dispose.
            using (this.Properties?.DeferRefresh())
            {
                // Removes the placeholder that an earlier call added at the depth limit.
                expandedProperty.Items.Clear();
                // Levels 0 to 1 load exactly one level: each child is added, and a child with
                // children of its own gets a placeholder so it shows an expander; expanding it
                // later runs this handler again.
                this.GetSubPropertiesRecursive(expandedProperty, expandedProperty.Items, expandedProperty.Property.PropertyType, expandedProperty.SubPropertyName, 0, 1);
            }

            expandedProperty.ChildrenProcessed = true;
        }

        /// <summary>Create Parameter Command handler.</summary>
        protected internal void CreateParameterExecute(object? parameter)
        {
            // Opens the parameter dialog owned by the top-most LINQ editor window, passing the
            // query model, false and null; a null result means the user cancelled.
            var spParameterModel = this.mDialogService.ShowDialog<LinqParameterWindow, ControlQueryParameterModel>(this.mWindowManagementService.GetTopMostWindow<LinqEditorWindow>(), this.mDIProvider, new object?[] { this.QueryModel, false, null }, new Dictionary<string, object>());
            if (spParameterModel == null)
            {
                return;
            }

            // The new parameter joins the query model's list and becomes the selected parameter at
            // once.
            this.QueryModel.Parameters.Add(spParameterModel);
            this.ParameterName = spParameterModel.Name;
        }

        /// <summary>Create model for dialog binding.</summary>
        protected internal void LoadConditionModel()
        {
            if (this.Field == null)
            {
                return;
            }

            // Relationship is saved before the list is rebuilt, so it can be kept if the new field
            // type supports it. For example, switching to a field type whose operators include
            // IsEqual keeps IsEqual; otherwise the first operator is chosen.
            var selectedRelationship = this.Relationship;
            this.Relationships.Clear();
            this.Relationships.AddRange(this.mCompareOperatorProvider.GetOperators(this.Field.Property.PropertyType));
            // If the provider returns no operators, Relationship keeps its previous value.
            var selected = this.Relationships.FirstOrDefault(r => r.Id == selectedRelationship) ?? this.Relationships.FirstOrDefault();
            if (selected != null)
            {
                this.Relationship = selected.Id;
            }

            // A new descriptor is built on each load, typed to the field's property, and slot 0 is
            // seeded with the current constant.
            this.SelectedFieldDescriptor = this.GetMethodDescriptor(this.Field);
            this.SelectedFieldDescriptor.SetValue(0, this.ExpectedValue);
        }

        /// <summary>Create method descriptor for input SubPropertyItemModel</summary>
        protected internal IMethodDescriptor GetMethodDescriptor(SubPropertyItemModel param)
        {
            // Builds a public dynamic method named "Value" with one parameter of the field's
            // property type and a string return type, so the descriptor can present an editor for
            // that type.
            var pmi = new DynamicMethodInfo(VALUE_FIELD_NAME, new[] { new DynamicParameterInfo(VALUE_FIELD_NAME, param.Property.PropertyType, false, false, 0) }, typeof(string), MemberVisibilityLevel.Public);
            return this.mMethodDescriptorFactory.GetDescriptor(pmi, false, false);
        }

        /// <summary>Performs validation</summary>
        public override bool Validate()
        {
            // For a constant, only parameter errors are cleared; errors raised through
            // ErrorExecute stay, so an invalid constant blocks submission.
            if (this.ValueSource == ValueSource.Constant)
            {
                this.ClearErrors(nameof(this.ParameterName));
                return !this.HasErrors;
            }

            // Any other source clears all errors, including stale constant errors, because the
            // constant is not used.
            this.ClearErrors();
            if (this.ValueSource == ValueSource.Parameter && string.IsNullOrWhiteSpace(this.ParameterName))
            {
                this.RaiseError(nameof(this.ParameterName), PARAMETER_NOT_SELECTED);
                return false;
            }

            // Sources other than Constant and Parameter pass validation unconditionally.
            return true;
        }

        private object? GetValue()
        {
            // The constant comes from descriptor slot 0, where the editor writes it; the parameter
            // source yields the name instead.
            return this.ValueSource == ValueSource.Constant
                ? this.SelectedFieldDescriptor?.GetValue(0)
                : this.ParameterName;
        }

        private void GetSubPropertiesRecursive(SubPropertyItemModel? parent, ICollection<SubPropertyItemModel> items, Type type, string? name, int currentLevel, int maxLevel)
        {
            // At the depth limit nothing is expanded; a placeholder is added only when the parent
            // reports children, so the tree can still show an expander.
            if (currentLevel == maxLevel)
            {
                if (parent?.HasChildren == true)
                {
                    items.Add(new SubPropertyItemModel
                    {
                        IsPlaceHolder = true
                    });
                }

                return;
            }

            var properties = TypeDescriptor.GetProperties(type);
            foreach (PropertyDescriptor property in properties)
            {
                // Reflection lookup by name gives the PropertyInfo stored on the item;
                // LoadConditionModel and GetMethodDescriptor read its PropertyType.
                var childType = type.GetProperty(property.Name);
                var childItem = new SubPropertyItemModel
                {
                    Parent = parent,
                    Property = childType,
                    SubPropertyName = string.IsNullOrWhiteSpace(name) ? $"{property.Name}" : $"{name}.{property.Name}",
                    HasChildren = TypeDescriptor.GetProperties(property.PropertyType).OfType<PropertyDescriptor>().Any()
                };

                items.Add(childItem);
                // Recursion goes one level deeper into the child's type, adding results to the
                // child's own Items.
                this.GetSubPropertiesRecursive(childItem, childItem.Items, property.PropertyType, childItem.SubPropertyName, currentLevel + 1, maxLevel);
            }
        }
    }
}

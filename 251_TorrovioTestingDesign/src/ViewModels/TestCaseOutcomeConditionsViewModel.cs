/*
 * Edits the outcome conditions of one test case. Each condition is a row that picks an output
 * field (a non-input parameter, the return value, or the exception and exit-point entries), a
 * comparison operator and an expected value, and shows the actual value and compare result from
 * the last run. InitializeData or a Refresh sets the model and rebuilds everything through
 * LoadOutcomeConditions. Commands then change single rows, and adding or deleting a row renumbers
 * the row Ids and rechecks the condition expression. In default mode all rows are joined with AND;
 * in advanced mode a user-written expression over the row Ids is checked by the expression
 * evaluation service. The test-case-changed and run-completed events rebuild or refresh the rows
 * until Dispose removes both handlers.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using Torrovio.Shared;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;

namespace Torrovio.Testing.Design.ViewModels
{
    [Service(typeof(TestCaseOutcomeConditionsViewModel), ServiceType.Transient, SupportedContainers.Studio2)]
    public class TestCaseOutcomeConditionsViewModel : BaseTestViewModel
    {
        #region Private Members
        private readonly IMethodDescriptorFactory mMethodDescriptorFactory;
        private readonly ICompareOperatorProvider mCompareOperatorProvider;
        private readonly ITypeResolutionService mTypeResolutionService;
        /// <summary>
        /// Not readonly because Dispose sets it to null after removing the TestCaseChanged handler,
        /// so a second Dispose skips the removal.
        /// </summary>
        private ITestCaseChangeService mTestCaseChangeService;
        private readonly IMessageService mMessageService;
        private readonly IExpressionEvaluationService mExpressionEvaluationService;
        /// <summary>
        /// Not readonly for the same reason: Dispose removes the TestCaseRunCompleted handler and
        /// then sets it to null.
        /// </summary>
        private ITestExplorerRuntimeService mTestExplorerRuntimeService;
        /// <summary>
        /// Replaced on every reload; the old view is disposed before the new one is assigned.
        /// </summary>
        protected DisposableCollectionView mValidations;
        protected DisposableCollectionView mOutputParameters;
        private TestCaseItemModel mModel;
        /// <summary>
        /// Error text from the last ValidateExpression run; each run clears it first.
        /// </summary>
        private string mExpressionValidationError;

        /// <summary>
        /// Shown only when leaving advanced mode while the advanced expression differs from the
        /// default one.
        /// </summary>
        private const string ADVANCE_MODE_SWITCH_CONFIRMATION = "Switching from Advanced mode resets all logic to Default and cannot be undone. Do you want to continue?";

        /// <summary>
        /// Used as the name of the only parameter of the value editor built in GetMethodDescriptor
        /// and as the key that reads the value back in ValueChangedExecute, so both uses must stay
        /// the same.
        /// </summary>
        private const string VALUE_FIELD_NAME = "Expected value";
        /// <summary>
        /// ConditionalExpression shows this text when there is exactly one condition.
        /// </summary>
        private const string BASIC_EXPRESSION_SINGLE_CONDITION = "1 evaluates to TRUE";
        #endregion

        #region Constructor
        /// <summary>
        /// Fills fixed sample data: three rows, all with Id 1 and field Field1 but different
        /// operators, on a test case in advanced mode. No services or commands are assigned here.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TestCaseOutcomeConditionsViewModel()
        {
            mValidations = new DisposableCollectionView(
                new ObservableCollection<OutcomeCondition> {
                    new OutcomeCondition() {
                        Id = 1,
                        Field = new ParamTestData() {
                                Name = "Field1"
                            },
                        Relationship = CompareOperator.IsEqualTo,
                        },
                    new OutcomeCondition() {
                        Id = 1,
                        Field = new ParamTestData() {
                                Name = "Field1"
                            },
                        Relationship = CompareOperator.GreaterThan,
                    },
                    new OutcomeCondition() {
                        Id = 1,
                        Field = new ParamTestData() {
                                Name = "Field1"
                            },
                        Relationship = CompareOperator.Contains,
                        }
                });
            mModel = new TestCaseItemModel() { TestCase = new TestCase() { AdvancedConditionEnabled=true}  };
        }

        /// <summary>
        /// Stores the services, builds one command per user action and subscribes to two service
        /// events; Dispose undoes the subscriptions.
        /// </summary>
        public TestCaseOutcomeConditionsViewModel(ICommandFactory commandFactory, IMethodDescriptorFactory methodDescriptorFactory, ICompareOperatorProvider compareOperatorProvider, ITypeResolutionService typeResolutionService, ITestCaseChangeService testCaseChangeService, IMessageService messageService, IExpressionEvaluationService expressionEvaluationService, ITestExplorerRuntimeService testExplorerRuntimeService, IDesignerIndexService designerIndexService, ITestExplorerIndexService testExplorerIndexService)
            : base(commandFactory, designerIndexService, testExplorerIndexService)
        {
            mMethodDescriptorFactory = methodDescriptorFactory;
            mCompareOperatorProvider = compareOperatorProvider;
            mTypeResolutionService = typeResolutionService;
            mTestCaseChangeService = testCaseChangeService;
            mMessageService = messageService;
            mExpressionEvaluationService = expressionEvaluationService;
            mTestExplorerRuntimeService = testExplorerRuntimeService;

            AddOutcomeValidationCommand = commandFactory.CreateCommand(AddOutcomeValidationExecute);
            DeleteOutcomeValidationCommand = commandFactory.CreateCommand(DeleteOutcomeValidationExecute);
            FieldSelectionChangedCommand = commandFactory.CreateCommand(FieldSelectionChangedExecute);
            RelationshipSelectionChangedCommand = commandFactory.CreateCommand(RelationshipSelectionChangedExecute);
            ValueChangedCommand = commandFactory.CreateCommand(ValueChangedExecute);
            SetValueToExpectedValueCommand = commandFactory.CreateCommand(SetValueToExpectedValueExecute);
            ConditionModeToggledCommand = commandFactory.CreateCommand(ConditionModeToggledExecute);
            ExpressionUpdatedCommand = commandFactory.CreateCommand(ExpressionUpdatedExecute);

            // These subscriptions let the services keep a reference to this instance until Dispose
            // removes them.
            mTestCaseChangeService.TestCaseChanged += OnTestCaseChanged;
            mTestExplorerRuntimeService.TestCaseRunCompleted += OnTestCaseRunCompleted;
        }
        #endregion

        #region Public Properties
        public ICollectionView Validations => mValidations;
        public ICollectionView OutputParameters => mOutputParameters;

        public TestCaseItemModel Model
        {
            get => mModel;
            set
            {
                mModel = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Joins the row Ids in list order, e.g. Ids 1, 2, 3 give "1 AND 2 AND 3" and an empty list
        /// gives an empty string. It assumes the Ids match the row positions, which
        /// ValidationsPostUpdationWork keeps true.
        /// </summary>
        public string DefaultConditionalExpression
        {
            get
            {
                if (Model?.TestCase == null)
                    return String.Empty;

                return string.Join(" AND ", Model.TestCase.OutcomeConditions.Select(validation => validation.Id));
            }
        }

        public string AdvancedModeHelperText => "A logical expression representing an advanced condition. Use numbers to represent different condition rows. " +
                                                "\nUse AND/OR/NOT operators and parentheses to construct advanced conditions. " + "\nExample: (1 AND 2) OR (3 AND NOT 4)";
        /// <summary>
        /// Has no setter and raises no change event of its own; ConditionModeToggledExecute and
        /// LoadOutcomeConditions raise it by hand.
        /// </summary>
        public bool AdvancedConditionEnabled
        {
            get => Model?.TestCase?.AdvancedConditionEnabled ?? false;
        }

        /// <summary>
        /// Stored on the test case rather than here, so the result stays with the model; without a
        /// test case the getter gives false and the setter does nothing.
        /// </summary>
        public bool IsExpressionValid
        {
            get
            {
                if (Model?.TestCase == null)
                    return false;

                return Model.TestCase.IsExpressionValid;
            }
            set
            {
                if (Model?.TestCase == null)
                    return;

                Model.TestCase.IsExpressionValid = value;
                RaisePropertyChanged(nameof(IsExpressionValid));
            }
        }
        public string ExpressionValidationError
        {
            get => mExpressionValidationError;

            set
            {
                mExpressionValidationError = value;
                RaisePropertyChanged(nameof(ExpressionValidationError));
            }
        }

        /// <summary>
        /// True only when the last-run results exist and hold at least one entry.
        /// </summary>
        public bool IsLastTestResultsAvailable
        {
            get
            {
                if (Model?.TestCase?.LastRunAutomationResults == null)
                    return false;

                if (!Model.TestCase.LastRunAutomationResults.Any())
                    return false;

                return true;
            }
        }

        public string AdvancedConditionalExpression
        {
            get => Model?.TestCase == null ? String.Empty : Model.TestCase.AdvancedConditionalExpression;
            
            set
            {
                if (Model?.TestCase == null)
                    return;

                Model.TestCase.AdvancedConditionalExpression = value;
                RaisePropertyChanged(nameof(AdvancedConditionalExpression));
            }
        }

        /// <summary>
        /// Text shown for default mode: one row gives "1 evaluates to TRUE", three rows give "1 AND
        /// 2 AND 3", and no rows give an empty string.
        /// </summary>
        public string ConditionalExpression
        {
            get
            {
                if (Model?.TestCase == null)
                    return String.Empty;

                if(Model.TestCase.OutcomeConditions.Count == 1)
                    return BASIC_EXPRESSION_SINGLE_CONDITION;

                return DefaultConditionalExpression;
            }
        }

        public ICommand AddOutcomeValidationCommand { get; }
        public ICommand DeleteOutcomeValidationCommand { get; }
        public ICommand SetValueToExpectedValueCommand { get; }
        public ICommand FieldSelectionChangedCommand { get; }
        public ICommand RelationshipSelectionChangedCommand { get; }
        public ICommand ValueChangedCommand { get; }
        public ICommand ConditionModeToggledCommand { get; }
        public ICommand ExpressionUpdatedCommand { get; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Only a Refresh action reloads the rows; any other action leaves the view unchanged.
        /// </summary>
        public override void RefreshContents(NotifyItemsChangedAction action)
        {
            if (action != NotifyItemsChangedAction.Refresh)
            {
                return;
            }

            LoadOutcomeConditions();
        }
        /// <summary>
        /// Removes each event handler before setting the service to null, then disposes both
        /// collection views and calls the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (mTestCaseChangeService != null)
            {
                mTestCaseChangeService.TestCaseChanged -= OnTestCaseChanged;
                mTestCaseChangeService = null;
            }

            if (mTestExplorerRuntimeService != null)
            {
                mTestExplorerRuntimeService.TestCaseRunCompleted -= OnTestCaseRunCompleted;
                mTestExplorerRuntimeService = null;
            }

            mValidations?.Dispose();
            mValidations = null;
            mOutputParameters?.Dispose();
            mOutputParameters = null;
            base.Dispose();
        }
        #endregion

        #region Protected Internal Methods
        /// <summary>
        /// Builds the fields a condition can target: every parameter that is not an input, the
        /// return value unless its type is void, and one exception and one exit-point entry. The
        /// previous view is disposed before the new one replaces it.
        /// </summary>
        private void LoadOutParameters()
        {
            var outputParameter = new SortedObservableCollection<ParamTestData>();
            outputParameter.AddRange(Model.TestCase.ParamTestDataEntries.Where(param => !param.IsIn));

            if (Model.TestCase.ReturnTestData != null && Model.TestCase.ReturnTestData.Type != typeof(void))
            {
                outputParameter.Add(Model.TestCase.ReturnTestData);
            }

            outputParameter.Add(new ExceptionParamTestData());
            outputParameter.Add(new ExitPointParamTestData());

            mOutputParameters?.Dispose();
            mOutputParameters = new DisposableCollectionView(outputParameter);
        }

        /// <summary>
        /// Prepares one row. It resolves the field type from its stored type name, reloads the
        /// operators for that type, keeps the previously chosen operator if the new list still has
        /// it and otherwise takes the first one. It then builds the value editor and fills it with
        /// the expected value.
        /// </summary>
        protected internal void LoadValidationModel(OutcomeCondition validation)
        {
            if (validation.Field == null)
                return;

            // Must run first, because GetOperators and GetMethodDescriptor below both read
            // Field.Type.
            validation.Field.Type = mTypeResolutionService.GetType(validation.Field.TypeName);

            // The selected operator Id is saved before the list is rebuilt so it can be matched
            // against the new operators.
            var selectedRelationship = validation.Relationship;
            validation.Relationships.Clear();
            validation.Relationships.AddRange(mCompareOperatorProvider.GetOperators(validation.Field.Type));

            var relationship = validation.Relationships.FirstOrDefault(r => r.Id == selectedRelationship) ?? validation.Relationships.FirstOrDefault();
            // If the provider returns no operators, the row keeps its old operator Id.
            if (relationship != null)
            {
                validation.Relationship = relationship.Id;
            }

            validation.SelectedFieldDescriptor = GetMethodDescriptor(validation.Field);
            // Index 0 is the editor's only parameter, the expected value.
            validation.SelectedFieldDescriptor.SetValue(0, validation.ExpectedValue);
        }

        /// <summary>
        /// Inserts a new row after the row passed in. Because Ids are 1-based positions, inserting
        /// at index Id places it right after that row: adding from row 2 puts the new row at index
        /// 2, and renumbering makes it row 3. A null parameter is accepted only when there are no
        /// rows, and then the row is inserted at index 0.
        /// </summary>
        protected internal void AddOutcomeValidationExecute(object parameter)
        {
            var validation = parameter as OutcomeCondition;

            if (validation == null && mValidations.Count != 0)
                throw new ArgumentException("Item of OutcomeCondition type is expected.");

            // A new row targets the first ParamTestData of the output field list.
            var newValidation = new OutcomeCondition()
            {
                Field = mOutputParameters.SourceCollection.FindFirst<ParamTestData>()
            };

            // Operators must be loaded before LoadLastTestResults, which looks up the selected
            // operator.
            LoadValidationModel(newValidation);
            LoadLastTestResults(newValidation);

            Model.TestCase.OutcomeConditions.Insert(validation?.Id ?? 0, newValidation);

            UpdateModifiedState(true);
            // Renumbers all rows, rechecks the expression and tells the view that the rows and the
            // default expression changed.
            ValidationsPostUpdationWork();
        }

        /// <summary>
        /// A row missing from the list is not removed, yet the rows are still renumbered and
        /// revalidated.
        /// </summary>
        protected internal void DeleteOutcomeValidationExecute(object parameter)
        {
            var validation = parameter as OutcomeCondition;
            if (validation == null)
                throw new ArgumentException("Item of OutcomeCondition type is expected.");

            if(Model.TestCase.OutcomeConditions.Contains(validation))
                Model.TestCase.OutcomeConditions.Remove(validation);

            UpdateModifiedState(true);
            ValidationsPostUpdationWork();
        }

        /// <summary>
        /// Copies the last run's actual value into the expected value, rebuilds the editor so it
        /// shows that value and then recomputes the compare result for the row.
        /// </summary>
        protected internal void SetValueToExpectedValueExecute(object parameter)
        {
            var validation = parameter as OutcomeCondition;
            if (validation == null)
                throw new ArgumentException("Item of OutcomeCondition type is expected.");

            if (validation.Field == null)
                return;

            validation.ExpectedValue = validation.ActualValue;
            validation.SelectedFieldDescriptor = GetMethodDescriptor(validation.Field);
            validation.SelectedFieldDescriptor.SetValue(0, validation.ExpectedValue);

            UpdateModifiedState(true);
            LoadLastTestResults(validation);
        }

        /// <summary>
        /// A null parameter is ignored, while any other value that is not a condition throws. This
        /// reloads the operators for the field's current Type without resolving it again from
        /// TypeName. The new editor is not filled with ExpectedValue, unlike in
        /// LoadValidationModel.
        /// </summary>
        protected internal void FieldSelectionChangedExecute(object parameter)
        {
            if (parameter == null)
                return;

            var validation = parameter as OutcomeCondition;
            if (validation == null)
                throw new ArgumentException("Item of OutcomeCondition type is expected.");

            if (validation.Field == null)
                return;

            var selectedRelationship = validation.Relationship;
            validation.Relationships.Clear();
            validation.Relationships.AddRange(mCompareOperatorProvider.GetOperators(validation.Field.Type));

            var relationship = validation.Relationships.FirstOrDefault(r => r.Id == selectedRelationship) ?? validation.Relationships.FirstOrDefault();
            if (relationship != null)
            {
                validation.Relationship = relationship.Id;
            }

            validation.SelectedFieldDescriptor = GetMethodDescriptor(validation.Field);
            LoadLastTestResults(validation);
        }

        /// <summary>
        /// Reads the edited value from the editor by its parameter name. For fields of type
        /// Exception the value is stored as a string.
        /// </summary>
        protected internal void ValueChangedExecute(object parameter)
        {
            var validation = parameter as OutcomeCondition;
            if (validation == null)
                throw new ArgumentException("Item of OutcomeCondition type is expected.");

            var value = validation.SelectedFieldDescriptor?.GetValue(VALUE_FIELD_NAME);
            validation.ExpectedValue = validation.Field.Type == typeof(Exception) ? value?.ToString() : value;

            LoadLastTestResults(validation);
        }

        /// <summary>
        /// Leaving advanced mode asks for confirmation unless the expression equals the default one
        /// ignoring case, e.g. "1 and 2" against "1 AND 2". If the user declines, advanced mode
        /// stays on. Entering advanced mode starts the expression as the default one. The change
        /// events are raised in every case.
        /// </summary>
        protected internal void ConditionModeToggledExecute(object paramter)
        {
            if (Model.TestCase.AdvancedConditionEnabled)
            {
                if (DefaultConditionalExpression.Equals(AdvancedConditionalExpression, StringComparison.InvariantCultureIgnoreCase)
                    || mMessageService.ShowMessageConfirmation(ADVANCE_MODE_SWITCH_CONFIRMATION))
                {
                    Model.TestCase.AdvancedConditionEnabled = false;
                    // This setter raises its own change event for the expression.
                    AdvancedConditionalExpression = String.Empty;
                }
            }
            else
            {
                Model.TestCase.AdvancedConditionEnabled = true;
                AdvancedConditionalExpression = DefaultConditionalExpression;
            }

            RaisePropertyChanged(nameof(Model));
            RaisePropertyChanged(nameof(ConditionalExpression));
            RaisePropertyChanged(nameof(AdvancedConditionEnabled));
        }

        /// <summary>
        /// A new operator can change the compare result, so the row's last-run data is loaded
        /// again.
        /// </summary>
        protected internal void RelationshipSelectionChangedExecute(object parameter)
        {
            var validation = parameter as OutcomeCondition;
            if (validation == null)
                throw new ArgumentException("Item of OutcomeCondition type is expected.");

            LoadLastTestResults(validation);
        }

        protected internal void ExpressionUpdatedExecute(object parameter)
        {
            ValidateExpression();
        }

        /// <summary>
        /// First clears the row's previous result data. The actual value and compare result are set
        /// only when last results exist, the field name is a key in them, the selected operator is
        /// found and that operator needs a value editor; otherwise the row stays cleared.
        /// </summary>
        protected internal void LoadLastTestResults(OutcomeCondition validation)
        {
            validation.Clear();

            if (!IsLastTestResultsAvailable || validation?.Field?.Name == null)
                return;

            if (!Model.TestCase.LastRunAutomationResults.Keys.Contains(validation.Field.Name))
                return;

            var relationship = validation.Relationships.FirstOrDefault(r => r.Id == validation.Relationship);
            if (relationship == null)
                return;

            if (!relationship.ValueEditorRequired)
                return;

            validation.ActualValue = Model.TestCase.LastRunAutomationResults[validation.Field.Name];
            validation.HasActualValue = true;
            // Compares the actual value from the run with the expected value using the row's
            // selected operator.
            validation.CompareResult = relationship.Compare(validation.ActualValue, validation.ExpectedValue);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds a value editor by describing a made-up method with one parameter, named by
        /// VALUE_FIELD_NAME, that has the field's type, input flag and position. Each parameter
        /// gets a DisplayAttribute keyed by its name, with Order set to its index and Name set to
        /// the alias when the parameter is a DynamicParameterInfo.
        /// </summary>
        private IMethodDescriptor GetMethodDescriptor(ParamTestData param)
        {
            DynamicParameterInfo[] parameters =  { new DynamicParameterInfo(VALUE_FIELD_NAME, param.Type, param.IsIn, false, param.Position) };
            var dynamicMethodInfo = new DynamicMethodInfo("entryPoint", parameters, typeof(string), MemberVisibilityLevel.Public);

            var methodParams = dynamicMethodInfo.GetParameters();
            var displayAttributes = new Dictionary<string, List<Attribute>>();
            for (int i = 0; i < methodParams.Length; i++)
            {
                var displayAttr = new DisplayAttribute()
                {
                    Order = i,
                    Name = methodParams[i] is DynamicParameterInfo ? (methodParams[i] as DynamicParameterInfo)?.AliasName : methodParams[i].Name
                };

                displayAttributes.Add(methodParams[i].Name, new List<Attribute>() {displayAttr});
            }

            return mMethodDescriptorFactory.GetDescriptor(dynamicMethodInfo, false, false, displayAttributes);
        }

        /// <summary>
        /// Handles only changes to the test case this view shows, matched by Model.Id. Initialized
        /// is cleared during the rebuild and set again after it. Unlike LoadOutcomeConditions, this
        /// does not load last results or recheck the expression.
        /// </summary>
        private void OnTestCaseChanged(object sender, TestCaseChangedEventArgs e)
        {
            if (Model == null || Model.Id != e.TestCaseId)
                return;

            Initialized = false;
            LoadOutParameters();
            mValidations?.Dispose();
            mValidations = new DisposableCollectionView(Model.TestCase.OutcomeConditions);
            Model.TestCase.OutcomeConditions.ForEach(LoadValidationModel);
            RaisePropertyChanged(nameof(Validations));
            RaisePropertyChanged(nameof(OutputParameters));
            Initialized = true;
        }

        /// <summary>
        /// Matches on the test case's TestCaseId, not Model.Id. It then reloads the actual values
        /// and compare results of every row.
        /// </summary>
        private void OnTestCaseRunCompleted(object sender, TestCaseRunEventArgs e)
        {
            if (e.TestCaseRun.TestCaseId != Model?.TestCase?.TestCaseId)
                return;

            Model.TestCase.OutcomeConditions.ForEach(LoadLastTestResults);
            RaisePropertyChanged(nameof(IsLastTestResultsAvailable));
        }

        /// <summary>
        /// The error text is cleared first. In default mode the method returns there and leaves
        /// IsExpressionValid unchanged. In advanced mode the service checks the expression against
        /// the current row Ids and returns the error text through its out parameter.
        /// </summary>
        private void ValidateExpression()
        {
            ExpressionValidationError = String.Empty;

            if (!AdvancedConditionEnabled)
                return;

            IsExpressionValid = mExpressionEvaluationService.IsExpressionValid(Model.TestCase.OutcomeConditions.Select(v => v.Id),
                                                                               AdvancedConditionalExpression, 
                                                                               out var expressionInvalidText);
            ExpressionValidationError = expressionInvalidText;
        }

        /// <summary>
        /// Renumbers the rows 1..n in list order, e.g. after deleting row 2 of 3 the rows become 1
        /// and 2. The advanced expression text is not rewritten, so it is checked against the new
        /// Ids.
        /// </summary>
        private void ValidationsPostUpdationWork()
        {
            int index = 0;
            Model.TestCase.OutcomeConditions.ForEach(val => 
            { 
                val.Id = ++index;
            });

            ValidateExpression();
            RaisePropertyChanged(nameof(Validations));
            RaisePropertyChanged(nameof(ConditionalExpression));
        }
        #endregion
        /// <summary>
        /// A model that is not a TestCaseItemModel returns null and leaves the current Model
        /// unchanged.
        /// </summary>
        protected internal override TestExplorerItemModel InitializeData(TestExplorerItemModel testExplorerItemModel)
        {
            if (testExplorerItemModel is not TestCaseItemModel model)
            {
                return null;
            }

            Model = model;
            LoadOutcomeConditions();
            return Model;
        }

        /// <summary>
        /// Full reload: the output field list first, then a fresh view over the conditions. Each
        /// row gets its operators before its last results are loaded, because LoadLastTestResults
        /// needs the selected operator. Then the expression is checked and every bound property is
        /// raised.
        /// </summary>
        private void LoadOutcomeConditions()
        {
            LoadOutParameters();

            mValidations?.Dispose();
            mValidations = new DisposableCollectionView(Model.TestCase.OutcomeConditions);
            Model.TestCase.OutcomeConditions.ForEach(item =>
            { 
                LoadValidationModel(item);
                LoadLastTestResults(item);
            });
            ValidateExpression();

            RaisePropertyChanged(nameof(Validations));
            RaisePropertyChanged(nameof(AdvancedConditionEnabled));
            RaisePropertyChanged(nameof(AdvancedConditionalExpression));
            RaisePropertyChanged(nameof(ConditionalExpression));
            RaisePropertyChanged(nameof(OutputParameters));
        }
    }
}

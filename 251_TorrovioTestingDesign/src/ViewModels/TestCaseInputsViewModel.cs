using Torrovio.Core.Shared.Services;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using RaltaRix;
using RaltaRix.DynamicMembers;

namespace Torrovio.Testing.Design.ViewModels
{
    /// <summary>
    /// TestCaseInputsViewModel to provide all method data 
    /// </summary>
    [Service(typeof(TestCaseInputsViewModel), ServiceType.Factory, SupportedContainers.WPF)]
    public class TestCaseInputsViewModel : BaseTestViewModel
    {
        private IMethodDescriptor mMethodDescriptor;

        private readonly IMethodDescriptorFactory mMethodDescriptorFactory;
        private readonly IDesignerIndexService mDesignerIndexService;
        private ITestCaseChangeService mTestCaseChangeService;
        private bool mInputDataAvailable;
        private TestCaseItemModel mModel;
        private int mParamCount;

        /// <summary>
        /// Needed for InitializeComponent() in design mode
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public TestCaseInputsViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseInputsViewModel"/> class.
        /// This is a RaltaRix service constructor.
        /// </summary>
        /// <param name="commandFactory">Models the command factory.</param>
        /// <param name="descriptorFactory">The method descriptor factory.</param>
        /// <param name="designerIndexService"> The designer index service.</param>
        /// <param name="testCaseChangeService"> The test case change service</param>
        /// <param name="testExplorerIndexService"> The test explore index service</param>
        public TestCaseInputsViewModel(ICommandFactory commandFactory, IMethodDescriptorFactory descriptorFactory, IDesignerIndexService designerIndexService, ITestCaseChangeService testCaseChangeService, ITestExplorerIndexService testExplorerIndexService)
            : base(commandFactory, designerIndexService, testExplorerIndexService)
        {
            mMethodDescriptorFactory = descriptorFactory;
            mDesignerIndexService = designerIndexService;
            mTestCaseChangeService = testCaseChangeService;

            OpenAutomationCommand = commandFactory.CreateCommand(OpenAutomationExecute);
            InputsChangedCommand = commandFactory.CreateCommand(InputsChangedExecute);
            // This subscription is removed again in Dispose.
            testCaseChangeService.TestCaseChanged += TestCaseRepairServiceTestCaseChanged;
        }

        /// <summary>
        /// Method Descriptor holding all input parameters.
        /// </summary>
        public IMethodDescriptor MethodDescriptor
        {
            get => mMethodDescriptor;
            set
            {
                mMethodDescriptor = value;
                RaisePropertyChanged("MethodDescriptor");
            }
        }

        /// <summary>
        /// Number of parameters contained in method
        /// </summary>
        public int ParameterCount
        {
            get => mParamCount;
            set
            {
                mParamCount = value;
                RaisePropertyChanged("ParameterCount");
            }
        }

        /// <summary>
        /// Command used to open the automation
        /// </summary>
        public ICommand OpenAutomationCommand { get; }
        /// <summary>
        ///  Command used to apply the changes when an input changes
        /// </summary>
        public ICommand InputsChangedCommand { get; }

        /// <summary>
        /// If the model will provide any input data to be shown
        /// in the expander
        /// </summary>
        public bool InputDataAvailable
        {
            get => mInputDataAvailable;
            set
            {
                mInputDataAvailable = value;
                RaisePropertyChanged("InputDataAvailable");
            }
        }

        /// <summary>
        /// The <see cref="TestExplorerItemModel"/> item for this view.
        /// </summary>
        public TestCaseItemModel Model
        {
            get => mModel;
            set
            {
                mModel = value;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// Reload the model content.
        /// </summary>
        /// <param name="action">The test case Changed Event.</param>
        public override void RefreshContents(NotifyItemsChangedAction action)
        {
            // Only attribute changes reload the fields; every other action is ignored.
            if (action == NotifyItemsChangedAction.AttributeChanged)
            {
                LoadTestCaseDetails();
            }
        }

        /// <summary>
        /// DisPose the services
        /// </summary>
        public override void Dispose()
        {
            if (mTestCaseChangeService != null)
            {
                // Unsubscribing stops the service from calling into a disposed view model.
                // Clearing the field makes a second Dispose skip this step.
                mTestCaseChangeService.TestCaseChanged -= TestCaseRepairServiceTestCaseChanged;
                mTestCaseChangeService = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Opens the automation from the record id property (command)
        /// </summary>
        /// <param name="parameter"></param>
        protected internal void OpenAutomationExecute(object parameter)
        {
            mDesignerIndexService.OpenDesigner(Model.TestCase.AutomationId.ToString(), true);
        }

        /// <summary>
        /// This method is executed when a property changes on the method descriptor
        /// </summary>
        /// <param name="parameter">Parameter that holds the value and context holding the value</param>
        protected internal void InputsChangedExecute(object parameter)
        {
            if (parameter == null)
            {
                return;
            }
            // With no test data entries there is nothing to write back.
            if (Model.TestCase.ParamTestDataEntries.Count == 0)
            {
                return;
            }
            // Edits for a name that has no matching test data entry are dropped.
            var param = Model.TestCase.ParamTestDataEntries.FirstOrDefault(x => x.AliasName == parameter.ToString());
            if (param == null)
            {
                return;
            }
            // The descriptor value is looked up by the same alias string that matched the entry.
            // Only the first entry with that alias is updated.
            param.Value = MethodDescriptor.GetValue(parameter.ToString());
        }

        /// <summary>
        /// Load Test case details from the model.
        /// </summary>
        private void LoadTestCaseDetails()
        {
            // With no model or no test case, the current descriptor, count and availability flag
            // stay as they are.
            var testCase = Model?.TestCase;
            if (testCase == null)
            {
                return;
            }
            var testData = testCase.ParamTestDataEntries;
            List<DynamicParameterInfo> listParameterItem = new List<DynamicParameterInfo>();
            // Only input entries (IsIn) become editable fields; output-only entries are left out
            // of the descriptor and the parameter count.
            listParameterItem.AddRange(testData.Where(param => param.IsIn).Select(param => new DynamicParameterInfo(param.AliasName, param.Type, param.IsIn, false, param.Position)));

            var method = new DynamicMethodInfo("entryPoint", listParameterItem.ToArray(), typeof(string));
            var parameters = method.GetParameters();
            var attributes = new Dictionary<string, List<Attribute>>();
            for (var i = 0; i < parameters.Length; i++)
            {
                // Order follows the parameter array, so fields appear in that order. The label
                // uses the alias name when the parameter is a DynamicParameterInfo.
                var displayAttribute = new DisplayAttribute
                {
                    Order = i,
                    Name = parameters[i] is DynamicParameterInfo ? (parameters[i] as DynamicParameterInfo)?.AliasName : parameters[i].Name
                };
                // Keyed by parameter name, so two parameters with the same name make
                // Dictionary.Add throw an ArgumentException.
                attributes.Add(parameters[i].Name, new List<Attribute> {displayAttribute});
            }
            if (mMethodDescriptorFactory != null)
            {
                // Without a factory, as with the parameterless design-mode constructor, the
                // previous descriptor is kept.
                MethodDescriptor = mMethodDescriptorFactory.GetDescriptor(method, false, false, attributes);
            }
            // set values in Descriptor from Test Case
            for (var i = 0; i < attributes.Count; i++)
            {
                MethodDescriptor.SetValue(i, testData.Where(param => param.IsIn).ElementAt(i).Value);
            }
            ParameterCount = listParameterItem.Count;
            // The expander shows input data only when there is at least one input parameter.
            InputDataAvailable = ParameterCount > 0;
        }

        /// <summary>
        /// This method is triggered when test Case changes.
        /// </summary>
        private void TestCaseRepairServiceTestCaseChanged(object sender, TestCaseChangedEventArgs e)
        {
            // The service raises this for every test case, so only a change to this view's test
            // case triggers a reload.
            if (Model.Id != e.TestCaseId)
            {
                return;
            }
            LoadTestCaseDetails();
        }

        /// <summary>
        /// Initialize model.
        /// </summary>
        /// <param name="itemModel">Model item</param>
        /// <returns>Model item</returns>
        protected internal override TestExplorerItemModel InitializeData(TestExplorerItemModel itemModel)
        {
            // Items that are not test cases return null and leave Model unchanged.
            if (!(itemModel is TestCaseItemModel caseItemModel))
            {
                return null;
            }
            Model = caseItemModel;
            // Model must be assigned first, because LoadTestCaseDetails reads it.
            LoadTestCaseDetails();
            return Model;
        }
    }
}

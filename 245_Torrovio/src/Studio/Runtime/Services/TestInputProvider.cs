/*
 * Builds the positional argument arrays that the test dialogs receive for an automation component.
 * Each method first rejects a null or empty identity, then looks up the automator through the
 * component dictionary. GetStartTestInputs starts from per-parameter defaults taken from
 * ITestInputStore and overrides them by name with input values from the newest stored test data
 * set. GetTestEventInputs adds only the startup-ID flag. GetTestResultsInputs adds the entry
 * point, the result and whether any dependency is an adapter. Callers read these arrays by index,
 * so the element order is part of the contract.
 */
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Registered as the ITestInputProvider service for the StudioRuntime container with
    /// ServiceType.Instance, whereas TestInputStore is registered as a Singleton.
    /// </summary>
    [RaltaRix.Service(typeof(ITestInputProvider), ServiceType.Instance, SupportedContainers.StudioRuntime)]
    public class TestInputProvider : ITestInputProvider
    {
        /// <summary>
        /// Collaborators are injected through the constructor and are readonly, so none of them is
        /// replaced after construction.
        /// </summary>
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly ITestInputStore mTestInputStore;
        private readonly ITestDataService mTestDataService;
        private readonly IAutomationTestHelper mAutomationTestHelper;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
        private readonly IComponentInfoService mComponentInfoService;

        public TestInputProvider(IComponentDictionaryService componentDictionaryService, ITestInputStore testInputStore, ITestDataService testDataService, 
                                 IAutomationTestHelper automationTestHelper, IDesignComponentDependenciesService designComponentDependenciesService, IComponentInfoService componentInfoService)
        {
            mComponentDictionaryService = componentDictionaryService;
            mTestInputStore = testInputStore;
            mTestDataService = testDataService;
            mAutomationTestHelper = automationTestHelper;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mComponentInfoService = componentInfoService;
        }

        /// <summary>
        /// Returns [component, entry-point MethodInfo, input values, usePreconfiguredStartIds] and,
        /// through userInputs, a pair holding the same input array and an all-null array sized to
        /// the entry point's full parameter count.
        /// </summary>
        public object[] GetStartTestInputs(ComponentIdentity automationId, out object[] userInputs)
        {
            // An empty identity is rejected with ArgumentNullException in the same way as a null
            // one.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            object[] input;
            string[] paramNames;

            var automationComponent = mComponentDictionaryService.Get<global::RaltaRix.Automation.IAutomator>(automationId, true);
            var methodInfo = automationComponent.GetEntryPointMethodInfo();
            // Without an entry point there are no parameters to fill, so the test is refused with
            // an ApplicationException that names the component.
            if (methodInfo == null)
            {
                throw new ApplicationException("Automation '" + automationComponent.FullName + "' cannot be tested without Entry Point.");
            }

            // Initialize the user inputs
            var userInput = new object[methodInfo.GetParameters().Length];

            // Have we got startup IDs resolution strategy. 
            mAutomationTestHelper.GetStartupIds(automationComponent, out bool usePreconfiguredStartIds);

            // Initialize the inputs
            input = mTestInputStore.GetDefaultInputValues(methodInfo, out paramNames);

            // Load existing values from the most recent test data set
            var testDataList = mTestDataService.GetAllTestData(automationId);
            // Only the last entry of the test data list is used; when no data is stored, the
            // defaults stay unchanged.
            var activeTestData = testDataList.LastOrDefault();
            if (activeTestData != null)
            {
                // Maps each parameter name to its stored value; if a name repeats, the later entry
                // wins because the indexer overwrites.
                var existingInputValues = new Dictionary<string, object>();

                // Extract input parameter values from ParamTestData
                foreach (var paramData in activeTestData.ParamTestDataEntries)
                {
                    // Only entries flagged IsIn are taken, which matches the defaults, since those
                    // skip out parameters.
                    if (paramData.IsIn)
                    {
                        existingInputValues[paramData.Name] = paramData.Value;
                    }
                }

                // Replace default input values with existing values if they exist
                if (input.Length > 0 && input.Length == paramNames.Length)
                {
                    // Values are matched by name, not by position, and only when the length guard
                    // above holds; for example, paramNames [a, b] with stored {b: 5} leaves
                    // input[0] at its default and sets input[1] to 5.
                    for (int i = 0; i < input.Length; i++)
                    {
                        // Stored names that match no current parameter are ignored.
                        if (existingInputValues.TryGetValue(paramNames[i], out object existingValue))
                        {
                            input[i] = existingValue;
                        }
                    }
                }
            }

            // userInputs[0] is the same array object as the returned input, so a change made
            // through either one is visible in both.
            userInputs = new object[] { input, userInput };
            // Element order is fixed: component, method, inputs, then the startup-ID flag.
            return new object[] { automationComponent, methodInfo, input, usePreconfiguredStartIds };
        }

        /// <summary>
        /// Returns [component, usePreconfiguredStartIds] for the test event dialog.
        /// </summary>
        public object[] GetTestEventInputs(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            var automationComponent = mComponentDictionaryService.Get<global::RaltaRix.Automation.IAutomator>(automationId, true);
            // Only the out flag of GetStartupIds is used here.
            mAutomationTestHelper.GetStartupIds(automationComponent, out bool usePreconfiguredStartIds);
            return new object[]
                {
                    mComponentDictionaryService.Get<global::RaltaRix.Automation.IAutomator>(automationId, true),    // component instance
                    usePreconfiguredStartIds                                                                        // use preconfigured startIds
                };
        }

        /// <summary>
        /// Returns [component, entry-point MethodInfo, result, show-close-applications flag, true]
        /// for the results dialog.
        /// </summary>
        public object[] GetTestResultsInputs(ComponentIdentity automationId, object automationResult)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            var automationComponent = mComponentDictionaryService.Get<global::RaltaRix.Automation.IAutomator>(automationId, true);
            // Keeps only dependencies whose identity is of the Adapter kind; the query is deferred
            // and runs when Any() is evaluated while the array is built.
            var automationDependencies = mDesignComponentDependenciesService.GetDependencies(automationComponent)
                .Where(d => mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(d), DesignComponentKind.Adapter));

            // Unlike GetStartTestInputs, a missing entry point is not rejected here; null is
            // placed in the array.
            var methodInfo = automationComponent.GetEntryPointMethodInfo();
            // The close-applications flag is true when at least one adapter dependency exists, and
            // the last element is always true.
            return new object[]
                {
                    automationComponent,                                                                            // component instance                                  
                    methodInfo,                                                                                     // method information
                    automationResult,                                                                               // automation results
                    automationDependencies.Any(),                                                                   // show closeApps
                    true                                                                                            // use Ispec2WinFormsControl
                };
        }
    }
}

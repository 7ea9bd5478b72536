/*
 * Runs a test of an automation component and reports its outcome. Execute resolves the target
 * through GetAutomationToTest, opens its designer on the UI thread, and checks with the automation
 * test helper that it can be tested. It then runs the test through the autopilot test runner and
 * reports the description of the result status. GetAutomationToTest uses a preset AutomationId
 * first. With no name given, it next tries the active designer when that is an automation;
 * otherwise it fuzzy-matches a name against all automation files, confirming or letting the user
 * pick as needed. A null result ends Execute; any message has already been added.
 */
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix.Automation;
using RaltaRix.Design;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.RunTest
{
    [Service(typeof(IRunTestCapability), ServiceType.Capability)]
    public class RunTestCapability : BaseCapability, IRunTestCapability
    {
        private readonly IAutopilotTestRunner mAutopilotTestRunner;
        private readonly IComponentInfoService mCompInfoService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IComponentDictionaryService mCompDictionaryService;
        private readonly IAutomationTestHelper mAutomationTestHelper;
        private readonly IUIThreadInvoker mUIThreadInvoker;

        public RunTestCapability(IDIProvider diProvider, IAutopilotTestRunner autopilotTestRunner, IComponentInfoService compInfoService, IDesignerIndexService designerIndexService, IWorkspaceIndexService workspaceIndexService, IComponentDictionaryService compDictionaryService, IAutomationTestHelper automationTestHelper, IUIThreadInvoker uiThreadInvoker)
            : base(diProvider)
        {
            mAutopilotTestRunner = autopilotTestRunner;
            mCompInfoService = compInfoService;
            mDesignerIndexService = designerIndexService;
            mWorkspaceIndexService = workspaceIndexService;
            mCompDictionaryService = compDictionaryService;
            mAutomationTestHelper = automationTestHelper;
            mUIThreadInvoker = uiThreadInvoker;
        }

        [CapabilityInput]
        public string AutomationName { get; set; }
        /// <summary>
        /// If set before Execute, it is used directly and no matching happens; Execute then stores
        /// the resolved id here.
        /// </summary>
        public ComponentIdentity AutomationId { get; set; }

        public override void Execute()
        {
            AutomationId = GetAutomationToTest();

            if (ComponentIdentity.IsNullOrEmpty(AutomationId))
            {
                return;
            }

            AutopilotController.ShowIndicator("Testing");
            TestExecutionResult testResult;
            try
            {
                // Opening the designer touches the UI, so it runs on the UI thread before the
                // automator is looked up.
                mUIThreadInvoker.Invoke(() =>
                {
                    mDesignerIndexService.OpenDesigner(AutomationId.ToString(), true);
                });
                IAutomator automator = mCompDictionaryService.Get<IAutomator>(AutomationId, true);
                // When the automation cannot be tested, the helper's message is reported, and the
                // early return still clears the indicator through finally.
                if (!mAutomationTestHelper.CanTest(automator, false, out bool _, out string errorMessage))
                {
                    AutopilotController.AddResponse(errorMessage);
                    return;
                }

                testResult = mAutopilotTestRunner.RunTest(AutomationId, this);
            }
            finally
            {
                AutopilotController.ClearIndicator();
            }

            // After a cancellation, only a Cancelled or Stopped status is reported and other
            // statuses are suppressed. Without cancellation, every status description is reported.
            if (IsCanceled)
            {
                if (testResult.Status.In(TestDialogResultStatus.Cancelled, TestDialogResultStatus.Stopped))
                {
                    AutopilotController.AddResponse(testResult.Status.GetEnumDescription());
                }
            }
            else
            {
                AutopilotController.AddResponse(testResult.Status.GetEnumDescription());
            }
        }

        private ComponentIdentity GetAutomationToTest()
        {
            if (!ComponentIdentity.IsNullOrEmpty(AutomationId))
            {
                return AutomationId;
            }

            // Whitespace-only names count as missing, so the active designer is tried before
            // prompting.
            if (string.IsNullOrWhiteSpace(AutomationName))
            {
                FileInformation activeDesigner = mDesignerIndexService.GetActiveDesigner();

                // A designer is taken without prompting only when it is of Design type and its
                // component is an automation; otherwise the user is asked for a name.
                if (activeDesigner != null && activeDesigner.Type == DesignerType.Design)
                {
                    ComponentIdentity compId = new ComponentIdentity(activeDesigner.Id);

                    if (mCompInfoService.IsDesignComponentKind(compId, DesignComponentKind.Automation))
                    {
                        return compId;
                    }
                }

                AutomationName = AutopilotController.GetUserInput("What automation would you like to test?");
                if (IsCanceled)
                {
                    return null;
                }
            }

            // Only design files whose component is an automation are candidates, so other
            // component kinds can never match.
            IEnumerable<FileInformation> compFiles = mWorkspaceIndexService.GetAllFiles()
                                                                           .Where(f => f.Type == DesignerType.Design && mCompInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Automation));
            List<FuzzyMatchInfo> matches = FilterFuzzyMatches(FuzzyMatchService.FuzzyMatchScopeQualifiedComponents(AutomationName, compFiles)).ToList();

            if (matches.Count == 0)
            {
                AutopilotController.AddResponse($"Could not find automation matching '{AutomationName}'.");
                return null;
            }
            else if (matches.Count == 1)
            {
                // A single match is used without asking only when its confidence is at least High
                // and verbosity is not High. A lower-confidence match or High verbosity triggers a
                // yes/no confirmation, and declining returns null.
                if (matches[0].Confidence < FuzzyMatchConfidence.High || AutopilotConfigurationService.ConfirmationVerbosity == ConfirmationVerbosity.High)
                {
                    bool shouldTest = AutopilotController.GetConfirmation($"Do you want to test '{matches[0].DesignComponentName}'?");

                    if (IsCanceled || !shouldTest)
                    {
                        return null;
                    }
                }

                return matches[0].DesignComponentId;
            }

            // With several matches, the user chooses by display name, and the returned index
            // points back into the same matches list.
            int selectedMatchIndex = AutopilotController.GetUserChoice($"Multiple automations found matching '{AutomationName}'. Which one do you want to test?", matches.Select(match => match.DesignComponentName).ToArray());

            // A choice of -1 returns null, so nothing is tested.
            if (selectedMatchIndex == -1)
            {
                return null;
            }

            return matches[selectedMatchIndex].DesignComponentId;
        }
    }
}

/*
 * Generates unit tests for one automation through the autopilot chat. Execute first resolves the
 * target: a preset AutomationId, the automation in the active designer, or a fuzzy match on
 * AutomationName. It then checks that the file exists, lies outside special paths and is testable,
 * and opens its designer if needed. Next it reports the current test count and asks the generation
 * service for candidate test names, for the whole automation or only the selected blocks. At High
 * verbosity the user can narrow that list before the names and JSON go to the creation service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.GenerateUnitTests;

#pragma warning disable IDE0005 // Using directive is unnecessary.
#pragma warning restore IDE0005 // Using directive is unnecessary.

/// <inheritdoc />
[Service(typeof(IGenerateUnitTestsCapability), ServiceType.Capability, ExecuteFor = SupportedContainers.All)]
public class GenerateUnitTestsCapability : BaseCapability, IGenerateUnitTestsCapability
{
   private readonly IComponentInfoService mComponentInfoService;
   private readonly IDesignerIndexService mDesignerIndexService;
   private readonly IWorkspaceIndexService mWorkspaceIndexService;
   private readonly IUnitTestsGenerationService mUnitTestGenerationService;
   private readonly IAutopilotUnitTestCreationService mAutopilotUnitTestCreationService;
   private readonly IUnitTestsCapabilitiesService mUnitTestsCapabilitiesService;
   private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
   private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;
   private readonly IUIThreadInvoker mUIThreadInvoker;
   /// <summary>
   /// Lives only for the generation and creation step, so Cancel can stop in-flight service calls.
   /// </summary>
   private CancellationTokenSource mCancellationTokenSource;

   /// <inheritdoc />
   public GenerateUnitTestsCapability(
      IDIProvider diProvider,
      IComponentInfoService componentInfoService,
      IDesignerIndexService designerIndexService,
      IWorkspaceIndexService workspaceIndexService,
      IUnitTestsGenerationService unitTestGenerationService,
      IAutopilotUnitTestCreationService autopilotUnitTestCreationService,
      IUnitTestsCapabilitiesService unitTestsCapabilitiesService,
      IStudioScopedAutomationHelper scopedAutomationHelper,
      IWorkspaceSpecialPathService workspaceSpecialPathService,
      IUIThreadInvoker uiThreadInvoker)
      : base(diProvider)
   {
      mComponentInfoService = componentInfoService;
      mDesignerIndexService = designerIndexService;
      mWorkspaceIndexService = workspaceIndexService;
      mUnitTestGenerationService = unitTestGenerationService;
      mAutopilotUnitTestCreationService = autopilotUnitTestCreationService;
      mUnitTestsCapabilitiesService = unitTestsCapabilitiesService;
      mScopedAutomationHelper = scopedAutomationHelper;
      mWorkspaceSpecialPathService = workspaceSpecialPathService;
      mUIThreadInvoker = uiThreadInvoker;
   }

   /// <summary>
   /// The name of the automation, which is used for fuzzy matching.
   /// </summary>
   [CapabilityInput]
   public string AutomationName { get; set; }

   /// <summary>
   /// The component identity of the automation to generate unit tests for.
   /// </summary>
   public ComponentIdentity AutomationId { get; set; }

   /// <summary>
   /// The part ids of blocks to generate unit tests for. When provided, only the specified blocks
   /// are analyzed rather than the entire automation.
   /// </summary>
   public IEnumerable<int> SelectedBlockPartIds { get; set; }

   /// <inheritdoc />
   public override void Execute()
   {
      // Overwrites AutomationId with the resolved target. A null or empty result means the user
      // declined or cancelled, or nothing matched, and any message has already been shown.
      AutomationId = GetAutomationToGenerateUnitTests();
      if (ComponentIdentity.IsNullOrEmpty(AutomationId))
      {
         return;
      }

      if (!ValidateAutomationEligibility())
      {
         return;
      }

      // Opening the designer must happen on the UI thread, and it is skipped when the designer is
      // already open.
      if (!mDesignerIndexService.IsDesignerOpen(AutomationId.ToString()))
      {
         mUIThreadInvoker.Invoke(() =>
         {
            mDesignerIndexService.OpenDesigner(AutomationId.ToString(), true);
         });
      }

      // A null selection and an empty selection both mean the whole automation.
      bool hasSelectedBlocks = SelectedBlockPartIds != null && SelectedBlockPartIds.Any();
      if (hasSelectedBlocks)
      {
         // The second argument adds the plural suffix: three blocks give "Generate unit tests: 3
         // blocks selected", and one block gives "1 block selected".
         string scopeMessage = string.Format(
            GENERATE_UNIT_TESTS_FOR_BLOCKS_FORMAT,
            SelectedBlockPartIds.Count(),
            SelectedBlockPartIds.Count() == 1 ? "" : "s");

         AutopilotController.AddResponse("You", scopeMessage);
      }

      // Falls back to the ChildId text when the helper returns no scope-qualified name.
      // ValidateAutomationEligibility and the active-designer path use the same fallback.
      string displayName = mScopedAutomationHelper.GetScopeQualifiedName(AutomationId.ToString()) ?? AutomationId.ChildId.ToString();
      int existingTestCount = mUnitTestGenerationService.GetExistingTestCaseCount(AutomationId);

      if (existingTestCount > 0)
      {
         // Example: two existing tests on "Main" give "Main has 2 existing unit tests." followed
         // by a newline and a space.
         AutopilotController.ShowResponse(string.Format(
            EXISTING_UNIT_TESTS_FORMAT,
            displayName,
            existingTestCount,
            existingTestCount == 1 ? "unit test" : "unit tests"));
      }
      else
      {
         AutopilotController.ShowResponse(string.Format(NO_EXISTING_UNIT_TESTS_FORMAT, displayName));
      }

      AutopilotController.ShowIndicator(DETECTING_UNIT_TESTS);

      // Created just before the long-running calls; finally disposes it and clears the field.
      mCancellationTokenSource = new CancellationTokenSource();

      try
      {
         // When the user has selected specific blocks, generate tests only for those blocks.
         // Otherwise, generate tests for the automation as a whole.
         GetTestCasesResponse response = hasSelectedBlocks
            ? mUnitTestGenerationService.GenerateUnitTestsForBlocks(AutomationId, SelectedBlockPartIds, mCancellationTokenSource.Token)
            : mUnitTestGenerationService.GenerateUnitTests(AutomationId, mCancellationTokenSource.Token);
         // A null response, or a cancel during generation, ends the run without any message.
         if (response == null || IsCanceled)
         {
            return;
         }

         if (response.TestCaseNames == null || !response.TestCaseNames.Any())
         {
            AutopilotController.ShowResponse(NO_ADDITIONAL_UNIT_TESTS_IDENTIFIED);
            return;
         }

         // Let the user pick which tests to generate when verbosity is Verbose or higher
         List<string> selectedTestCaseNames = response.TestCaseNames.ToList();
         // Only at High verbosity is the user asked to pick; otherwise every suggested name is
         // kept.
         if (AutopilotConfigurationService.ConfirmationVerbosity.In(ConfirmationVerbosity.High))
         {
            // Every suggestion starts selected, so confirming unchanged keeps them all. Each test
            // name is used as both the text and the value.
            var choices = new SelectionChoices
            {
               Question = NEW_UNIT_TESTS_IDENTIFIED_FORMAT,
               HeaderText = "Select the tests you want to add",
               Operation = MultiSelectOperation.GenerateUnitTests,
               Choices = response.TestCaseNames
               .Select(name => new SelectionChoice
               {
                  Text = name,
                  IsSelected = true,
                  Value = name
               })
            };
            IReadOnlyList<SelectionChoice> chosenTests = AutopilotController.GetUserChoices(choices);
            if (IsCanceled)
            {
               return;
            }

            // Deselecting everything ends the run without creating tests or showing a message.
            if (chosenTests.Count == 0)
            {
               return;
            }

            // Chosen names are read back from Text, which holds the test name.
            selectedTestCaseNames = chosenTests.Select(c => c.Text).ToList();

            // Example: two picks give "2 test cases chosen from the list for generation."
            string confirmationMessage = string.Format(
                 UNIT_TESTS_CHOSEN_FORMAT,
                 selectedTestCaseNames.Count,
                 selectedTestCaseNames.Count == 1 ? "test case" : "test cases");

            AutopilotController.AddResponse("You", confirmationMessage);
         }

         // The full JSON from the service is passed along with the chosen names. The same token is
         // passed too, so Cancel also reaches test creation.
         mAutopilotUnitTestCreationService.CreateTestCases(
            AutomationId,
            response.TestCasesJson,
            selectedTestCaseNames,
            mCancellationTokenSource.Token);
      }
      finally
      {
         // Runs on every exit from the try, including the early returns. This clears the indicator
         // shown before the try and makes sure the token source is never reused.
         AutopilotController.ClearIndicator();
         mCancellationTokenSource.Dispose();
         mCancellationTokenSource = null;
      }
   }

   /// <inheritdoc />
   public override void Cancel()
   {
      // Null-conditional because Cancel can arrive outside the window in which the source exists.
      mCancellationTokenSource?.Cancel();
      base.Cancel();
   }

   /// <summary>
   /// Resolution order: an AutomationId already set by the caller wins. Without a name, the active
   /// automation designer is tried next, then a name is asked from the user. That name is finally
   /// fuzzy-matched against every automation file in the workspace. Returns null whenever the user
   /// declines or cancels, or nothing matches.
   /// </summary>
   private ComponentIdentity GetAutomationToGenerateUnitTests()
   {
      if (!ComponentIdentity.IsNullOrEmpty(AutomationId))
      {
         return AutomationId;
      }

      // If no name was provided, default to the automation open in the active designer.
      // This allows users to simply say "generate unit tests" when working on the
      // automation directly, without needing to specify its name.
      if (string.IsNullOrWhiteSpace(AutomationName))
      {
         FileInformation activeDesigner = mDesignerIndexService.GetActiveDesigner();
         // The property pattern also rejects a null active designer.
         if (activeDesigner is { Type: DesignerType.Automation })
         {
            var activeId = new ComponentIdentity(activeDesigner.Id);
            // The designer type alone is not enough; the component itself must be an automation,
            // otherwise the user is asked for a name.
            if (mComponentInfoService.IsDesignComponentKind(activeId, DesignComponentKind.Automation))
            {
               // Using the active automation is confirmed first only at High verbosity.
               if (AutopilotConfigurationService.ConfirmationVerbosity == ConfirmationVerbosity.High)
               {
                  string displayName = mScopedAutomationHelper.GetScopeQualifiedName(activeId.ToString()) ?? activeId.ChildId.ToString();
                  bool confirmed = AutopilotController.GetConfirmation(string.Format(CONFIRM_GENERATE_UNIT_TESTS_FORMAT, displayName));
                  if (IsCanceled || !confirmed)
                  {
                     return null;
                  }
               }

               return activeId;
            }
         }

         // Reached when no usable automation designer is active. The answer replaces
         // AutomationName for the matching below.
         AutomationName = AutopilotController.GetUserInput(WHAT_AUTOMATION_TO_GENERATE_UNIT_TESTS);
         if (IsCanceled)
         {
            return null;
         }
      }

      // Candidates are workspace files whose designer type and component kind are both automation.
      IEnumerable<FileInformation> files = mWorkspaceIndexService.GetAllFiles()
         .Where(f => f.Type == DesignerType.Automation && mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Automation));

      List<FuzzyMatchInfo> fuzzyMatches = FilterFuzzyMatches(FuzzyMatchService.FuzzyMatchScopeQualifiedComponents(AutomationName, files))
         .ToList();
      // When nothing matches, the message repeats the name that was searched for, and null is
      // returned.
      if (fuzzyMatches.Count == 0)
      {
         AutopilotController.AddResponse(string.Format(NO_AUTOMATION_NAMED_FORMAT, AutomationName));
         return null;
      }

      if (fuzzyMatches.Count == 1)
      {
         // A single match is confirmed when it is less than exact, or always at High verbosity. An
         // exact match at lower verbosity is used straight away.
         if (fuzzyMatches[0].Confidence < FuzzyMatchConfidence.Exact || AutopilotConfigurationService.ConfirmationVerbosity == ConfirmationVerbosity.High)
         {
            bool confirmed = AutopilotController.GetConfirmation(string.Format(CONFIRM_GENERATE_UNIT_TESTS_FORMAT, fuzzyMatches[0].DesignComponentName));
            if (IsCanceled || !confirmed)
            {
               return null;
            }
         }

         return fuzzyMatches[0].DesignComponentId;
      }

      // Several matches are offered by display name, and the returned index maps back into
      // fuzzyMatches; -1 means no choice was made.
      int selectedIndex = AutopilotController.GetUserChoice(
         string.Format(MULTIPLE_AUTOMATIONS_FOUND_FORMAT, AutomationName),
         fuzzyMatches.Select(match => match.DesignComponentName).ToArray());
      if (selectedIndex == -1)
      {
         return null;
      }

      return fuzzyMatches[selectedIndex].DesignComponentId;
   }

   /// <summary>
   /// Checks run in order and stop at the first failure, each with its own message. The file must
   /// be in the workspace index, must not lie under a special path, and must pass the capabilities
   /// service's testability check.
   /// </summary>
   private bool ValidateAutomationEligibility()
   {
      string displayName = mScopedAutomationHelper.GetScopeQualifiedName(AutomationId.ToString()) ?? AutomationId.ChildId.ToString();
      FileInformation fileInfo = mWorkspaceIndexService.GetFileById(AutomationId.ToString());
      if (fileInfo == null)
      {
         AutopilotController.AddResponse(string.Format(NO_AUTOMATION_NAMED_FORMAT, displayName));
         return false;
      }

      if (mWorkspaceSpecialPathService.IsUnderSpecialPath(fileInfo.Path))
      {
         AutopilotController.AddResponse(string.Format(LOCKED_ASSET_FORMAT, displayName));
         return false;
      }

      if (!mUnitTestsCapabilitiesService.IsAutomationTestable(fileInfo))
      {
         AutopilotController.AddResponse(string.Format(NO_ENTRY_POINT_FORMAT, displayName));
         return false;
      }

      return true;
   }

   /// <summary>
   /// These messages are protected internal, so derived types and the same assembly can use them.
   /// Their numbered placeholders are filled by string.Format at each call site in the order shown
   /// there.
   /// </summary>
   protected internal const string FAILED_TO_GENERATE_UNIT_TESTS = "Failed to generate unit tests for '{0}'.";
   protected internal const string DETECTING_UNIT_TESTS = "Detecting unit tests";
   protected internal const string GENERATE_UNIT_TESTS_FOR_BLOCKS_FORMAT = "Generate unit tests: {0} block{1} selected";
   protected internal const string CONFIRM_GENERATE_UNIT_TESTS_FORMAT = "Do you want to generate unit tests for '{0}'?";
   protected internal const string WHAT_AUTOMATION_TO_GENERATE_UNIT_TESTS = "What automation do you want to generate unit tests for?";
   protected internal const string NO_AUTOMATION_NAMED_FORMAT = "There is no automation named '{0}' in this project.";
   protected internal const string MULTIPLE_AUTOMATIONS_FOUND_FORMAT = "Multiple automations found matching '{0}'. Which one do you want to generate unit tests for?";
   protected internal const string LOCKED_ASSET_FORMAT = "You can't generate unit tests because '{0}' is a locked asset method.";
   protected internal const string NO_ENTRY_POINT_FORMAT = "You can't generate unit tests because '{0}' doesn't have an entry point.";
   protected internal const string EXISTING_UNIT_TESTS_FORMAT = "{0} has {1} existing {2}.\n ";
   protected internal const string NO_EXISTING_UNIT_TESTS_FORMAT = "{0} doesn't have any unit tests yet.";
   protected internal const string NEW_UNIT_TESTS_IDENTIFIED_FORMAT = "Here's a list of tests that would be useful:";
   protected internal const string NO_ADDITIONAL_UNIT_TESTS_IDENTIFIED = "No additional unit tests were identified.";
   protected internal const string UNIT_TESTS_CHOSEN_FORMAT = "{0} {1} chosen from the list for generation.";
}

/*
 * Walks the user through merging two open automations into a new one. Each automation is resolved
 * from a typed name, from the active designer, or from a pick list. The code then checks that the
 * two differ and share a scope, asks for a name, combines their Rasl and adds the result as a new
 * automation. Execute fills the paired name and identity properties step by step, and an identity
 * that is already set skips the name lookup for that side. GetAutomationToCombine fuzzy-matches a
 * name against open automation designers and passes ties to GetBestMatchFromUser. Designer and
 * workspace changes go through the UI thread invoker, and each prompt is followed by a cancel
 * check that ends the run.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.Autopilot.Design.Capabilities.CombineAutomations;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.CombineAutomations;

/// <summary>
/// Registered as a singleton, so the inputs and identities are instance state on one shared object,
/// and Execute never clears them itself.
/// </summary>
[Service(typeof(ICombineAutomationsCapability), ServiceType.Singleton, SupportedContainers.VisualStudio)]
public class CombineAutomationsCapability : BaseProjectItemCapability, ICombineAutomationsCapability
{
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IRaslAutomationHelperService mRaslAutomationHelperService;
    private readonly IRaslGenerator mRaslGenerator;
    private readonly IRaslAutomationManager mRaslAutomationManager;
    private readonly IUIThreadInvoker mUiThreadInvoker;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;

    /// <summary>
    /// These questions serve both the free-text prompts and the pick list for the second
    /// automation.
    /// </summary>
    private const string FIRST_AUTOMATION_QUESTION = "What is the name of the first automation you want to combine?";
    private const string SECOND_AUTOMATION_QUESTION = "What is the name of the second automation you want to combine?";

    /// <summary>
    /// Free-text name of the first automation. When it is empty, Execute falls back to the active
    /// designer or asks the user.
    /// </summary>
    [CapabilityInput]
    public string AutomationName1 { get; set; }
    [CapabilityInput]
    public string AutomationName2 { get; set; }
    /// <summary>
    /// Resolved identity of the first automation. When it is already set, Execute skips the fuzzy
    /// name lookup for that side.
    /// </summary>
    public ComponentIdentity AutomationId1 { get; set; }
    public ComponentIdentity AutomationId2 { get; set; }

    public CombineAutomationsCapability(IDIProvider dIProvider, IDesignerIndexService designerIndexService, 
        IRaslAutomationHelperService raslAutomationHelperService, IRaslGenerator raslGenerator, 
        IRaslAutomationManager raslAutomationManager, IUIThreadInvoker uiThreadInvoker, IWorkspaceIndexService workspaceIndexService)
        : base(dIProvider)
    {
        mDesignerIndexService = designerIndexService;
        mRaslAutomationHelperService = raslAutomationHelperService;
        mRaslGenerator = raslGenerator;
        mRaslAutomationManager = raslAutomationManager;
        mUiThreadInvoker = uiThreadInvoker;
        mWorkspaceIndexService = workspaceIndexService;
    }

    public override void Execute()
    {
        // 1. Collect the automations to combine if the AutomationName1 and AutomationName2 inputs are not provided, we need to ask the user for these inputs.
        if (string.IsNullOrWhiteSpace(AutomationName1) && string.IsNullOrWhiteSpace(AutomationName2))
        {
            // With both names empty, both are asked for as free text before any fallback to the
            // active designer is tried.
            AutomationName1 = AutopilotController.GetUserInput(FIRST_AUTOMATION_QUESTION);

            if (IsCanceled)
            {
                return;
            }

            AutomationName2 = AutopilotController.GetUserInput(SECOND_AUTOMATION_QUESTION);

            if (IsCanceled)
            {
                return;
            }
        }

        // Only the first side may come from the active automation designer, and the user is asked
        // by name only when no automation designer is active.
        if (string.IsNullOrWhiteSpace(AutomationName1))
        {
            AutomationId1 = GetActiveDesignComponentId(DesignComponentKind.Automation);

            if (ComponentIdentity.IsNullOrEmpty(AutomationId1))
            {
                AutomationName1 = AutopilotController.GetUserInput(FIRST_AUTOMATION_QUESTION);

                if (IsCanceled)
                {
                    return;
                }
            }
        }

        // A typed name is matched against the open designers and replaced by the matched name. For
        // a single scoped match that name has its container prefixed, e.g. 'Orders.Load'.
        if (ComponentIdentity.IsNullOrEmpty(AutomationId1))
        {
            AutomationId1 = GetAutomationToCombine(AutomationName1, out var matchedAutomationName1);

            if (ComponentIdentity.IsNullOrEmpty(AutomationId1))
            {
                AutopilotController.AddResponse($"Could not find matching automation for '{AutomationName1}'. Please try again.");
                return;
            }

            AutomationName1 = matchedAutomationName1;
        }

        // With no second name, the user picks from open automations other than the first. The list
        // is limited to the first one's scope container when it has one, and to unscoped
        // automations otherwise.
        if (string.IsNullOrWhiteSpace(AutomationName2))
        {
            string scopedContainerId1 = StudioScopedAutomationHelper.GetScopedContainerId(AutomationId1.ToString());
            IList<ComponentIdentity> automations;
            string[] automationNames;
            
            if (scopedContainerId1 != null)
            {
                // Show automations in the same scope as the container.
                automations = StudioScopedAutomationHelper.GetScopedAutomationIds(scopedContainerId1, false)
                 .Where(scopedAutomation => mDesignerIndexService.IsDesignerOpen(scopedAutomation) && !string.Equals(ComponentInfoService.GetName(new ComponentIdentity(scopedAutomation)), AutomationName1))
                 .Select(scopedAutomation => new ComponentIdentity(scopedAutomation))
                 .ToList();

                // These are the display names for the choice prompt, and the index the user picks
                // is applied to both automationNames and automations.
                automationNames = automations
                    .Select(scopedAutomation => ComponentInfoService.GetName(new ComponentIdentity(scopedAutomation)))
                    .Where(scopedAutomation => !string.Equals(scopedAutomation, AutomationName1, System.StringComparison.InvariantCultureIgnoreCase))
                    .ToArray();
            }
            else
            {
                // Only show non-scoped automations.
                automations = mDesignerIndexService.GetOpenDesigners()
                    .Select(f => new ComponentIdentity(f.Id))
                    .Where(id => ComponentInfoService.IsDesignComponentKind(id, DesignComponentKind.Automation) 
                        && !StudioScopedAutomationHelper.IsScoped(id.ToString()) 
                        && !string.Equals(ComponentInfoService.GetName(id), AutomationName1))
                    .ToList();

                automationNames = automations
                    .Select(id => ComponentInfoService.GetName(id))
                    .Where(automationName => !string.Equals(automationName, AutomationName1, System.StringComparison.InvariantCultureIgnoreCase))
                    .ToArray();
            }
            
            // An empty candidate list ends the run with a message instead of showing an empty
            // prompt.
            if (automationNames.Length == 0)
            {
                AutopilotController.AddResponse("No other open automations found to combine with. Please try again.");
                return;
            }

            int userChoice = AutopilotController.GetUserChoice(SECOND_AUTOMATION_QUESTION, automationNames);

            if (IsCanceled)
            {
                return;
            }

            // A negative choice ends the run without any message.
            if (userChoice < 0)
            {
                return;
            }

            AutomationName2 = automationNames[userChoice];
            AutomationId2 = automations[userChoice];
        }

        // Only a typed second name arrives here unresolved, because a picked entry has already set
        // AutomationId2.
        if (ComponentIdentity.IsNullOrEmpty(AutomationId2))
        {
            AutomationId2 = GetAutomationToCombine(AutomationName2, out var matchedAutomationName2);

            if (ComponentIdentity.IsNullOrEmpty(AutomationId2))
            {
                AutopilotController.AddResponse($"Could not find matching automation for '{AutomationName2}'. Please try again.");
                return;
            }

            AutomationName2 = matchedAutomationName2;
        }
        
        // Comparing identities catches two names that resolved to the same designer, such as two
        // fuzzy inputs that both match one automation.
        if (AutomationId1.Equals(AutomationId2))
        {
            AutopilotController.AddResponse("You cannot combine the same automation with itself. Please try again.");
            return;
        }

        // 3. Combine the automations and put Automation 1 first, Automation 2 following.
        if (VerbosityAtLeast(ConfirmationVerbosity.High))
        {
            // Only at High confirmation verbosity may the user swap the order. Choice 1 is
            // 'Reverse the order', and the final order decides which Rasl goes first into
            // CombineRasl.
            int userChoice = AutopilotController.GetUserChoice($"We will combine the automations and put '{AutomationName1}' first, with '{AutomationName2}' to follow.", ["Sounds good", "Reverse the order"]);

            if (IsCanceled)
            {
                return;
            }

            if (userChoice < 0)
            {
                return;
            }

            if (userChoice == 1)
            {
                // Reverse order so that '2' first, with '1' to follow.
                var tempAutomationName = AutomationName1;
                // Names and identities are swapped together so each name stays paired with its own
                // identity.
                var tempAutomationId = AutomationId1;
                AutomationName1 = AutomationName2;
                AutomationId1 = AutomationId2;
                AutomationName2 = tempAutomationName;
                AutomationId2 = tempAutomationId;
            }
        }

        // Opens any source designer that is closed, on the UI thread, before its Rasl is read
        // below.
        if (!mDesignerIndexService.IsDesignerOpen(AutomationId1.ToString()))
        {
            mUiThreadInvoker.Invoke(() =>
            {
                mDesignerIndexService.OpenDesigner(AutomationId1.ToString());
            });
        }

        if (!mDesignerIndexService.IsDesignerOpen(AutomationId2.ToString()))
        {
            mUiThreadInvoker.Invoke(() =>
            {
                mDesignerIndexService.OpenDesigner(AutomationId2.ToString());
            });
        }

        // The scope check runs after any reorder and opening. Two unscoped automations yield equal
        // container ids and pass, while a scoped and an unscoped pair are refused.
        string automationId1Scope = StudioScopedAutomationHelper.GetScopedContainerId(AutomationId1.ToString());
        string automationId2Scope = StudioScopedAutomationHelper.GetScopedContainerId(AutomationId2.ToString());
        if (!string.Equals(automationId1Scope, automationId2Scope))
        {
            AutopilotController.AddResponse("You can only combine automations within the same scope. Please try again.");
            return;
        }

        var automationNameQuestion = "What would you like to name the combined automation?";
        // The combined name is passed to AddAutomation exactly as typed.
        var combinedAutomationName = AutopilotController.GetUserInput(automationNameQuestion);

        if (IsCanceled)
        {
            return;
        }

        // The indicator covers the read and combine steps, and the finally clears it even if they
        // throw; the exception still leaves Execute.
        AutopilotController.ShowIndicator("Processing");

        // These are declared outside the try so the keep-or-discard step after it can use the
        // source and combined file info.
        FileInformation fileInfo1 = null;
        FileInformation fileInfo2 = null;
        FileInformation combinedFileInfo = null;

        try
        {
            // Rasl is read in the confirmed order, so CombineRasl gets the first automation's Rasl
            // as its first argument.
            var automation1Rasl = mRaslAutomationHelperService.GetRasl(AutomationId1, out _, out fileInfo1);
            var automation2Rasl = mRaslAutomationHelperService.GetRasl(AutomationId2, out _, out fileInfo2);

            RaslResponse combinedRasl = mRaslGenerator.CombineRasl(automation1Rasl, automation2Rasl);

            // Adding the combined automation and opening its designer run on the UI thread, and
            // combinedFileInfo assigned here is read by the discard steps.
            mUiThreadInvoker.Invoke(() =>
            {
                combinedFileInfo = mRaslAutomationManager.AddAutomation(combinedAutomationName, combinedRasl.Rasl, combinedRasl.Details);
                mDesignerIndexService.OpenDesigner(combinedFileInfo.Id);
            });
        }
        finally
        {
            AutopilotController.ClearIndicator();
        }

        AutopilotController.AddResponse("Finished combining the requested automations.");

        // Choice 1 ('No') discards the result by reopening the first source designer and removing
        // the combined file from the workspace. Any other answer, including a negative index,
        // keeps it.
        int discardChangesUserChoice = AutopilotController.GetUserChoice("Would you like to keep the combined changes?", ["Yes", "No"]);
        
        // Cancelling this last question is handled the same as answering No.
        if (IsCanceled)
        {
            mUiThreadInvoker.Invoke(() =>
            {
                mDesignerIndexService.OpenDesigner(fileInfo1.Id);
                mWorkspaceIndexService.RemoveFile(combinedFileInfo.Path);
            });

            return;
        }

        if (discardChangesUserChoice == 1)
        {
            mUiThreadInvoker.Invoke(() =>
            {
                mDesignerIndexService.OpenDesigner(fileInfo1.Id);
                mWorkspaceIndexService.RemoveFile(combinedFileInfo.Path);
            });
        }
    }

    /// <summary>
    /// Attempts to get the component to use of the given automation name by searching all open design instances.
    /// If multiple automations are found, the user will be prompted to select which automation to use.
    /// </summary>
    private ComponentIdentity GetAutomationToCombine(string automationName, out string matchedAutomationName)
    {
        ComponentIdentity componentIdentity = null;
        matchedAutomationName = null;
        
        // A blank name returns null with matchedAutomationName null, which Execute reports as no
        // match.
        if (string.IsNullOrWhiteSpace(automationName))
        {
            return null;
        }

        // Only open designers of automation kind are candidates. allAutomationNames keeps the
        // order of allDesigners so that match indexes map back to files.
        IList<FileInformation> allDesigners = mDesignerIndexService.GetOpenDesigners().Where(f => ComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Automation)).ToList();
        IList<string> allAutomationNames = allDesigners.Select(f => ComponentInfoService.GetName(new ComponentIdentity(f.Id))).ToList();
        
        IList<string> bestMatches = FuzzyMatchService.GetBestFuzzyMatches(automationName, allAutomationNames, out var confidence,
            out int[] bestMatchIndexes).ToList();

        FileInformation bestMatchFile = null;
        // Several matches go to the user, and the name returned is the bare match they chose.
        if (bestMatches.Count > 1)
        {
            var clarificationQuestion = $"Multiple automations found matching '{automationName}'. Please select the desired automation to combine.";
            matchedAutomationName = GetBestMatchFromUser(clarificationQuestion, bestMatches, allDesigners, bestMatchIndexes, out bestMatchFile);
        }
        else if (bestMatches.Count == 1)
        {
            // For a single match, its file is found through the first match index. A scoped file
            // gets its container name prefixed, e.g. container 'Orders' and match 'Load' give
            // 'Orders.Load'.
            bestMatchFile = allDesigners[bestMatchIndexes[0]];
            var container = StudioScopedAutomationHelper.GetScopedContainerId(bestMatchFile.Id);
            if (!string.IsNullOrWhiteSpace(container))
            {
                matchedAutomationName = ComponentInfoService.GetName(new ComponentIdentity(container)) + "." +  bestMatches[0];
            }
            else
            {
                matchedAutomationName = bestMatches[0];
            }
        }

        // With no match, or a cancelled choice, bestMatchFile stays null and the method returns
        // null.
        if (bestMatchFile != null)
        {
            componentIdentity = new(bestMatchFile.Id);
        }

        return componentIdentity;
    }

    /// <summary>
    /// Prompts the user to provide a clarification and returns the selected option.
    /// </summary>
    private string GetBestMatchFromUser(string message, IEnumerable<string> bestMatches, IList<FileInformation> files, int[] matchIndexes, out FileInformation bestMatchFile)
    {
        bestMatchFile = null;
        IList<string> matches = new List<string>();
        IList<FileInformation> bestMatchFiles = new List<FileInformation>();
        string[] matchArray = bestMatches.ToArray();

        // Builds parallel lists so that position i pairs the i-th match name with the file at
        // matchIndexes[i]. bestMatches and matchIndexes must have the same order and length.
        for (int i = 0; i < matchIndexes.Length; i++)
        {
            var bestMatchIndex = matchIndexes[i];
            bestMatchFiles.Add(files[bestMatchIndex]);
            matches.Add(matchArray[i]);
        }

        // The user picks by position in matchArray, and that position indexes both lists.
        int bestMatchIdx = AutopilotController.GetUserChoice(message, matchArray);

        // Cancel or a negative choice returns null and leaves bestMatchFile null, so the caller
        // gets a null identity.
        if (IsCanceled)
        {
            return null;
        }

        if (bestMatchIdx < 0)
        {
            return null;
        }

        bestMatchFile = bestMatchFiles[bestMatchIdx];

        return matches[bestMatchIdx];
    }
}

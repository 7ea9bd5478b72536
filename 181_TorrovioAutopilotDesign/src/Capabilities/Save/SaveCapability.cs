/*
 * Lets the user save one unsaved project item, or all of them. Dirty designers are read once into
 * an array, and their scope-qualified names are built in the same order, so the user's pick maps
 * back to its file by index. With several items, a "Save all" entry is placed first and delegates
 * to the save-all capability. With a single item, an optional yes/no confirmation is asked first.
 * The chosen name and file are then passed to the save-project-item capability.
 */
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using System.ComponentModel.Design;
using System.Linq;
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Save
{
    [Service(typeof(ISaveCapability))]
    public class SaveCapability : BaseCapability, ISaveCapability
    {
        private const string SAVE_ALL_CAPABILITY = "Save all";

        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        public SaveCapability(
            IDIProvider diProvider,
            IWorkspaceIndexService workspaceIndexService,
            IDesignerIndexService designerIndexService,
            IStudioScopedAutomationHelper studioScopedAutomationHelper)
                : base(diProvider)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mDesignerIndexService = designerIndexService;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
        }

        public override void Execute()
        {
            FileInformation[] dirtyDesigners = mDesignerIndexService.GetDirtyDesigners().ToArray();
            // Returning on an empty list also guarantees that selectedNames[0] exists in the
            // single-item branch below.
            if (dirtyDesigners.Length == 0)
            {
                AutopilotController.AddResponse("No unsaved project items found.");
                return;
            }

            string[] selectedNames = dirtyDesigners
                .Select(f => mStudioScopedAutomationHelper.GetScopeQualifiedName(f.Id))
                .ToArray();

            string chosenName;
            FileInformation chosenFileInfo;
            // "Save all" is offered only when more than one item is dirty. A single item goes
            // through the confirmation path instead.
            if (selectedNames.Length > 1)
            {
                string[] choices = selectedNames
                    .Prepend(SAVE_ALL_CAPABILITY)
                    .ToArray();

                int response = AutopilotController.GetUserChoice(
                    "What would you like to save?",
                    choices);
                if (response < 0 || IsCanceled) return;

                if (response == 0)
                {
                    ExecuteCapability<SaveAll.ISaveAllCapability>();
                    return;
                }
                // Because "Save all" sits at index 0, choice n is dirty designer n - 1. For
                // example, picking 2 saves dirtyDesigners[1].
                chosenName = choices[response];
                chosenFileInfo = dirtyDesigners[response - 1];
            }
            else
            {
                if (!ConfirmSingleResult(selectedNames[0])) return;
                chosenName = selectedNames[0];
                chosenFileInfo = dirtyDesigners[0];
            }

            // Both the name and the file are set on the child capability. With the file present,
            // SaveProjectItemCapability saves it directly instead of fuzzy-matching the name.
            ExecuteCapability<SaveProjectItem.ISaveProjectItemCapability>(capability =>
            {
                capability.DesignCompName = chosenName;
                capability.DesignCompFileInformation = chosenFileInfo;
            });
        }

        private bool ConfirmSingleResult(string componentName)
        {
            // Below Low verbosity no question is asked, and the single item is treated as
            // confirmed.
            if (!VerbosityAtLeast(ConfirmationVerbosity.Low)) return true;

            int response = AutopilotController.GetUserChoice(
                $"Do you want to save {componentName}?",
                new[] { "Yes", "No"});
            // A cancelled prompt counts as "No". Otherwise only index 0 ("Yes") confirms.
            if (IsCanceled) return false;

            return response == 0;
        }
    }
}

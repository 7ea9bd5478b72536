/*
 * Picks one unsaved designer and saves it through the designer helper. Names are built in the same
 * order as the dirty list, so one index selects both the file id and its display name. Several
 * dirty items always prompt for a choice. A single item is confirmed only at Medium verbosity or
 * above, and is otherwise saved at once. The inputs passed to Execute are not read.
 */
using Torrovio.Autopilot.Design.Services;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.Save
{
    [Service(typeof(ISaveDirtyDesignerWorkflow))]
    public class SaveDirtyDesignerWorkflow : BaseWorkflow, ISaveDirtyDesignerWorkflow
    {
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        private readonly IAutopilotDesignerHelper mAutopilotDesignerHelper;
        public SaveDirtyDesignerWorkflow(
            IDIProvider dIProvider,
            IDesignerIndexService designerIndexService,
            IStudioScopedAutomationHelper studioScopedAutomationHelper,
            IAutopilotDesignerHelper autopilotDesignerHelper) : base(dIProvider)
        {
            mDesignerIndexService = designerIndexService;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
            mAutopilotDesignerHelper = autopilotDesignerHelper;
        }

        public override void Execute(params object[] inputs)
        {
            var DirtyDesigners = mDesignerIndexService.GetDirtyDesigners().ToArray();
            // Returning here on an empty list guarantees that index 0 exists in the single-item
            // branches below.
            if (DirtyDesigners.Length == 0)
            {
                AutopilotController.AddResponse("There are no project items that need to be saved. Please try again.");
                return;
            }

            var saveNames = DirtyDesigners
                .Select(f => mStudioScopedAutomationHelper.GetScopeQualifiedName(f.Id))
                .ToArray();

            // With more than one item, the user must always choose, whatever the verbosity.
            if (DirtyDesigners.Length > 1)
            {
                string question = "Which project item would you like to save?";
                int saveResponse = AutopilotController.GetUserChoice(question, saveNames.ToArray());
                if (saveResponse < 0 || IsCanceled) return;

                // There is no "Save all" entry here, so the response index maps straight onto
                // DirtyDesigners with no offset.
                mAutopilotDesignerHelper.SaveDesigner(DirtyDesigners[saveResponse].Id, saveNames[saveResponse]);
            }
            else if (VerbosityAtLeast(ConfirmationVerbosity.Medium))
            {
                int saveResponse = AutopilotController.GetUserChoice(
                    $"Would you like to save the project item '{saveNames[0]}'?",
                    new[] { "Yes", "No"});
                if (saveResponse < 0 || IsCanceled) return;

                // Index 1 is "No". Returning here leaves the item unsaved and adds no message.
                if (saveResponse == 1) return;
                mAutopilotDesignerHelper.SaveDesigner(DirtyDesigners[0].Id, saveNames[0]);
            }
            else
            {
                // Below Medium verbosity, the only dirty item is saved without asking.
                mAutopilotDesignerHelper.SaveDesigner(DirtyDesigners[0].Id, saveNames[0]);
            }
        }
    }
}

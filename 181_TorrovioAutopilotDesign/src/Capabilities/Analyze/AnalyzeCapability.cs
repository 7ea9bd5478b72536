/*
 * Lets the user pick what to analyze and dispatches to the matching analysis capability. Execute
 * builds a menu. It starts with the active designer's scope-qualified name when the analysis
 * manager can analyze that designer, followed by two fixed entries. The chosen index then leads
 * either to the project-item capability with that name preset, or through the menu text to the
 * private ExecuteCapability switch.
 */
using RaltaRix;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.Analyze
{
    [Service(typeof(IAnalyzeCapability), ServiceType.Singleton, SupportedContainers.All)]
    public class AnalyzeCapability : BaseCapability, IAnalyzeCapability
    {
        /// <summary>
        /// These strings are both menu labels and switch case labels, so the shown text and the
        /// dispatch keys must stay identical.
        /// </summary>
        private const string DIFFERENT_PROJECT_ITEM_CAPABILITY = "A different project item";
        private const string PROJECT_CAPABILITY = "Analyze project";

        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        private readonly IProjectAnalysisManager mProjectAnalysisManager;

        public AnalyzeCapability(IDIProvider diProvider, IDesignerIndexService designerIndexService,
            IStudioScopedAutomationHelper studioScopedAutomationHelper, IProjectAnalysisManager projectAnalysisManager)
            : base(diProvider)
        {
            mDesignerIndexService = designerIndexService;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
            mProjectAnalysisManager = projectAnalysisManager;
        }

        public override void Execute()
        {
            List<string> items = new List<string>();

            FileInformation activeDesigner = mDesignerIndexService.GetActiveDesigner();
            string activeDesignerName = null;
            if (activeDesigner?.Id != null && mProjectAnalysisManager.CanAnalyze(activeDesigner.Id))
            {
                activeDesignerName = mStudioScopedAutomationHelper.GetScopeQualifiedName(activeDesigner.Id);
                items.Add(activeDesignerName);
            }

            items.Add(DIFFERENT_PROJECT_ITEM_CAPABILITY);
            items.Add(PROJECT_CAPABILITY);
            int index = AutopilotController.GetUserChoice("What would you like to analyze?", items.ToArray());

            // A negative index or a cancellation during the prompt ends the command without
            // running anything.
            if (index < 0 || IsCanceled)
            {
                return;
            }

            // Index 0 takes this branch whenever an active designer exists; if that designer was
            // not analyzable, activeDesignerName is null and the item capability then asks for a
            // name itself.
            if (index == 0 && activeDesigner != null)
            {
                ExecuteCapability<IAnalyzeProjectItemCapability>(capability =>
                {
                    capability.ProjectItemName = activeDesignerName;
                });
            }
            else
            {
                // Example without an analyzable designer: items are ['A different project item',
                // 'Analyze project'], so choosing 1 selects 'Analyze project' and runs
                // IAnalyzeProjectCapability.
                string menuItem = items[index];
                ExecuteCapability(menuItem);
            }
        }

        /// <summary>
        /// Text that matches no case does nothing.
        /// </summary>
        private void ExecuteCapability(string capabilityType)
        {
            switch (capabilityType)
            {
                case DIFFERENT_PROJECT_ITEM_CAPABILITY:
                    {
                        ExecuteCapability<IAnalyzeProjectItemCapability>();

                        break;
                    }
                case PROJECT_CAPABILITY:
                    {
                        ExecuteCapability<IAnalyzeProjectCapability>();

                        break;
                    }
            }
        }
    }
}

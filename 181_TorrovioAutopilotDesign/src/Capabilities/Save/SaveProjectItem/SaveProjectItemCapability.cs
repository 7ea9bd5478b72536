/*
 * Saves one project item chosen by name, by file, or from context. With both a name and a file, it
 * saves that file directly. With only a name, it fuzzy-matches the name among open dirty
 * designers. With no name, it runs the dirty-designer workflow at Medium verbosity or above. Below
 * that, it saves the active designer, falling back to the workflow when no designer is active.
 */
using Torrovio.Shared;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix;
using Torrovio.Core.Shared;
using System;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.Save.SaveProjectItem
{
    [Service(typeof(ISaveProjectItemCapability))]
    public class SaveProjectItemCapability : BaseProjectItemCapability, ISaveProjectItemCapability 
    {
        private readonly IAutopilotDesignerHelper mAutopilotDesignerHelper;
        
        public SaveProjectItemCapability(IDIProvider diProvider, IAutopilotDesignerHelper autopilotDesignerHelper)
            : base(diProvider)
        {
            mAutopilotDesignerHelper = autopilotDesignerHelper;
        }

        [CapabilityInput]
        public string DesignCompName { get; set; } = null!;

        /// <summary>
        /// This property is not marked as a capability input. SaveCapability sets it together with
        /// the name so the direct-save branch is taken.
        /// </summary>
        public FileInformation DesignCompFileInformation { get; set; } = null!;

        public string PresentTenseVerb => "save";

        public string PresentProgressiveVerb => "saving";

        public string PastTenseVerb => "saved";

        public override void Execute()
        {
            // A blank or whitespace name counts as no name, which routes to the context-based
            // branches.
            if (!string.IsNullOrWhiteSpace(DesignCompName))
            {
                if (DesignCompFileInformation is null)
                {
                      SaveFuzzyDesigner(DesignCompName);
                }
                else
                {
                    mAutopilotDesignerHelper.SaveDesigner(DesignCompFileInformation.Id, DesignCompName);
                }
            }
            else if (VerbosityAtLeast(ConfirmationVerbosity.Medium))
            {
                ExecuteWorkflow<ISaveDirtyDesignerWorkflow>();
            }
            else
            {
                FileInformation? activeDesigner = DesignerIndexService.GetActiveDesigner();
                if (activeDesigner is not null)
                {
                    // The helper takes a display name as well as the id, so the active designer's
                    // name is looked up from its id.
                    string componentName = ComponentInfoService.GetName(new global::RaltaRix.Design.ComponentIdentity(activeDesigner.Id));
                    mAutopilotDesignerHelper.SaveDesigner(activeDesigner.Id, componentName);
                }
                else
                {
                    ExecuteWorkflow<ISaveDirtyDesignerWorkflow>();
                }
            }
        }

        private void SaveFuzzyDesigner(string designCompNameCompare)
        {
            // Only designers that are both open and dirty are candidates. An unsaved item that is
            // not open cannot be matched by name here.
            var designers = DesignerIndexService.GetOpenDesigners().Where(f => DesignerIndexService.IsDesignerDirty(f.Id)).ToArray();
            if (designers.Length == 0)
            {
                AutopilotController.AddResponse("No unsaved project items found.");
                return;
            }
            // The workflow receives the search text, the candidate designers, and the helper's
            // SaveDesigner as a two-string action taking id and name.
            ExecuteWorkflow<IFuzzyMatchProjectItemWorkflow>(designCompNameCompare, designers, new Action<string, string>(mAutopilotDesignerHelper.SaveDesigner));                    
        }

    }
}

/*
 * Offers "Open project item" from Project Explorer once a workspace index is open and holds more
 * than two files. Unlike Analyze and Run, it does not check the debugger, so the debugger state
 * does not affect it. Choosing it resolves IOpenProjectItemCapability and runs it without
 * presetting any item.
 */
using System.Collections.Generic;
using System.Linq;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenCloseProjectItem;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;


namespace Torrovio.Autopilot.Design.Suggestions.OpenProjectItem
{
    [Service(typeof(IOpenProjectItemSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class OpenProjectItemSuggestion : BaseSuggestion, IOpenProjectItemSuggestion
    {
        public OpenProjectItemSuggestion(IDIProvider diProvider) : base(diProvider) { }
        public override string SuggestionText => "Open project item";
        /// <summary>
        /// 103 sits above Open logs (101) and below Automate (107).
        /// </summary>
        public override int Priority => 103;
        protected override void PerformAction()
        {
            IOpenProjectItemCapability capability = DIProvider.GetInstance<IOpenProjectItemCapability>();
            ExecuteCapability(capability);
        }
    }

    [Service(typeof(IOpenProjectItemSuggestionFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class OpenProjectItemSuggestionFactory : BaseSuggestionFactory, IOpenProjectItemSuggestionFactory
    {
        public OpenProjectItemSuggestionFactory(IDIProvider diProvider) : base(diProvider) { }
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            if (suggestionDesignerType != SuggestionDesignerType.ProjectExplorer)
                return [];
            if (!WorkspaceIndexService.IsOpen())
                return [];
            // Counts the files returned by GetAllFiles: 2 files hides the suggestion, 3 shows it.
            // This line is reached only after IsOpen returned true.
            if (WorkspaceIndexService.GetAllFiles().Count() <= 2)
                return [];
            return [DIProvider.GetInstance<IOpenProjectItemSuggestion>()];
        }
    }
}

/*
 * Always offers the "Ask for help" suggestion, whatever the designer, debugger or workspace state.
 * Choosing it resolves IDocumentationHelpHistoryCapability and runs it through ExecuteCapability.
 */
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.DocumentationHelp;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;


namespace Torrovio.Autopilot.Design.Suggestions.DocumentationHelp
{
    [Service(typeof(IDocumentationHelpFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class DocumentationHelpFactory : BaseSuggestionFactory, IDocumentationHelpFactory
    {
        public DocumentationHelpFactory(IDIProvider diProvider) : base(diProvider) { }
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // Ignores its arguments and yields exactly one suggestion per call.
            return
            [
                DIProvider.GetInstance<IDocumentationHelpSuggestion>()
            ];
        }
    }

    [Service(typeof(IDocumentationHelpSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class DocumentationHelpSuggestion : BaseSuggestion, IDocumentationHelpSuggestion
    {
        public override string SuggestionText { get;} = "Ask for help";
        /// <summary>
        /// int.MaxValue is the largest priority any of these suggestions uses, one above
        /// CommandsSuggestion.
        /// </summary>
        public override int Priority { get;} = int.MaxValue;

        /// <summary>
        /// Unlike CommandsSuggestion, which leaves Requires at its default, this suggestion
        /// declares a session requirement.
        /// </summary>
        public override AutopilotRequirement Requires { get;} = AutopilotRequirement.Session;
        public DocumentationHelpSuggestion(IDIProvider diProvider) : base(diProvider) { }
        protected override void PerformAction()
        {
            ExecuteCapability(DIProvider.GetInstance<IDocumentationHelpHistoryCapability>());
        }
    }
}

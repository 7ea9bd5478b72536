using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Commands;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;


namespace Torrovio.Autopilot.Design.Suggestions.Commands
{
    [Service(typeof(ICommandsFactory), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class CommandsFactory : BaseSuggestionFactory, ICommandsFactory
    {
        public CommandsFactory(IDIProvider diProvider) : base(diProvider) { }
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // Returns a one-element collection on every call and ignores all three arguments.
            return
            [
                DIProvider.GetInstance<ICommandsSuggestion>()
            ];
        }
    }

    [Service(typeof(ICommandsSuggestion), ServiceType.Pagesingleton, SupportedContainers.VsStudioCodeStudio)]
    public class CommandsSuggestion : BaseSuggestion, ICommandsSuggestion
    {
        public override string SuggestionText { get;} = "What can I do";
        /// <summary>
        /// int.MaxValue-1 places this just below DocumentationHelp (int.MaxValue) and above every
        /// numbered suggestion such as 120. Subtracting one from int.MaxValue cannot overflow.
        /// </summary>
        public override int Priority { get;} = int.MaxValue-1;
        public CommandsSuggestion(IDIProvider diProvider) : base(diProvider) { }

        /// <summary>
        /// There is no initializer, so Requires stays at the enum's default value of zero.
        /// </summary>
        public override AutopilotRequirement Requires { get;}
        protected override void PerformAction()
        {
            ExecuteCapability(DIProvider.GetInstance<ICommandsCapability>());
        }
    }
}

/*
 * Produces the "View summary" suggestion for the active automation. It returns nothing unless the
 * active designer was classified as an automation. It also returns nothing when the last
 * capability the executor ran was a summary of this same automation. Otherwise it fills the
 * summarize suggestion with the automation's id and name. Unlike the other services, which come
 * from the base class, the executor is injected directly.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.Summarize;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.Summarize
{
    /// <inheritdoc cref="ISummarizeSuggestionFactory"/>
    [Service(typeof(ISummarizeSuggestionFactory), ServiceType.Singleton)]
    public class SummarizeSuggestionFactory : BaseSuggestionFactory, ISummarizeSuggestionFactory
    {
        /// <summary>
        /// Read only for LastExecutedCapability, which ties this suggestion to the previous action.
        /// </summary>
        private readonly ICapabilityExecutor mCapabilityExecutor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SummarizeSuggestionFactory"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        /// <param name="capabilityExecutor">The capability executor.</param>
        public SummarizeSuggestionFactory(IDIProvider diProvider, ICapabilityExecutor capabilityExecutor)
            : base(diProvider)
        {
            mCapabilityExecutor = capabilityExecutor;
        }

        /// <inheritdoc/>
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // Adapters, Project Explorer and unsupported components all return an empty sequence
            // here.
            if (suggestionDesignerType != SuggestionDesignerType.Automation)
            {
                return [];
            }

            // If the last capability executed was the SummarizeCapability, don't suggest
            // to see the same summary again.
            ISummarizeCapability capability = mCapabilityExecutor.LastExecutedCapability as ISummarizeCapability;
            // A summary of a different automation does not block the suggestion: after automation
            // A is summarized, opening automation B still offers B's summary. The == comparison on
            // ComponentIdentity decides what counts as the same automation.
            if (capability != null && capability.AutomationId == activeDesignCompId)
            {
                return [];
            }

            // The suggestion is registered with ServiceType.Singleton, so its id and name are
            // written on every call to match the current automation.
            ISummarizeSuggestion suggestion = DIProvider.GetInstance<ISummarizeSuggestion>();
            suggestion.AutomationId = activeDesignCompId;
            suggestion.AutomationName = activeDesignCompName;

            return [suggestion];
        }
    }
}

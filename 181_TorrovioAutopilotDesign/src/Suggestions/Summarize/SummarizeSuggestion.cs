/*
 * Offers a summary of an automation. The factory sets AutomationId and AutomationName, and the
 * text shows the name. Choosing it copies both values onto a freshly resolved summarize capability
 * and runs that capability through ExecuteCapability.
 */
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Summarize;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.Summarize
{
    /// <inheritdoc cref="ISummarizeSuggestion" />
    [Service(typeof(ISummarizeSuggestion), ServiceType.Singleton)]
    public class SummarizeSuggestion : BaseSuggestion, ISummarizeSuggestion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SummarizeSuggestion"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        public SummarizeSuggestion(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        /// <inheritdoc/>
        public override string SuggestionText => "View summary for " + AutomationName;

        /// <inheritdoc />
        public override bool IsEnabled { get; } = true;

        /// <inheritdoc cref="ISummarizeCapability.AutomationId"/>
        public ComponentIdentity AutomationId { get; set; }

        /// <inheritdoc cref="ISummarizeCapability.AutomationName"/>
        public string AutomationName { get; set; }

        /// <inheritdoc/>
        protected override void PerformAction()
        {
            // Both values are read when the action runs, so they reflect the factory's last
            // assignment. The priority is the default 100, which sorts ahead of Run (105).
            ISummarizeCapability capability = DIProvider.GetInstance<ISummarizeCapability>();
            capability.AutomationId = AutomationId;
            capability.AutomationName = AutomationName;

            ExecuteCapability(capability);
        }
    }
}

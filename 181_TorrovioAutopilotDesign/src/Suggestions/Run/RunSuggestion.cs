/*
 * Offers "Run" as a suggestion. Choosing it resolves the run-project capability from the DI
 * provider and executes it through the base class, which first records "Run" in the prompt
 * history.
 */
using Torrovio.Autopilot.Design.Capabilities.Run.RunProject;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.Run
{
    /// <inheritdoc cref="IRunSuggestion" />
    [Service(typeof(IRunSuggestion), ServiceType.Singleton)]
    public class RunSuggestion : BaseSuggestion, IRunSuggestion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RunSuggestion"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        public RunSuggestion(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        /// <inheritdoc/>
        public override string SuggestionText => "Run";

        /// <inheritdoc/>
        public override int Priority => DEFAULT_PRIORITY + 5;

        /// <inheritdoc/>
        protected override void PerformAction()
        {
            // The capability is resolved anew on every action. The priority is 105 (100 + 5),
            // which sorts ahead of Save all (140) in an ascending sort.
            IRunProjectCapability capability = DIProvider.GetInstance<IRunProjectCapability>();
            ExecuteCapability(capability);
        }
    }
}

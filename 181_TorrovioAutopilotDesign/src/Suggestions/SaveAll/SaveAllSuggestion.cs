/*
 * Offers "Save all". Choosing it resolves the save-all capability and runs it through
 * ExecuteCapability, which first records "Save all" in the prompt history.
 */
using Torrovio.Autopilot.Design.Capabilities.Save.SaveAll;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.SaveAll
{
    /// <inheritdoc cref="ISaveAllSuggestion" />
    [Service(typeof(ISaveAllSuggestion), ServiceType.Singleton)]
    public class SaveAllSuggestion : BaseSuggestion, ISaveAllSuggestion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveAllSuggestion"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        public SaveAllSuggestion(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        /// <inheritdoc/>
        public override string SuggestionText => "Save all";

        /// <inheritdoc/>
        public override int Priority => DEFAULT_PRIORITY + 40;

        /// <inheritdoc/>
        protected override void PerformAction()
        {
            // The priority is 140 (100 + 40), so in an ascending sort it follows Run (105) and
            // precedes the single-item save (150).
            ISaveAllCapability capability = DIProvider.GetInstance<ISaveAllCapability>();
            ExecuteCapability(capability);
        }
    }
}

/*
 * Decides whether "Save all" is worth offering. It asks the designer index for unsaved designers
 * and returns the save-all suggestion only when at least one of them is not the active design
 * component.
 */
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.SaveAll
{
    /// <inheritdoc cref="ISaveAllSuggestionFactory"/>
    [Service(typeof(ISaveAllSuggestionFactory), ServiceType.Singleton)]
    public class SaveAllSuggestionFactory : BaseSuggestionFactory, ISaveAllSuggestionFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveAllSuggestionFactory"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        public SaveAllSuggestionFactory(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        /// <inheritdoc/>
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(
            SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // If only the active component is dirty, the result is empty, because
            // SaveProjectItemSuggestionFactory already offers to save that item. If any other
            // designer is dirty, the suggestion appears. When no component is active the id is
            // null, so any dirty designer qualifies.
            if (DesignerIndexService.GetDirtyDesigners().Any(f => f.Id != activeDesignCompId?.ToString()))
            {
                return [DIProvider.GetInstance<ISaveAllSuggestion>()];
            }

            return [];
        }
    }
}

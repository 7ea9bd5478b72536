/*
 * Offers to save the active design component only when it has unsaved changes. It then returns a
 * single suggestion carrying that component's name, and otherwise an empty sequence.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.SaveProjectItem
{
    /// <inheritdoc cref="ISaveProjectItemSuggestionFactory"/>
    [Service(typeof(ISaveProjectItemSuggestionFactory), ServiceType.Singleton)]
    public class SaveProjectItemSuggestionFactory : BaseSuggestionFactory, ISaveProjectItemSuggestionFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveProjectItemSuggestionFactory"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        public SaveProjectItemSuggestionFactory(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        /// <inheritdoc/>
        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(
            SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName)
        {
            // The empty check must come first: the second test calls ToString on the id, and the
            // id is null whenever the active designer is not a design component.
            if (ComponentIdentity.IsNullOrEmpty(activeDesignCompId) ||
                !DesignerIndexService.IsDesignerDirty(activeDesignCompId.ToString()))
            {
                return [];
            }

            // The suggestion is registered with ServiceType.Singleton, so the instance returned
            // here may be the one from an earlier refresh. Its name is set on every call so that
            // it matches the current component.
            ISaveProjectItemSuggestion saveProjectItemSuggestion = DIProvider.GetInstance<ISaveProjectItemSuggestion>();
            saveProjectItemSuggestion.DesignCompName = activeDesignCompName;
            return [saveProjectItemSuggestion];
        }
    }
}

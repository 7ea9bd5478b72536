/*
 * Decides whether the "Add application" suggestion is offered. It is offered only in the project
 * explorer, only while a workspace is open, and only when the workspace holds fewer than two
 * adapter files.
 */
using Torrovio.Autopilot.Design.Suggestions;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Suggestions.AddApplication
{
    [Service(typeof(IAddNewApplicationSuggestionFactory), ServiceType.SingletonSupportingReset)]
    public class AddNewApplicationSuggestionFactory(IDIProvider diProvider, IFileSupportService fileSupportService) :
        BaseSuggestionFactory(diProvider),
        IAddNewApplicationSuggestionFactory
    {
        private readonly IFileSupportService mFileSupportService = fileSupportService;

        protected override IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, global::RaltaRix.Design.ComponentIdentity activeDesignCompId, string? activeDesignCompName)
        {
            // Every other designer type gets no suggestion from this factory.
            if (suggestionDesignerType != SuggestionDesignerType.ProjectExplorer)
            {
                return [];
            }

            if (!WorkspaceIndexService.IsOpen())
            {
                return [];
            }

            // Counts every indexed file whose type is Adapter: zero or one such file still yields
            // the suggestion, while two or more suppress it.
            int numberOfApplications = WorkspaceIndexService.GetAllFiles()
                .Count(f => mFileSupportService.GetFileType(f.Path) == KnownFileType.Adapter);
            if (numberOfApplications >= 2)
            {
                return [];
            }

            // The suggestion itself is resolved from the DI provider each time it is offered.
            return [DIProvider.GetInstance<IAddNewApplicationSuggestion>()];
        }
    }
}

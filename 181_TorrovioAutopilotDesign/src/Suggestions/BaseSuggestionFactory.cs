/*
 * Base for factories that turn the current Studio state into suggestions. GetCurrentSuggestions
 * asks the designer index for the active designer and classifies it into a SuggestionDesignerType.
 * Only when that designer is a design component does it also build the component's
 * ComponentIdentity and look up its name. Subclasses receive all three values through
 * GetSuggestions and decide what to offer. The index, workspace, component info and component
 * dictionary services are resolved from the DI provider on first access and cached per factory
 * instance, so subclasses can read them repeatedly without a lookup per call.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions
{
    /// <summary>
    /// A base _Suggestion Factory_ class that provides services and helper methods to sub-classes.
    /// 
    /// This class abstracts the shared logic that all Suggestion Factories will need to determine
    /// what kind of suggestions should be presented to the user.
    /// </summary>
    public abstract class BaseSuggestionFactory : ISuggestionFactory
    {
        private IDIProvider mDIProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSuggestionFactory"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        protected BaseSuggestionFactory(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        /// <summary>
        /// Gets the dependency injection provider.
        /// </summary>
        protected IDIProvider DIProvider => mDIProvider;

        /// <summary>
        /// Backing field for the lazily resolved service; it stays null until DesignerIndexService
        /// is first read.
        /// </summary>
        private IDesignerIndexService mDesignerIndexService;
        
        /// <summary>
        /// Gets the designer index service which is used to query information about the
        /// designers currently loaded in Studio.
        /// </summary>
        protected IDesignerIndexService DesignerIndexService =>
            mDesignerIndexService ??= DIProvider.GetInstance<IDesignerIndexService>();

        private IWorkspaceIndexService mWorkspaceIndexService;

        /// <summary>
        /// Gets the workspace index service which is used to query information about
        /// the current Workspace.
        /// </summary>
        protected IWorkspaceIndexService WorkspaceIndexService =>
            mWorkspaceIndexService ??= DIProvider.GetInstance<IWorkspaceIndexService>();

        private IComponentInfoService mComponentInfoService;

        /// <summary>
        /// Gets the component info service which is used to get informatiom about
        /// project components.
        /// </summary>
        protected IComponentInfoService ComponentInfoService =>
            mComponentInfoService ??= DIProvider.GetInstance<IComponentInfoService>();

        private IComponentDictionaryService mComponentDictionary;

        /// <summary>
        /// Gets the component dictionary service which is used to get information
        /// about what Actions are on a component.
        /// </summary>
        protected IComponentDictionaryService ComponentDictionary =>
            mComponentDictionary ??= DIProvider.GetInstance<IComponentDictionaryService>();

        /// <inheritdoc/>
        public IEnumerable<IAutopilotSuggestion> GetCurrentSuggestions()
        {
            // activeFileInfo may be null when no designer is active; both the classifier and the
            // check below treat null as "not a design component".
            FileInformation activeFileInfo = DesignerIndexService.GetActiveDesigner();
            SuggestionDesignerType suggestionDesignerType = GetSuggestionDesignerType(activeFileInfo);

            // Both stay null unless the active designer is a design component, so subclasses must
            // handle a null id and name, for example in the Project Explorer case.
            ComponentIdentity activeDesignCompId = null;
            string activeDesignCompName = null;
            if (activeFileInfo is { Type: DesignerType.DesignComponent })
            {
                activeDesignCompId = new ComponentIdentity(activeFileInfo.Id);
                activeDesignCompName = ComponentInfoService.GetName(activeDesignCompId);
            }

            return GetSuggestions(suggestionDesignerType, activeDesignCompId, activeDesignCompName);
        }

        /// <summary>
        /// Gets the suggestions for a specific designer.
        /// </summary>
        /// <param name="suggestionDesignerType">The type of designer that is currently active.</param>
        /// <param name="activeDesignCompId">The identifier for the active designer (if a project) component.</param>
        /// <param name="activeDesignCompName">The name of the active designer component (if a project) component.</param>
        /// <returns>A list of <see cref="IAutopilotSuggestion"/>(s).</returns>
        protected abstract IEnumerable<IAutopilotSuggestion> GetSuggestions(SuggestionDesignerType suggestionDesignerType, ComponentIdentity activeDesignCompId, string activeDesignCompName);

        private SuggestionDesignerType GetSuggestionDesignerType(FileInformation activeFileInfo)
        {
            // A property pattern never matches null, so a null file info lands here too; having no
            // designer and having a designer that is not a component both map to ProjectExplorer.
            if (activeFileInfo is not { Type: DesignerType.DesignComponent })
            {
                return SuggestionDesignerType.ProjectExplorer;
            }

            // The identity is built from the same Id as in GetCurrentSuggestions, and the
            // component kind decides the result: Adapter maps to Adapter, Automation maps to
            // Automation.
            ComponentIdentity activeComponentIdentity = new ComponentIdentity(activeFileInfo.Id);
            DesignComponentKind designComponentKind = ComponentInfoService.GetDesignComponentKind(activeComponentIdentity);

            if (designComponentKind == DesignComponentKind.Adapter)
            {
                return SuggestionDesignerType.Adapter;
            }

            if (designComponentKind == DesignComponentKind.Automation)
            {
                return SuggestionDesignerType.Automation;
            }

            // Any other design component kind is reported as Unsupported rather than
            // ProjectExplorer, so subclasses can tell an open but unhandled component apart from
            // no component at all.
            return SuggestionDesignerType.Unsupported;
        }
    }
}

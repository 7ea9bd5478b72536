/*
 * Registers an editor view model for script XML as a local service. It adds no behavior of its own
 * and only passes its injected services on to the base editor view model.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Scripting.Design.ViewModels
{
    /// <summary>
    /// Registered under its own concrete type rather than behind an interface.
    /// </summary>
    [Service(typeof(ScriptXmlViewModel), Torrovio.RaltaRix.ServiceType.LocalService, Torrovio.RaltaRix.SupportedContainers.STANDARD)]
    public class ScriptXmlViewModel : BaseEditorViewModel
    {
        /// <summary>
        /// Calls the base parameterless constructor without any services and is excluded from code
        /// coverage.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ScriptXmlViewModel() : base()
        {
        }

        /// <summary>
        /// The constructor the container uses. Its body is empty, so all wiring is done by the base
        /// constructor it forwards to.
        /// </summary>
        public ScriptXmlViewModel(IEventAggregator eventAggregator, IDIProvider diProvider, ICommandFactory commandFactory,
            IStateChangeService stateChangeService, IDebuggerService debuggerService, IDesignerIndexService designerIndexService,
            ICommandContextService commandContextService, IWorkspaceSettingsManager workspaceSettingsManager, ILogger logger,
            IPersistenceService persistenceService, IWorkspaceIndexService workspaceIndexService,
            INotificationMessageService notificationMessageService, IScriptSettingsProvider scriptSettingsProvider, ICommandManagerService commandManagerService)
            : base(eventAggregator, diProvider, commandFactory, stateChangeService, debuggerService, designerIndexService,
                   workspaceSettingsManager, logger, persistenceService, workspaceIndexService, notificationMessageService, scriptSettingsProvider, commandManagerService)
        {
        }
    }
}

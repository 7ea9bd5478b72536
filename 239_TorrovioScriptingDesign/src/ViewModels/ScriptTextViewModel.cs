/*
 * Plain-text script editor view model that adds no behaviour of its own: loading, saving and
 * visibility all come from BaseEditorViewModel. This type only passes the injected services
 * through to the base constructor, and it is registered as a singleton like the code editor.
 */
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Scripting.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Scripting.Design.ViewModels
{
	/// <summary>
	///     Implements ScriptTextViewModel class
	/// </summary>
	[Service(typeof(ScriptTextViewModel), ServiceType = ServiceType.Singleton, SupportedContainers = SupportedContainers.All)]
	[SuppressMessage("Design", "CA1506:Avoid excessive class coupling", Justification = "Constructor used to inject required services")]
	public class ScriptTextViewModel : BaseEditorViewModel
	{
		/// <summary>
		/// Passes nothing to the base, so none of the base services are set through this path.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public ScriptTextViewModel() { }

		/// <summary>
		/// Forwards the injected services to the base in the order the base constructor declares
		/// them.
		/// </summary>
		[SuppressMessage("Sonar", "S107:Methods should not have too many parameters", Justification = "Need all params to call aggregate base")]
		public ScriptTextViewModel(IEventAggregator eventAggregator, IDIProvider diProvider,
			ICommandFactory commandFactory, IStateChangeService stateChangeService, IDebuggerService debuggerService,
			IDesignerIndexService designerIndexService, ICommandContextService commandContextService, IWorkspaceSettingsManager workspaceSettingsManager,
			ILogger logger, IPersistenceService persistenceService, IWorkspaceIndexService workspaceIndexService,
			INotificationMessageService notificationMessageService, IScriptSettingsProvider scriptSettingsProvider, ICommandManagerService commandManagerService)
			: base(eventAggregator, diProvider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger, persistenceService,
				  workspaceIndexService, notificationMessageService, scriptSettingsProvider, commandManagerService)
		{
		}
	}
}

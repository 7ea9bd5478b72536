using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Torrovio.Container.Design.ViewModels;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Automation.Design.ViewModels
{
    /// <summary>
    /// The view model of an automation set's designer (<see cref="UI.Views.AutomationSetView"/>): a scoped container,
    /// shown by its designer tabs and the automations it holds. Its root designer makes no view of its own.
    /// </summary>
    public class AutomationSetViewModel : ContainerDesignComponentViewModel
    {
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IScopedAutomationHelper mScopedAutomationHelper;

        [ExcludeFromCodeCoverage]
        public AutomationSetViewModel()
        {
        }

        public AutomationSetViewModel(IEventAggregator eventAggregator, IDIProvider provider, ICommandFactory commandFactory, IStateChangeService stateChangeService,
            IDebuggerService debuggerService, IDesignerIndexService designerIndexService, IWorkspaceSettingsManager workspaceSettingsManager, ILogger logger,
            INotificationMessageService notificationService, IWorkspaceIndexService workspaceIndexService, IUIThreadInvoker uiThreadInvoker,
            IApplicationUIService applicationUIService, ICommandManagerService commandManagerService, IScopedAutomationHelper scopedAutomationHelper)
            : base(eventAggregator, provider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger,
                notificationService, workspaceIndexService, uiThreadInvoker, applicationUIService, commandManagerService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mScopedAutomationHelper = scopedAutomationHelper;
        }

        /// <summary>
        /// The names of the automations the set holds.
        /// </summary>
        public IEnumerable<string> Automations { get; private set; } = new string[0];

        public override void Initialize(IDIContainer container, object data)
        {
            base.Initialize(container, data);

            Automations = mScopedAutomationHelper.GetScopedAutomationIds(DesignComponent, true)
                .Select(id => mWorkspaceIndexService.GetFileById(id)?.Path)
                .Where(path => path != null)
                .Select(Path.GetFileNameWithoutExtension)
                .ToList();
            RaisePropertyChanged(nameof(Automations));
        }

        protected override ContentControl InitializeDesignComponentView()
        {
            return null;
        }

        protected override IComponent InitializeLegacyDesignComponentView()
        {
            return null;
        }
    }
}

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using RaltaRix.Automation.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Automation.Design.Services;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Automation.Design.ViewModels
{
    /// <summary>
    /// The view model of an automation's designer (<see cref="UI.Views.AutomationView"/>). Its view is the legacy
    /// (Windows Forms) view of the automator's root designer, the automation's diagram (<see cref="AutomationDesignerControl"/>,
    /// which registers itself as the automator's IAutomationView); the diagram's place and zoom are kept by the
    /// automation settings provider while the designer is open. It is the automator's IAutomationDesignerUIService: asked so,
    /// it shows the automation's summary (<see cref="UI.Views.AutomationSummaryView"/>) above the diagram.
    /// </summary>
    public class AutomationViewModel : DesignComponentViewModel, IAutomationDesignerUIService
    {
        private IAutomationSettingsProvider mSettingsProvider;
        private bool mRegistered;

        [ExcludeFromCodeCoverage]
        public AutomationViewModel()
        {
            SupportsDebugger = true;
        }

        public AutomationViewModel(IEventAggregator eventAggregator, IDIProvider provider, ICommandFactory commandFactory, IStateChangeService stateChangeService,
            IDebuggerService debuggerService, IDesignerIndexService designerIndexService, IWorkspaceSettingsManager workspaceSettingsManager, ILogger logger,
            INotificationMessageService notificationService, ICommandManagerService commandManagerService, IAutomationSettingsProvider settingsProvider)
            : base(eventAggregator, provider, commandFactory, stateChangeService, debuggerService, designerIndexService, workspaceSettingsManager, logger, notificationService, commandManagerService)
        {
            mSettingsProvider = settingsProvider;
            SupportsDebugger = true;
        }

        public override void Dispose()
        {
            if (mRegistered)
            {
                mSettingsProvider.Unregister();
                mRegistered = false;
            }

            mSettingsProvider = null;
            base.Dispose();
        }

        protected override ContentControl InitializeDesignComponentView()
        {
            return null;
        }

        protected override IComponent InitializeLegacyDesignComponentView()
        {
            var host = DesignComponent.Site.GetService<IDesignerHost>(true);
            var view = (IAutomationView)((IRootDesigner)host.GetDesigner(DesignComponent)).GetView(ViewTechnology.Default);
            if (mSettingsProvider != null)
            {
                mSettingsProvider.Register(Id, view);
                mRegistered = true;
            }

            host.AddService<IAutomationDesignerUIService>(this, false);
            host.GetService<IAutomationSummaryUIService>(true).Changed += (sender, e) => RaisePropertyChanged(nameof(Summary));
            return (IComponent)view;
        }

        public Visibility SummaryVisibility { get; private set; } = Visibility.Collapsed;

        public string Summary => DesignComponent.Site.GetService<IAutomationSummaryService>(true).GetExistingSummary(DesignComponent.Id);

        public void ShowSummaryView()
        {
            SummaryVisibility = Visibility.Visible;
            RaisePropertyChanged(nameof(SummaryVisibility));
        }
    }
}

/*
 * A text adapter designer view model that builds its tab list and resolves the design view from
 * the container. When interrogation starts, it may move the selection to the session tab. The tab
 * list and SelectedTabIndex are the shared state. InitializeTabs sets the order cover, interface
 * designer, session. InterrogationStarting hands SelectSessionTab to the UI thread invoker, which
 * switches to the session tab only when the user is on the cover or interface designer tab.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Applications.Design.ViewModels;
using Torrovio.Applications.Recording.Services;
using Torrovio.Applications.Text.Design.Models;
using Torrovio.Applications.Text.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.ViewModels;
using System.Windows.Controls;

namespace Torrovio.Applications.Text.Design.ViewModels;

[Service(typeof(TextAdapterDesignerViewModel), ServiceType.Transient, SupportedContainers.Studio)]
public class TextAdapterDesignerViewModel : AdapterDesignerViewModelBase
{
    /// <summary>
    /// Kept so InterrogationStarting can schedule the tab switch. The same invoker is also passed
    /// to the base constructor.
    /// </summary>
    private readonly IUIThreadInvoker mUIThreadInvoker;

    [ExcludeFromCodeCoverage]
    public TextAdapterDesignerViewModel()
    {
        
        // This constructor adds only the cover and session tabs. It leaves out the
        // InterfaceDesignerTab that InitializeTabs adds.
        Tabs.Add(new ApplicationCoverTab());

        Tabs.Add(new SessionTab());
    }

    public TextAdapterDesignerViewModel(
        IEventAggregator eventAggregator,
        IDIProvider provider,
        ICommandFactory commandFactory,
        IStateChangeService stateChangeService,
        IDebuggerService debuggerService,
        IDesignerIndexService designerIndexService,
        IRecordableAdapterApplication recordableAdapterApplication,
        IApplicationIndexService applicationIndexService,
        IApplicationController applicationController,
        IWorkspaceSettingsManager workspaceSettingsManager,
        ILogger logger,
        INotificationMessageService notificationService,
        IWorkspaceIndexService workspaceIndexService,
        IUIThreadInvoker uiThreadInvoker,
        IApplicationUIService applicationUIService,
        ICommandManagerService commandManagerService)
        : base(
            eventAggregator, provider, commandFactory, stateChangeService, debuggerService,
            designerIndexService, recordableAdapterApplication, applicationIndexService, applicationController,
            workspaceSettingsManager, logger, notificationService, workspaceIndexService, uiThreadInvoker, applicationUIService,
            commandManagerService)
    {
        mUIThreadInvoker = uiThreadInvoker;
    }

    protected override ContentControl? InitializeDesignComponentView()
    {
        // Resolves the text designer control from the container. The as-cast gives null when the
        // instance is not a ContentControl, which the nullable return type allows.
        return Container.GetInstance<ITextAdapterDesignerControl>() as ContentControl;
    }

    /// <summary>
    /// Overrides the base hook and does nothing for this adapter.
    /// </summary>
    protected internal override void InitializeAdapter()
    {
    }

    protected override void InitializeTabs()
    {
        // With this order the cover tab is at index 0, the interface designer at 1 and the session
        // tab at 2. SelectSessionTab finds them by type, not by these numbers.
        Tabs.Add(new ApplicationCoverTab());

        Tabs.Add(new InterfaceDesignerTab());
        
        Tabs.Add(new SessionTab());
    }

    protected internal override void InterrogationStarting()
    {
        // The selection change goes through ScheduleInvoke instead of running directly on the
        // calling thread.
        mUIThreadInvoker.ScheduleInvoke(() =>
        {
            SelectSessionTab();
        });
    }
    
    private void SelectSessionTab()
    {
        // Positions are looked up by tab type, so the check does not depend on the order tabs were
        // added.
        int applicationCoverTabIndex = Tabs.IndexOf(Tabs.First(t => t is ApplicationCoverTab));
        int interfaceDesignerTabIndex = Tabs.IndexOf(Tabs.First(t => t is InterfaceDesignerTab));

        // Example: selected 0 or 1 becomes 2, the session tab. If index 2 or any other tab is
        // selected, the method returns and the user's choice is kept.
        if (SelectedTabIndex != applicationCoverTabIndex && SelectedTabIndex != interfaceDesignerTabIndex)
            return;

        SelectedTabIndex = Tabs.IndexOf(Tabs.First(t => t is SessionTab));
    }

}

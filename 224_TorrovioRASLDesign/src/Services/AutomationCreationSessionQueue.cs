/*
 * Holds automation creation sessions until the designer they wait on is ready. QueueSession adds a
 * session once. When the designer index reports that an automation designer is initialized, each
 * pending session whose GlobalsId matches that file's id is created, its designer save is
 * scheduled on the UI thread, and it leaves the queue. Initialize must run to hook both events.
 * Closing the workspace drops all pending sessions.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RASL.Design.Services;

/// <summary>
/// Object responsible for managing outstanding <see cref="IAutomationCreationSession"/>.
/// </summary>
[ServiceAttribute(typeof(IAutomationCreationSessionQueue), ServiceType.FactoryProxied, SupportedContainers.Studio | SupportedContainers.Designer)]
public class AutomationCreationSessionQueue : IAutomationCreationSessionQueue, IStartupInitialization
{
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IDesignerIndexService mDesignerIndexService;
    /// <summary>
    /// Sessions waiting for their globals designer. QueueSession keeps duplicates out, and the list
    /// is emptied whenever the workspace closes.
    /// </summary>
    private readonly List<IAutomationCreationSession> mPendingSessions;
    private readonly IUIThreadInvoker mUIThreadInvoker;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationCreationSessionQueue"/> class with the specified parameters.
    /// </summary>
    /// <param name="designerIndexService">Object that manages the designer index.</param>
    /// <param name="workspaceIndexService">Object managing the workspace index.</param>
    /// <param name="uiThreadInvoker">Object used to perform an action on the UI thread.</param>
    public AutomationCreationSessionQueue(IDesignerIndexService designerIndexService, IWorkspaceIndexService workspaceIndexService, IUIThreadInvoker uiThreadInvoker)
    {
        mWorkspaceIndexService = workspaceIndexService;
        mDesignerIndexService = designerIndexService;
        mPendingSessions = [];
        mUIThreadInvoker = uiThreadInvoker;
    }

    /// <inheritdoc />
    public void Initialize()
    {
        mDesignerIndexService.DesignerInitialized += DesignerIndexService_DesignerInitialized;
        mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
    }

    /// <inheritdoc />
    public void QueueSession(IAutomationCreationSession session)
    {
        // Queueing the same session twice is ignored, so one initialization event creates it only
        // once.
        if (mPendingSessions.Contains(session))
        {
            return;
        }

        mPendingSessions.Add(session);
    }

    private void DesignerIndexService_DesignerInitialized(object sender, DesignerInitializedFileInformationEventArgs e)
    {
        if (e.FileInfo == null || e.FileInfo.Type != Core.Shared.DesignerType.Automation)
        {
            return;
        }

        if (mPendingSessions.Count == 0)
        {
            return;
        }

        ComponentIdentity initializedId = new ComponentIdentity(e.FileInfo.Id);
        // The matches are copied with ToList because the loop below removes them from
        // mPendingSessions, and removing from a list while enumerating it throws.
        List<IAutomationCreationSession> sessions = mPendingSessions.Where(s => s.GlobalsId != null && s.GlobalsId == initializedId).ToList();
        if (sessions.Count == 0)
        {
            return;
        }

        foreach (IAutomationCreationSession session in sessions)
        {
            session.Create();

            // The save is queued on the UI thread rather than run inline. The lambda captures the
            // loop's session, which C# scopes per iteration, so each scheduled call saves its own
            // designer.
            mUIThreadInvoker.ScheduleInvoke(() => mDesignerIndexService.SaveDesigner(session.Designer.AutomationId.ToString()));

            mPendingSessions.Remove(session);
        }
    }

    private void WorkspaceIndexService_Closed(object sender, EventArgs e)
    {
        mPendingSessions.Clear();
    }
}

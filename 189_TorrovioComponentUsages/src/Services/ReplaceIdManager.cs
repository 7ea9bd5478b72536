/*
 * Holds the component id currently chosen for replacement and announces every change through
 * ReplaceIdUpdated. The constructor subscribes to component removal and workspace close. The id is
 * cleared when the chosen component is removed or when the workspace closes. Dispose clears the id
 * and detaches both handlers.
 */
using System;
using System.ComponentModel.Design;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared;

namespace Torrovio.Component.Usages.Services
{
  [ServiceAttribute(typeof(IReplaceIdManager), ServiceType.Local, SupportedContainers.Studio)]
  public class ReplaceIdManager : IReplaceIdManager, IDisposable
  {
    private ComponentIdentity mReplaceId;
    private readonly IComponentInfoService mComponentInfoService;
    private IGlobalComponentChangeService mGlobalComponentChangeService;
    private IWorkspaceIndexService mWorkspaceIndexService;

    public ReplaceIdManager(IGlobalComponentChangeService globalComponentChangeService,
        IWorkspaceIndexService workspaceIndexService, IComponentInfoService componentInfoService)
    {
      mGlobalComponentChangeService = globalComponentChangeService;
      mWorkspaceIndexService = workspaceIndexService;
      mComponentInfoService = componentInfoService;
      
      mGlobalComponentChangeService.ComponentRemoved += GlobalComponentChangeService_OnComponentRemoved;
      mWorkspaceIndexService.Closed += WorkspaceIndexService_OnClosed;
    }

    public event EventHandler ReplaceIdUpdated;

    public ComponentIdentity ReplaceId
    {
      get { return mReplaceId; }
      set
      {
        // The event fires on every assignment, including null and an unchanged value.
        mReplaceId = value;

        ReplaceIdUpdated?.Invoke(this, EventArgs.Empty);
      }
    }

    public void Dispose()
    {
      // Clearing goes through the property, so subscribers receive one last update during Dispose.
      // The null checks mean the handlers are detached only once, but the update event is raised
      // again on every Dispose call.
      ReplaceId = null;

      if (mGlobalComponentChangeService != null)
      {
        mGlobalComponentChangeService.ComponentRemoved -= GlobalComponentChangeService_OnComponentRemoved;
        mGlobalComponentChangeService = null;
      }

      if (mWorkspaceIndexService != null)
      {
        mWorkspaceIndexService.Closed -= WorkspaceIndexService_OnClosed;
        mWorkspaceIndexService = null;
      }
    }

    private void GlobalComponentChangeService_OnComponentRemoved(object sender, ComponentEventArgs e)
    {
      // Removed components without a unique id are ignored. Only removal of the component matching
      // ReplaceId clears it.
      if (!mComponentInfoService.TryGetUniqueId(e.Component, out var uniqueId))
      {
        return;
      }

      if (uniqueId == ReplaceId)
      {
        ReplaceId = null;
      }
    }

    private void WorkspaceIndexService_OnClosed(object sender, EventArgs e)
    {
      // Closing the workspace always clears the id, whatever it was.
      ReplaceId = null;
    }
  }
}

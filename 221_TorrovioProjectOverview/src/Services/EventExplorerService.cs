/*
 * Keeps a lazily loaded event explorer model in step with workspace changes, and tracks which
 * explorer item is selected. The constructor subscribes to the workspace index's rename, removal
 * and close events and to project model cache updates, and Dispose detaches them again. Handlers
 * act only once the model has been loaded. A rename inside one folder updates names on matching
 * event items in place, while moves, removals and cache updates drop the affected events, have the
 * loader service add them again, and then prune folders left empty by walking up the folder chain.
 * Closing the workspace clears the model, so the next read of Model loads a fresh one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.ProjectOverview.Models;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.Design.Services;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.ProjectOverview.Services
{
  [Service(typeof(IEventExplorerService), ServiceType.Singleton, SupportedContainers.Studio)]
  [Service(typeof(IEventExplorerIndexService), ServiceType.Singleton, SupportedContainers.Studio)]
  public class EventExplorerService:
    IEventExplorerService,
    IEventExplorerIndexService,
    IDisposable
  {
    private readonly IEventExplorerLoaderService mEventExplorerLoaderService;
    private IProjectModelService mProjectModelService;
    private readonly IUIThreadInvoker mUiThreadInvoker;
    private IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IFileService mFileService;
    private readonly IFileSupportService mFileSupportService;
    /// <summary>
    /// Null until Model is first read, and again after the workspace closes; the handlers test this
    /// field rather than the property so they never trigger a load themselves.
    /// </summary>
    private EventExplorerModel mModel;

    public EventExplorerService(IEventExplorerLoaderService eventExplorerLoaderService, IProjectModelService projectModelService,
        IWorkspaceIndexService workspaceIndexService, IFileService fileService, IFileSupportService fileSupportService, IUIThreadInvoker uiThreadInvoker)
    {
      this.mEventExplorerLoaderService = eventExplorerLoaderService;
      this.mProjectModelService = projectModelService;
      this.mWorkspaceIndexService = workspaceIndexService;
      this.mFileService = fileService;
      this.mFileSupportService = fileSupportService;
      this.mUiThreadInvoker = uiThreadInvoker;
      // These subscriptions keep this instance reachable from both services until Dispose removes
      // them.
      this.mWorkspaceIndexService.FileRenamed += new FileRenamedEventHandler(this.WorkspaceIndexService_FileRenamed);
      this.mWorkspaceIndexService.FileRemoved += new FileInformationEventHandler(this.WorkspaceIndexService_FileRemoved);
      this.mWorkspaceIndexService.Closed += new EventHandler(this.WorkspaceIndexService_Closed);
      this.mProjectModelService.CacheUpdated += new CacheUpdatedEventHandler(this.ProjectModelService_CacheUpdated);
    }

    public void Dispose()
    {
      // Each service reference is set to null after unsubscribing, so a second Dispose call does
      // nothing.
      if (this.mWorkspaceIndexService != null)
      {
        this.mWorkspaceIndexService.FileRenamed -= new FileRenamedEventHandler(this.WorkspaceIndexService_FileRenamed);
        this.mWorkspaceIndexService.FileRemoved -= new FileInformationEventHandler(this.WorkspaceIndexService_FileRemoved);
        this.mWorkspaceIndexService.Closed -= new EventHandler(this.WorkspaceIndexService_Closed);
        this.mWorkspaceIndexService = null;
      }
      if (this.mProjectModelService == null)
        return;
      this.mProjectModelService.CacheUpdated -= new CacheUpdatedEventHandler(this.ProjectModelService_CacheUpdated);
      this.mProjectModelService = null;
    }

    public EventExplorerItemModel SelectedItem { get; private set; }

    public event EventHandler SelectionChanged;

    /// <summary>
    /// SelectedItem is set before the event is raised, so handlers that read it see the new item;
    /// passing null clears the selection. The handler is copied to a local so it cannot change
    /// between the null check and the call.
    /// </summary>
    public void NotifySelectionChanged(EventExplorerItemModel item)
    {
      this.SelectedItem = item;
      EventHandler selectionChanged = this.SelectionChanged;
      if (selectionChanged == null)
        return;
      selectionChanged(this, EventArgs.Empty);
    }

    public EventExplorerModel Model
    {
      get
      {
        // The first read asks the loader service for the model and caches it until the workspace
        // closes.
        if (this.mModel == null)
          this.mModel = this.mEventExplorerLoaderService.GetModel();
        return this.mModel;
      }
      private set => this.mModel = value;
    }

    private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
    {
      // Non-design files are filtered out later in UpdateEvents; pruning uses the old path because
      // that is where events may have been removed.
      if (e?.FileInfo == null || this.mModel == null)
        return;
      this.UpdateEvents(e.FileInfo, e.OldPath);
      this.RemoveEmptyFoldersRecursive(e.OldPath);
    }

    private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
    {
      // Only design files carry events, so other removals are ignored.
      if (e?.FileInfo == null || this.mModel == null || e.FileInfo.Type != DesignerType.Design)
        return;
      this.RemoveEvents(e.FileInfo.Id, e.FileInfo.Path);
      this.RemoveEmptyFoldersRecursive(e.FileInfo.Path);
    }

    private void WorkspaceIndexService_Closed(object sender, EventArgs e) => this.Model = null;

    private void ProjectModelService_CacheUpdated(object sender, CacheUpdatedEventArgs e)
    {
      if (!e.UpdatedFiles.Any<FileInformation>())
        return;
      // The work is scheduled through the UI thread invoker, and the model is checked inside the
      // action because it may be cleared between scheduling and running.
      this.mUiThreadInvoker.ScheduleInvoke((Action) (() =>
      {
        if (this.mModel == null)
          return;
        e.UpdatedFiles.ForEach<FileInformation>(fileInfo =>
        {
          // Passing the current path as the old path with cacheUpdated set skips the in-place
          // rename branch and forces events to be reloaded.
          this.UpdateEvents(fileInfo, fileInfo.Path, true);
          this.RemoveEmptyFoldersRecursive(fileInfo.Path);
        }, false);
      }));
    }

    /// <summary>
    /// Example: renaming A/Foo to A/Bar keeps the directory, so events get the name Bar
    /// (AutomationName for automation files, ContainerName otherwise). Moving A/Foo to B/Foo
    /// removes and reloads an automation file's events, or reloads events for every automation used
    /// by a container.
    /// </summary>
    private void UpdateEvents(FileInformation fileInfo, string oldPath, bool cacheUpdated = false)
    {
      if (fileInfo.Type != DesignerType.Design)
        return;
      // Directories are compared case-insensitively, so a change that only alters the case of the
      // folder still counts as a rename in place.
      if (!cacheUpdated && this.mFileService.GetDirectoryName(fileInfo.Path).Equals(this.mFileService.GetDirectoryName(oldPath), StringComparison.OrdinalIgnoreCase))
      {
        string updatedName = this.mFileService.GetFileNameWithoutExtension(fileInfo.Path);
        IEnumerable<EventItemModel> source;
        if (this.mFileSupportService.GetFileType(fileInfo.Path) == KnownFileType.Automation)
        {
          source = this.GetEventsByAutomationId(fileInfo.Id);
          source.ForEach<EventItemModel>(eventItemModel => eventItemModel.AutomationName = updatedName, false);
        }
        else
        {
          source = this.GetEventsByContainerId(fileInfo.Id);
          source.ForEach<EventItemModel>(eventItemModel => eventItemModel.ContainerName = updatedName, false);
        }
      }
      else if (this.mFileSupportService.GetFileType(fileInfo.Path) == KnownFileType.Automation)
      {
        this.RemoveEvents(fileInfo.Id, oldPath);
        this.mEventExplorerLoaderService.AddEvents(fileInfo);
      }
      else
        this.UpdateContainerEvents(fileInfo.Id);
    }

    /// <summary>
    /// Collects each distinct automation id referenced by the container's events and reloads that
    /// automation's events. Ids the workspace index cannot resolve are skipped, and their events
    /// stay as they are.
    /// </summary>
    private void UpdateContainerEvents(string containerId)
    {
      IEnumerable<EventItemModel> eventsByContainerId = this.GetEventsByContainerId(containerId);
      if (eventsByContainerId == null || !eventsByContainerId.Any<EventItemModel>())
        return;
      foreach (ComponentIdentity componentIdentity in eventsByContainerId.Select<EventItemModel, ComponentIdentity>(item => item.AutomationId).Distinct<ComponentIdentity>())
      {
        FileInformation fileById = this.mWorkspaceIndexService.GetFileById(componentIdentity.ToString());
        if (fileById != null)
        {
          this.RemoveEvents(fileById.Id, fileById.Path);
          this.mEventExplorerLoaderService.AddEvents(fileById);
        }
      }
    }

    /// <summary>
    /// Events are removed only from the folder matching the path's directory, or from the root list
    /// when no such folder exists; matching events elsewhere in the tree are left in place.
    /// </summary>
    private void RemoveEvents(string id, string path)
    {
      IEnumerable<EventItemModel> eventsByAutomationId = this.GetEventsByAutomationId(id);
      FolderItemModel folderByPath = this.GetFolderByPath(this.mFileService.GetDirectoryName(path));
      if (folderByPath == null)
      {
        eventsByAutomationId.ForEach<EventItemModel>(eventItemModel => ((Collection<EventExplorerItemModel>) this.mModel.Items).Remove(eventItemModel), false);
      }
      else
      {
        eventsByAutomationId.ForEach<EventItemModel>(eventItemModel => ((Collection<EventExplorerItemModel>) folderByPath.Items).Remove(eventItemModel), false);
      }
    }

    /// <summary>
    /// Folder paths are matched with exact, case-sensitive string equality against the directory
    /// name.
    /// </summary>
    private FolderItemModel GetFolderByPath(string path) => this.mModel.Items.Flatten<EventExplorerItemModel, SortedObservableCollection<EventExplorerItemModel>>(i => i.Items).OfType<FolderItemModel>().FirstOrDefault<FolderItemModel>(item => item.Path == path);

    /// <summary>
    /// The query is lazy, so it is evaluated again against the current tree each time it is
    /// enumerated.
    /// </summary>
    private IEnumerable<EventItemModel> GetEventsByAutomationId(string id) => this.mModel.Items.Flatten<EventExplorerItemModel, SortedObservableCollection<EventExplorerItemModel>>(i => i.Items).OfType<EventItemModel>().Where<EventItemModel>(item => item.AutomationId == new ComponentIdentity(id));

    private IEnumerable<EventItemModel> GetEventsByContainerId(string id) => this.mModel.Items.Flatten<EventExplorerItemModel, SortedObservableCollection<EventExplorerItemModel>>(i => i.Items).OfType<EventItemModel>().Where<EventItemModel>(item => item.ContainerId == new ComponentIdentity(id));

    /// <summary>
    /// Example: for A/B/x, an empty folder A/B is removed from A's items, then the call recurses
    /// with A/B, so folder A is checked next. Recursion stops at a missing or non-empty folder, or
    /// once a folder is removed from the root list.
    /// </summary>
    private void RemoveEmptyFoldersRecursive(string path)
    {
      string directoryName = this.mFileService.GetDirectoryName(path);
      FolderItemModel folderByPath = this.GetFolderByPath(directoryName);
      if (folderByPath == null || folderByPath.Items.Any<EventExplorerItemModel>())
        return;
      if (((Collection<EventExplorerItemModel>) this.mModel.Items).Contains(folderByPath))
      {
        ((Collection<EventExplorerItemModel>) this.mModel.Items).Remove(folderByPath);
      }
      else
      {
        // Removal is tried on every item's child list; only the list that actually holds the
        // folder is changed.
        this.mModel.Items.Flatten<EventExplorerItemModel, SortedObservableCollection<EventExplorerItemModel>>(i => i.Items).ForEach<EventExplorerItemModel>(i => ((Collection<EventExplorerItemModel>) i.Items).Remove(folderByPath), false);
        this.RemoveEmptyFoldersRecursive(directoryName);
      }
    }
  }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Input;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.UI.Controls;
using Torrovio.Studio.Workspace.Models;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.ViewModels { 
   /// <summary>
   /// View model of WorkspaceProjectProperties view.
   ///  </summary>
   public class WorkspaceProjectPropertiesViewModel: BindableBase, IWorkspaceEvents, IDisposable {
       /// <summary>The project properties service.</summary>
       private readonly IProjectPropertiesService mProjectPropertiesService;

       /// <summary>The workspace service.</summary>
       private IWorkspaceService mWorkspaceService;

       /// <summary>The project name shown as a part of group name.</summary>
       private string mProjectName;

       /// <summary>Indicates whether the project properties section is enabled.</summary>
       private bool mIsEnabled = true;

       /// <summary>
       /// Parameterless constructor sets sample values only and never subscribes to workspace
       /// events.
       /// </summary>
       [ExcludeFromCodeCoverage]
       public WorkspaceProjectPropertiesViewModel() { 
           ProjectName = "test"; 
           PropertiesObject = new object();
       }

       /// <summary>Initializes a new instance of the <see cref="WorkspaceProjectPropertiesViewModel" /> class.</summary>
       /// <param name="serviceProvider">The service provider.</param>
       /// <param name="commandFactory">The command factory.</param>
       /// <param name="projectPropertiesService">The project properties service.</param>
       /// <param name="workspaceService">The workspace service.</param>
       public WorkspaceProjectPropertiesViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IProjectPropertiesService projectPropertiesService, IWorkspaceService workspaceService) : base(serviceProvider) {
           mProjectPropertiesService = projectPropertiesService;
           mWorkspaceService = workspaceService;

           PropertyEditedCommand = commandFactory.CreateCommand(PropertyEditedExecute);
           // The initial name comes from the workspace file open at construction; later opens,
           // renames and closes update it through the event handlers below.
           ProjectName = Path.GetFileNameWithoutExtension(workspaceService.WorkspaceFile);
           PropertiesObject = mProjectPropertiesService.GetPropertiesObject();
           // This subscription keeps the instance registered with the workspace service until
           // Dispose removes it.
           mWorkspaceService.Subscription.SubscribeEvents(this);
       }
       
       /// <summary>Gets the property edited command.</summary>
       /// <value>The property edited command.</value>
       public ICommand PropertyEditedCommand { get; }

       /// <summary>
       /// Gets project name.
       /// </summary>
       public string ProjectName {
           get => mProjectName;
           set {
               mProjectName = value;
               RaisePropertyChanged(nameof(ProjectName));
           }
       }
       
       /// <summary>Gets the selected object for the properties grid.</summary>
       public object PropertiesObject { get; }
       
     
       /// <summary>
       /// Sets the flag of whether the project properties section is editable.
       /// </summary>
       public bool IsEnabled {
           get => mIsEnabled;
           set {
               mIsEnabled = value;
               RaisePropertyChanged(nameof(IsEnabled));
           }
       }

       /// <summary>
       /// Executes the course of action when any of the property value is being edited.
       /// </summary>
       protected internal void PropertyEditedExecute(object parameter) {
           // Any parameter other than PropertyGridEditedEventArgs, including null, throws instead
           // of being ignored.
           if (!(parameter is PropertyGridEditedEventArgs args)) { 
               throw new ArgumentException($"{nameof(parameter)} must be of {typeof(PropertyGridEditedEventArgs)} type."); 
           }
           mProjectPropertiesService.OnPropertyChange(PropertiesObject, args.PropertyName);
       }

       #region IWorkspaceEvents Implementation
       /// <summary>
       /// Notification of opening the workspace
       /// </summary>
       /// <param name="workspace">The workspace</param>
       public void NotifyWorkspaceOpening(string workspace) {
           ProjectName = GetProjectName(workspace);
       }

       /// <summary>
       /// Notification of the workspace having been opened
       /// </summary>
       /// <param name="workspace">The workspace</param>
       public void NotifyWorkspaceOpened(string workspace) {
           //Not used
       }

       /// <summary>
       /// Notification of closing the workspace
       /// </summary>
       /// <param name="workspace">The workspace</param>
       public bool NotifyWorkspaceClosing(string workspace) {
           // Always agrees to close, so this view model never blocks closing a workspace.
           return true;
       }

       /// <summary>
       /// Notification of cancelling an attempt to close the workspace
       /// </summary>
       /// <param name="workspace">The workspace</param>
       public void NotifyWorkspaceClosingCancelled(string workspace) {
           //Not Used
       }

       /// <summary>
       /// Notification of closing the workspace
       /// </summary>
       /// <param name="workspace">The workspace</param>
       public void NotifyWorkspaceClosed(string workspace) {
           // A null name clears the project name once no workspace is open.
           ProjectName = null;
       }

       /// <summary>
       /// Notification of renaming the workspace
       /// </summary>
       /// <param name="oldWorkspace">The old workspace path</param>
       /// <param name="newWorkspace">The new workspace path</param>
       public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace) {
           ProjectName = GetProjectName(newWorkspace);
       }

       /// <summary>
       /// Notification of adding a new item(directory or file)
       /// </summary>
       /// <param name="path">The item path</param>
       /// <param name="type">The item type</param>
       public void NotifyWorkspaceItemAdded(string path, ItemType type) {
           //Not used
       }

       /// <summary>
       /// Notification of renaming the item
       /// </summary>
       /// <param name="oldPath">The old path</param>
       /// <param name="newPath">The new path</param>
       /// <param name="type">The item type</param>
       public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type) {
           //Not used
       }

       /// <summary>
       /// Notification of deleting an item
       /// </summary>
       /// <param name="path">The item path</param>
       /// <param name="type">The item type</param>
       public void NotifyWorkspaceItemDeleted(string path, ItemType type) {
           //Not used
       }
       #endregion IWorkspaceEvents Implementation

       #region IDisposable Implementation

       /// <summary>
       /// Performs cleanup of the view model
       /// </summary>
       public void Dispose() {
           // The null check and the reset make a second Dispose call do nothing instead of
           // unsubscribing twice.
           if (mWorkspaceService != null) { 
               mWorkspaceService.Subscription.UnsubscribeEvents(this);
               mWorkspaceService = null; 
           }
       }
       #endregion IDisposable Implementation

       /// <summary>
       /// Gets the project name from the workspace document path
       /// </summary>
       /// <param name="workspaceFilePath">The full path to the workspace document file</param>
       /// <returns>The project name.</returns>
       private string GetProjectName(string workspaceFilePath) {
           return Path.GetFileNameWithoutExtension(workspaceFilePath);
       }
   }
}

using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectOverview.Models;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.ProjectOverview.Services
{
    /// <summary>
    /// Loads the event explorer's model: the events that start the automations of the workspace, each read from the
    /// automation's overview, in the folders of the project that hold the automations.
    /// </summary>
    [Service(typeof(IEventExplorerLoaderService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class EventExplorerLoaderService : IEventExplorerLoaderService
    {
        #region Fields

        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IFileService mFileService;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IAutomationOverviewFactory mAutomationOverviewFactory;
        private EventExplorerModel mModel;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor.
        /// </summary>
        public EventExplorerLoaderService(IWorkspaceIndexService workspaceIndexService, IFileSupportService fileSupportService, IFileService fileService,
            IProjectInformationService projectInformationService, IAutomationOverviewFactory automationOverviewFactory)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mFileSupportService = fileSupportService;
            mFileService = fileService;
            mProjectInformationService = projectInformationService;
            mAutomationOverviewFactory = automationOverviewFactory;
        }

        #endregion

        #region IEventExplorerLoaderService Implementation

        /// <summary>
        /// Makes a new model with the events of every automation of the workspace; <see cref="AddEvents"/> adds to this model.
        /// </summary>
        public EventExplorerModel GetModel()
        {
            mModel = new EventExplorerModel();
            foreach (FileInformation fileInfo in mWorkspaceIndexService.GetAllFiles())
            {
                AddEvents(fileInfo);
            }

            return mModel;
        }

        /// <summary>
        /// Adds the events of the automation file <paramref name="fileInfo"/> to the model, in the folder of the file.
        /// Other files add nothing.
        /// </summary>
        public void AddEvents(FileInformation fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            if (mModel == null || fileInfo.Type != DesignerType.Design || mFileSupportService.GetFileType(fileInfo.Path) != KnownFileType.Automation)
            {
                return;
            }

            AutomationOverviewModel overview = mAutomationOverviewFactory.Create(new ComponentIdentity(fileInfo.Id), true);
            List<OperationModel> events = overview?.StartingOperations.Where(o => o.OperationType == OperationType.Event).ToList();
            if (events == null || events.Count == 0)
            {
                return;
            }

            FolderItemModel folder = GetFolder(mFileService.GetDirectoryName(fileInfo.Path));
            SortedObservableCollection<EventExplorerItemModel> items = folder?.Items ?? mModel.Items;
            string automationName = mFileService.GetFileNameWithoutExtension(fileInfo.Path);
            foreach (OperationModel operation in events)
            {
                // The container is the file that holds the event's source, where that is not the automation itself.
                ComponentIdentity containerId = operation.InstanceId?.ParentId;
                FileInformation container = ComponentIdentity.IsNullOrEmpty(containerId) || containerId == overview.AutomationId ?
                    null :
                    mWorkspaceIndexService.GetFileById(containerId.ToString());

                items.Add(new EventItemModel
                {
                    Name = string.IsNullOrWhiteSpace(operation.InstanceName) ? operation.Description : operation.InstanceName + "." + operation.Description,
                    AutomationId = overview.AutomationId,
                    AutomationName = automationName,
                    ContainerId = container == null ? null : new ComponentIdentity(container.Id),
                    ContainerName = container == null ? null : mFileService.GetFileNameWithoutExtension(container.Path),
                    ContainerTypeName = operation.InstanceType?.Name,
                    Parent = folder,
                });
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the folder item of a folder below the project's folder, made (with the folders above it) where missing;
        /// <see langword="null"/> for the project's folder and folders outside it, whose items stand at the top of the model.
        /// </summary>
        private FolderItemModel GetFolder(string path)
        {
            string projectFolder = string.IsNullOrEmpty(mProjectInformationService.ProjectPath) ? null : mFileService.GetDirectoryName(mProjectInformationService.ProjectPath);
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(projectFolder) ||
                string.Equals(path, projectFolder, StringComparison.OrdinalIgnoreCase) ||
                !path.StartsWith(projectFolder, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            FolderItemModel parent = GetFolder(mFileService.GetDirectoryName(path));
            SortedObservableCollection<EventExplorerItemModel> items = parent?.Items ?? mModel.Items;
            FolderItemModel folder = items.OfType<FolderItemModel>().FirstOrDefault(f => f.Path == path);
            if (folder == null)
            {
                folder = new FolderItemModel
                {
                    Name = mFileService.GetFileName(path),
                    Path = path,
                    Parent = parent,
                };
                items.Add(folder);
            }

            return folder;
        }

        #endregion
    }
}

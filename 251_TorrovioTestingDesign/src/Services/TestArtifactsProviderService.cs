/*
 * Keeps one TestArtifactsModel in step with the open workspace. The model holds testable
 * automations offered as setup and cleanup choices, plus environments headed by an "All
 * environments" entry. Initialize subscribes to workspace, designer and environment events, and
 * Dispose unsubscribes. The model is built when a workspace opens and set to null when it closes.
 * Add, rename, remove and save events each filter the file and then call AddAutomation or
 * RemoveAutomation, which change both automation lists together so they stay identical.
 * Environment changes are merged into the existing list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Design.Models;
using Torrovio.Studio.Exports;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Core.Environments;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(ITestArtifactsProviderService), ServiceType.Singleton, SupportedContainers.Designer | SupportedContainers.Studio)]
    public class TestArtifactsProviderService : ITestArtifactsProviderService, IStartupInitialization, IDisposable
    {
        private IWorkspaceIndexService mWorkspaceIndexService;
        private IDesignerIndexService mDesignerIndexService;
        private IEnvironmentOverrideService mEnvironmentOverrideService;
        private readonly IUnitTestsCapabilitiesService mUnitTestsCapabilitiesService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;
        private readonly IComponentIndexService mComponentIndexService;
        private string mEmptyName = string.Empty;
        /// <summary>
        /// The display name of the synthetic environment entry that carries ComponentIdentity.Empty
        /// as its id.
        /// </summary>
        protected internal const string ALL_ENVIRONMENTS = "All environments";

        public TestArtifactsProviderService(IWorkspaceIndexService workspaceIndexService, IWorkspaceSpecialPathService workspaceSpecialPathService, IComponentIndexService componentIndexService,
                                            IDesignerIndexService designerIndexService, IEnvironmentOverrideService environmentOverrideService, IUnitTestsCapabilitiesService unitTestsCapabilitiesService, IFileSupportService fileSupportService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mWorkspaceSpecialPathService = workspaceSpecialPathService;
            mComponentIndexService = componentIndexService;
            mDesignerIndexService = designerIndexService;
            mEnvironmentOverrideService = environmentOverrideService;
            mUnitTestsCapabilitiesService = unitTestsCapabilitiesService;
            mFileSupportService = fileSupportService;
        }
        
        /// <summary>
        /// Clears the model first, then detaches each event source and nulls its reference. A
        /// second Dispose therefore skips the unsubscribes. Initialize reads these references
        /// without checks, so it must not run after Dispose.
        /// </summary>
        public void Dispose()
        {
            Model = null;

            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.Opened -= WorkspaceIndexService_Opened;
                mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
                mWorkspaceIndexService.FileRemoved -= WorkspaceIndexService_FileRemoved;
                mWorkspaceIndexService.FileRenamed -= WorkspaceIndexService_FileRenamed;
                mWorkspaceIndexService.FileAdded -= WorkspaceIndexService_FileAdded;
                mWorkspaceIndexService = null;
            }

            if (mDesignerIndexService != null)
            {
                mDesignerIndexService.DesignerSaved -= DesignerIndexService_DesignerSaved;
                mDesignerIndexService = null;
            }

            if (mEnvironmentOverrideService != null)
            {
                mEnvironmentOverrideService.EnvironmentsChanged -= EnvironmentOverrideService_EnvironmentsChanged;
                mEnvironmentOverrideService = null;
            }
        }

        /// <summary>
        /// Only wires up handlers; the model stays null until a workspace Opened event arrives.
        /// </summary>
        public void Initialize()
        {
            mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
            mWorkspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;
            mWorkspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
            mWorkspaceIndexService.FileAdded += WorkspaceIndexService_FileAdded;

            mDesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;

            mEnvironmentOverrideService.EnvironmentsChanged += EnvironmentOverrideService_EnvironmentsChanged;
        }
        
        /// <summary>
        /// Null whenever no workspace is open, so readers must check it.
        /// </summary>
        public TestArtifactsModel Model { get; private set; }

        private void WorkspaceIndexService_Opened(object sender, WorkspaceOpenedEventArgs e)
        {
            // Each open creates a new model, so no automations or environments carry over from the
            // previous workspace.
            Model = new TestArtifactsModel();
            // GetFiles returns a deferred query. Each AddRange that enumerates it reruns the
            // filter and name lookups and gives each list its own item objects.
            var automationFiles = GetFiles();

            Model.SetupAutomations.AddRange(automationFiles, false);
            Model.CleanupAutomations.AddRange(automationFiles, false);
            Model.Environments.AddRange(GetEnvironments(), false);
        }

        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            Model = null;
        }

        /// <summary>
        /// Adds only files under the SmartObjects special path that the capabilities service
        /// reports as testable. AddAutomation only refreshes the name when the id is already
        /// listed.
        /// </summary>
        private void WorkspaceIndexService_FileAdded(object sender, FileInformationEventArgs e)
        {
            if (e.FileInfo == null)
            {
                return;
            }

            if (!e.FileInfo.Path.StartsWith(mWorkspaceSpecialPathService.GetSpecialPath(SpecialPathType.SmartObjects)))
            {
                return;
            }

            if (!mUnitTestsCapabilitiesService.IsAutomationTestable(e.FileInfo))
            {
                return;
            }
            
            AddAutomation(new ComponentIdentity(e.FileInfo.Id));
        }

        /// <summary>
        /// A renamed automation is removed when SupportsUnitTests is true. Otherwise it is added or
        /// refreshed only if it is testable. Unlike the add and save handlers, this one does not
        /// check the SmartObjects path.
        /// </summary>
        private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
        {
            if (e.FileInfo == null)
            {
                return;
            }
            
            if(!IsAutomation(e.FileInfo))
            {
                return;
            }
            
            if (!mUnitTestsCapabilitiesService.SupportsUnitTests(e.FileInfo))
            {
                if (!mUnitTestsCapabilitiesService.IsAutomationTestable(e.FileInfo))
                {
                    return;
                }
                AddAutomation(new ComponentIdentity(e.FileInfo.Id));
                return;
            }

            RemoveAutomation(new ComponentIdentity(e.FileInfo.Id));
        }
        
        /// <summary>
        /// Only automation component files are handled. RemoveAutomation does nothing for ids that
        /// are not listed.
        /// </summary>
        private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
        {
            if (e.FileInfo == null)
            {
                return;
            }
            
            if(!IsAutomation(e.FileInfo))
            {
                return;
            }
            
            RemoveAutomation(new ComponentIdentity(e.FileInfo.Id));
        }

        /// <summary>
        /// Testability is checked again on every save. A saved automation that is no longer
        /// testable is dropped, otherwise it is added or renamed. Saves are ignored while no
        /// workspace model exists.
        /// </summary>
        private void DesignerIndexService_DesignerSaved(object sender, FileInformationEventArgs e)
        {
            if (Model == null)
            {
                return;
            }

            if (e.FileInfo == null)
            {
                return;
            }

            if (!e.FileInfo.Path.StartsWith(mWorkspaceSpecialPathService.GetSpecialPath(SpecialPathType.SmartObjects)))
            {
                return;
            }
            
            if (!mUnitTestsCapabilitiesService.IsAutomationTestable(e.FileInfo))
            {
                RemoveAutomation(new ComponentIdentity(e.FileInfo.Id));
                return;
            }

            AddAutomation(new ComponentIdentity(e.FileInfo.Id));
        }

        private void EnvironmentOverrideService_EnvironmentsChanged(object sender, EventArgs e)
        {
            UpdateEnvironments();
        }

        private bool IsAutomation(FileInformation file)
        {
            // Both conditions must hold: the designer type is Component, and the path maps to the
            // Automation file type.
            return file.Type == DesignerType.Component && mFileSupportService.GetFileType(file.Path) == KnownFileType.Automation;
        }

        /// <summary>
        /// Returns null when the index returns null, otherwise a lazy sequence of items for
        /// testable files under the SmartObjects path.
        /// </summary>
        private IEnumerable<SetupAndCleanupModel> GetFiles()
        {
            var automationFiles = mWorkspaceIndexService.GetAllFiles();
            if (automationFiles == null)
            {
                return null;
            }

            return automationFiles.Where(file => file.Path.StartsWith(mWorkspaceSpecialPathService.GetSpecialPath(SpecialPathType.SmartObjects)) 
                                                 && mUnitTestsCapabilitiesService.IsAutomationTestable(file))
                                  .Select(a => GetItem(new ComponentIdentity(a.Id)));
        }
        
        private IEnumerable<EnvironmentItemModel> GetEnvironments()
        {
            // The real environments are sorted using EnvironmentItemModel's own ordering. The
            // synthetic entry is inserted afterwards at index 0, so it is always first, and only
            // it gets true as the second constructor argument.
            var items = mEnvironmentOverrideService.GetEnvironments().Select(env => new EnvironmentItemModel(env)).ToList();
            EnvironmentInformation e = new EnvironmentInformation
            {
                Id = ComponentIdentity.Empty,
                Name = ALL_ENVIRONMENTS
            };
            items.Sort();
            items.Insert(0, new EnvironmentItemModel(e, true));

            return items;
        }

        /// <summary>
        /// Works in two passes. The first updates names by Id and appends new environments at the
        /// end without sorting. The second drops entries whose Id is no longer returned, but always
        /// keeps the Empty-id entry. For example, model [All, A, B] with service result [B', C]
        /// becomes [All, A, B', C], then [All, B', C].
        /// </summary>
        private void UpdateEnvironments()
        {
            var environments = mEnvironmentOverrideService.GetEnvironments();
            environments.ForEach(env =>
            {
                var environment = Model.Environments.FirstOrDefault(i => i.Id == env.Id);
                if (environment != null)
                {
                    environment.Name = env.Name;
                }
                else
                {
                    Model.Environments.Add(new EnvironmentItemModel(new EnvironmentInformation { Id = env.Id, Name = env.Name }));
                }
            }, false);
            // Removal iterates over a copy, so the collection being changed is not the one being
            // enumerated.
            var toDelete = Model.Environments.ToList();
            toDelete.ForEach(env => {
                var wasDeleted = !environments.Any(i => i.Id == env.Id);
                if (wasDeleted && env.Id != ComponentIdentity.Empty)
                {
                    Model.Environments.Remove(env);
                }
            });
        }

        private SetupAndCleanupModel GetItem(ComponentIdentity id)
        {
            // The item's Name is the component's full name from the component index.
            return new SetupAndCleanupModel(id, mComponentIndexService.GetFullName(id));
        }

        private void RemoveAutomation(ComponentIdentity fileId)
        {
            // Setup and cleanup lists are searched separately by id, so an id that is in only one
            // list is still removed from it.
            var setupAutomation = Model.SetupAutomations.FirstOrDefault(aut => aut.Id.Equals(fileId));
            if (setupAutomation != null)
            {
                Model.SetupAutomations.Remove(setupAutomation);
            }

            var cleanupAutomation = Model.CleanupAutomations.FirstOrDefault(aut => aut.Id.Equals(fileId));
            if (cleanupAutomation != null)
            {
                Model.CleanupAutomations.Remove(cleanupAutomation);
            }
        }
        /// <summary>
        /// Works as an upsert on both lists. A missing id gets a new item, and an existing one only
        /// has its name refreshed, so repeated add, rename or save events never create duplicates.
        /// </summary>
        private void AddAutomation(ComponentIdentity fileId)
        {
            // Handle setup model
            var setupAutomation = Model.SetupAutomations.FirstOrDefault(aut => aut.Id.Equals(fileId));
            if (setupAutomation == null)
            {
                Model.SetupAutomations.Add(GetItem(fileId));
            }
            else
            {
                setupAutomation.Name = mComponentIndexService.GetFullName(fileId);
            }
            
            // Handle cleanup model
            var cleanupAutomation = Model.CleanupAutomations.FirstOrDefault(aut => aut.Id.Equals(fileId));
            if (cleanupAutomation == null)
            {
                Model.CleanupAutomations.Add(GetItem(fileId));
            }
            else
            {
                cleanupAutomation.Name = mComponentIndexService.GetFullName(fileId);
            }
        }
    }
}

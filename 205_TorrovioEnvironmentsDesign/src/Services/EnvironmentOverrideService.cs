/*
 * Keeps the in-memory EnvironmentOverrideModel: a list of environments, each with per-component,
 * per-property override values stored as text. Callers add, rename and remove environments and
 * overrides through the public methods. NotifyEnvironmentsChanged marks the model as unsaved, and
 * SaveEnvironments writes it through the loader. Workspace and component events keep the model
 * consistent on their own. Opening a workspace reloads the model; removing a design file or a
 * component drops its overrides and saves at once; renaming a component updates stored names and
 * saves only when no user edits are pending. GetComponentNames supplies the design and component
 * names stored with each new override.
 */
#region Using Directives

using RaltaRix;
using RaltaRix.Design;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System;
using System.ComponentModel;

using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Environments.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared;

#endregion

namespace Torrovio.Environments.Design.Services
{
    /// <summary>
    /// Registered as a single shared instance in both the Studio and Designer containers, so every
    /// consumer sees the same Model and events.
    /// </summary>
    [Service(typeof(IEnvironmentOverrideService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class EnvironmentOverrideService: IEnvironmentOverrideService, IStartupInitialization, IDisposable
    {
        #region Private members

        /// <summary>
        /// The readonly services are used only for lookups and saving; none of their events are
        /// subscribed here.
        /// </summary>
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IEnvironmentOverrideLoader mEnvironmentOverrideLoader;
        private readonly ITypeConversionService mTypeConversionService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IActiveEnvironmentService mActiveEnvironmentService;

        /// <summary>
        /// These two are not readonly because Dispose unsubscribes from their events and sets them
        /// to null.
        /// </summary>
        private IWorkspaceIndexService mWorkspaceIndexService;
        private IGlobalComponentChangeService mGlobalComponentChangeService;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor subscribes to four events at once, so the service reacts to workspace
        /// and component changes from creation until Dispose.
        /// </summary>
        public EnvironmentOverrideService(IComponentInfoService componentInfoService,
                                          IEnvironmentOverrideLoader environmentOverrideLoader,
                                          ITypeConversionService typeConversionService,
                                          IWorkspaceIndexService workspaceIndexService,
                                          IGlobalComponentChangeService globalComponentChangeService,
                                          IFileSupportService fileSupportService,
                                          IActiveEnvironmentService activeEnvironmentService)
        {
            mComponentInfoService = componentInfoService;
            mEnvironmentOverrideLoader = environmentOverrideLoader;
            mTypeConversionService = typeConversionService;
            mWorkspaceIndexService = workspaceIndexService;
            mGlobalComponentChangeService = globalComponentChangeService;
            mFileSupportService = fileSupportService;
            mActiveEnvironmentService = activeEnvironmentService;

            mGlobalComponentChangeService.ComponentRename += GlobalComponentChangeService_ComponentRename;
            mGlobalComponentChangeService.ComponentRemoved += GlobalComponentChangeService_OnComponentRemoved;
            mWorkspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;
            mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
        }

        #endregion

        #region Public Members

        /// <inheritdoc />
        public event EventHandler EnvironmentsSaved;

        /// <inheritdoc />
        public event EventHandler EnvironmentsChanged;

        /// <inheritdoc />
        public event EnvironmentEditedEventHandler EnvironmentEdited;

        /// <inheritdoc />
        public bool HasUnsavedEnvironments { get; private set; }

        /// <summary>
        /// Gets the environment override model
        /// </summary>
        public EnvironmentOverrideModel Model { get; private set; } = new EnvironmentOverrideModel();

        /// <inheritdoc />
        public IEnumerable<EnvironmentInformation> GetEnvironments()
        {
            // Returns the live Environments collection of the current Model rather than a copy.
            // After ReloadModel replaces Model, a reference taken earlier points to the old model.
            return Model.Environments;
        }

        /// <inheritdoc />
        public void NotifyEnvironmentsChanged()
        {
            // The flag is set before the event fires, so handlers see HasUnsavedEnvironments as
            // true. GlobalComponentChangeService_ComponentRename reads the same flag to decide
            // whether to save.
            HasUnsavedEnvironments = true;
            EnvironmentsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public void SaveEnvironments()
        {
            // The flag is cleared only after the write call returns. If saving throws, the model
            // stays marked as unsaved.
            SaveEnvironmentsToFile();
            HasUnsavedEnvironments = false;
        }

        /// <inheritdoc />
        public void AddEnvironment(string environmentName)
        {
            // IsNullOrEmpty lets a whitespace-only name through here, while RenameEnvironment
            // rejects one.
            if (string.IsNullOrEmpty(environmentName))
            {
                throw new ArgumentNullException(nameof(environmentName));
            }

            // The duplicate check uses ordinal, case-sensitive string equality, so "Prod" and
            // "prod" can both exist.
            if (Model.Environments.Any(e => e.Name == environmentName))
            {
                throw new ArgumentException($"Environment with name {environmentName} already exists");
            }

            EnvironmentInformation environment = new EnvironmentInformation() { Name = environmentName };
            // Each new environment gets a freshly generated identity. Its overrides start from the
            // default of a new EnvironmentInformation.
            environment.Id = ComponentIdentity.Generate(nameof(EnvironmentInformation));
            // Adding does not set HasUnsavedEnvironments or raise EnvironmentsChanged; the caller
            // must call NotifyEnvironmentsChanged for that.
            Model.Environments.Add(environment);
        }

        /// <inheritdoc />
        public void RemoveEnvironment(ComponentIdentity environmentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            // RemoveAll deletes every environment with this id, together with its overrides. An
            // unknown id removes nothing and does not throw.
            Model.Environments.RemoveAll(e => e.Id == environmentId);

            // Clears the active environment when it was the one just removed. The check runs even
            // if nothing was removed from the list.
            if (mActiveEnvironmentService.GetActiveEnvironment() == environmentId)
            {
                mActiveEnvironmentService.SetActiveEnvironment(ComponentIdentity.Empty);
            }
        }

        /// <inheritdoc />
        public IEnumerable<EnvironmentOverride> GetOverrides()
        {
            // Flattens the overrides of all environments into one new list. The same component and
            // property can appear once per environment.
            List<EnvironmentOverride> result = new List<EnvironmentOverride>();
            foreach (var env in Model.Environments)
            {
                result.AddRange(env.Overrides);
            }
            return result;
        }

        /// <inheritdoc />
        public IEnumerable<EnvironmentOverride> GetOverrides(ComponentIdentity environmentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            // Unlike the other lookups, an unknown environment id returns null here instead of
            // throwing.
            return Model.Environments.FirstOrDefault(e => e.Id == environmentId)?.Overrides;
        }

        /// <inheritdoc />
        public bool HasOverride(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName)
        {
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // True only when the named environment holds an override whose component id and
            // property name both match.
            return Model.Environments.Any(e => e.Id == environmentId && e.Overrides
                .Any(o => o.ComponentId == componentId && o.PropertyName == propertyName));
        }

        /// <inheritdoc />
        public bool HasOverride(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            // A component with no unique id cannot have overrides, so the result is false rather
            // than an exception.
            if (!mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity compId))
            {
                return false;
            }

            // Matches any property in any environment, so a single override anywhere makes this
            // true.
            return Model.Environments.Any(e => e.Overrides.Any(o => o.ComponentId == compId));
        }

        /// <inheritdoc />
        public string GetOverrideValue(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName)
        {
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // The null-conditional chain turns both a missing environment and a missing override
            // into null. Both cases therefore end in the same ArgumentException below.
            EnvironmentOverride overrideItem = Model.Environments.FirstOrDefault(e => e.Id == environmentId)?.Overrides
                      .FirstOrDefault(o => o.ComponentId == componentId && o.PropertyName == propertyName);

            if (overrideItem == null)
            {
                throw new ArgumentException($"Override not found for Id {componentId} and value {propertyName}");
            }

            // Returns the stored text exactly as saved; no conversion back to the property's type
            // happens here.
            return overrideItem.ValueText;
        }

        /// <inheritdoc />
        public void SetOverrideValue(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName, object propertyValue)
        {
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // Same lookup as GetOverrideValue, so this method can only change an override that
            // already exists; AddOverride creates new ones.
            EnvironmentOverride overrideItem = Model.Environments.FirstOrDefault(e => e.Id == environmentId)?.Overrides
                      .FirstOrDefault(o => o.ComponentId == componentId && o.PropertyName == propertyName);

            if (overrideItem == null)
            {
                throw new ArgumentException($"Override not found for Id {componentId} and value {propertyName}");
            }

            // The value is stored as text through the type conversion service, the same way
            // AddOverride stores it.
            overrideItem.ValueText = mTypeConversionService.Convert<string>(propertyValue);
        }

        /// <inheritdoc />
        public void AddOverride(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName, object propertyValue)
        {
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // Unlike the lookup in SetOverrideValue, a missing environment gets its own error
            // message here.
            EnvironmentInformation environment = Model.Environments.FirstOrDefault(e => e.Id == environmentId);

            if (environment == null)
            {
                throw new ArgumentException($"Environment not found for Id {environmentId}");
            }

            // Resolves the names at add time, so they are saved with the override. The rename
            // handler later keeps them current.
            GetComponentNames(componentId, out string designComponentName, out string componentName);
            // Adds a new entry without looking for an existing one with the same component and
            // property. After a repeat call, GetOverrideValue and SetOverrideValue use the first
            // match.
            environment.Overrides.Add(new EnvironmentOverride()
            {
                ComponentId = componentId,
                DesignComponentName = designComponentName,
                ComponentName = componentName,
                PropertyName = propertyName,
                ValueText = mTypeConversionService.Convert<string>(propertyValue)
            });
        }

        /// <inheritdoc />
        public void RemoveOverride(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName)
        {
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            EnvironmentInformation environment = Model.Environments.FirstOrDefault(e => e.Id == environmentId);

            if (environment == null)
            {
                throw new ArgumentException($"Environment not found for Id {environmentId}");
            }

            // Removes every matching override; if none matches, the call does nothing.
            environment.Overrides.RemoveAll(o => o.ComponentId == componentId && o.PropertyName == propertyName);
        }

        /// <inheritdoc />
        public void ReloadModel()
        {
            // Replaces the whole Model with the one from the loader. HasUnsavedEnvironments is not
            // reset.
            EnvironmentOverrideModel model = mEnvironmentOverrideLoader.GetModel();

            // A null result from the loader becomes an empty model, so Model is never left null.
            if (model == null)
            {
                Model = new EnvironmentOverrideModel();
                return;
            }

            Model = model;
        }

        /// <inheritdoc />
        public void RenameEnvironment(ComponentIdentity environmentId, string newName)
        {
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            // Rename rejects blank names, which is stricter than AddEnvironment.
            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new ArgumentNullException(nameof(newName));
            }

            EnvironmentInformation environment = Model.Environments.FirstOrDefault(e => e.Id == environmentId);

            if (environment == null)
            {
                throw new ArgumentException($"Environment not found for Id {environmentId}");
            }

            // Returns early when the name is unchanged, leaving the environment untouched.
            if (environment.Name == newName)
            {
                return;
            }

            environment.Name = newName;
        }

        /// <inheritdoc />
        public void NotifyEnvironmentEdited(EditEnvironmentOverrideResult overrideItem)
        {
            if (overrideItem is null)
            {
                throw new ArgumentNullException(nameof(overrideItem));
            }
            // Wraps the edit result in event args and passes it to EnvironmentEdited subscribers;
            // nothing in the model changes here.
            EnvironmentEdited?.Invoke(this, new EditOverrideResultReceivedEventArgs(overrideItem));
        }

        #endregion

        #region Internal Members

        /// <inheritdoc />
        public string GetEnvironmentsId()
        {
            // Returns the id of the first workspace file whose type is EnvironmentOverrides, or
            // null when the workspace has no such file.
            return mWorkspaceIndexService.GetAllFiles().FirstOrDefault(f => mFileSupportService.GetFileType(f.Path) == KnownFileType.EnvironmentOverrides)?.Id;
        }

        /// <inheritdoc />
        public void Initialize()
        {
            // This method has been intentionally left empty
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Each service reference is nulled after unsubscribing, so a second Dispose call does
            // nothing.
            if (mWorkspaceIndexService is not null)
            {
                mWorkspaceIndexService.FileRemoved -= WorkspaceIndexService_FileRemoved;
                mWorkspaceIndexService.Opened -= WorkspaceIndexService_Opened;
                mWorkspaceIndexService = null;
            }

            if (mGlobalComponentChangeService is not null)
            {
                mGlobalComponentChangeService.ComponentRename -= GlobalComponentChangeService_ComponentRename;
                mGlobalComponentChangeService.ComponentRemoved -= GlobalComponentChangeService_OnComponentRemoved;
                mGlobalComponentChangeService = null;
            }
        }

        /// <summary>
        /// Handles the environment overrides being loaded after workspace initialization complete.
        /// </summary>
        protected internal void WorkspaceIndexService_Opened(object sender, WorkspaceOpenedEventArgs e)
        {
            // A newly opened workspace replaces the model with the one from the loader, discarding
            // any earlier in-memory state.
            ReloadModel();
        }

        /// <summary>
        /// Handles the environment overrides being removed when the file is removed from the workspace.
        /// </summary>
        protected internal void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
        {
            // A null event, a null FileInfo or any non-design file type all return here, because
            // the null-conditional yields a value that is not Design.
            if (e?.FileInfo?.Type != DesignerType.Design)
            {
                return;
            }

            // The removed file's id is turned into a ComponentIdentity and compared with each
            // override's ParentId, so every override of a component inside that design matches.
            ComponentIdentity designCompId = new ComponentIdentity(e.FileInfo.Id);
            bool isChanged = false;

            foreach (EnvironmentInformation environment in Model.Environments)
            {
                // Checks with Any first so that isChanged is only set when something is actually
                // removed.
                if (environment.Overrides.Any(o => o.ComponentId.ParentId == designCompId))
                {
                    environment.Overrides.RemoveAll(o => o.ComponentId.ParentId == designCompId);
                    isChanged = true;
                }
            }

            if (isChanged)
            {
                // Saves straight to file without checking or clearing HasUnsavedEnvironments, so
                // any pending edits are written along with the removal.
                SaveEnvironmentsToFile();
            }
        }

        /// <summary>
        /// Handles the global component rename event when component is renamed.
        /// </summary>
        protected internal void GlobalComponentChangeService_ComponentRename(object sender, ComponentRenameEventArgs e)
        {
            // Ignores renames of objects that are not IComponent.
            if (e.Component is not IComponent component)
            {
                return;
            }

            if (!mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity compId))
            {
                return;
            }

            bool isChanged = false;

            foreach (EnvironmentInformation environment in Model.Environments)
            {
                foreach (EnvironmentOverride overrideItem in environment.Overrides)
                {
                    if (compId == overrideItem.ComponentId)
                    {
                        // A component whose ParentId equals its ChildId is the design component
                        // itself, so its new name goes into DesignComponentName instead of
                        // ComponentName.
                        if (compId.ParentId == compId.ChildId)
                        {
                            overrideItem.DesignComponentName = e.NewName;
                        }
                        else
                        {
                            overrideItem.ComponentName = e.NewName;
                        }

                        // Sets the flag for both kinds of match: an override on the renamed
                        // component itself, and an override on a component inside the renamed
                        // design.
                        isChanged = true;
                    }
                    else if (compId == overrideItem.ComponentId.ParentId)
                    {
                        // The renamed component is the parent of this override's component, so
                        // only the design name it stores changes.
                        overrideItem.DesignComponentName = e.NewName;
                        isChanged = true;
                    }
                }
            }

            // Saves only when no user edits are pending, since a save writes the whole Model.
            // Otherwise the renamed values stay in memory until the next SaveEnvironments.
            if (isChanged && !HasUnsavedEnvironments)
            {
                SaveEnvironments();
            }
        }

        /// <summary>
        /// Handles the global component removal event when component is removed.
        /// </summary>
        protected internal void GlobalComponentChangeService_OnComponentRemoved(object sender, ComponentEventArgs e)
        {
            // Components without a unique id cannot have overrides, so there is nothing to remove.
            if (!mComponentInfoService.TryGetUniqueId(e.Component, out ComponentIdentity compId))
            {
                return;
            }
            bool isChanged = false;

            foreach (EnvironmentInformation environment in Model.Environments)
            {
                if (environment.Overrides.Any(o => o.ComponentId == compId))
                {
                    // Only overrides whose ComponentId equals the removed component's id are
                    // deleted. Overrides whose ParentId matches it are left in place.
                    environment.Overrides.RemoveAll(o => o.ComponentId == compId);
                    isChanged = true;
                }
            }

            if (isChanged)
            {
                // As with file removal, this writes directly and leaves HasUnsavedEnvironments
                // unchanged.
                SaveEnvironmentsToFile();
            }
        }


        /// <summary>
        /// Save the environment overrides
        /// </summary>
        protected internal void SaveEnvironmentsToFile()
        {
            // Writes first and raises EnvironmentsSaved only if the write returns without
            // throwing.
            mEnvironmentOverrideLoader.Save(Model);
            EnvironmentsSaved?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Get the design and component names for the given unique id.
        /// </summary>
        protected internal void GetComponentNames(ComponentIdentity uniqueId, out string designComponentName, out string componentName)
        {
            // Resolves the design component that contains uniqueId and looks up its name.
            ComponentIdentity designCompId = mComponentInfoService.GetDesignComponentId(uniqueId);
            designComponentName = mComponentInfoService.GetName(designCompId);

            // Stays empty when uniqueId is itself the design component. An override on a design
            // then has a design name and an empty component name.
            componentName = string.Empty;
            if (designCompId != uniqueId)
            {
                componentName = mComponentInfoService.GetName(uniqueId);
            }
        }

        #endregion
    }
}

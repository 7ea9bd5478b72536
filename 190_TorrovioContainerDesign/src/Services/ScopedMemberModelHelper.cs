/*
 * Builds and edits the scoped members (properties, automations, events and forms) that belong to
 * an owner component, for design-time windows. The Get* methods read the workspace index and the
 * scoped member manager and turn what they find into interface models, keeping only files that
 * GetScopedComponentInfo confirms are scoped to the owner. The Create*, Save*, Delete* and Rename*
 * methods either write through the scoped member manager or create and remove workspace files,
 * then update the passed model so it matches what was stored. New files go through
 * GetComponentFileInformation, which prompts the user, creates the file and looks it up again in
 * the index. The class keeps no state of its own beyond the injected services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Container.Design.Models;
using Torrovio.Container.Design.UI.Windows;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Models;
using RaltaRix.Design;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// Registers this class as the IScopedMemberModelHelper implementation with the Application
    /// service type, marked for the Desktop container.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IScopedMemberModelHelper), ServiceType.Application, SupportedContainers.Desktop)]
    public class ScopedMemberModelHelper : IScopedMemberModelHelper
    {
        /// <summary>
        /// The studio file support service.
        /// </summary>
        private readonly IStudioFileSupportService mStudioFileSupportService;

        /// <summary>
        /// The workspace index service.
        /// </summary>
        private readonly IWorkspaceIndexService mWorkspaceIndexService;

        /// <summary>
        /// The scoped automation helper.
        /// </summary>
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;

        /// <summary>
        /// The component dictionary service.
        /// </summary>
        private readonly IComponentDictionaryService mComponentDictionaryService;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger mLogger;

        /// <summary>
        /// The component information service.
        /// </summary>
        private readonly IComponentInfoService mComponentInfoService;

        /// <summary>
        /// The scoped member manager.
        /// </summary>
        private readonly IScopedMemberManager mScopedMemberManager;

        /// <summary>
        /// The component information reader.
        /// </summary>
        private readonly IComponentInfoReader mComponentInfoReader;

        /// <summary>
        /// The workspace file creator.
        /// </summary>
        private readonly IWorkspaceFileCreator mWorkspaceFileCreator;

        /// <summary>
        /// The dialog service.
        /// </summary>
        private readonly IDialogService mDialogService;

        /// <summary>
        /// The new file dialog service.
        /// </summary>
        private readonly INewFileDialogService mNewFileDialogService;

        /// <summary>
        /// The new automation dialog service.
        /// </summary>
        private readonly INewAutomationDialogService mNewAutomationDialogService;

        /// <summary>
        /// The designer index service.
        /// </summary>
        private readonly IDesignerIndexService mDesignerIndexService;

        /// <summary>
        /// The workspace container service.
        /// </summary>
        private readonly IWorkspaceContainerService mWorkspaceContainerService;

        /// <summary>
        /// The capabilities service.
        /// </summary>
        private readonly ICapabilitiesService mCapabilitiesService;

        /// <summary>
        /// The rename file dialog service.
        /// </summary>
        private readonly IRenameFileDialogService mRenameFileDialogService;

        /// <summary>
        /// The template name service.
        /// </summary>
        private readonly ITemplateNameService mTemplateNameService;

        /// <summary>
        /// The asset manager.
        /// </summary>
        private readonly IAssetManager mAssetManager;

        /// <summary>
        /// Stores every injected service as given, with no null checks, so every later call assumes
        /// each dependency was supplied.
        /// </summary>
        public ScopedMemberModelHelper(IStudioFileSupportService studioFileSupportService, IWorkspaceIndexService workspaceIndexService, IStudioScopedAutomationHelper scopedAutomationHelper, IComponentDictionaryService componentDictionaryService, ILogger logger, IComponentInfoService componentInfoService, IScopedMemberManager scopedMemberManager, IComponentInfoReader componentInfoReader, IWorkspaceFileCreator workspaceFileCreator, IDialogService dialogService, INewFileDialogService newFileDialogService, IDesignerIndexService designerIndexService, IWorkspaceContainerService workspaceContainerService, ICapabilitiesService capabilitiesService, IRenameFileDialogService renameFileDialogService, INewAutomationDialogService newAutomationDialogService, ITemplateNameService templateNameService, IAssetManager assetManager)
        {
            mStudioFileSupportService = studioFileSupportService;
            mWorkspaceIndexService = workspaceIndexService;
            mScopedAutomationHelper = scopedAutomationHelper;
            mComponentDictionaryService = componentDictionaryService;
            mLogger = logger;
            mComponentInfoService = componentInfoService;
            mScopedMemberManager = scopedMemberManager;
            mComponentInfoReader = componentInfoReader;
            mWorkspaceFileCreator = workspaceFileCreator;
            mDialogService = dialogService;
            mNewFileDialogService = newFileDialogService;
            mDesignerIndexService = designerIndexService;
            mWorkspaceContainerService = workspaceContainerService;
            mCapabilitiesService = capabilitiesService;
            mRenameFileDialogService = renameFileDialogService;
            mNewAutomationDialogService = newAutomationDialogService;
            mTemplateNameService = templateNameService;
            mAssetManager = assetManager;
        }

        /// <inheritdoc/>
        public IEnumerable<InterfacePropertyModel> GetScopedProperties(ComponentIdentity ownerId)
        {
            // An empty owner identity is rejected along with null, since every lookup below is
            // keyed on it.
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));
            // The automation extension is fetched up front because the accessor-file filter below
            // matches on suffix plus extension; a blank value aborts the whole call with
            // ApplicationException before any model is built.
            var automationExtension = mCapabilitiesService.GetAutomationExtension();
            if (string.IsNullOrWhiteSpace(automationExtension)) throw new ApplicationException("Unable to retrieve Automation file extension.");

            // Redirected properties are added first, so accessor files found later can attach to a
            // model that already has the same name instead of producing a second one.
            var propertyModels = new List<InterfacePropertyModel>();

            // Create simple property models
            var redirectedProperties = mScopedMemberManager.GetRedirectedProperties(ownerId);
            // A null result from the manager means no simple properties; the list stays empty and
            // the accessor scan still runs.
            if (redirectedProperties != null)
            {
                redirectedProperties.ForEach(p =>
                {
                    // Each simple model takes its name from the redirected member name, which is
                    // also the key that accessor files are matched against.
                    propertyModels.Add(new InterfacePropertyModel
                    {
                        Name = p.RedirectedMemberName,
                        RedirectedProperty = p,
                        OwnerId = ownerId
                    });
                });
            }

            // Create advanced property models
            var scopedFiles = mStudioFileSupportService.GetAllFiles(KnownFileType.Automation)?.Where(f => f.EndsWith(InterfaceConsts.GET_SUFFIX + automationExtension) || f.EndsWith(InterfaceConsts.SET_SUFFIX + automationExtension));
            // The filter keeps only automation files whose path ends in the get or set suffix
            // followed by the extension; every other automation is returned by
            // GetScopedAutomations instead.
            if (scopedFiles != null)
            {
                scopedFiles.ForEach(f =>
                {
                    // Returning from the lambda skips only this file; files that are not indexed,
                    // not scoped to the owner, or that are the owner itself are dropped here.
                    if (!GetScopedComponentInfo(ownerId, f, out var scopedCompName, out var scopedCompId, out var scopedCompKind))
                    {
                        return;
                    }

                    // Names that cannot be split into a base name and a get or set flag are
                    // skipped rather than producing a model with no accessor.
                    if (!mScopedAutomationHelper.TryParseAdvancedScopedPropertyName(scopedCompName, out var unsuffixedName, out var isGetMethod))
                    {
                        return;
                    }

                    // Matching is by exact name, so a get file and a set file for the same base
                    // name end up on one model. For example, a redirected property "Width" plus a
                    // get file parsed to "Width" gives one model with both RedirectedProperty and
                    // GetAutomationId set, while a lone set file parsed to "Height" adds a new
                    // model that has only SetAutomationId.
                    var propertyModel = propertyModels.FirstOrDefault(p => p.Name == unsuffixedName);
                    var scopedCompCI = new ComponentIdentity(scopedCompId);

                    // An existing model may have come from a redirected property or from an
                    // earlier accessor file in this same loop.
                    if (propertyModel != null)
                    {
                        if (isGetMethod)
                        {
                            propertyModel.GetAutomationId = scopedCompCI;
                        }
                        else
                        {
                            propertyModel.SetAutomationId = scopedCompCI;
                        }
                    }
                    else
                    {
                        // A model built here has no RedirectedProperty, so it is an advanced
                        // property defined only by its accessor automations.
                        var newModel = new InterfacePropertyModel
                        {
                            Name = unsuffixedName,
                            OwnerId = ownerId
                        };
                        if (isGetMethod)
                        {
                            newModel.GetAutomationId = scopedCompCI;
                        }
                        else
                        {
                            newModel.SetAutomationId = scopedCompCI;
                        }
                        propertyModels.Add(newModel);
                    }
                });
            }

            // Order is redirected properties first, then advanced-only properties in the order
            // their first accessor file was seen.
            return propertyModels;
        }

        /// <inheritdoc/>
        public IEnumerable<InterfaceAutomationModel> GetScopedAutomations(ComponentIdentity ownerId, string ownerPath)
        {
            // Both the owner identity and the owner path are required; the path decides where the
            // automation files come from.
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));
            if (string.IsNullOrEmpty(ownerPath)) throw new ArgumentNullException(nameof(ownerPath));

            // When the owner path is an asset item, only the automation files inside that asset
            // are scanned; otherwise every automation file in the workspace is scanned and
            // GetScopedComponentInfo filters by owner.
            var scopedFiles = mAssetManager.IsAssetItem(ownerPath) ?
                mAssetManager.GetAllAssetFiles(ownerPath, new[] { KnownFileType.Automation }) :
                mStudioFileSupportService.GetAllFiles(KnownFileType.Automation);

            var models = new List<InterfaceAutomationModel>();
            if (scopedFiles != null)
            {
                scopedFiles.ForEach(f =>
                {
                    if (!GetScopedComponentInfo(ownerId, f, out var scopedCompName, out var scopedCompId, out var scopedCompKind))
                    {
                        return;
                    }
                    // CreateInterfaceAutomationModel returns null for get and set accessor files,
                    // which keeps property accessors out of the automation list.
                    var autoModel = CreateInterfaceAutomationModel(f, scopedCompName, scopedCompId, ownerId);
                    if (autoModel == null)
                    {
                        return;
                    }
                    models.Add(autoModel);

                });
            }

            return models;
        }

        /// <inheritdoc/>
        public IEnumerable<InterfaceEventModel> GetScopedEvents(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));

            // Simple (redirected) events are listed first and fabricated events after; the two
            // sources are appended as they come, so a name present in both yields two models.
            var eventModels = new List<InterfaceEventModel>();

            // Create simple event models
            var redirectedEvents = mScopedMemberManager.GetRedirectedEvents(ownerId);
            if (redirectedEvents != null)
            {
                redirectedEvents.ForEach(e =>
                {
                    // The model name is the redirected member name, the same name
                    // DeleteScopedEvent passes to RemoveEvent.
                    eventModels.Add(new InterfaceEventModel
                    {
                        Name = e.RedirectedMemberName,
                        RedirectedEvent = e,
                        OwnerId = ownerId
                    });
                });
            }

            // Create advanced event models
            var fabricatedEventNames = mScopedMemberManager.GetFabricatedEventNames(ownerId);
            if (fabricatedEventNames != null)
            {
                fabricatedEventNames.ForEach(e =>
                {
                    // Fabricated events carry their name in both Name and FabricatedEventName;
                    // DeleteScopedEvent relies on FabricatedEventName being set to know the event
                    // is fabricated.
                    eventModels.Add(new InterfaceEventModel()
                    {
                        Name = e,
                        FabricatedEventName = e,
                        OwnerId = ownerId
                    });
                });
            }

            return eventModels;
        }

        /// <inheritdoc/>
        public IEnumerable<InterfaceFormModel> GetScopedForms(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));

            // List files and WinForm files are both treated as forms; each one found is checked
            // for scope to the owner before it becomes a model.
            var scopedFiles = mStudioFileSupportService.GetAllFiles(new[] { KnownFileType.List, KnownFileType.WinForm });
            var models = new List<InterfaceFormModel>();
            if (scopedFiles != null)
            {
                scopedFiles.ForEach(f =>
                {
                    if (!GetScopedComponentInfo(ownerId, f, out var scopedCompName, out var scopedCompId, out var scopedCompKind))
                    {
                        return;
                    }

                    // Form models carry the file path so RenameScopedComponent can later pass it
                    // to the rename dialog.
                    models.Add(new InterfaceFormModel
                    {
                        Name = scopedCompName,
                        Id = scopedCompId,
                        Path = f,
                        OwnerId = ownerId
                    });
                });
            }

            return models;
        }

        /// <inheritdoc/>
        public InterfaceComponentModel GetScopedComponentModel(ComponentIdentity ownerId, string scopedFile)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));
            if (string.IsNullOrWhiteSpace(scopedFile)) throw new ArgumentNullException(nameof(scopedFile));

            // A file that is unindexed, not scoped to the owner, missing from the component
            // dictionary or equal to the owner gives null rather than an exception.
            if (!GetScopedComponentInfo(ownerId, scopedFile, out var scopedComponentName, out var scopedComponentId, out var scopedComponentKind))
            {
                return null;
            }

            // The kind comes from the component dictionary rather than the file type, so only Form
            // and Automation kinds produce a model.
            switch (scopedComponentKind)
            {
                case DesignComponentKind.Form:
                    return new InterfaceFormModel
                    {
                        Name = scopedComponentName,
                        Id = scopedComponentId,
                        Path = scopedFile,
                        OwnerId = ownerId
                    };
                case DesignComponentKind.Automation:
                    // An automation whose name ends in a get or set suffix still comes back null
                    // here, because CreateInterfaceAutomationModel rejects accessor files.
                    return CreateInterfaceAutomationModel(scopedFile, scopedComponentName, scopedComponentId, ownerId);
                default:
                    return null;
            }
        }

        /// <inheritdoc/>
        public void CreateScopedAutomation(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));

            // The owner identity string is used as the container id, so the new automation is
            // created in the folder of the owner's indexed file and then opened in the designer.
            AddScopedComponentFile(ownerId.ToString(), "1000");
        }

        /// <inheritdoc/>
        public void CreateScopedForm(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));

            // Same flow as CreateScopedAutomation with template id "4000"; because it is not
            // "1000", GetComponentFileInformation asks for a plain file name instead of showing
            // the automation dialog.
            AddScopedComponentFile(ownerId.ToString(), "4000");
        }

        /// <inheritdoc/>
        public void DeleteScopedComponent(InterfaceComponentModel scopedComponent)
        {
            // The Id is required because the file to remove is looked up by component id, not by
            // the model's path.
            if (scopedComponent == null || string.IsNullOrWhiteSpace(scopedComponent.Id))
            {
                throw new ArgumentNullException(nameof(scopedComponent));
            }

            var scopedComponentInfo = mWorkspaceIndexService.GetFileById(scopedComponent.Id);
            // An id the index no longer knows is logged as a warning and ignored, so deleting an
            // already removed component does not throw.
            if (scopedComponentInfo == null)
            {
                mLogger.LogWarning<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Unable to retrieve path for component: {scopedComponent.Id}");
                return;
            }
            mWorkspaceIndexService.RemoveFile(scopedComponentInfo.Path, false);
        }

        /// <inheritdoc/>
        public void RenameScopedComponent(InterfaceComponentModel scopedComponent)
        {
            // Only the path is checked here, since renaming is handed over entirely to the rename
            // dialog, which works on the file path.
            if (scopedComponent == null || string.IsNullOrWhiteSpace(scopedComponent.Path))
            {
                throw new ArgumentNullException(nameof(scopedComponent));
            }
            mRenameFileDialogService.Rename(scopedComponent.Path);
        }

        /// <inheritdoc/>
        public InterfacePropertyModel CreateScopedPropertyModel(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));

            // The owner's design kind is passed to the dialog along with the member type, so the
            // dialog knows what kind of component the property is being added to.
            var scopedCompKind = mComponentInfoService.GetDesignComponentKind(ownerId);
            var args = new InterfaceMemberArgsModel(InterfaceMemberType.Property, scopedCompKind, ownerId);

            var propertyName = mDialogService.ShowDialog<CreateInterfaceMemberWindow, string>(args);
            // A blank result means the dialog was cancelled; null tells the caller nothing was
            // created.
            if (string.IsNullOrWhiteSpace(propertyName)) { return null; }

            // Only an in-memory model is returned; nothing is stored until
            // SaveSimpleScopedProperty or CreateGetAutomation/CreateSetAutomation is called with
            // it.
            return new InterfacePropertyModel
            {
                Name = propertyName,
                OwnerId = ownerId
            };
        }

        /// <inheritdoc/>
        public void SaveSimpleScopedProperty(InterfacePropertyModel scopedProperty, ComponentIdentity redirectedCompId, PropertyInfo propertyInfo, bool readOnly)
        {
            if (scopedProperty == null)
            {
                throw new ArgumentNullException(nameof(scopedProperty));
            }
            if (ComponentIdentity.IsNullOrEmpty(redirectedCompId))
            {
                throw new ArgumentNullException(nameof(redirectedCompId));
            }
            if (propertyInfo == null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            // The manager records the redirect from the owner's property name to the given
            // component's property; the returned record is kept on the model so later delete and
            // read-only calls can find it.
            var redirectedProperty = mScopedMemberManager.AddRedirectedProperty(scopedProperty.OwnerId, scopedProperty.Name, redirectedCompId, propertyInfo, readOnly);
            scopedProperty.RedirectedProperty = redirectedProperty;
        }

        /// <inheritdoc/>
        public void SetSimpleScopedPropertyReadOnly(InterfacePropertyModel scopedProperty, bool readOnly)
        {
            if (scopedProperty == null)
            {
                throw new ArgumentNullException(nameof(scopedProperty));
            }
            // The model's RedirectedProperty is replaced by whatever SetReadOnly returns, so it
            // always reflects the manager's latest record for this owner and name.
            var redirectedProperty = mScopedMemberManager.SetReadOnly(scopedProperty.OwnerId, scopedProperty.Name, readOnly);
            scopedProperty.RedirectedProperty = redirectedProperty;
        }

        /// <inheritdoc/>
        public void DeleteScopedProperty(InterfacePropertyModel scopedProperty)
        {
            if (scopedProperty == null)
            {
                throw new ArgumentNullException(nameof(scopedProperty));
            }

            // A property can have a redirect, a set automation and a get automation, and each
            // present part is removed separately; the model field is cleared after each so a
            // repeated call does not remove it twice.
            if (scopedProperty.RedirectedProperty != null)
            {
                var rp = scopedProperty.RedirectedProperty;
                // Removal is keyed on the redirect's own member name and owner, not on the model's
                // current Name.
                mScopedMemberManager.RemoveProperty(rp.RedirectedMemberName, rp.OwnerId);
                scopedProperty.RedirectedProperty = null;
            }

            if (!ComponentIdentity.IsNullOrEmpty(scopedProperty.SetAutomationId))
            {
                // The automation id is turned back into a path through the index, because
                // RemoveFile works on paths.
                var scopedCompInfo = mWorkspaceIndexService.GetFileById(scopedProperty.SetAutomationId.ToString());
                mWorkspaceIndexService.RemoveFile(scopedCompInfo.Path, false);
                scopedProperty.SetAutomationId = null;
            }

            if (!ComponentIdentity.IsNullOrEmpty(scopedProperty.GetAutomationId))
            {
                var scopedCompInfo = mWorkspaceIndexService.GetFileById(scopedProperty.GetAutomationId.ToString());
                mWorkspaceIndexService.RemoveFile(scopedCompInfo.Path, false);
                scopedProperty.GetAutomationId = null;
            }
        }

        /// <inheritdoc/>
        public void CreateGetAutomation(InterfacePropertyModel scopedProperty, Type type)
        {
            if (scopedProperty == null)
            {
                throw new ArgumentNullException(nameof(scopedProperty));
            }
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // These template values are passed to the file creator: the owner id and the property
            // type as the get automation's return type, taken from Type.ToString().
            var replacements = new Dictionary<string, string>()
            {
                { InterfaceConsts.PARENT_ID, scopedProperty.OwnerId.ToString()},
                { InterfaceConsts.RETURN_TYPE, type.ToString()}
            };
            // Template id "1010" is the only one CreateAutomation maps to the get suffix, so the
            // new file is named property name plus get suffix plus extension.
            var scopedCompInfo = CreateAutomation(scopedProperty, "1010", replacements);
            // If no file was created, the model is left unchanged, including any existing
            // redirect.
            if (scopedCompInfo == null)
            {
                return;
            }

            // The redirect is removed only after the get automation exists, which turns a simple
            // property into an advanced one without ever leaving it with neither form.
            scopedProperty.GetAutomationId = new ComponentIdentity(scopedCompInfo.Id);
            if (scopedProperty.RedirectedProperty != null)
            {
                var rp = scopedProperty.RedirectedProperty;
                mScopedMemberManager.RemoveProperty(rp.RedirectedMemberName, rp.OwnerId);
                scopedProperty.RedirectedProperty = null;
            }
        }

        /// <inheritdoc/>
        public void CreateSetAutomation(InterfacePropertyModel scopedProperty, Type type)
        {
            if (scopedProperty == null)
            {
                throw new ArgumentNullException(nameof(scopedProperty));
            }
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Add Get method if none exists
            if (ComponentIdentity.IsNullOrEmpty(scopedProperty.GetAutomationId))
            {
                // A set accessor is not created without a get accessor, so one is created first;
                // set creation below goes ahead even if that call made no file.
                CreateGetAutomation(scopedProperty, type);
            }

            // Same owner id as for the get template, but the type is given as the set automation's
            // input type.
            var replacements = new Dictionary<string, string>()
            {
                { InterfaceConsts.PARENT_ID, scopedProperty.OwnerId.ToString()},
                { InterfaceConsts.INPUT_TYPE, type.ToString()}
            };

            // Any template id other than "1010" gets the set suffix in CreateAutomation, so "1020"
            // names the file property name plus set suffix plus extension.
            var scopedCompInfo = CreateAutomation(scopedProperty, "1020", replacements);
            if (scopedCompInfo == null)
            {
                return;
            }
            // Unlike CreateGetAutomation this does not remove a redirect itself; that already
            // happened when the get automation was created.
            scopedProperty.SetAutomationId = new ComponentIdentity(scopedCompInfo.Id);
        }

        /// <inheritdoc/>
        public InterfaceEventModel CreateScopedEventModel(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId)) throw new ArgumentNullException(nameof(ownerId));

            // Mirrors CreateScopedPropertyModel, with the dialog told the member is an event.
            var scopedCompKind = mComponentInfoService.GetDesignComponentKind(ownerId);
            var args = new InterfaceMemberArgsModel(InterfaceMemberType.Event, scopedCompKind, ownerId);

            var eventName = mDialogService.ShowDialog<CreateInterfaceMemberWindow, string>(args);
            // A blank name from the dialog means cancelled, and null is returned with nothing
            // stored.
            if (string.IsNullOrWhiteSpace(eventName)) { return null; }

            return new InterfaceEventModel
            {
                Name = eventName,
                OwnerId = ownerId
            };
        }

        /// <inheritdoc/>
        public string AddScopedAutomationFile(string containerId, string automationName)
        {
            // Both arguments are required because the id locates the container's folder and the
            // name becomes the new file name.
            if (string.IsNullOrEmpty(containerId))
            {
                throw new ArgumentNullException(nameof(containerId));
            }
            if (string.IsNullOrEmpty(automationName))
            {
                throw new ArgumentNullException(nameof(automationName));
            }

            // Get container path
            var containerPath = mWorkspaceIndexService.GetFileById(containerId)?.Path;
            if (string.IsNullOrWhiteSpace(containerPath))
            {
                mLogger.LogWarning<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Unable to retrieve path for application: {containerId}");
                return null;
            }

            // The path is the container's folder plus automationName plus the automation
            // extension; for a container at "Apps/Main/Main.app" and name "Calc" it becomes
            // "Apps/Main/Calc" followed by the extension.
            var automationFile = Path.Combine(Path.GetDirectoryName(containerPath), automationName + mCapabilitiesService.GetAutomationExtension());
            if (string.IsNullOrWhiteSpace(automationFile))
            {
                mLogger.LogDebug<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, "New file creation canceled: 1080");
                return null;
            }

            // The composed path is split back into file name and folder for the file creator,
            // which uses template id "1080" with no dialog.
            var newFilePath = mWorkspaceFileCreator.CreateFile("1080", Path.GetFileName(automationFile), Path.GetDirectoryName(automationFile));
            if (string.IsNullOrWhiteSpace(newFilePath))
            {
                mLogger.LogError<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Failed to create file: {automationFile}");
                return null;
            }

            // The container is told about the new item so its contents stay in step with the disk;
            // the returned value is the composed path, not the creator's result.
            mWorkspaceContainerService.NotifyContainerItemAdded(containerPath, newFilePath);
            return automationFile;
        }

        /// <inheritdoc/>
        public void SaveSimpleScopedEvent(InterfaceEventModel scopedEvent, ComponentIdentity redirectedCompId, EventInfo eventInfo)
        {
            if (scopedEvent == null)
            {
                throw new ArgumentNullException(nameof(scopedEvent));
            }
            if (ComponentIdentity.IsNullOrEmpty(redirectedCompId))
            {
                throw new ArgumentNullException(nameof(redirectedCompId));
            }
            if (eventInfo == null)
            {
                throw new ArgumentNullException(nameof(eventInfo));
            }


            // The manager records the redirect from the event name to the given component's event;
            // the returned record is stored on the model for DeleteScopedEvent to use.
            var redirectedEvent = mScopedMemberManager.AddRedirectedEvent(scopedEvent.Name, redirectedCompId, eventInfo);
            scopedEvent.RedirectedEvent = redirectedEvent;
        }

        /// <inheritdoc/>
        public void SaveAdvancedScopedEvent(InterfaceEventModel scopedEvent)
        {
            if (scopedEvent == null)
            {
                throw new ArgumentNullException(nameof(scopedEvent));
            }

            // A redirected event is first removed so the same name is not registered both as a
            // redirect and as a fabricated event.
            if (scopedEvent.RedirectedEvent != null)
            {
                mScopedMemberManager.RemoveEvent(scopedEvent.Name, scopedEvent.OwnerId);
                scopedEvent.RedirectedEvent = null;
            }

            // The fabricated event is registered under the model's current name, and
            // FabricatedEventName is set to match, so GetScopedEvents and DeleteScopedEvent treat
            // it as fabricated.
            mScopedMemberManager.AddFabricatedEvent(scopedEvent.Name, scopedEvent.OwnerId);
            scopedEvent.FabricatedEventName = scopedEvent.Name;
        }

        /// <inheritdoc/>
        public void DeleteScopedEvent(InterfaceEventModel scopedEvent)
        {
            if (scopedEvent == null)
            {
                throw new ArgumentNullException(nameof(scopedEvent));
            }

            // A model can carry a redirect, a fabricated name or both; each is removed with its
            // own name and owner, and then cleared on the model.
            if (scopedEvent.RedirectedEvent != null)
            {
                mScopedMemberManager.RemoveEvent(scopedEvent.RedirectedEvent.RedirectedMemberName, scopedEvent.RedirectedEvent.OwnerId);
                scopedEvent.RedirectedEvent = null;
            }
            if(!string.IsNullOrWhiteSpace(scopedEvent.FabricatedEventName))
            {
                mScopedMemberManager.RemoveEvent(scopedEvent.FabricatedEventName, scopedEvent.OwnerId);
                scopedEvent.FabricatedEventName = null;
            }
        }

        /// <inheritdoc/>
        public ComponentIdentity CreateSubAutomationComponent(ComponentIdentity parentAutomationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(parentAutomationId)) throw new ArgumentNullException(nameof(parentAutomationId));

            // The parent automation's indexed file stands in as the container, so the new
            // automation is created in the same folder.
            var containerPath = mWorkspaceIndexService.GetFileById(parentAutomationId.ToString())?.Path;
            if (string.IsNullOrWhiteSpace(containerPath))
            {
                mLogger.LogWarning<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Unable to retrieve path for application: {parentAutomationId}");
                return null;
            }

            // The new sub-automation always goes through the automation dialog with the scoped
            // flag false; a null result means the user cancelled or creation failed, which is
            // already logged.
            var scopedCompInfo = GetComponentFileInformation(containerPath, "1000", false);
            if (scopedCompInfo == null)
            {
                return null;
            }
            // The container is notified first and then the file-changed notice is raised; no
            // designer is opened here, unlike AddScopedComponentFile.
            mWorkspaceContainerService.NotifyContainerItemAdded(containerPath, scopedCompInfo.Path);
            mWorkspaceIndexService.NotifyFileChanged(scopedCompInfo.Path);
            // The caller gets the new component identity, or null when any step above failed.
            return new ComponentIdentity(scopedCompInfo.Id);
        }

        /// <summary>
        /// Creates an automation for a <see cref="InterfacePropertyModel"/>.
        /// </summary>
        /// <param name="scopedProperty">The scoped property.</param>
        /// <param name="templateId">The template ID of the scoped automation, e.g. Get, Set... .</param>
        /// <param name="replacements">The additional template parameters.</param>
        /// <returns>File information for the new scoped automation.</returns>
        private FileInformation CreateAutomation(InterfacePropertyModel scopedProperty, string templateId, Dictionary<string, string> replacements)
        {
            var automationExtension = mCapabilitiesService.GetAutomationExtension();
            // A blank extension throws here too, since without it the new file name cannot be
            // formed.
            if (string.IsNullOrWhiteSpace(automationExtension)) throw new ApplicationException("Unable to retrieve Automation file extension.");

            // Only "1010" maps to the get suffix; every other template id is treated as a set
            // accessor.
            var automationType = (templateId == "1010") ? InterfaceConsts.GET_SUFFIX : InterfaceConsts.SET_SUFFIX;
            // The accessor file is placed in the owner's folder; this lookup assumes the owner is
            // indexed, as GetFileById's result is used without a null check.
            var folderPath = Path.GetDirectoryName(mWorkspaceIndexService.GetFileById(scopedProperty.OwnerId.ToString()).Path);
            // The file name is property name plus suffix plus extension, the same pattern
            // GetScopedProperties filters on, so the new accessor shows up on the next scan.
            var newAutomation = mWorkspaceFileCreator.CreateFile(
                templateId,
                scopedProperty.Name + automationType + automationExtension,
                folderPath,
                false,
                true,
                replacements);
            if (string.IsNullOrWhiteSpace(newAutomation))
            {
                mLogger.LogError<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Failed to create file: {scopedProperty.Name + automationType + automationExtension}");
                return null;
            }

            // The new path is resolved back through the index so the caller gets the component id
            // as well as the path.
            return mWorkspaceIndexService.GetFile(newAutomation);
        }

        /// <summary>Adds the new scoped component file.</summary>
        /// <param name="containerId">The container identifier, i.e. control.rule id.</param>
        /// <param name="templateId">The template FOTYP.</param>
        private void AddScopedComponentFile(string containerId, string templateId)
        {
            // The container id is resolved to its indexed file path; an unknown id is logged as a
            // warning and nothing is created.
            var containerPath = mWorkspaceIndexService.GetFileById(containerId)?.Path;
            if (string.IsNullOrWhiteSpace(containerPath))
            {
                mLogger.LogWarning<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Unable to retrieve path for application: {containerId}");
                return;
            }

            // The scoped flag is true here, which is passed to the automation dialog when the
            // template id is "1000".
            var scopedCompInfo = GetComponentFileInformation(containerPath, templateId, true);
            if (scopedCompInfo == null)
            {
                return;
            }
            // The new component is opened in the designer, then the container and index are
            // notified of the new file.
            mDesignerIndexService.OpenDesigner(scopedCompInfo.Id, true);
            mWorkspaceContainerService.NotifyContainerItemAdded(containerPath, scopedCompInfo.Path);
            mWorkspaceIndexService.NotifyFileChanged(scopedCompInfo.Path);
        }

        /// <summary>
        /// Creates the interface automation model.
        /// </summary>
        /// <param name="path">The full path of the component.</param>
        /// <param name="name">The name of the component.</param>
        /// <param name="id">The id of the component.</param>
        /// <param name="ownerId">The id of the composite control.</param>
        /// <returns>An interface automation model.</returns>
        private InterfaceAutomationModel CreateInterfaceAutomationModel(string path, string name, string id, ComponentIdentity ownerId)
        {
            // Accessor automations (names ending in the get or set suffix) are left out, because
            // GetScopedProperties already shows them as part of a property.
            if (name.EndsWith(InterfaceConsts.GET_SUFFIX) || name.EndsWith(InterfaceConsts.SET_SUFFIX))
            {
                return null;
            }

            // Automations the reader reports as external are shown as Public; all others are
            // Composite, visible only inside the owner.
            var visibility = mComponentInfoReader.GetIsExternal(path) ? InterfaceVisibilityType.Public : InterfaceVisibilityType.Composite;
            return new InterfaceAutomationModel
            {
                Name = name,
                Id = id,
                Path = path,
                OwnerId = ownerId,
                ScopedVisibility = visibility
            };
        }

        /// <summary>
        /// Gets scoped component information based on the scoped file path.
        /// </summary>
        /// <param name="ownerId">The owner component ID.</param>
        /// <param name="scopedFile">The scoped file path.</param>
        /// <param name="scopedCompName">[out] The scoped component name.</param>
        /// <param name="scopedCompId">[out] The scoped component ID.</param>
        /// <param name="scopedCompKind">[out] The scoped component kind.</param>
        /// <returns><c>true</c> when the scoped component comes from the owner component.</returns>
        private bool GetScopedComponentInfo(ComponentIdentity ownerId, string scopedFile, out string scopedCompName, out string scopedCompId, out DesignComponentKind scopedCompKind)
        {
            // The out values are given defaults before any early return; the kind defaults to
            // Automation, so callers must check the return value before trusting them.
            scopedCompName = string.Empty;
            scopedCompId = string.Empty;
            scopedCompKind = DesignComponentKind.Automation;

            // A path the index does not know cannot be scoped to anything and is rejected at once.
            var fi = mWorkspaceIndexService.GetFile(scopedFile);
            if (fi == null)
            {
                return false;
            }

            // Ignore files created in the application, but applied to the control in TS2
            if (!mScopedAutomationHelper.IsScopedToContainer(fi.Id, ownerId.ToString()))
            {
                return false;
            }

            // The dictionary lookup turns the file id into a design component, from which kind, id
            // and name are read.
            var comp = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(fi.Id), false);
            if (comp == null)
            {
                mLogger.LogWarning<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Unable to retrieve scoped design component: {fi.Id}");
                return false;
            }

            scopedCompKind = mComponentInfoService.GetDesignComponentKind(comp);
            scopedCompId = comp.Id.ToString();
            scopedCompName = comp.Name;

            // The out values are already filled when the owner's own file is rejected here, but
            // the false result tells callers to skip it, so an owner is never listed as its own
            // member.
            if (comp.Id == ownerId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a scoped file of the specified template in the specified application.
        /// </summary>
        /// <param name="containerPath">The path of the application where the file needs to be created.</param>
        /// <param name="templateId">The type of file to create.</param>
        /// <param name="isScopedAutomation"><c>true</c> when creating a scoped automation.</param>
        /// <returns>The FileInformation of the newly created file, null when the operation fails.</returns>
        private FileInformation GetComponentFileInformation(string containerPath, string templateId, bool isScopedAutomation)
        {
            string filePath;
            // Only template id "1000" goes through the automation dialog; its returned model
            // supplies both the path and the template id, so the file may be created from a
            // different template than the one requested.
            if (templateId == "1000")
            {
                var templateName = mTemplateNameService.GetTemplateTargetName(templateId);
                var model = mNewAutomationDialogService.PromptForNewAutomation(templateName, Path.GetDirectoryName(containerPath), isScopedAutomation);
                if (model == null)
                {
                    return null;
                }
                filePath = model.Path;
                templateId = model.TemplateId;
            }
            else
            {
                // Every other template id uses the plain new-file dialog rooted at the container's
                // folder.
                filePath = mNewFileDialogService.PromptForNewFileName(templateId, Path.GetDirectoryName(containerPath), true);
            }

            // An empty path from either dialog is taken as a cancel and logged at debug level, not
            // as an error.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                mLogger.LogDebug<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"New file creation canceled: {templateId}");
                return null;
            }

            // The chosen path is split into file name and folder for the file creator.
            var newFilePath = mWorkspaceFileCreator.CreateFile(templateId, Path.GetFileName(filePath), Path.GetDirectoryName(filePath));
            if (string.IsNullOrWhiteSpace(newFilePath))
            {
                mLogger.LogError<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Failed to create file: {filePath}");
                return null;
            }
            // The created file is read back from the index so callers get its component id; a file
            // the index does not yet list is logged and gives null.
            var fileInfo = mWorkspaceIndexService.GetFile(newFilePath);
            if (fileInfo == null)
            {
                mLogger.LogError<ScopedMemberModelHelper>(StudioLoggerConsts.DESIGN, $"Unable to retrieve file for new file: {newFilePath}");
                return null;
            }
            return fileInfo;
        }
    }
}

/*
 * Keeps the scoped members of design-component containers: redirected properties, redirected
 * events and fabricated events. Each container's model is loaded once through the loader service
 * and cached by container id. Every change edits the cached model and then saves it back through
 * the loader, so the cache and the stored resource stay in step. Removals and read-only changes
 * also resolve the affected member and report it to the member-change service. Initialize must run
 * so the cache is cleared when the workspace closes and an entry is dropped when its asset is
 * replaced.
 */
using Torrovio.Automation.Design.Models;
using Torrovio.Container.Design.Services;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.ScopedMembers.Services;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torrovio.Automation.Design.Services;

[Service(typeof(IScopedMemberService), ServiceType.Studio, SupportedContainers.Studio)]
[Service(typeof(IScopedMemberManager), ServiceType.Studio, SupportedContainers.Studio)]
public class ScopedMemberManager : IScopedMemberManager, IStartupInitialization
{
    private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IMemberChangeService mMemberChangeService;
    private readonly IScopedMemberResolver mMemberResolver;
    private readonly IScopedMemberLoaderService mMemberLoaderService;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly ILogger mLogger;
    private readonly IWorkspaceAssetIndexService mWorkspaceAssetIndexService;
    private readonly IAssetManager mAssetManager;

    /// <summary>
    /// Cache of container models keyed by container id. Public methods return these cached
    /// instances and their own lists, so callers share later changes. Entries exist only for
    /// containers that were loaded or force-created.
    /// </summary>
    private readonly Dictionary<global::RaltaRix.Design.ComponentIdentity, ScopedMemberContainerModel> mMemberContainers = new();

    #region Constructor

    public ScopedMemberManager(IStudioScopedAutomationHelper scopedAutomationHelper,
                               IComponentInfoService componentInfoService,
                               IMemberChangeService memberChangeService,
                               IScopedMemberResolver memberResolver,
                               IScopedMemberLoaderService memberLoaderService,
                               IWorkspaceIndexService workspaceIndexService,
                               ILogger logger,
                               IWorkspaceAssetIndexService workspaceAssetIndexService,
                               IAssetManager assetManager)
    {
        mScopedAutomationHelper = scopedAutomationHelper;
        mComponentInfoService = componentInfoService;
        mMemberChangeService = memberChangeService;
        mMemberResolver = memberResolver;
        mMemberLoaderService = memberLoaderService;
        mWorkspaceIndexService = workspaceIndexService;
        mLogger = logger;
        mWorkspaceAssetIndexService = workspaceAssetIndexService;
        mAssetManager = assetManager;
    }

    #endregion

    #region IStartupInitialization Implementation

    /// <inheritdoc/>
    public void Initialize()
    {
        // Without these subscriptions the cache would keep models from a closed workspace or from
        // a replaced asset.
        mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
        mWorkspaceAssetIndexService.AssetReplacing += WorkspaceAssetIndexService_AssetReplacing;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Adds the redirected property.
    /// </summary>
    /// <returns>
    /// The redirect property model
    /// </returns>
    /// <exception cref="ArgumentNullException">ownerId</exception>
    /// <exception cref="System.ArgumentNullException">redirectedCompId</exception>
    /// <exception cref="ApplicationException">A property named '{propertyInfo.Name}' has already been added to Container Id: '{memberContainerModel.DesignComponentId}'</exception>
    public RedirectedPropertyModel AddRedirectedProperty(global::RaltaRix.Design.ComponentIdentity ownerId, string propertyName, global::RaltaRix.Design.ComponentIdentity redirectedCompId, PropertyInfo propertyInfo, bool readOnly)
    {
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(ownerId))
            throw new ArgumentNullException(nameof(ownerId));
        if (string.IsNullOrEmpty(propertyName))
            throw new ArgumentNullException(nameof(propertyName));
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(redirectedCompId))
            throw new ArgumentNullException(nameof(redirectedCompId));
        if (propertyInfo == null)
            throw new ArgumentNullException(nameof(propertyInfo));

        // The owner is mapped to its enclosing container, so the property is stored on the
        // container's model rather than under ownerId. GetContainerId throws when no container is
        // found.
        global::RaltaRix.Design.ComponentIdentity containerId = GetContainerId(ownerId);

        // forceCreate makes sure a model exists even when the container has no scoped members yet.
        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(containerId, true);

        // Make sure a property with the same name has not already been added to this component.

        if (memberContainerModel.RedirectedProperties.Any(p => p.RedirectedMemberName == propertyName))
            throw new ApplicationException($"A property named '{propertyInfo.Name}' has already been added to Container Id: '{memberContainerModel.DesignComponentId}'");

        // The prototype records the property's shape together with the read-only flag. The model
        // is keyed by the new name propertyName, while DirectedFromId records the component the
        // property comes from.
        PropertyPrototypeSlim prototype = new PropertyPrototypeSlim(propertyInfo, readOnly);
        RedirectedPropertyModel redirectedProp = new RedirectedPropertyModel()
        {
            OwnerId = containerId,
            DirectedFromId = redirectedCompId,
            RedirectedMemberName = propertyName,
            PropertyPrototype = prototype
        };

        // The cached model is changed first and then saved, so later reads see the property
        // without reloading.
        memberContainerModel.RedirectedProperties.Add(redirectedProp);

        // Unlike SetReadOnly and the removal methods, adding does not notify the member-change
        // service.
        mMemberLoaderService.SaveMemberContainer(memberContainerModel);

        return redirectedProp;
    }

    /// <summary>
    /// Sets whether a redirected property is read only.
    /// </summary>
    /// <param name="ownerId">Id of the component that contains the property</param>
    /// <param name="propertyName">Name of the redirected property</param>
    /// <param name="readOnly">True if the property can no longer be written</param>
    /// <returns>RedirectedPropertyModel</returns>
    /// <exception cref="ArgumentNullException">
    /// ownerId
    /// or
    /// propertyName
    /// </exception>
    /// <exception cref="ApplicationException">
    /// A property named '{propertyName}' was not found in Container Id: '{memberContainerModel.DesignComponentId}'
    /// </exception>
    public RedirectedPropertyModel SetReadOnly(global::RaltaRix.Design.ComponentIdentity ownerId, string propertyName, bool readOnly)
    {
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(ownerId))
            throw new ArgumentNullException(nameof(ownerId));
        if (string.IsNullOrWhiteSpace(propertyName))
            throw new ArgumentNullException(nameof(propertyName));

        // Here ownerId is used directly as the container id, without GetContainerId. forceCreate
        // turns a missing container into an empty model, so the lookup below then throws the
        // not-found exception.
        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(ownerId, true);
        RedirectedPropertyModel propertyModel = memberContainerModel.RedirectedProperties.FirstOrDefault(p => p.RedirectedMemberName == propertyName);

        if (propertyModel is null)
            throw new ApplicationException($"A property named '{propertyName}' was not found in Container Id: '{memberContainerModel.DesignComponentId}'");

        // CanWrite is the inverse of readOnly: passing true stores CanWrite = false.
        propertyModel.PropertyPrototype.CanWrite = !readOnly;

        // The change is saved first. The property is then resolved from the updated model and
        // reported as changed for ownerId.
        mMemberLoaderService.SaveMemberContainer(memberContainerModel);

        PropertyInfo redirectPropInfo = mMemberResolver.ResolveRedirectedProperty(propertyModel, out _);

        mMemberChangeService.OnMemberChanged(redirectPropInfo, ownerId, null);

        return propertyModel;
    }

    /// <summary>
    /// Adds the redirected event.
    /// </summary>
    /// <returns>Redirect Model</returns>
    /// <exception cref="ArgumentNullException">eventName</exception>
    /// <exception cref="System.ArgumentNullException">redirectedCompId</exception>
    /// <exception cref="ArgumentNullException">eventInfo</exception>
    /// <exception cref="ApplicationException">ApplicationException(An event named '{eventName}' has already been added to Container Id: '{memberContainerModel.DesignComponentId}'</exception>
    public RedirectedEventModel AddRedirectedEvent(string eventName, global::RaltaRix.Design.ComponentIdentity redirectedCompId, EventInfo eventInfo)
    {
        if (string.IsNullOrEmpty(eventName))
            throw new ArgumentNullException(nameof(eventName));
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(redirectedCompId))
            throw new ArgumentNullException(nameof(redirectedCompId));
        if (eventInfo == null)
            throw new ArgumentNullException(nameof(eventInfo));

        // No owner id is passed for events, so the container is found from the parent of
        // redirectedCompId.
        global::RaltaRix.Design.ComponentIdentity containerId = GetContainerId(redirectedCompId);

        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(containerId, true);
        // Redirected and fabricated events share one name space, so a name found in either list
        // blocks the add.
        bool eventAlreadyAdded = memberContainerModel.FabricatedEvents.Contains(eventName)
                            || memberContainerModel.RedirectedEvents.Any(p => p.RedirectedMemberName == eventName);

        // Make sure a event with the same name has not already been added to this component.
        if (eventAlreadyAdded)
            throw new ApplicationException($"An event named '{eventName}' has already been added to Container Id: '{memberContainerModel.DesignComponentId}'");

        EventPrototypeSlim prototype = new EventPrototypeSlim(eventInfo);
        RedirectedEventModel redirectedEvent = new RedirectedEventModel()
        {
            OwnerId = containerId,
            DirectedFromId = redirectedCompId,
            RedirectedMemberName = eventName,
            EventPrototype = prototype
        };

        // As with properties, the event is added to the cached model and saved, and no change
        // notification is raised.
        memberContainerModel.RedirectedEvents.Add(redirectedEvent);

        mMemberLoaderService.SaveMemberContainer(memberContainerModel);

        return redirectedEvent;
    }

    /// <summary>
    /// Adds the fabricated event.
    /// </summary>
    /// <exception cref="ArgumentNullException">eventName</exception>
    /// <exception cref="System.ArgumentNullException">designCompId</exception>
    /// <exception cref="ApplicationException">An event named '{eventName}' has already been added to Container Id: '{memberContainerModel.DesignComponentId}'</exception>
    public void AddFabricatedEvent(string eventName, global::RaltaRix.Design.ComponentIdentity designCompId)
    {
        if (string.IsNullOrEmpty(eventName))
            throw new ArgumentNullException(nameof(eventName));
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(designCompId))
            throw new ArgumentNullException(nameof(designCompId));

        // Fabricated events use designCompId directly as the container id, with no container
        // lookup. Only the name is stored.
        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(designCompId, true);
        bool eventAlreadyAdded = memberContainerModel.FabricatedEvents.Contains(eventName)
                            || memberContainerModel.RedirectedEvents.Any(p => p.RedirectedMemberName == eventName);

        // Make sure a event with the same name has not already been added to this component.
        if (eventAlreadyAdded)
            throw new ApplicationException($"An event named '{eventName}' has already been added to Container Id: '{memberContainerModel.DesignComponentId}'");

        memberContainerModel.FabricatedEvents.Add(eventName);

        mMemberLoaderService.SaveMemberContainer(memberContainerModel);
    }

    /// <summary>
    /// Removes the redirected property.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// propertyName
    /// or
    /// ownerId
    /// </exception>
    public void RemoveProperty(string propertyName, global::RaltaRix.Design.ComponentIdentity ownerId)
    {
        if (string.IsNullOrEmpty(propertyName))
            throw new ArgumentNullException(nameof(propertyName));
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(ownerId))
            throw new ArgumentNullException(nameof(ownerId));

        // forceCreate is false, so a removal never creates a model. The null-conditional makes a
        // missing container behave like a missing property.
        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(ownerId, false);
        // SingleOrDefault throws if more than one property has this name. AddRedirectedProperty
        // rejects duplicate names within a container.
        RedirectedPropertyModel redirectedProp = memberContainerModel?.RedirectedProperties.SingleOrDefault(p => p.RedirectedMemberName == propertyName);

        if (redirectedProp is null)
        {
            mLogger.LogWarning<ScopedMemberManager>(StudioLoggerConsts.SCOPED_MEMBERS, $"Scoped property was not removed.  Property named '{propertyName}' was not found.");
            return;
        }

        // The property is resolved while its model is still in the container, so there is property
        // info to report afterwards. A null result skips the notification, but the removal is
        // still saved.
        PropertyInfo redirectPropInfo = mMemberResolver.ResolveRedirectedProperty(redirectedProp, out _);

        memberContainerModel.RedirectedProperties.Remove(redirectedProp);
        mMemberLoaderService.SaveMemberContainer(memberContainerModel);

        if (redirectPropInfo != null)
            mMemberChangeService.OnMemberRemoved(redirectPropInfo, ownerId, null);
    }

    /// <summary>
    /// Removes the event.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// eventName
    /// or
    /// ownerId
    /// </exception>
    public void RemoveEvent(string eventName, global::RaltaRix.Design.ComponentIdentity ownerId)
    {
        if (string.IsNullOrEmpty(eventName))
            throw new ArgumentNullException(nameof(eventName));
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(ownerId))
            throw new ArgumentNullException(nameof(ownerId));

        bool memberRemoved = false;
        EventInfo eventInfo = null;
        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(ownerId, false);
        // Redirected events are checked first. A fabricated event of the same name is looked at
        // only when no redirected one matches.
        RedirectedEventModel redirectedEvent = memberContainerModel?.RedirectedEvents.SingleOrDefault(p => p.RedirectedMemberName == eventName);

        if (redirectedEvent != null)
        {
            eventInfo = mMemberResolver.ResolveRedirectedEvent(redirectedEvent, out _);
            _ = memberContainerModel.RedirectedEvents.Remove(redirectedEvent);
            memberRemoved = true;
        }
        else if (memberContainerModel?.FabricatedEvents.Contains(eventName) == true)
        {
            // A fabricated event has no model of its own, so it is resolved from its name and
            // owner.
            eventInfo = mMemberResolver.ResolveFabricatedEvent(eventName, ownerId);
            _ = memberContainerModel.FabricatedEvents.Remove(eventName);
            memberRemoved = true;
        }

        // Saving and notification happen only when something was removed. Otherwise a warning is
        // logged and nothing is thrown.
        if (memberRemoved)
        {
            mMemberLoaderService.SaveMemberContainer(memberContainerModel);

            if (eventInfo != null)
                mMemberChangeService.OnMemberRemoved(eventInfo, ownerId, null);
        }
        else
        {
            mLogger.LogWarning<ScopedMemberManager>(StudioLoggerConsts.SCOPED_MEMBERS, $"Scoped event was not removed.  Event named '{eventName}' was not found.");
        }
    }

    /// <summary>
    /// Gets the redirect properties.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">ownerId</exception>
    public IEnumerable<RedirectedPropertyModel> GetRedirectedProperties(global::RaltaRix.Design.ComponentIdentity ownerId)
    {
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(ownerId))
            throw new ArgumentNullException(nameof(ownerId));

        // For a non-design component an empty collection is returned without touching the cache or
        // the loader.
        if (!mComponentInfoService.IsDesignComponent(ownerId))
            return [];

        // Read paths pass no forceCreate. A container with no stored model returns empty and is
        // not cached, so the loader is asked again on each call.
        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(ownerId);

        if (memberContainerModel is null)
            return [];

        // The cached model's own list is returned, so later adds and removals on this container
        // show through it.
        return memberContainerModel.RedirectedProperties;
    }

    /// <summary>
    /// Gets the redirect events.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">ownerId</exception>
    public IEnumerable<RedirectedEventModel> GetRedirectedEvents(global::RaltaRix.Design.ComponentIdentity ownerId)
    {
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(ownerId))
            throw new ArgumentNullException(nameof(ownerId));

        if (!mComponentInfoService.IsDesignComponent(ownerId))
            return [];

        // Same lookup rules as GetRedirectedProperties: non-design components and containers
        // without a stored model yield an empty collection.
        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(ownerId);

        if (memberContainerModel is null)
            return [];

        return memberContainerModel.RedirectedEvents;
    }

    /// <summary>
    /// Gets the fabricated event names.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">ownerId</exception>
    public IEnumerable<string> GetFabricatedEventNames(global::RaltaRix.Design.ComponentIdentity ownerId)
    {
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(ownerId))
            throw new ArgumentNullException(nameof(ownerId));

        if (!mComponentInfoService.IsDesignComponent(ownerId))
            return [];

        // Fabricated events are returned as the model's name list, since they carry no other data.
        ScopedMemberContainerModel memberContainerModel = GetMemberContainer(ownerId);

        if (memberContainerModel is null)
            return [];

        return memberContainerModel.FabricatedEvents;
    }

    #endregion

    #region Private Methods

    private global::RaltaRix.Design.ComponentIdentity GetContainerId(global::RaltaRix.Design.ComponentIdentity componentId)
    {
        // The scoped container is looked up from the component's parent, not from the component
        // itself. A parent inside a container gives that container's id. A parent that is itself a
        // design component with no enclosing container gives the parent's own id. Anything else
        // throws.
        string containerCompId = mScopedAutomationHelper.GetScopedContainerId(componentId.ParentId.ToString());

        if (string.IsNullOrEmpty(containerCompId))
        {
            // throw if the component doesn't belong to a container.
            // however, in the case where the componentId.ParentId argument is already the containerId then just return it
            if (mComponentInfoService.IsDesignComponent(componentId.ParentId))
                return componentId.ParentId;
            else
                throw new ApplicationException($"Component does not belong to a container. CompId: {componentId}");
        }

        // A non-empty container string is wrapped in a new identity, which then serves as the
        // cache key.
        return new global::RaltaRix.Design.ComponentIdentity(containerCompId);
    }

    private ScopedMemberContainerModel GetMemberContainer(global::RaltaRix.Design.ComponentIdentity containerId, bool forceCreate = false)
    {
        // A cached model is returned as is, whatever forceCreate says, so read and write paths
        // share one instance per container.
        if (mMemberContainers.TryGetValue(containerId, out ScopedMemberContainerModel memberContainer))
            return memberContainer;

        memberContainer = mMemberLoaderService.GetMemberContainer(containerId);

        // With forceCreate false, a missing model is not cached, so the loader is asked again on
        // the next call.
        if (memberContainer is null)
        {
            if (!forceCreate)
                return null;

            // The new model exists only in memory until a change is saved. SaveMemberContainer
            // writes nothing while the model is still empty.
            memberContainer = new()
            {
                DesignComponentId = containerId
            };
        }

        // Add cannot collide here, because the TryGetValue above has already shown the key is
        // absent.
        mMemberContainers.Add(containerId, memberContainer);

        return memberContainer;
    }

    #endregion

    #region Event Handler

    /// <summary>
    /// Clearing every cached model on close means the next workspace starts with an empty cache.
    /// </summary>
    private void WorkspaceIndexService_Closed(object sender, EventArgs e) => mMemberContainers.Clear();

    private void WorkspaceAssetIndexService_AssetReplacing(object sender, AssetEventArgs e)
    {
        // If an asset is replaced then that means the asset
        // should no longer exist in the workspace.  In this case,
        // we need to remove the cached model that's associated with it.

        string assetRootPath = mAssetManager.GetAssetRootPath(e.Path);

        // The replaced asset's path was mapped to its root path. Without a root path there is no
        // workspace file to look up, so nothing is evicted.
        if (string.IsNullOrWhiteSpace(assetRootPath))
            return;

        FileInformation componentFileInfo = mWorkspaceIndexService.GetFile(assetRootPath);

        if (componentFileInfo is null)
            return;

        // The id of the indexed component file is the cache key to drop.
        var compId = new global::RaltaRix.Design.ComponentIdentity(componentFileInfo.Id);

        // Only the cache entry is removed and the stored resource is left alone, so a later
        // request reloads the model through the loader.
        mMemberContainers.Remove(compId);
    }

    #endregion
}

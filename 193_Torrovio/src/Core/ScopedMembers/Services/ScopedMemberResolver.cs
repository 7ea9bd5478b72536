/*
 * Turns stored scoped-member descriptions into reflection members. Redirected events and
 * properties are looked up on the source component's type by matching the stored prototype. When
 * there is no match, a warning is logged and null is returned, with the out parameter also null. A
 * found event becomes a ScopedEventInfo under the owner's type and id, and a found property
 * becomes a RedirectedPropertyInfo tied to the source component's id. Fabricated events need no
 * lookup, and event wrappers are told whether the current container is the runtime one.
 */
using Torrovio.RaltaRix;
using RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using RaltaRix.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.ScopedMembers.MemberInfos;
using Torrovio.Shared;
using System.Reflection;

namespace Torrovio.Core.ScopedMembers.Services;

[RaltaRix.Service(typeof(IScopedMemberResolver), ServiceType.Transient, SupportedContainers.Contained | SupportedContainers.Runtime | SupportedContainers.Studio)]
public class ScopedMemberResolver : IScopedMemberResolver
{
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IMemberPrototypeService mMemberPrototypeService;
    private readonly IScopedEventService mScopedEventService;
    private readonly IComponentDictionaryService mComponentDictionary;
    private readonly IContainerTypeService mContainerTypeService;
    private readonly ISafeInvokeHelperService mSafeInvokerHelper;
    private readonly ILogger mLogger;

    public ScopedMemberResolver(
        IComponentInfoService componentInfoService,
        IMemberPrototypeService memberPrototypeService,
        IScopedEventService scopedEventService,
        IComponentDictionaryService componentDictionary,
        IContainerTypeService containerTypeService,
        ISafeInvokeHelperService safeInvokerHelper,
        ILogger logger)
    {
        mComponentInfoService = componentInfoService;
        mMemberPrototypeService = memberPrototypeService;
        mScopedEventService = scopedEventService;
        mComponentDictionary = componentDictionary;
        mContainerTypeService = containerTypeService;
        mSafeInvokerHelper = safeInvokerHelper;
        mLogger = logger;
    }

    /// <summary>
    /// Returns the owner-facing event, and through the out parameter the source event itself.
    /// RedirectedEventListener uses that out value to attach its handler.
    /// </summary>
    public EventInfo ResolveRedirectedEvent(
        RedirectedEventModel redirectedEventModel,
        out EventInfo redirectedEventInfo)
    {
        if (redirectedEventModel == null)
        {
            throw new ArgumentNullException(nameof(redirectedEventModel));
        }

        var ownerType = mComponentInfoService.GetComponentType(redirectedEventModel.OwnerId);

        var directedFromType = mComponentInfoService.GetComponentType(redirectedEventModel.DirectedFromId);

        redirectedEventInfo = mMemberPrototypeService.GetMatchingEvent(directedFromType, redirectedEventModel.EventPrototype, false);

        if (redirectedEventInfo == null)
        {
            mLogger.LogWarning<ScopedMemberResolver>(
                RuntimeLoggerConsts.SCOPED_MEMBERS,
                $"Could not find a event named '{redirectedEventModel.RedirectedMemberName}' on type: {directedFromType.FullName}.");

            return null!;
        }

        // The wrapper takes the owner's name, type and id but the source event's handler type, so
        // subscribers use the source's delegate signature.
        return new ScopedEventInfo(
            redirectedEventModel.RedirectedMemberName,
            ownerType,
            redirectedEventModel.OwnerId,
            redirectedEventInfo.EventHandlerType,
            mScopedEventService,
            IsRuntime()
        );
    }

    /// <summary>
    /// Null or empty arguments throw; otherwise this always returns a wrapper.
    /// </summary>
    public EventInfo ResolveFabricatedEvent(string eventName, ComponentIdentity ownerId)
    {
        if (string.IsNullOrEmpty(eventName))
        {
            throw new ArgumentNullException(nameof(eventName));
        }

        if (ComponentIdentity.IsNullOrEmpty(ownerId))
        {
            throw new ArgumentNullException(nameof(ownerId));
        }

        var ownerType = mComponentInfoService.GetComponentType(ownerId);

        // A fabricated event has no source member, so it always uses the plain EventHandler type.
        return new ScopedEventInfo(eventName, ownerType, ownerId, typeof(EventHandler), mScopedEventService, IsRuntime());
    }

    /// <summary>
    /// Unlike events, no owner type is looked up here. The wrapper keeps the found source
    /// PropertyInfo together with the source component id.
    /// </summary>
    public PropertyInfo ResolveRedirectedProperty(
        RedirectedPropertyModel redirectedPropertyModel,
        out PropertyInfo redirectedPropertyInfo)
    {
        if (redirectedPropertyModel == null)
        {
            throw new ArgumentNullException(nameof(redirectedPropertyModel));
        }

        var directedFromType = mComponentInfoService.GetComponentType(redirectedPropertyModel.DirectedFromId);

        redirectedPropertyInfo = mMemberPrototypeService.GetMatchingProperty(directedFromType, redirectedPropertyModel.PropertyPrototype, false);

        if (redirectedPropertyInfo == null)
        {
            mLogger.LogWarning<ScopedMemberResolver>(
                RuntimeLoggerConsts.SCOPED_MEMBERS,
                $"Could not find a property named '{redirectedPropertyModel.RedirectedMemberName}' on type: {directedFromType.FullName}.");

            return null!;
        }

        return new RedirectedPropertyInfo(
            redirectedPropertyModel.RedirectedMemberName,
            redirectedPropertyInfo,
            redirectedPropertyModel.DirectedFromId,
            redirectedPropertyModel.PropertyPrototype.CanWrite,
            mComponentDictionary,
            mSafeInvokerHelper
        );
    }

    /// <summary>
    /// True only when the container type service reports ContainerType.Runtime; every other
    /// container type gives false.
    /// </summary>
    private bool IsRuntime()
    {
        return mContainerTypeService.GetContainerType() == ContainerType.Runtime;
    }
}

/*
 * Builds the reflection view of the events and properties a component exposes through scoping.
 * Events come from resolved redirected-event models plus fabricated event names. Properties come
 * from resolved redirected-property models plus properties assembled from the component's scoped
 * automations. For the assembled properties, the automation member info service classifies each
 * automation as a getter or setter. Each getter is then paired with a same-named setter whose
 * parameter type equals the getter's return type. Members that fail to resolve are left out.
 */
using Torrovio.RaltaRix;
using RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.MemberInfos;
using System.Reflection;

namespace Torrovio.Core.ScopedMembers.Services;

[RaltaRix.Service(typeof(IScopedMemberInfoProvider), ServiceType.Transient, SupportedContainers.Contained | SupportedContainers.Runtime)]
public class ScopedMemberInfoProvider : IScopedMemberInfoProvider
{
    private readonly IScopedMemberService mScopedMemberService;
    private readonly IScopedMemberResolver mMemberResolver;
    private readonly IScopedAutomationHelper mScopedAutomationHelper;
    private readonly IComponentDictionaryService mComponentDictionary;
    private readonly IAutomationMemberInfoService mAutomationMemberInfoService;

    public ScopedMemberInfoProvider(
        IScopedMemberService scopedMemberService,
        IScopedMemberResolver memberResolver,
        IScopedAutomationHelper scopedAutomationHelper,
        IComponentDictionaryService componentDictionary,
        IAutomationMemberInfoService automationMemberInfoService)
    {
        mScopedMemberService = scopedMemberService;
        mMemberResolver = memberResolver;
        mScopedAutomationHelper = scopedAutomationHelper;
        mComponentDictionary = componentDictionary;
        mAutomationMemberInfoService = automationMemberInfoService;
    }

    /// <summary>
    /// The result lists redirected events first, then fabricated ones.
    /// </summary>
    public IEnumerable<EventInfo> GetEventInfos(ComponentIdentity ownerId)
    {
        if (ComponentIdentity.IsNullOrEmpty(ownerId))
        {
            throw new ArgumentNullException(nameof(ownerId));
        }

        var members = new List<EventInfo>();

        //Get redirected events.
        var redirectedEvents = mScopedMemberService.GetRedirectedEvents(ownerId);

        foreach (var redirectedEvent in redirectedEvents)
        {
            // The out value, which is the source event itself, is discarded; only the owner-facing
            // wrapper is kept.
            var redirectedMemberInfo = mMemberResolver.ResolveRedirectedEvent(redirectedEvent, out _);

            if (redirectedMemberInfo != null)
            {
                members.Add(redirectedMemberInfo);
            }
        }

        //Get fabricated events.
        var fabricatedEventNames = mScopedMemberService.GetFabricatedEventNames(ownerId);

        foreach (var eventName in fabricatedEventNames)
        {
            var member = mMemberResolver.ResolveFabricatedEvent(eventName, ownerId);

            if (member != null)
            {
                members.Add(member);
            }
        }

        return members;
    }

    /// <summary>
    /// The result lists redirected properties first, then the properties assembled from
    /// automations.
    /// </summary>
    public IEnumerable<PropertyInfo> GetPropertyInfos(ComponentIdentity ownerId)
    {
        if (ComponentIdentity.IsNullOrEmpty(ownerId))
        {
            throw new ArgumentNullException(nameof(ownerId));
        }

        var members = new List<PropertyInfo>();

        var redirectedProperties = mScopedMemberService.GetRedirectedProperties(ownerId);

        foreach (var redirectedProperty in redirectedProperties)
        {
            var redirectedMemberInfo = mMemberResolver.ResolveRedirectedProperty(redirectedProperty, out _);

            if (redirectedMemberInfo != null)
            {
                members.Add(redirectedMemberInfo);
            }
        }

        var fabricatedProperties = GetFabricatedPropertyInfos(ownerId);

        members.AddRange(fabricatedProperties);

        return members;
    }

    private IEnumerable<PropertyInfo> GetFabricatedPropertyInfos(ComponentIdentity ownerId)
    {
        // throwIfNotFound: false makes an unknown owner yield no fabricated properties instead of
        // an error.
        var designComponent = mComponentDictionary.GetDesignComponent(ownerId, throwIfNotFound: false);

        if (designComponent == null)
        {
            return Array.Empty<PropertyInfo>();
        }

        var properties = new List<PropertyInfo>();
        var getters = new List<ScopedAutomationInfo>();
        var setters = new List<ScopedAutomationInfo>();

        // includePrivate: true lets private automations also back properties.
        var scopedAutomationIds = mScopedAutomationHelper.GetScopedAutomationIds(designComponent, includePrivate: true);

        foreach (var automationId in scopedAutomationIds)
        {
            // Because of the else-if, an automation accepted as a getter is never also tested as a
            // setter.
            if (mAutomationMemberInfoService.TryGetGetterInfo(automationId, out var getterPropertyName, out var getterMethodInfo))
            {
                getters.Add(new ScopedAutomationInfo(new ComponentIdentity(automationId), getterPropertyName, getterMethodInfo));
            }
            else if (mAutomationMemberInfoService.TryGetSetterInfo(automationId, out var setterPropertyName, out var setterMethodInfo))
            {
                setters.Add(new ScopedAutomationInfo(new ComponentIdentity(automationId), setterPropertyName, setterMethodInfo));
            }
        }

        // Properties arise only from getters. A setter with no matching getter is dropped, and a
        // getter without a setter gets a null setter method and id.
        foreach (var getter in getters)
        {
            var propertyType = getter.MethodInfo.ReturnType;

            // The name match ignores case, and index 0 always exists because TryGetSetterInfo
            // accepts only one-parameter methods. A getter Speed returning int pairs with
            // speed_Set(int) but not with Speed_Set(double). If several setters qualify, the first
            // one wins.
            var setter = setters.FirstOrDefault(s =>
                s.PropertyName.EqualsIgnoreCase(getter.PropertyName) &&
                s.MethodInfo.GetParameters()[0].ParameterType == propertyType);

            var propertyInfo = new ScopedPropertyInfo(
                getter.PropertyName,
                designComponent.GetType(),
                propertyType,
                getter.MethodInfo,
                setter?.MethodInfo,
                getter.AutomationId,
                setter?.AutomationId,
                mComponentDictionary);

            properties.Add(propertyInfo);
        }

        // Copies the list to an array before returning it.
        return properties.ToArray();
    }

    /// <summary>
    /// Pairs an automation id with the property name and method found for it while getters and
    /// setters are grouped.
    /// </summary>
    private class ScopedAutomationInfo
    {
        public ComponentIdentity AutomationId { get; }
        public string PropertyName { get; }
        public MethodInfo MethodInfo { get; }

        public ScopedAutomationInfo(ComponentIdentity automationId, string propertyName, MethodInfo methodInfo)
        {
            AutomationId = automationId;
            PropertyName = propertyName;
            MethodInfo = methodInfo;
        }
    }
}

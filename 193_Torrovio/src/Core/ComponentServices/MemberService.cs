/*
 * Builds the lists of properties, methods and events that a component or type exposes. It combines
 * plain reflection with hidden-attribute filtering and adds dynamic members, system members,
 * extension types, scoped members of design components and script methods, each source switched on
 * by its own MemberFlags bit. Every public lookup first asks an optional placeholder member
 * service, which answers alone for instances it recognises. The three collecting methods,
 * GetProperties, GetMethods and GetEvents, do the work, and the single-name lookups call them and
 * filter by name, matching ordinally unless IgnoreCase is set. The class holds only injected
 * services, so every call rebuilds its result from scratch.
 */
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Services;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.Core.ScopedMembers.Services;
using Torrovio.RaltaRix.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torrovio.Core.TypeManagement;
using RaltaRix.Utils.Extensions;
using RaltaRix.Diagnostics;
using Torrovio.Shared;

namespace Torrovio.Core.ComponentServices
{
    [Torrovio.RaltaRix.Service(typeof(IMemberService))]
    public class MemberService : IMemberService
    {
        /// <summary>
        /// Collaborators are set once by the constructor and never reassigned; there is no cache or
        /// other mutable state, so concurrent calls share nothing but these services.
        /// </summary>
        private readonly IReflectorService mReflectorService;
        private readonly IExtensionHelperService mExtensionHelperService;
        private readonly IAttributeDictionaryService mAttributeDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IExtensionProviderService mExtensionProviderService;
        private readonly IScriptMethodService mScriptMethodService;
        private readonly IDIProvider mDiProvider;

        public MemberService(
            IReflectorService reflectorService,
            IExtensionHelperService extensionHelperService,
            IAttributeDictionaryService attributeDictionaryService,
            IComponentInfoService componentInfoService,
            IComponentDictionaryService componentDictionary,
            IExtensionProviderService extensionProviderService,
            IScriptMethodService scriptMethodService,
            IDIProvider diProvider)
        {
            mReflectorService = reflectorService;
            mExtensionHelperService = extensionHelperService;
            mAttributeDictionaryService = attributeDictionaryService;
            mComponentInfoService = componentInfoService;
            mComponentDictionary = componentDictionary;
            mExtensionProviderService = extensionProviderService;
            mScriptMethodService = scriptMethodService;
            mDiProvider = diProvider;
        }

        #region IMemberService Members
        /// <summary>
        /// Resolves the identity through the component dictionary and returns the unfiltered member
        /// list of the resulting component; an identity that IsNullOrEmpty reports as empty is
        /// rejected before any lookup.
        /// </summary>
        public IEnumerable<MemberInfo> GetMembers(ComponentIdentity componentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentId))
                throw new ArgumentNullException("componentId");

            IComponent component = mComponentDictionary.Get(componentId);
            // If the dictionary yields null, the object overload throws ArgumentNullException
            // naming "instance" rather than "componentId".
            return GetMembers(component);
        }

        /// <summary>
        /// Unlike GetProperties, GetMethods and GetEvents, this takes members straight from the
        /// reflector service with no MemberFlags, so there is no hidden filtering and there are no
        /// dynamic, extension or scoped members; the list holds properties, then methods, then
        /// events.
        /// </summary>
        public IEnumerable<MemberInfo> GetMembers(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            // The placeholder service is optional: when none is available, TryGetInstance gives
            // null and normal reflection follows; when one claims the instance, its answer is
            // returned as is.
            var placeholder = mDiProvider.TryGetInstance<IPlaceholderMemberService>();
            if (placeholder != null && placeholder.IsPlaceholder(instance))
                return placeholder.GetMembers(instance);

            var list = new List<MemberInfo>();
            list.AddRange(mReflectorService.GetProperties(instance));
            list.AddRange(mReflectorService.GetMethods(instance));
            list.AddRange(mReflectorService.GetEvents(instance));

            return list;
        }

        public IEnumerable<MemberInfo> GetMember(string memberName, MemberTypes memberType, object instance)
        {
            // The default flags switch on every member source and also AlwaysHidden, which keeps
            // members marked Hidden; IgnoreCase is absent, so the name must match exactly.
            return GetMember(memberName, memberType, instance, MemberFlags.AlwaysHidden | MemberFlags.System | MemberFlags.Dynamic | MemberFlags.Extension);
        }

        /// <summary>
        /// Always returns a sequence, never null: a missing property or event gives an empty array,
        /// methods may give several overloads, and constructors are the public instance
        /// constructors of the instance's resolved type, regardless of name and flags.
        /// </summary>
        public IEnumerable<MemberInfo> GetMember(string memberName, MemberTypes memberType, object instance, MemberFlags memberFlags)
        {
            switch (memberType)
            {
                case MemberTypes.Property:
                    PropertyInfo property = GetProperty(memberName, instance, memberFlags);
                    return property == null ? new MemberInfo[] { } : new PropertyInfo[] { property };
                case MemberTypes.Method:
                    return GetMethod(memberName, instance, memberFlags);
                case MemberTypes.Event:
                    EventInfo eventInfo = GetEvent(memberName, instance, memberFlags);
                    return eventInfo == null ? new MemberInfo[] { } : new EventInfo[] { eventInfo };
                case MemberTypes.Constructor:
                    Type type = mReflectorService.GetTypeFromInstance(instance);
                    return type.GetConstructors();
                default:
                    // Any other MemberTypes value, such as Field or NestedType, is rejected here.
                    throw new ArgumentException($"Invalid MemberType: {memberType}", "memberType");
            }
        }

        public PropertyInfo GetProperty(string propertyName, object instance)
        {
            return GetProperty(propertyName, instance, MemberFlags.AlwaysHidden | MemberFlags.System | MemberFlags.Dynamic | MemberFlags.Extension);
        }

        public IEnumerable<MethodInfo> GetMethod(string methodName, object instance)
        {
            return GetMethod(methodName, instance, MemberFlags.AlwaysHidden | MemberFlags.System | MemberFlags.Dynamic | MemberFlags.Extension);
        }

        public EventInfo GetEvent(string eventName, object instance)
        {
            return GetEvent(eventName, instance, MemberFlags.AlwaysHidden | MemberFlags.System | MemberFlags.Dynamic | MemberFlags.Extension);
        }

        /// <summary>
        /// Collects properties in a fixed order: the type's reflected properties after filtering,
        /// then dynamic, system, extension and scoped ones. Only the reflected properties pass the
        /// hidden, Read/Write, Index and Lowest checks; the appended ones are added as returned and
        /// may repeat names already in the list.
        /// </summary>
        public IEnumerable<PropertyInfo> GetProperties(object instanceOrType, MemberFlags memberFlags, PropertyFlags propertyFlags)
        {
            if (instanceOrType == null)
                throw new ArgumentNullException("instanceOrType");

            var placeholder = mDiProvider.TryGetInstance<IPlaceholderMemberService>();
            if (placeholder != null && placeholder.IsPlaceholder(instanceOrType))
                return placeholder.GetProperties(instanceOrType);

            // Get the type
            Type type = instanceOrType as Type;

            if (type == null)
                type = mReflectorService.GetTypeFromInstance(instanceOrType);

            // When no type can be resolved, the caller gets an empty list rather than an
            // exception.
            if (type == null)
                return new List<PropertyInfo>();

            // Get the properties
            var properties = new List<PropertyInfo>(type.GetProperties());

            // Presized to the reflected count; the appended sources further down can still grow
            // it.
            var filteredProperties = new List<PropertyInfo>(properties.Count);
            foreach (PropertyInfo propInfo in properties)
            {
                //skip hidden properties
                if (!memberFlags.HasFlag(MemberFlags.AlwaysHidden))
                {
                    object[] attributes = mAttributeDictionaryService.GetCustomAttributes(propInfo, type, true);
                    if (attributes.Any(attribute => attribute is MemberVisibilityAttribute && ((MemberVisibilityAttribute)attribute).Level == MemberVisibilityLevel.Hidden))
                        continue;
                }

                // Handle indexed properties             
                if ((propertyFlags.HasFlag(PropertyFlags.Read) && !propInfo.CanRead) || (propertyFlags.HasFlag(PropertyFlags.Write) && !propInfo.CanWrite))
                    continue;

                // Read drops write-only properties and Write drops read-only ones before this
                // point. Here indexers, meaning properties with index parameters, are kept only
                // when Index is set, and any property is kept only when Lowest is set or the
                // reflector's IsLowestProperty accepts it for this type.
                if (propertyFlags.HasFlag(PropertyFlags.Index) || propInfo.GetIndexParameters().Length == 0)
                {
                    //add inherited properties if not flagged
                    if (propertyFlags.HasFlag(PropertyFlags.Lowest) || mReflectorService.IsLowestProperty(type, propInfo))
                        filteredProperties.Add(propInfo);
                }
            }

            // Check for dynamic members
            if (memberFlags.HasFlag(MemberFlags.Dynamic))
            {
                // Dynamic properties are hidden through their own Visibility value rather than an
                // attribute; entries that are not DynamicPropertyInfo are never skipped.
                var dynamicTypeInstance = instanceOrType as IDynamicMemberProvider;
                if (dynamicTypeInstance?.DynamicMembers != null)
                {
                    foreach (PropertyInfo propInfo in dynamicTypeInstance.DynamicMembers.GetProperties())
                    {
                        //skip hidden dynamic properties
                        if (!memberFlags.HasFlag(MemberFlags.AlwaysHidden))
                        {
                            DynamicPropertyInfo dynamicPropInfo = propInfo as DynamicPropertyInfo;
                            if (dynamicPropInfo != null && dynamicPropInfo.Visibility == MemberVisibilityLevel.Hidden)
                                continue;
                        }

                        filteredProperties.Add(propInfo);
                    }
                }
            }

            // Check for system properties
            if (memberFlags.HasFlag(MemberFlags.System))
                filteredProperties.AddRange(mReflectorService.GetSystemProperties(instanceOrType));

            //Get extension properties
            if (memberFlags.HasFlag(MemberFlags.Extension))
            {
                // Each extension type of the instance or type contributes its public instance
                // properties, with no hidden or Read/Write filtering.
                Type[] extensionTypes = mExtensionHelperService.GetExtensionTypes(instanceOrType);
                foreach (Type extensionType in extensionTypes)
                    filteredProperties.AddRange(extensionType.GetProperties(BindingFlags.Instance | BindingFlags.Public));
            }

            // Check for component specific members
            if (memberFlags.HasFlag(MemberFlags.Dynamic))
            {
                // Scoped properties come from the IScopedMemberInfoProvider on the component's
                // site, keyed by the component's UniqueId; a component with no site skips this
                // step.
                if (instanceOrType is IDesignComponent designComponent && designComponent.Site != null)
                {
                    IScopedMemberInfoProvider scopedMemberInfoProvider = designComponent.Site.GetService<IScopedMemberInfoProvider>(true);
                    var propertyInfos = scopedMemberInfoProvider.GetPropertyInfos(designComponent.UniqueId);
                    filteredProperties.AddRange(propertyInfos);
                }
            }

            return filteredProperties;
        }

        /// <summary>
        /// Follows the same pattern as GetProperties, but it drops special-name methods and adds
        /// extension-provider methods, scoped automation entry points and script methods when the
        /// matching flags are set.
        /// </summary>
        public IEnumerable<MethodInfo> GetMethods(object instanceOrType, MemberFlags memberFlags)
        {
            if (instanceOrType == null)
                throw new ArgumentNullException("instanceOrType");

            var placeholder = mDiProvider.TryGetInstance<IPlaceholderMemberService>();
            if (placeholder != null && placeholder.IsPlaceholder(instanceOrType))
                return placeholder.GetMethods(instanceOrType);

            // Get the type
            Type type = instanceOrType as Type;

            if (type == null)
                type = mReflectorService.GetTypeFromInstance(instanceOrType);

            if (type == null)
                return new List<MethodInfo>();

            // Get the methods
            var methods = new List<MethodInfo>(type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy));

            //remove hidden methods and private accessor methods (get_XXX|set_XXX|add_XXX|remove_XXX)
            for (int i = methods.Count - 1; i >= 0; i--)
            {
                // Reflection here returns public instance and static methods, including inherited
                // statics through FlattenHierarchy. The loop runs backwards so that RemoveAt never
                // shifts an index still to be visited.
                bool remove = !memberFlags.HasFlag(MemberFlags.AlwaysHidden) && mAttributeDictionaryService.GetCustomAttributes(methods[i], type, true).Any(attribute => attribute is MemberVisibilityAttribute && ((MemberVisibilityAttribute)attribute).Level == MemberVisibilityLevel.Hidden);
                // IsSpecialName also covers property and event accessors and operator methods, so
                // none of these appear in the result, and this removal happens even when
                // AlwaysHidden is set.
                bool privateAccessor = methods[i].IsSpecialName;
                if (remove || privateAccessor)
                    methods.RemoveAt(i);
            }

            // Check for system member
            if (memberFlags.HasFlag(MemberFlags.System))
                methods.AddRange(mReflectorService.GetSystemMethods(instanceOrType));

            // Check for dynamic members
            if (memberFlags.HasFlag(MemberFlags.Dynamic))
            {
                // Dynamic methods are hidden by their Visibility value; entries that are not
                // DynamicMethodInfo are always kept.
                var dynamicTypeInstance = instanceOrType as IDynamicMemberProvider;
                if (dynamicTypeInstance?.DynamicMembers != null)
                {
                    foreach (MethodInfo methodInfo in dynamicTypeInstance.DynamicMembers.GetMethods())
                    {
                        //skip hidden dynamic methods
                        if (!memberFlags.HasFlag(MemberFlags.AlwaysHidden))
                        {
                            DynamicMethodInfo dynamicMethodInfo = methodInfo as DynamicMethodInfo;
                            if (dynamicMethodInfo != null && dynamicMethodInfo.Visibility == MemberVisibilityLevel.Hidden)
                                continue;
                        }

                        methods.Add(methodInfo);
                    }
                }
            }

            //Get extension methods
            if (memberFlags.HasFlag(MemberFlags.Extension))
            {
                // Extension methods come from two places: the public instance methods of this
                // instance's extension types, and whatever the extension provider service returns
                // for the resolved type.
                Type[] extensionTypes = mExtensionHelperService.GetExtensionTypes(instanceOrType);
                foreach (Type extensionType in extensionTypes)
                    methods.AddRange(extensionType.GetMethods(BindingFlags.Instance | BindingFlags.Public));

                methods.AddRange(mExtensionProviderService.GetExtensionMethods(type));
            }

            // Check for component specific members (includes project scoped)
            if (memberFlags.HasFlag(MemberFlags.Dynamic))
            {
                // For a sited design component, each scoped automation id that the site's helper
                // returns is turned into one entry-point method; ids whose automation has no
                // dynamic method add nothing.
                if (instanceOrType is IDesignComponent designComponent && designComponent.Site != null)
                {
                    var service = designComponent.Site.GetService<IScopedAutomationHelper>(true);
                    var scopedAutomationIds = service.GetScopedAutomationIds(designComponent.UniqueId.ToString(),false);
                    foreach (string scopedAutomationId in scopedAutomationIds)
                    {
                        // The id string becomes a ComponentIdentity, which is used both to load
                        // the automation without starting it and to look up its display name.
                        var scopedComponentId = new ComponentIdentity(scopedAutomationId);
                        IDesignComponent scopedComponent = mComponentDictionary.GetDesignComponentNoStart(scopedComponentId);
                        // Only the first dynamic method of each scoped automation is used; any
                        // further ones are ignored.
                        MethodInfo dynamicMethodInfo = mReflectorService.GetDynamicMethods(scopedComponent).FirstOrDefault();
                        if (dynamicMethodInfo != null)
                        {
                            string name = mComponentInfoService.GetName(scopedComponentId);
                            // The wrapper carries the automation's name and identity;
                            // GetEntryPointMethod relies on this type to tell these wrapped
                            // entries apart from the component's own dynamic method.
                            var entryPointMethodInfo = new EntryPointMethodInfo(dynamicMethodInfo, name, scopedComponentId, mDiProvider);
                            methods.Add(entryPointMethodInfo);
                        }
                    }
                }
            }

            // Script methods depend only on the resolved type, so unlike the other dynamic members
            // they are added even when a Type is passed.
            if (memberFlags.HasFlag(MemberFlags.Dynamic))
                methods.AddRange(mScriptMethodService.GetScriptMethods(type));

            return methods;
        }

        /// <summary>
        /// Returns null for components that are not of the Automation kind. Otherwise it collects
        /// methods with only the Dynamic flag, so hidden ones are filtered out, and picks the
        /// single dynamic member that is not a wrapped scoped entry point; SingleOrDefault gives
        /// null when none qualifies and throws InvalidOperationException when more than one does.
        /// </summary>
        public MethodInfo GetEntryPointMethod(IDesignComponent designComponent)
        {
            if (designComponent == null)
                throw new ArgumentNullException("designComponent");

            if (!mComponentInfoService.IsDesignComponentKind(designComponent, Torrovio.RaltaRix.DesignComponentKind.Automation))
                return null;

            return GetMethods(designComponent, MemberFlags.Dynamic).SingleOrDefault(m => m is IDynamicMember && !(m is EntryPointMethodInfo));
        }

        /// <summary>
        /// Looks up every method named GetExitPoints with the default flags and invokes each on the
        /// component with no arguments; a result that is null or not a List&lt;ExitPoint&gt; counts
        /// as no exit points.
        /// </summary>
        public bool ContainsExitPoint(IDesignComponent designComponent)
        {
            if (designComponent == null)
                throw new ArgumentNullException("designComponent");

            IEnumerable<MethodInfo> methodInfos = GetMethod("GetExitPoints", designComponent);
            // Select is lazy and Any stops at the first non-empty list, so methods after that one
            // are never invoked.
            return methodInfos.Select(method => method.Invoke(designComponent, null) as List<ExitPoint>).Any(result => result?.Count > 0);
        }

        /// <summary>
        /// Mirrors GetProperties: reflected public events are filtered by hidden level and special
        /// name, then dynamic, extension and scoped events are appended; events have no
        /// system-member source.
        /// </summary>
        public IEnumerable<EventInfo> GetEvents(object instanceOrType, MemberFlags memberFlags)
        {
            if (instanceOrType == null)
                throw new ArgumentNullException("instanceOrType");

            var placeholder = mDiProvider.TryGetInstance<IPlaceholderMemberService>();
            if (placeholder != null && placeholder.IsPlaceholder(instanceOrType))
                return placeholder.GetEvents(instanceOrType);

            // Get the type
            Type type = instanceOrType as Type;

            if (type == null)
                type = mReflectorService.GetTypeFromInstance(instanceOrType);

            if (type == null)
                return new List<EventInfo>();

            // Get the events
            List<EventInfo> events = new List<EventInfo>(type.GetEvents());

            //remove hidden events and private accessor methods (get_XXX|set_XXX|add_XXX|remove_XXX)
            for (int i = events.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards for the same reason as in GetMethods; without
                // AlwaysHidden, events marked Hidden are removed.
                bool remove = !memberFlags.HasFlag(MemberFlags.AlwaysHidden) && mAttributeDictionaryService.GetCustomAttributes(events[i], type, true).Any(attribute => attribute is MemberVisibilityAttribute && ((MemberVisibilityAttribute)attribute).Level == MemberVisibilityLevel.Hidden);
                bool privateAccessor = events[i].IsSpecialName;
                if (remove || privateAccessor)
                    events.RemoveAt(i);
            }

            // Check for dynamic members
            if (memberFlags.HasFlag(MemberFlags.Dynamic))
            {
                var dynamicTypeInstance = instanceOrType as IDynamicMemberProvider;
                if (dynamicTypeInstance?.DynamicMembers != null)
                {
                    foreach (EventInfo eventInfo in dynamicTypeInstance.DynamicMembers.GetEvents())
                    {
                        //skip hidden dynamic events
                        if (!memberFlags.HasFlag(MemberFlags.AlwaysHidden))
                        {
                            // Dynamic events are hidden by their Visibility value; other entries
                            // are always kept.
                            DynamicEventInfo dynamicEventInfo = eventInfo as DynamicEventInfo;
                            if (dynamicEventInfo != null && dynamicEventInfo.Visibility == MemberVisibilityLevel.Hidden)
                                continue;
                        }

                        events.Add(eventInfo);
                    }
                }
            }

            //Get extension events
            if (memberFlags.HasFlag(MemberFlags.Extension))
            {
                // Each extension type contributes its public instance events, unfiltered.
                Type[] extensionTypes = mExtensionHelperService.GetExtensionTypes(instanceOrType);
                foreach (Type extensionType in extensionTypes)
                    events.AddRange(extensionType.GetEvents(BindingFlags.Instance | BindingFlags.Public));
            }

            // Check for component specific members
            if (memberFlags.HasFlag(MemberFlags.Dynamic))
            {
                if (instanceOrType is IDesignComponent designComponent && designComponent.Site != null)
                {
                    // Scoped events come from the site's provider, keyed by UniqueId, as for
                    // scoped properties.
                    IScopedMemberInfoProvider scopedMemberInfoProvider = designComponent.Site.GetService<IScopedMemberInfoProvider>(true);
                    var eventInfos = scopedMemberInfoProvider.GetEventInfos(designComponent.UniqueId);
                    events.AddRange(eventInfos);
                }
            }

            return events;
        }

        /// <summary>
        /// Returns the member's DescriptionAttribute text, inherited attributes included, or an
        /// empty string when there is none.
        /// </summary>
        public string GetDescription(MemberInfo memberInfo)
        {
            if (memberInfo == null)
                throw new ArgumentNullException("memberInfo");

            // Records that the fast single-attribute lookup found more than one
            // DescriptionAttribute.
            bool multipleDescriptions = false;
            try
            {
                // do the safer option first
                DescriptionAttribute descriptionAttribute = memberInfo.GetCustomAttribute<DescriptionAttribute>();
                if (descriptionAttribute != null)
                    return descriptionAttribute.Description;
            }
            catch (AmbiguousMatchException)
            {
                // GetCustomAttribute<T> throws AmbiguousMatchException when several
                // DescriptionAttributes apply; a warning is traced and the slower enumeration
                // below takes over.
                Diagnostic.TraceWarning(TraceCategory.RUNTIME, $"{nameof(AmbiguousMatchException)} getting DescriptionAttribute for '{memberInfo}'. Using the first Description found");
                multipleDescriptions = true;
            }

            if (multipleDescriptions)
            {
                // This is much slower then using GetCustomAttribute, so do above first and this only if needed.
                IEnumerable<DescriptionAttribute> attributes = memberInfo.GetCustomAttributes<DescriptionAttribute>();
                // The first attribute, in the order GetCustomAttributes yields them, supplies the
                // text.
                return attributes.First().Description;
            }

            return string.Empty;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns exactly one property. A single match is returned directly. With several matches,
        /// such as the reflected property plus a same-named dynamic, system, extension or scoped
        /// one, the match whose declaring type name equals the instance type's name wins. No match,
        /// or several matches without that name, gives null.
        /// </summary>
        private PropertyInfo GetProperty(string propertyName, object instance, MemberFlags memberFlags)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException("propertyName");
            if (instance == null)
                throw new ArgumentNullException("instance");

            var placeholder = mDiProvider.TryGetInstance<IPlaceholderMemberService>();
            if (placeholder != null && placeholder.IsPlaceholder(instance))
                return placeholder.GetProperty(propertyName, instance);

            // Index and Lowest are forced so that indexers and properties the lowest-declaration
            // check would drop can still be found by name.
            PropertyInfo[] properties = GetProperties(instance, memberFlags, PropertyFlags.Index | PropertyFlags.Lowest)
                    .Where(p => string.Equals(p.Name, propertyName, GetNameComparison(memberFlags))).ToArray();

            //On a performance machine, this could return 2 properties, one from the base and one from the type.
            //If more then 1 is returned be sure to get the one from the instance's type.
            if (properties.Count() == 1)
                return properties.ElementAt(0);

            // Only simple type names are compared, so a declaring type with the same short name in
            // another namespace also counts as a match.
            string instanceTypeName = mReflectorService.GetTypeFromInstance(instance).Name;
            foreach (PropertyInfo prop in properties)
            {
                if (prop.DeclaringType.Name == instanceTypeName)
                    return prop;
            }

            return null;
        }

        /// <summary>
        /// Unlike GetProperty and GetEvent, this keeps all overloads; the placeholder's single
        /// answer is wrapped so the return type matches.
        /// </summary>
        private IEnumerable<MethodInfo> GetMethod(string methodName, object instance, MemberFlags memberFlags)
        {
            if (string.IsNullOrWhiteSpace(methodName))
                throw new ArgumentNullException("methodName");
            if (instance == null)
                throw new ArgumentNullException("instance");

            var placeholder = mDiProvider.TryGetInstance<IPlaceholderMemberService>();
            if (placeholder != null && placeholder.IsPlaceholder(instance))
                return new SingleItemEnumerable<MethodInfo>(placeholder.GetMethod(methodName, instance));

            // GetMethods runs immediately, but the Where filter is deferred, so the name
            // comparison runs each time the caller enumerates the result.
            return GetMethods(instance, memberFlags).Where(m => m.Name.Equals(methodName, GetNameComparison(memberFlags)));
        }

        /// <summary>
        /// Returns the one event with this name, or null when no event matches.
        /// </summary>
        private EventInfo GetEvent(string eventName, object instance, MemberFlags memberFlags)
        {
            if (string.IsNullOrWhiteSpace(eventName))
                throw new ArgumentNullException("eventName");
            if (instance == null)
                throw new ArgumentNullException("instance");

            var placeholder = mDiProvider.TryGetInstance<IPlaceholderMemberService>();
            if (placeholder != null && placeholder.IsPlaceholder(instance))
                return placeholder.GetEvent(eventName, instance);

            // SingleOrDefault throws InvalidOperationException when two sources supply an event
            // with this name, or when IgnoreCase makes names such as Click and click collide.
            return GetEvents(instance, memberFlags).SingleOrDefault(e => string.Equals(e.Name, eventName, GetNameComparison(memberFlags)));
        }

        /// <summary>
        /// IgnoreCase switches name matching to OrdinalIgnoreCase; otherwise matching is ordinal,
        /// culture-independent and case-sensitive.
        /// </summary>
        private static StringComparison GetNameComparison(MemberFlags memberFlags)
        {
            return memberFlags.HasFlag(MemberFlags.IgnoreCase) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }
        #endregion
    }
}

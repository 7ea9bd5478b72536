/*
 * Builds member prototypes for a type by reflection. GetPrototypes collects public instance
 * properties, methods and events as selected, dropping any that match a public member declared on
 * Object, MarshalByRefObject or Component. It can also collapse same-named properties to one per
 * name. GetMemberPrototypeSlim converts a single member to the matching prototype subclass.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.CrossPlatform.Prototypes
{
    public static class MemberPrototypeHelper
    {
        public static List<MemberPrototypeSlim> GetPrototypes(Type type,
            bool properties,
            bool methods,
            bool events)
        {
            // This overload keeps every property, including same-named ones declared at different
            // levels of the hierarchy.
            return GetPrototypes(type, properties, methods, events, true);
        }


        public static List<MemberPrototypeSlim> GetPrototypes(Type type,
            bool properties,
            bool methods,
            bool events,
            bool includeDuplicateProps)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            List<MemberPrototypeSlim> proxies = new List<MemberPrototypeSlim>();
            // Members of the inspected type are gathered across its inheritance chain.
            // excludedFlags adds DeclaredOnly, so the exclusion lists hold only what the three
            // base types declare themselves.
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            Type[] excludedTypes = new Type[] { typeof(Object), typeof(MarshalByRefObject), typeof(Component) };
            BindingFlags excludedFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

            if (properties)
            {

                // Keyed by property name and used only when includeDuplicateProps is false, so
                // that one PropertyInfo is kept per name.
                Dictionary<string, PropertyInfo> indexerDictionary = new Dictionary<string, PropertyInfo>();
                List<PropertyPrototypeSlim> excludedProps = new List<PropertyPrototypeSlim>();
                excludedTypes.ForEach(t =>
                {
                    excludedProps.AddRange(t.GetProperties(excludedFlags).Where(p => !p.IsSpecialName)
                        .Select(pp => new PropertyPrototypeSlim(pp)));
                });

                // A property is dropped when any excluded prototype Matches it; the exclusion list
                // is scanned linearly for every property.
                foreach (PropertyInfo property in type.GetProperties(flags).Where(p => excludedProps.FirstOrDefault(pp => pp.Matches(p)) == null))
                {
                    if (includeDuplicateProps)
                        proxies.Add(new PropertyPrototypeSlim(property));
                    else
                    {
                        PropertyInfo previousProp;
                        if (indexerDictionary.TryGetValue(property.Name, out previousProp))
                        {
                            //	Determine if the instance must be overwritten from base class.
                            if (property.DeclaringType.GetInheritanceDepth() > previousProp.DeclaringType.GetInheritanceDepth())
                                indexerDictionary[property.Name] = property;
                        }
                        else
                            indexerDictionary.Add(property.Name, property);
                    }
                }
                
                // Collapsed properties are added only after the loop, so their order comes from
                // enumerating the dictionary rather than from reflection.
                if (!includeDuplicateProps)
                {
                    foreach(PropertyInfo property in indexerDictionary.Values)
                        proxies.Add(new PropertyPrototypeSlim(property));                    
                }
            }

            if (methods)
            {
                List<MethodPrototypeSlim> excludedMethods = new List<MethodPrototypeSlim>();
                excludedTypes.ForEach(t =>
                {
                    excludedMethods.AddRange(t.GetMethods(excludedFlags).Where(m => !m.IsSpecialName)
                        .Select(mm => new MethodPrototypeSlim(mm)));
                });

                foreach (MethodInfo method in type.GetMethods(flags).Where(m => excludedMethods.FirstOrDefault(mm => mm.Matches(m)) == null))
                {
                    // Special-name methods, such as property accessors and event add and remove
                    // methods, are never turned into prototypes.
                    if (!method.IsSpecialName)
                    {
                        IList<EditorBrowsableAttribute> browseAttribs = method.GetAttributes<EditorBrowsableAttribute>(false);
                        // Only the first EditorBrowsable attribute declared directly on the method
                        // is checked. State Never hides the method; any other state, or no
                        // attribute at all, keeps it.
                        if (browseAttribs.Count == 0 || browseAttribs[0].State != EditorBrowsableState.Never)
                            proxies.Add(new MethodPrototypeSlim(method));
                    }
                }
            }
            if (events)
            {
                List<EventPrototypeSlim> excludedEvents = new List<EventPrototypeSlim>();
                excludedTypes.ForEach(t =>
                {
                    excludedEvents.AddRange(t.GetEvents(excludedFlags).Where(e => !e.IsSpecialName)
                        .Select(ee => new EventPrototypeSlim(ee)));
                });

                // Events are filtered against the base types' events in the same way, but
                // special-name events are not filtered out of the inspected type.
                foreach (EventInfo eventInfo in type.GetEvents(flags).Where(e => excludedEvents.FirstOrDefault(ee => ee.Matches(e)) == null))
                    proxies.Add(new EventPrototypeSlim(eventInfo));
            }
            // The result lists properties first, then methods, then events.
            return proxies;
        }


        public static MemberPrototypeSlim GetMemberPrototypeSlim(MemberInfo member)
        {
            // Convenience overload that passes no alias and includes method parameters and the
            // return type.
            return GetMemberPrototypeSlim(member, null, true, true);
        }


        public static MemberPrototypeSlim GetMemberPrototypeSlim(MemberInfo member, string aliasName, bool includeMethodInfoParams, bool includeReturnType)
        {
            if (member == null)
                throw new ArgumentNullException("member");


            // Only methods use aliasName and the two include flags; property and event prototypes
            // ignore them. Constructors, fields and other member kinds fall through to null, so
            // callers must check the result.
            if (member is MethodInfo)
                return new MethodPrototypeSlim((MethodInfo)member, aliasName, includeMethodInfoParams, includeReturnType);
            if (member is PropertyInfo)
                return new PropertyPrototypeSlim((PropertyInfo)member);
            if (member is EventInfo)
                return new EventPrototypeSlim((EventInfo)member);

            return null;
        }
    }   // class MemberPrototypeHelper
}   // namespace RaltaRix.CrossPlatform.Prototypes

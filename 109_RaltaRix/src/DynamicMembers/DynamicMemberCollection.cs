/*
 * Keeps the dynamic properties, methods and events of one member provider in two forms: an ordered
 * list used for enumeration and indexing, and one name table per member kind used for lookup, plus
 * a store of custom attributes keyed by member name. The many Add, AddDynamicMethod and AddEvent
 * overloads fill in defaults, check the input and build a new Dynamic*Info, then pass it to Add.
 * Add replaces any member of the same kind and name, initializes the member with the provider and
 * notifies the provider's change service. Removals, renames and type changes also report through
 * the OnMember* helpers, and the Update* methods bring the collection in line with an incoming
 * list. The change service is found through the provider's Site and cached once found, and after
 * deserialization each dynamic event is bound again to its servicing event.
 */
namespace RaltaRix.DynamicMembers
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	
	using Torrovio.Shared;
	using Torrovio.Core.Shared;
	
	using RaltaRix.Design;

	using RaltaRix.Serialization;
	using RaltaRix.Diagnostics;
	using RaltaRix.Reflection;
	using RaltaRix.TypeManagement;
	using RaltaRix.Utils;
	using RaltaRix.Utils.Extensions;
    using RaltaRix.CrossPlatform.Prototypes;

    /// <summary>
    /// Implements IList over MemberInfo entries. Changes made through Add, Remove, RemoveAt, Clear
    /// and the named helpers keep mList, the three name tables and the attribute map in step with
    /// each other.
    /// </summary>
    public class DynamicMemberCollection : IList, IPostDeserialization
    {

        #region Constructors
        /// <summary>
        /// The provider is required and kept for the collection's whole life. It supplies the Site
        /// used for services, is handed to IDynamicMember.Initialize, and is the component named in
        /// every change notification.
        /// </summary>
        public DynamicMemberCollection(IDynamicMemberProvider memberProvider)
        {
            if (memberProvider == null)
            {
                throw new ArgumentNullException("memberProvider");
            }

            mMemberProvider = memberProvider;
        }
        #endregion


        #region Properties
        #region protected ISite Site
        /// <summary>
        /// Reads the provider's Site on every call, so a site assigned to the provider after
        /// construction is picked up. A null site means no change notifications and no assembly
        /// referencing.
        /// </summary>
        protected ISite Site
        {
            get
            {
                if (mMemberProvider == null)
                {
                    return null;
                }

                return mMemberProvider.Site;
            }
        }
        #endregion

        #endregion


        #region IList Implementation

        #region public int Add(Object item)

        /// <summary>
        /// Accepts only a MemberInfo; anything else throws InvalidCastException. A member whose
        /// name is null or empty is ignored and -1 is returned instead of an index. For properties,
        /// methods and events, an existing member of the same kind and name is taken out of mList
        /// and its attribute list is dropped, with no removed notification and no disposal. The new
        /// member is then appended at the end. Example: adding property "Width" twice leaves one
        /// "Width" in the list, and the added notification fires only the first time.
        /// </summary>
        public int Add(Object item)
        {
            // Determine if we are "replacing" a dynamic member
            // with the same name.  If so, we do not want to
            // deliver a member added event.
            bool raiseComponentAdded = false;

            if (item is MemberInfo == false)
            {
                throw new InvalidCastException("Cannot add object that is not a MemberInfo.");
            }

            MemberInfo memberInfo = (MemberInfo)item;

            if (String.IsNullOrEmpty(memberInfo.Name))
            {
                return -1;
            }

            int result;

            if (memberInfo.MemberType == MemberTypes.Property)
            {
                // The Hashtable indexer returns null for a missing key, so a first-time name falls
                // to the else branch and marks the call as a true addition.
                MemberInfo propInfo = mPropertyFromName[memberInfo.Name] as MemberInfo;
                if (propInfo != null)
                {
                    mList.Remove(propInfo);
                    if (mAttributesFromMemberName.ContainsKey(propInfo.Name))
                    {
                        mAttributesFromMemberName.Remove(propInfo.Name);
                    }
                }
                else
                {
                    raiseComponentAdded = true;
                }

                // The name table always points at the newest member of that kind and name.
                mPropertyFromName[memberInfo.Name] = memberInfo;
            }
            else if (memberInfo.MemberType == MemberTypes.Method)
            {
                MemberInfo methodInfo = mMethodFromName[memberInfo.Name] as MemberInfo;
                if (methodInfo != null)
                {
                    mList.Remove(methodInfo);
                    if (mAttributesFromMemberName.ContainsKey(methodInfo.Name))
                    {
                        mAttributesFromMemberName.Remove(methodInfo.Name);
                    }
                }
                else
                {
                    raiseComponentAdded = true;
                }

                mMethodFromName[memberInfo.Name] = memberInfo;
            }
            else if (memberInfo.MemberType == MemberTypes.Event)
            {
                // The same replace-or-mark-new step as for properties and methods, applied to
                // events.
                EventInfo eventInfo = mEventFromName[memberInfo.Name] as EventInfo;
                if (eventInfo != null)
                {
                    mList.Remove(eventInfo);
                    if (mAttributesFromMemberName.ContainsKey(eventInfo.Name))
                    {
                        mAttributesFromMemberName.Remove(eventInfo.Name);
                    }
                }
                else
                {
                    raiseComponentAdded = true;
                }

                mEventFromName[memberInfo.Name] = memberInfo;
            }

            // Initialize runs before the member is appended. By the time the member is in the list
            // and the added notification goes out, it already holds the provider.
            if (memberInfo is IDynamicMember)
            {
                ((IDynamicMember)memberInfo).Initialize(mMemberProvider);
            }

            // Members of other kinds get no name-table entry and never raise an added
            // notification; they are only appended. The value returned is the list index of the
            // new entry.
            result = mList.Add(memberInfo);

            // Only a first-time name of one of the three kinds raises the added notification. A
            // replacement relies on the caller, such as AddDynamicMethod, to raise a changed
            // notification instead.
            if (raiseComponentAdded)
            {
                this.OnMemberAdded(memberInfo);
            }

            return result;
        }


        #endregion

        #region public bool IsSynchronized

        /// <summary>
        /// This and the shape members that follow forward straight to mList. Contains and IndexOf
        /// compare with the list's Equals, not by name.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return mList.IsSynchronized;
            }
        }

        #endregion

        #region public bool Contains(Object item)

        public bool Contains(Object item)
        {
            return mList.Contains(item);
        }

        #endregion

        #region public int IndexOf(Object item)

        public int IndexOf(Object item)
        {
            return mList.IndexOf(item);
        }

        #endregion

        #region public bool IsFixedSize

        public bool IsFixedSize
        {
            get
            {
                return mList.IsFixedSize;
            }
        }

        #endregion

        #region public bool IsReadOnly

        public bool IsReadOnly
        {
            get
            {
                return mList.IsReadOnly;
            }
        }

        #endregion

        #region public Object this[int index]

        /// <summary>
        /// Reading returns entries in insertion order. Writing replaces only the list slot: the
        /// name tables, the attribute map and the notifications are left as they were, and
        /// Initialize is not called.
        /// </summary>
        public Object this[int index]
        {
            get
            {
                return mList[index];
            }
            set
            {
                mList[index] = value;
            }
        }

        #endregion

        #endregion

        #region ICollection Implementation

        #region public int Count

        /// <summary>
        /// Counts every list entry, including members of kinds that have no name table.
        /// </summary>
        public int Count
        {
            get
            {
                return mList.Count;
            }
        }

        #endregion

        #region public IEnumerator GetEnumerator()

        public IEnumerator GetEnumerator()
        {
            return mList.GetEnumerator();
        }

        #endregion

        #region public void Clear()

        /// <summary>
        /// Empties the list, all three name tables and the attribute map together. Unlike Remove,
        /// it raises no removed notifications and disposes nothing.
        /// </summary>
        public void Clear()
        {
            mList.Clear();
            mPropertyFromName.Clear();
            mMethodFromName.Clear();
            mEventFromName.Clear();
            mAttributesFromMemberName.Clear();
        }

        #endregion

        #region public void RemoveAt(int index)

        /// <summary>
        /// Goes through Remove, so the name tables, attributes, notification and disposal are all
        /// handled. An entry that is not a MemberInfo stays in place, and an index out of range
        /// throws from the list's indexer.
        /// </summary>
        public void RemoveAt(int index)
        {
            MemberInfo memberInfo = mList[index] as MemberInfo;
            if (memberInfo != null)
            {
                this.Remove(memberInfo);
            }
        }

        #endregion

        #region public void Insert(int index, Object item)

        /// <summary>
        /// Places the item straight into mList at the index. There is no type check, name-table
        /// entry, Initialize call or added notification.
        /// </summary>
        public void Insert(int index, Object item)
        {
            mList.Insert(index, item);
        }

        #endregion

        #region public void Remove(Object item)
        /// <summary>
        /// Does nothing for an item that is not in the list. Otherwise the entry for the member's
        /// kind is dropped from its name table, then its attributes, then the list entry. The
        /// removed notification is raised while the member is still usable, and only after that is
        /// it disposed, if it implements IDisposable.
        /// </summary>
        public void Remove(Object item)
        {
            if (mList.Contains(item))
            {
                // A list entry that is not a MemberInfo makes this cast throw.
                MemberInfo info = (MemberInfo)item;
                if (info.MemberType == MemberTypes.Property)
                {
                    mPropertyFromName.Remove(info.Name);
                }
                else if (info.MemberType == MemberTypes.Method)
                {
                    mMethodFromName.Remove(info.Name);
                }
                else if (info.MemberType == MemberTypes.Event)
                {
                    mEventFromName.Remove(info.Name);
                }

                // Attributes are keyed by name alone. Removing one member therefore also drops
                // attributes stored under the same name for a member of another kind.
                if (mAttributesFromMemberName.ContainsKey(info.Name))
                {
                    mAttributesFromMemberName.Remove(info.Name);
                }

                mList.Remove(item);

                OnMemberRemoved(info);

                if (item is IDisposable)
                {
                    ((IDisposable)item).Dispose();
                }
            }
        }
        #endregion

        #region public void CopyTo(Array array, int index)

        /// <summary>
        /// Copies the entries in list order into the array, starting at index.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            mList.CopyTo(array, index);
        }

        #endregion

        #region public Object SyncRoot

        public Object SyncRoot
        {
            get
            {
                return mList.SyncRoot;
            }
        }

        #endregion

        #endregion

        #region Private Helpers
        /// <summary>
        /// Returns the cached service once one has been found. Until then, every call asks the Site
        /// again, because a null result is not cached. A null Site yields null, and all OnMember*
        /// helpers then skip notification.
        /// </summary>
        private IMemberChangeService GetChangeService()
        {
            if (mMemberChangeService != null)
            {
                return mMemberChangeService;
            }

            if (Site == null)
            {
                return null;
            }

            // Only a successful lookup sticks; later calls return this instance without asking the
            // Site again.
            mMemberChangeService = Site.GetService(typeof(IMemberChangeService)) as IMemberChangeService;

            return mMemberChangeService;
        }
        #endregion

        #region Private ReferenceAssembly Method.

        /// <summary>
        /// Adds a reference to the assembly of type through the site's ITypeResolutionService, and
        /// does so only while the site is in design mode. Outside design mode, or with no site, it
        /// returns quietly, even for a null type. Callers invoke it after the member is already
        /// added, so an exception thrown here leaves the new member in the collection.
        /// </summary>
        private void ReferenceAssembly(System.Type type)
        {
            if (mMemberProvider == null)
            {
                return;
            }

            // Assemblies are only referenced in design mode.
            if (Site != null && Site.DesignMode == true)
            {
                // In design mode a null type is an error, although the same call outside design
                // mode is ignored.
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }

                // Get the assembly name for the type.
                AssemblyName assemblyName = type.Assembly.GetName();

                // If the assemblyName is not a framework assembly, do not reference it.
                if (RuntimeHelper.IsFrameworkAssembly(assemblyName) == false)
                {
                    return;
                }

                ITypeResolutionService typeResService = Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;

                // In design mode the resolution service is mandatory; its absence throws
                // ServiceNotAvailableException rather than skipping the reference.
                if (typeResService == null)
                {
                    throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
                }

                typeResService.ReferenceAssembly(assemblyName);
            }
        }

        #endregion Private ReferenceAssembly Method.

        #region protected internal void OnMemberRename(string oldName, string newName, MemberInfo memberInfo)
        /// <summary>
        /// Reads the provider's identity from its UniqueId extended property, with
        /// ComponentIdentity.Empty as the default. It passes that identity, both names, the member
        /// and the provider to the change service, if there is one.
        /// </summary>
        protected internal void OnMemberRename(string oldName, string newName, MemberInfo memberInfo)
        {
            ComponentIdentity id = (ComponentIdentity)ExtendedProperty.GetValue(mMemberProvider, ExtendedProperty.UniqueId, ComponentIdentity.Empty);

            IMemberChangeService memberChangeService = GetChangeService();
            if (memberChangeService != null)
            {
                memberChangeService.OnMemberRenamed(oldName, newName, memberInfo, id, mMemberProvider);
            }
        }
        #endregion

        #region protected internal void OnMemberAdded(MemberInfo memberInfo)
        /// <summary>
        /// Same pattern as the rename helper, except that the identity is read only after a service
        /// is known to exist.
        /// </summary>
        protected internal void OnMemberAdded(MemberInfo memberInfo)
        {
            IMemberChangeService memberChangeService = GetChangeService();
            if (memberChangeService != null)
            {
                ComponentIdentity id = (ComponentIdentity)ExtendedProperty.GetValue(mMemberProvider, ExtendedProperty.UniqueId, ComponentIdentity.Empty);

                memberChangeService.OnMemberAdded(memberInfo, id, mMemberProvider);
            }
        }
        #endregion

        #region protected internal void OnMemberChanged(System.Reflection.MemberInfo memberInfo)
        /// <summary>
        /// Reports a change to a member that stays in the collection under the same name, such as a
        /// replaced method or a new property type.
        /// </summary>
        protected internal void OnMemberChanged(System.Reflection.MemberInfo memberInfo)
        {
            ComponentIdentity id = (ComponentIdentity)ExtendedProperty.GetValue(mMemberProvider, ExtendedProperty.UniqueId, ComponentIdentity.Empty);

            IMemberChangeService memberChangeService = GetChangeService();
            if (memberChangeService != null)
            {
                memberChangeService.OnMemberChanged(memberInfo, id, mMemberProvider);
            }
        }
        #endregion

        #region protected internal void OnMemberRemoved(MemberInfo memberInfo)
        /// <summary>
        /// Called by Remove after the member has left all tables but before it is disposed.
        /// </summary>
        protected internal void OnMemberRemoved(MemberInfo memberInfo)
        {
            ComponentIdentity id = (ComponentIdentity)ExtendedProperty.GetValue(mMemberProvider, ExtendedProperty.UniqueId, ComponentIdentity.Empty);

            IMemberChangeService memberChangeService = GetChangeService();
            if (memberChangeService != null)
            {
                memberChangeService.OnMemberRemoved(memberInfo, id, mMemberProvider);
            }
        }
        #endregion

        #region GetSerializedMethod

        /// <summary>
        /// A null or whitespace-only name throws ArgumentNullException. The lookup goes through
        /// GetMethod, so an alias also matches, and an unknown name returns null. The found method
        /// is wrapped in a MethodPrototypeSlim and serialized by the ISerializerService from the
        /// provider's Site.
        /// </summary>
        public string GetSerializedMethod(String methodName)
        {
            if (String.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            DynamicMethodInfo _mi = GetMethod(methodName);

            if (_mi == null)
            {
                return null;
            }

            MethodPrototypeSlim _mps = new(_mi);

            // The provider's Site is dereferenced directly here, so it must be non-null whenever a
            // method is found.
            Torrovio.Shared.ISerializerService _serializer = mMemberProvider.Site.GetService<Torrovio.Shared.ISerializerService>(true);

            return _serializer.Serialize(_mps);
        }
        #endregion

        #region GetSerializedProperty

        /// <summary>
        /// Same steps as GetSerializedMethod, except that GetProperty matches exact names only,
        /// never aliases.
        /// </summary>
        public string GetSerializedProperty(String propertyName)
        {
            if (String.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            DynamicPropertyInfo _pi = GetProperty(propertyName);

            if (_pi == null)
            {
                return null;
            }

            PropertyPrototypeSlim _pps = new(_pi);

            Torrovio.Shared.ISerializerService _serializer = mMemberProvider.Site.GetService<Torrovio.Shared.ISerializerService>(true);

            return _serializer.Serialize(_pps);

        }
        #endregion


        #region ClearProperties()

        /// <summary>
        /// The values are copied to an array first because Remove deletes from mPropertyFromName,
        /// and changing a Hashtable while enumerating it throws. Each property goes through Remove,
        /// so each one raises its own removed notification and is disposed if disposable.
        /// </summary>
        public void ClearProperties()
        {
            object[] properties = new object[mPropertyFromName.Values.Count];

            mPropertyFromName.Values.CopyTo(properties, 0);

            foreach (PropertyInfo propInfo in properties)
            {
                if (mAttributesFromMemberName.ContainsKey(propInfo.Name))
                {
                    this.mAttributesFromMemberName.Remove(propInfo.Name);
                }

                this.Remove(propInfo);
            }
        }

        #endregion

        #region ClearMethods()

        /// <summary>
        /// Snapshots the methods before removing them, for the same reason as ClearProperties. Each
        /// removal raises a removed notification.
        /// </summary>
        public void ClearMethods()
        {
            object[] methods = new object[mMethodFromName.Values.Count];

            mMethodFromName.Values.CopyTo(methods, 0);

            foreach (MethodInfo methodInfo in methods)
            {
                if (mAttributesFromMemberName.ContainsKey(methodInfo.Name))
                {
                    this.mAttributesFromMemberName.Remove(methodInfo.Name);
                }

                this.Remove(methodInfo);
            }
        }

        #endregion

        #region ClearEvents()

        /// <summary>
        /// Snapshots the events before removing them, for the same reason as ClearProperties. Each
        /// removal raises a removed notification.
        /// </summary>
        public void ClearEvents()
        {
            object[] events = new object[mEventFromName.Values.Count];

            mEventFromName.Values.CopyTo(events, 0);

            foreach (EventInfo eventInfo in events)
            {
                if (mAttributesFromMemberName.ContainsKey(eventInfo.Name))
                {
                    this.mAttributesFromMemberName.Remove(eventInfo.Name);
                }

                this.Remove(eventInfo);
            }
        }

        #endregion

        #region UpdateProperties(List<DynamicPropertyInfo> propertyInfos)

        /// <summary>
        /// Brings the properties in line with propertyInfos by name, and changes the caller's list:
        /// matches are taken out of it, so afterwards it holds only the properties that were new. A
        /// matching property keeps its identity and only has its type changed, directly on the
        /// DynamicPropertyInfo, so no changed notification is raised. Example: stored A:int and
        /// B:string, incoming [A:long, C:bool]. A becomes long and leaves the list, B is removed,
        /// and C is added.
        /// </summary>
        public void UpdateProperties(List<DynamicPropertyInfo> propertyInfos)
        {
            if (propertyInfos == null)
            {
                throw new ArgumentNullException("propertyInfos");
            }

            List<string> properties = new List<string>(propertyInfos.Count);

            // First, update matching properties and remove them from the list to add.
            for (int i = propertyInfos.Count - 1; i >= 0; i--)
            {
                // Walking backward lets RemoveAt(i) drop a match without shifting entries not yet
                // visited. Every incoming name is recorded, matched or not, for the removal pass;
                // an empty name makes GetProperty throw.
                properties.Add(propertyInfos[i].Name);

                DynamicPropertyInfo curProp = this.GetProperty(propertyInfos[i].Name);

                if (curProp == null)
                {
                    continue;
                }

                if (propertyInfos[i].PropertyType != curProp.PropertyType)
                {
                    curProp.ChangePropertyType(propertyInfos[i].PropertyType);
                }

                // Only names already stored are removed from the input, leaving unmatched entries
                // for the add pass at the end.
                propertyInfos.RemoveAt(i);
            }

            // Remove properties that weren't found in the controls child data.
            string[] propKeys = new string[mPropertyFromName.Count];
            // Keys are copied first because RemoveProperty edits the very table being scanned.
            mPropertyFromName.Keys.CopyTo(propKeys, 0);

            foreach (string propName in propKeys)
            {
                if (!properties.Contains(propName))
                {
                    // Goes through Remove, so each dropped property raises a removed notification
                    // and is disposed if disposable.
                    this.RemoveProperty(propName);
                }
            }

            // Add all the present DynamicPropertyInfos.
            foreach (DynamicPropertyInfo propInfo in propertyInfos)
            {
                // Only unmatched incoming properties remain here. AddProperty(DynamicPropertyInfo)
                // builds a new instance from each one, so the caller's objects are not themselves
                // stored.
                this.AddProperty(propInfo);
            }
        }

        #endregion

        #region UpdateMethods(List<DynamicMethodInfo> methodInfos)

        /// <summary>
        /// Unlike UpdateProperties, this leaves the caller's list intact and adds every incoming
        /// method again. A stored method with a matching name is first passed to Matches together
        /// with the incoming one, and stored methods missing from the list are removed. Each
        /// incoming method is then added with replaceIfExists true. Example: stored {M1, M2},
        /// incoming [M1, M3]. M2 is removed, M1 is replaced by a new instance that keeps the old
        /// alias and raises a changed notification, and M3 raises an added notification.
        /// </summary>
        public void UpdateMethods(List<DynamicMethodInfo> methodInfos)
        {
            if (methodInfos == null)
            {
                throw new ArgumentNullException("methodInfos");
            }

            List<string> methods = new List<string>(methodInfos.Count);

            // First, update matching methods.
            for (int i = methodInfos.Count - 1; i >= 0; i--)
            {
                // Every incoming name is recorded, including ones not yet stored, so the removal
                // pass keeps exactly the listed methods.
                methods.Add(methodInfos[i].Name);

                DynamicMethodInfo curMethod = this.GetMethod(methodInfos[i].Name);

                if (curMethod == null)
                {
                    continue;
                }

                curMethod.Matches(methodInfos[i], true);
            }

            // Remove methods that weren't found in the controls child data.
            string[] methodKeys = new string[mMethodFromName.Count];
            mMethodFromName.Keys.CopyTo(methodKeys, 0);

            // Iterates over a copy of the keys because RemoveMethod edits mMethodFromName.
            foreach (string methodName in methodKeys)
            {
                if (!methods.Contains(methodName))
                {
                    this.RemoveMethod(methodName);
                }
            }

            // Add all the present DynamicMethodInfos.
            foreach (DynamicMethodInfo methodInfo in methodInfos)
            {
                // Goes through the MethodInfo overload, which rebuilds the parameters from
                // GetParameters. For a name already stored, AddDynamicMethod ignores
                // methodInfo.AliasName and keeps the stored alias.
                this.AddDynamicMethod(methodInfo, true, methodInfo.Visibility, methodInfo.AliasName);
            }
        }

        #endregion

        #region UpdateEvents(List<DynamicEventInfo> eventInfos)

        /// <summary>
        /// Brings events in line by name and handler type, and changes the caller's list. A stored
        /// event with the same handler type is kept, and its incoming entry is dropped. One whose
        /// handler type differs is removed, and its entry stays in the list so it is added again
        /// with the new type. Events not named in the list are removed, then whatever is left is
        /// added. Example: stored E1 and E2 with EventHandler, incoming E1 with EventHandler and E3
        /// with another delegate type. E1 is untouched, E2 is removed, and E3 is added.
        /// </summary>
        public void UpdateEvents(List<DynamicEventInfo> eventInfos)
        {
            if (eventInfos == null)
            {
                throw new ArgumentNullException("eventInfos");
            }

            List<string> events = new List<string>(eventInfos.Count);

            // First, remove unmatching events and update and remove matching ones.
            for (int i = eventInfos.Count - 1; i >= 0; i--)
            {
                events.Add(eventInfos[i].Name);

                DynamicEventInfo curEvent = this.GetEvent(eventInfos[i].Name);

                if (curEvent == null)
                {
                    continue;
                }

                // A differing handler type cannot be changed in place, so the old event is removed
                // here and rebuilt in the add pass.
                if (eventInfos[i].EventHandlerType != curEvent.EventHandlerType)
                {
                    this.RemoveEvent(eventInfos[i].Name);
                }
                else
                {
                    eventInfos.RemoveAt(i);
                }
            }

            // Remove events that weren't found in the controls child data.
            string[] eventKeys = new string[mEventFromName.Count];
            mEventFromName.Keys.CopyTo(eventKeys, 0);

            // Uses a copied key array because RemoveEvent deletes from mEventFromName.
            foreach (string eventName in eventKeys)
            {

                if (!events.Contains(eventName))
                {
                    this.RemoveEvent(eventName);
                }
            }

            // Add all the present DynamicEventInfos.
            foreach (DynamicEventInfo eventInfo in eventInfos)
            {
                // Events added again keep only their name, handler type and visibility; no
                // assembly is referenced.
                this.AddEvent(eventInfo.Name, eventInfo.EventHandlerType, eventInfo.Visibility);
            }
        }

        #endregion

        #region public DynamicPropertyInfo AddProperty ( DynamicPropertyInfo propInfo )

        /// <summary>
        /// Builds a fresh property from the given one's name, source, type, readability,
        /// writability and visibility. shouldSerialize is false, the attribute list is empty and no
        /// assembly is referenced; the argument itself is never stored.
        /// </summary>
        public DynamicPropertyInfo AddProperty(DynamicPropertyInfo propInfo)
        {
            return this.AddProperty(propInfo.Name,
                                                propInfo.Source,
                                                propInfo.PropertyType,
                                                Reflector.CanRead(propInfo),
                                                Reflector.CanWrite(propInfo),
                                                false,
                                                propInfo.Visibility,
                                                null,
                                                false);
        }

        #endregion AddProperty ( DynamicPropertyInfo propInfo )

        #region public DynamicPropertyInfo AddProperty ( PropertyInfo propInfo )

        /// <summary>
        /// Copies only the name, type and read/write ability from the reflected property. Through
        /// the overload chain it ends up with shouldSerialize false, no attributes, DefaultOn
        /// visibility and an empty source.
        /// </summary>
        public DynamicPropertyInfo AddProperty(PropertyInfo propInfo)
        {
            return this.AddProperty(propInfo.Name,propInfo.PropertyType, 
                                      Reflector.CanRead(propInfo), Reflector.CanWrite(propInfo));
        }

        #endregion AddProperty ( PropertyInfo propInfo )


        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite )

        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite)
        {

            // Defaults to no serialization, no attributes and no assembly reference; the chain
            // then adds DefaultOn visibility and an empty source.
            return this.AddProperty(name,
                                            type,
                                            canRead,
                                            canWrite,
                                            false,
                                            null,
                                            false);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, Attribute[] attributes )

        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        Object[] attributes)
        {
            // Same as the four-argument form, but with custom attributes stored under the
            // property's name.
            return this.AddProperty(name,
                                                type,
                                                canRead,
                                                canWrite,
                                                false,
                                                attributes,
                                                false);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, Attribute[] attributes )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, Attribute[] attributes, System.Boolean referenceAssembly )

        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        Object[] attributes,
                                                                        System.Boolean referenceAssembly)
        {
            // Lets the caller also ask for the type's assembly to be referenced; serialization
            // stays off.
            return this.AddProperty(name,
                                                type,
                                                canRead,
                                                canWrite,
                                                false,
                                                attributes,
                                                referenceAssembly);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, Attribute[] attributes, System.Boolean referenceAssembly )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize )

        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        System.Boolean shouldSerialize)
        {
            // Only the serialization flag differs from the four-argument form.
            return this.AddProperty(name,
                                                type,
                                                canRead,
                                                canWrite,
                                                shouldSerialize,
                                                null,
                                                false);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, MemberVisibilityLevel level)

        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        MemberVisibilityLevel visibility)
        {
            // Routes to the form that takes shouldSerialize and visibility, with serialization
            // off.
            return this.AddProperty(name,
                                                type,
                                                canRead,
                                                canWrite,
                                                false,
                                                visibility);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, MemberVisibilityLevel visibility )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, Attribute[] attributes )

        public DynamicPropertyInfo AddProperty(
            string name,
            Type type,
            bool canRead,
            bool canWrite,
            bool shouldSerialize,
            Object[] attributes)
        {
            // Adds serialization and attributes; the visibility becomes DefaultOn further down the
            // chain.
            return this.AddProperty(name,
                                                type,
                                                canRead,
                                                canWrite,
                                                shouldSerialize,
                                                attributes,
                                                false);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, Attribute[] attributes )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, MemberVisibilityLevel visibility )

        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        System.Boolean shouldSerialize,
                                                                        MemberVisibilityLevel visibility)
        {
            // No attributes and no assembly reference.
            return this.AddProperty(name,
                                                type,
                                                canRead,
                                                canWrite,
                                                shouldSerialize,
                                                visibility,
                                                null,
                                                false);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, MemberVisibilityLevel visibility )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, MemberVisibilityLevel visibility, Attribute[] attributes )

        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        System.Boolean shouldSerialize,
                                                                        MemberVisibilityLevel visibility,
                                                                        Object[] attributes)
        {
            // Everything but the assembly reference is given by the caller.
            return this.AddProperty(name,
                                                type,
                                                canRead,
                                                canWrite,
                                                shouldSerialize,
                                                visibility,
                                                attributes,
                                                false);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, MemberVisibilityLevel visibility, Attribute[] attributes )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, Attribute[] attributes, System.Boolean referenceAssembly )

        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        System.Boolean shouldSerialize,
                                                                        Object[] attributes,
                                                                        System.Boolean referenceAssembly)
        {
            // Every overload without a visibility argument reaches DefaultOn here.
            return this.AddProperty(name, type, canRead, canWrite, shouldSerialize, MemberVisibilityLevel.DefaultOn, attributes, referenceAssembly);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, Attribute[] attributes )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, MemberVisibilityLevel visibility, Attribute[] attributes, System.Boolean referenceAssembly )

        /// <summary>
        /// Adds a Dynamic Property.
        /// </summary>
        /// <param name="name">A String that specifies the name of the new property.</param>
        /// <param name="type">The Type for the new property.</param>
        /// <param name="canRead">True if the property can be read, false otherwise.</param>
        /// <param name="canWrite">True if the property can be written, false otherwise.</param>
        /// <param name="shouldSerialize">True if the property should be serialized at design-time, false otherwise.</param>
        /// <param name="visibility">Specifies when members should appear.</param>
        /// <param name="attributes">Custom attributes.</param>
        /// <param name="referenceAssembly">Indicates whether to Reference the assembly determined by type.</param>
        /// <returns>A DynamicPropertyInfo representing the newly added property.</returns>
        public DynamicPropertyInfo AddProperty(String name,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        System.Boolean shouldSerialize,
                                                                        MemberVisibilityLevel visibility,
                                                                        Object[] attributes,
                                                                        System.Boolean referenceAssembly)
        {
            // The source is left empty here. Only the nine-argument form and
            // AddProperty(DynamicPropertyInfo) can set one.
            return this.AddProperty(name,
                                                    String.Empty,
                                                    type,
                                                    canRead,
                                                    canWrite,
                                                    shouldSerialize,
                                                    visibility,
                                                    attributes,
                                                    referenceAssembly);
        }

        #endregion AddProperty ( System.String name, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, MemberVisibilityLevel visibility, Attribute[] attributes, System.Boolean referenceAssembly )

        #region public DynamicPropertyInfo AddProperty ( System.String name, System.String source, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, MemberVisibilityLevel visibility, Attribute[] attributes, System.Boolean referenceAssembly )

        /// <summary>
        /// Adds a Dynamic Property.
        /// </summary>
        /// <param name="name">A String that specifies the name of the new property.</param>
        /// <param name="source">The source of the property.</param>
        /// <param name="type">The Type for the new property.</param>
        /// <param name="canRead">True if the property can be read, false otherwise.</param>
        /// <param name="canWrite">True if the property can be written, false otherwise.</param>
        /// <param name="shouldSerialize">True if the property should be serialized at design-time, false otherwise.</param>
        /// <param name="visibility">Specifies when members should appear.</param>
        /// <param name="attributes">Custom attributes.</param>
        /// <param name="referenceAssembly">Indicates whether to Reference the assembly determined by type.</param>
        /// <returns>A DynamicPropertyInfo representing the newly added property.</returns>
        public DynamicPropertyInfo AddProperty(String name,
                                                                        String source,
                                                                        System.Type type,
                                                                        System.Boolean canRead,
                                                                        System.Boolean canWrite,
                                                                        System.Boolean shouldSerialize,
                                                                        MemberVisibilityLevel visibility,
                                                                        Object[] attributes,
                                                                        System.Boolean referenceAssembly)
        {
            // The provider must implement IDynamicPropertyHandler, or nothing is added.
            if (mMemberProvider is IDynamicPropertyHandler == false)
            {
                throw new ApplicationException("Cannot only add dynamic properties if Member Provider supports IDynamicPropertyHandler.");
            }

            // Only the empty string is rejected here. A null name passes and then throws
            // ArgumentNullException from the Hashtable lookup below.
            if (name == String.Empty)
            {
                throw new ApplicationException("Dynamic property must have a name at least one character long.");
            }

            if (attributes == null)
            {
                attributes = new Object[0];
            }

            // There is no replace option for properties: a second property of the same name always
            // throws. This also keeps Add from treating the call as a replacement.
            if (mPropertyFromName.ContainsKey(name))
            {
                throw new ApplicationException("A dynamic property named: '" + name + "' already exists.");
            }

            DynamicPropertyInfo newDynamicPropertyInfo = new DynamicPropertyInfo(name,
                                                                                                                           type,
                                                                                                                           canRead,
                                                                                                                           canWrite,
                                                                                                                           shouldSerialize,
                                                                                                                           visibility);
            // The constructor takes no source, so it is assigned before the member is stored or
            // announced.
            newDynamicPropertyInfo.Source = source;

            // Collecting custom attributes.
            Attribute[] att = new Attribute[attributes.Length];
            // The array copy throws if any element of attributes is not an Attribute, before
            // anything has been stored.
            attributes.CopyTo(att, 0);

            // Attributes are stored before Add, so listeners of the added notification can already
            // read them through GetCustomAttributes. Any list stored under this name, even one
            // belonging to a member of another kind, is overwritten.
            if (mAttributesFromMemberName.ContainsKey(newDynamicPropertyInfo.Name))
            {
                this.mAttributesFromMemberName[newDynamicPropertyInfo.Name] = new List<Attribute>(att);
            }
            else
            {
                this.mAttributesFromMemberName.Add(newDynamicPropertyInfo.Name, new List<Attribute>(att));
            }

            // Add raises the added notification, because the duplicate check above guarantees the
            // name is new among properties.
            this.Add(newDynamicPropertyInfo);

            if (referenceAssembly == true)
            {
                // Runs after the property is in place; ReferenceAssembly acts only in design mode.
                ReferenceAssembly(type);
            }

            return newDynamicPropertyInfo;
        }

        #endregion AddProperty ( System.String name, System.String source, System.Type type, System.Boolean canRead, System.Boolean canWrite, System.Boolean shouldSerialize, MemberVisibilityLevel visibility, Attribute[] attributes, System.Boolean referenceAssembly )

        #region public DynamicMethodInfo AddDynamicMethod ( MethodInfo methodPrototype )

        /// <summary>
        /// replaceIfExists is false, so an existing method of the same name throws.
        /// </summary>
        public DynamicMethodInfo AddDynamicMethod(MethodInfo methodPrototype)
        {
            return this.AddDynamicMethod(methodPrototype, false);
        }

        #endregion AddDynamicMethod ( MethodInfo methodPrototype )

        #region public DynamicMethodInfo AddDynamicMethod ( MethodInfo methodPrototype, System.Boolean replaceIfExists )

        /// <summary>
        /// Uses DefaultOn visibility and no alias. When replacing, the existing alias is kept
        /// anyway.
        /// </summary>
        public DynamicMethodInfo AddDynamicMethod(MethodInfo methodPrototype, System.Boolean replaceIfExists)
        {
            return this.AddDynamicMethod(methodPrototype, replaceIfExists, MemberVisibilityLevel.DefaultOn, null);
        }

        #endregion AddDynamicMethod ( MethodInfo methodPrototype, System.Boolean replaceIfExists )

        #region public DynamicMethodInfo AddDynamicMethod ( MethodInfo methodPrototype, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, String aliasName )

        /// <summary>
        /// Converts the prototype's reflected parameters one by one to DynamicParameterInfo, and
        /// takes its name and return type. Attributes on the prototype are not copied, and no
        /// assembly is referenced.
        /// </summary>
        public DynamicMethodInfo AddDynamicMethod(MethodInfo methodPrototype, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, String aliasName)
        {
            // the expensive way.
            ParameterInfo[] paramInfo = methodPrototype.GetParameters();
            DynamicParameterInfo[] dynamicParamInfo = new DynamicParameterInfo[paramInfo.Length];
            int i = 0;
            foreach (ParameterInfo param in paramInfo)
            {
                DynamicParameterInfo dynamicParamInfoSlot = new DynamicParameterInfo(param);
                dynamicParamInfo[i] = dynamicParamInfoSlot;
                i++;
            }

            // An empty parameter array gives a method with no parameters.
            return this.AddDynamicMethod(methodPrototype.Name, dynamicParamInfo, methodPrototype.ReturnType, replaceIfExists, visibility, aliasName);
        }

        #endregion AddDynamicMethod ( MethodInfo methodPrototype, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, String aliasName )

        #region public DynamicMethodInfo AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, String aliasName = null )

        public DynamicMethodInfo AddDynamicMethod(String name,
                                                                    DynamicParameterInfo[] paramList,
                                                                    Type resultType,
                                                                    String aliasName = null)
        {
            // Never replaces: an existing name throws.
            return this.AddDynamicMethod(name, paramList, resultType, false, MemberVisibilityLevel.DefaultOn, null, false, aliasName);
        }

        #endregion AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, String aliasName = null )

        #region public DynamicMethodInfo AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, String aliasName = null )

        public DynamicMethodInfo AddDynamicMethod(String name,
                                                                    DynamicParameterInfo[] paramList,
                                                                    Type resultType,
                                                                    System.Boolean replaceIfExists,
                                                                    String aliasName = null)
        {
            // No attributes, DefaultOn visibility, no assembly reference.
            return this.AddDynamicMethod(name, paramList, resultType, replaceIfExists, MemberVisibilityLevel.DefaultOn, null, false, aliasName);
        }

        #endregion AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, String aliasName = null )

        #region public DynamicMethodInfo AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, String aliasName = null)

        public DynamicMethodInfo AddDynamicMethod(String name,
                                                                    DynamicParameterInfo[] paramList,
                                                                    Type resultType,
                                                                    System.Boolean replaceIfExists,
                                                                    MemberVisibilityLevel visibility,
                                                                    String aliasName = null)
        {
            // Passes the caller's visibility with no attributes.
            return this.AddDynamicMethod(name, paramList, resultType, replaceIfExists, visibility, null, false, aliasName);
        }

        #endregion AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, String aliasName = null)

        #region public DynamicMethodInfo AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, Attribute[] attributes, String aliasName = null)

        public DynamicMethodInfo AddDynamicMethod(String name,
                                                                    DynamicParameterInfo[] paramList,
                                                                    Type resultType,
                                                                    System.Boolean replaceIfExists,
                                                                    MemberVisibilityLevel visibility,
                                                                    Object[] attributes,
                                                                    String aliasName = null)
        {
            // No assembly reference.
            return this.AddDynamicMethod(name, paramList, resultType, replaceIfExists, visibility, attributes, false, aliasName);
        }

        #endregion AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, Attribute[] attributes, String aliasName = null)

        #region public DynamicMethodInfo AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, Attribute[] attributes, String aliasName = null)

        public DynamicMethodInfo AddDynamicMethod(String name,
                                                                    DynamicParameterInfo[] paramList,
                                                                    Type resultType,
                                                                    System.Boolean replaceIfExists,
                                                                    Object[] attributes,
                                                                    String aliasName = null)
        {
            // Visibility is DefaultOn.
            return this.AddDynamicMethod(name, paramList, resultType, replaceIfExists, MemberVisibilityLevel.DefaultOn, attributes, false, aliasName);
        }

        #endregion AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, Attribute[] attributes, String aliasName = null)

        #region public DynamicMethodInfo AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, Attribute[] attributes, System.Boolean referenceAssembly, String aliasName = null)

        public DynamicMethodInfo AddDynamicMethod(String name,
                                                                    DynamicParameterInfo[] paramList,
                                                                    Type resultType,
                                                                    System.Boolean replaceIfExists,
                                                                    Object[] attributes,
                                                                    System.Boolean referenceAssembly,
                                                                    String aliasName = null)
        {
            // All options but visibility come from the caller.
            return this.AddDynamicMethod(name, paramList, resultType, replaceIfExists, MemberVisibilityLevel.DefaultOn, attributes, referenceAssembly, aliasName);
        }

        #endregion AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, Attribute[] attributes, System.Boolean referenceAssembly, String aliasName = null)

        #region public DynamicMethodInfo AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, Attribute[] attributes, System.Boolean referenceAssembly, String aliasName = null))

        /// <summary>
        /// Add a Dynamic method with the specified name, method parameter list, and return type.
        /// </summary>
        /// <param name="name">A String that specifies the name of the new dynamic method.</param>
        /// <param name="paramList">List of Dynamic Parameters.</param>
        /// <param name="resultType">The result type of the new dynamic method's return value.</param>
        public DynamicMethodInfo AddDynamicMethod(String name,
                                                                    DynamicParameterInfo[] paramList,
                                                                    Type resultType,
                                                                    System.Boolean replaceIfExists,
                                                                    MemberVisibilityLevel visibility,
                                                                    Object[] attributes,
                                                                    System.Boolean referenceAssembly,
                                                                    String aliasName = null)
        {
            // The provider must implement IDynamicMethodHandler. The empty name is rejected, while
            // a null name makes the Hashtable lookup below throw ArgumentNullException.
            if (mMemberProvider is IDynamicMethodHandler == false)
            {
                throw new ApplicationException("Cannot only add dynamic methods if Member Provider supports IDynamicMethodHandler.");
            }

            if (name == String.Empty)
            {
                throw new ApplicationException("Dynamic method must have a name at least one character long.");
            }

            if (attributes == null)
            {
                attributes = new Object[0];
            }

            bool raiseComponentChanged = false;

            // An existing method is only replaced if requested; a member
            //	changed event is raised in that case.
            DynamicMethodInfo existent = mMethodFromName[name] as DynamicMethodInfo;
            // Only an entry that is a DynamicMethodInfo counts as existing here. When replacing,
            // the stored alias wins over the aliasName argument, so a replace cannot change the
            // alias.
            if (existent != null)
            {
                if (replaceIfExists == true)
                {
                    raiseComponentChanged = true;
                    aliasName = existent.AliasName;
                }
                else
                {
                    // Without replaceIfExists a duplicate name is an error and nothing is changed.
                    throw new ApplicationException("A dynamic method named: '" + name + "' already exists.");
                }
            }

            DynamicMethodInfo newDynamicMethodInfo = new DynamicMethodInfo(name,
                                                                                                                     aliasName,
                                                                                                                     paramList,
                                                                                                                     resultType, visibility);
            // For a known name, Add drops the old method from the list together with its
            // attributes and raises no added notification. For a new name, Add raises the added
            // notification before the attributes below are stored.
            this.Add(newDynamicMethodInfo);

            // Collecting custom attributes.
            Attribute[] attr = new Attribute[attributes.Length];
            attributes.CopyTo(attr, 0);

            // Attributes must be stored after Add, because Add deletes the attribute list of the
            // method it replaces; storing them first would lose them on every replace.
            if (mAttributesFromMemberName.ContainsKey(newDynamicMethodInfo.Name))
            {
                this.mAttributesFromMemberName[newDynamicMethodInfo.Name] = new List<Attribute>(attr);
            }
            else
            {
                this.mAttributesFromMemberName.Add(newDynamicMethodInfo.Name, new List<Attribute>(attr));
            }

            mMethodFromName[newDynamicMethodInfo.Name] = newDynamicMethodInfo;

            if (referenceAssembly == true)
            {
                ReferenceAssembly(resultType);
            }

            // A replace raises only this changed notification, after the attributes and any
            // assembly reference are in place. Example: replacing an existing Run yields one
            // changed notification and no added or removed notification.
            if (raiseComponentChanged)
            {
                OnMemberChanged(newDynamicMethodInfo);
            }

            return newDynamicMethodInfo;
        }

        #endregion AddDynamicMethod ( String name, DynamicParameterInfo[] paramList, Type resultType, System.Boolean replaceIfExists, MemberVisibilityLevel visibility, Attribute[] attributes, System.Boolean referenceAssembly, String aliasName = null))

        #region public DynamicEventInfo AddEvent ( String name, Type eventHandlerType )

        /// <summary>
        /// DefaultOn visibility, and no assembly reference.
        /// </summary>
        public DynamicEventInfo AddEvent(String name, Type eventHandlerType)
        {
            return AddEvent(name, eventHandlerType, MemberVisibilityLevel.DefaultOn, false);
        }

        #endregion AddEvent ( String name, Type eventHandlerType )

        #region public DynamicEventInfo AddEvent ( String name, Type eventHandlerType, System.Boolean referenceAssembly )

        /// <summary>
        /// DefaultOn visibility, with an optional assembly reference.
        /// </summary>
        public DynamicEventInfo AddEvent(String name, Type eventHandlerType, System.Boolean referenceAssembly)
        {
            return AddEvent(name, eventHandlerType, MemberVisibilityLevel.DefaultOn, referenceAssembly);
        }

        #endregion AddEvent ( String name, Type eventHandlerType, System.Boolean referenceAssembly )

        #region public DynamicEventInfo AddEvent ( String name, Type eventHandlerType, MemberVisibilityLevel visibility )

        /// <summary>
        /// The caller sets the visibility; no assembly reference.
        /// </summary>
        public DynamicEventInfo AddEvent(String name, Type eventHandlerType, MemberVisibilityLevel visibility)
        {
            return AddEvent(name, eventHandlerType, visibility, false);
        }

        #endregion AddEvent ( String name, Type eventHandlerType, MemberVisibilityLevel visibility )

        #region public DynamicEventInfo AddEvent ( String name, Type eventHandlerType, MemberVisibilityLevel visibility, System.Boolean referenceAssembly )

        /// <summary>
        /// Add a Dynamic event with the specified name.
        /// </summary>
        /// <param name="name">A String that specifies the name of new dynamic event.</param>
        /// <param name="eventHandlerType">The Type representing the type of the new dynamic event's delegate type.</param>
        public DynamicEventInfo AddEvent(String name,
                                                                    Type eventHandlerType,
                                                                    MemberVisibilityLevel visibility,
                                                                    System.Boolean referenceAssembly)
        {
            // Unlike properties and methods, there is no provider interface check and no duplicate
            // check here. An event whose name already exists is replaced by Add without an added
            // or a removed notification.
            if (name == String.Empty)
            {
                throw new ApplicationException("Dynamic event must have a name at least one character long.");
            }

            DynamicEventInfo newEvent = new DynamicEventInfo(name, eventHandlerType, visibility);

            this.Add(newEvent);

            if (referenceAssembly == true)
            {
                // The assembly of the delegate type is referenced only in design mode.
                ReferenceAssembly(eventHandlerType);
            }

            return newEvent;
        }

        #endregion AddEvent ( String name, Type eventHandlerType, MemberVisibilityLevel visibility, System.Boolean referenceAssembly )

        #region public void RemoveMethod ( String name )

        /// <summary>
        /// An absent name is ignored, and the lookup is by exact name, not alias. Removal goes
        /// through Remove, so the removed notification and disposal happen.
        /// </summary>
        public void RemoveMethod(String name)
        {
            if (mMethodFromName.ContainsKey(name))
            {
                Object item = mMethodFromName[name];
                this.Remove(item);
            }
        }

        #endregion RemoveMethod ( String name )

        #region public void RemoveEvent ( String name )

        /// <summary>
        /// Exact name only; unknown names do nothing.
        /// </summary>
        public void RemoveEvent(String name)
        {
            if (mEventFromName.ContainsKey(name))
            {
                this.Remove(mEventFromName[name]);
            }
        }

        #endregion RemoveEvent ( String name )

        #region public void RemoveProperty ( System.String name )

        /// <summary>
        /// Exact name only; unknown names do nothing, and the removed notification comes from
        /// Remove.
        /// </summary>
        public void RemoveProperty(System.String name)
        {
            if (mPropertyFromName.ContainsKey(name))
            {
                Object item = mPropertyFromName[name];
                this.Remove(item);
            }
        }

        #endregion void RemoveProperty ( System.String name )

        #region public void ChangePropertyType ( String name, Type newType )

        /// <summary>
        /// Unlike the type change inside UpdateProperties, this raises a changed notification. An
        /// unknown name throws ArgumentException, and a null name throws from the Hashtable.
        /// </summary>
        public void ChangePropertyType(String name, Type newType)
        {
            DynamicPropertyInfo dpi = mPropertyFromName[name] as DynamicPropertyInfo;

            if (dpi == null)
            {
                throw new ArgumentException("There is no dynamic property named: " + name);
            }

            dpi.ChangePropertyType(newType);

            this.OnMemberChanged(dpi);
        }

        #endregion ChangePropertyType ( String name, Type newType )

        #region public void RenameMethod ( String name, String newName )

        /// <summary>
        /// Always throws on failure.
        /// </summary>
        public void RenameMethod(String name, String newName)
        {
            RenameMethod(name, newName, true);
        }

        #endregion RenameMethod ( String name, String newName )

        #region public void RenameMethod ( String name, String newName, bool throwOnError )

        /// <summary>
        /// Rename a dynamic method with the specified name to the new name.
        /// </summary>
        /// <param name="name">The current name of the dynamic method to rename.</param>
        /// <param name="newName">The new name for the dynamic method.</param>
		/// <param name="throwOnError">True if an exception should be thrown if an error occurs, false otherwise.</param>
        /// <exception cref="ArgumentException">The specified method does not exist.</exception>
        public void RenameMethod(String name, String newName, bool throwOnError)
        {
            // Looks up by exact stored name only. The method's own Rename is called, but this
            // method does not re-key mMethodFromName, unlike RenameProperty with changeActualName.
            DynamicMethodInfo dmi = mMethodFromName[name] as DynamicMethodInfo;

            if (dmi == null)
            {
                if (throwOnError)
                {
                    throw new ArgumentException("There is no dynamic method named: " + name);
                }

                return;
            }

            // Renaming to the same name is allowed, but a different name already used by a method
            // is refused. With throwOnError false, both failures return without a notification.
            if ((name != newName) && mMethodFromName.ContainsKey(newName))
            {
                if (throwOnError)
                {
                    throw new InvalidOperationException("Cannot rename method to " + newName + ".  A method of that name already exists.");
                }

                return;
            }

            dmi.Rename(newName);

            this.OnMemberRename(name, newName, dmi);
        }

        #endregion RenameMethod ( String name, String newName )

        #region public void RenameProperty ( String name, String newName )

        /// <summary>
        /// Rename a dynamic property with the specified name to the new name.
        /// </summary>
        public void RenameProperty(String name, String newName, bool changeActualName)
        {
            // With changeActualName false, the property's Rename is called and the table and
            // attributes stay under the old name, with no duplicate check. With true, FullRename
            // runs and the entry and its attributes move to the new key. Either path ends in one
            // rename notification.
            DynamicPropertyInfo dpi = mPropertyFromName[name] as DynamicPropertyInfo;

            if (dpi == null)
            {
                throw new ArgumentException("There is no dynamic property named: " + name);
            }

            if (!changeActualName)
            {
                dpi.Rename(newName);

                this.OnMemberRename(name, newName, dpi);
            }
            else
            {
                // No same-name exemption here: RenameProperty("A", "A", true) throws
                // InvalidOperationException because "A" is already a key.
                if (mPropertyFromName.ContainsKey(newName))
                {
                    throw new InvalidOperationException("Cannot rename property to " + newName + ".  A property of that name already exists.");
                }

                dpi.FullRename(newName);

                // The new key is written before the old one is removed. mList holds the same
                // object, so it needs no change.
                mPropertyFromName[newName] = dpi;
                mPropertyFromName.Remove(name);

                List<Attribute> renamedAttributes;
                // Attributes follow the property to its new name; if there were none, nothing is
                // moved.
                if (mAttributesFromMemberName.TryGetValue(name, out renamedAttributes))
                {
                    mAttributesFromMemberName[newName] = renamedAttributes;
                    mAttributesFromMemberName.Remove(name);
                }

                this.OnMemberRename(name, newName, dpi);
            }
        }

        #endregion void RenameProperty ( String name, String newName )

        #region public void RenameEvent ( String name, String newName )

        /// <summary>
        /// There is no duplicate check, and mEventFromName keeps the event under its old key.
        /// </summary>
        public void RenameEvent(String name, String newName)
        {
            DynamicEventInfo dei = mEventFromName[name] as DynamicEventInfo;

            if (dei == null)
            {
                throw new ArgumentException("There is no dynamic event named: " + name);
            }

            dei.Rename(newName);

            this.OnMemberRename(name, newName, dei);
        }

        #endregion RenameEvent ( String name, String newName )

        #region public void ChangeServicingEvent ( String name, Object instance, EventInfo eventInfo )

        /// <summary>
        /// Looks up by exact name. An unknown name is only traced as a warning and never throws.
        /// </summary>
        public void ChangeServicingEvent(String name,
                                                        Object instance,
                                                        EventInfo eventInfo)
        {
            DynamicEventInfo dei = mEventFromName[name] as DynamicEventInfo;
            if (dei != null)
            {
                dei.SetServicingEvent(instance, eventInfo);
            }
            else
            {
                Diagnostic.TraceWarning(
                   "ChangeServiceEvent called for Event: " + name +
                   " , but event has not been added.");
            }
        }

        #endregion ChangeServicingEvent ( String name, Object instance, EventInfo eventInfo )

        #region public Boolean MethodExists ( String name )

        /// <summary>
        /// Exact-key test only. Aliases are not considered, so MethodExists can be false where
        /// GetMethod still finds a member by alias.
        /// </summary>
        public Boolean MethodExists(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            return mMethodFromName.ContainsKey(name) == true;
        }

        #endregion Boolean MethodExists ( String name )

        #region public Boolean PropertyExists ( String name )

        /// <summary>
        /// Exact-key test with no alias fallback; a null name throws ArgumentNullException.
        /// </summary>
        public Boolean PropertyExists(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            return mPropertyFromName.ContainsKey(name) == true;
        }

        #endregion Boolean PropertyExists ( String name )

        #region public Object[] GetCustomAttributes ( MemberInfo memberInfo )

        /// <summary>
        /// Attributes are looked up by the member's name alone, so members of different kinds that
        /// share a name see the same list. A new array is returned on each call, so changing it
        /// does not change the store. A name with no entry yields an empty array.
        /// </summary>
        public Object[] GetCustomAttributes(MemberInfo memberInfo)
        {
            if (!mAttributesFromMemberName.ContainsKey(memberInfo.Name))
            {
                return new Attribute[0];
            }
            else
            {
                return mAttributesFromMemberName[memberInfo.Name].ToArray();
            }
        }

        #endregion Object[] GetCustomAttributes ( MemberInfo memberInfo )

        #region public Object[] GetCustomAttributes ( MemberInfo memberInfo, Type attributeType )

        /// <summary>
        /// IsAssignableFrom also accepts subclasses: asking for typeof(Attribute) returns every
        /// stored attribute of the member.
        /// </summary>
        public Object[] GetCustomAttributes(MemberInfo memberInfo, Type attributeType)
        {
            List<Attribute> results = new List<Attribute>();

            foreach (Attribute attribute in GetCustomAttributes(memberInfo))
            {
                if (attributeType.IsAssignableFrom(attribute.GetType()))
                {
                    results.Add(attribute);
                }
            }

            return results.ToArray();
        }

        #endregion Object[] GetCustomAttributes ( MemberInfo memberInfo, Type attributeType )

        #region public void AddCustomAttribute(IDynamicMember memberInfo, System.Attribute attribute)

        /// <summary>
        /// The member is cast, so it must be a MemberInfo. The attribute is appended without a
        /// duplicate check, without checking that the member is in this collection, and without a
        /// change notification.
        /// </summary>
        public void AddCustomAttribute(IDynamicMember memberInfo, System.Attribute attribute)
        {
            MemberInfo mi = (MemberInfo)memberInfo;

            if (mAttributesFromMemberName.ContainsKey(mi.Name))
            {
                mAttributesFromMemberName[mi.Name].Add(attribute);
            }
            else
            {
                this.mAttributesFromMemberName.Add(mi.Name, new List<Attribute>(new Attribute[] { attribute }));
            }
        }

        #endregion public void AddCustomAttribute(IDynamicMember memberInfo, System.Attribute attribute)

        #region public System.Reflection.MemberInfo[] GetMembers(System.Reflection.MemberTypes memberType)

        /// <summary>
        /// Walks mList in insertion order and keeps entries whose MemberType equals memberType
        /// exactly. A combined flags value such as MemberTypes.All therefore matches a member only
        /// if that member reports that exact value.
        /// </summary>
        public System.Reflection.MemberInfo[] GetMembers(System.Reflection.MemberTypes memberType)
        {
            ArrayList memberInfoList = new ArrayList();

            foreach (MemberInfo memberInfo in this)
            {
                if (memberInfo.MemberType == memberType)
                {
                    memberInfoList.Add(memberInfo);
                }
            }

            MemberInfo[] memberInfos = new MemberInfo[memberInfoList.Count];
            memberInfoList.CopyTo(memberInfos);

            return memberInfos;
        }

        #endregion public System.Reflection.MemberInfo[] GetMembers(System.Reflection.MemberTypes memberType)

        #region public System.Reflection.MethodInfo[] GetMethods()

        /// <summary>
        /// Returns methods in insertion order, including any non-dynamic MethodInfo that was stored
        /// through Add.
        /// </summary>
        public System.Reflection.MethodInfo[] GetMethods()
        {
            ArrayList memberInfoList = new ArrayList();

            foreach (MemberInfo memberInfo in this)
            {
                if (memberInfo.MemberType == MemberTypes.Method)
                {
                    memberInfoList.Add(memberInfo);
                }
            }

            MethodInfo[] memberInfos = new MethodInfo[memberInfoList.Count];
            memberInfoList.CopyTo(memberInfos);

            return memberInfos;
        }

        #endregion public System.Reflection.MethodInfo[] GetMethods()

        #region public DynamicMethodInfo GetMethod(String name)
        /// <summary>
        /// An exact name match wins. Otherwise the first method whose AliasName equals name is
        /// returned, in the Hashtable's enumeration order, which is not the insertion order.
        /// Example: with methods Run (alias Go) and Stop, GetMethod("Go") returns Run and
        /// GetMethod("Halt") returns null.
        /// </summary>
        public DynamicMethodInfo GetMethod(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            DynamicMethodInfo dmi =
            mMethodFromName[name] as DynamicMethodInfo;

            if (dmi != null)
            {
                return dmi;
            }

            // Check for alias names.
            foreach (DynamicMethodInfo curDmi in mMethodFromName.Values)
            {
                if (curDmi.AliasName == name)
                {
                    return curDmi;
                }
            }

            return null;
        }
        #endregion DynamicMethodInfo GetMethod(String name)

        #region public System.Reflection.PropertyInfo[] GetProperties()

        /// <summary>
        /// Properties in insertion order, taken from mList rather than from the name table.
        /// </summary>
        public System.Reflection.PropertyInfo[] GetProperties()
        {
            ArrayList memberInfoList = new ArrayList();

            foreach (MemberInfo memberInfo in this)
            {
                if (memberInfo.MemberType == MemberTypes.Property)
                {
                    memberInfoList.Add(memberInfo);
                }
            }

            PropertyInfo[] memberInfos = new PropertyInfo[memberInfoList.Count];
            memberInfoList.CopyTo(memberInfos);

            return memberInfos;
        }

        #endregion public System.Reflection.PropertyInfo[] GetProperties()

        #region public DynamicPropertyInfo GetProperty(String name)

        /// <summary>
        /// Exact name only, with no alias fallback; GetPropertyByAlias covers aliases. A null name
        /// throws ArgumentNullException and the empty string throws ApplicationException, which
        /// also affects callers such as UpdateProperties.
        /// </summary>
        public DynamicPropertyInfo GetProperty(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name == String.Empty)
            {
                throw new ApplicationException("Dynamic property name must be least one character long.");
            }

            DynamicPropertyInfo dpi = mPropertyFromName[name] as DynamicPropertyInfo;

            return dpi;
        }

        #endregion public DynamicPropertyInfo GetProperty(String name)

        #region public DynamicPropertyInfo GetPropertyByAlias(String alias)

        /// <summary>
        /// A linear scan that compares AliasName only, never Name. Both a null and an empty alias
        /// throw ArgumentNullException.
        /// </summary>
        public DynamicPropertyInfo GetPropertyByAlias(String alias)
        {
            if (String.IsNullOrEmpty(alias) == true)
            {
                throw new ArgumentNullException("alias");
            }

            foreach (DynamicPropertyInfo dpi in mPropertyFromName.Values)
            {
                if (dpi.AliasName == alias)
                {
                    return dpi;
                }
            }

            return null;
        }

        #endregion DynamicPropertyInfo GetPropertyByAlias(String name)

        #region public System.Reflection.EventInfo[] GetEvents()

        /// <summary>
        /// Events in insertion order, taken from mList.
        /// </summary>
        public System.Reflection.EventInfo[] GetEvents()
        {
            ArrayList memberInfoList = new ArrayList();

            foreach (MemberInfo memberInfo in this)
            {
                if (memberInfo.MemberType == MemberTypes.Event)
                {
                    memberInfoList.Add(memberInfo);
                }
            }

            EventInfo[] memberInfos = new EventInfo[memberInfoList.Count];
            memberInfoList.CopyTo(memberInfos);

            return memberInfos;
        }

        #endregion public System.Reflection.EventInfo[] GetEvents()

        #region public DynamicEventInfo GetEvent(String name)

        /// <summary>
        /// Like GetMethod: an exact name first, then the first alias match in Hashtable order, else
        /// null.
        /// </summary>
        public DynamicEventInfo GetEvent(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            DynamicEventInfo dei =
               mEventFromName[name] as DynamicEventInfo;

            if (dei != null)
            {
                return dei;
            }

            // Check for alias names.
            foreach (DynamicEventInfo curDei in mEventFromName.Values)
            {
                if (curDei.AliasName == name)
                {
                    return curDei;
                }
            }

            return null;
        }
        #endregion DynamicEventInfo GetEvent(String name)

        #region public System.Reflection.MemberInfo[] GetMembers()

        /// <summary>
        /// A snapshot copy in list order; later changes to the collection do not affect the
        /// returned array.
        /// </summary>
        public System.Reflection.MemberInfo[] GetMembers()
        {
            MemberInfo[] memberInfos = new MemberInfo[mList.Count];
            mList.CopyTo(memberInfos, 0);
            return memberInfos;
        }

        #endregion ReflectionUtils.MemberInfo[] GetMembers()

        #region  public MemberInfo[] GetMember(String name)

        /// <summary>
        /// Scans every kind, so a property, a method and an event sharing one name all come back.
        /// The == comparison is ordinal and case-sensitive.
        /// </summary>
        public System.Reflection.MemberInfo[] GetMember(String name)
        {
            ArrayList memberInfoList = new ArrayList();

            foreach (MemberInfo memberInfo in mList)
            {
                if (memberInfo.Name == name)
                {
                    memberInfoList.Add(memberInfo);
                }
            }

            MemberInfo[] memberInfos = new MemberInfo[memberInfoList.Count];
            memberInfoList.CopyTo(memberInfos);

            return memberInfos;
        }

        #endregion MemberInfo[] GetMember(String name)

        #region public MemberInfo[] GetMember(String name, MemberTypes memberType)

        /// <summary>
        /// Same scan as GetMember(name), also restricted to one exact member kind.
        /// </summary>
        public MemberInfo[] GetMember(String name, MemberTypes memberType)
        {
            ArrayList memberInfoList = new ArrayList();

            foreach (MemberInfo memberInfo in mList)
            {
                if (memberInfo.Name == name && memberInfo.MemberType == memberType)
                {
                    memberInfoList.Add(memberInfo);
                }
            }

            MemberInfo[] memberInfos = new MemberInfo[memberInfoList.Count];
            memberInfoList.CopyTo(memberInfos);

            return memberInfos;
        }

        #endregion MemberInfo[] GetMember(String name, MemberTypes memberType)

        #region IPostDeserialization Members

        /// <summary>
        /// The sender is used to resolve events when it is itself a member provider; otherwise this
        /// collection's provider is used.
        /// </summary>
        public void OnDeserializationComplete(object sender)
        {
            IDynamicMemberProvider provider;

            if (sender is IDynamicMemberProvider)
            {
                provider = (IDynamicMemberProvider)sender;
            }
            else
            {
                provider = mMemberProvider;
            }

            // Each stored event name is resolved through Reflector.GetDynamicEvent against the
            // chosen provider, and names that do not resolve are only traced. The initial
            // servicing event is always requested from this collection's own provider, which is
            // cast to IDynamicEventHandler once any event resolves, and the resolved event's
            // Source is passed along.
            foreach (string eventName in mEventFromName.Keys)
            {
                DynamicEventInfo info = Reflector.GetDynamicEvent(eventName, provider) as DynamicEventInfo;
                if (info == null)
                {
                    Diagnostic.TraceWarning("Could not resolve dynamic event named: " + eventName);
                    continue;
                }

                // The table is only read during this loop, so enumerating its keys directly is
                // allowed.
                Object servicingObject;
                EventInfo servicingEvent;
                ((IDynamicEventHandler)mMemberProvider).GetInitialServicingEvent(eventName, out servicingObject, out servicingEvent, info.Source);

                info.SetServicingEvent(servicingObject, servicingEvent);
            }
        }

        #endregion IPostDeserialization Members


        #region Private Member Attributes
        /// <summary>
        /// Assigned once by the constructor and never null afterwards.
        /// </summary>
        private IDynamicMemberProvider mMemberProvider;

        /// <summary>
        /// One name table per kind. The Hashtable indexer returns null for a missing key, which the
        /// as-casts throughout rely on to mean not found, while a null key throws
        /// ArgumentNullException.
        /// </summary>
        private Hashtable mPropertyFromName = new Hashtable();
        private Hashtable mMethodFromName = new Hashtable();
        private Hashtable mEventFromName = new Hashtable();

        /// <summary>
        /// Attribute lists keyed by plain member name and shared across member kinds.
        /// </summary>
        private Dictionary<string, List<Attribute>> mAttributesFromMemberName = new Dictionary<string, List<Attribute>>();

        /// <summary>
        /// The ordered store behind enumeration, indexing and Count. It holds every member,
        /// including kinds that have no name table.
        /// </summary>
        private ArrayList mList = new ArrayList();

        /// <summary>
        /// Filled by GetChangeService on the first successful lookup.
        /// </summary>
        private IMemberChangeService mMemberChangeService;
        #endregion

    }
}

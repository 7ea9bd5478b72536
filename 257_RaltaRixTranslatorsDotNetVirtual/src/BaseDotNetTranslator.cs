/*
 * Lets a remote broker read, write and call members of live .NET objects through reflection.
 * Objects travel as numeric handles that the broker maps to instances, and arguments and results
 * travel as Json.NET-serialized ObjectInfo and ReturnInfo records. Each public override first
 * resolves its target: an instance by handle, or a type by name through ResolveType. It then hands
 * off to a private worker that scores overloads, converts arguments with GetActualObject and
 * invokes. The worker wraps the result with GetReturnInfo, which registers reference results with
 * the broker under the calling control's id. Event subscriptions live as reference-counted
 * DynamicEventSink objects in one locked dictionary, keyed by control URI, handle and event name.
 * Many lookup and conversion failures come back as error ReturnInfo JSON, while missing handles
 * and blank names throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;
using System.Threading;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Utils.Extensions;
using RaltaRix.ComponentModel;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.TypeManagement;
using Torrovio.Interop;
using EventPrototype = RaltaRix.CrossPlatform.Prototypes.EventPrototypeSlim;
using MethodPrototype = RaltaRix.CrossPlatform.Prototypes.MethodPrototypeSlim;
using PropertyPrototype = RaltaRix.CrossPlatform.Prototypes.PropertyPrototypeSlim;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;  

namespace RaltaRix.Translators.DotNet.Virtual
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Abstract base for translators. Subclasses can hook argument conversion through
    /// TrySpecialConversion and return values through ConvertReturnValue. ISpecialMethods is
    /// implemented explicitly, so the IsOfType and GetRemoteType pseudo-methods are reachable only
    /// through TryInvokeSpecialMethod.
    /// </summary>
    public abstract class BaseDotNetTranslator : CVirtualControlTranslator, ISpecialMethods
    {
        #region Consts...

        /// <summary>
        /// InvokeMethod treats this name specially: lookup is redirected to IEnumerable, and a
        /// returned enumerator is forced to come back as a handle.
        /// </summary>
        private const string ENUMERATOR_METHOD = "GetEnumerator";
        /// <summary>
        /// These two pseudo-method names are answered by TryInvokeSpecialMethod, and only when the
        /// target type has no real method of that name scoring above zero.
        /// </summary>
        private const string GET_REMOTE_TYPE_METHOD = "GetRemoteType";
        private const string IS_OF_TYPE_METHOD = "IsOfType";

        #endregion

        #region Private member vars...

        // A dictionary of EventSink objects keyed on the event's name
        private readonly Dictionary<string, DynamicEventSink> mEventSinkFromKey = new Dictionary<string, DynamicEventSink>();

        #endregion

        #region Construction

        /// <summary>
        /// Protected contructor for the <see cref="BaseDotNetTranslator" />.
        /// </summary>
        /// <param name="virtualBroker">The currently executing CVirtualBroker.</param>
        /// <param name="invokeManagementService">A .NET remoting facade to the IInvokeManagementService.</param>
        protected BaseDotNetTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) :
            base(virtualBroker, invokeManagementService) { }
        
        #endregion
        #region Static Methods

        // Dictionary to speed up type resolution lookups.
        private static readonly ReaderWriterLockSlim mTypeDictionaryLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Shared by every translator instance and guarded by mTypeDictionaryLock. It maps the
        /// trimmed requested name, assembly part included, to the type found by the assembly scan.
        /// Hits from Type.GetType or the built-in helper are not stored here, and failed lookups
        /// are not cached, so an unknown name is rescanned on every call.
        /// </summary>
        private static readonly Dictionary<string, Type> mTypeDictionary = new Dictionary<string, Type>();

        /// <summary>
        /// Resolves a name in up to three stages: Type.GetType, possibly with the assembly part
        /// rewritten to a loaded assembly's full name; then the built-in type helper; then a cached
        /// scan of the loaded assemblies. A null or whitespace name yields null, or an
        /// ApplicationException when throwError is true.
        /// </summary>
        public static Type ResolveType(string typeName, bool throwError)
        {
            // Trimming first means ' System.Int32 ' and 'System.Int32' share one cache entry and
            // the same lookups.
            Type type = null;
            if (typeName != null)
                typeName = typeName.Trim();

            // Every stage below runs only for a non-blank name; a blank one goes straight to the
            // throw-or-null check at the end.
            if (!string.IsNullOrEmpty(typeName))
            {
                string workingTypeName = typeName;

                // Parse out the originating assembly name (if present).
                string origTypeName, origAsmName;
                // Splits the name into a type part and an assembly part. The assembly part drives
                // both the exact-name rewrite and the scan filter below.
                TypeResolutionHelper.SplitTypeResolutionFriendlyName(typeName, out origTypeName, out origAsmName);

                // Starts empty so the scan can tell whether the assembly list was already fetched
                // by the exact-name step.
                Assembly[] assemblies = new Assembly[0];
                // The name is rebuilt only when both parts are present. The loaded assemblies are
                // then compared by simple name, and the array is kept for reuse by the scan.
                if (!string.IsNullOrEmpty(origAsmName) && !string.IsNullOrEmpty(origTypeName))
                {
                    // Try to get an assembly with the exact same name.
                    assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (Assembly asm in assemblies)
                        if (asm.GetName().Name == origAsmName)
                        {
                            // For example, type part 'A.B' with assembly part 'Lib' becomes 'A.B,
                            // ' followed by the full display name of the loaded 'Lib' assembly,
                            // version and culture included. Type.GetType can then bind to the copy
                            // already in the domain.
                            workingTypeName = origTypeName + ", " + asm.GetName().FullName;
                            break;
                        }
                }

                // Try the native 'GetType()' first.
                type = Type.GetType(workingTypeName);
                if (type != null)
                    return type;

                // Is this a built-in type like 'System.Int32' or 'System.String'
                type = BuiltinTypeHelper.GetBuiltinType(typeName);
                // Checked only after Type.GetType fails; neither this result nor the previous one
                // is put in the cache.
                if (type != null)
                    return type;

                // Cache the types we find in a local dictionary...
                mTypeDictionaryLock.EnterUpgradeableReadLock();
                // Only one thread at a time may hold the upgradeable read lock. Concurrent cache
                // misses are therefore serialized here, while plain readers of the lock are not
                // blocked.
                try
                {
                    // The key is the whole trimmed name as received. The same type asked for with
                    // and without an assembly part therefore occupies two entries.
                    if (!mTypeDictionary.TryGetValue(typeName, out type))
                    {
                        // Upgrading to the write lock while holding the upgradeable lock is the
                        // sequence ReaderWriterLockSlim allows. The finally blocks release the
                        // write lock before the upgradeable one, in reverse order of entry.
                        mTypeDictionaryLock.EnterWriteLock();
                        try
                        {
                            // Search all the assemblies looking for this type.
                            assemblies = assemblies.Length > 0 ? assemblies : AppDomain.CurrentDomain.GetAssemblies();
                            foreach (Assembly assm in assemblies)
                            {
                                // With no assembly part, every assembly is tried in load order and
                                // the first hit wins. With an assembly part, only assemblies with
                                // that simple name are searched.
                                if (string.IsNullOrEmpty(origAsmName) || assm.GetName().Name == origAsmName)
                                {
                                    // Assembly.GetType takes the bare type part, because the
                                    // assembly is already chosen by the loop.
                                    type = assm.GetType(origTypeName);
                                    if (type != null || !string.IsNullOrEmpty(origAsmName)) // If this type came from a specific assembly, don't search other assemblies in case there's a type with that same type name in different assemblies
                                        break;
                                } // Else skip the assembly because it's not the assembly that the type came from originally.
                            }

                            if (type != null && !mTypeDictionary.ContainsKey(typeName)) // Maybe someone else added it while we were waiting for lock
                                mTypeDictionary.Add(typeName, type);
                        }
                        finally
                        {
                            mTypeDictionaryLock.ExitWriteLock();
                        }
                    }
                }
                finally
                {
                    mTypeDictionaryLock.ExitUpgradeableReadLock();
                }
            }
            
            // Reached both for a blank name and when every stage failed.
            if (type == null && throwError)
                throw new ApplicationException("Unable to resolve type: '" + typeName + "'");

            return type;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a serialized list of MemberPrototype objects for the associated type
        /// </summary>
        /// <param name="o">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="properties">Should properties be returned in the list</param>
        /// <param name="methods">Should methods be returned in the list</param>
        /// <param name="events">Should events be returned in the list</param>
        /// <returns>JSON serialized MemberPrototypes.</returns>
        public override string GetMembersJson(ref ObjectUri o, bool properties, bool methods, bool events)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(GetMembersJson)}() ENTER - ObjectUri: {o}");
            
            // The prototype describes the runtime type of the live object, which may be more
            // derived than any type the caller declared.
            object instance = Broker.GetObjectFromId(o.Id);
            if (instance == null)
                throw new ArgumentNullException("o");
            
            TypePrototypeSlim proto = new TypePrototypeSlim(instance.GetType());

            return JsonConvert.SerializeObject(proto);
        }

        /// <summary>
        /// Gets a serialized list of MemberPrototype objects for the associated type
        /// </summary>
        /// <param name="o">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="typeName">Name of type returned by GetNativeType method on the other side.</param>
        /// <param name="properties">Should properties be returned in the list</param>
        /// <param name="methods">Should methods be returned in the list</param>
        /// <param name="events">Should events be returned in the list</param>
        /// <returns>JSON serialized MemberPrototypes.</returns>
        public override string GetMembersJsonByType(ref ObjectUri o, string typeName, bool properties, bool methods, bool events)
        {
            // Checked before tracing, so a blank name throws without a log entry.
            if (string.IsNullOrEmpty(typeName))
                throw new ArgumentNullException("typeName");
            
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(GetMembersJsonByType)}() ENTER - ObjectUri: {o} typeName: {typeName}");

            // With throwError true, an unknown name surfaces as an ApplicationException rather
            // than as an error ReturnInfo.
            Type type = ResolveType(typeName, true);
            
            TypePrototypeSlim proto = new TypePrototypeSlim(type);
            
            return JsonConvert.SerializeObject(proto);
        }

        // Returns the Type Name of the referenced object in the foreign platform.
        public override string GetNativeType(ref ObjectUri o)
        {
            object obj = Broker.GetObjectFromId(o.Id);
            if (obj == null)
                throw new ArgumentNullException("o");

            // The friendly-name form is what later reaches GetMembersJsonByType and the static
            // member calls as typeName. There ResolveType splits it back into its type and
            // assembly parts.
            return obj.GetType().GetTypeResolutionFriendlyName();
        }


        // Returns the Version of the referenced object in the foreign platform.
        public override string GetNativeVersion(ref ObjectUri o)
        {
            object obj = Broker.GetObjectFromId(o.Id);
            if (obj == null)
                throw new ArgumentNullException("o");
            return TypeHelper.GetVersion(obj);
        }



        public override void SubscribeToEvent(ref ObjectUri o, ulong handle, string eventName)
        {
            // The handle identifies the object that raises the event. The URI identifies the
            // virtual control and becomes part of the sink key with the handle.
            object obj = Broker.GetObjectFromId(Convert.ToUInt64(handle));
            if (obj == null)
                throw new ApplicationException("Could not get reference to complex Object");

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(SubscribeToEvent)}() Event: {eventName} ObjectUri: {o} Handle: {handle}");

            // Repeated subscriptions for the same control, handle and event reuse one sink and
            // only raise its reference count.
            AddEventSink(o, eventName, obj, handle);
        }
              
        public override void UnsubscribeFromEvent(ref ObjectUri o, ulong handle, string eventName)
        {
            // The object must still resolve even though removal works by key alone. A handle the
            // broker no longer knows throws here, before any sink is decremented.
            object obj = Broker.GetObjectFromId(handle);
            if (obj == null)
                throw new ApplicationException("Could not get reference to complex Object");
            
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(UnsubscribeFromEvent)}() Event: {eventName} ObjectUri: {o} Handle: {handle}");
            
            RemoveEventSink(o, eventName, handle);
        }
        
        /// <summary>
        /// Removes reference to object in the host from the list of referenced objects in the host.
        /// </summary>
        /// <param name="o">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="handle">Reference to the complex object.</param>
        public override void DereferenceObject(ref ObjectUri o, ulong handle)
        {
            // Releases this control's hold on the handle in the broker. Event sinks whose keys
            // contain the handle are not touched here.
            Broker.DereferenceObject(o.Id, handle);
        }

        /// <summary>
        /// Gets a value of the specified property from the underlying object.
        /// </summary>
        /// <param name="uri">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="handle">Reference to the complex object.</param>
        /// <param name="propertyName">Name of the property to get.</param>
        /// <returns>ReturnInfo containing serialized Object of the value.</returns>
        public override string GetProperty(ref ObjectUri uri, ulong handle, string propertyName)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(GetProperty)}() ENTER - Property: {propertyName} ObjectUri: {uri} Handle: {handle}");
            
            object obj = Broker.GetObjectFromId(Convert.ToUInt64(handle));
            if (obj == null)
                throw new ApplicationException("Could not get reference to complex Object");

            // Lookup uses the runtime type, so members declared on a derived class are reachable
            // even when the caller only knows a base type.
            return GetProperty(uri, obj, obj.GetType(), propertyName, false);
        }

        /// <summary>
        /// Gets a value of the specified static property from the underlying object.
        /// </summary>
        /// <param name="uri">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="typeName">Name of type containing static property returned by GetMembersJsonByType()</param>
        /// <param name="propertyName">Name of the property to get.</param>
        /// <returns>ReturnInfo containing serialized Object of the value.</returns>
        public override string GetStaticProperty(ref ObjectUri uri, string typeName, string propertyName)
        {
            if (string.IsNullOrEmpty(typeName))
                throw new ArgumentNullException("typeName");
            
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(GetStaticProperty)}() ENTER - Property: {propertyName} TypeName: {typeName} ObjectUri: {uri}");
            
            Type type = ResolveType(typeName, true);
            // The target is null and isStatic is true. The static binding flags select static
            // members, and reflection reads them without an instance.
            return GetProperty(uri, null, type, propertyName, true);
        }

        /// <summary>
        /// Sets a value of the specified property for the underlying object.
        /// </summary>
        /// <param name="uri">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="handle">Reference to the complex object.</param>
        /// <param name="propertyName">Name of the property to get.</param>
        /// <param name="valueJson">JSON serialized object for the new value</param>
        /// <returns>ReturnInfo containing serialized Object of the result</returns>
        public override string SetProperty(ref ObjectUri uri, ulong handle, string propertyName, string valueJson)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(SetProperty)}() ENTER - Property: {propertyName} ObjectUri: {uri} Handle: {handle}");
            
            object obj = Broker.GetObjectFromId(handle);
            if (obj == null)
               throw new ApplicationException("Could not get reference to complex Object");

            // Passes the runtime type and the instance; the private overload picks the property or
            // field and converts valueJson to its declared type.
            return SetProperty(obj, obj.GetType(), propertyName, valueJson, false);
        }

        /// <summary>
        /// Sets a value of the specified static property for the underlying object.
        /// </summary>
        /// <param name="uri">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="typeName">Name of type containing static property returned by GetMembersJsonByType()</param>
        /// <param name="propertyName">Name of the property to set.</param>
        /// <param name="valueJson">JSON serialized object for the new value</param>
        /// <returns>ReturnInfo containing serialized Object of the result</returns>
        public override string SetStaticProperty(ref ObjectUri uri, string typeName, string propertyName, string valueJson)
        {
            if (string.IsNullOrEmpty(typeName))
                throw new ArgumentNullException("typeName");

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(SetProperty)}() ENTER - Property: {propertyName} Type: {typeName} ObjectUri: {uri}");

            Type type = ResolveType(typeName, true);
            // Static assignment: a null target plus static binding flags, with the same
            // property-then-field search as instance assignment.
            return SetProperty(null, type, propertyName, valueJson, true);
        }

        /// <summary>
        /// Invokes the specified method on the underlying object.
        /// </summary>
        /// <param name="uri">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="handle">Reference to the complex object.</param>
        /// <param name="methodName">Name of the method to get.</param>
        /// <param name="paramsJson">JSON serialized list of ObjectInfo objects representing the method parameters.</param>
        /// <returns>ReturnInfo containing serialized Object of the method's return value.</returns>
        public override string InvokeMethod(ref ObjectUri uri, ulong handle, string methodName, string paramsJson)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(InvokeMethod)}() ENTER - Method: {methodName} ObjectUri: {uri} Handle: {handle}");
            
            object obj = Broker.GetObjectFromId(handle);
            if (obj == null)
                throw new ApplicationException("Could not get reference to complex Object");

            // The private overload scores overloads on the runtime type and falls back to the
            // pseudo-methods when none fits.
            return InvokeMethod(uri, obj, obj.GetType(), methodName, paramsJson, false);
        }

        /// <summary>
        /// Invokes the specified static method on a type in the underlying object model.
        /// </summary>
        /// <param name="uri">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="typeName">Name of type containing static method returned by GetMembersJsonByType()</param>
        /// <param name="methodName">Name of the method to get.</param>
        /// <param name="paramsJson">JSON serialized list of ObjectInfo objects representing the method parameters.</param>
        /// <returns>ReturnInfo containing serialized Object of the result</returns>
        public override string InvokeStaticMethod(ref ObjectUri uri, string typeName, string methodName, string paramsJson)
        {
            if (string.IsNullOrEmpty(typeName))
                throw new ArgumentNullException("typeName");
            
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(InvokeStaticMethod)}() ENTER - Method: {methodName} TypeName: {typeName} ObjectUri: {uri}");
            
            Type type = ResolveType(typeName, true);
            // Same path as instance calls with a null target. The GetEnumerator retargeting never
            // applies here, because it requires a non-null IEnumerable instance.
            return InvokeMethod(uri, null, type, methodName, paramsJson, true);
        }

        /// <summary>
        /// Create an instance of the given type in the underlying object model and assign to the passed in ObjectUri.
        /// </summary>
        /// <param name="o">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="typeName">Name of type returned by GetNativeType method on the other side.</param>
        /// <param name="paramsJson">JSON list of ObjectInfo objects representing constructor params.</param>
        /// <returns>ReturnInfo containing serialized Object of the new instance</returns>
        public override string CreateRemoteInstance(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string typeName,
                                                    string paramsJson)
        {
            if (string.IsNullOrEmpty(typeName))
                throw new ArgumentNullException("typeName");
            
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(CreateRemoteInstance)}() ENTER - Method: {typeName} ObjectUri: {o}");
            
            Type type = ResolveType(typeName, true);
            // A null, empty or JSON-null payload means an empty argument list, which matches only
            // a parameterless constructor.
            IList<ObjectInfo> paramObjectInfos = DeserializeParams(paramsJson);
            double score;
            // Takes the public instance constructor with the highest average parameter score. If
            // every candidate scores zero the result is null, for example three arguments against
            // constructors taking none or two.
            ConstructorInfo constructorInfo = GetBestConstructor(type, paramObjectInfos, out score);
            if (constructorInfo == null)
                return CreateMissingMemberError(type.FullName, "Constructor", MemberTypes.Method);

            string errorJson;
            object[] paramValues;
            // Arguments are converted against the chosen constructor's own parameter types. The
            // first failure returns its error JSON and nothing is constructed.
            if (!ConvertParamObjectInfos(paramObjectInfos, constructorInfo.GetParameters(), out paramValues, out errorJson))
                return errorJson;

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(CreateRemoteInstance)}() Creating Instance - ObjectUri: {o}");
            
            // Exceptions thrown by the constructor are not caught here; reflection delivers them
            // wrapped in TargetInvocationException.
            var obj = constructorInfo.Invoke(paramValues);

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(CreateRemoteInstance)}() Created Instance - ObjectUri: {o}");

            // forceComplex true registers the new instance with the broker under this control's id
            // and marks it as a reference. This holds even for a type that would otherwise be sent
            // by value, so the caller always gets a handle back.
            ReturnInfo returnInfo = GetReturnInfo(obj, o.Id, type, true);
            return JsonConvert.SerializeObject(returnInfo);
        }

        /// <summary>
        /// Gets a value from a complex object's indexer.
        /// </summary>
        /// <param name="o">The <see cref="ObjectUri"/> that references the object.</param>
        /// <param name="handle">Reference to the complex object.</param>
        /// <param name="paramsJson">JSON list of ObjectInfo objects representing the indexer params.</param>
        /// <returns>ReturnInfo containing serialized Object of the value</returns>
        public override string GetIndexValue(ref ObjectUri o, ulong handle, string paramsJson)
        {
            object obj = Broker.GetObjectFromId(handle);
            if (obj == null)
                throw new ApplicationException("Could not get reference to complex Object");

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                $"{nameof(BaseDotNetTranslator)}.{nameof(GetIndexValue)}() ENTER - ObjectUri: {o} Handle: {handle}");
            
            IList<ObjectInfo> paramObjectInfos = DeserializeParams(paramsJson);
            // Only public instance properties with as many index parameters as arguments are
            // candidates. An empty argument list throws ArgumentException inside
            // GetIndexerProperty, and that exception is not caught here.
            PropertyInfo indexerPropInfo = GetIndexerProperty(obj, paramObjectInfos);
            if (indexerPropInfo == null)
                return CreateNoIndexerError(obj.GetType().FullName);
            
            ParameterInfo[] indexParamInfos = indexerPropInfo.GetIndexParameters();
            string errorJson;
            object[] paramValues;
            // Index arguments are converted against the indexer's declared index parameter types,
            // the same way as method arguments.
            if (!ConvertParamObjectInfos(paramObjectInfos, indexParamInfos, out paramValues, out errorJson))
                return errorJson;
            
            object indexValue;
            try
            {

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"{nameof(BaseDotNetTranslator)}.{nameof(GetIndexValue)}() ENTER - Getting Indexer Value - ObjectUri: {o} Handle: {handle}");
                indexValue = indexerPropInfo.GetValue(obj, paramValues);
                
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"{nameof(BaseDotNetTranslator)}.{nameof(GetIndexValue)}() EXIT - Got Indexer Value - ObjectUri: {o} Handle: {handle}");
            }
            catch (TargetInvocationException tie)
            {
                // An out-of-range index, such as item 5 of a three-element list, becomes an
                // ArgumentOutOfRange status with the inner message. Any other failure inside the
                // getter is rethrown unchanged.
                if (tie.InnerException is ArgumentOutOfRangeException)
                    return CreateError(ResultStatus.ArgumentOutOfRange, tie.InnerException.Message);
                throw;
            }

            // The declared indexer type, not the runtime type of the value, goes into the return
            // info as the return type.
            return GetReturnInfoJson(indexValue, o.Id, indexerPropInfo.PropertyType);
        }
        #endregion

        #region ISpecialMethods Members
        /// <summary>
        /// Backs the IsOfType pseudo-method. IsInstanceOfType yields false for a null instance
        /// rather than throwing, so a static call simply answers false.
        /// </summary>
        bool ISpecialMethods.TryIsOfType(object instance, ObjectInfo typeNameObjectInfo, out object result, out string errorJson)
        {
            if (typeNameObjectInfo == null)
                throw new ArgumentNullException("typeNameObjectInfo");

            errorJson = string.Empty;
            // The single argument is materialized as a string, so the type name can be sent like
            // any other parameter value.
            string typeName = (string)ObjectInfoHelper.ConvertToActualObject(typeNameObjectInfo, typeof(string));
            // throwError is false here, so an unknown name becomes a TypeResolutionError result
            // and the method returns false instead of throwing.
            Type t = ResolveType(typeName, false);
            if (t != null)
            {
                result = t.IsInstanceOfType(instance);
                return true;
            }
            else
            {
                result = false;
                errorJson = CreateTypeResolutionError(typeName);
                return false;
            }
        }

        /// <summary>
        /// Backs GetRemoteType with one argument. The resolved System.Type object itself becomes
        /// the result and is wrapped later like any other return value.
        /// </summary>
        bool ISpecialMethods.TryGetTypeByName(ObjectInfo typeNameObjectInfo, out object result, out string errorJson)
        {
            if (typeNameObjectInfo == null)
                throw new ArgumentNullException("typeNameObjectInfo");

            errorJson = string.Empty;
            string typeName = (string)ObjectInfoHelper.ConvertToActualObject(typeNameObjectInfo, typeof(string));
            result = ResolveType(typeName, false);
            if (result == null)
                errorJson = CreateTypeResolutionError(typeName);
            return (result != null);
        }

        /// <summary>
        /// Backs GetRemoteType with no arguments. A static call passes a null instance and
        /// therefore throws here.
        /// </summary>
        bool ISpecialMethods.TryGetTypeOfObject(object instance, out object result, out string errorJson)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            errorJson = string.Empty;
            // The runtime type is returned; TryInvokeSpecialMethod declares System.Type as the
            // return type for GetRemoteType.
            result = instance.GetType();
            return true;
        }
        #endregion

        /// <summary>
        /// Turns one ObjectInfo into a value for a parameter, property or field, in a fixed order.
        /// First, references are fetched from the broker and returned unconverted. Next, a missing
        /// destination type is taken from the ObjectInfo's own type name. Then the subclass hook
        /// gets a chance. Last, the helper materializes the payload and ConvertHelper coerces it to
        /// the destination type. On lookup or conversion failure it returns false, with errorInfo
        /// holding error JSON.
        /// </summary>
        protected bool GetActualObject(ObjectInfo objectInfo, Type destinationType, out object value, out string errorInfo)
        {
            value = null;
            errorInfo = string.Empty;

            // Complex object case
            if (objectInfo.IsReference)
            {
                // A reference is passed through without conversion, so a type mismatch surfaces
                // only when reflection later invokes or assigns with it.
                value = Broker.GetObjectFromId(objectInfo.Handle);
                if (value == null)
                {
                    // A stale or never-issued handle yields a RefNotFound error that names the
                    // handle.
                    errorInfo = CreateRefNotFoundError(objectInfo.Handle);
                    return false;
                }
                else
                    return true;
            }

            // Given a type name but no destination type...
            if (destinationType == null && !string.IsNullOrEmpty(objectInfo.TypeName))
            {
                // This fallback applies only when no destination type was given, for example from
                // callers that pass null.
                destinationType = ResolveType(objectInfo.TypeName, false);
                if (destinationType == null)
                {
                    errorInfo = CreateTypeResolutionError(objectInfo.TypeName);
                    return false;
                }
            }
            
            // The subclass hook runs before the generic conversion, so it can claim payloads the
            // helper would otherwise convert differently.
            if (TrySpecialConversion(objectInfo, destinationType, out value))
                return true;
            
            object actualObj = ObjectInfoHelper.ConvertToActualObject(objectInfo, destinationType);
            
            // No need to convert if we don't know the destination type
            if (actualObj == null || destinationType == null)
            {
                // With no destination type, or with a null result, the helper's output is used as
                // is, without the ConvertHelper step.
                value = actualObj;
                return true;
            }
            
            try
            {
                value = ConvertHelper.ConvertTo(actualObj, destinationType, true);
                return true;
            }
            catch (Exception)
            {
                // Any exception from ConvertTo becomes a ConversionError naming both types, for
                // example System.String to System.Int32 for text that is not a number.
                errorInfo = CreateTypeConversionError(actualObj.GetType().FullName, destinationType.FullName);
                return false;
            }
        }

        /// <summary>
        /// The default declines every value. An override that returns true supplies convertedValue
        /// and skips both ObjectInfoHelper and ConvertHelper.
        /// </summary>
        protected virtual bool TrySpecialConversion(ObjectInfo objectInfo, Type destinationType, out object convertedValue)
        {
            convertedValue = null;
            return false;
        }
        
        /// <summary>
        /// Applies the ConvertReturnValue hook, then builds the ObjectInfo, which registers
        /// references with the broker. If the helper left TypeName unset, the declared return
        /// type's full name is used instead, and the status is always Success.
        /// </summary>
        protected ReturnInfo GetReturnInfo(object returnValue, ulong controlId, Type returnType, bool forceComplex = false)
        {
            returnValue = ConvertReturnValue(returnValue);
            
            ObjectInfo info = CreateObjectInfo(returnType, returnValue, controlId, forceComplex);
            if (string.IsNullOrEmpty(info.TypeName))
                info.TypeName = returnType.FullName;
            
            ReturnInfo retinfo = new ReturnInfo();
            retinfo.ObjectInfo = info;
            retinfo.Status = ResultStatus.Success;
            return retinfo;
        }

        /// <summary>
        /// The default returns the value unchanged. Subclasses can swap a return value before it is
        /// classified as a by-value object or a reference.
        /// </summary>
        protected virtual object ConvertReturnValue(object returnValue)
        {
            return returnValue;
        }
                
        protected string GetReturnInfoJson(object returnValue, ulong controlId, Type returnType, bool forceComplex = false)
        {
            ReturnInfo retinfo = GetReturnInfo(returnValue, controlId, returnType, forceComplex);
            return JsonConvert.SerializeObject(retinfo);
        }

        /// <summary>
        /// A bare Success status with no ObjectInfo, returned after property and field assignments.
        /// </summary>
        protected string CreateSuccessReturnValue()
        {
            ReturnInfo retinfo = new ReturnInfo();
            retinfo.Status = ResultStatus.Success;
            return JsonConvert.SerializeObject(retinfo);
        }
        
        /// <summary>
        /// Every error result shares this shape: a status plus a message, serialized with no
        /// ObjectInfo.
        /// </summary>
        protected string CreateError(ResultStatus status, string errorMessage)
        {
            ReturnInfo retinfo = new ReturnInfo() { Status = status, ErrorMessage = errorMessage };
            return JsonConvert.SerializeObject(retinfo);
        }
        
        protected string CreateMissingMemberError(string className, string memberName, MemberTypes memberType)
        {
            string errorMessage = $"Unable to find {memberType} named '{memberName}' on class: '{className}";
            return CreateError(ResultStatus.MemberNotFound, errorMessage);
        }

        protected string CreateNoIndexerError(string className)
        {
            string errorMessage = "Type: '" + className + "' does not contain an indexer property.";
            return CreateError(ResultStatus.IndexerNotFound, errorMessage);
        }

        protected string CreateTypeConversionError(string sourceTypeName, string targetTypeName)
        {
            string errorMessage = $"Unable to convert object of type: '{sourceTypeName}' to type '{targetTypeName}'";
            return CreateError(ResultStatus.ConversionError, errorMessage);
        }
        
        protected string CreateRefNotFoundError(ulong handle)
        {
            string errorMessage = "Unable to find object with handle: " + handle.ToString();
            return CreateError(ResultStatus.RefNotFound, errorMessage);
        }

        protected string CreateTypeResolutionError(string typeName)
        {
            // Includes the entry assembly's file location, so the message shows which application
            // could not resolve the name.
            string errorMessage =
                $"Unable to resolve type: '{typeName}' in application: '{System.Reflection.Assembly.GetEntryAssembly().Location}'";
            return CreateError(ResultStatus.TypeResolutionError, errorMessage);
        }

        /// <summary>
        /// When the value is non-null and either the helper classified it as a reference or
        /// forceComplex is set, three things happen. The value gets a broker id, that id is
        /// referenced under controlId, and IsEnumerable is set. Null values never get a handle,
        /// even with forceComplex.
        /// </summary>
        internal ObjectInfo CreateObjectInfo(Type instanceType, object value, ulong controlId, bool forceComplex = false)
        {
            if (instanceType == null)
                throw new ArgumentNullException("instanceType");

            ObjectInfo info = ObjectInfoHelper.CreateObjectInfo(value, instanceType);
            if (value != null)
            {
                if (forceComplex || info.IsReference)
                {
                    ulong handle = Broker.GetObjectId(value);
                    Broker.ReferenceObject(controlId, handle);
                    info.Handle = handle;
                    // This tests the declared type, not the value. A value returned through a
                    // declared object type therefore reports false even when the value itself is
                    // enumerable.
                    info.IsEnumerable = typeof(IEnumerable).IsAssignableFrom(instanceType);
                    
                    if (forceComplex)
                        info.IsReference = true;
                }
            }
            return info;
        }

        /// <summary>
        /// Sinks are shared per key. The first subscription creates the sink from the translator,
        /// control URI, handle, event name and instance, and every call, the first included, adds
        /// one reference. Example: two subscriptions to the same event leave RefCount at 2.
        /// </summary>
        private void AddEventSink(ObjectUri virtualControlUri, string eventName, Object instance, ulong objectHandle)
        {
            string sinkKey = GetEventSinkKey(virtualControlUri, eventName, objectHandle);
            // Locking the dictionary itself serializes subscribe, unsubscribe and bulk cleanup
            // against each other.
            lock (mEventSinkFromKey)
            {
                DynamicEventSink sink;
                if (!mEventSinkFromKey.TryGetValue(sinkKey, out sink))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                        $"{nameof(BaseDotNetTranslator)}.{nameof(AddEventSink)}: Create new sink for key:{sinkKey} and control ID:{virtualControlUri.Id}");
                    sink = new DynamicEventSink(this, virtualControlUri, objectHandle, eventName, instance);
                    mEventSinkFromKey.Add(sinkKey, sink);
                }
                sink.AddReference();
            }
        }

        /// <summary>
        /// Decrements the matching sink and stops and removes it only when its count reaches zero.
        /// An unknown key is ignored, so extra unsubscribes change nothing.
        /// </summary>
        private void RemoveEventSink(ObjectUri virtualControlUri, string eventName, ulong objectHandle)
        {
            string sinkKey = GetEventSinkKey(virtualControlUri, eventName, objectHandle);
            lock (mEventSinkFromKey)
            {
                DynamicEventSink sink;
                if (mEventSinkFromKey.TryGetValue(sinkKey, out sink))
                {
                    sink.RemoveReference();

                    if (sink.RefCount == 0)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                            $"{nameof(BaseDotNetTranslator)}.{nameof(RemoveEventSink)}: Stop listening for event:{eventName}");
                        sink.StopListening();

                        // The sink leaves the dictionary only once it no longer listens.
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                            $"{nameof(BaseDotNetTranslator)}.{nameof(RemoveEventSink)}: Remove sink with key:{sinkKey} and control ID:{virtualControlUri.Id}");
                        mEventSinkFromKey.Remove(sinkKey);
                    }
                }
            }
        }

        /// <summary>
        /// Gets rid of event sinks that reference an object.
        /// This prevents memory leaks, and the host app from holding on to objects after Scout is closed.
        /// </summary>
        /// <param name="o">Object to check</param>
        protected void RemoveAllSinks(object o)
        {
            // The broker supplies the object's id. Sinks created for that handle contain '|id|' in
            // their key, because GetEventSinkKey puts the handle between two bars.
            ulong id = Broker.GetIdFromObject(o);
            
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                $"{nameof(BaseDotNetTranslator)}.{nameof(RemoveAllSinks)}: Clean up object ID {id}");
            // The bars on both sides keep id 12 from matching a key whose handle is 123.
            string lookFor = $"|{id}|";
            lock (mEventSinkFromKey)
            {
                // Keys are collected first, because removing entries from a Dictionary while
                // enumerating it throws InvalidOperationException.
                var sinksToRemove = new List<string>();

                // Find the sinks referencing the object
                foreach (KeyValuePair<string, DynamicEventSink> item in mEventSinkFromKey)
                {
                    if (item.Key.Contains(lookFor))
                        sinksToRemove.Add(item.Key);
                }
                
                // Nothing to do here
                if (sinksToRemove.Count == 0)
                    return;

                // Stop each of these sinks so we don't hold in to references
                foreach (string sinkKey in sinksToRemove)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                        $"{nameof(BaseDotNetTranslator)}.{nameof(RemoveAllSinks)}: Clean up sink for {sinkKey}");
                    // These sinks are stopped whatever their reference count, unlike in
                    // RemoveEventSink.
                    mEventSinkFromKey[sinkKey].StopListening();
                    mEventSinkFromKey.Remove(sinkKey);
                }
            }
        }

        /// <summary>
        /// Format: control URI text, handle and event name joined by bars. RemoveAllSinks relies on
        /// the handle sitting between two bars.
        /// </summary>
        private string GetEventSinkKey(ObjectUri o, string eventName, ulong handle)
        {
            return $"{o}|{handle}|{eventName}";
        }
        
        /// <summary>
        /// Scores every method with the given name under the static or instance flags, non-public
        /// ones included. It keeps the first method with a strictly higher score, so ties go to the
        /// earlier method in reflection order. If all score zero it returns null, and InvokeMethod
        /// then tries the pseudo-methods.
        /// </summary>
        private MethodInfo GetBestMethod(Type type, string methodName, IList<ObjectInfo> paramObjectInfos, bool isStatic, out double score)
        {
            MethodInfo bestMethodInfo = null;
            score = 0;
            MethodInfo[] methodInfos = type.GetMethods(GetBindingFlags(isStatic));
            foreach (MethodInfo methodInfo in methodInfos)
            {
                if (methodInfo.Name != methodName)
                    continue;
                
                double curScore = GetParamMatchScore(paramObjectInfos, methodInfo.GetParameters());
                if (curScore > score)
                {
                    score = curScore;
                    bestMethodInfo = methodInfo;
                }
            }
            
            return bestMethodInfo;
        }

        private ConstructorInfo GetBestConstructor(Type type, IList<ObjectInfo> paramObjectInfos, out double score)
        {
            ConstructorInfo bestConstructorInfo = null;
            score = 0;
            // Only public constructors are candidates, unlike method, property and field lookup,
            // which also include non-public members.
            ConstructorInfo[] constructorInfos = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            foreach (ConstructorInfo constructorInfo in constructorInfos)
            {
                double curScore = GetParamMatchScore(paramObjectInfos, constructorInfo.GetParameters());
                if (curScore > score)
                {
                    score = curScore;
                    bestConstructorInfo = constructorInfo;
                }
            }

            return bestConstructorInfo;
        }

        /// <summary>
        /// Averages per-parameter scores: 1 for an assignable type, 0.5 for a convertible type or a
        /// null that fits. A zero anywhere rejects the candidate. Example: an exact and a
        /// convertible argument score (1 + 0.5) / 2 = 0.75, beating an overload that needs two
        /// conversions at 0.5.
        /// </summary>
        private double GetParamMatchScore(IList<ObjectInfo> paramObjectInfos, ParameterInfo[] paramInfos)
        {
            // Different number means it's not a match
            if (paramObjectInfos.Count != paramInfos.Length)
                return 0;
            
            // Nothing to match, but we have a match!
            if (paramInfos.Length == 0)
                return 1;
            
            double accumScore = 0;
            for (int ndx = 0; ndx < paramInfos.Length; ndx++)
            {
                ObjectInfo objectInfo = paramObjectInfos[ndx];
                ParameterInfo paramInfo = paramInfos[ndx];
                
                double paramScore = GetAssignableScore(objectInfo, paramInfo);
                // One unusable argument disqualifies the candidate outright; averaging alone could
                // otherwise let a perfect argument outweigh an impossible one.
                if (paramScore <= 0)
                    return 0;
                
                accumScore += paramScore;
            }
            return accumScore / paramInfos.Length; // Average score for each param.
        }

        /// <summary>
        /// Scores one argument against one parameter: 1 if assignable, 0.5 if ConvertHelper can
        /// convert or a null fits, 0 otherwise. The argument's type comes from its type name,
        /// failing that from the live object behind its handle, and failing that from converting
        /// its payload.
        /// </summary>
        private double GetAssignableScore(ObjectInfo objectInfo, ParameterInfo paramInfo)
        {
            if (objectInfo == null)
                throw new ArgumentNullException("objectInfo");
            
            if (paramInfo == null)
                throw new ArgumentNullException("paramInfo");

            Type objectInfoType = ResolveType(objectInfo.TypeName, false);
            // ConvertParamObjectInfos makes the same GetFundamentalType call on the parameter
            // type, so scoring and later conversion compare against the same type.
            Type paramType = paramInfo.ParameterType.GetFundamentalType(false);
            
            // If we don't know the type passed in, try to convert it to something we know to determine the type.
            if (objectInfoType == null && objectInfo.IsReference)
            {
                // An unknown type name with a handle falls back to the live object's runtime type.
                // A handle that no longer resolves is scored as a null.
                object nativeObj = Broker.GetObjectFromId(objectInfo.Handle);
                if (nativeObj == null)
                {
                    if (CanBeNull(paramType))
                        return 0.5;
                    return 0;
                }
                objectInfoType = nativeObj.GetType();
            }

            if (objectInfoType != null)
            {
                // Assignable covers the exact type, base classes and implemented interfaces.
                if (paramType.IsAssignableFrom(objectInfoType))
                    return 1;

                if (ConvertHelper.CanConvert(objectInfoType, paramType))
                    return 0.5;

                return 0;
            }

            // If we don't know the type, we can pass a null string or a null variable to out params
            if (string.IsNullOrEmpty(objectInfo.TypeName))
            {
                // An untyped null for a pure out parameter scores a full match, so callers can
                // send a placeholder for out arguments.
                if (paramInfo.IsOut && !paramInfo.IsIn && objectInfo.IsNull)
                    return 1;
            }
            else
            {
                objectInfoType = ResolveType(objectInfo.TypeName, false);
                if (objectInfoType != null && paramType.IsAssignableFrom(objectInfoType))
                    return 1;
            }
            
            // A struct payload matches any struct parameter fully, without its actual struct type
            // being checked.
            if (paramType.IsStruct() && objectInfo.IsStruct)
                return 1;

            // As a last resort, the payload is materialized against the parameter type and the
            // runtime type of the result is scored.
            object actualObj = ObjectInfoHelper.ConvertToActualObject(objectInfo, paramType);
            if (actualObj == null)
            {
                if (CanBeNull(paramType))
                    return 0.5;
                return 0;
            }

            objectInfoType = actualObj.GetType();
            if (paramType.IsAssignableFrom(objectInfoType))
                return 1;

            if (ConvertHelper.CanConvert(objectInfoType, paramType))
                return 0.5;

            return 0;
        }

        /// <summary>
        /// Null is acceptable for complex types, for string and for Nullable&lt;T&gt;. For example
        /// int? accepts null while int does not.
        /// </summary>
        private bool CanBeNull(Type type)
        {
            if (type.IsComplex())
                return true;

            if (typeof(string).IsAssignableFrom(type))
                return true;

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                return true;

            return false;
        }

        /// <summary>
        /// A null, empty or JSON-null payload yields an empty list, so a parameterless call need
        /// not send an array. Any other payload that does not deserialize to a list of ObjectInfo
        /// throws.
        /// </summary>
        private IList<ObjectInfo> DeserializeParams(string paramsJson)
        {
            IList<ObjectInfo> paramObjectInfos;
            
            if (string.IsNullOrEmpty(paramsJson) || paramsJson == JsonConvert.Null)
            {
                paramObjectInfos = new List<ObjectInfo>();
            }
            else
            {
                object o = ObjectInfoHelper.Deserialize(paramsJson);
                paramObjectInfos = o as IList<ObjectInfo>;
                if (paramObjectInfos == null)
                    throw new ApplicationException("'paramsJson' did not deserialize to list of ObjectInfos.");
            }
            return paramObjectInfos;
        }       

        /// <summary>
        /// Converts each argument in order against the matching parameter's fundamental type
        /// through GetActualObject. It stops at the first failure and passes that error JSON back,
        /// leaving paramValues as an empty array.
        /// </summary>
        private bool ConvertParamObjectInfos(IList<ObjectInfo> paramObjectInfos, ParameterInfo[] paramInfos, out object[] paramValues, out string errorInfo)
        {
            errorInfo = string.Empty;
            paramValues = new object[0];
            
            object[] paramConvertedValues = new object[paramObjectInfos.Count];
            for (int ndx = 0; ndx < paramInfos.Length; ndx++)
            {
                ObjectInfo objectInfo = paramObjectInfos[ndx];
                Type paramType = paramInfos[ndx].ParameterType.GetFundamentalType(false);
                object actualObj;
                if (!GetActualObject(objectInfo, paramType, out actualObj, out errorInfo))
                    return false;
                
                paramConvertedValues[ndx] = actualObj;
            }
            paramValues = paramConvertedValues;

            return true;
        }
        
        /// <summary>
        /// Indexers are found as public instance properties whose index parameter count equals the
        /// argument count. Ordinary properties have no index parameters, so they never match a
        /// non-empty list.
        /// </summary>
        private PropertyInfo GetIndexerProperty(object obj, IList<ObjectInfo> paramObjectInfoList)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (paramObjectInfoList == null)
                throw new ArgumentNullException("paramObjectInfoList");
            // An indexer needs at least one argument. GetIndexValue does not catch this exception,
            // so it reaches the caller.
            if (paramObjectInfoList.Count == 0)
                throw new ArgumentException("Parameter list is empty.  Indexers require at least one value.", "paramObjectInfoList");


            double foundScore = 0;
            PropertyInfo bestIndexerInfo = null;
            foreach (PropertyInfo pi in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] indexParamInfos = pi.GetIndexParameters();
                // Filtering on count first means GetParamMatchScore only sees candidates with the
                // right number of parameters.
                if (indexParamInfos.Length != paramObjectInfoList.Count)
                    continue;
                
                double paramScore = GetParamMatchScore(paramObjectInfoList, indexParamInfos);
                if (paramScore > foundScore)
                {
                    foundScore = paramScore;
                    bestIndexerInfo = pi;
                }
            }
           
            return bestIndexerInfo;
        }

        /// <summary>
        /// A name can match several properties, for example a base property hidden with new in a
        /// derived class. This picks the one declared deepest in the inheritance chain, avoiding
        /// the AmbiguousMatchException a plain GetProperty call would throw. On equal depth the
        /// first one found is kept.
        /// </summary>
        private PropertyInfo GetDeepestProperty(Type type, string propertyName, bool isStatic)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            PropertyInfo foundInfo = null;
            int currentDepth = -1;
            // These are the same flags as method lookup, so non-public properties are included.
            MemberInfo[] member = type.GetMember(propertyName, MemberTypes.Property, GetBindingFlags(isStatic));
            foreach (MemberInfo info in member)
            {
                int inheritDepth = info.DeclaringType.GetInheritanceDepth();
                if (inheritDepth > currentDepth)
                {
                    foundInfo = (PropertyInfo)info;
                    currentDepth = inheritDepth;
                }
            }
            return foundInfo;
        }

        /// <summary>
        /// A property wins over a field with the same name. Fields are searched, with the same
        /// flags, only when no property matches, and the declared type of whichever member is found
        /// goes into the return info.
        /// </summary>
        private string GetProperty(ObjectUri objectUri, object obj, Type type, string propertyName, bool isStatic)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            object propVal;
            Type propType;
            PropertyInfo pi = GetDeepestProperty(type, propertyName, isStatic);
            if (pi != null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"{nameof(BaseDotNetTranslator)}.{nameof(GetProperty)}() ENTER -  Getting Property: {propertyName} Type: {type.FullName}");
                
                propVal = pi.GetValue(obj, null);                
                propType = pi.PropertyType;
                
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"{nameof(BaseDotNetTranslator)}.{nameof(GetProperty)}() EXIT - Got Property: {propertyName} ObjectUri: Type: {type.FullName}");
            }
            else
            {
                // The field search follows the same isStatic choice and includes private fields.
                FieldInfo fi = type.GetField(propertyName, GetBindingFlags(isStatic));
                if (fi != null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                        $"{nameof(BaseDotNetTranslator)}.{nameof(GetProperty)}() Getting Field: {propertyName} Type: {type.FullName}");
                    propVal = fi.GetValue(obj);
                    propType = fi.FieldType;
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                        $"{nameof(BaseDotNetTranslator)}.{nameof(GetProperty)}() Got Field: {propertyName} Type: {type.FullName}");
                }
                else
                    return CreateMissingMemberError(type.FullName, propertyName, MemberTypes.Property);                
            }

            return GetReturnInfoJson(propVal, objectUri.Id, propType);
        }

        /// <summary>
        /// Same property-then-field search as GetProperty. Unlike GetProperty, a missing member
        /// throws an ApplicationException instead of returning an error result.
        /// </summary>
        private string SetProperty(object obj, Type type, string propertyName, string valueJson, bool isStatic)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            Type propertyType;
            
            FieldInfo fi = null;
            PropertyInfo pi = GetDeepestProperty(type, propertyName, isStatic);
            if (pi != null)
                propertyType = pi.PropertyType;
            else
            {
                fi = type.GetField(propertyName, GetBindingFlags(isStatic));
                if (fi != null)
                    propertyType = fi.FieldType;
                else
                    throw new ApplicationException("Cannot find property named: " + propertyName + " on Type: " +
                                                   type.FullName);
            }

            
            object propVal;
            // valueJson holds a single ObjectInfo, not the list used for method parameters.
            var objectInfo = JsonConvert.DeserializeObject<ObjectInfo>(valueJson);
            string errorInfo;
            
            // Special handling for structs
            if (objectInfo.IsStruct)
            {
                // For a struct payload, the current value is read, changed by ApplyStructChanges
                // and written back; changing a boxed copy alone would leave the member untouched.
                // Only when the current value is null does the struct case fall through to
                // ordinary conversion.
                object currentVal;
                if (pi != null)
                    currentVal = pi.GetValue(obj, null);
                else
                    currentVal = fi.GetValue(obj);

                if (currentVal != null)
                {
                    // ApplyStructChanges works on the boxed copy returned by GetValue. The
                    // SetValue that follows is what stores the change in the owner.
                    ObjectInfoHelper.ApplyStructChanges(objectInfo, currentVal);
                    
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                        $"{nameof(BaseDotNetTranslator)}.{nameof(SetProperty)}() ENTER - Setting Property: {propertyName} Type: {type.FullName}");
                    if (pi != null)
                        pi.SetValue(obj, currentVal, null);
                    else
                        fi.SetValue(obj, currentVal);
                    
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                        $"{nameof(BaseDotNetTranslator)}.{nameof(SetProperty)}() EXIT - Set Property: {propertyName} Type: {type.FullName}");
                    
                    return CreateSuccessReturnValue();
                }
            }
            
            if (!GetActualObject(objectInfo, propertyType, out propVal, out errorInfo))
                return errorInfo;
            
            // Assigns the converted value on the ordinary path, and for struct payloads whose
            // current value was null.
            if (pi != null)
                pi.SetValue(obj, propVal, null);
            else
                fi.SetValue(obj, propVal);
            
            return CreateSuccessReturnValue();
        }

        /// <summary>
        /// Runs in order: deserialize arguments, retarget GetEnumerator to IEnumerable, pick the
        /// best overload, convert its arguments, invoke. If no overload scores above zero, the
        /// pseudo-methods are tried before a MemberNotFound result. The return value is then
        /// wrapped, and out parameters are appended with their values after the call.
        /// </summary>
        private string InvokeMethod(ObjectUri objectUri, object obj, Type type, string methodName, string paramsJson, bool isStatic)
        {
            if (string.IsNullOrEmpty(methodName))
                throw new ArgumentNullException("methodName");

            IList<ObjectInfo> paramObjectInfos = DeserializeParams(paramsJson);

            // NOTE: Enumerators are special since the type for the complex object is different from the return object.
            //       The return object is a "hidden" concrete object that implements IEnumerable, which isn't accessible
            //       So we remark the type as IEnumerable, since that's the interface we need to call GetEnumerator
            if (methodName == ENUMERATOR_METHOD && obj is IEnumerable)
                type = typeof(IEnumerable);
            
            double score;
            object[] paramValues = null;
            object retObj;
            Type retType;
            MethodInfo bestMethodInfo = GetBestMethod(type, methodName, paramObjectInfos, isStatic, out score);
            if (bestMethodInfo != null)
            {
                string errorInfo;
                // Arguments are converted only for the chosen overload, so conversion errors
                // reflect that overload's parameter types.
                if (!ConvertParamObjectInfos(paramObjectInfos, bestMethodInfo.GetParameters(), out paramValues,
                                   out errorInfo))
                    return errorInfo;
                
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"{nameof(BaseDotNetTranslator)}.{nameof(InvokeMethod)}() ENTER - Invoking Method: {methodName} TypeName: {type.FullName}");
                // Invoke writes out and ref results back into paramValues, which is why the array
                // is read again below. Exceptions thrown by the target arrive as
                // TargetInvocationException and are not caught.
                retObj = bestMethodInfo.Invoke(obj, paramValues);
                retType = bestMethodInfo.ReturnType;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"{nameof(BaseDotNetTranslator)}.{nameof(InvokeMethod)}() EXIT - Invoked Method: {methodName} TypeName: {type.FullName}");
            }
            else
            {
                // Let's check our list of special methods
                if (IsSpecialMethod(methodName))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                        $"{nameof(BaseDotNetTranslator)}.{nameof(InvokeMethod)}() ENTER - Invoking Special Method: {methodName}");
                    
                    string errorInfo;
                    if (!TryInvokeSpecialMethod(obj, methodName, paramObjectInfos, out retObj, out retType, out errorInfo))
                        return errorInfo;
                    
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                        $"{nameof(BaseDotNetTranslator)}.{nameof(InvokeMethod)}() EXIT - Invoked Special Method: {methodName}");
                }
                else
                    return CreateMissingMemberError(type.FullName, methodName, MemberTypes.Method);
            }

            // Special case to simulate forceCopy for IEnumerator
            bool forceCopy = retObj is IEnumerator && methodName == ENUMERATOR_METHOD;
            // forceCopy is passed as forceComplex, so a returned enumerator becomes a handle the
            // caller can step through remotely.
            ReturnInfo returnInfo = GetReturnInfo(retObj, objectUri.Id, retType, forceCopy);

            // If projects didn't pass us any values for out vars just create some data so we don't barf.
            // Forces caller to do some basic discovery on the underlying object when there's an out param.
            if (bestMethodInfo != null && paramValues != null)
            {
                // Each parameter flagged IsOut adds its position, name, post-call value and
                // declared type to the result.
                ParameterInfo[] paramInfos = bestMethodInfo.GetParameters();
                for (int ndx = 0; ndx < paramInfos.Length; ndx++)
                {
                    ParameterInfo paramInfo = paramInfos[ndx];
                    if (paramInfo.IsOut)
                    {
                        OutParamInfo outInfo = new OutParamInfo(ndx, paramInfo.Name, paramValues[ndx],
                                                                paramInfo.ParameterType);
                        returnInfo.OutParamInfos.Add(outInfo);
                    }
                }
            }

            return JsonConvert.SerializeObject(returnInfo);
        }

        private bool IsSpecialMethod(string methodName)
        {
            if (methodName == IS_OF_TYPE_METHOD)
                return true;
            if (methodName == GET_REMOTE_TYPE_METHOD)
                return true;

            return false;
        }

        /// <summary>
        /// Dispatches on name and argument count. IsOfType needs exactly one argument and returns
        /// bool. GetRemoteType takes no argument for the instance's own type, or one for a named
        /// type, and returns Type. Any other shape, such as IsOfType with two arguments, yields a
        /// MemberNotFound error naming this class.
        /// </summary>
        private bool TryInvokeSpecialMethod(object obj, string methodName, IList<ObjectInfo> paramObjectInfoList, out object result, out Type returnType, out string errorJson)
        {
            returnType = typeof(void);
            if (methodName == IS_OF_TYPE_METHOD && paramObjectInfoList.Count == 1)
            {
                returnType = typeof(bool);
                return ((ISpecialMethods)this).TryIsOfType(obj, paramObjectInfoList[0], out result, out errorJson);
            }

            if (methodName == GET_REMOTE_TYPE_METHOD && paramObjectInfoList.Count <= 1)
            {
                returnType = typeof(Type);
                if (paramObjectInfoList.Count == 0)
                    return ((ISpecialMethods)this).TryGetTypeOfObject(obj, out result, out errorJson);
                
                return ((ISpecialMethods)this).TryGetTypeByName(paramObjectInfoList[0], out result, out errorJson);
            }
            
            result = null;
            errorJson = CreateMissingMemberError(nameof(BaseDotNetTranslator), methodName, MemberTypes.Method);
            return false;
        }

        /// <summary>
        /// Both branches include non-public members, so private methods, properties and fields are
        /// reachable by name. FlattenHierarchy is not set, so static members inherited from base
        /// types are not returned.
        /// </summary>
        private BindingFlags GetBindingFlags(bool isStatic)
        {
            if (isStatic)
                return BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

            return BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;            
        }
    }
}

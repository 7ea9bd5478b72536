/*
 * Picks which public instance method, indexer or property of a server-side type a remote call
 * should target, by scoring each candidate's parameters against the incoming ObjectInfo argument
 * descriptions. GetBestMethod and GetIndexerProperty both pass their candidates through
 * GetParamMatchScore, which averages the per-argument scores from GetAssignableScore. A score of 1
 * means a direct type fit, 0.5 a fit through conversion or through a null, and 0 rules the
 * candidate out. GetAssignableScore learns an argument's type from the server object dictionary
 * for references, from the sent type name, or by converting the value with the object info helper.
 * The resolver holds no mutable state of its own.
 */
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// The <see cref="MemberResolver"/> is a concrete implementation of <see cref="IMemberResolver"/>.  It is responsible 
    /// for resolving method invocation targets and getting and setting property values.
    /// </summary>
    public class MemberResolver : IMemberResolver
    {
        /// <summary>
        /// Gets the bet method matching the specified target type, method name, and parameters.
        /// </summary>
        /// <param name="type">The type for which to get the method.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="paramObjectInfos">The parameter object infos.</param>
        /// <param name="score">The returned match score.</param>
        /// <returns>
        /// The best method <see cref="T:System.Reflection.MethodInfo" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">The type parameter is null.
        /// or
        /// The methodName parameter is null or empty.</exception>
        public MethodInfo GetBestMethod(Type type, string methodName, IEnumerable<ObjectInfo> paramObjectInfos, out double score)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentNullException("methodName");
            }
            // Starting at 0 and comparing with a strict greater-than means a candidate scoring 0
            // never wins, so null comes back with score 0 when no overload fits, and among equal
            // scores the first method reflection returns is kept.
            MethodInfo bestMethod = null;
            score = 0;
            // Only public instance methods are considered, through GetBindingFlags, so static and
            // non-public overloads are never matched.
            foreach (MethodInfo method in type.GetMethods(GetBindingFlags()))
            {
                if (method.Name != methodName)
                {
                    continue;
                }
                // Example: for arguments (int 5, "a") against Foo(int, string) and Foo(long,
                // string), and if CanConvert allows int to long, the first scores (1 + 1) / 2 = 1
                // and the second (0.5 + 1) / 2 = 0.75, so Foo(int, string) is chosen.
                double scoreTemp = GetParamMatchScore(paramObjectInfos, method.GetParameters());
                if (scoreTemp > score)
                {
                    score = scoreTemp;
                    bestMethod = method;
                }
            }
            return bestMethod;
        }

        /// <summary>
        /// Gets the property matching the specified target type, property name.
        /// </summary>
        /// <param name="type">The type for which to get the property.</param>
        /// <param name="propertyName">The name.</param>
        /// <returns>
        /// The <see cref="T:System.Reflection.PropertyInfo" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">The type parameter is null.
        /// or
        /// The propertyName parameter is null or empty.</exception>
        public PropertyInfo GetProperty(Type type, string propertyName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            // Type.GetProperty by name throws AmbiguousMatchException when several public instance
            // properties share the name, as overloaded indexers do; indexers are matched by their
            // index values through GetIndexerProperty.
            return type.GetProperty(propertyName, GetBindingFlags());
        }

        /// <summary>
        /// Gets the evnet matching the specified target type and event name.
        /// </summary>
        /// <param name="type">The type for which to get the event.</param>
        /// <param name="eventName">The name of the event.</param>
        /// <returns>The event info.</returns>
        public EventInfo GetEvent(Type type, string eventName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrWhiteSpace(eventName))
            {
                throw new ArgumentNullException("eventName");
            }
            // Unlike the other lookups, this uses the single-argument Type.GetEvent, which
            // searches public events, static ones included, rather than GetBindingFlags.
            return type.GetEvent(eventName);
        }

        /// <summary>
        /// Gets the indexer property matching the specified target type and indexer values.
        /// </summary>
        /// <param name="type">The type for which to get the indexer property.</param>
        /// <param name="indexerObjectInfos">The indexer object infos.</param>
        /// <returns>
        /// The indexer property info.
        /// </returns>
        /// <exception cref="ArgumentNullException">The type parameter is null.
        /// or
        /// The indexerObjectInfos parameter is null.</exception>
        public PropertyInfo GetIndexerProperty(Type type, IEnumerable<ObjectInfo> indexerObjectInfos)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (indexerObjectInfos == null)
            {
                throw new ArgumentNullException("indexerObjectInfos");
            }
            // An empty list is rejected because only properties with at least one index parameter
            // are indexers; with zero values every ordinary property would match on length.
            if (!indexerObjectInfos.Any())
            {
                throw new ArgumentException("Parameter list is empty.  Indexers require at least one value.", "indexerObjectInfos");
            }
            double score = 0;
            PropertyInfo bestProperty = null;

            // indexer properties are always instance and public
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Ordinary properties have no index parameters, so the length check skips them;
                // only indexers whose parameter count equals the number of sent values are scored.
                ParameterInfo[] indexerParams = property.GetIndexParameters();
                if (indexerParams.Length == indexerObjectInfos.Count())
                {
                    double scoreTemp = GetParamMatchScore(indexerObjectInfos, indexerParams);
                    // Same selection rule as GetBestMethod: a strictly higher score wins, so null
                    // is returned when no indexer scores above 0.
                    if (scoreTemp > score)
                    {
                        score = scoreTemp;
                        bestProperty = property;
                    }
                }
            }
            return bestProperty;
        }
        
        /// <summary>
        /// Shared by method and property lookup so both see the same member set: public instance
        /// members only.
        /// </summary>
        private BindingFlags GetBindingFlags()
        {
            return BindingFlags.Public | BindingFlags.Instance;
        }

        /// <summary>
        /// Returns 0 on a count mismatch or when any argument scores 0, returns 1 for two empty
        /// lists, and otherwise returns the mean of the per-argument scores, so the result stays
        /// between 0 and 1.
        /// </summary>
        private double GetParamMatchScore(IEnumerable<ObjectInfo> paramObjectInfos, ParameterInfo[] paramInfos)
        {
            // are counts the same if not return 0
            if (paramObjectInfos.Count() != paramInfos.Length)
            {
                return 0;
            }

            // we have a match of empty lists
            if (paramInfos.Length == 0)
            {
                return 1;
            }

            double score = 0;

            // Arguments are paired with parameters by position; ElementAt walks the sequence again
            // on each pass when it is not a list.
            for (int i = 0; i < paramInfos.Length; i++)
            {
                ObjectInfo objectInfo = paramObjectInfos.ElementAt(i);
                ParameterInfo paramInfo = paramInfos[i];
                double scoreTemp = GetAssignableScore(objectInfo, paramInfo);

                // if assignable has no value return 0
                if (scoreTemp <= 0)
                {
                    return 0;
                }

                score += scoreTemp;
            }

            // Example: three arguments scoring 1, 0.5 and 1 give 2.5 / 3, about 0.83, which loses
            // to any overload where all three fit directly.
            return score / paramInfos.Length;
        }

        /// <summary>
        /// Scores one argument against one parameter. It gives 1 for an assignable type, 0.5 for a
        /// convertible type or for a null going to a type that can hold null, and 0 for no fit. The
        /// checks run from the most certain source of type information to the least.
        /// </summary>
        private double GetAssignableScore(ObjectInfo objectInfo, ParameterInfo paramInfo)
        {
            Type objectType = null;

            // Every comparison below is made against this fundamental type from the type helper,
            // not against the raw parameter type.
            Type type = mTypeHelperService.GetFundamentalType(paramInfo.ParameterType, false);
            
            if (objectInfo.IsReference)
            {
                // if it's referencing a local object then we can determine it's type
                object obj = mServerObjectDictionary.Get(objectInfo.Id);

                // A reference to an object held in this server's dictionary gives its exact
                // runtime type.
                if (obj != null)
                {
                    objectType = obj.GetType();
                }
                else if (string.IsNullOrEmpty(objectInfo.TypeName))
                {
                    // when remote or non-existant reference and type is not set
                    if (CanBeNull(type))
                    {
                        // With no local object and no type name the argument can only be treated
                        // as null, which fits just the types CanBeNull accepts.
                        return 0.5;
                    }
                    return 0;
                }
            }

            // Reached for references whose object was not found but that carry a type name, and
            // for value arguments that carry one; ResolveType is called with false, and a null
            // result falls through to the checks below.
            if (objectType == null && !string.IsNullOrEmpty(objectInfo.TypeName))
            {
                // the complex object class name is sent over should be able to resolve
                objectType = mTypeResolver.ResolveType(objectInfo.TypeName, false);
            }

            if (objectType != null)
            {
                // if the object itself is a complex object we can tell exactly what it is
                if (type.IsAssignableFrom(objectType))
                {
                    // direct type hit
                    return 1;
                }
                // Convertible but not assignable counts as half a match, so a direct overload
                // beats one that needs conversion.
                if (mConversionHelper.CanConvert(objectType, type))
                {
                    return 0.5;
                }
                return 0;
            }

            // An out-only parameter arrives as a null with no type name; it fits whatever its
            // type, because its value comes out of the call rather than being sent in.
            if (string.IsNullOrEmpty(objectInfo.TypeName) && paramInfo.IsOut && !paramInfo.IsIn && objectInfo.IsNull)
            {
                // out -only params are null since this is the second roundtrip when they get sent back
                return 1;
            }
            
            // When both the parameter type and the argument are structs, the value is accepted as
            // a full match without being converted.
            if (mTypeHelperService.IsStruct(type) && objectInfo.IsStruct)
            {
                return 1;
            }

            // otherwise we have to rely on json
            // so convert it to an actual object
            object actualObject = mObjectInfoHelperService.ConvertToActualObject(objectInfo, type);
            // Conversion to the parameter type produced nothing, so the argument is scored as a
            // null.
            if (actualObject == null)
            {
                if (CanBeNull(type))
                {
                    return 0.5;
                }
                return 0;
            }

            // and get it's type
            objectType = actualObject.GetType();

            // The converted object's runtime type is scored by the same rules used above for a
            // known type.
            if (type.IsAssignableFrom(objectType))
            {
                // direct type hit
                return 1;
            }
            if (mConversionHelper.CanConvert(objectType, type))
            {
                return 0.5;
            }
            return 0;
        }

        /// <summary>
        /// True for types the type helper reports as complex, for string, and for
        /// Nullable&lt;T&gt;; any other value type cannot take a null argument.
        /// </summary>
        private bool CanBeNull(Type type)
        {
            if (mTypeHelperService.IsComplex(type))
            {
                return true;
            }
            if (typeof(string).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsGenericType)
            {
                // if the generic type definition is nullable<t> it can be null
                if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Injected collaborators, stored as given and only read afterwards; the dictionary
        /// supplies live instances for reference arguments.
        /// </summary>
        private readonly IConversionHelper mConversionHelper;
        private readonly ITypeHelperService mTypeHelperService;
        private readonly IObjectInfoHelper mObjectInfoHelperService;
        private readonly ITypeResolver mTypeResolver;
        private readonly IServerObjectDictionary mServerObjectDictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberResolver"/> class.
        /// </summary>
        /// <param name="conversionHelper">The type conversion helper.</param>
        /// <param name="typeHelperService">The type helper.</param>
        /// <param name="objectInfoHelperService">The object information helper.</param>
        /// <param name="typeResolver">The type resolver.</param>
        /// <param name="serverObjectDictionary">The server object dictionary.</param>
        public MemberResolver(IConversionHelper conversionHelper, ITypeHelperService typeHelperService, IObjectInfoHelper objectInfoHelperService, ITypeResolver typeResolver, IServerObjectDictionary serverObjectDictionary)
        {
            mConversionHelper = conversionHelper;
            mTypeHelperService = typeHelperService;
            mObjectInfoHelperService = objectInfoHelperService;
            mTypeResolver = typeResolver;
            mServerObjectDictionary = serverObjectDictionary;
        }
    }
}

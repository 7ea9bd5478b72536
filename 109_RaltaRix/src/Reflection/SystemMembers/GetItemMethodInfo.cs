using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using RaltaRix.DynamicMembers;
using System.Collections.Concurrent;

namespace RaltaRix.Reflection.SystemMembers
{
    /// <summary>
    /// Gets an IndexerMethodInfo for use with dynamically created MethodInfo lists for a type
    /// </summary>
    public class GetItemMethodInfo : MethodInfo
    {
        /// <summary>
        /// Only indexers under the default C# property name "Item" are matched. An indexer renamed
        /// with IndexerNameAttribute is not found by GetIndexerMethodsForType.
        /// </summary>
        private const string INDEXER_NAME = "Item";

        private PropertyInfo mPropertyInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetItemMethodInfo"/> class.
        /// </summary>
        /// <param name="propInfo">Indexer PropertyInfo</param>
        public GetItemMethodInfo(PropertyInfo propInfo)
        {
            // The wrapped indexer is required, because every member below reads it without a null
            // check.
            if (propInfo == null)
            {
                throw new ArgumentNullException("propInfo");
            }

            mPropertyInfo = propInfo;
        }

        /// <summary>
        /// Gets the indexer method info for a type.
        /// </summary>
        /// <param name="type">Type on which the indexer is defined</param>
        /// <returns></returns>
        public static MethodInfo[] GetIndexerMethodsForType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            List<MethodInfo> methodList = new List<MethodInfo>();
            // Only public instance properties are read, so non-public indexers never get entries.
            PropertyInfo[] propInfo =
                type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo tmpProp in propInfo)
            {
                if (tmpProp.Name == INDEXER_NAME)
                {
                    // A plain property called Item has no index parameters and is skipped.
                    if (tmpProp.GetIndexParameters().Length > 0)//indexer
                    {
                        // Each indexer gives a get entry followed by a set entry, and overloads
                        // are not merged. A type with this[int] and this[string] gives GetItem,
                        // SetItem, GetItem, SetItem, told apart only by GetParameters.
                        methodList.Add(new GetItemMethodInfo(tmpProp));
                        methodList.Add(new SetItemMethodInfo(tmpProp));
                    }
                }
            }

            // A type without a public indexer gives an empty array, not null.
            return methodList.ToArray<MethodInfo>();
        }

        /// <summary>
        /// When overridden in a derived class, invokes the reflected method or constructor with the given parameters.
        /// </summary>
        /// <param name="obj">The object on which to invoke the method or constructor.</param>
        /// <param name="invokeAttr">A bitmask that is a combination of 0 or more bit flags from <see cref="T:System.Reflection.BindingFlags" />. If <paramref name="binder" /> is null, this parameter is also assigned the default binder.</param>
        /// <param name="binder">An object that enables the binding, coercion of argument types, invocation of members, and retrieval of <see cref="T:System.Reflection.MemberInfo" /> objects through reflection. If <paramref name="binder" /> is null, the default binder is used.</param>
        /// <param name="parameters">An array of arguments that matches in number, order, and type the parameters of the method or constructor to invoke. If there are no parameters. this should be null.</param>
        /// <param name="culture">The default binder ignores this parameter. This parameter is necessary when you invoke a method that has a string parameter with a different culture. For example, if you call a method that expects a <see cref="T:System.Double" /> argument and pass in a numeric string parameter, the string would have to be converted from a string format in culture A to an int in culture B. Passing the CultureInfo object for culture A on the call allows genuine numbers in different cultures to be successfully converted.</param>
        /// <returns>
        /// The value returned by the indexer.
        /// </returns>
        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            // parameters holds only the index arguments and is passed straight through.
            // invokeAttr, binder and culture are ignored.
            return mPropertyInfo.GetValue(obj, parameters);
        }

        /// <summary>
        /// For a method, this will return the type of the return type.
        /// </summary>
        /// <returns>
        /// An object that represents the type of the return type of the method.
        /// </returns>
        public override Type ReturnType
        {
            get
            {
                // This is the element type of the indexer, so a this[int] returning string reports
                // string.
                return mPropertyInfo.PropertyType;
            }
        }

        /// <summary>
        /// Gets the type where the method is declared.
        /// </summary>
        /// <returns>
        /// An object that represents the class where the method is declared.
        /// </returns>
        public override Type DeclaringType
        {
            get
            {
                return mPropertyInfo.DeclaringType;
            }
        }

        /// <summary>
        /// When overridden in a derived class, indicates whether one or more instance of <paramref name="attributeType" /> is defined on this member.
        /// </summary>
        /// <param name="attributeType">The Type object to which the custom attributes are applied.</param>
        /// <param name="inherit">true to search this member's inheritance chain to find the attributes; otherwise, false. This parameter is ignored for properties and events; see Remarks.</param>
        /// <returns>
        /// true if one or more instance of <paramref name="attributeType" /> is defined on this member; otherwise, false.
        /// </returns>
        public override bool IsDefined(Type attributeType, bool inherit)
        {
            // This agrees with GetCustomAttributes, which returns no attributes.
            return false;
        }

        /// <summary>
        /// Gets a string representing the name of the current method.
        /// </summary>
        /// <returns>
        /// A string containing the name of this method.
        /// </returns>
        public override string Name
        {
            get
            {
                // This is not the compiler's accessor name get_Item, so the entry is found only by
                // the name GetItem.
                return "GetItem";
            }
        }

        /// <summary>
        /// For a method, this gets the type that was used to obtain the <see cref="T:System.Reflection.MethodInfo" /> (<see cref="T:System.Type" /> object), which is not necessarily the Type object where the method is declared.
        /// </summary>
        /// <returns>
        /// An object that represents the type associated with the <see cref="T:System.Reflection.MethodInfo" />.
        /// </returns>
        public override Type ReflectedType
        {
            get
            {
                // This reports the declaring type, not the type that was reflected. For an
                // inherited indexer both DeclaringType and ReflectedType name the base class.
                return mPropertyInfo.DeclaringType;
            }
        }

        /// <summary>
        /// When implemented by a derived class, returns the attributes for this method.
        /// </summary>
        /// <returns>
        /// The attributes for this method.
        /// </returns>
        public override MethodAttributes Attributes
        {
            get
            {
                // PrivateScope is zero, so IsPublic, IsStatic and IsVirtual all report false for
                // this entry.
                return MethodAttributes.PrivateScope;
            }
        }

        /// <summary>
        /// Returns the implementation flags for this method.
        /// </summary>
        /// <returns>
        /// The implementation flags for this method.
        /// </returns>
        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return MethodImplAttributes.IL;
        }

        /// <summary>
        /// When implemented by a derived class, gets the parameters of the specified method.
        /// </summary>
        /// <returns>
        /// An array of <see cref="T:System.Reflection.ParameterInfo" /> containing information that matches the signature of the method (or constructor) reflected by this <see cref="T:System.Reflection.MethodBase" /> instance.
        /// </returns>
        public override ParameterInfo[] GetParameters()
        {
            if (mPropertyInfo != null)
            {
                // The getter takes exactly the indexer's index parameters, so this[int row, string
                // col] gives two.
                return mPropertyInfo.GetIndexParameters();
            }
            else
            {
                //Without a property info this represents a generic typed indexer with an int argument.
                return new ParameterInfo[] { new DynamicParameterInfo("index", typeof(int), true, false, 0) };
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns the <see cref="T:System.Reflection.MethodInfo" /> for the method on the direct or indirect base class in which the method represented by this instance was first declared.
        /// </summary>
        /// <returns>
        /// Always null.
        /// </returns>
        public override System.Reflection.MethodInfo GetBaseDefinition()
        {
            return null;
        }

        /// <summary>
        /// Gets a handle to the internal metadata representation of a method.
        /// </summary>
        /// <returns>A default <see cref="T:System.RuntimeMethodHandle" />.</returns>
        public override System.RuntimeMethodHandle MethodHandle
        {
            get
            {
                // This is an empty handle. No runtime method stands behind this object, so
                // handle-based reflection cannot resolve it.
                return new System.RuntimeMethodHandle();
            }
        }

        /// <summary>
        /// Gets a custom attribute provider object for the method's return type.
        /// </summary>
        /// <returns>Always null.</returns>
        public override System.Reflection.ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an array of all custom attributes associated with this member.
        /// </summary>
        /// <param name="inherit">Currently ignored on all members. No attributes are inherited.</param>
        /// <returns>And empty array.</returns>
        public override object[] GetCustomAttributes(bool inherit)
        {
            // A new empty array is made on each call, so callers never share one instance.
            return new Attribute[0];
        }

        /// <summary>
        /// Returns an array of custom attributes specified by type that are associated with this member.
        /// </summary>
        /// <param name="attributeType">The type representing the attribute.</param>
        /// <param name="inherit">Currently ignored on all members. No attributes are inherited.</param>
        /// <returns>And empty array.</returns>
        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return new Attribute[0];
        }
    }
}

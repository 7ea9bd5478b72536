/*
 * Static helpers for designer code. They strip version, culture and public key token from
 * assembly-qualified type names, resolve array and by-ref element types, and search attribute
 * collections. They also build objects through reflection, instance descriptors or a component's
 * site. The methods share no state: CreateComponent builds on CreateObject, and
 * GetArrayElementType needs an ITypeResolutionService from the caller's service provider.
 * Alongside them sit user32 window-from-point imports and a conversion from System.Drawing.Point
 * to the interop POINT those imports take.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.Versioning;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Provides a set of miscellaneous functions that are useful
    /// for designers and their serializers.
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        /// Gets the version free AssemblyQualifiedName for the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> to get the AssemblyQualifiedName from.</param>
        /// <returns>A versionless AssemblyQualifiedName.</returns>
        public static string GetVersionlessAssemblyQualifiedName(Type type)
        {
            // A null Type is rejected here, but a Type whose AssemblyQualifiedName is null is
            // passed on to the string overload, which turns it into an empty string.
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return GetVersionlessAssemblyQualifiedName(type.AssemblyQualifiedName);
        }

        /// <summary>
        /// Gets the version free AssemblyQualifiedName for the specified typeName.
        /// </summary>
        /// <param name="typeName">The typeName to get the AssemblyQualifiedName from.</param>
        /// <returns>A versionless AssemblyQualifiedName.</returns>
        public static string GetVersionlessAssemblyQualifiedName(string typeName)
        {
            // Null or empty input gives an empty string instead of an exception.
            if (string.IsNullOrEmpty(typeName))
            {
                return string.Empty;
            }

            // Regex.Replace removes every occurrence, so assembly names inside generic type
            // arguments also lose their version, culture and token. Each pattern includes its
            // leading comma and space, so no dangling separator is left. For example, "MyLib.Foo,
            // MyLib, Culture=neutral, PublicKeyToken=null" becomes "MyLib.Foo, MyLib".
            typeName = Regex.Replace(typeName, @", Version=\d+.\d+.\d+.\d+", string.Empty);
            typeName = Regex.Replace(typeName, @", Culture=\w+", string.Empty);
            typeName = Regex.Replace(typeName, @", PublicKeyToken=\w+", string.Empty);
            return typeName;
        }

        /// <summary>
        /// Returns the underlying type of an array, given the array's type. For example,
        /// if you pass in the type for a string array, this would return the <see cref="Type"/> for <b>string</b>.
        /// </summary>
        public static Type GetArrayElementType(Type arrayType, IServiceProvider serviceProvider)
        {
            if (arrayType == null)
            {
                throw new ArgumentNullException(nameof(arrayType));
            }

            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            // Only array types pass; pointer and by-ref types fail here even though they also have
            // element types.
            if (!arrayType.IsArray)
            {
                throw new ArgumentException("arrayType must be a Type of Array.");
            }

            // find the element type for the array.  We do this by stripping off the "[]" off
            // the underlying system type.
            if (serviceProvider.GetService(typeof(ITypeResolutionService)) is not ITypeResolutionService ts)
            {
                // The element type is resolved only through the type resolution service, so a
                // provider without that service is an error and there is no fallback lookup.
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
            }

            var typeName = arrayType.UnderlyingSystemType.FullName;

            // Drops the final two characters, the "[]": "System.String[]" becomes "System.String",
            // and a jagged "System.Int32[][]" becomes "System.Int32[]", which is itself an array
            // type.
            typeName = typeName.Substring(0, typeName.Length - 2);
            // Passing false tells the service not to throw when the name cannot be resolved, so
            // the caller can receive null.
            return ts!.GetType(typeName, false);
        }

        /// <summary>
        /// If the given type is a reference type (i.e. ref or out), this will return
        /// the underlying element type for that type.  Otherwise, it will return the
        /// type unchanged.  This is useful when working with reflection.
        /// </summary>
        public static Type? GetReferencedType(Type? type)
        {
            // Only by-ref types are unwrapped, so Int32& gives Int32. Arrays and pointers also
            // have element types but come back unchanged, and null passes straight through.
            if (type != null && type.IsByRef)
            {
                return type.GetElementType();
            }

            return type;
        }

        /// <summary>
        /// Checks if the given collection contains an attribute that
        /// matches the given attribute type (or one derived from it).
        /// </summary>
        public static bool ContainsAttribute(ICollection collection, object attribute)
        {
            // A null collection or a null attribute counts as "not found" and raises no error.
            if (collection == null)
            {
                return false;
            }

            if (attribute == null)
            {
                return false;
            }

            var attrType = attribute.GetType();

            // A match is either the same instance or an identical runtime type. Attribute property
            // values are never compared, so any two instances of one attribute class match. An
            // empty collection falls through to false.
            foreach (var attr in collection)
            {
                if (attr == attribute || attr.GetType() == attrType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates an instance descriptor appropriate for the given member, method, or
        /// field.  The member must implement <see cref="ConstructorInfo"/>, <see cref="MethodInfo"/>, <see cref="FieldInfo"/>,
        /// or <see cref="PropertyInfo"/>.  The attributes field is required only if the member implements <see cref="MethodInfo"/>.  isComplete is true
        /// if the descriptor fully describes the instance, false if additional
        /// persistence is needed to fully recover the instance.
        /// </summary>
        public static object CreateInstanceDescriptor(MemberInfo member, object[] args, bool isComplete)
        {
            if (member == null)
            {
                throw new ArgumentNullException(nameof(member));
            }

#pragma warning disable CS0612
            // The descriptor is used once and then dropped: the method returns the object that
            // Invoke builds from member and args, not the descriptor itself.
            var id = new InstanceDescriptor(member, args, isComplete);
#pragma warning restore CS0612
            var result = id.Invoke();
            return result;
        }

        /// <summary>
        /// Attempts to create an instance of the specified type by using
        /// an arguments array to fill a parameter list.  If an argument in
        /// the argument list does not match the type of the method, but implements
        /// <see cref="TypeConverter"/>, then the correct value will be created.  If the arguments
        /// array is null or empty, then the type's default constructor will be called.
        /// If no matching constructor can be found, an exception will be
        /// thrown.
        /// </summary>
        /// <remarks>
        /// The parameter list will be matched to any constructor that has a
        /// similar number of arguments and similar types supplied in the argument
        /// list.  This lookup is case insensitive.
        /// </remarks>
        public static object CreateObject(Type objectType, object[] args)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException(nameof(objectType));
            }

            ConstructorInfo cons;
            // Null args and empty args both select the public parameterless constructor.
            if (args == null || args.Length == 0)
            {
                cons = objectType.GetConstructor(Type.EmptyTypes);
            }
            else
            {
                // The constructor signature comes from each argument's runtime type, in order. For
                // args {"a", 5} the lookup asks for a constructor taking (String, Int32).
                var types = new Type[args.Length];
                for (var i = 0; i < args.Length; i++)
                {
                    types[i] = args[i].GetType();
                }
                cons = objectType.GetConstructor(types);
            }

            // A missing constructor raises MissingMethodException, and the message includes the
            // argument count whenever arguments were given.
            if (cons == null)
            {
                if (args == null || args.Length == 0)
                {
                    throw new MissingMethodException($"Type {objectType} doesn't have a matching constructor");
                }

                throw new MissingMethodException($"Type {objectType} doesn't have a matching constructor with {args.Length} parameters");
            }

            // args is passed through unchanged, so null or empty args invoke the parameterless
            // constructor found above.
            var result = cons.Invoke(args);
            return result;
        }

        /// <summary>
        /// Attempts to create a <see cref="Component"/> instance of the specified type in the
        /// specified container.  If the component does not implement the Component
        /// class, it is returned in an unsited state.  For components that do not
        /// have design modes, the component is created and then immediately added
        /// to the container.  If a component in the container exists with the same name,
        /// that component is removed from the container and destroyed.
        /// </summary>
        /// <remarks>
        /// Components with design types are added to the contaner as components when
        /// that design type executes.  Until the component is sited, the component is not
        /// attached to the container; it is possible that two or more components will temporaroly
        /// have the same name if you call this while an unsited component of the same name exists.
        /// If an error occurs while creating the component, the component will be removed from
        /// the container before calling Dispose.
        /// </remarks>
        public static IComponent? CreateComponent(Type componentType, string name)
        {
            // The object is always built with the parameterless constructor. A type that does not
            // implement IComponent turns into null here, and the method returns that null.
            var comp = CreateObject(componentType, null) as IComponent;
            // The container is reached only through the new component's own site, so a component
            // that comes back without a site is returned without being added anywhere.
            if (comp != null && comp.Site != null)
            {
                var container = comp.Site.GetService(typeof(IContainer)) as IContainer;
                if (container != null)
                {
                    // A null or empty name falls back to the Add overload that takes no name.
                    if (!string.IsNullOrEmpty(name))
                    {
                        container.Add(comp, name);
                    }
                    else
                    {
                        container.Add(comp);
                    }
                }
            }

            return comp;
        }

        /// <summary>
        /// Gets a value indicating whether a type is nullable.
        /// </summary>
        /// <param name="type">The type to test for nullability.</param>
        /// <returns><c>true</c> if <paramref name="type"/> represents a reference or Nullable type; otherwise, <c>false</c>.</returns>
        public static bool CanBeNull(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (!type.IsValueType)
            {
                return true;
            }

            // Reference types have already returned true (string gives true). Among value types
            // only Nullable<T> qualifies, so int? gives true and int falls through to false.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Overrides that are not available in .NET 6.
    /// </summary>
    public class UserEx
    {

        /// <summary>
        /// These import user32 hit-testing functions that take the interop POINT by value; ToPOINT
        /// below builds that POINT from a System.Drawing.Point.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "ChildWindowFromPointEx")]

        public static extern IntPtr ChildWindowFromPointEx(IntPtr hwnd, RaltaRix.Interop.External.Windows.POINT pt, int flags);

        /// <summary>
        /// Binds to the same native entry point as the overload above, but types the flags as CWP
        /// instead of a raw int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "ChildWindowFromPointEx")]
        public static extern IntPtr ChildWindowFromPointEx(IntPtr hwnd, RaltaRix.Interop.External.Windows.POINT pt, RaltaRix.Interop.External.Windows.CWP flags);

        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "WindowFromPoint")]

        public static extern IntPtr WindowFromPoint(RaltaRix.Interop.External.Windows.POINT Point);
    }

    /// <summary>
    /// Utility methods created to extend .net 6/7.0 classes.
    /// </summary>
    public static class UserExExtensions
    {
        /// <summary>
        /// Extension method to convert a Point to Point object.
        /// </summary>
        /// <param name="point">System.Drawing.Point object being extended</param>
        /// <returns>An RaltaRix.Interop.External.Windows.POINT object.</returns>
        public static RaltaRix.Interop.External.Windows.POINT ToPOINT(this System.Drawing.Point point)
        {
            // Copies X and Y field by field, with no coordinate conversion or scaling.
            return new RaltaRix.Interop.External.Windows.POINT { x = point.X, y = point.Y };
        }
    }

}

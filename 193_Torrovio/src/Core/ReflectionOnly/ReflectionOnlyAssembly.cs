/*
 * Captures the metadata a caller needs from a loaded assembly, once: its names, the full names of
 * its assembly-level attribute types, and its types without those marked
 * CompilerGeneratedAttribute. Afterwards it serves that data without going back to the assembly.
 * Initialize must run first, because every public member calls ValidateInitialized and throws
 * ApplicationException until Initialize has finished. Types are handed out wrapped in
 * ReflectionOnlyType, and each wrapper keeps a reference back to this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torrovio.Core.ReflectionOnly
{
    using System.Diagnostics;

    [DebuggerDisplay("{FullName}")]
    public class ReflectionOnlyAssembly : IReflectionOnlyAssembly, IReflectionOnlyAssemblyInitialize
    {
        /// <summary>
        /// Full names of the attribute types applied to the assembly itself, as matched by
        /// HasAttribute. Attributes on the assembly's types are not in this list.
        /// </summary>
        private List<string> mAttributeTypeNames;
        private string mAssemblyFullName;
        private AssemblyName mAssemblyName;
        /// <summary>
        /// Types left after the compiler-generated ones are dropped. GetTypes and
        /// GetTypesWithAttribute work from this list.
        /// </summary>
        private List<Type> mTypes;

        /// <summary>
        /// Set only as the last step of Initialize. An exception from GetTypes or from attribute
        /// reading therefore leaves the object reporting "Not initialized" rather than half-filled.
        /// </summary>
        private bool mInitialized;

        public void Initialize(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // Asked of the assembly and its types themselves, and the attribute type read from its constructor: Mono's
            // static CustomAttributeData.GetCustomAttributes and AttributeType serve runtime assemblies and types only.
            mAttributeTypeNames = assembly.GetCustomAttributesData().Select(a => a.Constructor.DeclaringType.FullName).ToList();
            mAssemblyFullName = assembly.FullName;
            mAssemblyName = assembly.GetName();
            mTypes = assembly.GetTypes().ToList();

            var compilerGeneratedTypes = new List<Type>();
            foreach (var type in mTypes)
            {
                if (!compilerGeneratedTypes.Contains(type))
                {
                    var attributes = type.GetCustomAttributesData();
                    // Matched on the simple name, so an attribute called
                    // CompilerGeneratedAttribute from any namespace counts. A type without such an
                    // attribute is skipped by the continue below.
                    if (!attributes.Any(a => a.Constructor.DeclaringType.Name.Equals("CompilerGeneratedAttribute")))
                    {
                        continue;
                    }
                }
                compilerGeneratedTypes.Add(type);
            }

            // Remove the compiler generated classes that are identified
            if (compilerGeneratedTypes.Any())
            {
                // The filtered copy replaces mTypes. When no type was marked, mTypes keeps the
                // list from GetTypes unchanged.
                var types = mTypes.ToList();
                compilerGeneratedTypes.ForEach(t => types.Remove(t));
                mTypes = types;
            }

            mInitialized = true;
        }

        /// <summary>
        /// Gets the full name of the <see cref="Assembly"/>.
        /// </summary>
        /// <exception cref="ApplicationException">Thrown when not initialized.</exception>
        public string FullName
        {
            get
            {
                ValidateInitialized();

                return mAssemblyFullName;
            }
        }

        /// <summary>
        /// Gets the <see cref="AssemblyName"/>.
        /// </summary>
        /// <exception cref="ApplicationException">Thrown when not initialized.</exception>
        public AssemblyName GetName()
        {
            ValidateInitialized();

            return mAssemblyName;
        }

        /// <summary>
        /// Returns a collection of <see cref="IReflectionOnlyType"/>.
        /// </summary>
        /// <exception cref="ApplicationException">Thrown when not initialized.</exception>
        public IEnumerable<IReflectionOnlyType> GetTypes()
        {
            ValidateInitialized();

            // Deferred, so every enumeration builds new ReflectionOnlyType wrappers. Two
            // enumerations never yield the same wrapper instances.
            return mTypes.Select(t => new ReflectionOnlyType(this, t));
        }

        /// <summary>
        /// Returns a collection <see cref="Type"/> that contain one or more <typeparamref name="T"/> attributes.
        /// </summary>
        /// <exception cref="Exception">Thrown when not initialized.</exception>
        public IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>()
        {
            ValidateInitialized();

            // Looks at the attributes on each type, unlike HasAttribute below, which looks at the
            // assembly's own attributes.
            return GetTypes().Where(a => a.HasAttribute<T>());
        }

        /// <summary>
        /// Checks for the presence of <see cref="Attribute"/>.
        /// </summary>
        /// <typeparam name="T"><see cref="Attribute"/> to check.</typeparam>
        /// <exception cref="ApplicationException">Thrown when not initialized.</exception>
        public bool HasAttribute<T>()
        {
            ValidateInitialized();

            // Compared by full name, so T only needs the same namespace and name as the attribute
            // in the loaded metadata. The two are never compared as Type objects.
            return mAttributeTypeNames.Any(a => a == typeof(T).FullName);
        }

        private void ValidateInitialized()
        {
            if (!mInitialized)
            {
                throw new ApplicationException("Not initialized.");
            }
        }
    }
}

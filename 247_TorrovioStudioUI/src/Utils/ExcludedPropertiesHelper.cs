/*
 * Decides which properties the property grid must skip by checking whether a property's type is
 * assignable to one of a fixed set of types. Those types are named by assembly-qualified strings,
 * resolved once on first use and cached. Names that do not resolve are dropped without error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Torrovio.Studio.UI.Utils
{
    /// <summary>
    /// Helper class for skipping the properties that are not supported for a property grid.
    /// </summary>
    public static class ExcludedPropertiesHelper
    {
        // The types with assemblies that should be excluded.
        static readonly IEnumerable<string> mExcludedTypesWithAssemblies = new List<string>
        {
            "System.Windows.Forms.ControlBindingsCollection, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        };

        /// <summary>
        /// Null until ExcludedPropertyTypes is first read; it then holds the resolved types for the
        /// rest of the process.
        /// </summary>
        static IList<Type> mExcludedPropertyTypes;

        /// <summary>
        /// Lazily initialized collection of the property types considered to cause exceptions during reflection and,
        /// therefore, to be excluded from property view grid.
        /// </summary>
        private static IEnumerable<Type> ExcludedPropertyTypes
        {
            get
            {
                if (mExcludedPropertyTypes != null)
                {
                    return mExcludedPropertyTypes;
                }

                mExcludedPropertyTypes = new List<Type>();
                foreach (var typeWithAssembly in mExcludedTypesWithAssemblies)
                {
                    // Type.GetType without throwOnError returns null when the type or its assembly
                    // cannot be loaded, so a missing assembly only shortens the list.
                    Type type = Type.GetType(typeWithAssembly);
                    if (type != null)
                    {
                        mExcludedPropertyTypes.Add(type);
                    }
                }

                return mExcludedPropertyTypes;
            }
        }

        /// <summary>
        /// Checks whether given property value type needs to be skipped in a property grid.
        /// </summary>
        /// <param name="property"> The property object. </param>
        public static bool IsExcludedProperty(PropertyDescriptor property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // IsAssignableFrom also matches subclasses of an excluded type, so a property typed as
            // a derived class is excluded too, while one typed as a base class is not.
            return ExcludedPropertyTypes.Any(type => type.IsAssignableFrom(property.PropertyType));
        }
    }
}

/*
 * Wraps a reflected type together with its owning IReflectionOnlyAssembly and the type's custom
 * attribute data, which is read once in the constructor. Attribute queries compare attribute type
 * full names with typeof(T).FullName, so T need not be the same Type object as the one in the
 * loaded metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torrovio.Core.ReflectionOnly
{
    using System.Diagnostics;

    [DebuggerDisplay("{FullName}")]
    public class ReflectionOnlyType : IReflectionOnlyType
    {
        /// <summary>
        /// Used by HasAttribute. mAttributesData, filled by a separate identical call, serves the
        /// GetAttributes methods.
        /// </summary>
        private readonly IList<CustomAttributeData> mAttributes;
        private readonly IList<CustomAttributeData> mAttributesData;

        public ReflectionOnlyType(IReflectionOnlyAssembly assembly, Type type)
        {
            Assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
            Type = type ?? throw new ArgumentNullException(nameof(type));

            FullName = type.FullName;
            // Asked of the type itself, and the attribute type read from its constructor: Mono's static
            // CustomAttributeData.GetCustomAttributes and AttributeType serve runtime types only.
            mAttributes = type.GetCustomAttributesData();
            mAttributesData = type.GetCustomAttributesData();
        }

        public IReflectionOnlyAssembly Assembly { get; }

        public Type Type { get; }

        public string FullName { get; private set; }

        public bool HasAttribute<T>()
        {
            return mAttributes.Any(a => a.Constructor.DeclaringType.FullName == typeof(T).FullName);
        }

        public IEnumerable<IReflectionOnlyAttribute> GetAttributes()
        {
            // New ReflectionOnlyAttribute wrappers are created on every enumeration.
            return mAttributesData.Select(ad => new ReflectionOnlyAttribute(ad));
        }

        public IEnumerable<IReflectionOnlyAttribute> GetAttributes<T>()
        {
            return mAttributesData.Where(ad => ad.Constructor.DeclaringType.FullName == typeof(T).FullName)
                .Select(ad => new ReflectionOnlyAttribute(ad));
        }
    }
}

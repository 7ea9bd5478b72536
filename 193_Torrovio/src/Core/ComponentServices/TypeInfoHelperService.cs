/*
 * Reads a named item of extended metadata from a ComponentTypeInfo and returns it as T. When
 * nothing is stored it falls back to typeof(T).GetDefaultValue().
 */
using System;
using System.ComponentModel;
using System.Linq;
using RaltaRix;
using RaltaRix.Reflection;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    [Service(typeof(ITypeInfoHelperService), ServiceType.Singleton, SupportedContainers.All)]
    public class TypeInfoHelperService : ITypeInfoHelperService
    {
        public T GetPropertyValue<T>(IComponent typeInfoComp, string propertyName)
        {
            if (typeInfoComp == null)
            {
                throw new ArgumentNullException(nameof(typeInfoComp));
            }
            if (typeInfoComp is not ComponentTypeInfo typeInfo)
            {
                throw new ArgumentException($"Must be a {nameof(ComponentTypeInfo)}.", nameof(typeInfoComp));
            }
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            var propertyValue = typeInfo.GetExtendedMetaData(propertyName) ??  typeof(T).GetDefaultValue();
            // The cast unboxes, so the stored type must match T exactly: a value stored as int and
            // read with T as long throws InvalidCastException.
            return (T) propertyValue;
        }
    }
}

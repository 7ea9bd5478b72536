/*
 * Finds an attribute of type TA on the field that declares an enum value. Returns null for values
 * without a named member or without that attribute.
 */
namespace Torrovio.Core.Extensions
{
    using System;
    using System.Reflection;

    public static class EnumExtensions
    {
        public static Attribute GetEnumAttribute<TA> (this Enum enumValue) where TA : Attribute
        {
            var type = enumValue.GetType();
            // Enum.GetName gives null for a value with no named member, such as a combination of
            // flags or an out-of-range number cast to the enum.
            var name = Enum.GetName(type, enumValue);
            if (name == null)
            {
                return null;
            }
            var fieldInfo = type.GetField(name);
            return (Attribute)fieldInfo?.GetCustomAttribute<TA>(false);
        }
    }
}

using System;
using System.Security;

namespace Torrovio.Core.Shared.Extensions
{
    /// <summary>
    /// How the property editors see a property's type.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Edited as one value: the CLR primitives, enums, decimals and dates, and nullables of these.
        /// </summary>
        public static bool IsPrimitive(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(decimal) || type == typeof(DateTime);
        }

        /// <summary>
        /// A value type with members of its own: neither primitive (see <see cref="IsPrimitive"/>) nor an enum.
        /// </summary>
        public static bool IsStruct(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return type.IsValueType && Nullable.GetUnderlyingType(type) == null && !type.IsPrimitive();
        }

        /// <summary>
        /// Whether a value of the type can be held as sensitive data: text (a string or a secure string).
        /// </summary>
        public static bool SupportsSensitive(this Type type)
        {
            return type == typeof(string) || type == typeof(SecureString);
        }
    }
}

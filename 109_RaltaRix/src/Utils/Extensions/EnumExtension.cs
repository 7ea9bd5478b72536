using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for enum values.
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// The text of the value's Description attribute, else the value's name.
        /// </summary>
        public static string GetEnumDescription(this Enum enumValue)
        {
            if (enumValue == null)
                throw new ArgumentNullException(nameof(enumValue));
            string name = enumValue.ToString();
            var field = enumValue.GetType().GetField(name);
            var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return description != null ? description.Description : name;
        }

        /// <summary>
        /// Whether the value has at least one of the bits of flags.
        /// </summary>
        public static bool HasAnyFlag<T>(this T value, T flags) where T : struct, Enum
        {
            return (ToBits(value) & ToBits(flags)) != 0;
        }

        /// <summary>
        /// The defined non-zero values whose bits are all set in value.
        /// </summary>
        public static IEnumerable<T> GetFlags<T>(this T value) where T : struct, Enum
        {
            ulong bits = ToBits(value);
            return Enum.GetValues(typeof(T)).Cast<T>()
                .Where(flag => ToBits(flag) != 0 && (bits & ToBits(flag)) == ToBits(flag))
                .ToList();
        }

        private static ulong ToBits(Enum value)
        {
            return Convert.ToUInt64(value, System.Globalization.CultureInfo.InvariantCulture) ;
        }
    }
}

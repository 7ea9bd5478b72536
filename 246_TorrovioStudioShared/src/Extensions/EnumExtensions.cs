/*
 * Converts between enum values and the text of their DescriptionAttribute, splits flag values into
 * their members, and tests membership in a list. Description lookup falls back to member names,
 * and returns default when neither a description nor a name matches.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torrovio.Studio.Shared.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Tries an exact description match first. Only when no description matches is the text
        /// tried as a case-sensitive member name. Two members sharing the matched description make
        /// SingleOrDefault throw. Text that matches nothing returns default(T).
        /// </summary>
        public static T? GetEnumValueFromDescription<T>(this Type enumType, string description)
            where T : IConvertible
        {
            if (!enumType.IsEnum)
            {
                throw new ArgumentException();
            }

            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentNullException(nameof(description));
            }

            var bindingFlag = from f in enumType.GetFields()
                              from a in f.GetCustomAttributes(typeof(DescriptionAttribute), false)
                              select new { Field = f, Attribute = a };
            var descriptionAttribute = bindingFlag.SingleOrDefault(a => ((DescriptionAttribute)a.Attribute).Description == description);

            if (descriptionAttribute is null && Enum.GetNames(enumType).Contains(description))
            {
                return (T?)Enum.Parse(enumType, description);
            }

            if (descriptionAttribute is not null)
            {
                return (T)descriptionAttribute.Field.GetRawConstantValue()!;
            }

            return default(T);
        }

        /// <summary>
        /// Falls back to ToString when the member has no DescriptionAttribute, or when the value
        /// has no named field, such as a combined flag value.
        /// </summary>
        public static string GetEnumDescription(this Enum enumValue)
        {
            var descriptionAttribute = enumValue.GetType().GetField(enumValue.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                .Cast<DescriptionAttribute>()
                .FirstOrDefault();

            if (descriptionAttribute is null)
            {
                return enumValue.ToString();
            }

            return descriptionAttribute.Description;
        }

        /// <summary>
        /// Accepts only values whose ToString is a declared name, so an unnamed combination such as
        /// A|B, with no member for 3, throws. When more than one member is contained, the source
        /// itself is removed. Example: with A=1, B=2 and AB=3, AB yields A and B, plus any
        /// zero-valued member.
        /// </summary>
        public static IEnumerable<Enum> GetEnumValues(this Enum source)
        {
            var names = Enum.GetNames(source.GetType());

            if (!names.Contains(source.ToString()))
            {
                throw new ArgumentException($"Invalid value: {source}");
            }

            var enumValues = GetEnumValuesInternal(source);

            if (enumValues.Count() > 1)
            {
                var sourceValue = Convert.ToInt32(source);

                enumValues = enumValues.Where(v => Convert.ToInt32(v) != Convert.ToInt32(sourceValue));
            }

            return enumValues;
        }

        private static IEnumerable<Enum> GetEnumValuesInternal(Enum source)
        {
            var values = Enum.GetValues(source.GetType());

            foreach (Enum value in values)
            {
                if (source.HasFlag(value))
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// Returns false for a null or empty list; otherwise it tests equality through Contains.
        /// </summary>
        public static bool In<T>(this T source, params T[] values)
            where T : Enum
        {
            if (values is null || values.Length == 0)
            {
                return false;
            }

            return values.Contains(source);
        }
    }
}

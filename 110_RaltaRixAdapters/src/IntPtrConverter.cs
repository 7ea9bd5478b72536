/*
 * Converts between IntPtr and hexadecimal strings for TypeDescriptor-based tools. Strings are
 * parsed as Int64 when IntPtr.Size is 8 and as Int32 otherwise, so a value too wide for the
 * current pointer size fails. NumberStyles.HexNumber allows surrounding whitespace but no 0x
 * prefix and no sign. ConvertFrom and ConvertTo each handle both directions, and any other type
 * falls through to the TypeConverter base.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Adapters
{
    public class IntPtrConverter : TypeConverter
    {

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="Type"/> that represents the type you wish to convert from.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepting IntPtr as a source lets ConvertFrom turn a pointer into its hex text as
            // well as parse strings.
            if (sourceType == typeof(string) || sourceType == typeof(IntPtr)) return true;
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you wish to convert to.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Both directions are reported as supported whatever the source type; ConvertTo only
            // acts on the string-to-IntPtr and IntPtr-to-string pairs.
            if (destinationType == typeof(IntPtr) || destinationType == typeof(string)) return true;
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Returns whether the given value object is valid for this type.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="value">The <see cref="object"/> to test for validity.</param>
        /// <returns>true if the specified value is valid for this object; otherwise, false.</returns>
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            if (value is string)
            {
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one; for example, the
                // nine-digit "FFFFFFFFF" is valid only when Size is 8.
                if (IntPtr.Size == 8)
                {
                    long result;
                    return Int64.TryParse((string)value, NumberStyles.HexNumber, null, out result);
                }
                else
                {
                    int result;
                    return Int32.TryParse((string)value, NumberStyles.HexNumber, null, out result);
                }
            }
            else if (value is IntPtr) return true;
            // Any other value type is left to the base converter's check.
            return base.IsValid(context, value);
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="object"/> to convert.</param>
        /// <returns>An <see cref="object"/> that represents the converted value.</returns>
        /// <exception cref="NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value is not a string and goes to the base converter; an empty or non-hex
            // string fails TryParse and throws FormatException.
            if (value is string)
            {
                if (IntPtr.Size == 8)
                {
                    long result = 0;
                    if (Int64.TryParse((string)value, NumberStyles.HexNumber, null, out result))
                        return new IntPtr(result);
                    else
                        throw new FormatException(string.Format("Cannot convert {0} to an IntPtr.", value));
                }
                else
                {
                    int result = 0;
                    // Hex parsing reads the digits as a bit pattern, so "FFFFFFFF" yields -1 on a
                    // 32-bit process instead of overflowing.
                    if (Int32.TryParse((string)value, NumberStyles.HexNumber, null, out result))
                        return new IntPtr(result);
                    else
                        throw new FormatException(string.Format("Cannot convert {0} to an IntPtr.", value));
                }
            }
            else if (value is IntPtr)
            {
                // This path writes no padding, so a pointer of 0x1A becomes "1A", whereas
                // ConvertTo writes "0000001A".
                if (IntPtr.Size == 8)
                    return ((IntPtr)value).ToInt64().ToString("X");
                else
                    return ((IntPtr)value).ToInt32().ToString("X");
            }
            // The base converter throws NotSupportedException for types it cannot handle.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="object"/> to convert.</param>
        /// <param name="destinationType">The <see cref="Type"/> to convert the value parameter to.</param>
        /// <returns>An <see cref="object"/> that represents the converted value.</returns>
        /// <exception cref="NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
			// Both the value type and the destination must match; a request such as string to
			// string falls through to the base converter.
			if (value is string && destinationType == typeof(IntPtr))
			{
				if (IntPtr.Size == 8)
				{
					long result = 0;
					if (Int64.TryParse((string)value, NumberStyles.HexNumber, null, out result))
						return new IntPtr(result);
					else
						throw new FormatException(string.Format("Cannot convert {0} to an IntPtr.", value));
				}
				else
				{
					int result = 0;
					if (Int32.TryParse((string)value, NumberStyles.HexNumber, null, out result))
						return new IntPtr(result);
					else
						throw new FormatException(string.Format("Cannot convert {0} to an IntPtr.", value));
				}
			}
			else if (value is IntPtr && destinationType == typeof(string))
			{
				// X8 pads to at least eight digits: a pointer of 255 gives "000000FF" on either
				// size, while a 64-bit value wider than 32 bits uses as many digits as it needs.
				if (IntPtr.Size == 8)
					return ((IntPtr)value).ToInt64().ToString("X8");
				else
					return ((IntPtr)value).ToInt32().ToString("X8");
			}
			return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

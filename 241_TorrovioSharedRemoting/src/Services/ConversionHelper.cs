/*
 * Converts values between types for remoting and predicts whether such a conversion is possible.
 * CanConvert checks identity, assignability and TypeDescriptor converters. ConvertTo tries the
 * destination's converter, enum parsing from text, the source's converter, string and base64
 * byte-array shortcuts, and plain instance assignment. It finally falls back to
 * Convert.ChangeType, logging a failed cast and returning the input unchanged.
 */
using System;
using Torrovio.Shared.Remoting.Common;
using System.ComponentModel;

namespace Torrovio.Shared.Remoting.Services
{
	public class ConversionHelper : IConversionHelper
	{
		private readonly ILogger mLogger;

		public ConversionHelper(ILogger logger)
		{
			mLogger = logger;
		}

		public bool CanConvert(Type fromType, Type toType)
		{
			if (fromType is null)
			{
				throw new ArgumentNullException(nameof(fromType));
			}

			if (toType is null)
			{
				throw new ArgumentNullException(nameof(toType));
			}

			// By-ref parameter types from ref and out parameters are compared by their element
			// type, so int& counts as int.
			if (fromType.IsByRef)
			{
				fromType = fromType.GetElementType();
			}

			if (toType.IsByRef)
			{
				toType = toType.GetElementType();
			}

			// Any value can be boxed to object, so this returns before any converter lookup.
			if (toType == typeof(object))
			{
				return true;
			}

			if (fromType == toType)
			{
				return true;
			}

			if (toType.IsAssignableFrom(fromType))
			{
				return true;
			}

			// Check if the destination type can convert from the source.
			TypeConverter converter = TypeDescriptor.GetConverter(toType);
			if (converter.CanConvertFrom(fromType))
			{
				return true;
			}

			// Check if the source type can convert to the destination.
			converter = TypeDescriptor.GetConverter(fromType);
			if (converter.CanConvertFrom(toType))
			{
				return true;
			}

			return false;
		}

		public T Convert<T>(object value)
		{
			// For a value-type T, a null input (which ConvertTo passes straight back) fails on
			// unboxing with a NullReferenceException, and an unconverted fallback value that is
			// not a T throws InvalidCastException.
			return (T)ConvertTo(value, typeof(T));
		}

		public object ConvertTo(object value, Type destinationType)
		{
			// Null passes through as null for any destination, even before the destination is
			// checked.
			if (value == null)
			{
				return null;
			}

			if (destinationType == null)
			{
				throw new ArgumentNullException(nameof(destinationType));
			}

			// Check if the destination type can convert from the source.
			TypeConverter converter = TypeDescriptor.GetConverter(destinationType);
			// Example: the string "42" with destination int goes through Int32Converter, which
			// parses the text.
			if (converter.CanConvertFrom(value.GetType()))
			{
				return converter.ConvertFrom(value);
			}

			// If destination type is an ENUM, try to see if the src string can convert to it.
			if (destinationType.IsEnum)
			{
				// converter is still the destination's EnumConverter here; a long 2 becomes the
				// text "2", which parses to the enum member whose value is 2.
				return converter.ConvertFrom(value.ToString());
			}

			// Check if the source type can convert to the destination.
			converter = TypeDescriptor.GetConverter(value.GetType());
			if (converter.CanConvertTo(destinationType))
			{
				return converter.ConvertTo(value, destinationType);
			}

			// Short cut for string conversion.
			if (destinationType == typeof(string))
			{
				return value.ToString();
			}

			// If the destination type is a byte[], assume we are converting from a string. Attempt base64 decode.
			if (destinationType == typeof(byte[]))
			{
				// Byte arrays pass through and strings are base64-decoded; invalid base64 throws
				// FormatException. Any other source type becomes an empty array.
				if (value is byte[] b)
				{
					return b;
				}

				if (value is string)
				{
					return global::System.Convert.FromBase64String(value as string);
				}

				return Array.Empty<byte>();
			}

			// Check if the src type is assignable to destination. If so just return the original value unchanged.
			// This works for interfaces that the object type implements, and assigning some base type to an inherited type.
			if (destinationType.IsInstanceOfType(value))
			{
				return value;
			}

			// Type conversion from string to objects of all types.
			try
			{
				if (value.GetType() != destinationType)
				{
					// Only InvalidCastException is caught; a FormatException or OverflowException
					// from ChangeType reaches the caller.
					return global::System.Convert.ChangeType(value, destinationType);
				}
			}
			catch (InvalidCastException e)
			{
				mLogger.LogError<ConversionHelper>(RemotingLoggerConstants.Remoting, e, $"Error converting object to Type: {destinationType.FullName}");
			}

			// Reached after a logged failed cast, so the caller gets the original, unconverted
			// value.
			return value;
		}
	}
}

/*
 * Produces code text that converts a named parameter to a string for a comparison, choosing the
 * conversion from the parameter's Type. Type must be set before this is read, since
 * Nullable.GetUnderlyingType throws on null. The emitted text refers to CultureInfo and
 * FromSecureString, so the code it goes into needs them in scope.
 */
using System;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Models
{
	public class CompareOperandParameter : ICompareCodeOperand 
	{
		public string Name { get; set; }
		
		public Type Type { get; set; }

		public string ToStringCode
		{
			get
			{
				if (Type == typeof(string))
				{
					return Name;
				}

				if (typeof(SensitiveData).IsAssignableFrom(Type))
				{
					return Name + "?.Data.FromSecureString()";
				}

				if (Type == typeof(bool))
				{
					return Name + ".ToString().ToLowerInvariant()";
				}

				var underlyingType = Nullable.GetUnderlyingType(Type);
				// Reference types and Nullable<T> get ?. so that a null parameter yields null: int
				// count gives count.ToString(CultureInfo.InvariantCulture), while int? count gives
				// count?.ToString(CultureInfo.InvariantCulture).
				var nullConditional = Type.IsValueType && underlyingType == null ? string.Empty : "?";

				if (typeof(IConvertible).IsAssignableFrom(underlyingType ?? Type))
				{
					return Name + nullConditional + ".ToString(CultureInfo.InvariantCulture)";
				}

				return Name + nullConditional + ".ToString()";
			}
		}
	}
}

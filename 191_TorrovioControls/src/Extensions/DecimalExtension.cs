using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.Extensions
{
	/// <summary>
	/// Class DecimalExtension.
	/// </summary>
	public static class DecimalExtension
	{
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is a helper class.")]
		public static string[] ExtendTypes => new[] { "System.Decimal" };

		/// <summary>
		/// Returns a <see cref="decimal"/>. of the addition between the value passed and the value property.
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static decimal Add(this decimal decimalVal, decimal value)
		{
			// Decimal arithmetic is always checked, so a result beyond decimal's range throws
			// OverflowException here, in Subtract and in Multiply.
			decimalVal += value;
			return decimalVal;
		}

		/// <summary>
		/// Returns a <see cref="decimal"/>. of the subtraction between the value passed and the this instance.
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static decimal Subtract(this decimal decimalVal, decimal value)
		{
			decimalVal -= value;
			return decimalVal;
		}

		/// <summary>
		/// Returns a <see cref="decimal"/>. of the multiplication between the value passed and the value value.
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static decimal Multiply(this decimal decimalVal, decimal value)
		{
			decimalVal *= value;
			return decimalVal;
		}

		/// <summary>
		/// Returns a <see cref="decimal"/>. of the division between the value passed and the value value.
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static decimal Divide(this decimal decimalVal, decimal value)
		{
			// This throws ArithmeticException, the base of DivideByZeroException, so a handler
			// catching only DivideByZeroException will not see it.
			if (value == 0)
				throw new ArithmeticException(nameof(value) + " cannot be 0.");

			// Results are rounded to decimal's precision: 1m.Divide(3m) times 3 gives
			// 0.9999999999999999999999999999, not 1.
			decimalVal /= value;
			return decimalVal;
		}

		/// <summary>
		/// Determines where this instance is between lower and upper values.
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="lowerValue"></param>
		/// <param name="upperValue"></param>
		/// <returns></returns>
		public static bool Between(this decimal decimalVal, decimal lowerValue, decimal upperValue)
		{
			// Reversed bounds return false rather than throw, unlike DateTime Between. Both ends
			// are inclusive, so 5m.Between(5m, 10m) is true.
			if (lowerValue > upperValue) {
				return false;
			}
			return decimalVal.CompareTo(lowerValue) >= 0 && decimalVal.CompareTo(upperValue) <= 0;
		}

		/// <summary>
		/// Determines whether this instance is greater than the value passed. Equivalent to _decimalVal > value;
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool GreaterThan(this decimal decimalVal, decimal value) => decimalVal > value;

		/// <summary>
		/// Determines whether this instance is greater than or equal to the value passed. Equivalent to _decimalVal >= value;
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool GreaterThanOrEqualTo(this decimal decimalVal, decimal value) => decimalVal >= value;

		/// <summary>
		/// Determines whether this instance is less than the value passed. Equivalent to _decimalVal < value;
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool LessThan(this decimal decimalVal, decimal value) => decimalVal < value;

		/// <summary>
		/// Determines whether this instance is less than or equal to the value passed. Equivalent to _decimalVal <= value;
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool LessThanOrEqualTo(this decimal decimalVal, decimal value) => decimalVal <= value;

		/// <summary>
		/// Determines whether this instance does not equal to the value passed. Equivalent to _decimalVal != value;
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool NotEquals(this decimal decimalVal, decimal value) => decimalVal != value;

		/// <summary>
		/// Returns a <see cref="decimal"/> of the value rounded to 2 decimal places.
		/// </summary>
		/// <param name="decimalVal"></param>
		/// <returns></returns>
		[Description("Round value to 2 decimals.")]
		public static decimal ToCurrency(this decimal decimalVal) => Math.Round(decimalVal, 2);
	}
}

using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.Extensions {
    /// <summary>
    /// Class DoubleExtension.
    /// </summary>
    public static class DoubleExtension {
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is a helper class.")]
        public static string[] ExtendTypes => new[] { "System.Double" };

        /// <summary>
        /// Returns a <see cref="double"/>. of the addition between the value passed and the value value.
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Add(this double doubleVal, double value) {
            // Double arithmetic never throws. Overflow gives Infinity, e.g.
            // double.MaxValue.Add(double.MaxValue) is PositiveInfinity.
            doubleVal += value;
            return doubleVal;
        }

        /// <summary>
        /// Returns a <see cref="double"/>. of the subtraction between the value passed and the value value.
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Subtract(this double doubleVal, double value) {
            doubleVal -= value;
            return doubleVal;
        }

        /// <summary>
        /// Returns a <see cref="double"/>. of the multiplication between the value passed and the value value.
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Multiply(this double doubleVal, double value) {
            doubleVal *= value;
            return doubleVal;
        }

        /// <summary>
        /// Returns a <see cref="double"/>. of the division between the value passed and the value value.
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Divide(this double doubleVal, double value) {
            // Without this check, dividing by zero would return Infinity or NaN instead of
            // throwing. -0.0 equals 0, so it throws too. The exception is ArithmeticException, not
            // DivideByZeroException.
            if (value == 0) {
                throw new ArithmeticException(nameof(value) + " cannot be 0.");
            }

            doubleVal /= value;
            return doubleVal;
        }

        /// <summary>
        /// Gets the IEEE remaining value of the property value divided by the value passed.
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double IeeeRemainder(this double doubleVal, double value) {
            // Math.IEEERemainder rounds the quotient to the nearest integer, unlike %. So 11 % 3
            // is 2, but the IEEE remainder is 11 - 4 * 3 = -1. A zero divisor would give NaN, so
            // it throws instead.
            if (value == 0) {
                throw new ArithmeticException(nameof(value) + " cannot be 0.");
            }
            return Math.IEEERemainder(doubleVal, value);
        }

        /// <summary>
        /// Determines where this instance is between lower and upper values.
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="lowerValue"></param>
        /// <param name="upperValue"></param>
        /// <returns><see cref="bool"/></returns>
        public static bool Between(this double doubleVal, double lowerValue, double upperValue) {
            // Reversed bounds return false, and both ends are inclusive. CompareTo sorts NaN below
            // every number, so NaN values and bounds follow that order rather than the IEEE
            // comparison rules.
            if (lowerValue > upperValue) {
                return false;
            }

            return doubleVal.CompareTo(lowerValue) >= 0 && doubleVal.CompareTo(upperValue) <= 0;
        }

        /// <summary>
        /// Determines whether this instance is greater than the value passed. Equivalent to doubleVal > value;
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GreaterThan(this double doubleVal, double value) => doubleVal > value;

        /// <summary>
        /// Determines whether this instance is greater than or equal to the value passed. Equivalent to doubleVal >= value;
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqualTo(this double doubleVal, double value) => doubleVal >= value;

        /// <summary>
        /// Determines whether this instance is less than the value passed. Equivalent to doubleVal < value;
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool LessThan(this double doubleVal, double value) => doubleVal < value;

        /// <summary>
        /// Determines whether this instance is less than or equal to the value passed. Equivalent to doubleVal <= value;
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool LessThanOrEqualTo(this double doubleVal, double value) => doubleVal <= value;

        /// <summary>
        /// Determines whether this instance does not equal to the value passed. Equivalent to doubleVal != value;
        /// </summary>
        /// <param name="doubleVal"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool NotEquals(this double doubleVal, double value) => !doubleVal.Equals(value);
    }
}

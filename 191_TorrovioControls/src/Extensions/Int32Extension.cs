using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.Extensions {
    /// <summary>
    /// Class Int32Extension.
    /// </summary>
    public static class Int32Extension {
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is a helper class.")]
        public static string[] ExtendTypes => new[] { "System.Int32" };

        /// <summary>
        /// Returns a <see cref="int"/>. of the addition between the value passed and the value property.
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int Add(this int integer, int value) {
            // Unless the project turns on overflow checking, overflow wraps silently:
            // int.MaxValue.Add(1) gives int.MinValue. The same holds for Subtract and Multiply.
            integer += value;
            return integer;
        }

        /// <summary>
        /// Returns a <see cref="int"/>. of the subtraction between the value passed and the this instance.
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int Subtract(this int integer, int value) {
            integer -= value;
            return integer;
        }

        /// <summary>
        /// Returns a <see cref="int"/>. of the multiplication between the value passed and the value value.
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int Multiply(this int integer, int value) {
            integer *= value;
            return integer;
        }

        /// <summary>
        /// Returns a <see cref="int"/>. of the division between the value passed and the value value.
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int Divide(this int integer, int value) {
            // A zero divisor throws ArithmeticException, not DivideByZeroException. int.MinValue
            // divided by -1 still throws OverflowException from the division itself.
            if (value == 0) {
                throw new ArithmeticException(nameof(value) + " cannot be 0.");
            }

            // Integer division truncates toward zero, so (-7).Divide(2) is -3.
            integer /= value;
            return integer;
        }

        /// <summary>
        /// Calculates the quotient of two 32-bit signed integers and also returns the remainder in an output parameter.
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static int DivRem(this int integer, int value, out int result) {
            // This check turns what would be a DivideByZeroException from Math.DivRem into an
            // ArithmeticException.
            if (value == 0) {
                throw new ArithmeticException(nameof(value) + " cannot be 0.");
            }
            // The quotient is returned and the remainder goes to result. The remainder takes the
            // dividend's sign: (-7).DivRem(2, out r) returns -3 with r = -1.
            return Math.DivRem(integer, value, out result);
        }

        /// <summary>
        /// Determines where this instance is between lower and upper values.
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="lowerValue"></param>
        /// <param name="upperValue"></param>
        /// <returns></returns>
        public static bool Between(this int integer, int lowerValue, int upperValue) {
            // Reversed bounds return false rather than throw, and both ends are inclusive:
            // 10.Between(1, 10) is true.
            if (lowerValue > upperValue) {
                return false;
            }

            return integer.CompareTo(lowerValue) >= 0 && integer.CompareTo(upperValue) <= 0;
        }

        /// <summary>
        /// Increments this instance by 1.
        /// </summary>
        /// <param name="integer"></param>
        /// <returns></returns>
        public static int Increment(this int integer) => integer += 1;

        /// <summary>
        /// Decrements this instance by 1.
        /// </summary>
        /// <param name="integer"></param>
        /// <returns></returns>
        public static int Decrement(this int integer) => integer -= 1;

        /// <summary>
        /// Determines whether this instance is greater than the value passed. Equivalent to integer > value;
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GreaterThan(this int integer, int value) => integer > value;

        /// <summary>
        /// Determines whether this instance is greater than or equal to the value passed. Equivalent to integer >= value;
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqualTo(this int integer, int value) => integer >= value;

        /// <summary>
        /// Determines whether this instance is less than the value passed. Equivalent to integer < value;
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool LessThan(this int integer, int value) => integer < value;

        /// <summary>
        /// Determines whether this instance is less than or equal to the value passed. Equivalent to integer <= value;
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool LessThanOrEqualTo(this int integer, int value) => integer <= value;

        /// <summary>
        /// Determines whether this instance does not equal to the value passed. Equivalent to integer != value;
        /// </summary>
        /// <param name="integer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool NotEquals(this int integer, int value) => integer != value;
    }
}

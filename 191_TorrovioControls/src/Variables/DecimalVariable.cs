/*
 * Keeps a decimal in a connectable variable and offers arithmetic that updates it and comparisons
 * that only read it. Every method locks mValueLock from BaseVariable<decimal>. Updating methods
 * assign through the Value property inside that lock and then return mValue, so the returned
 * number is the one just stored. TryParse and ToString(format) convert between text and the stored
 * number.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.Design;

namespace Torrovio.Controls.Variables
{
    [
    ToolboxBitmap(typeof(DecimalVariable), "ConnectableVariable.ico"),
    ToolboxItem(false),
    ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require),
    DesignName("Decimal"),
    DefaultConnectableMember(nameof(Value), System.Reflection.MemberTypes.Property),
    StartingMember(nameof(Value), System.Reflection.MemberTypes.Property),
    Scope(ConnectableScope.Local),
    Browsable(false)
    ]
    public class DecimalVariable : BaseVariable<decimal>
    {
        /// <summary>
        /// Add a value to the stored decimal value.
        /// </summary>
        /// <param name="value"></param>
        public decimal Add(decimal value)
        {
            lock (mValueLock)
            {
                // Value += value reads through the getter and writes through the setter. Decimal
                // arithmetic is always checked, so a sum beyond decimal.MaxValue throws
                // OverflowException and the stored value stays as it was.
                Value += value;
                return mValue;
            }
        }

        /// <summary>
        /// Subtract a decimal value from the stored decimal value.
        /// </summary>
        /// <param name="value"></param>
        public decimal Subtract(decimal value)
        {
            lock (mValueLock)
            {
                Value -= value;
                return mValue;
            }
        }

        /// <summary>
        /// Multiply the stored decimal value.
        /// </summary>
        /// <param name="value"></param>
        public decimal Multiply(decimal value)
        {
            lock (mValueLock)
            {
                // The result keeps the decimal scale rules: 1.5m times 2m stores 3.0m, which
                // formats as "3.0".
                Value *= value;
                return mValue;
            }
        }

        /// <summary>
        /// Divide the stored decimal value.
        /// </summary>
        /// <param name="value"></param>
        public decimal Divide(decimal value)
        {
            // Checked before taking the lock, so a zero divisor throws ArithmeticException without
            // reading or changing the stored value.
            if (value == 0)
            {
                throw new ArithmeticException("value cannot be 0");
            }

            lock (mValueLock)
            {
                // The quotient is rounded to decimal precision: 1m divided by 3m stores
                // 0.3333333333333333333333333333.
                Value /= value;
                return mValue;
            }
        }

        /// <summary>
        /// Increment the stored decimal value by one (1).
        /// </summary>
        public decimal Increment()
        {
            lock (mValueLock)
            {
                // Prefix ++ on the property reads Value, adds 1, writes the result back through
                // the setter and yields the new value, so a stored 4.5 returns 5.5.
                return ++Value;
            }
        }

        /// <summary>
        /// Decrement the stored decimal value by one (1).
        /// </summary>
        public decimal Decrement()
        {
            lock (mValueLock)
            {
                // Mirrors Increment in the other direction: a stored 0m becomes -1m and is
                // returned.
                return --Value;
            }
        }

        /// <summary>
        /// Is the stored decimal value greater than the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool GreaterThan(decimal value)
        {
            lock (mValueLock)
            {
                return mValue > value;
            }
        }

        /// <summary>
        /// Is the stored decimal value greater than or equal to the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool GreaterThanOrEqualTo(decimal value)
        {
            lock (mValueLock)
            {
                return mValue >= value;
            }
        }

        /// <summary>
        /// Is the stored decimal value less than the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool LessThan(decimal value)
        {
            lock (mValueLock)
            {
                return mValue < value;
            }
        }

        /// <summary>
        /// Is the stored decimal value less than or equal to the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool LessThanOrEqualTo(decimal value)
        {
            lock (mValueLock)
            {
                return mValue <= value;
            }
        }

        /// <summary>
        /// Is the stored decimal value equal in value to the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool Equals(decimal value)
        {
            lock (mValueLock)
            {
                // Decimal equality ignores scale, so a stored 1.0m equals 1.00m even though the
                // two format differently.
                return mValue == value;
            }
        }

        /// <summary>
        /// Is the stored decimal value not equal in value to the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool NotEquals(decimal value)
        {
            lock (mValueLock)
            {
                return mValue != value;
            }
        }

        /// <summary>
        /// Compare the stored decimal value to another decimal value.
        /// </summary>
        /// <param name="value">The decimal value to compare.</param>
        public CompareResult Compare(decimal value)
        {
            lock (mValueLock)
            {
                // Greater means the stored value is the larger one. Scale is ignored here too, so
                // a stored 2.0m compared with 2m gives Equals.
                if (mValue > value)
                {
                    return CompareResult.Greater;
                }
                else if (mValue < value)
                {
                    return CompareResult.Less;
                }
                else
                {
                    return CompareResult.Equals;
                }
            }
        }

        /// <summary>
        /// Gets the string representation of the decimal value using the specified format.
        /// </summary>
        /// <param name="format"></param>
        public string ToString(string format)
        {
            lock (mValueLock)
            {
                // A null or empty format falls back to the default format, which keeps the stored
                // scale, so 1.50m prints as "1.50" in the current culture.
                if (string.IsNullOrEmpty(format))
                {
                    return mValue.ToString();
                }

                // Standard and custom numeric formats apply. For example, "N2" turns 1234.5m into
                // "1,234.50" under a culture that uses commas to group digits.
                return mValue.ToString(format);
            }
        }

        /// <summary>
        /// Tries to create the decimal value from a string.
        /// </summary>
        /// <param name="input">The value to parse.</param>
        /// <param name="output">The variable where the resulting value is stored.</param>
        public bool TryParse(string input, out decimal output)
        {
            // Null or empty input returns false with output set to 0, without taking the lock and
            // without changing Value.
            if (string.IsNullOrEmpty(input))
            {
                output = 0m;
                return false;
            }

            lock (mValueLock)
            {
                // Parses with the current culture's number format. On success the number is stored
                // and returned through output. On failure output is 0 and Value is left alone.
                if (decimal.TryParse(input, out output))
                {
                    Value = output;
                    return true;
                }

                return false;
            }
        }
    }
}

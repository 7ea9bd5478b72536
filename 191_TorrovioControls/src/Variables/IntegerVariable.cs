/*
 * Keeps an int in a connectable variable and offers arithmetic, comparison, formatting and
 * parsing, each run under mValueLock from BaseVariable<int>. Updating methods assign through the
 * Value property while holding the lock and then return the stored number, so concurrent callers
 * that use the same lock never see a half-finished update. Comparisons and ToString only read, and
 * TryParse writes only when parsing succeeds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.Design;

namespace Torrovio.Controls.Variables
{
    [
    ToolboxBitmap(typeof(IntegerVariable), "ConnectableVariable.ico"),
    ToolboxItem(false),
    ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require),
    DesignName("Integer"),
    DefaultConnectableMember(nameof(Value), System.Reflection.MemberTypes.Property),
    StartingMember(nameof(Value), System.Reflection.MemberTypes.Property),
    Scope(ConnectableScope.Local),
    Browsable(false)
    ]
    public class IntegerVariable : BaseVariable<int>
    {
        /// <summary>
        /// Add a value to the stored int value.
        /// </summary>
        /// <param name="value"></param>
        public int Add(int value)
        {
            lock (mValueLock)
            {
                // In an unchecked context, int addition wraps: int.MaxValue + 1 stores
                // int.MinValue without an exception.
                Value += value;
                return mValue;
            }
        }

        /// <summary>
        /// Subtract a int value from the stored int value.
        /// </summary>
        /// <param name="value"></param>
        public int Subtract(int value)
        {
            lock (mValueLock)
            {
                Value -= value;
                return mValue;
            }
        }

        /// <summary>
        /// Multiply the stored int value.
        /// </summary>
        /// <param name="value"></param>
        public int Multiply(int value)
        {
            lock (mValueLock)
            {
                // Multiplication wraps the same way, so 65536 times 65536 stores 0.
                Value *= value;
                return mValue;
            }
        }

        /// <summary>
        /// Divide the stored int value.
        /// </summary>
        /// <param name="value"></param>
        public int Divide(int value)
        {
            // Checked before the lock, so a zero divisor throws ArithmeticException and the stored
            // value is untouched.
            if (value == 0)
            {
                throw new ArithmeticException("value cannot be 0.");
            }

            lock (mValueLock)
            {
                // Integer division truncates toward zero: 7 / 2 stores 3, and -7 / 2 stores -3.
                Value /= value;
                return mValue;
            }
        }

        /// <summary>
        /// Increment the stored int value by one (1).
        /// </summary>
        public int Increment()
        {
            lock (mValueLock)
            {
                // Reads through the getter, writes through the setter and returns the local
                // result. Under unchecked arithmetic, int.MaxValue wraps to int.MinValue.
                int result = Value + 1;
                Value = result;
                return result;
            }
        }

        /// <summary>
        /// Decrement the stored int value by one (1).
        /// </summary>
        public int Decrement()
        {
            lock (mValueLock)
            {
                int result = Value - 1;
                Value = result;
                return result;
            }
        }

        /// <summary>
        /// Is the stored int value greater than the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool GreaterThan(int value)
        {
            lock (mValueLock)
            {
                return mValue > value;
            }
        }

        /// <summary>
        /// Is the stored int value greater than or equal to the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool GreaterThanOrEqualTo(int value)
        {
            lock (mValueLock)
            {
                return mValue >= value;
            }
        }

        /// <summary>
        /// Is the stored int value less than the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool LessThan(int value)
        {
            lock (mValueLock)
            {
                return mValue < value;
            }
        }

        /// <summary>
        /// Is the stored int value less than or equal to the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool LessThanOrEqualTo(int value)
        {
            lock (mValueLock)
            {
                return mValue <= value;
            }
        }

        /// <summary>
        /// Is the stored int value equal in value to the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool Equals(int value)
        {
            lock (mValueLock)
            {
                // Plain value equality, the same as ==, with no tolerance.
                return mValue.Equals(value);
            }
        }

        /// <summary>
        /// Is the stored int value not equal in value to the specified value.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns></returns>
        public bool NotEquals(int value)
        {
            lock (mValueLock)
            {
                return mValue != value;
            }
        }

        /// <summary>
        /// Compare the stored int value to another int value.
        /// </summary>
        /// <param name="value">The int value to compare.</param>
        public CompareResult Compare(int value)
        {
            lock (mValueLock)
            {
                // Greater means the stored value is the larger one. With 5 stored, Compare(3)
                // returns Greater and Compare(5) returns Equals.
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
        /// Gets the string representation of the int value using the specified format.
        /// </summary>
        /// <param name="format"></param>
        public string ToString(string format)
        {
            lock (mValueLock)
            {
                // A null or empty format falls back to the default, so 1234 prints as "1234". With
                // "N0" it prints with the current culture's digit group separators.
                if (string.IsNullOrEmpty(format))
                {
                    return mValue.ToString();
                }

                return mValue.ToString(format);
            }
        }

        /// <summary>
        /// Tries to create the int value from a string.
        /// </summary>
        /// <param name="input">The value to parse.</param>
        /// <param name="output">The variable where the resulting value is stored.</param>
        public bool TryParse(string input, out int output)
        {
            // Null or empty input returns false with output set to 0, and Value stays as it was.
            if (string.IsNullOrEmpty(input))
            {
                output = 0;
                return false;
            }

            lock (mValueLock)
            {
                // int.TryParse uses the current culture and accepts surrounding whitespace and a
                // leading sign. Text outside the int range, such as "3000000000", fails instead of
                // wrapping.
                if (int.TryParse(input, out output))
                {
                    Value = output;
                    return true;
                }

                return false;
            }
        }
    }
}

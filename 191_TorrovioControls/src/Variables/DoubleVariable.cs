/*
 * Keeps a double in a connectable variable and runs every arithmetic and comparison method under
 * mValueLock. Updates assign through Value inside the lock and return the new number. Equals is
 * the one comparison that is not exact: it allows a small tolerance scaled to the stored value,
 * and NotEquals is built on it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.Design;

namespace Torrovio.Controls.Variables
{
    [
    ToolboxBitmap(typeof(DoubleVariable), "ConnectableVariable.ico"),
    ToolboxItem(false),
    ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require),
    DesignName("Double"),
    DefaultConnectableMember(nameof(Value), System.Reflection.MemberTypes.Property),
    StartingMember(nameof(Value), System.Reflection.MemberTypes.Property),
    Scope(ConnectableScope.Local),
    Browsable(false)
    ]
    public class DoubleVariable : BaseVariable<double>
    {
        public double Add(double value)
        {
            lock (mValueLock)
            {
                Value += value;
                return mValue;
            }
        }

        public double Subtract(double value)
        {
            lock (mValueLock)
            {
                Value -= value;
                return mValue;
            }
        }

        public double Multiply(double value)
        {
            lock (mValueLock)
            {
                Value *= value;
                return mValue;
            }
        }

        public double Divide(double value)
        {
            // Zero is refused before the lock. Without this check, double division would not throw
            // but would store an infinity or NaN.
            if (value == 0)
            {
                throw new ArithmeticException("value cannot be 0");
            }

            lock (mValueLock)
            {
                Value /= value;
                return mValue;
            }
        }

        public double Increment()
        {
            lock (mValueLock)
            {
                // Reads through the Value getter, writes through the setter and returns the local
                // result instead of reading Value again.
                double result = Value + 1;
                Value = result;
                return result;
            }
        }

        public double Decrement()
        {
            lock (mValueLock)
            {
                double result = Value - 1;
                Value = result;
                return result;
            }
        }

        public bool GreaterThan(double value)
        {
            lock (mValueLock)
            {
                return mValue > value;
            }
        }

        public bool GreaterThanOrEqualTo(double value)
        {
            lock (mValueLock)
            {
                return mValue >= value;
            }
        }

        public bool LessThan(double value)
        {
            lock (mValueLock)
            {
                return mValue < value;
            }
        }

        public bool LessThanOrEqualTo(double value)
        {
            lock (mValueLock)
            {
                return mValue <= value;
            }
        }

        public bool Equals(double value)
        {
            lock (mValueLock)
            {
                // The tolerance e is the smaller of 0.001% of the stored magnitude and 0.00001.
                // With 2.0 stored, e = min(0.00002, 0.00001) = 0.00001, so 2.000008 counts as
                // equal and 2.00002 does not. With 0.5 stored, e is 0.000005. With 0 stored, e is
                // 0 and only an exact match counts.
                double e = Math.Min(Math.Abs(mValue * .00001), 0.00001);
                return Math.Abs(mValue - value) <= e;
            }
        }

        public bool NotEquals(double value)
        {
            // Negates the tolerant Equals and takes the lock through that call, so values within
            // the tolerance are not reported as not equal.
            return !this.Equals(value);
        }

        public CompareResult Compare(double value)
        {
            lock (mValueLock)
            {
                // Compare is exact, unlike Equals. With 2.0 stored, Compare(2.000008) returns
                // Less, while Equals(2.000008) is true.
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

        public bool TryParse(string input, out double output)
        {
            if (string.IsNullOrEmpty(input))
            {
                output = 0d;
                return false;
            }

            lock (mValueLock)
            {
                // Parses with the current culture. Only a successful parse replaces Value; after a
                // failure, output is 0.
                bool result = Double.TryParse(input, out output);
                if (result)
                {
                    Value = output;
                }

                return result;
            }
        }

        /// <summary>
        /// Formats the value using the specified standard format string.
        /// </summary>
        /// <param name="format"></param>
        public string ToString(string format)
        {
            lock (mValueLock)
            {
                if (string.IsNullOrEmpty(format))
                {
                    return mValue.ToString();
                }

                return mValue.ToString(format);
            }
        }
    }
}

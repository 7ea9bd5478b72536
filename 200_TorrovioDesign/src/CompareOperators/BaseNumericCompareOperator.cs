/*
 * Shared engine for the numeric ordering operators. At runtime both values are converted to
 * decimal and passed to PerformDecimalCompare. For generated code each operand becomes a numeric
 * C# fragment, and the two are joined with CodeExpressionOperator. Subclasses supply only those
 * two members. Null or unsupported operands make Compare return false but make GetCodeExpression
 * throw.
 */
using System;
using System.Globalization;
using Torrovio.RaltaRix;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The base numeric CompareOperator.</summary>
    public abstract class BaseNumericCompareOperator : BaseCompareOperator
    {
        /// <summary>
        /// Gets the operator that will be used when generating code expressions. (Ex: > or &lt;)
        /// </summary>
        protected abstract string CodeExpressionOperator
        {
            get;
        }

        /// <summary>Performs the decimal compare.</summary>
        /// <param name="actualValue">The actual value.</param>
        /// <param name="expectedValue">The expected value.</param>
        /// <returns>Whether the comparison succeeded or not.</returns>
        protected abstract bool PerformDecimalCompare(decimal actualValue, decimal expectedValue);

        /// <inheritdoc />
        public override bool SupportsType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Only primitive numerics pass, such as int, long, double and byte. char and bool are
            // primitives but are rejected, and non-primitive types such as decimal and string
            // return false.
            return (type.IsPrimitive && (type != typeof(char)) && (type != typeof(bool)));
        }

        /// <inheritdoc />
        public override bool Compare(object actualValue, object expectedValue)
        {
            if ((actualValue == null) || (expectedValue == null))
            {
                return false;
            }

            // Both runtime types must pass SupportsType. For example, 5 and 4.5 become 5m and
            // 4.5m, so GreaterThan returns true, while a string "5" returns false here.
            if (SupportsType(actualValue.GetType()) && SupportsType(expectedValue.GetType()))
            {
                // Convert.ToDecimal throws OverflowException for a double that is NaN, infinite or
                // beyond the decimal range.
                var actualDecimal = Convert.ToDecimal(actualValue);
                var expectedDecimal = Convert.ToDecimal(expectedValue);
                return PerformDecimalCompare(actualDecimal, expectedDecimal);
            }

            return false;
        }

        /// <inheritdoc />
        public override string GetCodeExpression(Models.ICompareCodeOperand leftOperand, Models.ICompareCodeOperand rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            if (leftOperand == null)
            {
                throw new ArgumentNullException(nameof(leftOperand));
            }

            if (rightOperand == null)
            {
                throw new ArgumentNullException(nameof(rightOperand));
            }

            if (!TryGetNumericString(leftOperand, out string leftNumericStr))
            {
                throw new ArgumentException(nameof(leftOperand));
            }

            if (!TryGetNumericString(rightOperand, out string rightNumericStr))
            {
                throw new ArgumentException(nameof(rightOperand));
            }

            // An int parameter named count against the literal 10 under GreaterThan gives "count >
            // 10".
            return $"{leftNumericStr} {CodeExpressionOperator} {rightNumericStr}";
        }

        /// <inheritdoc />
        public override string GetXPathIntermediateCodeExpression(object leftOperand, object rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            if (leftOperand == null)
            {
                throw new ArgumentNullException(nameof(leftOperand));
            }

            if (rightOperand == null)
            {
                throw new ArgumentNullException(nameof(rightOperand));
            }

            // Operands are joined through their own ToString without type checks; 3 and 7 under
            // LowerThanOrEquals give "3 <= 7".
            return $"{leftOperand} {CodeExpressionOperator} {rightOperand}";
        }

        private bool TryGetNumericString(Models.ICompareCodeOperand operand, out string numericString)
        {
            numericString = null;

            switch (operand)
            {
                case Models.CompareOperandParameter parameter:
                    // String and SensitiveData parameters are wrapped in decimal.Parse with the
                    // invariant culture, and a null value parses as "0". The generated text names
                    // CultureInfo unqualified, so it compiles only where System.Globalization is
                    // imported.
                    if (parameter.Type == typeof(string) || typeof(SensitiveData).IsAssignableFrom(parameter.Type))
                    {
                        numericString = "decimal.Parse(" + parameter.ToStringCode + " ?? \"0\", CultureInfo.InvariantCulture)";
                    }
                    else if (SupportsType(parameter.Type))
                    {
                        // Numeric parameters are emitted by Name, whereas the string case above
                        // uses ToStringCode.
                        numericString = parameter.Name;
                    }
                    else
                    {
                        return false;
                    }

                    return true;

                case Models.CompareOperandLiteral literal:
                    if (literal.Value is IConvertible convertible
                        && SupportsType(literal.Type))
                    {
                        // Invariant formatting keeps the decimal point, so 2.5 renders as "2.5"
                        // under any current culture.
                        numericString = convertible.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }

                    // A literal whose value is not IConvertible, or whose Type is unsupported,
                    // falls through to the false return.
                    break;
                default:
                    return false;
            }

            return false;
        }
    }
}

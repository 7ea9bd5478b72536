/*
 * Base for equality-style operators, where IsInverseComparison turns equals into not-equals. The
 * runtime comparison converts the expected value to the actual value's type before calling Equals,
 * so int 5 and "5" match. GetCodeExpression builds a C# snippet around null-conditional Equals
 * calls. GetXPathIntermediateCodeExpression builds a simpler expression that uses == or != and
 * uses Equals only for strings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Design.Models;
#nullable enable

namespace Torrovio.Design.CompareOperators
{    public abstract class BaseEqualCompareOperator : BaseCompareOperator
    {
        public override bool SupportsType(System.Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // Primitives, string and DateTime are supported; decimal and other non-primitive value
            // types are not.
            return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime);
        }

        public override bool Compare(object? actualValue, object? expectedValue)
        {
            return IsInverseComparison ? !(PerformEqualsComparison(actualValue, expectedValue)) : PerformEqualsComparison(actualValue, expectedValue);
        }

        public override string GetCodeExpression(ICompareCodeOperand leftOperand, ICompareCodeOperand rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            if (leftOperand == null) throw new ArgumentNullException(nameof(leftOperand));
            if (rightOperand == null) throw new ArgumentNullException(nameof(rightOperand));

            // The left side must be a parameter; any other operand type throws, with the parameter
            // name as the message.
            var leftOperandParameter = leftOperand as CompareOperandParameter ?? throw new ArgumentException(nameof(leftOperand));
            var rightOperandLiteral = rightOperand as CompareOperandLiteral;

            // Handle null checks.
            if (rightOperandLiteral != null && rightOperandLiteral.Value == null)
            {
                // A null literal becomes "x == null" or "x != null", except for strings: there the
                // literal's own Value is overwritten with an empty string and the normal Equals
                // path continues.
                var equality = IsInverseComparison ? "!=" : "==";
                if (rightOperand.Type != typeof(string))
                    return leftOperandParameter.Name + " " + equality + " null";
                else
                    rightOperandLiteral.Value = string.Empty;
            }

            string? rightOperandToUse;

            // Inline nullable bool parameters that are on the right-hand side of a '.Equals'
            // operation with bool variables on the left-hand side.
            if (rightOperand is CompareOperandParameter &&
                rightOperand.Type != typeof(bool) && leftOperand.Type == typeof(bool))
            {
                // For a string parameter s this gives "s?.ToLowerInvariant()"; the "?" is added
                // only for reference and Nullable types.
                rightOperandToUse = rightOperand.ToStringCode + GetNullCheck(rightOperand.Type) + ".ToLowerInvariant()";
            }
            else
            {
                rightOperandToUse = rightOperand.ToStringCode;
            }

            // Equals is compared to true for equality and to false for inverse operators, giving
            // "(a?.Equals(b) == true)" or "(a?.Equals(b) == false)".
            var bScreenCase = (!IsInverseComparison).ToString().ToLowerInvariant();

            // With IgnoreCase the generated call is EqualsIgnoreCase rather than Equals.
            return $"({leftOperand.ToStringCode}{GetNullCheck(leftOperand.Type)}.Equals{GetIgnoreCaseString(compareOptions)}" +
                   $"({rightOperandToUse}) == {bScreenCase})";
        }

        public override string GetXPathIntermediateCodeExpression(object leftOperand, object? rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            if (leftOperand == null) throw new ArgumentNullException(nameof(leftOperand));

            var equality = IsInverseComparison ? "!=" : "==";
            // A null right side becomes "left == null" or "left != null".
            if (rightOperand == null)
            {
                return $"{leftOperand} {equality} null";
            }

            var inverseComparison = IsInverseComparison ? "!" : string.Empty;

            // Strings are quoted through the literal operand and compared with Equals, with a
            // leading "!" for inverse operators, for example "!name.Equals(<quoted>)".
            if (rightOperand is string str)
            {
                var opd = new CompareOperandLiteral(rightOperand);
                return $"{inverseComparison}{leftOperand}.Equals{GetIgnoreCaseString(compareOptions)}({opd.ToStringCode})";
            }

            // Bools are lowercased so True renders as true; other values are written through their
            // default string form.
            if (rightOperand is bool b)
            {
                rightOperand = rightOperand.ToString()!.ToLower();
            }


            return $"{leftOperand} {equality} {rightOperand}";
        }

        private bool PerformEqualsComparison(object? actualValue, object? expectedValue)
        {
            // A null actual value matches only a null expected value; a null expected value
            // against a non-null actual value ends at Equals(null).
            if (actualValue == null) return expectedValue == null;

            if (actualValue is IConvertible && expectedValue is IConvertible)
            {
                try
                {
                    // Example: actual int 5 and expected "5" convert to int 5 and match, while "x"
                    // throws FormatException and gives false. Other conversion exceptions are not
                    // caught here.
                    var convertedExpectedValue = Convert.ChangeType(expectedValue, actualValue.GetType());
                    return actualValue.Equals(convertedExpectedValue);
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            return actualValue.Equals(expectedValue);
        }

        private string GetNullCheck(System.Type type)
        {
            // Returns "?" for reference and Nullable types so generated member access is
            // null-conditional; plain value types get nothing.
            return !type.IsValueType || Nullable.GetUnderlyingType(type) != null ? "?" : string.Empty;
        }
    }
}

/*
 * Shared engine for the string operators. Subclasses name the string method used in generated code
 * and perform only the positive test. This base applies IsInverseComparison both to the runtime
 * result and to the generated expressions, and it supports only the string type.
 */
using System;
using Torrovio.Design.Models;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The base string CompareOperator.</summary>
    public abstract class BaseStringCompareOperator : BaseCompareOperator
    {
        /// <summary>Gets the name of the method to use on generated code expressions. (ex: Contains, StartsWith, EndsWith)</summary>
        protected abstract string CodeExpressionMethod
        {
            get;
        }

        /// <summary>Performs the string compare.</summary>
        /// <param name="actualValue">The actual value.</param>
        /// <param name="expectedValue">The expected value.</param>
        /// <returns>Whether the comparison succeeded or not.</returns>
        protected abstract bool PerformStringCompare(string actualValue, string expectedValue);

        /// <inheritdoc />
        public override bool SupportsType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return type == typeof(string);
        }

        /// <inheritdoc />
        public override bool Compare(object actualValue, object expectedValue)
        {
            // Inverse operators pass a null actual value whenever an expected value exists:
            // NotContains(null, "a") is true, and NotContains(null, null) is false.
            if (IsInverseComparison)
            {
                if (actualValue == null)
                {
                    return (expectedValue != null);
                }

                // If we're doing an inverse comparison without a null actualValue, then we can fall through and just do the inverse of a normal comparison.
            }
            else if ((actualValue == null) || (expectedValue == null))
            {
                return false;
            }

            // Non-string values fail in both the plain and the inverse form. For example,
            // NotContains("abc", "b") runs Contains, gets true and returns false.
            if (actualValue is string actualValueStr && expectedValue is string expectedValueStr)
            {
                if (IsInverseComparison)
                {
                    return !PerformStringCompare(actualValueStr, expectedValueStr);
                }

                return PerformStringCompare(actualValueStr, expectedValueStr);
            }

            return false;
        }

        /// <inheritdoc />
        public override string GetCodeExpression(ICompareCodeOperand leftOperand, ICompareCodeOperand rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            if (leftOperand == null)
            {
                throw new ArgumentNullException(nameof(leftOperand));
            }

            if (rightOperand == null)
            {
                throw new ArgumentNullException(nameof(rightOperand));
            }

            // A null literal on the right is emitted as an empty string literal, so the generated
            // call receives "" rather than null.
            var rightOperandStr = rightOperand is CompareOperandLiteral literal && literal.Value == null ? "\"\"" : rightOperand.ToStringCode;
            
            // Plain operators compare the call result with true and inverse ones with false, so
            // Contains yields "== true" and NotContains yields "== false".
            var inverseComparisonBool = (!IsInverseComparison).ToString().ToLowerInvariant();

            // The ?. turns a null left side into a null bool, which equals neither true nor false,
            // so the expression is false in both forms.
            return $"({leftOperand.ToStringCode}?.{CodeExpressionMethod}{GetIgnoreCaseString(compareOptions)}({rightOperandStr}) == {inverseComparisonBool})";
        }

        /// <inheritdoc />
        public override string GetXPathIntermediateCodeExpression(object leftOperand, object rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            if (leftOperand == null)
            {
                throw new ArgumentNullException(nameof(leftOperand));
            }

            // Inverse operators prefix the call with "!"; the left operand is emitted without a
            // null-conditional.
            var negation = IsInverseComparison ? "!" : string.Empty;
            if (rightOperand == null)
            {
                return $"{negation}{leftOperand}.{CodeExpressionMethod}{GetIgnoreCaseString(compareOptions)}(\"\")";
            }

            // Wrapping the raw value in CompareOperandLiteral reuses its ToStringCode rendering
            // for the argument.
            var rightOperandLiteral = new CompareOperandLiteral(rightOperand);
            return $"{negation}{leftOperand}.{CodeExpressionMethod}{GetIgnoreCaseString(compareOptions)}({rightOperandLiteral.ToStringCode})";
        }
    }
}

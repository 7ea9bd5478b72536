/*
 * Base for date comparisons. It accepts only DateTime, unwraps both values and leaves the ordering
 * test to PerformDateTimeCompare in subclasses. For code generation it builds a C# expression with
 * the subclass's CodeExpressionOperator, parsing non-parameter operands with the invariant
 * culture.
 */
using System;
using System.Globalization;
using Torrovio.Design.Models;
#nullable enable

namespace Torrovio.Design.CompareOperators
{    public abstract class BaseDateTimeCompareOperator : BaseCompareOperator
    {
        public override bool SupportsType(System.Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return type == typeof(DateTime);
        }

        public override bool Compare(object? actualValue, object? expectedValue)
        {
            // A null or non-DateTime value on either side makes the comparison false rather than
            // throwing.
            if (actualValue is DateTime actualDate && expectedValue is DateTime expectedDate)
            {
                return PerformDateTimeCompare(actualDate, expectedDate);
            }

            return false;
        }

        public override string GetCodeExpression(ICompareCodeOperand leftOperand, ICompareCodeOperand rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            if (leftOperand == null) throw new ArgumentNullException(nameof(leftOperand));
            if (rightOperand == null) throw new ArgumentNullException(nameof(rightOperand));

            // A parameter operand is used by its name; any other operand's code text is wrapped in
            // DateTime.Parse.
            var leftOperandToUse = leftOperand is CompareOperandParameter parameterLeft
                ? parameterLeft.Name
                : $"DateTime.Parse({leftOperand.ToStringCode}, CultureInfo.InvariantCulture)";

            var rightOperandToUse = rightOperand.ToStringCode;
            // A right-hand parameter is given a fallback of the default DateTime literal through
            // "??", so the generated Parse call has a value when the parameter is null.
            if (rightOperand is CompareOperandParameter)
            {
                var defaultDateTimeString = new CompareOperandLiteral(default(DateTime)).ToStringCode;
                rightOperandToUse += " ?? " + defaultDateTimeString;
            }

            // For example, with parameter d on the left and an After operator this yields "d >
            // DateTime.Parse(<right>, CultureInfo.InvariantCulture)".
            return $"{leftOperandToUse} {CodeExpressionOperator} DateTime.Parse({rightOperandToUse}, CultureInfo.InvariantCulture)";
        }

        protected abstract bool PerformDateTimeCompare(DateTime actualValue, DateTime expectedValue);

        protected abstract string CodeExpressionOperator { get; }
    }
}

/*
 * Shared logic for the null-check operators. The inverse flag alone decides whether a value must
 * be null or non-null. No value editor is needed, and generated code compares only the left
 * operand with null.
 */
using System;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The base IsNull or IsNotNull CompareOperator.</summary>
    public abstract class BaseIsNullCompareOperator : BaseCompareOperator
    {
        /// <inheritdoc />
        public override bool ValueEditorRequired => false;

        /// <inheritdoc />
        public override bool SupportsType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Primitives, string, DateTime and all exception types are not offered this check.
            // Every other type returns true, including decimal and Nullable<int>, since neither is
            // primitive.
            if (type.IsPrimitive ||
                (type == typeof(string)) ||
                (type == typeof(DateTime)) ||
                (type == typeof(Exception)) ||
                type.IsSubclassOf(typeof(Exception)))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override bool Compare(object actualValue, object expectedValue)
        {
            // expectedValue is ignored; IsNotNull on "x" is true, and IsNull on null is true.
            return IsInverseComparison ? (actualValue != null) : (actualValue == null);
        }

        /// <inheritdoc />
        public override string GetCodeExpression(Models.ICompareCodeOperand leftOperand, Models.ICompareCodeOperand rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            if (leftOperand == null)
            {
                throw new ArgumentNullException(nameof(leftOperand));
            }

            string leftString;
            switch (leftOperand)
            {
                case Models.CompareOperandParameter parameter:
                    leftString = parameter.Name;
                    break;

                case Models.CompareOperandLiteral literal:
                    leftString = literal.ToStringCode;
                    break;

                default:
                    throw new ArgumentException(nameof(leftOperand));
            }

            // The right operand and the options are ignored; a parameter named total under
            // IsNotNull yields "total != null".
            return IsInverseComparison ? $"{leftString} != null" : $"{leftString} == null";
        }
    }
}

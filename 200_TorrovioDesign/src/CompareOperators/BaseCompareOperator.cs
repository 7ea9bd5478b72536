/*
 * Shared base for compare operators. Subclasses supply type support, the raw comparison and code
 * generation. This class wraps the comparison with a failure message built from the operator's
 * description. The XPath expression is empty unless a subclass overrides it, and a helper supplies
 * the ignore-case suffix for generated method names.
 */
using System.Diagnostics.CodeAnalysis;
using Torrovio.Design.Models;
using Torrovio.RaltaRix.Query;
using Torrovio.Studio.Shared.Extensions;
#nullable enable

namespace Torrovio.Design.CompareOperators
{    [ExcludeFromCodeCoverage]
    public abstract class BaseCompareOperator : ICompareOperator
    {
        public const string COMPARE_IGNORE_CASE = "IgnoreCase";

        public abstract bool SupportsType(System.Type type);

        public abstract bool Compare(object? actualValue, object? expectedValue);

        public bool Compare(object? actualValue, object? expectedValue, out string validationMessage)
        {
            var result = Compare(actualValue, expectedValue);
            // On failure the message pairs the description with the expected value, for example
            // 'After 1/1/2020' against the actual value; on success the message is empty, never
            // null.
            validationMessage = result ? string.Empty : $"Expected value is : '{Description} {expectedValue}' but actual value is : \"{actualValue}\"";
            return result;
        }

        public abstract string GetCodeExpression(ICompareCodeOperand leftOperand, ICompareCodeOperand rightOperand, CompareOptions compareOptions = CompareOptions.None);

        public virtual string GetXPathIntermediateCodeExpression(object leftOperand, object? rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            return string.Empty;
        }

        public virtual CompareOperator Id { get; }

        public virtual string Description => Id.GetEnumDescription()!;

        public virtual bool ValueEditorRequired { get; } = true;

        /// <summary>
        /// Defaults to false; equality subclasses read it to negate their result and generated
        /// expressions.
        /// </summary>
        public virtual bool IsInverseComparison { get; }

        protected internal string GetIgnoreCaseString(CompareOptions compareOptions)
        {
            // Only the exact IgnoreCase option yields the suffix, which callers append to "Equals"
            // to form "EqualsIgnoreCase"; any other option gives an empty string.
            if (compareOptions != CompareOptions.IgnoreCase) return string.Empty;
            return COMPARE_IGNORE_CASE;
        }
    }
}

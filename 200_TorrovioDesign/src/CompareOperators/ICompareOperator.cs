using System;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>Provides logic for comparing two objects.</summary>
    public interface ICompareOperator
    {
        /// <summary>Gets the ID of the operator.</summary>
        CompareOperator Id { get; }

        /// <summary>Gets the description of the operator.</summary>
        string Description { get; }

        /// <summary>Gets the value indicating whether a value editor is required when using the operator.</summary>
        bool ValueEditorRequired { get; }

        /// <summary>Indicates if the operator supports a type.</summary>
        /// <param name="type">The type to check for supported.</param>
        /// <returns>True if the operator supports the type, false otherwise.</returns>
        bool SupportsType(Type type);

        /// <summary>Compares the two values.</summary>
        /// <param name="actualValue">The actual value.</param>
        /// <param name="expectedValue">The expected value.</param>
        /// <returns>True if the comparison is true, false otherwise.</returns>
        bool Compare(object actualValue, object expectedValue);

        /// <summary>Compares the two values.</summary>
        /// <param name="actualValue">The actual value.</param>
        /// <param name="expectedValue">The expected value.</param>
        /// <param name="validationMessage">An error message if the comparison fails due to invalid or missing input.</param>
        /// <returns>True if the comparison is true, false otherwise.</returns>
        bool Compare(object actualValue, object expectedValue, out string validationMessage);

        /// <summary>Gets the corresponding code expression for this operator.</summary>
        /// <param name="leftOperand">The left compare operand.</param>
        /// <param name="rightOperand">The right compare operand.</param>
        /// <param name="compareOptions">Options to be used for generating the expression. (e.g. Determines whether string comparisons should be case insensitive.)</param>
        /// <returns>The corresponding code expression.</returns>
        string GetCodeExpression(Models.ICompareCodeOperand leftOperand, Models.ICompareCodeOperand rightOperand, CompareOptions compareOptions = CompareOptions.None);

        /// <summary>Gets the corresponding intermediate format code expression. Returns lower case "true"/"false" as needed to be interpreted by BaseXPathCompileTask. Used for context-free My Query compares.</summary>
        /// <param name="leftOperand">The object whose value is to be returned as a string.</param>
        /// <param name="rightOperand">The expected value.</param>
        /// <param name="compareOptions">Options to be used for generating the expression. (e.g. Determines whether string comparisons should be case insensitive.)</param>
        /// <returns>The corresponding code expression.</returns>
        string GetXPathIntermediateCodeExpression(object leftOperand, object rightOperand, CompareOptions compareOptions = CompareOptions.None);
    }
}

/*
 * Operand contract used by the compare operators' code generation. They read ToStringCode or Type,
 * and switch on CompareOperandParameter or CompareOperandLiteral where they need a name or a
 * value.
 */
using System;

namespace Torrovio.Design.Models
{
    /// <summary>Generic interface representing both compare operands for ease of passing both parameters and literal values without having the CompareOperators aware of the specific subclasses.</summary>
    public interface ICompareCodeOperand
    {
        /// <summary>The type of the operand.</summary>
        Type Type
        {
            get;
            set;
        }

        /// <summary>The string that be used to inject this operand as code.</summary>
        string ToStringCode
        {
            get;
        }
    }
}

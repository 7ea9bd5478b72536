/*
 * Contract for turning an expression and typed identifiers into class source.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Script.Expression;

namespace RaltaRix.Script.Design.Expression
{
    public interface IExpressionCodeGenerator
    {
        string GenerateExpressionSource(string expression, IEnumerable<ExpressionIdentifier> identifiers, Type resultType);
    }
}

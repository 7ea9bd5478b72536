using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace RaltaRix.Script.Expression
{
    /// <summary>
    /// Finds the identifiers of an expression: the names it reads that are not a member of something else
    /// (in <c>Customer.Length &gt; 3</c> only <c>Customer</c>), outside string literals and keywords.
    /// </summary>
    public static class ExpressionHelper
    {
        /// <summary>
        /// The identifiers of the expression keyed by the index in the expression text where each use starts;
        /// a name used twice stands twice.
        /// </summary>
        public static SortedList<int, string> GetIdentifiersByPosition(string expression)
        {
            var identifiers = new SortedList<int, string>();
            if (string.IsNullOrWhiteSpace(expression))
            {
                return identifiers;
            }

            foreach (var node in SyntaxFactory.ParseExpression(expression).DescendantNodesAndSelf())
            {
                if (node is IdentifierNameSyntax name && !name.IsMissing
                    && !(name.Parent is MemberAccessExpressionSyntax memberAccess && memberAccess.Name == name))
                {
                    identifiers[name.SpanStart] = name.Identifier.ValueText;
                }
            }

            return identifiers;
        }
    }
}

using System.Collections.ObjectModel;

namespace RaltaRix.Script.Expression
{
    /// <summary>
    /// The identifiers of an <see cref="ExpressionEval"/>, in the order they first appear in its expression.
    /// </summary>
    public class ExpressionIdentifierCollection : Collection<ExpressionIdentifier>
    {
    }
}

/*
 * Contract for checking generated expression source, identified by component.
 */
using RaltaRix.Design;

namespace RaltaRix.Script.Design.Expression
{
    public interface IExpressionValidator
    {
        bool Validate(ComponentIdentity expressionId, string expressionSource);
    }
}

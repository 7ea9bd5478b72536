/*
 * Declares evaluating a boolean expression string, returning the result and a message through an
 * out parameter.
 */
namespace Torrovio.Design.Services;

public interface IBooleanExpressionExecutor
{
    bool Evaluate(string expression, out string message);
}

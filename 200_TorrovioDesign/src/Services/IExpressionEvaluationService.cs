/*
 * Declares checks on expressions over conditions keyed by int. One tests validity against a set of
 * condition ids, the other evaluates against a map from id to bool, and both return a message.
 */
using System.Collections.Generic;

namespace Torrovio.Design.Services;

public interface IExpressionEvaluationService
{
    bool IsExpressionValid(IEnumerable<int> conditions, string expression, out string message);

    bool Evaluate(IDictionary<int, bool> conditions, string expression, out string message);
}

/*
 * A connection block that can list its evaluation fittings for debug-time evaluation.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using System.Collections.Generic;

namespace RaltaRix.Automation.Design.Debugging
{
    public interface IEvaluationBlock : IConnectionBlock
    {
        IEnumerable<IEvaluationFitting> GetEvaluationFittings();
    }
}

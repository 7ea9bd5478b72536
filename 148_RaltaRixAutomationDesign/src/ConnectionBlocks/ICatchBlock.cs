/*
 * A flex-fitting block that also exposes its exception fittings as a sequence.
 */
using System.Collections.Generic;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface ICatchBlock : IFlexFittingBlock
    {
        IEnumerable<IFittingBlock> GetExceptionFittings();
    }
}

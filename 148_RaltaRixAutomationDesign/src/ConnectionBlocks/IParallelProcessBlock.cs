/*
 * A connection block with a growable list of output ports, a separate completion port and an
 * integer timeout. AddOutput adds an output, and GetLastOutputPort reads the final one in the
 * list.
 */
using System.Collections.Generic;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IParallelProcessBlock : IConnectionBlock
    {
        void AddOutput();
        IConnectionPort GetCompletePort();
        IEnumerable<IConnectionPort> GetOutputPorts();
        IConnectionPort GetLastOutputPort();
        void SetTimeout(int timeout);
    }
}

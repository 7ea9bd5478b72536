/*
 * Exposes a sequence of data input ports and a single data output port.
 */
using System.Collections.Generic;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IExpressionBlock
    {
        IEnumerable<IConnectionPort> DataInputPorts { get; }
        IConnectionPort DataOutputPort { get; }
    }
}

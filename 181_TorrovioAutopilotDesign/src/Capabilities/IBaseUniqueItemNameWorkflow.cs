/*
 * Result of a unique-name workflow: the chosen name and whether it differs.
 */
using Torrovio.RaltaRix.Services;

namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface IBaseUniqueItemNameWorkflow : IWorkflow
    {
        string NewName { get; }
        bool NameChanged { get; }
    }
}

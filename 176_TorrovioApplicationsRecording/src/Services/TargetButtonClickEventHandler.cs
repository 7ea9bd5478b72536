using RaltaRix.Adapters.Targets;
using RaltaRix.Design;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// A delegate that represents a request to create a target control object within Studio, returning the ComponentIdentity back
    /// to the task.
    /// </summary>
    /// <param name="target">The target to create a control object out of.</param>
    public delegate ComponentIdentity ControlCreationHandler(IBasicControlTarget target);
}

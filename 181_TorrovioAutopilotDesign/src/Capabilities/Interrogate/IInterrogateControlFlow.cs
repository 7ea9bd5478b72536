/*
 * Reports how interrogating a control ended as one of three outcomes, with the created component's
 * identity in the nullable CreatedCompId.
 */
using RaltaRix.Design;

using Torrovio.Autopilot.Design.Capabilities.Models;

namespace Torrovio.Autopilot.Design.Capabilities.Interrogate;

public enum InterrogateControlResult
{
    ControlNotCreated,
    ControlAlreadyExists,
    ControlCreated
}

public interface IInterrogateControlFlow : IWorkflow, ICancelableAction
{
    InterrogateControlResult InterrogationResult { get; }
    ComponentIdentity? CreatedCompId { get; }
}

/*
 * Declares the interrogate capability's inputs and two workflows around it. One reports whether
 * the adapter was already running, its nullable qualified name and whether interrogation started;
 * the other yields an adapter id and a UserStopped flag.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Interrogate;

public interface IInterrogateCapability : ICapability, ICancelableAction
{
    string ItemToInterrogate { get; set; }
    ComponentIdentity AdapterId { get; set; }
}

public interface IStartInterrogationWorkflow : IWorkflow, ICancelableAction
{
    // Who
    bool AdapterAlreadyRunning { get; }
    string? QualifiedAdapterName { get; }
    // What
    bool InterrogationStarted { get; }
}

/// <summary>
/// Interface to handle supplying a target element for interrogation.
/// </summary>
public interface IParseInterrogateArgumentWorkflow : IWorkflow, ICancelableAction
{
    ComponentIdentity AdapterId { get; }
    bool UserStopped { get; }
}

/*
 * Declares a check and an action for moving a component to globals; the check can be asked before
 * MoveToGlobals, which also takes the automator's identity.
 */
using System.ComponentModel;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IComponentRelocationService
{
    bool CanMoveToGlobals(IComponent component);

    void MoveToGlobals(IComponent component, ComponentIdentity automatorId);
}

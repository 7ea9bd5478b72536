/*
 * Declares interrogation control: start with flags for showing the form and errors, stop, check
 * whether the form was created, and create or flash controls.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IInterrogationController
{
    bool StartInterrogation(bool showForm, bool showErrors);
    void StopInterrogation();
    bool FormCreated();
    bool TryGetOrCreateControl(CreateControlArgs args, out ComponentIdentity compId, out bool compNewlyCreated);
    void FlashHighlightControl(ComponentIdentity compId);
}

/*
 * Collects component errors, each with a message and an error type, keyed either by component or
 * by unique id. Callers can list them, clear them all, or remove those of one id.
 */
using System.ComponentModel;

namespace RaltaRix.Design;

/// <summary>
/// Represents the design component error provider object.
/// </summary>
public interface IDesignComponentErrorProvider
{
    void AddComponentError(IComponent component, string errorMessage, string errorType);

    void AddComponentError(ComponentIdentity uniqueId, string errorMessage, string errorType);

    ComponentError[] GetComponentErrors();

    void ClearComponentErrors();

    void RemoveComponentErrors(ComponentIdentity uniqueId);
}

/*
 * Declares loading an automation by id through a supplied component creator. Success comes back as
 * a bool, and the loaded component and an error message come back as out values.
 */
using RaltaRix.Design;
using RaltaRix.Serialization;

namespace Torrovio.Design.Services;

public interface IAutomationLoader
{
    bool LoadAutomation(string automationId, IComponentCreator compCreator, out IDesignComponent designComponent, out string error);
}

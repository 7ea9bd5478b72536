/*
 * Finds the IAutomationDesigner for a given ComponentIdentity.
 */
using RaltaRix.Design;

namespace RaltaRix.Automation.Design.Services
{
    public interface IAutomationDesignerResolver
    {
        IAutomationDesigner GetAutomationDesigner(ComponentIdentity id);
    }
}

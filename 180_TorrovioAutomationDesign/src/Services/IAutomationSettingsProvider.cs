/*
 * Exposes an id and automation view that Register supplies; Unregister takes no id.
 */
using RaltaRix.Automation.Design;

namespace Torrovio.Automation.Design.Services
{
    public interface IAutomationSettingsProvider
    {
        string Id { get; }
        IAutomationView AutomationView { get; }
        void Register(string id, IAutomationView automationView);
        void Unregister();
    }
}
